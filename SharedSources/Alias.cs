/*
 * Pairs a name with a path; the name INSTALLDIR resolves to the current installation folder.
 */
using System;

namespace SharedSources
{
    public class Alias
    {
        public string name = "";
        private string path ="";

        public Alias(string name, string path)
        {
            this.name = name;
            this.path = path;
        }

        public string GetPath()
        {
            // Exact, case-sensitive match, so "installdir" falls through to the stored path.
            if (name.Equals("INSTALLDIR"))
            {
                return PublicConstants.InstallationFolder;
            }
            return path;
        }
    }
}
