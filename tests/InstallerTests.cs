/*
 * Tests of the installer's helpers, each working in a fresh folder under the system temp path. The
 * folder is made for each test instance and deleted on Dispose, after the current directory is put
 * back and before ConstantsScope restores PublicConstants. Touch builds the input files there. The
 * tests cover a post-install script, an offline module folder, size strings, tree copying, the
 * machine schema backup and restore, the usage flag file and the sign-in JSON. The script test
 * runs a shell script as setup.exe and calls chmod, so it needs a Unix-like host.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using EvreRix.Helpers;
using EvreRix.Helpers.FileSystem;
using EvreRix.Helpers.Modules;
using EvreRix.Helpers.Web;
using EvreRix.Models.DornezoServerApi;
using EvreRix.Models.SignIn;
using INIFileParser;
using SharedSources;
using uninstaller.Helpers;
using Xunit;

public class InstallerTests : ConstantsScope
{
    /// <summary>
    /// A new GUID for each instance, so no test sees another test's files.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "InstallerTests_" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Taken before any test moves the current directory; the offline test sets it to dir.
    /// </summary>
    readonly string cwd = Directory.GetCurrentDirectory();

    public InstallerTests()
    {
        Directory.CreateDirectory(dir);
    }

    public override void Dispose()
    {
        // Set back first, since the current directory may be dir itself, which is deleted next.
        Directory.SetCurrentDirectory(cwd);
        Directory.Delete(dir, true);
        base.Dispose();
    }

    /// <summary>
    /// Writes the text to a path relative to dir, creating its folders first, and returns the full
    /// path.
    /// </summary>
    string Touch(string relative, string text = "x")
    {
        string path = Path.Combine(dir, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public void StartModify_RunsTheScriptsSections()
    {
        // A MOVESECTION copies access rules, which Mono can't read: it is left to Windows.
        PublicConstants.InstallationFolder = dir;
        // With InstallationFolder set to dir, the script's $(INSTALLDIR) paths are expected to
        // resolve under dir. The zip keeps its docs folder, so its file lands in Docs/docs.
        using (var zip = new Ionic.Zip.ZipFile())
        {
            zip.AddEntry("docs/readme.txt", "read me");
            zip.Save(Path.Combine(Directory.CreateDirectory(Path.Combine(dir, "Add")).FullName, "pack1.zip"));
        }
        Directory.CreateDirectory(Path.Combine(dir, "Docs"));
        // A self-extracting package: more output than a pipe holds, then it unpacks into the folder it is given.
        string setup = Touch("Add/setup.exe", "#!/bin/sh\nhead -c 200000 /dev/zero | tr '\\0' x\necho unpacked > \"$2/unpacked.txt\"\n");
        // The script has to be executable to start as a program.
        System.Diagnostics.Process.Start("chmod", "+x " + setup).WaitForExit();
        Directory.CreateDirectory(Path.Combine(dir, "My Docs"));
        string old = Touch("Old/x.tmp");
        // oldFolder is OldFolder/y; the script deletes its parent, so the nested tree goes with
        // it.
        string oldFolder = Path.GetDirectoryName(Touch("OldFolder/y/z.tmp"));
        Touch("Languages/lang.ini", "[Language]\nlng=Russian.lng\nInplng=ru.inp\n[Defaults]\nToolLibrary=tools.stl\n");
        Directory.CreateDirectory(Path.Combine(dir, "Settings"));

        // The HEADER counts name each SectionType and give how many numbered sections of that kind
        // follow: two extracts, one delete and one language section. pack*.zip and setup*.exe are
        // wildcards matched in Add. The language section reads lng and Inplng from lang.ini and
        // writes DornezoCAM.dsk into Settings and inp.dsk into INP, a folder that does not exist
        // yet.
        SCModifierHelper.InitSCModifier("[HEADER]\nCompany=C\nProduct=P\nVersion=17\nLicence=\n" +
            "ExtractFileSections=2\nMoveSections=0\nDeleteSections=1\nOpenAccessSections=0\nRegisterSections=0\nSetLanguageSection=1\nMakeLicenceSection=0\n" +
            "[EXTRACTFILESECTION1]\nSourceFile=$(INSTALLDIR)\\Add\\pack*.zip\nDestinationFolder=$(INSTALLDIR)\\Docs\n" +
            "[EXTRACTFILESECTION2]\nSourceFile=$(INSTALLDIR)\\Add\\setup*.exe\nDestinationFolder=$(INSTALLDIR)\\My Docs\n" +
            "[DELETESECTION1]\nFilesCount=1\nFile1=" + old + "\nFoldersCount=1\nFolder1=" + Path.GetDirectoryName(oldFolder) + "\n" +
            "[SETLANGUAGESECTION]\nSourceLanguageFile=$(INSTALLDIR)\\Languages\\lang.ini\nDornezoCAMdskFileFolder=$(INSTALLDIR)\\Settings\nINPdskFile=$(INSTALLDIR)\\INP\\inp.dsk\n");
        // Runs on a task with a 30 s limit, so a script that never ends fails the test instead of
        // hanging it.
        var modify = System.Threading.Tasks.Task.Run(() => SCModifierHelper.StartModify());
        Assert.True(modify.Wait(TimeSpan.FromSeconds(30)) && modify.Result);

        Assert.Equal("unpacked", File.ReadAllText(Path.Combine(dir, "My Docs", "unpacked.txt")).Trim());

        Assert.Equal("read me", File.ReadAllText(Path.Combine(dir, "Docs", "docs", "readme.txt")));
        Assert.False(File.Exists(old));
        Assert.False(Directory.Exists(Path.Combine(dir, "OldFolder")));
        var dsk = new INIFile(Path.Combine(dir, "Settings", "DornezoCAM.dsk"));
        // lng lands in [Files] Language and ToolLibrary is carried over, while MUnits and
        // Background come out as 0 although lang.ini has neither.
        Assert.Equal(("Russian.lng", "0", "tools.stl", "0"), (dsk["Files", "Language"], dsk["Defaults", "MUnits"], dsk["Defaults", "ToolLibrary"], dsk["Defaults", "Background"]));
        Assert.Equal("ru.inp", new INIFile(Path.Combine(dir, "INP", "inp.dsk"))["Paths", "Language file"]);
        // inp.dsk starts with the UTF-16 little-endian byte order mark.
        Assert.Equal(Encoding.Unicode.GetPreamble(), File.ReadAllBytes(Path.Combine(dir, "INP", "inp.dsk")).Take(2));
    }

    [Fact]
    public void OfflineFolder_AsDistModeWritesIt_ListsTheModulesToInstall()
    {
        // Makes the bin64 section of each module ini the one that is read.
        PublicConstants.Is64BitOperatingSystem = true;
        string manifestPath = Path.Combine(dir, "Modules", PublicConstants.Duid, "manifest.install");
        Directory.CreateDirectory(Path.GetDirectoryName(manifestPath));
        foreach (string name in new[] { "kernel", "help" })
        {
            // As Install.DownloadProcess writes each downloaded module in dist mode.
            string iniPath = "Modules/" + name + "/" + name + ".ini";
            string filePath = "Modules/" + name + "/" + name + ".exe";
            Touch(filePath, name);
            // Each name goes into all three build sections, so any build type finds it. The ini
            // path is relative and resolves against the current directory set below.
            INIFile.IniWriteValue("Modules_night", name, iniPath, manifestPath);
            INIFile.IniWriteValue("Modules_release", name, iniPath, manifestPath);
            INIFile.IniWriteValue("Modules_release_candidat", name, iniPath, manifestPath);
            INIFile.IniWriteValue("bin64", "file", filePath, dir + "/" + iniPath);
            INIFile.IniWriteValue("bin64", "size", "100", dir + "/" + iniPath);
            INIFile.IniWriteValue("bin64", "MD5", Md5Checker.GetHash(Path.Combine(dir, filePath)), dir + "/" + iniPath);
            // Versions differ by the length of the name: kernel gives 17.0.6.
            INIFile.IniWriteValue("common", "version", "17.0." + name.Length, dir + "/" + iniPath);
        }
        Directory.SetCurrentDirectory(dir);

        // Release_Cadidat reads the Modules_release_candidat section, and the result keeps the
        // manifest's order, kernel before help.
        var modules = RemoteModulesManager.GetOfflineModulesListByManifest(manifestPath, Builds.Types.Release_Cadidat);
        Assert.Equal(new[] { "kernel", "help" }, modules.Select(m => m.Name));
        Assert.All(modules, m => Assert.True(m.IsValidMD5()));
        Assert.Equal(("17.0.6", 100L), (modules[0].Version, modules[0].Size));

        // After this, kernel still needs installing and help does not.
        RemoteModulesManager.DisableOptionalModules(modules);
        Assert.Equal(new[] { true, false }, modules.Select(m => m.NeedInstall));
        // A missing manifest gives an empty list, not an exception.
        Assert.Empty(RemoteModulesManager.GetOfflineModulesListByManifest(Path.Combine(dir, "missing.install"), Builds.Types.Night));
    }

    [Fact]
    public void GetSizeString_ScalesTo2DecimalsUpToTerabytes()
    {
        // 1536 B is 1.5 KB, written with the current culture's decimal separator. 2^50 B stays at
        // 1024 TB, since TB is the largest unit, and a negative size is left in bytes.
        Assert.Equal(1.5.ToString("0.##") + " KB", FilesDirectoryHelper.GetSizeString(1536));
        Assert.Equal("1 MB", FilesDirectoryHelper.GetSizeString(1048576));
        Assert.Equal("1024 TB", FilesDirectoryHelper.GetSizeString(1L << 50));
        Assert.Equal("-1 B", FilesDirectoryHelper.GetSizeString(-1));
    }

    [Fact]
    public void CopyFilesRecursively_CopiesTheTreeAndOverwrites()
    {
        Touch("src/a.txt", "new");
        Touch("src/sub/deep/b.txt");
        Touch("dst/a.txt", "old");
        // The a.txt already in dst is replaced, and sub/deep is created.
        FilesDirectoryHelper.CopyFilesRecursively(Path.Combine(dir, "src"), Path.Combine(dir, "dst"));
        Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "dst", "a.txt")));
        Assert.True(File.Exists(Path.Combine(dir, "dst", "sub", "deep", "b.txt")));
        // A missing source still creates the destination, which is left empty.
        FilesDirectoryHelper.CopyFilesRecursively(Path.Combine(dir, "none"), Path.Combine(dir, "empty"));
        Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(dir, "empty")));
    }

    [Fact]
    public void MachinesRestore_PutsTheUninstallersBackupIntoTheMachinesFolder()
    {
        // The common folder for machines, with forward slashes so the paths join on this host.
        string common = AliasesHelper.INSTANCE.GetPathByAliasName("PROGRAM_COMMON_APPDATA").Replace('\\', '/');
        string machines = Path.Combine(common, "Machines");
        // Remembered so that cleanup removes only what the test added.
        bool existed = Directory.Exists(common);
        Touch("Machines/CustomSchemas/Lathe/my.xml", "mine");
        Touch("Machines/Schemas/Fixtures/vice.stl");
        try
        {
            // The backup is given the Schemas folder, and CustomSchemas beside it is saved as
            // well, as the first assert shows.
            MachinesBackup.BackupCustomSchemasAndFixtures(Path.Combine(dir, "Machines", "Schemas"));
            MachinesRestore.RestoreCustomSchemasAndFixtures();
            Assert.Equal("mine", File.ReadAllText(Path.Combine(machines, "CustomSchemas", "Lathe", "my.xml")));
            Assert.True(File.Exists(Path.Combine(machines, "Schemas", "Fixtures", "vice.stl")));
            // The restore leaves no MachinesTemp folder in temp.
            Assert.False(Directory.Exists(Path.Combine(Path.GetTempPath(), "MachinesTemp")));
        }
        finally
        {
            // If common already existed, only its Machines folder is deleted; otherwise the folder
            // two levels above common is deleted.
            Directory.Delete(existed ? machines : Path.GetDirectoryName(Path.GetDirectoryName(common)), true);
        }
    }

    [Fact]
    public void UsageStatsFlag_KeepsTheUsersAnswer()
    {
        string flag = Path.Combine(Path.GetTempPath(), PublicConstants.INSTALLATOR_USAGE_STATS_FLAG_TEMP_FILE);
        // The flag file is overwritten, so the later answer replaces the earlier one.
        FilesDirectoryHelper.SaveUsageStatsFlag("1");
        Assert.Equal("1", File.ReadAllText(flag));
        FilesDirectoryHelper.SaveUsageStatsFlag("0");
        Assert.Equal("0", File.ReadAllText(flag));
        File.Delete(flag);
    }

    [Fact]
    public void SignInJson_UsesTheServersWireNames()
    {
        string json = JSONSerializer<SignInRequest>.Serialize(new SignInRequest
        {
            cmd = "GetDealerPerson",
            value = new PersonSignInRequest { login = "dealer", pass = "secret", scope = "sprutcamnb" }
        });
        // The JSON keeps the lower-case field names in their declared order: cmd, then value with
        // login, pass and scope.
        Assert.Equal("{\"cmd\":\"GetDealerPerson\",\"value\":{\"login\":\"dealer\",\"pass\":\"secret\",\"scope\":\"sprutcamnb\"}}", json);

        // Deserializing reads success, and the person's name, email and company from value.
        Response response = JSONSerializer<Response>.Deserialize("{\"success\":true,\"message\":\"\",\"value\":{\"name\":\"Ann\",\"email\":\"ann@mail.example\",\"company\":\"Shop\"}}");
        Assert.True(response.success);
        Assert.Equal(("Ann", "ann@mail.example", "Shop"), (response.value.name, response.value.email, response.value.company));
    }
}
