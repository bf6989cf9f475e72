/*
 * Turns module names into localized captions. The converter lower-cases a string value and passes
 * it to GetModuleCaption, which matches it against a fixed set of known module names and returns
 * the matching label from the Strings resources.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Localizer.Properties;

namespace EvreRix.Helpers.View
{
  internal class ModulesLocalizationConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter,
      CultureInfo culture)
    {
      if (value == null) return true;

      try
      {
        if (value is string)
          return GetModuleCaption(value.ToString().ToLower());
      }
      catch (Exception)
      {
        // nothing
      }

      // Non-string values, and strings whose lookup throws, are passed through unchanged.
      return value;
    }

    public static string GetModuleCaption(string moduleName)
    {
      // A null name gives an empty caption instead of throwing on ToLower.
      if (moduleName == null) return "";

      moduleName = moduleName.ToLower();

      // Matching is on the lower-cased name, so "Kernel" and "KERNEL" both give the kernel label.
      // An unknown name falls through and is returned lower-cased, e.g. "Tools" comes back as
      // "tools".
      switch (moduleName)
      {
        case "kernel":
          moduleName = Strings.LabelModuleKernel;
          break;
        case "author":
          moduleName = Strings.LabelModuleAuthor;
          break;
        case "projects":
          moduleName = Strings.LabelModuleProjects;
          break;
        case "postprocessors":
          moduleName = Strings.LabelModulePostprocessors;
          break;
        case "addins":
          moduleName = Strings.LabelModuleAddins;
          break;
        case "models":
          moduleName = Strings.LabelModuleModels;
          break;
        case "help":
          moduleName = Strings.LabelModuleHelp;
          break;
        case "localization":
          moduleName = Strings.LabelModuleLocalization;
          break;
        case "oemdrivers":
          moduleName = Strings.LabelModuleOEMDrivers;
          break;
        case "machines":
          moduleName = Strings.LabelModuleMachines;
          break;
        case "kerneldeps":
          moduleName = Strings.LabelModuleKernelDeps;
          break;

      }

      return moduleName;
    }

    public object ConvertBack(object value, Type targetType, object parameter,
      CultureInfo culture)
    {
      return value;
    }
  }
}
