/*
 * Measures how wide a TextBlock's text or a Button's content string would render. It builds
 * FormattedText from the control's own font family, style, weight, stretch and size, with the
 * current culture, left-to-right flow and display-mode formatting, and returns its width.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvreRix.Helpers.View
{
  public class ElementSize
  {
    public static double GetTextBlockRealWidth(TextBlock textBlock)
    {
      FormattedText formattedText =
        new FormattedText(textBlock.Text,
                          CultureInfo.CurrentCulture,
                          FlowDirection.LeftToRight,
                          new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                          textBlock.FontSize,
                          Brushes.Black,
                          new NumberSubstitution(),
                          TextFormattingMode.Display);
      return formattedText.Width;
    }

    /// <summary>
    /// Button content is turned into text with ToString, so non-string content is measured by its
    /// string form rather than its visual size, and null content throws.
    /// </summary>
    public static double GetButtonRealWidth(Button button)
    {
      FormattedText formattedText =
        new FormattedText(button.Content.ToString(),
                          CultureInfo.CurrentCulture,
                          FlowDirection.LeftToRight,
                          new Typeface(button.FontFamily, button.FontStyle, button.FontWeight, button.FontStretch),
                          button.FontSize,
                          Brushes.Black,
                          new NumberSubstitution(),
                          TextFormattingMode.Display);
      return formattedText.Width;
    }
  }
}
