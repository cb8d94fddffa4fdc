/*
 * Provides a CSV file as a campaign connector plugin, exported through MEF as a ConnectorPlugin.
 * The constructor builds a shared template that asks for a required file path and a phone-number
 * column choice. TestConnector, GetConnectorColumns and GetCallListData each look up the "Path"
 * connector property and open that file. GetCallListData reads the header and inserts CallID and
 * CallNumber columns beside the ID column and the chosen phone column. It copies each row's values
 * into them, strips non-digits from the number and projects the rows onto the campaign manager's
 * columns. The template, field definitions and columns are static, and each new instance replaces
 * them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.IO;
using System.Linq;

using Vertical.Wave.Applications.VoiceServer.VSLog.RollingFlatFileListener;

using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignClient;
using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignClient.DataObjects;
using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignClient.Plugin;
using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignServer.DataObjects;

namespace CSVConnector
{
    /// <summary>
    /// The Export attribute lets a MEF container that imports ConnectorPlugin discover and create
    /// this class.
    /// </summary>
    [Export(typeof(ConnectorPlugin))]
    public class CSVConnector : ConnectorPlugin
    {
        #region Class-Level Fields

        // connector definition
        private static ConnectorTemplate template = null;

        // connector field definitions
        private static List<ConnectorFieldDefinition> fieldDefinitions = null;

        // connector columns
        private static List<string> columns = null;

        // application identifier
        private static string applicationID = "001T";

        /// <summary>
        /// Per-instance logger used for Enter/Exit tracing and error reporting in each method.
        /// </summary>
        public VSLogger logThis = new VSLogger();

        #endregion

        #region Initializer

        public CSVConnector()
            : base()
        {
            logThis.Enter("CSVConnector", "Initialization");

            // "CSV File" becomes the ConnectorType returned by GetConnectorType.
            template = new ConnectorTemplate("CSV File");

            fieldDefinitions = new List<ConnectorFieldDefinition>();
            columns = new List<string>();

            // These fixed names are published on the template only; GetConnectorColumns reads the
            // actual header line of the file instead.
            columns.Add("ID");
            columns.Add("Home");
            columns.Add("Mobile");
            columns.Add("Work");
            columns.Add("Address");
            columns.Add("FirstName");
            columns.Add("LastName");
            // Choices for the PhoneNumber combo box; GetCallListData compares the stored
            // PhoneNumber value with header names using case-sensitive string equality.
            List<string> phoneNumberChoices = new List<string>();

            phoneNumberChoices.Add("Mobile");
            phoneNumberChoices.Add("Work");
            phoneNumberChoices.Add("Home");

            // The FieldName values "Path" and "PhoneNumber" are the property names the other
            // methods search for in ConnectorProperties.
            fieldDefinitions.AddRange(new ConnectorFieldDefinition[] { 
                new ConnectorFieldDefinition 
                {
                    FieldName = "Path",
                    IsRequired = true,
                    FieldType = FieldTypes.Text,
                    LabelText = "File Path",
                    Sequence = 0
                },
                new ConnectorFieldDefinition
                {
                    FieldName = "PhoneNumber",
                    IsRequired = true,
                    FieldType = FieldTypes.ComboBox,
                    LabelText = "Phone Number",
                    Sequence = 1,
                    Data = phoneNumberChoices
                }
            });

            template.ConnectorFieldDefinitions = fieldDefinitions;
            template.Columns = columns;

            logThis.Exit("CSVConnector", "Initialization");
        }

        #endregion

        #region ConnectorPlugin Implementation

        /// <summary>
        /// Gets the application identifier for the connector.
        /// </summary>
        /// <returns></returns>
        public string GetApplicationID()
        {
            return applicationID;
        }

        /// <summary>
        /// Gets the type (name) of the connector.
        /// </summary>
        /// <returns></returns>
        public string GetConnectorType()
        {
            return template.ConnectorType;
        }

        /// <summary>
        /// Gets the connector type, which is identical definition information that would
        /// be needed to create a connector during campaign configuration.
        /// </summary>
        /// <returns></returns>
        public ConnectorTemplate GetConnectorTemplate()
        {
            return template;
        }

        /// <summary>
        /// Tests the connector.
        /// </summary>
        /// <param name="connector">Connector object</param>
        /// <returns></returns>
        public Result TestConnector(Connector connector)
        {
            logThis.Enter("CSVConnector", "TestConnector");

            Result result = null;

            List<Error> errors = new List<Error>();

            // Collects every Path property value; the count decides which branch runs.
            List<string> paths = connector.ConnectorProperties.Where
                (p => p.Name == "Path").Select(p => p.Value).ToList();

            if (paths.Count > 1)
            {
                logThis.Error("CSVConnector : TestConnector - Invalid connector definition", new object[0]);
                errors.Add(new Error("Path", "DUPLICATE_PATHS", "Invalid connector definition; more than one path has been defined in connector properties."));
            }
            else
            {
                // With zero Path properties, paths[0] throws inside this try, so a missing path is
                // also reported as DATA_SOURCE_READ_FAIL with the exception's message.
                try
                {
                    // Opening and immediately closing the file only proves it can be read; no
                    // content is parsed.
                    File.OpenRead(paths[0]).Close();
                }
                catch (Exception e)
                {
                    logThis.Error("CSVConnector : TestConnector - DATA_SOURCE_READ_FAIL", e);
                    Error err = new Error("Path", "DATA_SOURCE_READ_FAIL", e.Message);

                    errors.Add(err);
                }
            }

            if (errors.Count > 0)
            {
                // set result with errors
                result = new Result(connector, errors);
            }


            logThis.Exit("CSVConnector", "TestConnector");

            return result; // null indicates success
        }



        /// <summary>
        /// Gets the available columns from a CSV based on the connector instance.
        /// </summary>
        /// <param name="connector">Connector object</param>
        /// <returns></returns>
        public List<string> GetConnectorColumns(Connector connector)
        {
            logThis.Enter("CSVConnector", "GetConnectorColumns");

            List<string> connectorColumns = new List<string>();

            List<string> paths = connector.ConnectorProperties.Where
                (p => p.Name == "Path").Select(p => p.Value).ToList();

            if (paths.Count > 1)
            {
                // Returns null before the Exit trace is logged.
                return null;
            }

            try
            {
                using (StreamReader reader = new StreamReader(File.OpenRead(paths[0])))
                {
                    //Get Columns from CSV
                    string csvColumnNames;
                    // Only the header line is read; an empty file makes ReadLine return null, the
                    // Split throws, and the catch returns null. Names are split at every comma and
                    // not trimmed, so "ID, Home" yields "ID" and " Home".
                    csvColumnNames = reader.ReadLine();
                    connectorColumns = csvColumnNames.Split(',').ToList();
                }

            }
            catch (Exception e)
            {
                logThis.Error("CSVConnector : GetConnectorColumns - DATA_SOURCE_READ_FAIL", e);

                return null;
            }

            logThis.Exit("CSVConnector", "GetConnectorColumns");

            return connectorColumns;
        }

        /// <summary>
        /// Gets the call list data from the CSV.
        /// </summary>
        /// <param name="connector">Connector object</param>
        /// <param name="campaignManagerColumns">Columns available in campaign manager for mapping to connector columns</param>
        /// <param name="testCall">Determines if the call list data is being retrieved for a test call</param>
        /// <returns></returns>
        public DataTable GetCallListData(Connector connector, List<CampaignManagerColumn> campaignManagerColumns, bool testCall)
        {
            logThis.Enter("CSVConnector", "GetCallListData");

            DataTable result = new DataTable();

            List<string> paths = connector.ConnectorProperties.Where
                (p => p.Name == "Path").Select(p => p.Value).ToList();

            // Any other number of Path properties skips reading and returns the empty, column-less
            // table.
            if (paths.Count == 1)
            {
                try
                {
                    using (StreamReader reader = new StreamReader(File.OpenRead(paths[0])))
                    {
                        DataTable tDataTable = new DataTable();
                        String csvColumnString;
                        csvColumnString = reader.ReadLine();
                        String[] columnsAsArray = csvColumnString.Split(',').ToArray();
                        // Both indexes point into each data row's value list; -1 means the header
                        // lacks that column.
                        int ind_of_id = -1;
                        int ind_of_callnum = -1;
                        logThis.Info("CSVConnector : first line, csvColumnString = " + csvColumnString, new object[0]);
                        // columnIndex counts table columns added so far: ID and the phone column
                        // each add two (original plus copy), other columns add one.
                        int columnIndex = 0;
                        foreach (String c in columnsAsArray)
                        {
                            if (c.Equals("ID"))
                            {
                                tDataTable.Columns.Add("CallID");
                                tDataTable.Columns.Add(c);
                                // Example: header "Home,ID" with PhoneNumber "Home" sets
                                // ind_of_callnum to 0 and columnIndex to 2, so ID gets 2 - 1 = 1,
                                // its position in the raw row, because rows get the ID copy
                                // inserted before the number copy.
                                ind_of_id = ind_of_callnum >= 0 ? columnIndex - 1 : columnIndex;   //save column index where ID exists, before the CallNumber copy is inserted
                                columnIndex++;
                            }
                            else if (c.Equals(connector.ConnectorProperties.Single(p => p.Name.Equals("PhoneNumber")).Value))
                            {
                                tDataTable.Columns.Add("CallNumber");
                                tDataTable.Columns.Add(c);
                                ind_of_callnum = columnIndex; //save column where field for dialing exists.
                                columnIndex++;
                            }
                            else
                            {
                                tDataTable.Columns.Add(c);
                            }
                            columnIndex++;
                        }

                        while ((csvColumnString = reader.ReadLine()) != null)
                        {
                            // Removes single quotes from the whole line before it is split, so
                            // every field loses them.
                            csvColumnString = RemoveProblemChars(csvColumnString);
                            logThis.Info("CSVConnector : next line,  csvColumnString = " + csvColumnString, new object[0]);
                            String[] objArray = csvColumnString.Split(',').ToArray();
                            List<String> objList = objArray.ToList();
                            // Example: header "ID,Name,Home" with PhoneNumber "Home" gives
                            // ind_of_id 0, ind_of_callnum 3 and columns
                            // CallID,ID,Name,CallNumber,Home; row "7,Ann,555-1234" becomes
                            // 7,7,Ann,5551234,555-1234. The ID insert happens first, which
                            // ind_of_callnum already accounts for.
                            if (ind_of_id >= 0)   //Repair objList to insert & copy CallID into ID list field for populating each cell
                            {
                                objList.Insert(ind_of_id, objList[ind_of_id]);  //Copies TableID to CallID field
                            }
                            if (ind_of_callnum >= 0)   //Repair to strip out all non-digit characters
                            {
                                String strippedNumber = RemoveNonDigitChars(objList[ind_of_callnum]);

                                // Lines whose number has no digits are dropped, so the table can
                                // have fewer rows than the file has data lines.
                                if (String.IsNullOrEmpty(strippedNumber))
                                {
                                    logThis.Info("CSVRConnector :                                      callNumber field has no digits!  Cannot dial this number; skipping line!", new object[0]);
                                }
                                else
                                {
                                    objList.Insert(ind_of_callnum, strippedNumber);     //Copies stripped number to CallNumber field
                                    objArray = objList.ToArray();
                                    tDataTable.Rows.Add(objArray);

                                    // A test call stops after the first row actually added, so
                                    // skipped lines do not count toward it.
                                    if (testCall)
                                    {
                                        logThis.Info("CSVRConnector : testCall, so returning now ", new object[0]);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // Without a matching phone column every data line is skipped and
                                // logged here, leaving a table with columns but no rows.
                                logThis.Info("CSVRConnector : callNumberIndex not found!  Cannot add any rows.", new object[0]);
                            }
                        }

                        DataView view = tDataTable.DefaultView;
                        string[] columnNames = new string[campaignManagerColumns.Count];

                        for (int i = 0; i < campaignManagerColumns.Count; i++)
                        {
                            columnNames[i] = campaignManagerColumns[i].ColumnName;
                        }
                        // ToTable(true, ...) keeps only the campaign manager's columns, in that
                        // order, and drops rows that are duplicates across them; a name missing
                        // from the table throws into the catch below.
                        result = view.ToTable(true, columnNames);
                    }
                }
                catch (Exception e)
                {
                    logThis.Error("CSVConnector : GetCallListData", e);

                    // The assignment at the end of the try is its last step, so here result is
                    // still the initial empty table; failures return an empty table rather than
                    // null.
                    result.Clear();
                }
            }

            logThis.Exit("CSVConnector", "GetCallListData");

            return result;
        }

        /// <summary>
        /// Returns true unconditionally, without inspecting the connector or campaign.
        /// </summary>
        public bool IsReportingSupported()
        {
            logThis.Enter("CSVConnector", "IsReportingSupported");

            logThis.Exit("CSVConnector", "IsReportingSupported");

            return true;
        }

        /// <summary>
        /// Only logs entry and exit; neither the campaign nor the report list is read, and null is
        /// returned.
        /// </summary>
        public Result WriteReport(Campaign campaign, List<CallReport> report)
        {
            logThis.Enter("CSVConnector", "WriteReport");

            logThis.Exit("CSVConnector", "WriteReport");

            return null;
        }

        #endregion
        #region Local Methods
        private String RemoveProblemChars(String fieldData)
        {
            // Example: "O'Brien,555" becomes "OBrien,555".
            String rData = fieldData.Replace("'","");   //Return value, reformatted fieldData

            return rData;
        }

        private String RemoveNonDigitChars(String fieldData)
        {
            // Char.IsDigit accepts any Unicode decimal digit; "(555) 123-4567" becomes
            // "5551234567", and input without digits gives an empty string, which GetCallListData
            // checks for.
            String rData = new String(fieldData.Where(Char.IsDigit).ToArray());

            return rData;
        }
        #endregion
    }
}
