// Stand-in for Enterprise Library Logging's Logger, which no registry here serves: Write sends an
// entry to the flat file that the host's configuration names for each of its categories.
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public static class Logger
    {
        private static readonly object writeLock = new object();

        /// <summary>
        /// An entry with no category goes to "General"; a category that the configuration does
        /// not name is not written.
        /// </summary>
        public static void Write(LogEntry log)
        {
            lock (writeLock)
            {
                foreach (string category in log.Categories.Count > 0 ? log.Categories : new[] { "General" })
                {
                    LoggingSettings settings = LoggingSettings.ForCategory(category);
                    if (settings != null)
                    {
                        string text = new TextFormatter(settings.Template).Format(log, category);
                        new FlatFileTraceListener(settings.FileName).Write(text);
                    }
                }
            }
        }
    }
}
