/*
 * Maps a boolean binding value to WPF Visibility. True shows the element; false, null, a
 * non-boolean value or any failure collapses it, so it takes no layout space.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EvreRix.Helpers.View
{
  public class BoolToVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter,
      CultureInfo culture)
    {
      bool visible = false;

      try
      {
        if (value is bool)
        {
          visible = (bool)value;
        }
        else if (value is bool?)
        {
          bool? tmp = (bool?)value;
          visible = tmp.HasValue ? tmp.Value : false;
        }
      }
      catch (Exception)
      {
        // nothing
      }

      return visible ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter,
      CultureInfo culture)
    {
      return Visibility.Visible;
    }
  }
}
