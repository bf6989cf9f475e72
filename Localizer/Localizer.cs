using System.Globalization;

namespace Localizer
{
    /// <summary>
    /// Picks the culture of the Strings resources and looks texts up by their resource name.
    /// </summary>
    public class Localizer
    {
        public static void SetLocalizationCulture(CultureInfo culture)
        {
            Properties.Strings.Culture = culture;
        }

        /// <summary>
        /// A name that no resource has, such as a text already localized or a server's message,
        /// comes back as it came.
        /// </summary>
        public static string GetLocalizedString(string name)
        {
            if (name == null) return null;
            return Properties.Strings.ResourceManager.GetString(name, Properties.Strings.Culture) ?? name;
        }
    }
}
