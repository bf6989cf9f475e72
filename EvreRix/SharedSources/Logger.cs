/*
 * Writes timestamped lines to the log file named by PublicConstants.LogFn, each tagged with its
 * level and the current MsgSource. It can also copy another file's contents into that log between
 * start and end markers. Clear shortens the log when it grows too long, and Log, Clear and
 * IncludeLogFile catch and drop their own file errors, so I/O failures do not reach callers.
 */
using System;
using System.IO;

namespace SharedSources
{
  public class Logger
  {
    public enum LogMessageLevel
    {
      Info,
      Warning,
      Error
    }

    public enum MessageSource
    {
      Inst,
      Unins
    }

    /// <summary>
    /// Static and shared by all log calls; its current value is written into each line.
    /// </summary>
    public static MessageSource MsgSource { get; set; }

    /// <summary>
    /// Logs the exception message and, one level deep only, the inner exception's message. Stack
    /// traces are not written.
    /// </summary>
    public static void Error(Exception e)
    {
      Log(e.Message, LogMessageLevel.Error);
      if (e.InnerException != null) Log("InnerException: " + e.InnerException.Message, LogMessageLevel.Error);
    }

    /// <summary>
    /// Keeps the log bounded: above 100000 lines it rewrites the file with only the last 90000,
    /// e.g. a 120000-line log drops its first 30000 lines.
    /// </summary>
    public static void Clear()
    {
      try
      {
        var curContent = File.ReadAllLines(PublicConstants.LogFn);
        if (File.Exists(PublicConstants.LogFn) && curContent.Length > 100000)
        {
          var newContent = new string[90000];
          Array.Copy(curContent, curContent.Length - newContent.Length, newContent, 0, newContent.Length);
          newContent[newContent.Length - 1] += "\n";
          File.WriteAllLines(PublicConstants.LogFn, newContent);
        }
      }
      catch (Exception)
      {
      }
    }

    public static void Log(string message, LogMessageLevel messageLevel = LogMessageLevel.Info)
    {
      try
      {
        message = "[" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + "] [" +
                  messageLevel + "] [" + MsgSource + "] " + message + Environment.NewLine;
        if (!File.Exists(PublicConstants.LogFn))
          File.WriteAllText(PublicConstants.LogFn, message);
        else
          File.AppendAllText(PublicConstants.LogFn, message);
      }
      catch
      {
      }
    }

    public static void IncludeLogFile(string fileName, LogMessageLevel messageLevel = LogMessageLevel.Info, bool full = false)
    {

      try
      {
      // A read failure does not abort the include: the error text is logged in place of the file's
      // contents.
      var text = "";
      try
      {
          text = File.ReadAllText(fileName);
      }
      catch (Exception e)
      {
          text = "FAILED TO READ "+fileName+": "+e.Message;
      }


      var textStart = "[" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + "] [" +
                      messageLevel + "] [" + MsgSource + "] Start including " + fileName + Environment.NewLine;
      var textEnd = "[" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + "] [" +
                      messageLevel + "] [" + MsgSource + "] End including " + fileName + Environment.NewLine;

      // Unless full is set, only the last 100000 characters are kept, followed by a trimmed
      // notice. For example, a 250000-character file keeps the characters from offset 150000 on.
      if(!full)
          if (text.Length > 100000)
          {
            text = text.Substring(text.Length - 100000);
            text += Environment.NewLine + "log file is too long, trimmed"+Environment.NewLine;
          }

      if (!File.Exists(PublicConstants.LogFn))
        File.WriteAllText(PublicConstants.LogFn, textStart);
      else
        File.AppendAllText(PublicConstants.LogFn, textStart);

      if (!File.Exists(PublicConstants.LogFn))
        File.WriteAllText(PublicConstants.LogFn, text);
      else
        File.AppendAllText(PublicConstants.LogFn, text);

      if (!File.Exists(PublicConstants.LogFn))
        File.WriteAllText(PublicConstants.LogFn, textEnd);
      else
        File.AppendAllText(PublicConstants.LogFn, textEnd);
      }
      catch
      {}
    }
      



  }
}
