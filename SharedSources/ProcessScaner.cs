/*
 * Reads the running process table for three uses: a JSON list of processes, a check by process id,
 * and a check of whether a given executable is running from its own folder.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;

namespace SharedSources
{
	public class ProcessScaner
	{

		public static string GetProcessListJson()
		{
			string res = "";
			try
			{
				List<SimpleProcess> list = new List<SimpleProcess>();

				// Processes named exactly "svchost" are left out, and any process whose details
				// cannot be read, so that SimpleProcess throws, is skipped. The list is sorted by
				// name through SimpleProcess.CompareTo before it is serialized.
				foreach (Process p in Process.GetProcesses())
				{
					try
					{
						if (p.ProcessName.Equals("svchost"))
                        {
							continue;
                        }
						list.Add(new SimpleProcess(p));
					}
					catch
					{
					}
				}
				list.Sort();
				res = JsonConvert.SerializeObject(list);
			}
			catch(System.Exception e)
            {
				Logger.Error(e);
            }
			return res;
		}

		public static bool IsProcessWorking(int wantedID)
		{
			// Scans every process rather than looking the id up directly; this method has no
			// catch, so an exception here reaches the caller.
			Process[] processlist = Process.GetProcesses();

			foreach (Process process in processlist)
			{
				//check the process id
				if (process.Id == wantedID)
				{
					return true;
				}
			}
			return false;
		}

		public static bool CamIsLaunched(string camExeFn)
		{
			if (camExeFn == null || camExeFn.Length == 0)
				return false;
			// For "C:\App\sc.exe" the search is for processes named "sc", and one counts only if
			// its executable path starts with "C:\App", ignoring case.
			var dir = Path.GetDirectoryName(camExeFn);
			var pName = Path.GetFileNameWithoutExtension(camExeFn).ToLower();
			bool res = false;
			Process[] processes = Process.GetProcessesByName(pName);
			foreach(Process process in processes)
            {
				// MainModule throws for processes this one cannot open. Such a process is
				// skipped.
				try
				{
					if (process.MainModule.FileName.StartsWith(dir, System.StringComparison.InvariantCultureIgnoreCase))
					{
						res = true;
						break;
					}
				}
				catch
				{
				}
            }
			return res;
		}
	}
}
