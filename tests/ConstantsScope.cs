/*
 * Saves fourteen PublicConstants values into readonly fields when a test instance is built, and
 * writes them back in Dispose. Any other PublicConstants value that a test changes stays changed.
 */
using System;
using SharedSources;

/// <summary>
/// PublicConstants is static: each test class that changes it derives from this, so every test
/// starts from the values the one before it found.
/// </summary>
public abstract class ConstantsScope : IDisposable
{
    /// <summary>
    /// Field initializers run when xUnit builds the instance for each test, before the derived
    /// constructor's body, so the copies are taken before any test code touches PublicConstants.
    /// </summary>
    readonly string exeName = PublicConstants.ExeName, companyName = PublicConstants.CompanyName,
        camVersion = PublicConstants.CamVersion, shortName = PublicConstants.ShortName, duid = PublicConstants.Duid,
        updateUrl = PublicConstants.UpdateUrl, productName = PublicConstants.Vis_ProductName,
        visVersion = PublicConstants.Vis_Version, edition = PublicConstants.Vis_Edition,
        exeDir = PublicConstants.ExeDir, installationFolder = PublicConstants.InstallationFolder;
    readonly Builds.Types build = PublicConstants.Build;
    readonly bool is64 = PublicConstants.Is64BitOperatingSystem, force32 = PublicConstants.Force32Enabled;

    /// <summary>
    /// Virtual so a derived class can do its own cleanup first and then call this to put the
    /// constants back.
    /// </summary>
    public virtual void Dispose()
    {
        PublicConstants.ExeName = exeName;
        PublicConstants.CompanyName = companyName;
        PublicConstants.CamVersion = camVersion;
        PublicConstants.ShortName = shortName;
        PublicConstants.Duid = duid;
        PublicConstants.UpdateUrl = updateUrl;
        PublicConstants.Vis_ProductName = productName;
        PublicConstants.Vis_Version = visVersion;
        PublicConstants.Vis_Edition = edition;
        PublicConstants.ExeDir = exeDir;
        PublicConstants.Build = build;
        PublicConstants.Is64BitOperatingSystem = is64;
        PublicConstants.Force32Enabled = force32;
        PublicConstants.InstallationFolder = installationFolder;
    }
}
