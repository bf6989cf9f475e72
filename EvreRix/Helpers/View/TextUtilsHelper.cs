/*
 * Counts the lines a TextBlock displays after wrapping, by walking its rendered text with
 * TextPointers.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;

namespace EvreRix.Helpers.View
{
  public class TextUtilsHelper
  {
    /// <summary>
    /// Starting one symbol inside the content, each pass finds the start of the next layout line
    /// and uses the pointer offset between them as that line's length in the Text string. When
    /// there is no next line, the remaining text forms the last line and the loop stops.
    /// </summary>
    static IEnumerable<string> GetLines(TextBlock source)
    {
      string text = source.Text;
      int startOffset = 0;
      TextPointer pointer = source.ContentStart.GetPositionAtOffset(1, LogicalDirection.Forward);
      do
      {
        TextPointer newLinePointer = (pointer != null) ? pointer.GetLineStartPosition(+1) : null;
        int length =
          (newLinePointer != null) ?
          pointer.GetOffsetToPosition(newLinePointer) :
          text.Length - startOffset;
        yield return text.Substring(startOffset, length);
        startOffset += length;
        pointer = newLinePointer;
      }
      while (pointer != null);
    }

    /// <summary>
    /// An empty TextBlock still yields one empty line, so the count is 1, not 0.
    /// </summary>
    public static int GetLinesCount(TextBlock source)
    {
      int linesCount = 0;

      foreach (string line in GetLines(source))
        linesCount++;

      return linesCount;
    }
  }
}
