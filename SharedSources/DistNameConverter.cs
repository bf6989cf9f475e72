/*
 * A WPF value converter that ignores the bound value and instead shows the converter parameter,
 * run through ReservedNameConverter with Vis_ProductName and DistNamePatters.
 */
using System;
using System.Windows.Data;

namespace SharedSources
{

    public class DistNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A missing parameter, or an exception during conversion, gives the binding an empty
            // string.
            if (parameter != null)
            {
                try
                {
                    return ConvertReservedName(parameter.ToString());
                }
                catch (Exception e)
                {
                }
            }
            return "";
        }

        /// <summary>
        /// Conversion works one way only: anything written back becomes an empty string.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }

        public static string ConvertReservedName(string s)
        {
            return ReservedNameConverter.ConvertReservedName(s, PublicConstants.Vis_ProductName, ReservedNameConverter.DistNamePatters);
        }
    }
}
