/*
 * Removes every locally registered module and then, if each one was handled, the product's files,
 * registry entries and desktop shortcut. UninstallProcess drives the run. It reorders
 * App.LocalModules so the modules named kernel and author go last, then waits for three named
 * mutexes to be free and takes them. It stops helper processes through KillCAMChildProcs and
 * SendSocketMessage, and runs each module's uninstaller according to its installer technology.
 * After the loop it calls FolderCleaner.StartClean and RegistryHelper, removes launcher protocols
 * and releases the mutexes. App.LocalModules and PublicConstants.MainRegistryKey are the shared
 * state read throughout.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using SharedSources;
using static SharedSources.InstallerTechnologies;

namespace SelreFen.Helpers
{
    /// <summary>
    /// Holds only static members: UninstallProcess is the entry point and the private methods are
    /// its steps.
    /// </summary>
    public class UninstallHelper
    {
        /// <summary>
        /// Deletes name.lnk from the current user's desktop folder when it exists. A missing file
        /// does nothing, and any error is logged rather than thrown, so the caller's cleanup
        /// sequence goes on.
        /// </summary>
        private static void DeleteShortcut(string name)
        {
            try
            {
                Logger.Log("Remove lnk " + name);
                string desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                string shortcutAddress = desktopFolder + "\\" + name + ".lnk";
                Logger.Log("shortcutAddress " + shortcutAddress);
                if (File.Exists(shortcutAddress))
                {
                    Logger.Log("Found shortcut");
                    File.Delete(shortcutAddress);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Деинсталляция всех модулей.
        /// </summary>
        public static void UninstallProcess(bool needLoadLocalModules = false)
        {
            // With needLoadLocalModules set, App.LocalModules is reloaded from the main registry
            // key. Otherwise the list already in App.LocalModules is used as it is, and it must
            // not be null, since its Count is read further down.
            Logger.Log("Started UninstallProcess");
            if (needLoadLocalModules)
            {
                Logger.Log("Get Local Modules");
                App.LocalModules = LocalModulesManager.GetLocalModules(PublicConstants.MainRegistryKey);
                Logger.Log("Local Modules count: " + App.LocalModules.Count);
            }

            // Runs before the module loop, so the loop reaches the kernel and author modules last;
            // it reorders App.LocalModules in place.
            PrepareForUninstall();

            // Polls once a second until IsMutexOwned returns false for all three mutex names.
            // There is no time limit, so the call blocks for as long as any of them stays owned.
            while (PublicConstants.CommonUtils.IsMutexOwned(PublicConstants.camMutex) || PublicConstants.CommonUtils.IsMutexOwned(PublicConstants.camMutex1) || PublicConstants.CommonUtils.IsMutexOwned(PublicConstants.camMutex2))
                Thread.Sleep(1000);

            // Held from creation until the release at the end of this method. Any that were not
            // created stay null and are skipped at release.
            Mutex camMutexObj = null;
            Mutex camVistaMutexObj = null;
            Mutex camMutexVista2Obj = null;

            try
            {
                // If one constructor throws, the ones after it are not created and stay null; the
                // empty catch lets the uninstall continue without them.
                camMutexObj = new Mutex(true, PublicConstants.camMutex);
                camVistaMutexObj = new Mutex(true, PublicConstants.camMutex1);
                camMutexVista2Obj = new Mutex(true, PublicConstants.camMutex2);
            }
            catch (Exception) { }

            if (PublicConstants.MainRegistryKey != null)
            {
                Logger.Log("Get DornezoCAMExeFn");
                // Replaces the stored executable value with the registry value ExecuteCommand,
                // keeping the current value as the default when the registry value is absent.
                PublicConstants.DornezoCAMExeFn = PublicConstants.MainRegistryKey.GetValue("ExecuteCommand", PublicConstants.DornezoCAMExeFn).ToString();
                Logger.Log("Get DornezoCAMExeFn = " + PublicConstants.DornezoCAMExeFn);
            }

            Logger.Log("Kill child modules");
            // Runs before the module loop, so the helper processes are already stopped when the
            // uninstallers start.
            KillCAMChildProcs();

            Logger.Log("Uninstall old modules: " + App.LocalModules.Count);

            // Every non-null module that reaches the try block below adds one, whether its
            // uninstaller ran, was skipped or threw. The full cleanup after the loop runs only
            // when this count equals App.LocalModules.Count. An exception in the per-module setup
            // before that try leaves the method altogether.
            int indexDeletedModule = 0;

            string exePath = null;
            if (PublicConstants.MainRegistryKey != null)
            {
                var tempExePath = PublicConstants.MainRegistryKey.GetValue("INSTDIR");
                if (tempExePath != null)
                    exePath = tempExePath.ToString();
            }

            // Modules run in list order, so the kernel and author modules come last; null entries
            // are passed over and not counted.
            foreach (LocalModule localModule in App.LocalModules)
            {
                if (localModule != null)
                {
                    bool enabledInstall = true;

                    // A fresh temp path for each module. Only the MSI branch hands it to the
                    // uninstaller, as the /lv log target; after the process ends the file is read
                    // into the main log and deleted.
                    string logPath = Path.GetTempPath() + Guid.NewGuid().ToString() + ".txt";
                    ProcessStartInfo psi = new ProcessStartInfo();
                    // The NSIS branch runs the module's own uninstaller directly, with a /VERSION
                    // argument and a _?= argument built from its stored command line.
                    if (localModule.InstallerTechnology == InstallerTechnology.NSIS)
                    {
                        Logger.Log("Check installer teechnology: NSIS");
                        psi.FileName = localModule.FilenarmeUninst;
                        string logFile = "";
                        try
                        {
                            // The directory of the uninstaller executable becomes the _?= value.
                            // If GetDirectoryName throws, logFile stays empty and _?= gets no
                            // path.
                            logFile = Path.GetDirectoryName(localModule.FilenarmeUninst);
                        }
                        catch (Exception) { Logger.Log("Error unknown uninstaller for module " + localModule.Name); }



                        if (localModule.CmdLnUninst.Contains("_?="))
                        {
                            Logger.Log("Found working directory ?= in " + localModule.CmdLnUninst);
                            string cmdLnUninst = localModule.CmdLnUninst;
                            cmdLnUninst = cmdLnUninst.Remove(cmdLnUninst.IndexOf("_?="));
                            cmdLnUninst = cmdLnUninst + "_?=" + logFile;
                            Logger.Log("New working directory ?= in " + cmdLnUninst);
                            psi.Arguments = cmdLnUninst;

                        }
                        else
                        {
                            Logger.Log("Unknown working directory ?= in " + localModule.CmdLnUninst);
                            psi.Arguments = localModule.CmdLnUninst + " _?=" + logFile;
                            Logger.Log("New working directory ?= in " + psi.Arguments);

                        }
                        // Prepended last, so the final line starts with "/VERSION=<CamVersion>" as
                        // one quoted argument, followed by the arguments built above.
                        psi.Arguments = "\"/VERSION=" + PublicConstants.CamVersion + "\" " + psi.Arguments;
                        psi.UseShellExecute = false;
                    }
                    else if (localModule.InstallerTechnology == InstallerTechnology.MSI)
                    {
                        Logger.Log("Check installer teechnology: MSI");
                        Logger.Log("Check is module really installed: " + localModule.ProductCode);
                        // Only a product code that MsiGUIDChecker reports as installed is passed
                        // to msiexec. Otherwise enabledInstall is cleared and the module is only
                        // dropped from the component registry further down.
                        if (uninstaller.Helpers.MsiGUIDChecker.IsModuleInstalled(localModule.ProductCode))
                        {
                            Logger.Log("Module is installed: " + localModule.ProductCode);

                            // The backup runs before the uninstall, and only for the module named
                            // machines (in any case) whose version exactly equals
                            // MachinesBackup.MACHINES_MODULE_VERSION.
                            if (localModule.Name.ToLower().Equals("machines") && localModule.Version.Equals(uninstaller.Helpers.MachinesBackup.MACHINES_MODULE_VERSION))
                            {
                                Logger.Log("Can make backup for custom schemas and fixtures");
                                uninstaller.Helpers.MachinesBackup.BackupCustomSchemasAndFixtures(localModule.Path);
                            }


                            string logParam = " /lv " + "\"" + logPath + "\"";
                            string localModuleCmdLnInst = localModule.CmdLnInst;

                            // The install command line is reused as extra properties for the
                            // removal, with these two property assignments cut out by plain
                            // substring replacement; the rest of the string is kept.
                            localModuleCmdLnInst = localModuleCmdLnInst.Replace("MSINEWINSTANCE=1", "");
                            localModuleCmdLnInst = localModuleCmdLnInst.Replace("ARPSYSTEMCOMPONENT=1", "");

                            psi.FileName = "msiexec"; //see https://docs.microsoft.com/en-us/windows/win32/msi/uninstalling-an-application
                            // Example: product code {P} and install line "A=1 MSINEWINSTANCE=1"
                            // give /x {P} /qn /quiet /norestart /lv "<temp>.txt" A=1, followed by
                            // a trailing space left by the removal. /lv writes a verbose log to
                            // logPath.
                            psi.Arguments = "/x " + localModule.ProductCode + " /qn /quiet /norestart" + logParam + " " + localModuleCmdLnInst;
                            psi.UseShellExecute = true;
                        }
                        else
                        {
                            Logger.Log("Module is not really installed: " + localModule.ProductCode);
                            Logger.Log("Skip: " + localModule.ProductCode);
                            enabledInstall = false;
                        }
                    }
                    else
                    {
                        Logger.Log("Unknown installer technology, skip uninstall");
                        enabledInstall = false;
                    }


                    // When both checks are true, this overrides the shell-execute choice made
                    // above for either technology, so the MSI branch then also starts msiexec
                    // without the shell.
                    if (OSHelper.IsVirtualMachine() && OSHelper.IsWindows7())
                    {
                        Logger.Log("Windows 7 on Virtual machine. Shellexecute will fail here");
                        psi.UseShellExecute = false;
                    }

                    // A Process object is created for every module, but Start runs only when
                    // enabledInstall is true. Skipped modules still fall through to
                    // DeleteComponentInfo.
                    using (Process p = new Process { StartInfo = psi })
                    {
                        try
                        {
                            if (enabledInstall) //не запускаем удаление, если модуль НЕ установлен
                            {

                                if (OSHelper.IsWindows7())
                                {
                                    Logger.Log("Windows 7 = true");
                                }
                                if (OSHelper.IsVirtualMachine())
                                {
                                    Logger.Log("Virtual machine = true");
                                }
                                Logger.Log("Execute " + psi.FileName);
                                Logger.Log("Args " + psi.Arguments);

                                p.Start();

                                Logger.Log("Process has been started");
                                // With NeedCheckUninstallTime, maxtimer goes 300000, 299000, ...
                                // 0, allowing up to 301 one-second waits (about five minutes)
                                // before the process is killed. Without it, WaitForExit blocks
                                // until exit, so only the capped wait can leave the process
                                // running for the Kill below.
                                int maxtimer = 300000;
                                int step = 1000;

                                if (localModule.NeedCheckUninstallTime())
                                {
                                    Logger.Log("NeedCheckUninstallTime=true, so it may be necessary to kill prrocess");

                                    while ((maxtimer >= 0) && (!p.HasExited))
                                    {
                                        p.WaitForExit(step);
                                        maxtimer -= step;
                                    }
                                }
                                else
                                {
                                    Logger.Log("NeedCheckUninstallTime=false");
                                    p.WaitForExit();
                                }

                                if (!p.HasExited)
                                {
                                    Logger.Log("Killing process");
                                    p.Kill();
                                }

                                try
                                {
                                    // The msiexec log is folded into the main log at Info level,
                                    // in full when App.ExtendedLogs is set, and then deleted. A
                                    // failure here is logged and does not count as a failed
                                    // uninstall.
                                    if (File.Exists(logPath))
                                    {
                                        Logger.IncludeLogFile(logPath, Logger.LogMessageLevel.Info, App.ExtendedLogs);
                                        File.Delete(logPath);
                                    }
                                }
                                catch (Exception x) { Logger.Error(x); }

                                Logger.Log("Uninstalled module: " + localModule.Name);

                            }
                            // Runs for started and skipped modules alike, removing the module's
                            // registry record even when no uninstaller ran. If it throws, the
                            // catch below still counts the module.
                            RegistryHelper.DeleteComponentInfo(localModule);
                            indexDeletedModule++;
                        }
                        catch (Exception e)
                        {
                            // An exception from Start, the wait or the registry removal is logged
                            // and the module is still counted, so one failing module does not stop
                            // the loop.
                            Logger.Log("Failed Uninstall: " + e.Message);
                            indexDeletedModule++;
                        }
                    }
                }
            }
            try
            {
                // Files, registry keys and the desktop shortcut are removed only when the count
                // matches, while the launcher protocols below are removed either way. An exception
                // in any of these steps skips the steps after it.
                if (indexDeletedModule == App.LocalModules.Count)
                {
                    Logger.Log("Successfully Uninstalled all modules");
                    Logger.Log("Clean folders/files");
                    Models.Cleaner.FolderCleaner.StartClean();
                    Logger.Log("Delete main registry");
                    RegistryHelper.DeleteMainRegistry();
                    Logger.Log("Delete uninstall reg key");
                    RegistryHelper.DeleteUninstallInfo();
                    Logger.Log("Delete lnk from desktop");
                    DeleteShortcut(PublicConstants.Vis_ProductName);
                }
            }
            catch (Exception e)
            {
                Logger.Log("Delete main registry " + PublicConstants.MainRegkey + " error: " + e.Message);
            }
            LaunchProtocolRegistryHelper.DeleteLauncherProtocols();

            try
            {
                // A mutex that already existed is not owned, and ReleaseMutex throws for it; it is
                // still closed, and so are the others.
                if (camMutexObj != null)
                {
                    Logger.Log("Release mutex");
                    try { camMutexObj.ReleaseMutex(); } catch (ApplicationException) { }
                    camMutexObj.Close();
                }

                if (camVistaMutexObj != null)
                {
                    Logger.Log("Release mutex vista");
                    try { camVistaMutexObj.ReleaseMutex(); } catch (ApplicationException) { }
                    camVistaMutexObj.Close();
                }

                if (camMutexVista2Obj != null)
                {
                    Logger.Log("Release mutex vista 2");
                    try { camMutexVista2Obj.ReleaseMutex(); } catch (ApplicationException) { }
                    camMutexVista2Obj.Close();
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }


        /// <summary>
        /// Последовательно закрываем дочерние процессы DornezoCAM X 
        /// </summary>
        private static void KillCAMChildProcs()
        {
            // Stops helpers in a fixed order: every process named ContainerManager, then
            // SCContainerManager, then a close request on local port 9091, then javaw processes
            // whose executable path matches the product folder. Each kill is tried separately, so
            // one failure is logged and the rest continue.
            Logger.Log("Find and kill ContainerManager.exe");
            foreach (Process p in Process.GetProcessesByName("ContainerManager"))
            {
                try
                {
                    p.Kill();
                    Logger.Log("kill ContainerManager");
                }
                catch (Exception x)
                {
                    Logger.Log("Failed to kill ContainerManager: " + x.Message);
                }
            }

            Logger.Log("Find and kill SCContainerManager.exe");
            foreach (Process p in Process.GetProcessesByName("SCContainerManager"))
            {
                try
                {
                    p.Kill();
                    Logger.Log("kill SCContainerManager");
                }
                catch (Exception x)
                {
                    Logger.Log("Failed to kill SCContainerManager: " + x.Message);
                }
            }

            // Sent after the container managers are killed and before javaw is checked. If nothing
            // listens on 9091, the resulting SocketException is dropped silently.
            SendSocketMessage(9091, "close");

            foreach (Process p in Process.GetProcessesByName("javaw"))
            {
                try
                {
                    // MainModule throws for processes this one cannot inspect, such as protected
                    // ones; that lands in the catch and the process is left running.
                    string pName = p.MainModule.FileName;
                    string camFolder = "DornezoCAM";
                    if (PublicConstants.ExeName != null)
                    {
                        camFolder = PublicConstants.ExeName;
                    }
                    // This is a case-insensitive substring match on the full executable path.
                    // camFolder falls back to "DornezoCAM" when ExeName is null.
                    if (pName.ToLower().Contains(camFolder.ToLower()))
                    {
                        p.Kill();
                        Logger.Log("kill javaw");
                    }
                }
                catch (Exception x)
                {
                    Logger.Log("Failed to kill ContainerManager: " + x.Message);
                }
            }
        }

        /// <summary>
        /// Connects over TCP to the given port at the first address DNS returns for the local host
        /// name, which may be IPv4 or IPv6. It sends the UTF-8 bytes of message, then two
        /// zero-length sends, and shuts the socket down. Every failure, including name resolution,
        /// is absorbed: socket and null-argument errors silently, other errors logged, and anything
        /// outside the inner try by the empty outer catch.
        /// </summary>
        private static void SendSocketMessage(int port, string message)
        {
            try
            {
                IPHostEntry ipHost = Dns.GetHostEntry(Dns.GetHostName());
                IPAddress ipAddr = ipHost.AddressList[0];
                IPEndPoint endPoint = new IPEndPoint(ipAddr, port);

                using (Socket socket = new Socket(ipAddr.AddressFamily, SocketType.Stream, ProtocolType.Tcp))
                {
                    try
                    {
                        socket.Connect(endPoint);

                        byte[] msg = Encoding.UTF8.GetBytes(message);
                        int bytesSend = socket.Send(msg);

                        msg = Encoding.UTF8.GetBytes("");
                        bytesSend = socket.Send(msg);
                        socket.Send(msg);

                        socket.Shutdown(SocketShutdown.Both);
                        socket.Close();
                    }

                    catch (ArgumentNullException) { }
                    catch (SocketException) { }
                    catch (Exception e)
                    {
                        Logger.Error(e);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Moves the modules named kernel and author to the end of App.LocalModules by removing and
        /// re-adding them; a module that is not found is left alone. For example, [a, kernel, b,
        /// author] becomes [a, b, author, kernel] after the first move and [a, b, kernel, author]
        /// after the second. Errors are logged, and the list keeps whatever order it had reached.
        /// </summary>
        private static void PrepareForUninstall()
        {
            try
            {
                LocalModule kernelModule = App.GetLocalModuleByName("kernel");
                LocalModule authorModule = App.GetLocalModuleByName("author");
                if (kernelModule != null)
                {
                    App.LocalModules.Remove(kernelModule);
                    App.LocalModules.Add(kernelModule);
                }
                if (authorModule != null)
                {
                    App.LocalModules.Remove(authorModule);
                    App.LocalModules.Add(authorModule);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }


        }
    }
}
