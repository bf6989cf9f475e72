/*
 * Capitalizes the first character of a string value using the current culture's rules and leaves
 * the rest untouched. Null, empty or non-string values are returned as given, and conversion back
 * is the identity.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EvreRix.Helpers.View
{
  public class ToUpperFirstLetterConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter,
      CultureInfo culture)
    {
      string str = value as string;
      if (!string.IsNullOrEmpty(str))
      {
        return char.ToUpper(str[0]) + str.Substring(1);
      }
      else
      {
        return value;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter,
      CultureInfo culture)
    {
      return value;
    }
  }
}
