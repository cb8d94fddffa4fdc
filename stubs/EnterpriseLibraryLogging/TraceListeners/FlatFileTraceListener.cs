// Stand-in for Enterprise Library Logging's flat-file trace listener, which no registry here
// serves: each write appends one entry and lets go of the file, so that several writers share it.
using System;
using System.IO;

namespace Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners
{
    public class FlatFileTraceListener
    {
        private readonly string fileName;

        public FlatFileTraceListener(string fileName)
        {
            this.fileName = fileName;
        }

        public void Write(string text)
        {
            File.AppendAllText(fileName, text + Environment.NewLine);
        }
    }
}
