/*
 * A plugin exported through MEF as a ConnectorPlugin that exposes a CSV file as a call-list
 * source. The constructor fills static fields with a template: a fixed column list and one
 * required "Path" property. Each new instance replaces those shared fields. TestConnector,
 * GetConnectorColumns and GetCallListData each look up "Path" separately, then open that file. The
 * file's header line supplies the column names, and the data rows are loaded into a DataTable,
 * which is then reduced to the columns the campaign manager asks for.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Linq;
using System.IO;

using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignClient.Plugin;
using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignClient.DataObjects;

using Vertical.Wave.Applications.VoiceServer.VSLog.RollingFlatFileListener;

namespace CSVRConnector
{
	[Export(typeof(ConnectorPlugin))]
	public class CSVRConnector : ConnectorPlugin
	{
		public VSLogger logThis = new VSLogger();
		
		/// <summary>
		/// These static fields are shared by all instances and are reassigned on each construction,
		/// so GetConnectorType and GetConnectorTemplate depend on a constructor having already run.
		/// </summary>
		static ConnectorTemplate template = null;
		static List<ConnectorFieldDefinition> fieldDefinitions = null;
		static List<string> columns = null;
		
		static string applicationID = "001V";
		
		public CSVRConnector()
		{
			logThis.Enter("CSVRConnector", "Initialization");
			
			template = new ConnectorTemplate("CSVR File");
			fieldDefinitions = new List<ConnectorFieldDefinition>();
			columns = new List<string>();
			
			// COLUMN DEFINITIONS
			columns.Add("ID");
			// This list is only the template's advertised column set; GetCallListData builds its
			// table from the CSV header, not from this list.
			columns.Add("CallNumber");
			columns.Add("FirstName");
			columns.Add("LastName");
			columns.Add("Date");
			columns.Add("Time");
			columns.Add("Address");
			columns.Add("Information");
			columns.Add("Instructions");
			// 4 optional columns
			columns.Add("Extra1");
			columns.Add("Extra2");
			columns.Add("Extra3");
			columns.Add("Extra4");
			
			// CONNECTOR PROPERTY DEFINITIONS
			fieldDefinitions.AddRange(
				new ConnectorFieldDefinition[] {
					new ConnectorFieldDefinition {
						// The other methods search the connector's properties for this exact name
						// to find the file.
						FieldName = "Path",
						IsRequired = true,
						FieldType = FieldTypes.CSVFile,
						LabelText = "File Path",
						Sequence = 0
					}
				}
			);
			
			template.ConnectorFieldDefinitions = fieldDefinitions;
			template.Columns = columns;
			
			logThis.Exit("CSVRConnector", "Initialization");
		}
		
		public string GetApplicationID()
		{
			return applicationID;
		}
		
		public string GetConnectorType()
		{
			return template.ConnectorType;
		}
		
		public ConnectorTemplate GetConnectorTemplate()
		{
			return template;
		}
		
		public Result TestConnector(Connector connector)
		{
			logThis.Enter("CSVRConnector", "TestConnector");
			
			// A null result means the test passed; a Result is built only when errors were
			// collected.
			Result result = null;
			List<Error> errorList = new List<Error>();
			
			List<string> pathList = connector.ConnectorProperties.Where(p => p.Name == "Path").Select(p => p.Value).ToList();
			if(pathList.Count > 1)
			{
				logThis.Error("CSVRConnector : TestConnector - Invalid connector definition", new object[] {});
				errorList.Add(new Error("Path", "DUPLICATE_PATHS", "Invalid connector definition; more than one path has been defined in connector properties."));
			}
			else
			{
				try
				{
					// Opening and closing the file at once only checks that it can be read. With
					// no "Path" property, pathList[0] throws, and the catch records that as a read
					// failure.
					File.OpenRead(pathList[0]).Close();
				}
				catch(Exception e)
				{
					logThis.Error("CSVRConnector : TestConnector - DATA_SOURCE_READ_FAIL", e);
					errorList.Add(new Error("Path", "DATA_SOURCE_READ_FAIL", e.Message));
				}
			}
			
			if(errorList.Count > 0)
				result = new Result(connector, errorList);
				
			logThis.Exit("CSVRConnector", "TestConnector");
			
			return result;
		}
		
		public List<string> GetConnectorColumns(Connector connector)
		{
			logThis.Enter("CSVRConnector", "GetConnectorColumns");
			
			List<string> columnNames = new List<string>();
			List<Error> errorList = new List<Error>();
			
			List<string> pathList = connector.ConnectorProperties.Where(p => p.Name == "Path").Select(p => p.Value).ToList();
			if(pathList.Count > 1)
			{
				// This path and the catch below return null without logging an exit.
				return null;
			}
			else
			{
				try
				{
					using(StreamReader reader = new StreamReader(File.OpenRead(pathList[0])))
					{	
						string csvColumnString = reader.ReadLine();
						
						// The header is split on commas only, with no handling of quotes. An empty
						// file makes ReadLine return null, so Split throws and the method returns
						// null.
						columnNames = csvColumnString.Split(new char[] { ',' }).ToList();
						logThis.Info("CSVRConnector : GetConnectorColumns = " + string.Join(",", columnNames), new object[] {});
					}
				}
				catch(Exception e)
				{
					logThis.Error("CSVRConnector : GetConnectorColumns - DATA_SOURCE_READ_FAIL", e);
					return null;
				}
				
				logThis.Exit("CSVRConnector", "GetConnectorColumns");
				
				return columnNames;
			}
		}
		
		public DataTable GetCallListData(Connector connector, List<CampaignManagerColumn> campaignManagerColumns, bool testCall)
		{
			logThis.Enter("CSVRConnector", "GetCallListData");
			
			DataTable callList = new DataTable();
			
			List<string> pathList = connector.ConnectorProperties.Where(p => p.Name == "Path").Select(p => p.Value).ToList();
			if(pathList.Count == 1)
			{
				try {
					//read file
					using(StreamReader reader = new StreamReader(File.OpenRead(pathList[0])))
					{
						DataTable csvData = new DataTable();
						
						//read columns from CSV file
						string csvColumnString = reader.ReadLine();
						string[] csvColumns = csvColumnString.Split(new char[] { ',' }).ToArray();
						
						// Create DataTable columns using csvColumns
						int idColumn = -1;
						int callNumberColumn = -1;
						int dataTableColumnIndex = 0;
						logThis.Info("CSVRConnector : read first line, csvColumnString = " + csvColumnString, new object[] {});
						foreach(string name in csvColumns)
						{
							// An ID header produces two table columns, CallID then ID. For the
							// header "ID,CallNumber,Name" the columns become CallID(0), ID(1),
							// CallNumber(2), Name(3), with idColumn=0 and callNumberColumn=2.
							if(name.Equals("ID"))
							{
								csvData.Columns.Add("CallID");
								csvData.Columns.Add(name);
								idColumn = dataTableColumnIndex;
								dataTableColumnIndex++;
							}
							else if(name.Equals("CallNumber"))
							{
								csvData.Columns.Add(name);
								// This index already counts the extra CallID column whenever ID
								// appears earlier in the header.
								callNumberColumn = dataTableColumnIndex;
							}
							else 
							{
								csvData.Columns.Add(name);
							}
							
							dataTableColumnIndex++;
						}
						
						while((csvColumnString = reader.ReadLine()) != null)
						{
							// Apostrophes are stripped from data lines only; header names keep
							// them.
							csvColumnString = RemoveProblemChars(csvColumnString);
							logThis.Info("CSVRConnector : readNextLine,    csvColumnString = " + csvColumnString, new object[] {});
							
							string[] CSVFields = csvColumnString.Split(new char[] { ',' }).ToArray();
							
							List<string> fields = CSVFields.ToList();
							
							if(idColumn >= 0)
							{ // copy the ID value into the CallID column
								// Inserting at idColumn duplicates the raw ID value. The copy
								// fills CallID and the original moves to the ID position, so the
								// fields line up with the table's columns.
								fields.Insert(idColumn, fields[idColumn]);
							}
							if(callNumberColumn >= 0)
							{ // validate CallNumber contains at least one digit
								// The digits are used only for this check; the row stores the
								// field's original text.
								var callNumber = RemoveNonDigitChars(fields[callNumberColumn]);
								if(String.IsNullOrEmpty(callNumber))
								{ // if no valid digits, skip this line
									logThis.Info("CSVRConnector :                                      callNumber field has no digits!  Cannot dial this number; skipping line!", new object[] {});
									continue;
								}
								else
								{
									CSVFields = fields.ToArray();
									// A line with more values than the table has columns makes
									// Rows.Add throw, and the catch then empties the whole result.
									csvData.Rows.Add(CSVFields);
									if(testCall == true)
									{
										logThis.Info("CSVRConnector : testCall, so returning now ", new object[] {});
										// For a test call, loading stops after the first row with
										// a dialable number.
										break;
									}
								}
							}
							else
							{
								// Without a CallNumber header, every data line ends up here, so
								// the table gets no rows.
								logThis.Info("CSVRConnector : callNumberIndex not found!  Cannot add any rows.", new object[] {});
								continue;
							}
						}
						
						//build callList from campaignManagerColumns
						DataView view = csvData.DefaultView;
						string[] columnNames = new string[campaignManagerColumns.Count];
						for(int i = 0; i < campaignManagerColumns.Count; i++)
						{
							columnNames[i] = campaignManagerColumns[i].ColumnName;
						}
						// Passing true makes ToTable keep distinct rows only, so lines that are
						// identical across the requested columns collapse into one. A requested
						// name missing from the header throws and is caught below.
						callList = view.ToTable(true, columnNames);
					}
				}
				catch(Exception e)
				{
					logThis.Error("CSVRConnector : GetCallListData", e);
					// If the failure happens before ToTable, callList is still the empty table
					// created above.
					callList.Clear();
				}
			}
			
			logThis.Exit("CSVRConnector", "GetCallListData");
			
			return callList;
		}
		
		public bool IsReportingSupported()
		{
			logThis.Enter("CSVRConnector", "IsReportingSupported");
			
			logThis.Exit("CSVRConnector", "IsReportingSupported");
			
			return true;
		}
		
		public Result WriteReport(Campaign campaign, List<Vertical.Wave.Applications.VoiceServer.Outbound.CampaignServer.DataObjects.CallReport> report)
		{
			logThis.Enter("CSVRConnector", "WriteReport");
			
			logThis.Exit("CSVRConnector", "WriteReport");
			
			return null;
		}
		
		private string RemoveProblemChars(string fieldData)
		{
			// Only single quotes are removed; double quotes and commas inside values are left as
			// they are.
			string newData = fieldData.Replace("'", "");
			return newData;
		}
		
		private string RemoveNonDigitChars(string fieldData)
		{
			// char.IsDigit also accepts Unicode decimal digits, not just ASCII 0–9.
			string digits = new string(fieldData.Where(char.IsDigit).ToArray());
			return digits;
		}
	}
}
