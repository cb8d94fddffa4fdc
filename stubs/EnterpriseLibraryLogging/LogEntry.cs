// Stand-in for Enterprise Library Logging's LogEntry, which no registry here serves: the members
// that VSLogger sets, and no more.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogEntry
    {
        public ICollection<string> Categories { get; } = new List<string>();
        public string Message { get; set; }
        public TraceEventType Severity { get; set; }
        public DateTime TimeStamp { get; set; } = DateTime.Now;
        public IDictionary<string, object> ExtendedProperties { get; } = new Dictionary<string, object>();
    }
}
