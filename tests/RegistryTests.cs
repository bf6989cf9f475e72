/*
 * Exercises the uninstaller's registry helpers against the real LocalMachine and ClassesRoot
 * hives. It writes install, component and uninstall entries and reads them back as local modules.
 * It also covers Windows version detection, NSIS and MSI command lines, MSI product lookup by
 * packed GUID, and launcher protocol keys. Each test runs with a company name set in the
 * constructor. Dispose deletes the base and uninstall keys before base.Dispose, so keys left by a
 * failed assertion are still removed. Tests that add keys under shared system paths record whether
 * the parent existed and delete only what they added.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using SharedSources;
using uninstaller.Helpers;
using Xunit;
using static SharedSources.InstallerTechnologies;

public class RegistryTests : ConstantsScope
{
    public RegistryTests()
    {
        // xUnit builds a new instance for every test, so this runs before each one.
        PublicConstants.CompanyName = "DornezoCAM Tests";
    }

    public override void Dispose()
    {
        // The false argument makes a missing key a no-op instead of an exception, so Dispose also
        // works for tests that never wrote these keys.
        Registry.LocalMachine.DeleteSubKeyTree(PublicConstants.BasicRegKey, false);
        Registry.LocalMachine.DeleteSubKeyTree(PublicConstants.UninstallRegKey + PublicConstants.DistribName, false);
        base.Dispose();
    }

    [Fact]
    public void InstallInfo_IsReadBackAsLocalModules_AndRemoved()
    {
        PublicConstants.InstallationFolder = "/opt/cam";
        Assert.True(RegistryHelper.WriteInstallInfo());
        // The same module object is written twice, with the version changed in between. The
        // readback below expects one entry carrying the later version, with the timestamp kept.
        var main = new RemoteModule { Name = "main", Version = "17.0.5", TimeStamp = "2026-01-02" };
        Assert.True(RegistryHelper.WriteComponentInfo(main, "/opt/cam", InstallerTechnology.MSI));
        Assert.True(RegistryHelper.WriteComponentInfo(new RemoteModule { Name = "help" }, "/opt/cam", InstallerTechnology.NSIS));
        main.Version = "17.0.6";
        Assert.True(RegistryHelper.WriteComponentInfo(main, "/opt/cam", InstallerTechnology.MSI));
        Assert.True(RegistryHelper.WriteUninstallInfo());

        var modules = LocalModulesManager.GetLocalModules(PublicConstants.MainRegistryKey);
        // The component written as "main" is expected back under the name "Kernel", and deleting
        // by "main" later removes it.
        LocalModule kernel = modules.Find(m => m.Name == "Kernel");
        // Three component writes but two distinct names, so exactly two modules are expected.
        Assert.Equal(2, modules.Count);
        Assert.Equal(("17.0.6", "2026-01-02", InstallerTechnology.MSI), (kernel.Version, kernel.Timestamp, kernel.InstallerTechnology));
        Assert.Equal(RegistryHelper.GetCommandLine("/opt/cam", InstallerTechnology.MSI, "En"), kernel.CmdLnInst);
        Assert.Equal(RegistryHelper.GetUninstallParam("/opt/cam"), kernel.CmdLnUninst);
        Assert.Equal("/opt/cam", PublicConstants.MainRegistryKey.GetValue("INSTDIR"));
        Assert.Equal(RegistryHelper.GetCAMExeFileName(), PublicConstants.MainRegistryKey.GetValue("ExecuteCommand"));
        Assert.Equal("DornezoCAM 17", RegistryHelper.GetUninstallKey().GetValue("DisplayName"));

        Assert.True(RegistryHelper.DeleteComponentInfo(new LocalModule { Name = "main" }));
        Assert.Equal("help", Assert.Single(LocalModulesManager.GetLocalModules(PublicConstants.MainRegistryKey)).Name);
        Assert.True(RegistryHelper.DeleteUninstallInfo());
        Assert.Null(Registry.LocalMachine.OpenSubKey(PublicConstants.UninstallRegKey + PublicConstants.DistribName));
        Assert.True(RegistryHelper.DeleteMainRegistry());
        // After DeleteMainRegistry the MainRegistryKey property is expected to be null.
        // GetLocalModules given that null key is expected to return an empty list, not throw.
        Assert.Null(PublicConstants.MainRegistryKey);
        Assert.Empty(LocalModulesManager.GetLocalModules(PublicConstants.MainRegistryKey));
    }

    [Fact]
    public void WindowsVersion_IsReadOnA32BitWindows()
    {
        const string current = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        // The existence of the parent is checked, so the finally block removes the whole "Windows
        // NT" subtree only when this test created it.
        bool existed = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT") != null;
        using (RegistryKey key = Registry.LocalMachine.CreateSubKey(current))
            key.SetValue("ProductName", "Windows 7 Professional");
        try
        {
            // WindowsVersion is cleared before the check and again in finally, so the check starts
            // from no stored value and none from the fake ProductName stays behind.
            PublicConstants.WindowsVersion = null;
            Assert.True(OSHelper.IsWindows7());
        }
        finally
        {
            PublicConstants.WindowsVersion = null;
            Registry.LocalMachine.DeleteSubKeyTree(existed ? current : @"SOFTWARE\Microsoft\Windows NT");
        }
    }

    /// <summary>
    /// Pulls the digits between "/lang=" or "LANG=" and the next space, e.g. "/lang=12 \"/Comp"
    /// gives "12". With no match Groups[1].Value is "". This lets the expected strings take the
    /// language number from the command itself.
    /// </summary>
    static string Lang(string cmd) => Regex.Match(cmd, @"(?:/lang|LANG)=(\d+) ").Groups[1].Value;

    [Fact]
    public void GetCommandLine_ForNsis_AddsForce32ForA32BitInstall()
    {
        PublicConstants.Is64BitOperatingSystem = true;
        string cmd = RegistryHelper.GetCommandLine(@"C:\CAM", InstallerTechnology.NSIS, "En");
        Assert.Equal("/NCRC /S \"/StartMenuGroup=DornezoCAM 17\" \"/UnKey=Remote\" \"/UnDir=C:\\CAM\\Uninstallers\\Remote\" /lang=" + Lang(cmd) +
            " \"/CompanyName=DornezoCAM Tests\" \"/ProductName=DornezoCAM\" \"/Version=17\" \"/EXEName=DornezoCAM\" \"/DealerID=En\" /D=C:\\CAM", cmd);
        // With Force32 on a 64-bit OS, the only expected change is a "/Force32 " prefix on the
        // otherwise identical command.
        PublicConstants.Force32Enabled = true;
        Assert.Equal("/Force32 " + cmd, RegistryHelper.GetCommandLine(@"C:\CAM", InstallerTechnology.NSIS, "En"));
    }

    [Fact]
    public void GetCommandLine_ForMsi_PassesTheLogAndTheTransform()
    {
        string cmd = RegistryHelper.GetCommandLine(@"C:\CAM", InstallerTechnology.MSI, "Ru", LogFn: @"C:\t\m.txt");
        Assert.Equal("STARTMENUGROUP=\"DornezoCAM 17\" LANG=" + Lang(cmd) + " COMPANYNAME=\"DornezoCAM Tests\" PRODUCTNAME=\"DornezoCAM\" VERSION=17 " +
            "EXENAME=\"DornezoCAM\" DealerID=\"En\" INSTALLPATH=\"C:\\CAM\" /lv \"C:\\t\\m.txt\" /quiet /norestart ARPSYSTEMCOMPONENT=1 " +
            "MSINEWINSTANCE=1 TRANSFORMS=\":Ru\" REINSTALLMODE=maus", cmd);
        // The fourth positional argument set to true is expected to drop ARPSYSTEMCOMPONENT from
        // the MSI command.
        Assert.DoesNotContain("ARPSYSTEMCOMPONENT", RegistryHelper.GetCommandLine(@"C:\CAM", InstallerTechnology.MSI, "Ru", true));
    }

    [Fact]
    public void GetUninstallParam_EndsWithTheInstallFolder()
    {
        Assert.Equal("\"/S\" \"/StartMenuGroup=DornezoCAM 17\" \"/LogFile=C:\\CAM\\un_child.log\" \"/UnKey=Remote\" \"/CompanyName=DornezoCAM Tests\" " +
            "\"/ProductName=DornezoCAM\" \"/Version=17\" \"/EXEName=DornezoCAM\" \"/DealerID=En\" _?=C:\\CAM", RegistryHelper.GetUninstallParam(@"C:\CAM"));
    }

    [Fact]
    public void MsiGUIDChecker_FindsTheProductUnderItsPackedGuid()
    {
        // Packed form of the GUID used below. The first three groups are reversed whole (12345678
        // to 87654321, ABCD to DCBA, EF01 to 10FE). Each byte of the last two groups has its hex
        // digits swapped (23 45 to 32 54, 67 89 AB CD EF 01 to 76 98 BA DC FE 10).
        const string packed = @"Installer\Products\87654321DCBA10FE32547698BADCFE10";
        bool installerExisted = Registry.ClassesRoot.OpenSubKey("Installer") != null;
        // CreateSubKey returns an open key, which is closed at once because only the key's
        // existence matters.
        Registry.ClassesRoot.CreateSubKey(packed).Close();
        try
        {
            Assert.True(MsiGUIDChecker.IsModuleInstalled("{12345678-ABCD-EF01-2345-6789ABCDEF01}"));
            // Only the last digit differs, so its packed name differs and no key is found.
            Assert.False(MsiGUIDChecker.IsModuleInstalled("{12345678-ABCD-EF01-2345-6789ABCDEF02}"));
            // The fourth group has three digits, so the string is expected to be rejected instead
            // of packed.
            Assert.False(MsiGUIDChecker.IsModuleInstalled("{12345678-ABCD-EF01-234-6789ABCDEF01}"));
            Assert.False(MsiGUIDChecker.IsModuleInstalled("not a guid"));
        }
        finally
        {
            Registry.ClassesRoot.DeleteSubKeyTree(installerExisted ? packed : "Installer");
        }
    }

    [Fact]
    public void LauncherProtocols_AreCreatedForTheCamAndDeleted()
    {
        // The "N" format gives 32 hex digits with no hyphens, making a unique folder name.
        string dir = Path.Combine(Path.GetTempPath(), "LauncherTests_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string cam = Path.Combine(dir, "DornezoCAM.exe");
        File.WriteAllText(cam, "");
        // Protocol key suffix. For example, Duid "En", a release build and CamVersion "17" give
        // "Enrl17Launcher"; a night build uses "nb" instead of "rl".
        string end = PublicConstants.Duid + (PublicConstants.Build == Builds.Types.Night ? "nb" : "rl") + PublicConstants.CamVersion + "Launcher";
        try
        {
            LaunchProtocolRegistryHelper.CreateOrUpdateLauncherProtocols(cam);
            // GetValue("") reads the key's default value, which holds the quoted exe path followed
            // by -- and the quoted %1 argument.
            using (RegistryKey command = Registry.ClassesRoot.OpenSubKey("DornezoCAM" + end + @"\shell\open\command"))
                Assert.Equal("\"" + cam + "\" -- \"%1\"", command.GetValue(""));
            // The LicenseManager handler is expected to point at LicenseManagerGUI.exe in the same
            // folder as the given exe.
            using (RegistryKey command = Registry.ClassesRoot.OpenSubKey("LicenseManager" + end + @"\shell\open\command"))
                Assert.Equal("\"" + Path.Combine(dir, "LicenseManagerGUI.exe") + "\" -- \"%1\"", command.GetValue(""));
            Assert.Null(Registry.ClassesRoot.OpenSubKey("MachineMaker" + end));

            // Both protocol keys are expected to be gone afterwards, not just emptied.
            LaunchProtocolRegistryHelper.DeleteLauncherProtocols();
            Assert.Null(Registry.ClassesRoot.OpenSubKey("DornezoCAM" + end));
            Assert.Null(Registry.ClassesRoot.OpenSubKey("LicenseManager" + end));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
