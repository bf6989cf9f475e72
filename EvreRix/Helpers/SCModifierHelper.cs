/*
 * Runs an INI-based modification script against the file system. InitSCModifier parses the script
 * text into a shared static INIFile. StartModify then reads the HEADER section and, for each
 * section type in a fixed list, runs the matching handler over numbered sections. The handlers
 * extract archives or run packaged executables, copy files between folders along with their access
 * rules, delete files and folders, give the Everyone group full control, and write language
 * settings into .dsk INI files. Most paths go through AliasesHelper.INSTANCE.MakeFullPath before
 * use. InitSCModifier must run before StartModify, because every handler reads the shared script,
 * and each public method catches and logs its own exceptions.
 */
using SharedSources;
using EvreRix.Models.SCModifier;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using INIFileParser;

namespace EvreRix.Helpers {
    /// <summary>
    /// All state lives in static fields, so only one script is active at a time, and each
    /// StartModify call runs it again from the start.
    /// </summary>
    class SCModifierHelper {
        /// <summary>
        /// The section that holds the header values and the count of numbered sections for each
        /// type.
        /// </summary>
        private static readonly string headerSectionName = "HEADER";
        /// <summary>
        /// These four fields are filled by StartModify from the HEADER keys Company, Product,
        /// Version and Licence; a missing key is logged, but its indexer is still read.
        /// </summary>
        private static string company = "";
        private static string product = "";
        private static string version = "";
        private static string license = "";
        /// <summary>
        /// The order of this list sets the order in which handlers run, so extraction comes before
        /// move, delete and access sections that may act on extracted files. The enum name of each
        /// type, through ToString, is also the HEADER key that holds its count.
        /// </summary>
        private static readonly List<Section> AllSections = new List<Section>() {
            new Section(Models.SCModifier.SectionType.ExtractFileSections),
            new Section(Models.SCModifier.SectionType.MoveSections),
            new Section(Models.SCModifier.SectionType.DeleteSections),
            new Section(Models.SCModifier.SectionType.OpenAccessSections),
            new Section(Models.SCModifier.SectionType.RegisterSections),
            new Section(Models.SCModifier.SectionType.SetLanguageSection),
            new Section(Models.SCModifier.SectionType.MakeLicenceSection)
        };

        /// <summary>
        /// The parsed script that every handler reads; it is null until InitSCModifier first
        /// succeeds.
        /// </summary>
        private static INIFile SCModifierIni;

        /// <summary>
        /// INIFile is built from a temporary file holding the text, deleted once read. On any
        /// failure the previous script, or null, stays in place, and with null StartModify returns
        /// false.
        /// </summary>
        public static void InitSCModifier(string iniContent) {
            try {
                // GetTempFileName creates an empty file with a unique name, and WriteAllText then
                // overwrites it with the script text.
                string filePath = System.IO.Path.GetTempFileName();
                System.IO.File.WriteAllText(filePath, iniContent);
                if (System.IO.File.Exists(filePath))
                    SCModifierIni = new INIFile(filePath);
                // If writing or parsing throws, control jumps to the catch before this delete, so
                // the temporary file is left behind.
                System.IO.File.Delete(filePath);
            }
            catch (Exception exc) {
                Logger.Error(exc);
            }
        }

        /// <summary>
        /// Returns false when no script is loaded, when reading the header throws, or when any
        /// type's count fails to parse or its handler lets an exception out. Failures inside a
        /// handler's own numbered sections are logged there and leave the result true.
        /// </summary>
        public static bool StartModify() {
            bool result = false;
            try {
                if (SCModifierIni == null) {
                    Logger.Log($"SCModifierIni not created", Logger.LogMessageLevel.Info);
                    return result;
                }
                Logger.Log($"[SCModifier] Start read Header", Logger.LogMessageLevel.Info);
                // A missing header key only logs. The indexer call after it still runs, and if
                // that throws, the outer catch ends the whole run with false before any handler
                // starts.
                if (!SCModifierIni.DoesParameterExist(headerSectionName, "Company")) {
                    Logger.Log($"Parameter Company not found", Logger.LogMessageLevel.Info);
                }
                company = SCModifierIni[headerSectionName, "Company"];
                if (!SCModifierIni.DoesParameterExist(headerSectionName, "Product")) {
                    Logger.Log($"Parameter Product not found", Logger.LogMessageLevel.Info);
                }
                product = SCModifierIni[headerSectionName, "Product"];
                if (!SCModifierIni.DoesParameterExist(headerSectionName, "Version")) {
                    Logger.Log($"Parameter Version not found", Logger.LogMessageLevel.Info);
                }
                version = SCModifierIni[headerSectionName, "Version"];
                if (!SCModifierIni.DoesParameterExist(headerSectionName, "Licence")) {
                    Logger.Log($"Parameter Licence not found", Logger.LogMessageLevel.Info);
                }
                license = SCModifierIni[headerSectionName, "Licence"];
                // The result turns true only after all four header values are read, and before any
                // handler runs.
                result = true;
                foreach (Section sec in AllSections) {
                    try {
                        // A header count of N makes the handler read sections PREFIX1 to PREFIXN;
                        // for example, MoveSections=2 reads MOVESECTION1 and MOVESECTION2. Zero or
                        // a negative count skips the type. Each type sits in its own try, so a
                        // count that int.Parse rejects skips only that type and makes the result
                        // false.
                        sec.secCount = int.Parse(SCModifierIni[headerSectionName, sec.type.ToString()]);
                        if (sec.secCount > 0) {
                            if (sec.type == SectionType.ExtractFileSections) {
                                ExtractFilesSection(sec.secCount);
                            }
                            else if (sec.type == SectionType.MoveSections) {
                                MoveSection(sec.secCount);
                            }
                            else if (sec.type == SectionType.DeleteSections) {
                                DeleteSection(sec.secCount);
                            }
                            else if (sec.type == SectionType.OpenAccessSections) {
                                OpenAccessSection(sec.secCount);
                            }
                            else if (sec.type == SectionType.SetLanguageSection) {
                                // This call ignores the count, so any positive value runs the
                                // single SETLANGUAGESECTION exactly once.
                                SetLanguageSection();
                            }
                        }
                    }
                    catch (Exception exc) {
                        result = false;
                        Logger.Error(exc);
                    }
                }
            }
            catch (Exception exc) {
                result = false;
                Logger.Error(exc);
            }
            return result;
        }

        /// <summary>
        /// For each of DELETESECTION1 to DELETESECTIONN, reads optional counts, then deletes every
        /// listed FileK that exists and every listed FolderK that exists. Paths are used exactly as
        /// written, without MakeFullPath. A missing FileK or FolderK key is skipped. Each section
        /// has its own try, so a failure in one section stops only that section.
        /// </summary>
        private static void DeleteSection(int sectionsCount) {
            for (int i = 1; i <= sectionsCount; i++) {
                try {
                    string sectionName = $"DELETESECTION{i}";
                    bool withSubFolders = false;
                    bool withNonemptyFolders = false;
                    int filesCount = 0;
                    int foldersCount = 0;
                    if (SCModifierIni.DoesParameterExist(sectionName, "WithSubFolders")) {
                        // Any value above zero counts as true; a non-numeric value makes int.Parse
                        // throw, which abandons this section.
                        withSubFolders = int.Parse(SCModifierIni[sectionName, "WithSubFolders"]) > 0;
                    }
                    if (SCModifierIni.DoesParameterExist(sectionName, "WithNonemptyFolders")) {
                        withNonemptyFolders = int.Parse(SCModifierIni[sectionName, "WithNonemptyFolders"]) > 0;
                    }
                    if (SCModifierIni.DoesParameterExist(sectionName, "FilesCount")) {
                        filesCount = int.Parse(SCModifierIni[sectionName, "FilesCount"]);
                    }
                    if (SCModifierIni.DoesParameterExist(sectionName, "FoldersCount")) {
                        foldersCount = int.Parse(SCModifierIni[sectionName, "FoldersCount"]);
                    }
                    // Files are removed before folders. An exception from any single delete stops
                    // the remaining entries of this section, but the next section still runs.
                    for (int fileIndex = 1; fileIndex <= filesCount; fileIndex++) {
                        if (SCModifierIni.DoesParameterExist(sectionName, $"File{fileIndex}")) {
                            string filePath = SCModifierIni[sectionName, $"File{fileIndex}"];
                            if (System.IO.File.Exists(filePath)) {
                                System.IO.File.Delete(filePath);
                            }
                        }
                    }
                    for (int folderIndex = 1; folderIndex <= foldersCount; folderIndex++) {
                        if (SCModifierIni.DoesParameterExist(sectionName, $"Folder{folderIndex}")) {
                            string folderPath = SCModifierIni[sectionName, $"Folder{folderIndex}"];
                            if (System.IO.Directory.Exists(folderPath)) {
                                // The true argument deletes the folder together with all of its
                                // files and subfolders, so the folder does not need to be empty.
                                System.IO.Directory.Delete(folderPath, true);
                            }
                        }
                    }
                }
                catch (Exception exc) {
                    Logger.Error(exc);
                }
            }
        }

        /// <summary>
        /// For each of MOVESECTION1 to MOVESECTIONN, copies the files that match each FileK pattern
        /// from SourceFolder into DestinationFolder, overwriting existing files and carrying over
        /// each file's access rules. Each source file is deleted when DeleteSource is above zero.
        /// Nothing is copied unless both folders resolve to nonempty paths and the source folder
        /// exists.
        /// </summary>
        private static void MoveSection(int sectionsCount) {
            for (int i = 1; i <= sectionsCount; i++) {
                try {
                    string sectionName = $"MOVESECTION{i}";
                    string sourceFolder = "";
                    string destinationFolder = "";
                    bool deleteSource = false;
                    int filesCount = 0;
                    if (SCModifierIni.DoesParameterExist(sectionName, "SourceFolder")) {
                        sourceFolder = AliasesHelper.INSTANCE.MakeFullPath(SCModifierIni[sectionName, "SourceFolder"], false);
                    }
                    if (SCModifierIni.DoesParameterExist(sectionName, "DeleteSource")) {
                        deleteSource = int.Parse(SCModifierIni[sectionName, "DeleteSource"]) > 0;
                    }
                    if (SCModifierIni.DoesParameterExist(sectionName, "DestinationFolder")) {
                        destinationFolder = AliasesHelper.INSTANCE.MakeFullPath(SCModifierIni[sectionName, "DestinationFolder"], false);
                    }
                    if (SCModifierIni.DoesParameterExist(sectionName, "FilesCount")) {
                        filesCount = int.Parse(SCModifierIni[sectionName, "FilesCount"]);
                    }
                    if (sourceFolder.Length > 0 && destinationFolder.Length > 0 && System.IO.Directory.Exists(sourceFolder)) {
                        DirectoryInfo sourceDirectoryInfo = new DirectoryInfo(sourceFolder);
                        DirectoryInfo destDirectoryInfo = new DirectoryInfo(destinationFolder);
                        if (!destDirectoryInfo.Exists) {
                            // A new destination folder is created with the source folder's access
                            // rules, and the next line applies those rules again so that an
                            // existing destination gets them too.
                            destDirectoryInfo.Create(sourceDirectoryInfo.GetAccessControl());
                        }
                        destDirectoryInfo.SetAccessControl(sourceDirectoryInfo.GetAccessControl());
                        if (filesCount > 0) {
                            for (int fileIndex = 1; fileIndex <= filesCount; fileIndex++) {
                                if (SCModifierIni.DoesParameterExist(sectionName, $"File{fileIndex}")) {
                                    // FileK is a search pattern such as *.ini, and it is matched
                                    // only in the top level of the source folder, not in its
                                    // subfolders.
                                    string[] filesPathes = System.IO.Directory.GetFiles(sourceFolder, SCModifierIni[sectionName, $"File{fileIndex}"]);

                                    foreach (string filePath in filesPathes) {
                                        // Only the file name is kept, so every match lands
                                        // directly in the destination folder, and CopyTo with true
                                        // replaces any file of the same name.
                                        string destFilePath = destinationFolder + "\\" + Path.GetFileName(filePath);
                                        FileInfo sourceFileInfo = new FileInfo(filePath);
                                        sourceFileInfo.CopyTo(destFilePath, true);
                                        FileInfo destFileInfo = new FileInfo(destFilePath);
                                        destFileInfo.SetAccessControl(sourceFileInfo.GetAccessControl());
                                        // The source file is deleted only after its copy and
                                        // access rules are in place, so a failed copy throws first
                                        // and leaves the source file where it was.
                                        if (deleteSource)
                                            sourceFileInfo.Delete();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exc) {
                    Logger.Error(exc);
                }
            }
        }

        /// <summary>
        /// Reads the single SETLANGUAGESECTION. It loads the language INI named by
        /// SourceLanguageFile and takes [Language] lng from it. Only when that value is nonempty
        /// does it update two optional targets: a .dsk file inside a configured folder, which gets
        /// the language and some [Defaults] values, and the INPdskFile, which gets [Language]
        /// Inplng. Each target is skipped when its key is missing or resolves to an empty path.
        /// </summary>
        private static void SetLanguageSection() {
            try {
                Logger.Log($"SetLanguageSection", Logger.LogMessageLevel.Info);
                string sectionName = "SETLANGUAGESECTION";
                string LanguageIniFile = "";
                string dornezoCAMINI = "";
                string INPINI = "";

                Logger.Log($"Check for existing SourceLanguageFile parameter", Logger.LogMessageLevel.Info);
                if (SCModifierIni.DoesParameterExist(sectionName, "SourceLanguageFile")) {
                    Logger.Log($"SourceLanguageFile parameter exists", Logger.LogMessageLevel.Info);
                    LanguageIniFile = AliasesHelper.INSTANCE.MakeFullPath(SCModifierIni[sectionName, "SourceLanguageFile"], false);
                    Logger.Log($"SourceLanguageFile full path: {LanguageIniFile}", Logger.LogMessageLevel.Info);
                    if (LanguageIniFile.Length > 0 && File.Exists(LanguageIniFile)) {
                        Logger.Log($"Finded source language file : {LanguageIniFile}", Logger.LogMessageLevel.Info);
                        INIFile languageIni = new INIFile(LanguageIniFile);
                        string LNG = "";
                        // A failure while reading lng is logged and treated as no language, which
                        // skips both targets.
                        try {
                            if (languageIni.DoesParameterExist("Language", "lng")) {
                                LNG = languageIni["Language", "lng"];
                                Logger.Log($"Language: {LNG}", Logger.LogMessageLevel.Info);
                            }
                        }
                        catch (Exception exc) {
                            LNG = "";
                            Logger.Error(exc);
                        }
                        if (LNG.Length > 0) {
                            string toWrite = "";
                            if (SCModifierIni.DoesParameterExist(sectionName, "DornezoCAMdskFileFolder")) {
                                dornezoCAMINI = AliasesHelper.INSTANCE.MakeFullPath(SCModifierIni[sectionName, "DornezoCAMdskFileFolder"], false);
                                if (dornezoCAMINI.Length > 0) {
                                    // The file name is PublicConstants.ShortName plus .dsk. Its
                                    // folder is not created here, so if the folder is missing,
                                    // WriteAllText throws, and the outer catch also skips the
                                    // INPdskFile target.
                                    string DornezoCAMdskPath = $"{dornezoCAMINI}\\{PublicConstants.ShortName}.dsk";
                                    if (!File.Exists(DornezoCAMdskPath)) {
                                        // A missing file is first created empty with
                                        // Encoding.Unicode and opened to everyone, and only then
                                        // are values written into it.
                                        File.WriteAllText(DornezoCAMdskPath, "", Encoding.Unicode);
                                        SetFullControlPermissionsToEveryone(DornezoCAMdskPath);
                                    }
                                    Logger.Log($"Update DornezoCAMdskFile: {DornezoCAMdskPath}", Logger.LogMessageLevel.Info);
                                    // IniWriteValue is called statically with the target path,
                                    // once per key.
                                    INIFile.IniWriteValue("Files", "Language", LNG, DornezoCAMdskPath);
                                    // MUnits and Background fall back to "0" when the language
                                    // file lacks them, so both keys are always written.
                                    // ToolLibrary is written only when present, and otherwise that
                                    // key in the file is not touched.
                                    if (languageIni.DoesParameterExist("Defaults", "MUnits")) {
                                        toWrite = languageIni["Defaults", "MUnits"];
                                    }
                                    else {
                                        toWrite = "0";
                                    }
                                    INIFile.IniWriteValue("Defaults", "MUnits", toWrite, DornezoCAMdskPath);
                                    if (languageIni.DoesParameterExist("Defaults", "ToolLibrary")) {
                                        toWrite = languageIni["Defaults", "ToolLibrary"];
                                        INIFile.IniWriteValue("Defaults", "ToolLibrary", toWrite, DornezoCAMdskPath);
                                    }
                                    if (languageIni.DoesParameterExist("Defaults", "Background")) {
                                        toWrite = languageIni["Defaults", "Background"];
                                    }
                                    else {
                                        toWrite = "0";
                                    }
                                    INIFile.IniWriteValue("Defaults", "Background", toWrite, DornezoCAMdskPath);
                                }
                            }
                            if (SCModifierIni.DoesParameterExist(sectionName, "INPdskFile")) {
                                INPINI = AliasesHelper.INSTANCE.MakeFullPath(SCModifierIni[sectionName, "INPdskFile"], false);
                                if (INPINI.Length > 0) {
                                    // Unlike the .dsk folder above, the parent folder of this file
                                    // is created when it is missing.
                                    if (!Directory.Exists(Path.GetDirectoryName(INPINI))) {
                                        Directory.CreateDirectory(Path.GetDirectoryName(INPINI));
                                    }
                                    if (!File.Exists(INPINI)) {
                                        File.WriteAllText(INPINI, "", Encoding.Unicode);
                                        SetFullControlPermissionsToEveryone(INPINI);
                                    }
                                    Logger.Log($"Update INPdskFile: {INPINI}", Logger.LogMessageLevel.Info);
                                    if (languageIni.DoesParameterExist("Language", "Inplng")) {
                                        toWrite = languageIni["Language", "Inplng"];
                                    }
                                    else {
                                        // A missing Inplng writes an empty value instead of
                                        // skipping the key.
                                        toWrite = "";
                                    }
                                    INIFile.IniWriteValue("Paths", "Language file", toWrite, INPINI);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc) {
                Logger.Error(exc);
            }
        }

        /// <summary>
        /// Writes every key of every section in sourceFile into destFile through IniWriteValue. A
        /// missing destFile is first created empty and opened to everyone. Keys that exist only in
        /// destFile are never written, so they stay as they are.
        /// </summary>
        public static void CopyAllParamsFrom(string sourceFile, string destFile) {
            try {
                if (!File.Exists(destFile)) {
                    // Dispose closes the handle that File.Create returns, so the permission change
                    // and the later writes can open the file.
                    File.Create(destFile).Dispose();
                    SetFullControlPermissionsToEveryone(destFile);
                }
                INIFile sourceIni = new INIFile(sourceFile);
                INIFile destIni = new INIFile(destFile);

                foreach (var section in sourceIni._sections) {
                    foreach (var keyValue in section.Value) {
                        INIFile.IniWriteValue(section.Key, keyValue.Key, keyValue.Value, destFile);
                    }
                }
            }
            catch (Exception exc) {
                Logger.Error(exc);
            }
        }

        /// <summary>
        /// For each of EXTRACTFILESECTION1 to EXTRACTFILESECTIONN, resolves SourceFile and
        /// DestinationFolder. It splits SourceFile at its last backslash into a folder and a
        /// file-name pattern, then processes every match. Files ending in .exe are run with /auto
        /// and the quoted destination, and any other file is opened as a zip archive and extracted
        /// over existing files. The destination folder must already exist.
        /// </summary>
        private static void ExtractFilesSection(int sectionsCount) {

            for (int i = 1; i <= sectionsCount; i++) {
                try {
                    string sectionName = $"EXTRACTFILESECTION{i}";
                    string fileName = "";
                    string destinationFolder = "";
                    if (SCModifierIni.DoesParameterExist(sectionName, "SourceFile")) {
                        fileName = AliasesHelper.INSTANCE.MakeFullPath(SCModifierIni[sectionName, "SourceFile"], true);
                    }
                    if (SCModifierIni.DoesParameterExist(sectionName, "DestinationFolder")) {
                        destinationFolder = AliasesHelper.INSTANCE.MakeFullPath(SCModifierIni[sectionName, "DestinationFolder"], false);
                    }
                    if (fileName.Length > 0 && destinationFolder.Length > 0 && System.IO.Directory.Exists(destinationFolder)) {
                        // For example, C:\Pkg\*.zip splits into basePath C:\Pkg\ and pattern
                        // *.zip. With no backslash, LastIndexOf returns -1, so the pattern is the
                        // whole path and basePath is empty, which makes GetFiles throw and skips
                        // the section.
                        string baseFileName = fileName.Substring(fileName.LastIndexOf("\\") + 1);
                        string basePath = fileName.Substring(0, fileName.LastIndexOf("\\") + 1);
                        string[] pathes = System.IO.Directory.GetFiles(basePath, baseFileName);
                        foreach (string path in pathes) {
                            try {
                                Logger.Log($"Extract Additional File: {fileName}", Logger.LogMessageLevel.Info);
                                // The extension test ignores case, so a file ending in .EXE also
                                // runs as a program.
                                if (Path.GetExtension(path).ToLower().Equals(".exe")) {
                                    try {
                                        using (Process exeProcess = new Process()) {
                                            exeProcess.StartInfo.FileName = path;
                                            // The argument string starts with a space and wraps
                                            // the destination in quotes, for example  /auto
                                            // "C:\Out", so a destination with spaces stays one
                                            // argument.
                                            exeProcess.StartInfo.Arguments = " /auto \"" + destinationFolder + "\"";
                                            exeProcess.StartInfo.RedirectStandardOutput = true;
                                            // Redirecting standard output requires UseShellExecute
                                            // to be false.
                                            exeProcess.StartInfo.UseShellExecute = false;
                                            exeProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                            exeProcess.Start();
                                            // The console output is read to its end, so a full pipe
                                            // can't block the package. Waiting for exit puts the
                                            // package's output in place before later sections move,
                                            // delete or open it. The exit code is not checked.
                                            exeProcess.StandardOutput.ReadToEnd();
                                            exeProcess.WaitForExit();
                                        }
                                    }
                                    catch (Exception exc) {
                                        Logger.Error(exc);
                                    }
                                }
                                else {
                                    if (System.IO.Directory.Exists(destinationFolder)) {
                                        System.IO.Directory.CreateDirectory(destinationFolder);
                                    }
                                    using (Ionic.Zip.ZipFile zip1 = Ionic.Zip.ZipFile.Read(path)) {
                                        // OverwriteSilently replaces files that already exist in
                                        // the destination instead of stopping with an error.
                                        zip1.ExtractAll(destinationFolder, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                                    }
                                }
                            }
                            catch (Exception exc) {
                                Logger.Error(exc);
                            }
                        }
                    }
                    else {
                        // This branch is reached when SourceFile or DestinationFolder is missing
                        // or resolves to an empty path, or when the destination folder does not
                        // exist.
                        Logger.Log($"Extract files. Incorrect params. Source file: {SCModifierIni[sectionName, "SourceFile"]} Decoded Alias: {fileName}. Destination: {destinationFolder}", Logger.LogMessageLevel.Info);
                    }
                }
                catch (Exception exc) {
                    Logger.Error(exc);
                }
            }
        }

        /// <summary>
        /// For each of OPENACCESSSECTION1 to OPENACCESSSECTIONN, resolves each FolderK and FileK
        /// through MakeFullPath and passes the result to SetFullControlPermissionsToEveryone.
        /// Folders that resolve to an empty path or don't exist are logged and skipped, while files
        /// are checked only for an empty path. Each entry has its own try, so one failure doesn't
        /// stop the rest.
        /// </summary>
        private static void OpenAccessSection(int sectionsCount) {

            for (int i = 1; i <= sectionsCount; i++) {
                try {
                    string sectionName = $"OPENACCESSSECTION{i}";
                    bool withSubFolders = false;
                    int foldersCount = 0;
                    int filesCount = 0;
                    if (SCModifierIni.DoesParameterExist(sectionName, "WithSubFolders")) {
                        withSubFolders = int.Parse(SCModifierIni[sectionName, "WithSubFolders"]) > 0;
                    }
                    if (SCModifierIni.DoesParameterExist(sectionName, "FoldersCount")) {
                        foldersCount = int.Parse(SCModifierIni[sectionName, "FoldersCount"]);
                    }
                    if (SCModifierIni.DoesParameterExist(sectionName, "FilesCount")) {
                        filesCount = int.Parse(SCModifierIni[sectionName, "FilesCount"]);
                    }
                    for (int foldersIndex = 1; foldersIndex <= foldersCount; foldersIndex++) {
                        try {
                            // Unlike the other handlers, this key is read without a
                            // DoesParameterExist check, so whatever the indexer does for a missing
                            // FolderK ends in this entry's catch.
                            string folderPath = AliasesHelper.INSTANCE.MakeFullPath(SCModifierIni[sectionName, $"Folder{foldersIndex}"], false);
                            if (folderPath.Length == 0) {
                                Logger.Log($"Make full path from alias error. {SCModifierIni[sectionName, $"Folder{foldersIndex}"]}. Path:{folderPath}", Logger.LogMessageLevel.Info);
                                continue;
                            }
                            if (!System.IO.Directory.Exists(folderPath)) {
                                Logger.Log($"Folder is not exists.  {SCModifierIni[sectionName, $"Folder{foldersIndex}"]}. Path:{folderPath}", Logger.LogMessageLevel.Info);
                                continue;
                            }
                            Logger.Log($"Open access to {folderPath}", Logger.LogMessageLevel.Info);
                            SetFullControlPermissionsToEveryone(folderPath);
                        }
                        catch (Exception exc) {
                            Logger.Error(exc);
                        }
                    }
                    for (int fileIndex = 1; fileIndex <= filesCount; fileIndex++) {
                        try {
                            string file = AliasesHelper.INSTANCE.MakeFullPath(SCModifierIni[sectionName, $"File{fileIndex}"], false);
                            if (file.Length == 0) {
                                Logger.Log($"Make full path from alias error. {SCModifierIni[sectionName, $"File{fileIndex}"]}. Path:{file}", Logger.LogMessageLevel.Info);
                                continue;
                            }
                            Logger.Log($"Open access to {file}", Logger.LogMessageLevel.Info);
                            SetFullControlPermissionsToEveryone(file);
                        }
                        catch (Exception exc) {
                            Logger.Error(exc);
                        }
                    }
                }
                catch (Exception exc) {

                    Logger.Error(exc);
                }
            }
        }

        /// <summary>
        /// Gives the Everyone group (WorldSid) full control through two allow rules on one security
        /// object. The Set rule applies to the path itself and replaces Everyone's existing allow
        /// rules there. The Add rule is inherited by child files and folders only. Both rules are
        /// saved by the single SetAccessControl call at the end, and a false isModified is logged
        /// but does not stop the save.
        /// </summary>
        public static void SetFullControlPermissionsToEveryone(string path) {
            try {
                SecurityIdentifier everyoneSID = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                FileSystemAccessRule everyoneAccessRule = new FileSystemAccessRule(
                    everyoneSID,
                    FileSystemRights.Write | FileSystemRights.ReadAndExecute | FileSystemRights.Delete | FileSystemRights.FullControl,
                    InheritanceFlags.None,
                    PropagationFlags.NoPropagateInherit,
                    AccessControlType.Allow);

                DirectoryInfo dInfo = new DirectoryInfo(path);
                DirectorySecurity dSecurity = dInfo.GetAccessControl(AccessControlSections.Access);
                dSecurity.ModifyAccessRule(AccessControlModification.Set, everyoneAccessRule, out bool isModified);
                if (!isModified) {
                    Logger.Log("Failed to give full-control permission to all users for path " + path, Logger.LogMessageLevel.Info);
                }
                FileSystemAccessRule fileSystemAccessRuleToInherit = new FileSystemAccessRule(
                           everyoneSID,
                    FileSystemRights.Write | FileSystemRights.ReadAndExecute | FileSystemRights.Delete | FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.InheritOnly,
                    AccessControlType.Allow);
                dSecurity.ModifyAccessRule(AccessControlModification.Add, fileSystemAccessRuleToInherit, out bool isModified2);
                if (!isModified2) {
                    Logger.Log("Failed to give full-control permission inheritance to all users for " + path, Logger.LogMessageLevel.Info);
                }
                dInfo.SetAccessControl(dSecurity);
            }
            catch (Exception exc) {

                Logger.Error(exc);
            }
        }
    }
}
