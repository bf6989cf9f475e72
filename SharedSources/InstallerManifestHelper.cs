/*
 * Keeps a parsed manifest in one static IniData shared by all callers and reads values out of it.
 * SetManifestContent must run first: it parses the text as INI, and the readers then answer from
 * whatever it last parsed successfully. The string fields name the sections and keys the manifest
 * uses.
 */
using System;
using System.IO;
using System.Text;
using IniParser.Model;

namespace SharedSources
{
	public class InstallerManifestHelper
	{
		public static readonly string HeaderSection = "Header";
		public static readonly string VisualizationSection = "Visualization";
		public static readonly string InstallerImagesSection = "InstallerImages";
		public static readonly string SlideSection = "Slide";
		public static readonly string SlideImageKey = "Image";
		public static readonly string SlideHeaderKey = "Header";
		public static readonly string SlideDescriptionKey = "Description";
		public static readonly string SlideLinkKey = "Link";
		public static readonly string LogoImageKey = "LogoImage";
		public static readonly string SlidesCountKey = "Slides_count";
		public static readonly string ChangeIntervalKey = "Change_Interval";

		private static IniData INIdata { get; set; } = null;

		//Записать контент файла manifest.install
		public static void SetManifestContent(string content)
		{
			try
			{
				IniParser.FileIniDataParser parser = new IniParser.FileIniDataParser();
				byte[] byteArray = Encoding.UTF8.GetBytes(content);
				// A parse failure is logged and leaves the previous data, or null, in place.
				INIdata = parser.ReadData(new StreamReader(new MemoryStream(byteArray)));
			}
			catch (Exception e)
			{
				Logger.Error(e);
			}
		}

		public static bool ManifestInitialized()
        {
			return INIdata != null && INIdata.Sections.Count > 0;
        }

		public static bool SectionExists(string section)
        {
			try
			{
				SectionData sd = INIdata.Sections.GetSectionData(section);
				// A section with no keys counts as absent. Before any manifest is set, the lookup
				// throws and the method returns false.
				return sd != null && sd.Keys.Count > 0;
			}
			catch (Exception e)
			{
				Logger.Error(e);
			}
			return false;
		}

		public static string LoadParamFromManifest(string section, string param, string defautValue)
		{
			string res = "";
			try
			{
				if (INIdata != null)
					res = INIdata[section].GetKeyData(param).Value;
				// An empty value is treated as missing. Before a manifest is set, or if the lookup
				// throws, the default is returned, and every result is logged.
				if (res == null || res.Length == 0)
					res = defautValue;
			}
			catch (Exception e)
			{
				Logger.Error(e);
				res = defautValue;
			}
			Logger.Log(param + "=" + res, Logger.LogMessageLevel.Info);
			return res;
		}
    }
}
