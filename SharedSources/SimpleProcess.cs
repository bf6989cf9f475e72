/*
 * A snapshot of one process's name, executable path and file description, ordered by name when
 * sorted.
 */
using System;
using System.Diagnostics;

namespace SharedSources
{
	public class SimpleProcess: IComparable
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public string Location { get; set; }

        public int CompareTo(object o)
        {
            // Any other kind of object compares as equal.
            if (o is SimpleProcess)
                return Name.CompareTo(((SimpleProcess)o).Name);
            else
                return 0;
        }
        public SimpleProcess(Process process)
        {
            Name = process.ProcessName;
            // MainModule throws when the process cannot be inspected, so construction can fail and
            // callers must catch that.
            Location = process.MainModule.FileName;
            Description = process.MainModule.FileVersionInfo.FileDescription;
        }
    }
}
