/*
 * Builds the list of installed modules from the "Components" subkey of a registry key the caller
 * supplies, making one LocalModule per subkey and naming it after that subkey. Along the way it
 * rewrites the shared PublicConstants.Duid, turning "ru_dornezo" and "en_dornezo", in any letter
 * case, into "Ru" and "En". Every later reader of Duid sees the changed value.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace SharedSources
{
	public class LocalModulesManager
	{
		public static List<LocalModule> GetLocalModules(RegistryKey regKey)
		{
			List<LocalModule> res = new List<LocalModule>();
			// A null key or a missing Components subkey gives an empty list. The caller keeps
			// ownership of regKey; only the subkeys opened here are closed.
			if (regKey == null)
			{
				return res;
			}
			try
			{
				if (PublicConstants.Duid .ToLower().Equals("ru_dornezo"))
                {
					PublicConstants.Duid = "Ru";
                }

				if (PublicConstants.Duid.ToLower().Equals("en_dornezo"))
				{
					PublicConstants.Duid = "En";
				}


				Logger.Log("Dealer id is " + PublicConstants.Duid, Logger.LogMessageLevel.Info);
				Logger.Log("build is " + PublicConstants.Build.ToString(), Logger.LogMessageLevel.Info);
				RegistryKey componentsKey = regKey.OpenSubKey("Components");
				if (componentsKey != null)
				{
					Logger.Log("Found components key " + PublicConstants.Build.ToString(), Logger.LogMessageLevel.Info);
					string[] moduleNames = componentsKey.GetSubKeyNames();
					foreach (var moduleName in moduleNames)
					{
						Logger.Log("Scan " + moduleName, Logger.LogMessageLevel.Info);
						RegistryKey moduleKey = componentsKey.OpenSubKey(moduleName);
						Logger.Log("Scan " + moduleName, Logger.LogMessageLevel.Info);
						LocalModule module = new LocalModule(moduleKey) {Name = moduleName};
						if (module != null)
						{
							// A module named "main", in any letter case, is listed as "Kernel".
							if (module.Name.ToLower().Equals("main"))
							{
								module.Name = "Kernel";
							}
							res.Add(module);
						}
						moduleKey.Close();
					}
					componentsKey.Close();
				}
			}
			catch (Exception e)
			{
				// Errors go to the log, and any modules gathered so far are still returned.
				Logger.Error(e);
			}
			return res;
		}
	}
}
