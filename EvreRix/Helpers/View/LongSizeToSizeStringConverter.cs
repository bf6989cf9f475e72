/*
 * Formats a byte count bound as a long into a size string through
 * FilesDirectoryHelper.GetSizeString. A value of any other type, including a boxed int, or a
 * failure while formatting returns "0 B".
 */
using System;
using System.Globalization;
using System.Windows.Data;
using EvreRix.Helpers.FileSystem;

namespace EvreRix.Helpers.View
{
  public class LongSizeToSizeStringConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter,
      CultureInfo culture)
    {
      string strSize = "0 B";

      try
      {
        if (value is long)
        {
          strSize = FilesDirectoryHelper.GetSizeString((long)value);
        }
      }
      catch (Exception)
      {
        // nothing
      }

      return strSize;
    }

    public object ConvertBack(object value, Type targetType, object parameter,
      CultureInfo culture)
    {
      return "0 B";
    }
  }
}
