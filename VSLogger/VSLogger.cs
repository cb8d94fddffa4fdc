/*
 * Wraps Enterprise Library's static Logger so callers can write a log entry at a chosen severity
 * with one call. Each public method builds a new LogEntry and tags it with the instance's category
 * if one was given. It then sets the message and severity, adds the calling source file name and
 * line number when stack-frame file information is available, and hands the entry to Logger.Write.
 * Enter and Exit produce Start and Stop entries that describe a class, a method, and its arguments
 * or result. WriteToCSV sends lines to the "CSVReport" category and puts the shared FileHeader in
 * front when no VS.CSV file exists yet in a fixed directory. Every method catches and discards any
 * exception, so a logging failure never reaches the caller, but that entry is lost.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;
namespace Vertical.Wave.Applications.VoiceServer.VSLog.RollingFlatFileListener
{
    /// <summary>
    /// An instance holds only a category, so one logger per category can be created and reused; the
    /// only state shared across instances is the static FileHeader.
    /// </summary>
    public class VSLogger
    {
        /// <summary>
        /// When this is empty, as after the parameterless constructor, no category is added to the
        /// entries.
        /// </summary>
        private string _category = string.Empty;

        public VSLogger()
        {

        }
        public VSLogger(string category)
        {
            _category = category;
        }
        /// <summary>
        /// Writes a Critical entry; like Info, it refreshes the time zone cache before stamping the
        /// entry with the local time.
        /// </summary>
        public void Critical(string message, params object[] args)
        {
            try
            {
                LogEntry log = new LogEntry();

                if (!string.IsNullOrEmpty(_category))
                    log.Categories.Add(_category);

                // A format error, such as "{1}" with only one argument or a null message, throws
                // here; the catch below swallows it and nothing is logged.
                log.Message = string.Format(message, args);
                log.Severity = TraceEventType.Critical;
                // Clearing the cached time zone data makes the next DateTime.Now use the machine's
                // current zone and daylight-saving settings rather than values cached earlier in
                // the process.
                TimeZoneInfo.ClearCachedData();
                log.TimeStamp = DateTime.Now;

                // Frame 1 is the method that called Critical, not Critical itself; passing true
                // asks for file and line information, which is only present when debug symbols can
                // be found.
                StackFrame st = new StackFrame(1, true);
                string fileName = st.GetFileName();
                // Without symbols GetFileName returns null, and the entry is written without
                // fileName and lineNumber properties.
                if (fileName != null && fileName != string.Empty)
                {
                    // Keeps only the part after the last backslash, so "C:\src\Call.cs" becomes
                    // "Call.cs"; with no backslash, LastIndexOf gives -1 and the whole name is
                    // kept.
                    fileName = fileName.Substring(fileName.LastIndexOf('\\') + 1);
                    int lineNumber = st.GetFileLineNumber();
                    log.ExtendedProperties.Add("fileName", fileName);
                    log.ExtendedProperties.Add("lineNumber", lineNumber);
                }

                // Where the entry goes is decided by Enterprise Library's configured categories
                // and listeners, not by this class.
                Logger.Write(log);
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Same steps as Critical, at Error severity, and it does not set TimeStamp or clear the
        /// time zone cache.
        /// </summary>
        public void Error(string message, params object[] args)
        {
            try
            {
                LogEntry log = new LogEntry();
                StackFrame st = new StackFrame(1, true);
                string fileName = st.GetFileName();
                if (fileName != null && fileName != string.Empty)
                {
                    fileName = fileName.Substring(fileName.LastIndexOf('\\') + 1);
                    int lineNumber = st.GetFileLineNumber();
                    log.ExtendedProperties.Add("fileName", fileName);
                    log.ExtendedProperties.Add("lineNumber", lineNumber);
                }

                if (!string.IsNullOrEmpty(_category))
                    log.Categories.Add(_category);

                log.Message = string.Format(message, args);
                log.Severity = TraceEventType.Error;

                Logger.Write(log);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// If exception is null, calling ToString throws, the catch swallows it, and no entry is
        /// written.
        /// </summary>
        public void Error(string message, Exception exception)
        {
            try
            {
                LogEntry log = new LogEntry();

                if (!string.IsNullOrEmpty(_category))
                    log.Categories.Add(_category);

                // Exception.ToString puts three spaces before each "at" line of the stack trace;
                // changing them to four tabs lines the trace up under the message, which follows a
                // line break and four tabs.
                log.Message = message + "\r\n\t\t\t\t" + exception.ToString().Replace("   ", "\t\t\t\t");
                log.Severity = TraceEventType.Error;

                StackFrame st = new StackFrame(1, true);
                string fileName = st.GetFileName();
                if (fileName != null && fileName != string.Empty)
                {
                    fileName = fileName.Substring(fileName.LastIndexOf('\\') + 1);
                    int lineNumber = st.GetFileLineNumber();
                    log.ExtendedProperties.Add("fileName", fileName);
                    log.ExtendedProperties.Add("lineNumber", lineNumber);
                }

                Logger.Write(log);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Writes a Warning entry in the same way as Error(message, args).
        /// </summary>
        public void Warn(string message, params object[] args)
        {
            try
            {
                LogEntry log = new LogEntry();

                if (!string.IsNullOrEmpty(_category))
                    log.Categories.Add(_category);

                log.Message = string.Format(message, args);
                log.Severity = TraceEventType.Warning;

                StackFrame st = new StackFrame(1, true);
                string fileName = st.GetFileName();
                if (fileName != null && fileName != string.Empty)
                {
                    fileName = fileName.Substring(fileName.LastIndexOf('\\') + 1);
                    int lineNumber = st.GetFileLineNumber();
                    log.ExtendedProperties.Add("fileName", fileName);
                    log.ExtendedProperties.Add("lineNumber", lineNumber);
                }

                Logger.Write(log);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Writes an Information entry and, like Critical, stamps it with a freshly computed local
        /// time.
        /// </summary>
        public void Info(string message, params object[] args)
        {
            try
            {
                LogEntry log = new LogEntry();

                if (!string.IsNullOrEmpty(_category))
                    log.Categories.Add(_category);

                log.Message = string.Format(message, args);
                log.Severity = TraceEventType.Information;
                TimeZoneInfo.ClearCachedData();
                log.TimeStamp = DateTime.Now;

                StackFrame st = new StackFrame(1, true);
                string fileName = st.GetFileName();
                if (fileName != null && fileName != string.Empty)
                {
                    fileName = fileName.Substring(fileName.LastIndexOf('\\') + 1);
                    int lineNumber = st.GetFileLineNumber();
                    log.ExtendedProperties.Add("fileName", fileName);
                    log.ExtendedProperties.Add("lineNumber", lineNumber);
                }

                Logger.Write(log);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Writes a Verbose entry; how much of it is kept depends on the configured filters.
        /// </summary>
        public void Verbose(string message, params object[] args)
        {
            try
            {
                LogEntry log = new LogEntry();

                if (!string.IsNullOrEmpty(_category))
                    log.Categories.Add(_category);

                log.Message = string.Format(message, args);
                log.Severity = TraceEventType.Verbose;

                StackFrame st = new StackFrame(1, true);
                string fileName = st.GetFileName();
                if (fileName != null && fileName != string.Empty)
                {
                    fileName = fileName.Substring(fileName.LastIndexOf('\\') + 1);
                    int lineNumber = st.GetFileLineNumber();
                    log.ExtendedProperties.Add("fileName", fileName);
                    log.ExtendedProperties.Add("lineNumber", lineNumber);
                }
                Logger.Write(log);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Records entry into a method with TraceEventType.Start and an empty argument list, for
        /// example "Entering: Class: A Method: Run()".
        /// </summary>
        public void Enter(string sourceClass, string sourceMethod)
        {
            try
            {
                LogEntry log = new LogEntry();

                if (!string.IsNullOrEmpty(_category))
                    log.Categories.Add(_category);

                log.Message = "Entering: Class: " + sourceClass + " Method: " + sourceMethod + "()";
                log.Severity = TraceEventType.Start;

                StackFrame st = new StackFrame(1, true);
                string fileName = st.GetFileName();
                if (fileName != null && fileName != string.Empty)
                {
                    fileName = fileName.Substring(fileName.LastIndexOf('\\') + 1);
                    int lineNumber = st.GetFileLineNumber();
                    log.ExtendedProperties.Add("fileName", fileName);
                    log.ExtendedProperties.Add("lineNumber", lineNumber);
                }

                Logger.Write(log);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// A call with an object[] binds to the array overload below, because it is the more
        /// specific match; this overload receives single values.
        /// </summary>
        public void Enter(string sourceClass, string sourceMethod, object parameter)
        {
            try
            {
                LogEntry log = new LogEntry();

                if (!string.IsNullOrEmpty(_category))
                    log.Categories.Add(_category);


                // A null parameter gives "()", and anything else is shown through its ToString
                // inside the parentheses.
                if (parameter != null)
                    log.Message = "Entering: Class: " + sourceClass + " Method: " + sourceMethod + "(" + parameter.ToString() + ")";
                else
                    log.Message = "Entering: Class: " + sourceClass + " Method: " + sourceMethod + "()";

                log.Severity = TraceEventType.Start;

                StackFrame st = new StackFrame(1, true);
                string fileName = st.GetFileName();
                if (fileName != null && fileName != string.Empty)
                {
                    fileName = fileName.Substring(fileName.LastIndexOf('\\') + 1);
                    int lineNumber = st.GetFileLineNumber();
                    log.ExtendedProperties.Add("fileName", fileName);
                    log.ExtendedProperties.Add("lineNumber", lineNumber);
                }

                Logger.Write(log);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Lists every argument, separated by commas, inside the parentheses.
        /// </summary>
        public void Enter(string sourceClass, string sourceMethod, object[] parameters)
        {
            try
            {
                LogEntry log = new LogEntry();

                if (!string.IsNullOrEmpty(_category))
                    log.Categories.Add(_category);

                string msg = "Entering: Class: " + sourceClass + " Method: " + sourceMethod + "(";
                // A null or empty array skips the loop and gives "()".
                if (parameters != null && parameters.Length > 0)
                {
                    int i;
                    // Appends every argument except the last with ", " after it; for {1, "a"} this
                    // builds "(1, a" once the next line and the closing parenthesis are added.
                    for (i = 0; i < parameters.Length - 1; i++)
                        msg += parameters[i].ToString() + ", ";

                    // After the loop, i equals Length - 1, so this appends the last argument with
                    // no trailing separator; a null element makes ToString throw, and the entry is
                    // dropped.
                    msg += parameters[i].ToString();
                }
                msg += ")";
                log.Message = msg;
                log.Severity = TraceEventType.Start;

                StackFrame st = new StackFrame(1, true);
                string fileName = st.GetFileName();
                if (fileName != null && fileName != string.Empty)
                {
                    fileName = fileName.Substring(fileName.LastIndexOf('\\') + 1);
                    int lineNumber = st.GetFileLineNumber();
                    log.ExtendedProperties.Add("fileName", fileName);
                    log.ExtendedProperties.Add("lineNumber", lineNumber);
                }

                Logger.Write(log);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Records leaving a method with TraceEventType.Stop.
        /// </summary>
        public void Exit(string sourceClass, string sourceMethod)
        {
            try
            {
                LogEntry log = new LogEntry();

                if (!string.IsNullOrEmpty(_category))
                    log.Categories.Add(_category);

                log.Message = "Exiting: Class: " + sourceClass + " Method: " + sourceMethod + "()";
                log.Severity = TraceEventType.Stop;

                StackFrame st = new StackFrame(1, true);
                string fileName = st.GetFileName();
                if (fileName != null && fileName != string.Empty)
                {
                    fileName = fileName.Substring(fileName.LastIndexOf('\\') + 1);
                    int lineNumber = st.GetFileLineNumber();
                    log.ExtendedProperties.Add("fileName", fileName);
                    log.ExtendedProperties.Add("lineNumber", lineNumber);
                }

                Logger.Write(log);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Like Exit(sourceClass, sourceMethod), but appends the result after "(): " when it is not
        /// null.
        /// </summary>
        public void Exit(string sourceClass, string sourceMethod, object results)
        {
            try
            {
                LogEntry log = new LogEntry();

                if (!string.IsNullOrEmpty(_category))
                    log.Categories.Add(_category);

                if (results != null)

                    log.Message = "Exiting: Class: " + sourceClass + " Method: " + sourceMethod + "(): " + results.ToString();
                else
                    log.Message = "Exiting: Class: " + sourceClass + " Method: " + sourceMethod + "()";

                log.Severity = TraceEventType.Stop;

                StackFrame st = new StackFrame(1, true);
                string fileName = st.GetFileName();
                if (fileName != null && fileName != string.Empty)
                {
                    fileName = fileName.Substring(fileName.LastIndexOf('\\') + 1);
                    int lineNumber = st.GetFileLineNumber();
                    log.ExtendedProperties.Add("fileName", fileName);
                    log.ExtendedProperties.Add("lineNumber", lineNumber);
                }

                Logger.Write(log);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Writes one report line to the "CSVReport" category and starts a new VS.CSV with the
        /// header when none exists.
        /// </summary>
        public void WriteToCSV(string message, params object[] args)
        {
            try
            {
                LogEntry log = new LogEntry();

                // The literal is never empty, so every CSV entry gets the "CSVReport" category.
                if (!string.IsNullOrEmpty("CSVReport"))
                    log.Categories.Add("CSVReport");

                log.Severity = TraceEventType.Information;
                log.TimeStamp = DateTime.Now;
                // Both the existence check and the file search use this fixed directory; if it
                // does not exist, GetFiles throws and the line is lost.
                string filePath = @"c:\Program Files\TALDAREN\VoiceServer\VSLog\";
                // A missing VS.CSV is taken to mean a new file is starting, so the header goes in
                // front of this first line.
                if (!System.IO.File.Exists(filePath + "VS.CSV"))
                {
                    // FileHeader is itself used as a format string with the same args as the
                    // message, so any braces in it are read as placeholders.
                    log.Message = string.Format(FileHeader + Environment.NewLine, args);
                    bHeaderExists = true;
                    // When a file such as VS.1.CSV is found, Replace removes the dot after "VS",
                    // so it is renamed to VS1.CSV; only the first match is moved.
                    if (Directory.GetFiles(filePath, "VS.*.CSV").Length > 0)
                    {
                        string file = Directory.GetFiles(filePath, "VS.*.CSV")[0];
                        File.Move(file, file.Replace("VS.", "VS"));
                    }
                }
                else
                {
                    // An empty message marks that no header was added, which the next check relies
                    // on.
                    log.Message = string.Empty;
                }

                // Puts the formatted message after the header when one was added, or uses the
                // message alone.
                if (log.Message != string.Empty)
                    log.Message = log.Message + string.Format(message, args);
                else
                    log.Message = string.Format(message, args);

                Logger.Write(log);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Static and public, so it is shared by all instances and must be set before the first
        /// WriteToCSV that creates a new file.
        /// </summary>
        public static string FileHeader = string.Empty;
        /// <summary>
        /// Set to true when WriteToCSV adds the header; no code in this class reads it.
        /// </summary>
        private bool bHeaderExists = false;

    }
}
