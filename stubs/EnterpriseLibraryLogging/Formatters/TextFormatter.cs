// Stand-in for Enterprise Library Logging's text formatter, which no registry here serves: it fills
// a template's {timestamp}, {severity}, {category} and {message}, and {name} with the entry's
// extended property of that name (VSLogger's fileName and lineNumber), or nothing when it has none.
using System;
using System.Text.RegularExpressions;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.Formatters
{
    public class TextFormatter
    {
        private readonly string template;

        public TextFormatter(string template)
        {
            this.template = template;
        }

        public string Format(LogEntry log, string category)
        {
            return Regex.Replace(template, @"\{(\w+)\}", token =>
            {
                string name = token.Groups[1].Value;
                switch (name)
                {
                    case "timestamp":
                        return log.TimeStamp.ToString("yyyy-MM-dd HH:mm:ss.fff");
                    case "severity":
                        return log.Severity.ToString();
                    case "category":
                        return category;
                    case "message":
                        return log.Message;
                    default:
                        object value;
                        return log.ExtendedProperties.TryGetValue(name, out value) ? Convert.ToString(value) : string.Empty;
                }
            });
        }
    }
}
