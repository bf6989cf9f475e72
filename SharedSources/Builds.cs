/*
 * Converts build types to and from lowercase strings. Parsing accepts four spellings of the
 * release-candidate name and falls back to Release. Formatting emits "release_cadidat" for that
 * type.
 */
namespace SharedSources
{
    public class Builds
    {
        public enum Types
        {
            Old = 0,
            Night = 1,
            Release = 2,
            Release_Cadidat = 3,
        }

        public static Types GetBuildByString(string value)
        {
            switch (value)
            {
                case "old":
                    return Types.Old;
                case "night":
                    return Types.Night;
                case "release":
                    return Types.Release;
                case "release_cadidat":
                    return Types.Release_Cadidat;
                case "release_cadidate":
                    return Types.Release_Cadidat;
                case "release_candidat":
                    return Types.Release_Cadidat;
                case "release_candidate":
                    return Types.Release_Cadidat; 
                // Unknown, differently cased or null input yields Release, so "Night" with a
                // capital N parses as Release.
                default:
                    return Types.Release;
            }
        }

        public static string[] GetRCStringNames()
        {
            // Lists the same four spellings that GetBuildByString maps to Release_Cadidat.
            return new string[] { "release_cadidat", "release_cadidate", "release_candidat", "release_candidate" };
        }


        public static string GetStringValueByBuild(Types value)
        {
            switch (value)
            {
                case Types.Old:
                    return "old";
                case Types.Night:
                    return "night";
                case Types.Release:
                    return "release";
                case Types.Release_Cadidat:
                    // Only this spelling is written, so a round trip through GetBuildByString
                    // returns the same type.
                    return "release_cadidat";
                default:
                    return "release";
            }
        }
    }
}
