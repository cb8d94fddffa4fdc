// Stand-in for Enterprise Library Logging's configuration, which no registry here serves: the host
// names a file and a template per category in its App.config's appSettings, under the keys
// "<category>.fileName" and "<category>.template".
using System.Configuration;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Configuration
{
    public class LoggingSettings
    {
        public string FileName { get; private set; }
        public string Template { get; private set; }

        /// <summary>
        /// Null when the configuration names no file for the category.
        /// </summary>
        public static LoggingSettings ForCategory(string category)
        {
            string fileName = ConfigurationManager.AppSettings[category + ".fileName"];
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            return new LoggingSettings { FileName = fileName, Template = ConfigurationManager.AppSettings[category + ".template"] };
        }
    }
}
