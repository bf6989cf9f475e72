/*
 * Builds lists of RemoteModule objects from a main INI manifest, whose "Modules_<build>" section
 * maps keys to per-module manifest locations. Each location is either an http(s) URL fetched
 * directly or a cloud path that SimpleLinkGenerator turns into a temporary link, and
 * RemoteModule.FromManifestFile parses the fetched file. The public entry points differ in where
 * the main manifest comes from (the cloud by duid, a local file, or the current directory) and in
 * whether module manifests stay on disk. Some of them also fill App.RCModules.
 * GetTotalBytesToDownload and DisableOptionalModules then work on the resulting list.
 */
using Localizer.Properties;
using SharedSources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows;
using EvreRix.Models;
using EvreRix.Helpers.Web;
using INIFileParser;

namespace EvreRix.Helpers.Modules
{
    public class RemoteModulesManager
    {
        /// <summary>
        /// LoadModulesWithX64 sets this to the &lt;folder&gt;&lt;Duid&gt; folder that holds its
        /// manifest.install copy. GetRemoteModulesListWithX64 reads it afterwards, so that load
        /// must run first.
        /// </summary>
        public static string OfflineInstallerTempFolder { get; set; }

        /// <summary>
        /// Reads the key names of the section for the build; for example, Release gives
        /// "Modules_release", and callers use each returned string as a key. For a release
        /// candidate, it tries each name from Builds.GetRCStringNames in order and stops at the
        /// first section that has keys. It returns that name in buildStr so later lookups hit the
        /// same section. If nothing matches, the last lookup's result is returned and buildStr
        /// keeps the lowercased build name.
        /// </summary>
        private static string[] GetModuleManifestLinks(INIFile file, Builds.Types build, string mainManifestFn, out string buildStr)
        {
            string[] res = new string[] { };
            buildStr = build.ToString().ToLower();
            if (build == Builds.Types.Release_Cadidat)
            {
                foreach (string key in Builds.GetRCStringNames())
                {                    
                    res = file.GetPrivateProfileString("Modules_" + key.ToLower(), null, null, mainManifestFn);
                    if (res != null && res.Length > 0)
                    {
                        buildStr = key;
                        break;
                    }
                }
            }
            else
            {                
                res = file.GetPrivateProfileString("Modules_" + build.ToString().ToLower(), null, null, mainManifestFn);
            }
            return res;
        }

        /// <summary>
        /// Loads one RemoteModule per distinct module name; a missing main manifest gives an empty
        /// list. A key is skipped only when a loaded module's Name already equals its stripped
        /// name, ignoring case. Since only successful loads enter the list, a Core_Mirror key is
        /// still tried after a failed Core load.
        /// </summary>
        private static List<RemoteModule> LoadModulesFromMainManifest(string mainManifestFn, string manifestsFolder, Builds.Types build)
        {
            var remoteModules = new List<RemoteModule>();
            // Every module downloads to this same file. The finally block deletes it after each
            // parse, so no module reads the previous module's manifest.
            var tempFile = manifestsFolder + "\\tempManifest.ini";

            if (File.Exists(mainManifestFn))
            {
                var mainManifestFile = new INIFile(mainManifestFn);
                var modules = GetModuleManifestLinks(mainManifestFile, build, mainManifestFn, out var buildStr);
                foreach (var moduleName in modules)
                {
                    Logger.Log("Found " + moduleName, Logger.LogMessageLevel.Info);
                    // Replace removes this text anywhere in the key, not only at the end.
                    var mName = moduleName.Replace("_Mirror", "");
                    mName = mName.Replace("_mirror", "");

                    Logger.Log("ModuleName is " + mName, Logger.LogMessageLevel.Info);
                    bool found = false;
                    foreach (RemoteModule rm in remoteModules)
                    {
                        if (rm.Name.ToLower().Equals(mName.ToLower()))
                        {
                            Logger.Log("Found remote module for " + mName, Logger.LogMessageLevel.Info);
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        Logger.Log("Skip " + mName, Logger.LogMessageLevel.Info);
                        continue;
                    }

                    // The value is read from the section that GetModuleManifestLinks chose, which
                    // for a release candidate can differ from the build's own name.
                    var url = mainManifestFile["Modules_" + buildStr, moduleName];
                    Logger.Log("URL for " + mName + " is " + url, Logger.LogMessageLevel.Info);
                    string generatedLink = null;
                    // An empty value skips the module before the try block, so nothing is
                    // downloaded, parsed or deleted for it.
                    if (url == null || url.Trim().Length == 0)
                        continue;
                    try
                    {
                        // This is a substring test, so any value that contains a scheme is fetched
                        // as is. Any other value is treated as a path relative to the cloud
                        // modules folder for PublicConstants.VersionsFolder.
                        if (url.Contains("http://") || url.Contains("https://"))
                        {
                            try
                            {
                                using (var client = new CustomWebClient())
                                {
                                    Logger.Log("Downloading " + url + " to " + tempFile, Logger.LogMessageLevel.Info);
                                    client.Timeout = new TimeSpan(0, 0, 5);
                                    client.DownloadFile(url, tempFile);
                                }
                            }
                            catch (Exception ex)
                            {
                                App.ExceptErrorDebug(ex);
                            }
                            
                        }
                        else
                        {
                            try
                            {
                                Logger.Log("Request temp link from cloud " + url, Logger.LogMessageLevel.Info);
                                generatedLink = SimpleLinkGenerator.GenerateSimpleLink(PublicConstants.ContainerName, "download/sprutcam/" + PublicConstants.VersionsFolder + "/modules/" + url);
                                Logger.Log("Got temp link " + generatedLink, Logger.LogMessageLevel.Info);
                                if (generatedLink != null && generatedLink.Length > 0)
                                {
                                    using (var client = new CustomWebClient())
                                    {
                                        Logger.Log("Downloading " + generatedLink + " to " + tempFile, Logger.LogMessageLevel.Info);
                                        client.Timeout = new TimeSpan(0, 0, 5);
                                        client.DownloadFile(generatedLink, tempFile);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                App.ExceptErrorDebug(ex);
                            }
                        }
                    }
                    finally
                    {
                        // Runs whether or not a download happened. A module whose manifest never
                        // arrived is simply left out of the result, and a null from
                        // FromManifestFile is logged.
                        Logger.Log("Reading " + tempFile, Logger.LogMessageLevel.Info);
                        if (File.Exists(tempFile))
                        {
                            try
                            {
                                var rm = RemoteModule.FromManifestFile(mName, tempFile);
                                if (rm != null)
                                    remoteModules.Add(rm);
                                else
                                    Logger.Log("Failed to load module from " + tempFile, Logger.LogMessageLevel.Info);
                            }
                            catch (Exception ex)
                            {
                                App.ExceptErrorDebug(ex);
                            }
                        }
                        // File.Delete does not throw when the file is absent, so this line also
                        // runs without error after a failed download.
                        File.Delete(tempFile);
                        Logger.Log("Delete temp file " + tempFile, Logger.LogMessageLevel.Info);
                    }
                }
            }
            return remoteModules;
        }

        /// <summary>
        /// Reads module manifests already on disk under the current directory, without any
        /// download. Each key's value is taken as a relative path with forward slashes; for
        /// example, "mods/a.ini" becomes &lt;cwd&gt;\mods\a.ini. Keys are used as module names
        /// unchanged, with no mirror merging. An exception stops the loop and returns the modules
        /// gathered so far.
        /// </summary>
        public static List<RemoteModule> GetOfflineModulesListByManifest(string mainManifestFn, Builds.Types build)
        {
            var allModules = new List<RemoteModule>();
            allModules.Clear();

            try
            {
                var mainManifestFile = new INIFile(mainManifestFn);
                var modules = GetModuleManifestLinks(mainManifestFile, build, mainManifestFn, out var buildStr);
                
                foreach (var moduleName in modules)
                {
                    // This overload returns an array, and only its first element is used as the
                    // path.
                    var url = mainManifestFile.GetPrivateProfileString("Modules_" + buildStr, moduleName, null, mainManifestFn);

                    if (url.Length > 0)
                    {
                        string tempFile = Directory.GetCurrentDirectory() + "\\" + url[0].Replace("/", "\\");
                        var rm = RemoteModule.FromManifestFile(moduleName, tempFile);
                        if (rm != null)
                        {
                            // Filename is set to the first entry of Urls, resolved under the
                            // current directory in the same way as the manifest path.
                            rm.Filename = Directory.GetCurrentDirectory() + "\\" + rm.Urls[0].Replace("/", "\\");                            
                            allModules.Add(rm);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return allModules;
        }

        /// <summary>
        /// Downloads the main manifest for the given duid from the cloud into a fresh manifests
        /// folder under PublicConstants.TempFolder, then loads its modules. A failed download is
        /// only logged; LoadModulesFromMainManifest then finds no file and adds nothing.
        /// </summary>
        public static List<RemoteModule> GetRemoteModulesList(string duid, Builds.Types build)
        {
            var remoteModules = new List<RemoteModule>();
            // A failure to create the temp folder is only logged here.
            if (!Directory.Exists(PublicConstants.TempFolder))
            {
                try
                {
                    Directory.CreateDirectory(PublicConstants.TempFolder);
                    Logger.Log("Created " + PublicConstants.TempFolder);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.Message);
                }
            }

            string manifestsFolder = PublicConstants.TempFolder + "\\manifests";
            // Starting from an empty folder keeps manifests from an earlier run out of this one.
            // If the delete fails, it is only reported and the old contents stay.
            if (Directory.Exists(manifestsFolder))
            {
                try
                {
                    Directory.Delete(manifestsFolder, true);
                    Logger.Log("Deleted " + manifestsFolder);
                }
                catch (Exception ex)
                {
                    App.ExceptErrorDebug(ex);
                }
                
            }

            // Also creates TempFolder if it is still missing. This call is not guarded, so its
            // errors reach the caller. The folder is queued in App.FoldersToDeletion.
            Directory.CreateDirectory(manifestsFolder);
            App.FoldersToDeletion.Add(manifestsFolder);
            Logger.Log("Created " + manifestsFolder);
            try
            {
                // The main manifest sits in a per-duid folder under the modules path and is named
                // by PublicConstants.MainManifestsName.
                string cloudMainManifestPath = $"download/sprutcam/{PublicConstants.VersionsFolder}/modules/{duid}/{PublicConstants.MainManifestsName}";
                Logger.Log("Request temp link " + cloudMainManifestPath, Logger.LogMessageLevel.Info);
                var generatedLink = SimpleLinkGenerator.GenerateSimpleLink(PublicConstants.ContainerName, cloudMainManifestPath);

                // A null link returns the empty list at once. An empty link passes this check and
                // is dropped by the length test below.
                if (generatedLink == null)
                    return remoteModules;

                Logger.Log("Got temp link " + generatedLink, Logger.LogMessageLevel.Info);
                if (generatedLink != null && generatedLink.Length > 0)
                {
                    var tempFile = manifestsFolder + "\\mainManifest.ini";
                    using (var client = new CustomWebClient())
                    {
                        try
                        {
                            Logger.Log("Download " + generatedLink + " to " + tempFile, Logger.LogMessageLevel.Info);                            
                            try
                            {
                                client.Timeout = new TimeSpan(0, 0, 5);
                                client.DownloadFile(generatedLink, tempFile);
                                Logger.Log("Downloaded " + generatedLink + " to " + tempFile);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(ex);
                            }                            

                            // LoadModulesFromMainManifest leaves the main manifest in place, so
                            // the release-candidate pass below can read the same file.
                            remoteModules.AddRange(LoadModulesFromMainManifest(tempFile, manifestsFolder, build));

                            // Release-candidate modules are loaded as well only for a Release
                            // build with the in-office flag on App set. They use an RC subfolder
                            // so their temporary module manifest does not share a path with the
                            // first pass, and the result replaces App.RCModules.
                            if (PublicConstants.Build == Builds.Types.Release && App.InsideDornezoTechOffice)
                            {
                                string rcManifestsFolder = Path.GetDirectoryName(tempFile) + "\\RC";
                                if (!Directory.Exists(rcManifestsFolder))
                                {
                                    Directory.CreateDirectory(rcManifestsFolder);
                                }
                                App.RCModules = LoadModulesFromMainManifest(tempFile, rcManifestsFolder, Builds.Types.Release_Cadidat);
                            }
                        }
                        finally
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }
            
            return remoteModules;
        }

        /// <summary>
        /// Works like GetRemoteModulesList but starts from a local manifest file, copied into the
        /// fresh manifests folder as mainManifest.ini. File.Copy does not overwrite, so if the old
        /// folder could not be deleted and still holds that file, the copy throws and an empty list
        /// is returned. A missing manifestFn ends the same way.
        /// </summary>
        public static List<RemoteModule> GetRemoteModulesListFromManifest(string manifestFn, Builds.Types build)
        {
            var remoteModules = new List<RemoteModule>();
            if (!Directory.Exists(PublicConstants.TempFolder))
            {
                try
                {
                    Directory.CreateDirectory(PublicConstants.TempFolder);
                    Logger.Log("Created " + PublicConstants.TempFolder);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.Message);
                }
            }

            string manifestsFolder = PublicConstants.TempFolder + "\\manifests";
            if (Directory.Exists(manifestsFolder))
            {
                try
                {
                    Directory.Delete(manifestsFolder, true);
                    Logger.Log("Deleted " + manifestsFolder);
                }
                catch (Exception ex)
                {
                    App.ExceptErrorDebug(ex);
                }

            }

            Directory.CreateDirectory(manifestsFolder);
            App.FoldersToDeletion.Add(manifestsFolder);

            Logger.Log("Created " + manifestsFolder);
            try
            {
                var tempFile = manifestsFolder + "\\mainManifest.ini";

                File.Copy(manifestFn, tempFile);
                remoteModules.AddRange(LoadModulesFromMainManifest(tempFile, manifestsFolder, build));

                if (PublicConstants.Build == Builds.Types.Release && App.InsideDornezoTechOffice)
                {
                    string rcManifestsFolder = Path.GetDirectoryName(tempFile) + "\\RC";
                    if (!Directory.Exists(rcManifestsFolder))
                    {
                        Directory.CreateDirectory(rcManifestsFolder);
                    }
                    App.RCModules = LoadModulesFromMainManifest(tempFile, rcManifestsFolder, Builds.Types.Release_Cadidat);
                }                
                
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }

            return remoteModules;
        }

        /// <summary>
        /// Loads modules through LoadModulesWithX64, so each module manifest stays on disk and the
        /// main manifest is also copied to manifest.install under OfflineInstallerTempFolder.
        /// Folder setup and the handling of a null or empty link match GetRemoteModulesList, while
        /// errors from the outer block go to Logger.Error.
        /// </summary>
        public static List<RemoteModule> GetRemoteModulesListWithX64(string duid, Builds.Types build)
        {
            var remoteModules = new List<RemoteModule>();
            if (!Directory.Exists(PublicConstants.TempFolder))
            {
                try
                {
                    Directory.CreateDirectory(PublicConstants.TempFolder);
                    Logger.Log("Created " + PublicConstants.TempFolder);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.Message);
                }
            }

            string manifestsFolder = PublicConstants.TempFolder + "\\manifests";
            if (Directory.Exists(manifestsFolder))
            {
                try
                {
                    Directory.Delete(manifestsFolder, true);
                    Logger.Log("Deleted " + manifestsFolder);
                }
                catch (Exception ex)
                {
                    App.ExceptErrorDebug(ex);
                }

            }

            Directory.CreateDirectory(manifestsFolder);
            App.FoldersToDeletion.Add(manifestsFolder);
            Logger.Log("Created " + manifestsFolder);
            try
            {
                //Download Main Manifest from Cloud
                var cloudMainManifestPath = "download/sprutcam/" + PublicConstants.VersionsFolder + "/modules/" + duid + "/" + PublicConstants.MainManifestsName;
                Logger.Log("Request temp link " + cloudMainManifestPath, Logger.LogMessageLevel.Info);
                var generatedMainManifestLinkInCloud = SimpleLinkGenerator.GenerateSimpleLink(PublicConstants.ContainerName, cloudMainManifestPath);
                if (generatedMainManifestLinkInCloud == null)
                    return remoteModules;

                Logger.Log("Got temp link " + generatedMainManifestLinkInCloud, Logger.LogMessageLevel.Info);
                if (generatedMainManifestLinkInCloud != null && generatedMainManifestLinkInCloud.Length > 0)
                {
                    var tempFile = manifestsFolder + "\\mainManifest.ini";
                    using (var client = new CustomWebClient())
                    {
                        try
                        {
                            Logger.Log("Download " + generatedMainManifestLinkInCloud + " to " + tempFile, Logger.LogMessageLevel.Info);
                            try
                            {
                                client.Timeout = new TimeSpan(0, 0, 5);
                                client.DownloadFile(generatedMainManifestLinkInCloud, tempFile);
                                Logger.Log("Downloaded " + generatedMainManifestLinkInCloud + " to " + tempFile);
                            }
                            catch (Exception ex)
                            {
                                // If this download fails, LoadModulesWithX64 below throws when it
                                // copies the missing manifest, and the outer catch returns an
                                // empty list.
                                Logger.Error(ex);
                            }

                            // add x32 and x64 modules
                            remoteModules.AddRange(LoadModulesWithX64(tempFile, build));

                            // The RC pass must follow the first load because it needs
                            // OfflineInstallerTempFolder, which that load set. When creation mode
                            // is off, the RC pass itself reassigns that property to a folder under
                            // RC.
                            if (PublicConstants.Build == Builds.Types.Release && App.InsideDornezoTechOffice)
                            {
                                string rcManifestsFolder = Path.GetDirectoryName(tempFile) + "\\RC";
                                if (!Directory.Exists(rcManifestsFolder))
                                {
                                    Directory.CreateDirectory(rcManifestsFolder);
                                }
                                // Outside creation mode the load above has deleted tempFile, so the RC
                                // list is read from the manifest.install copy it kept.
                                File.Copy(OfflineInstallerTempFolder + "\\manifest.install", rcManifestsFolder + "\\mainManifest.ini", true);
                                App.RCModules = LoadModulesWithX64(rcManifestsFolder + "\\mainManifest.ini", Builds.Types.Release_Cadidat);
                            }

                        }
                        finally
                        {

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return remoteModules;
        }

        /// <summary>
        /// Loads modules like LoadModulesFromMainManifest, but keeps each module manifest at
        /// &lt;folder&gt;&lt;key&gt;/&lt;key&gt;.ini. The folder is the main manifest's directory,
        /// or, in creation mode, a fixed folder under the system temp path. First it copies the
        /// main manifest to &lt;folder&gt;&lt;Duid&gt;\manifest.install, overwriting any existing
        /// copy. That copy comes before the File.Exists check, so a missing main manifest throws to
        /// the caller. Keys are used unchanged as names, so mirror keys are neither merged nor
        /// skipped.
        /// </summary>
        public static List<RemoteModule> LoadModulesWithX64(string mainManifestFn, Builds.Types build)
        {
            var remoteModules = new List<RemoteModule>();
            // Path.GetDirectoryName drops the trailing separator, so one is added back; with
            // C:\T\manifests\mainManifest.ini this gives C:\T\manifests\.
            string offlineInstalllerFolder = Path.GetDirectoryName(mainManifestFn) + "\\";    
            
            if (App.CreationModeEnabled)
            {
                offlineInstalllerFolder = Path.GetTempPath() + @"DornezoCAMOffline\";
            }

            if (!Directory.Exists(offlineInstalllerFolder + PublicConstants.Duid))
            {
                Directory.CreateDirectory(offlineInstalllerFolder + PublicConstants.Duid);
            }

            OfflineInstallerTempFolder = offlineInstalllerFolder + PublicConstants.Duid;
            File.Copy(mainManifestFn, OfflineInstallerTempFolder + "\\manifest.install", true);

            if (File.Exists(mainManifestFn))
            {
                var mainManifestFile = new INIFile(mainManifestFn);
                var modules = GetModuleManifestLinks(mainManifestFile, build, mainManifestFn, out var buildStr);
                foreach (var originMName in modules)
                {
                    string generatedModuleLink = null;
                    // A file path of the form <folder><key>/<key>.ini. Windows accepts the mixed
                    // separators.
                    string moduleManifestFn = offlineInstalllerFolder + originMName + "/" + originMName + ".ini";
                    
                    // For key Core in C:\T\manifests\, this is C:\T\manifests\Core, which is
                    // created if absent.
                    string dirPath = Path.GetDirectoryName(moduleManifestFn);
                    if (!Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }

                    var suburl = mainManifestFile["Modules_" + buildStr, originMName];
                    // An empty value skips the key before the delete below, so a manifest left at
                    // that path by an earlier run is kept but not parsed.
                    if (suburl == null || suburl.Trim().Length == 0)
                        continue;
                    File.Delete(moduleManifestFn);
                    try
                    {
                        if (suburl.Contains("http://") || suburl.Contains("https://"))
                        {
                            try
                            {
                                var client = new CustomWebClient();
                                Logger.Log("Downloading " + suburl + " to " + moduleManifestFn, Logger.LogMessageLevel.Info);
                                client.Timeout = new TimeSpan(0, 0, 5);
                                client.DownloadFile(suburl, moduleManifestFn);
                            }
                            catch (Exception ex)
                            {
                                App.ExceptErrorDebug(ex);
                            }

                        }
                        else
                        {
                            try
                            {
                                Logger.Log("Request temp link from cloud " + suburl, Logger.LogMessageLevel.Info);
                                // A cloud-relative value resolves under the same modules path as
                                // in LoadModulesFromMainManifest.
                                generatedModuleLink = SimpleLinkGenerator.GenerateSimpleLink(PublicConstants.ContainerName, "download/sprutcam/" + PublicConstants.VersionsFolder + "/modules/" + suburl);
                                Logger.Log("Got temp link " + generatedModuleLink, Logger.LogMessageLevel.Info);
                                if (generatedModuleLink != null && generatedModuleLink.Length > 0)
                                {
                                    var client = new CustomWebClient();
                                    Logger.Log("Downloading " + generatedModuleLink + " to " + moduleManifestFn, Logger.LogMessageLevel.Info);
                                    client.Timeout = new TimeSpan(0, 0, 5);
                                    client.DownloadFile(generatedModuleLink, moduleManifestFn);
                                }
                            }
                            catch (Exception ex)
                            {
                                App.ExceptErrorDebug(ex);
                            }
                        }
                    }
                    finally
                    {
                        // There is no File.Exists check here. Any earlier file at this path was
                        // deleted before the download, so a failed download leaves nothing to parse.
                        // Errors from FromManifestFile are not caught in this method.
                        var rm = RemoteModule.FromManifestFile(originMName, moduleManifestFn);
                        if (rm != null)
                            remoteModules.Add(rm);
                        else
                            Logger.Log("Failed to load module from " + moduleManifestFn, Logger.LogMessageLevel.Info);
                    }
                }

                // In creation mode the main manifest is left where it is. Otherwise it is deleted,
                // and only its manifest.install copy remains.
                if (!App.CreationModeEnabled)
                {
                    File.Delete(mainManifestFn);
                }
            }
            return remoteModules;
        }

        /// <summary>
        /// Sums the download sizes of modules marked NeedInstall and stores each module's figure in
        /// DownloadSize; skipped modules keep their previous DownloadSize. In creation mode the x64
        /// URLs are probed too and their size added; for example, 10 MB for Urls plus 12 MB for
        /// UrlsX64 gives 22 MB. Sizes come from HEAD requests, so a module with no reachable URL
        /// counts as 0.
        /// </summary>
        public static long GetTotalBytesToDownload(List<RemoteModule> remoteModules)
        {
            Logger.Log("Calculate total downloads size", Logger.LogMessageLevel.Info);
            long totalSize = 0;
            foreach (var module in remoteModules)
            {
                long mSize = 0;
                if (!module.NeedInstall)
                    continue;

                bool downloadDone = false;
                mSize = GetModuleDownloadSizeFromUrls(module.Urls, ref downloadDone);

                if (App.CreationModeEnabled)
                {
                    // The flag is reset because a true value would make the next probe return 0 at
                    // once.
                    downloadDone = false;
                    mSize += GetModuleDownloadSizeFromUrls(module.UrlsX64, ref downloadDone);
                }                

                module.DownloadSize = mSize;
                totalSize += mSize;
            }
            return totalSize;
        }

        /// <summary>
        /// Returns the Content-Length of the first URL that answers a HEAD request and sets
        /// downloadedSuccess. The flag must come in false, because a true value makes every loop
        /// exit before any request is made. Both loops walk the same list. When the inner entry
        /// holds an http(s) scheme, the request goes to the outer entry, and only if that entry
        /// contains "http". Otherwise the inner entry is turned into a cloud link and probed.
        /// </summary>
        private static long GetModuleDownloadSizeFromUrls(List<string> urls, ref bool downloadedSuccess)
        {
            long mSize = 0;

            try
            {
                foreach (var originUrl in urls)
                {
                    if (downloadedSuccess)
                        break;

                    // Example order with urls [P, H], where P is a cloud path and H an http URL:
                    // the cloud link for P is probed first. Next, H is passed over because the
                    // outer entry P lacks "http". Then the cloud link for P is probed again, and
                    // finally a HEAD request goes to H. The first success stops everything.
                    foreach (var dataUrl in urls)
                    {
                        if (downloadedSuccess)
                            break;

                        string generatedLink = null;
                        if (dataUrl.Contains("http://") || dataUrl.Contains("https://"))
                        {
                            try
                            {
                                if (originUrl.Contains("http"))
                                {
                                    Logger.Log("Request size of:", Logger.LogMessageLevel.Info);

                                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(originUrl);
                                    req.Method = "HEAD";
                                    using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                                    {
                                        mSize += resp.ContentLength;
                                        downloadedSuccess = true;
                                        Logger.Log("Got size:" + resp.ContentLength, Logger.LogMessageLevel.Info);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Log("Failed " + ex.Message, Logger.LogMessageLevel.Info);
                            }
                        }
                        else
                        {
                            try
                            {
                                Logger.Log("Request temp link from cloud " + dataUrl, Logger.LogMessageLevel.Info);
                                generatedLink = SimpleLinkGenerator.GenerateSimpleLink(PublicConstants.ContainerName, "download/sprutcam/" + PublicConstants.VersionsFolder + "/modules/" + dataUrl);
                                Logger.Log("Got temp link " + generatedLink, Logger.LogMessageLevel.Info);
                                if (generatedLink != null && generatedLink.Length > 0)
                                {
                                    try
                                    {
                                        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(generatedLink);
                                        req.Method = "HEAD";
                                        using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                                        {
                                            mSize += resp.ContentLength;
                                            downloadedSuccess = true;
                                            Logger.Log("Got size:" + resp.ContentLength, Logger.LogMessageLevel.Info);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        App.ExceptErrorDebug(ex);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                App.ExceptErrorDebug(ex);
                            }                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.ExceptErrorDebug(ex);
            }

            return mSize;
        }

        /// <summary>
        /// Sets NeedInstall to false for each module whose lowercased name equals an entry of
        /// PublicConstants.OPTIONAL_MODULES. Entries are compared exactly as stored, so only
        /// lowercase entries can match. A null list is ignored.
        /// </summary>
        public static void DisableOptionalModules(List<RemoteModule> Modules)
        {
            if (Modules == null) return;
            foreach (var module in Modules)
            {
                foreach (var optM in PublicConstants.OPTIONAL_MODULES)
                {
                    if (module.Name.ToLower().Equals(optM))
                    {
                        module.NeedInstall = false;
                        break;
                    }
                }
            }
        }

    }
}
