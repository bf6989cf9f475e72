/*
 * Resolves paths written as "$(NAME)\rest" against a fixed table of named base folders. The table
 * is built once, in the private constructor behind the INSTANCE singleton, from the
 * PublicConstants values current at that moment, so names and versions loaded later do not change
 * it. MakeFullPath gets the alias name from GetAliasNameFromPath, looks up its folder with
 * GetPathByAliasName, and joins the rest of the path to it. Failures are logged and returned as
 * empty strings rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace SharedSources
{
	public class AliasesHelper
	{
		public static AliasesHelper INSTANCE = new AliasesHelper();

		/// <summary>
		/// GetPathByAliasName searches this list front to back, so the first entry with a given
		/// name wins.
		/// </summary>
		private List<Alias> Aliases = new List<Alias>();
		private AliasesHelper()
		{
			// If any entry throws, the entries after it are never added, and lookups for them
			// return an empty string.
			try
			{
				Aliases.Add(new Alias("SETUPEXEDIR", PublicConstants.ExeDir));
				Aliases.Add(new Alias("INSTALLDIR", PublicConstants.InstallationFolder));
				// With defaults this is "%APPDATA%\DornezoCAM Tech\DornezoCAM\Version 17".
				Aliases.Add(new Alias("PROGRAM_APPDATA", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + PublicConstants.CompanyName + @"\" + PublicConstants.ShortName + @"\Version " + PublicConstants.CamVersion));
				Aliases.Add(new Alias("COMMON_APPDATA", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)));
				Aliases.Add(new Alias("PROGRAM_COMMON_DOCUMENTS", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + @"\" + PublicConstants.ShortName + @"\Version " + PublicConstants.CamVersion));
				Aliases.Add(new Alias("PROGRAM_PERSONAL", Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\" + PublicConstants.ShortName + @"\Version " + PublicConstants.CamVersion));
				Aliases.Add(new Alias("PROGRAM_COMMON_APPDATA", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + PublicConstants.CompanyName + @"\" + PublicConstants.ShortName + @"\Version " + PublicConstants.CamVersion));
				string licenceFolder = "Licence";
				string licensesFolder = "Common Licenses";
				// The test is case-sensitive. For ShortName "Robot" the folders become "Licence
				// Robot" and "Common Licenses Robot"; other names keep the plain folders.
				if (PublicConstants.ShortName.Contains("Practik") || PublicConstants.ShortName.Equals("Robot"))
				{
					licenceFolder = licenceFolder + " " + PublicConstants.ShortName;
					licensesFolder = licensesFolder + " " + PublicConstants.ShortName;
				}
				Aliases.Add(new Alias("LICENCE_COMMON_APPDATA", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + PublicConstants.CompanyName + @"\" + licenceFolder));
				Aliases.Add(new Alias("CONTAINERS_LIC_FOLDER", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + PublicConstants.CompanyName + @"\" + licensesFolder));
			}
			catch (Exception e)
			{
				Logger.Error(e);
			}
		}

		/// <summary>
		/// With withMask the last segment is kept as written: for "$(INSTALLDIR)\Data\*.xml" the
		/// install folder plus "Data\" is resolved, and then "*.xml" is appended after a backslash.
		/// Without it, wildcard pieces are stripped instead, so "$(INSTALLDIR)\Data\*.*" becomes
		/// the install folder plus "Data\". An unknown alias gives an empty base, and GetFullPath
		/// then resolves the rest against the current directory. Any exception returns "".
		/// </summary>
		public string MakeFullPath(string path, bool withMask = false)
		{
			string retVal = "";
			try
			{
				var aliasName = GetAliasNameFromPath(path);
				var mask = path.Substring(path.LastIndexOf("\\") + 1);
				if (withMask)
				{
					retVal = Path.GetFullPath(Path.Combine(GetPathByAliasName(aliasName), path.Substring(0, path.Length - mask.Length).Replace("$(" + aliasName + ")\\" , "").Replace("$(" + aliasName + ")" , "")));
					retVal = retVal + "\\" + mask;
				}
				else
				{
					retVal = Path.GetFullPath(Path.Combine(GetPathByAliasName(aliasName), path.Replace("*.*", "").Replace("*.", "").Replace("*", "").Replace("$(" + aliasName + ")\\", "").Replace("$(" + aliasName + ")", "")));
				}
			}
			catch (Exception e)
			{
				Logger.Error(e);
			}
			return retVal;
		}

		private string GetAliasNameFromPath(string pathWithAlias)
		{
			string retVal = "";
			try
			{
				// \w* also matches empty strings. For "$(INSTALLDIR)\x" the matches are "" at "$",
				// "" at "(", and then "INSTALLDIR", so index 2 holds the name only when the path
				// starts with "$(". Fewer than three matches throws, and the method returns "".
				Regex r = new Regex(@"(\w*)");
				MatchCollection mc = r.Matches(pathWithAlias);
				retVal = mc[2].Value;
			}
			catch (Exception e)
			{
				Logger.Error(e);
			}
			return retVal;
		}

		public string GetPathByAliasName(string name)
		{
			string retVal = "";
			try
			{
				foreach (var al in Aliases)
				{
					// The comparison ignores case, so "installdir" finds INSTALLDIR. A null name
					// throws inside the try, and the method returns an empty string, the same as
					// when nothing matches.
					if (al.name.ToLower().Equals(name.ToLower()))
					{
						return al.GetPath();
					}
				}
			}
			catch (Exception e)
			{
				Logger.Error(e);
			}
			return retVal;
		}

	}
}
