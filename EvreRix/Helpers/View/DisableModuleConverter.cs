/*
 * Decides whether a module may be disabled, for binding to a control's enabled state. Null yields
 * true, a RemoteModule is checked by CheckCanDisableModule, and any other value or error yields
 * false.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using SharedSources;

namespace EvreRix.Helpers.View
{
  public class DisableModuleConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter,
      CultureInfo culture)
    {
      if (value == null) return true;

      try
      {
        RemoteModule module = value as RemoteModule;
        if (module != null)
        {
          return CheckCanDisableModule(module);
        }
      }
      catch (Exception)
      {
        // nothing
      }

      return false;
    }

    /// <summary>
    /// Creation mode forbids disabling every module. Otherwise a module is blocked when its
    /// lower-cased name equals an entry of PublicConstants.UNDISABABLE_MODULES, so those entries
    /// only match if written in lower case.
    /// </summary>
    public static bool CheckCanDisableModule(RemoteModule module)
    {
      if (App.CreationModeEnabled)
      {
        return false;
      }
      else
      {
        foreach (string item in PublicConstants.UNDISABABLE_MODULES)
        {
          if (module.Name.ToLower().Equals(item))
          {
            return false;
          }
        }
        return true;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter,
      CultureInfo culture)
    {
      return false;
    }
  }
}
