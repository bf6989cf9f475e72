/*
 * Maps installer technology to lowercase names and back, with NSIS as the fallback in both
 * directions.
 */
namespace SharedSources
{
    public class InstallerTechnologies
    {
        public enum InstallerTechnology
        {
            NSIS = 0,
            MSI = 1
        }

        public static InstallerTechnology FromString(string value)
        {
            switch (value)
            {
                case "nsis": return InstallerTechnology.NSIS;
                case "msi": return InstallerTechnology.MSI;
                // Null, unknown or differently cased text such as "MSI" becomes NSIS.
                default: return InstallerTechnology.NSIS;
            }
        }

        public static string ToString(InstallerTechnology value)
        {
            switch (value)
            {
                case InstallerTechnology.NSIS: return "nsis";
                case InstallerTechnology.MSI: return "msi";
            }
            return "nsis";
        }
    }
}
