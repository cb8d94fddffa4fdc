/*
 * A CSV-file connector plugin, exported through MEF as a ConnectorPlugin, that takes its file
 * location from the connector's "Path" property. The constructor fills the static template,
 * field-definition and column lists, which every instance shares and each new construction
 * replaces. TestConnector checks that the file can be opened and GetConnectorColumns reads its
 * header. GetCallListData reads the header and rows into a DataTable, then narrows it to the
 * campaign manager's columns. Reporting is reported as supported, but WriteReport writes nothing
 * and returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignClient;
using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignClient.DataObjects;
using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignClient.Plugin;
using System.Data;
using Vertical.Wave.Applications.VoiceServer.VSLog.RollingFlatFileListener;
using System.ComponentModel.Composition;

namespace ISConnector
{
    [Export(typeof(ConnectorPlugin))]
    public class ISConnector : ConnectorPlugin
    {
        /// <summary>
        /// Per-instance logger; each public method brackets its work with Enter and Exit calls on
        /// it.
        /// </summary>
        public VSLogger logThis = new VSLogger();

        public ISConnector()
        {
            logThis.Enter("ISConnector", "Initialization");

            template = new ConnectorTemplate("CSVI File");
            fieldDefinitions = new List<ConnectorFieldDefinition>();
            columns = new List<String>();

            // Add each column name we need to support.
            // These must match the CSV file column header exactly, and are case sensitive.
            columns.Add("PreferredNumber");
            columns.Add("Home");
            columns.Add("Mobile");
            columns.Add("Work");
            columns.Add("FirstName");
            columns.Add("LastName");
            columns.Add("CallerIdName");
            columns.Add("UserId");
            columns.Add("Address");
            columns.Add("Date");
            columns.Add("Time");
            columns.Add("Language");
            columns.Add("Custom1");
            columns.Add("Custom2");
            columns.Add("Custom3");
            columns.Add("Custom4");
            columns.Add("Custom5");
            columns.Add("Custom6");
            columns.Add("Custom7");
            columns.Add("Custom8");
            columns.Add("Custom9");

            // The one field the template asks for is a required string named "Path". The other
            // methods look up that same name in ConnectorProperties to find the file.
            fieldDefinitions.AddRange( new[] {
                new ConnectorFieldDefinition() {
                    FieldName = "Path",
                    IsRequired = true,
                    FieldType = FieldTypes.String,
                    LabelText = "File Path",
                    Sequence = 0
                }
            });

            // These assignments put the shared static lists into the template, so the template
            // returned by GetConnectorTemplate carries both the field definition and the column
            // names.
            template.ConnectorFieldDefinitions = fieldDefinitions;
            template.Columns = columns;

            logThis.Exit("ISConnector", "Initialization");
        }

        public string GetApplicationID()
        {
            return applicationID;
        }

        public String GetConnectorType()
        {
            return template.ConnectorType;
        }

        public ConnectorTemplate GetConnectorTemplate()
        {
            return template;
        }

        /// <summary>
        /// Returns null when the file opens, and a Result holding the errors otherwise.
        /// </summary>
        public Result TestConnector(Connector connector)
        {
            logThis.Enter("ISConnector", "TestConnector");

            Result result = null;
            List<Error> errors = new List<Error>();

            // Collects every property named "Path". More than one is rejected; none reaches
            // paths[0] inside the try, where the out-of-range index is caught and reported as
            // DATA_SOURCE_READ_FAIL.
            List<String> paths = connector.ConnectorProperties.Where(p => p.Name == "Path").Select(p => p.Value).ToList();

            if (paths.Count > 1)
            {
                logThis.Error("ISConnector : TestConnector - Invalid connector definition");
                errors.Add(new Error("Path", "DUPLICATE_PATHS", "Invalid connector definition; more than one path has been defined in connector properties."));
            }
            else
            {
                try
                {
                    // The file is opened and closed right away, so this only checks that it exists
                    // and can be read; its contents are not checked.
                    File.OpenRead(paths[0]).Close();
                }
                catch (Exception e)
                {
                    logThis.Error("ISConnector : TestConnector - DATA_SOURCE_READ_FAIL", e);
                    errors.Add(new Error("Path", "DATA_SOURCE_READ_FAIL", e.Message));
                }
            }

            if (errors.Count > 0)
            {
                result = new Result(connector, errors);
            }

                logThis.Exit("ISConnector", "TestConnector");

            return result;
        }

        /// <summary>
        /// Returns the header's comma-separated names, or null on a duplicate path, a missing path
        /// or a read failure.
        /// </summary>
        public List<String> GetConnectorColumns(Connector connector)
        {
            logThis.Enter("ISConnector", "GetConnectorColumns");

            List<String> connectorColumns = new List<String>();

                List<Error> errors = new List<Error>();

                List<String> paths = connector.ConnectorProperties.Where(p => p.Name == "Path").Select(p => p.Value).ToList();
                if (paths.Count > 1)
                {
                    logThis.Error("ISConnector : GetConnectorColumns - path.Count = " + paths.Count);
                    errors.Add(new Error("Path", "DUPLICATE_PATHS", "Invalid connector definition; more than one path has been defined in connector properties."));
                    connectorColumns = null;
                }
                else
                {
                    try
                    {
                        // An empty file makes ReadLine return null, so the Split below throws; the
                        // catch turns that into a null result.
                        using (var file = new StreamReader(File.OpenRead(paths[0])))
                        {
                            String csvColumnString;
                            // Header row; read the column names for the connector template.
                            csvColumnString = file.ReadLine();
                            // Splits on every comma with no quote handling, so the header
                            // "Home,FirstName,Custom1" yields three columns.
                            connectorColumns = csvColumnString.Split(',').ToList();
                         }
                    }
                    catch (Exception e)
                    {
                        logThis.Error("ISConnector : GetConnectorColumns - DATA_SOURCE_READ_FAIL", e);
                        errors.Add(new Error("Path", "DATA_SOURCE_READ_FAIL", e.Message));
                        connectorColumns = null;
                        return connectorColumns;
                    }

                    logThis.Exit("ISConnector", "GetConnectorColumns");
                }

            return connectorColumns;
        }

        /// <summary>
        /// Returns an empty table when the connector has zero or several paths. If reading or
        /// projecting fails, the rows are cleared, but any columns already added stay.
        /// </summary>
        public DataTable GetCallListData(Connector connector, List<CampaignManagerColumn> campaignManagerColumns, bool testCall)
        {

            logThis.Enter("ISConnector", "GetCallListData");

            DataTable dt = new DataTable();

            List<String> paths = connector.ConnectorProperties.Where(p => p.Name == "Path").Select(p => p.Value).ToList();
            if (paths.Count == 1)
            {
                try
                {
                    using (var file = new StreamReader(File.OpenRead(paths[0])))
                    {
                        // Only the header row is left unchanged; RemoveProblemChars runs on data
                        // rows alone.
                        dt = new DataTable();

                        String csvColumnString;

                        // Header row; read the column names for the data table.
                        csvColumnString = file.ReadLine();
                        String[] csvRowData = csvColumnString.Split(',').ToArray();
                        logThis.Info("ISConnector : first line, csvColumnString = " + csvColumnString);
                        foreach (String s in csvRowData)
                        {
                            // Each header name becomes a string column in file order. A repeated
                            // header name makes Add throw, which leads to the catch below.
                            dt.Columns.Add(s);
                        }

                        while ((csvColumnString = file.ReadLine()) != null)
                        {
                            // Single quotes are stripped before the split, so O'Brien is stored as
                            // OBrien.
                            csvColumnString = RemoveProblemChars(csvColumnString);
                            logThis.Info("ISConnector : next line,  csvColumnString = " + csvColumnString);
                            csvRowData = csvColumnString.Split(',').ToArray();
                            // The string array becomes the row's values by position. A line with
                            // more fields than the header has columns throws. A line with fewer
                            // fields leaves the trailing columns at their default value.
                            dt.Rows.Add(csvRowData);

                            // For a test call only the first data row is read, so the table holds
                            // at most one row.
                            if (testCall)
                            {
                                logThis.Info("CSVRConnector : testCall, so returning now ");
                                break;
                            }

                        }

                        DataView dw = dt.DefaultView;
                        String[] arColumnNames = new String[campaignManagerColumns.Count];

                        for (int columnIndex = 0; columnIndex < campaignManagerColumns.Count; ++columnIndex)
                        {
                            arColumnNames[columnIndex] = campaignManagerColumns[columnIndex].ColumnName;
                        }

                        // ToTable with distinct set to true keeps only the requested columns, in
                        // the campaign manager's order, and merges rows that match on all of them.
                        // Two rows with the same Home and FirstName become one when just those two
                        // columns are requested. A requested name missing from the header throws
                        // and is caught below.
                        dt = dw.ToTable(true, arColumnNames);
                    }
                }
                catch (Exception e)
                {
                    logThis.Error("ISConnector : GetCallListData", e);
                    // Clear removes rows only, so the caller receives the raw table's columns with
                    // no data.
                    dt.Clear();
                }
            }

            logThis.Exit("ISConnector", "GetCallListData");
            return dt;

         }

        public Boolean IsReportingSupported()
        {
            logThis.Enter("ISConnector", "IsReportingSupported");
            logThis.Exit("ISConnector", "IsReportingSupported");

            return true;
        }

        /// <summary>
        /// Nothing is written, and null is returned whatever report is passed.
        /// </summary>
        public Result WriteReport(Campaign campaign, List<Vertical.Wave.Applications.VoiceServer.Outbound.CampaignServer.DataObjects.CallReport> report)
        {
            logThis.Enter("ISConnector", "WriteReport");
            logThis.Exit("ISConnector", "WriteReport");

            return null;
        }

        /// <summary>
        /// Only the single-quote character is removed; commas and double quotes pass through
        /// untouched.
        /// </summary>
        String RemoveProblemChars(String fieldData)
        {
            string results = fieldData.Replace("'", "");
            return results;
        }

        /// <summary>
        /// Static, so every ISConnector instance shares these values; building a new instance
        /// replaces them with fresh lists.
        /// </summary>
        static private ConnectorTemplate template = null;
        static private List<ConnectorFieldDefinition> fieldDefinitions = null;
        static private List<String> columns = null;
        /// <summary>
        /// Returned as is by GetApplicationID.
        /// </summary>
        static private String applicationID = "002W";
    }
}
