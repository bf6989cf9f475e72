/*
 * Appends timestamped lines to the file at PublicConstants.LogFn, creating the file on the first
 * write. Each line has the form [date time] [Level] [Source] message, where Source is MsgSource,
 * which stays Inst until it is set. Error writes an exception's message and its inner exception's
 * message, Clear trims an over-long file, and IncludeLogFile copies another file's text between
 * start and end markers. File errors are swallowed, so writing to the log does not throw to the
 * caller.
 */
using System;
using System.IO;

namespace SharedSources
{
    public class Logger
    {
        /// <summary>
        /// Уровни уведомления в лог файле.
        /// </summary>
        public enum LogMessageLevel
        {
            Info = 0, Warning = 1, Error = 2
        }

        /// <summary>
        /// Источник сообщений.
        /// </summary>
        public enum MessageSource
        {
            /// <summary>
            /// Установщик.
            /// </summary>
            Inst,

            /// <summary>
            /// Деинсталлятор.
            /// </summary>
            Unins

        }

        /// <summary>
        /// Источник сообщений для лог файла.
        /// </summary>
        public static MessageSource MsgSource { get; set; }

        /// <summary>
        /// Записать в лог сообщение об ошибке в процессе работы установщика или деинсталлятора.
        /// </summary>
        /// <param name="e">Исключительная ситуация.</param>
        public static void Error(Exception e)
        {
            // Only messages are written, not stack traces, and only one inner level is followed.
            Log(e.Message, LogMessageLevel.Error);
            if (e.InnerException != null)
                Log("InnerException: " + e.InnerException.Message, LogMessageLevel.Error);
        }

        public static void Clear()
        {
            try
            {
                var logLines = File.ReadAllLines(PublicConstants.LogFn);
                if (File.Exists(PublicConstants.LogFn) && logLines.Length > 100000)
                {
                    var items = new string[90000];
                    Array.Copy(logLines, logLines.Length - items.Length, items, 0, items.Length);
                    // Adds a line break after the last kept line, on top of the one WriteAllLines
                    // writes.
                    items[items.Length - 1] += "\n";
                    File.WriteAllLines(PublicConstants.LogFn, items);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Запись в лог файл. 
        /// </summary>
        /// <param name="message">Строка для записи.</param>
        /// <param name="messageLevel">Уровень сообщения.</param>
        public static void Log(string message, LogMessageLevel messageLevel = LogMessageLevel.Info)
        {
            try
            {
                // Example: Log("x") while MsgSource is Unins writes [<short date> <short time>]
                // [Info] [Unins] x followed by a newline; the date and time follow the current
                // culture's short formats.
                message = "[" + DateTime.Now.ToShortDateString() + " "
                    + DateTime.Now.ToShortTimeString() + "] ["
                    + messageLevel.ToString() + "] "
                    + "[" + MsgSource.ToString() + "] "
                    + message + Environment.NewLine;

                if (!File.Exists(PublicConstants.LogFn))
                    File.WriteAllText(PublicConstants.LogFn, message);
                else File.AppendAllText(PublicConstants.LogFn, message);
            }
            catch
            {

            }
        }

        /// <summary>
        /// A read failure turns the text into a FAILED TO READ note, so both markers are still
        /// written. The start marker, text and end marker are written as three separate appends.
        /// </summary>
        public static void IncludeLogFile(string fileName, LogMessageLevel messageLevel = LogMessageLevel.Info, bool full = false)
        {
            try
            {
                string txt = "";
                try
                {
                    txt = File.ReadAllText(fileName);
                }
                catch (Exception e)
                {
                    txt = "FAILED TO READ " + fileName + ": " + e.Message;

                }

                var logMessageA = "[" + DateTime.Now.ToShortDateString() + " "
                    + DateTime.Now.ToShortTimeString() + "] ["
                    + messageLevel.ToString() + "] "
                    + "[" + MsgSource.ToString() + "] "
                    + "Start including " + fileName + Environment.NewLine;
                var logMessageB = "[" + DateTime.Now.ToShortDateString() + " "
                    + DateTime.Now.ToShortTimeString() + "] ["
                    + messageLevel.ToString() + "] "
                    + "[" + MsgSource.ToString() + "] "
                    + "End including " + fileName + Environment.NewLine;



                if (!full)
                {
                    if (txt.Length > 100000)
                    {
                        // Keeps the last 100000 characters, the newest part of the log. For
                        // example, 150000 chars keeps indexes 50000 to 149999. With full set, the
                        // text is never trimmed.
                        txt = txt.Substring(txt.Length - 100000);
                        txt += Environment.NewLine + "log file is too long, trimmed" + Environment.NewLine;
                    }
                }


                if (!File.Exists(PublicConstants.LogFn))
                    File.WriteAllText(PublicConstants.LogFn, logMessageA);
                else File.AppendAllText(PublicConstants.LogFn, logMessageA);

                if (!File.Exists(PublicConstants.LogFn))
                    File.WriteAllText(PublicConstants.LogFn, txt);
                else File.AppendAllText(PublicConstants.LogFn, txt);

                if (!File.Exists(PublicConstants.LogFn))
                    File.WriteAllText(PublicConstants.LogFn, logMessageB);
                else File.AppendAllText(PublicConstants.LogFn, logMessageB);

            }

            catch
            {

            }
        }
    }
}
