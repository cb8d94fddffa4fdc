// The start: a short example program that does the campaign client's part. It composes every
// ConnectorPlugin export from the assemblies in its own folder with MEF, as the host does, and
// calls the connector whose type the command line names.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Data;
using System.IO;
using System.Linq;

using Vertical.Wave.Applications.VoiceServer.VSLog.RollingFlatFileListener;

using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignClient.DataObjects;
using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignClient.Plugin;
using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignServer.DataObjects;

namespace Example
{
    public static class Program
    {
        // The fixed report folder that VSLogger.WriteToCSV names; the host's installation creates it.
        private const string ReportFolder = @"c:\Program Files\TALDAREN\VoiceServer\VSLog\";

        /// <summary>
        /// Main dispatches on the first argument. "report" and "log" need at least one more
        /// argument and end before any connector is loaded. With no arguments it prints every
        /// connector's template. Otherwise the first argument must equal a connector type exactly,
        /// and the rest go to Run. Only an unknown type returns 1.
        /// </summary>
        public static int Main(string[] args)
        {
            // WriteToCSV writes under this fixed folder, so the folder is made first.
            // Directory.CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(ReportFolder);

            // "report" with nothing after it is not caught here. It falls through to the connector
            // lookup and is reported as an unknown type.
            if (args.Length > 1 && args[0] == "report")
            {
                // FileHeader is static and is set before the instance writes. The tests show it
                // heading a new report once, before the first line.
                VSLogger.FileHeader = args[1];
                VSLogger logThis = new VSLogger();
                foreach (string line in args.Skip(2))
                {
                    // Each remaining argument is written as one report line, in command-line
                    // order.
                    logThis.WriteToCSV(line);
                }
                return 0;
            }

            if (args.Length > 1 && args[0] == "log")
            {
                // ToArray<object> turns the remaining strings into the format's arguments. For
                // example, `log "a {0}" x` logs "a x" at each severity.
                Log(args[1], args.Skip(2).ToArray<object>());
                return 0;
            }

            // The catalog scans only the executable's own folder, so connector assemblies must sit
            // beside it to be found.
            CompositionContainer container = new CompositionContainer(new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory));
            // Sorting by application ID keeps the listing in a fixed order, whatever order MEF
            // hands the exports back in.
            List<ConnectorPlugin> plugins = container.GetExportedValues<ConnectorPlugin>().OrderBy(p => p.GetApplicationID()).ToList();

            if (args.Length == 0)
            {
                plugins.ForEach(PrintTemplate);
                return 0;
            }

            // The match is exact and case-sensitive, and the first match wins. Types that contain
            // spaces, such as "CSV File", must be quoted on the command line.
            ConnectorPlugin plugin = plugins.FirstOrDefault(p => p.GetConnectorType() == args[0]);
            if (plugin == null)
            {
                // The message lists every known type, so a mistyped name can be corrected from the
                // output.
                Console.WriteLine("Unknown connector type \"" + args[0] + "\"; known types: " + string.Join(", ", plugins.Select(p => p.GetConnectorType())));
                return 1;
            }
            Run(plugin, args.Skip(1));
            return 0;
        }

        /// <summary>
        /// Writes the format with its arguments at each severity, an Error with an exception, and
        /// Enter and Exit in each of their forms, to the log that App.config names.
        /// </summary>
        private static void Log(string format, object[] parameters)
        {
            VSLogger logThis = new VSLogger();
            logThis.Critical(format, parameters);
            logThis.Error(format, parameters);
            logThis.Error(format, new InvalidOperationException(format));
            logThis.Warn(format, parameters);
            logThis.Info(format, parameters);
            logThis.Verbose(format, parameters);
            logThis.Enter("Program", "Log");
            logThis.Enter("Program", "Log", (object)format);
            logThis.Enter("Program", "Log", parameters);
            logThis.Exit("Program", "Log");
            logThis.Exit("Program", "Log", (object)format);
        }

        private static void PrintTemplate(ConnectorPlugin plugin)
        {
            // The template is printed as one heading line, then one line per field, then the
            // columns.
            ConnectorTemplate template = plugin.GetConnectorTemplate();
            Console.WriteLine(plugin.GetApplicationID() + " \"" + plugin.GetConnectorType() + "\"");
            foreach (ConnectorFieldDefinition field in template.ConnectorFieldDefinitions)
            {
                // A field whose Data is null prints no choices. The tests' PhoneNumber field would
                // print "choices Mobile, Work, Home".
                Console.WriteLine("  field " + field.FieldName + " \"" + field.LabelText + "\" " + field.FieldType
                    + (field.IsRequired ? " required" : " optional") + " sequence " + field.Sequence
                    + (field.Data == null ? "" : " choices " + string.Join(", ", field.Data)));
            }
            Console.WriteLine("  columns " + string.Join(", ", template.Columns));
        }

        /// <summary>
        /// Arguments: Name=Value connector properties, in order; columns=A,B,... for the campaign
        /// manager's columns (default: the connector's columns); test for a test call.
        /// </summary>
        private static void Run(ConnectorPlugin plugin, IEnumerable<string> args)
        {
            // Arguments are read in order, and each one is exactly one of three kinds.
            Connector connector = new Connector();
            List<CampaignManagerColumn> campaignManagerColumns = null;
            bool testCall = false;
            foreach (string arg in args)
            {
                if (arg == "test")
                {
                    testCall = true;
                }
                else if (arg.StartsWith("columns="))
                {
                    // A later columns= replaces an earlier one. "columns=" with nothing after it
                    // gives one column with an empty name, because splitting an empty string
                    // yields one empty element.
                    campaignManagerColumns = ToColumns(arg.Substring("columns=".Length).Split(','));
                }
                else
                {
                    // The name ends at the first '=' and the value is all the rest, so "Path=a=b"
                    // gives Path and "a=b". Repeated names are all kept, in order.
                    int equals = arg.IndexOf('=');
                    connector.ConnectorProperties.Add(new ConnectorProperty { Name = arg.Substring(0, equals), Value = arg.Substring(equals + 1) });
                }
            }

            // A null Result means the test passed. The later calls run even when it failed, so
            // their outcome on a bad connector shows too.
            Result result = plugin.TestConnector(connector);
            Console.WriteLine("TestConnector: " + (result == null ? "passed" : "failed"));
            if (result != null)
            {
                result.Errors.ForEach(e => Console.WriteLine("  " + e.Field + " " + e.Code + ": " + e.Message));
            }

            // A null list means the connector could not read its columns. It is printed as such
            // rather than as an empty list.
            List<string> columnNames = plugin.GetConnectorColumns(connector);
            Console.WriteLine("GetConnectorColumns: " + (columnNames == null ? "none could be read" : string.Join(", ", columnNames)));

            // Columns come from columns= if it was given. Otherwise they come from the connector's
            // own columns, and failing those, from an empty list.
            DataTable table = plugin.GetCallListData(connector, campaignManagerColumns ?? ToColumns(columnNames ?? new List<string>()), testCall);
            Console.WriteLine("GetCallListData: " + string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
            foreach (DataRow row in table.Rows)
            {
                Console.WriteLine("  " + string.Join(", ", row.ItemArray));
            }

            bool reporting = plugin.IsReportingSupported();
            Console.WriteLine("IsReportingSupported: " + reporting);
            if (reporting)
            {
                // WriteReport gets an empty campaign and an empty report list. A null answer means
                // success.
                Console.WriteLine("WriteReport: " + (plugin.WriteReport(new Campaign(), new List<CallReport>()) == null ? "null (success)" : "failed"));
            }
        }

        private static List<CampaignManagerColumn> ToColumns(IEnumerable<string> names)
        {
            return names.Select(n => new CampaignManagerColumn { ColumnName = n }).ToList();
        }
    }
}
