/*
 * Checks the uninstaller's folder cleaner and machine-schema backup on real temp folders and the
 * LocalMachine registry. The constructor sets the company name and creates a unique folder.
 * Dispose turns user-data cleaning back off, removes the base registry key and the folder if it
 * still exists, and then calls base.Dispose.
 */
using System;
using System.IO;
using Microsoft.Win32;
using SelreFen.Models.Cleaner;
using SharedSources;
using uninstaller.Helpers;
using Xunit;

public class UninstallerTests : ConstantsScope
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "UninstallerTests_" + Guid.NewGuid().ToString("N"));

    public UninstallerTests()
    {
        PublicConstants.CompanyName = "DornezoCAM Tests";
        Directory.CreateDirectory(dir);
    }

    public override void Dispose()
    {
        // This static switch is turned on by one test and reset here so later tests start with it
        // off.
        FolderCleaner.EnabledUserDataCleaning = false;
        Registry.LocalMachine.DeleteSubKeyTree(PublicConstants.BasicRegKey, false);
        // The check is needed because a cleaning pass with user data enabled removes the folder
        // itself.
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
        base.Dispose();
    }

    static void Touch(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, "x");
    }

    [Fact]
    public void StartClean_KeepsUserDataUnlessAsked_AndRemovesEmptiedFolders()
    {
        // INSTDIR points the cleaner at the temp folder, as the assertions below rely on.
        using (RegistryKey main = Registry.LocalMachine.CreateSubKey(PublicConstants.MainRegkey))
            main.SetValue("INSTDIR", dir);
        string remote = Path.Combine(dir, "Uninstallers", "Remote");
        Touch(Path.Combine(remote, "install.log"));
        Touch(Path.Combine(remote, "kernel.exe"));
        Touch(Path.Combine(remote, "Old", "old.exe"));
        Touch(Path.Combine(dir, "uninstaller.exe"));
        Touch(Path.Combine(dir, "stNLC.ini"));
        Touch(Path.Combine(dir, "Bin64", "DornezoCAM.exe"));
        Directory.CreateDirectory(Path.Combine(dir, "Empty", "Deeper"));

        // The first pass is expected to remove the Uninstallers tree, the nested empty folders and
        // uninstaller.exe, while keeping stNLC.ini and the Bin64 exe.
        FolderCleaner.StartClean();
        Assert.False(Directory.Exists(Path.Combine(dir, "Uninstallers")));
        Assert.False(Directory.Exists(Path.Combine(dir, "Empty")));
        Assert.False(File.Exists(Path.Combine(dir, "uninstaller.exe")));
        Assert.True(File.Exists(Path.Combine(dir, "stNLC.ini")));
        Assert.True(File.Exists(Path.Combine(dir, "Bin64", "DornezoCAM.exe")));

        // With the remaining exe gone and user-data cleaning on, the second pass is expected to
        // remove the whole folder.
        File.Delete(Path.Combine(dir, "Bin64", "DornezoCAM.exe"));
        FolderCleaner.EnabledUserDataCleaning = true;
        FolderCleaner.StartClean();
        Assert.False(Directory.Exists(dir));
    }

    [Fact]
    public void BackupCustomSchemasAndFixtures_CopiesBothFoldersIntoAFreshBackup()
    {
        string backup = Path.Combine(Path.GetTempPath(), "MachinesTemp");
        // A stale file is placed in the fixed backup folder first; the assertions expect it to be
        // gone, so the backup starts fresh.
        Touch(Path.Combine(backup, "CustomSchemas", "stale.xml"));
        string machines = Path.Combine(dir, "Machines");
        Touch(Path.Combine(machines, "CustomSchemas", "Lathe", "my.xml"));
        Touch(Path.Combine(machines, "Schemas", "Fixtures", "vice.stl"));
        Touch(Path.Combine(machines, "Schemas", "standard.xml"));
        try
        {
            // Only CustomSchemas and Schemas\Fixtures are expected in the backup, not other files
            // under Schemas.
            MachinesBackup.BackupCustomSchemasAndFixtures(Path.Combine(machines, "Schemas"));
            Assert.True(File.Exists(Path.Combine(backup, "CustomSchemas", "Lathe", "my.xml")));
            Assert.True(File.Exists(Path.Combine(backup, "Schemas", "Fixtures", "vice.stl")));
            Assert.False(File.Exists(Path.Combine(backup, "CustomSchemas", "stale.xml")));
            Assert.False(File.Exists(Path.Combine(backup, "Schemas", "standard.xml")));
        }
        finally
        {
            Directory.Delete(backup, true);
        }
    }
}
