/*
 * Checks the shared installer sources: manifest loading into PublicConstants, alias path
 * expansion, install folder defaulting, and module manifests chosen by OS bitness. It also checks
 * MD5 validation, the case-insensitive INIFile reader and writer, reserved-name substitution and
 * localized string lookup. The constructor creates a uniquely named temp folder that the
 * file-based tests write into. Dispose calls base.Dispose and then deletes that folder with
 * everything in it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using INIFileParser;
using SharedSources;
using Xunit;

public class SharedSourcesTests : ConstantsScope
{
    /// <summary>
    /// Field initializers run per instance and xUnit makes one instance per test, so each test gets
    /// its own folder.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "SharedSourcesTests_" + Guid.NewGuid().ToString("N"));

    public SharedSourcesTests()
    {
        Directory.CreateDirectory(dir);
    }

    public override void Dispose()
    {
        base.Dispose();
        Directory.Delete(dir, true);
    }

    [Fact]
    public void LoadManifestParams_ReadsKeys_FallsBack_AndMarksNightBuilds()
    {
        // The path is relative to the current directory, climbing four levels to the SharedSources
        // manifest.
        PublicConstants.LoadManifestParams(File.ReadAllText("../../../../SharedSources/manifest.install"));
        Assert.Equal(Builds.Types.Night, PublicConstants.Build);
        Assert.Equal("DornezoCAM NB", PublicConstants.ShortName);
        Assert.Equal("DornezoCAM Tech", PublicConstants.CompanyName);
        Assert.Equal("beta", PublicConstants.Vis_Edition);
        string logo = InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.InstallerImagesSection, InstallerManifestHelper.LogoImageKey, "");
        Assert.StartsWith("pack://application:,,,/EvreRix;component/", logo);
        Assert.Equal("1", InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.InstallerImagesSection, InstallerManifestHelper.SlidesCountKey, "0"));
        // The image of slide 1 is expected to equal the logo, and the slide count to be "1".
        Assert.Equal(logo, InstallerManifestHelper.LoadParamFromManifest(InstallerManifestHelper.SlideSection + 1, InstallerManifestHelper.SlideImageKey, ""));

        // Inline manifest with an empty Duid and no ExeName. Duid is expected to fall back to
        // "En", and DistribName to join ShortName and CamVersion with a space ("Robot" and "18"
        // give "Robot 18").
        PublicConstants.LoadManifestParams("[Header]\nShortName=Robot\nBuild=release\nDuid=\nCamVersion=18\n[Visualization]\nProductName=Robot CAM\n");
        Assert.Equal(Builds.Types.Release, PublicConstants.Build);
        Assert.Equal("Robot", PublicConstants.ShortName);
        Assert.Equal("18", PublicConstants.CamVersion);
        Assert.Equal("En", PublicConstants.Duid);
        Assert.Equal("DornezoCAM", PublicConstants.ExeName);
        Assert.Equal("Robot CAM", PublicConstants.Vis_ProductName);
        Assert.Equal("Robot 18", PublicConstants.DistribName);
    }

    [Fact]
    public void MakeFullPath_ResolvesTheAliasAndKeepsTheMask()
    {
        PublicConstants.InstallationFolder = dir;
        char sep = Path.DirectorySeparatorChar;
        // The alias name is matched without regard to case. Without the second argument the "*.*"
        // mask is dropped and the result ends with a separator. With true (next line) the mask is
        // kept after the separator, its leading backslash included.
        Assert.Equal(Path.Combine(dir, "bin") + sep, AliasesHelper.INSTANCE.MakeFullPath("$(INSTALLDIR)\\bin\\*.*"));
        Assert.Equal(Path.Combine(dir, "Add") + sep + "\\pack*.zip", AliasesHelper.INSTANCE.MakeFullPath("$(installdir)\\Add\\pack*.zip", true));
        // An unknown alias is expected to give an empty string, not null.
        Assert.Equal("", AliasesHelper.INSTANCE.GetPathByAliasName("NO_SUCH_ALIAS"));
    }

    [Fact]
    public void InstallationFolder_GoesBackToTheDefault()
    {
        // Setting an empty folder is expected to make the getter return the default folder, which
        // is saved here and restored at the end.
        PublicConstants.InstallationFolder = "";
        string standard = PublicConstants.InstallationFolder;
        PublicConstants.InstallationFolder = dir;
        Assert.Equal(dir, PublicConstants.InstallationFolder);
        PublicConstants.InstallationFolder = standard;
        Assert.Equal(standard, PublicConstants.InstallationFolder);
    }

    [Fact]
    public void FromManifestFile_ReadsTheSectionOfTheOsBitness()
    {
        string manifest = Path.Combine(dir, "kernel.ini");
        // [bin64] has a file, a mirror, md5 and size; [bin32] has only a file.
        File.WriteAllText(manifest, "[common]\nversion=17.0.3\nhotfix=2\n[build]\nTimestamp=2026-01-02\n" +
            "[bin64]\nfile=http://host/k64.MSI\nfile_mirror=http://mirror/k64.msi\nmd5=ABC\nsize=1234\n[bin32]\nfile=http://host/k32.exe\n");
        PublicConstants.Is64BitOperatingSystem = true;

        RemoteModule x64 = RemoteModule.FromManifestFile("kernel", manifest);
        // The filename is the module name plus the URL's extension in lower case ("k64.MSI" gives
        // "kernel.msi"). The extension also decides the installer technology.
        Assert.Equal("kernel.msi", x64.Filename);
        Assert.Equal(InstallerTechnologies.InstallerTechnology.MSI, x64.InstallerTechnology);
        Assert.Equal(new[] { "http://host/k64.MSI", "http://mirror/k64.msi" }, x64.Urls);
        Assert.Equal(("ABC", 1234L, "17.0.3", "2", "2026-01-02"), (x64.Md5, x64.Size, x64.Version, x64.HotFix, x64.TimeStamp));

        // With Force32 on a 64-bit OS, [bin32] is read. Its missing mirror repeats the main URL,
        // and the missing md5 and size become "0" and 0.
        PublicConstants.Force32Enabled = true;
        RemoteModule x86 = RemoteModule.FromManifestFile("kernel", manifest);
        Assert.Equal("kernel.exe", x86.Filename);
        Assert.Equal(new[] { "http://host/k32.exe", "http://host/k32.exe" }, x86.Urls);
        Assert.Equal(("0", 0L), (x86.Md5, x86.Size));

        // With no bin section for the chosen bitness, no module is built.
        File.WriteAllText(manifest, "[common]\nversion=1\n");
        Assert.Null(RemoteModule.FromManifestFile("kernel", manifest));
    }

    [Fact]
    public void IsValidMD5_ComparesTheFileHashIgnoringCaseAndSpaces()
    {
        string file = Path.Combine(dir, "module.exe");
        File.WriteAllText(file, "module");
        // Surrounding spaces and upper case are both expected to be ignored when the stored hash
        // is compared with the file's hash.
        var module = new RemoteModule { Filename = file, Md5 = " " + Md5Checker.GetHash(file).ToUpper() + " " };
        Assert.True(module.IsValidMD5());
        // "0" is expected to pass for an existing file. A 32-digit value that differs from the
        // hash fails, and "0" also fails once the file is missing.
        module.Md5 = "0";
        Assert.True(module.IsValidMD5());
        module.Md5 = "00000000000000000000000000000000";
        Assert.False(module.IsValidMD5());
        module.Filename = Path.Combine(dir, "missing.exe");
        module.Md5 = "0";
        Assert.False(module.IsValidMD5());
    }

    [Fact]
    public void INIFile_ReadsWithoutRegardToCase()
    {
        string path = Path.Combine(dir, "a.ini");
        // Holds a comment line, spaces around "=", and mixed-case section and key names.
        File.WriteAllText(path, "; comment\n[Modules_night]\nkernel = k/k.ini\nAuthor=a/a.ini\nkernel_Mirror=m/k.ini\n[bin64]\nMD5=abc\n");
        var ini = new INIFile(path);
        // Section and key lookups ignore case. A missing key or missing section yields null.
        Assert.Equal("abc", ini["BIN64", "md5"]);
        Assert.Null(ini["bin64", "size"]);
        Assert.Null(ini["bin32", "md5"]);
        Assert.True(ini.DoesParameterExist("bin64", "Md5"));
        Assert.False(ini.DoesParameterExist("bin64", "file"));
        // A null key lists the section's key names in file order with their original case.
        Assert.Equal(new[] { "kernel", "Author", "kernel_Mirror" }, ini.GetPrivateProfileString("modules_night", null, null, path));
        Assert.Equal(new[] { "k/k.ini" }, ini.GetPrivateProfileString("Modules_night", "KERNEL", null, path));
        // A missing key returns the default as one element, or nothing when the default is null. A
        // missing section also returns nothing.
        Assert.Equal(new[] { "def" }, ini.GetPrivateProfileString("Modules_night", "help", "def", path));
        Assert.Empty(ini.GetPrivateProfileString("Modules_night", "help", null, path));
        Assert.Empty(ini.GetPrivateProfileString("Modules_release", null, null, path));
        // Section names keep their first spelling and file order, yet lookup by a lower-case name
        // still works.
        Assert.Equal(new[] { "Modules_night", "bin64" }, ini._sections.Keys);
        Assert.Equal("a/a.ini", ini._sections["modules_night"]["author"]);
    }

    [Fact]
    public void IniWriteValue_CreatesReplacesAndKeepsTheEncoding()
    {
        string path = Path.Combine(dir, "new", "b.ini");
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // The file is created on first write. The later writes match "BIN64" and "FILE" to the
        // existing names and keep the section header's first casing. A replaced key takes the new
        // key's spelling, a new key goes at the end of its section, and lines end with CRLF.
        INIFile.IniWriteValue("bin64", "file", "f.exe", path);
        INIFile.IniWriteValue("common", "version", "1", path);
        INIFile.IniWriteValue("BIN64", "size", "10", path);
        INIFile.IniWriteValue("bin64", "FILE", "g.exe", path);
        Assert.Equal("[bin64]\r\nFILE=g.exe\r\nsize=10\r\n[common]\r\nversion=1\r\n", File.ReadAllText(path));

        string unicode = Path.Combine(dir, "u.dsk");
        // Encoding.Unicode writes UTF-16 little-endian with the FF FE mark. The writes below are
        // expected to keep that encoding and mark, and to put the new key after the section's last
        // key, before the blank line.
        File.WriteAllText(unicode, "[Files]\r\nLanguage=English\r\n\r\n[Other]\r\nKeep=yes\r\n", Encoding.Unicode);
        INIFile.IniWriteValue("Files", "Language", "Русский", unicode);
        INIFile.IniWriteValue("Files", "Added", "1", unicode);
        byte[] bytes = File.ReadAllBytes(unicode);
        Assert.Equal(new byte[] { 0xFF, 0xFE }, bytes.Take(2));
        Assert.Equal("[Files]\r\nLanguage=Русский\r\nAdded=1\r\n\r\n[Other]\r\nKeep=yes\r\n", Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2));
    }

    [Fact]
    public void ReservedNameConverter_PutsTheValueInWithSpaces()
    {
        string[] p = ReservedNameConverter.DistNamePatters;
        // "%s" is replaced by the value with single spaces around it, whatever spacing was there.
        // The fullwidth percent sign, an upper-case S and a spaced "% s" also match.
        Assert.Equal("CAM Installer", ReservedNameConverter.ConvertReservedName("%sInstaller", "CAM", p));
        Assert.Equal("CAM Installer", ReservedNameConverter.ConvertReservedName("%s Installer", "CAM", p));
        Assert.Equal("Run CAM", ReservedNameConverter.ConvertReservedName("Run％S", "CAM", p));
        Assert.Equal("Close CAM now", ReservedNameConverter.ConvertReservedName("Close%snow", "CAM", p));
        Assert.Equal("Close CAM now", ReservedNameConverter.ConvertReservedName("Close % s now", "CAM", p));
        // Text with no placeholder is returned unchanged, and null becomes an empty string.
        Assert.Equal("No name", ReservedNameConverter.ConvertReservedName("No name", "CAM", p));
        Assert.Equal("", ReservedNameConverter.ConvertReservedName(null, "CAM", p));
        // NumPatters is used for the "%n" placeholder instead of "%s".
        Assert.Equal("Downloaded 1.5 of", ReservedNameConverter.ConvertReservedName("Downloaded %n of", "1.5", ReservedNameConverter.NumPatters));
    }

    [Fact]
    public void GetLocalizedString_GivesTheResourceOrTheTextAsItCame()
    {
        // With the invariant culture the default resource strings are used.
        Localizer.Localizer.SetLocalizationCulture(System.Globalization.CultureInfo.InvariantCulture);
        Assert.Equal(Localizer.Properties.Strings.MsgEnterPassword, Localizer.Localizer.GetLocalizedString("MsgEnterPassword"));
        Assert.Equal("Enter your password", Localizer.Localizer.GetLocalizedString("MsgEnterPassword"));
        // Text that is not a resource key is expected back unchanged.
        Assert.Equal("Wrong password for dealer", Localizer.Localizer.GetLocalizedString("Wrong password for dealer"));
    }
}
