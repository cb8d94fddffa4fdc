/*
 * Tests each connector through the Host helper, as the campaign client would use it. Each test
 * writes its own temporary CSV with Host.Csv and builds connectors from Name=Value strings. One
 * test checks discovery: application IDs, types, template fields and columns. The others check
 * test results, header columns, reporting, the shape of the call list, test calls and requested
 * columns absent from the file. Call-list tables are compared as rows joined by commas, and
 * Results as their fields and codes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignClient.DataObjects;
using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignClient.Plugin;
using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignServer.DataObjects;

using Xunit;

namespace Tests
{
    public class ConnectorTests
    {
        /// <summary>
        /// A whole field definition becomes one pipe-separated string. A null Data becomes an empty
        /// last part, as in "Path|File Path|Text|True|0|".
        /// </summary>
        private static string Describe(ConnectorFieldDefinition field)
        {
            return field.FieldName + "|" + field.LabelText + "|" + field.FieldType + "|" + field.IsRequired + "|" + field.Sequence
                + "|" + string.Join(",", field.Data ?? new List<string>());
        }

        private static string Describe(Result result)
        {
            // Only each error's field and code are compared, never its message, e.g. "Path
            // DUPLICATE_PATHS".
            return string.Join(";", result.Errors.Select(e => e.Field + " " + e.Code));
        }

        [Fact]
        public void Discovery_FindsEachConnectorWithItsIdTypeAndTemplate()
        {
            // The pairs are sorted, so the test does not depend on the order in which MEF returns
            // the exports.
            Assert.Equal(new[] { "001T CSV File", "001V CSVR File", "002W CSVI File" },
                Host.Plugins.Select(p => p.GetApplicationID() + " " + p.GetConnectorType()).OrderBy(s => s));

            ConnectorTemplate csv = Host.Find("CSV File").GetConnectorTemplate();
            Assert.Equal(new[] { "Path|File Path|Text|True|0|", "PhoneNumber|Phone Number|ComboBox|True|1|Mobile,Work,Home" },
                csv.ConnectorFieldDefinitions.Select(Describe));
            Assert.Equal(new[] { "ID", "Home", "Mobile", "Work", "Address", "FirstName", "LastName" }, csv.Columns);

            ConnectorTemplate csvr = Host.Find("CSVR File").GetConnectorTemplate();
            Assert.Equal(new[] { "Path|File Path|CSVFile|True|0|" }, csvr.ConnectorFieldDefinitions.Select(Describe));
            // For the longer templates, only the ends and the count are checked, not every column
            // name.
            Assert.Equal(new[] { "ID", "CallNumber", "Extra4" }, new[] { csvr.Columns[0], csvr.Columns[1], csvr.Columns.Last() });
            Assert.Equal(13, csvr.Columns.Count);

            ConnectorTemplate csvi = Host.Find("CSVI File").GetConnectorTemplate();
            Assert.Equal(new[] { "Path|File Path|String|True|0|" }, csvi.ConnectorFieldDefinitions.Select(Describe));
            Assert.Equal(new[] { "PreferredNumber", "Custom9" }, new[] { csvi.Columns[0], csvi.Columns.Last() });
            Assert.Equal(21, csvi.Columns.Count);
        }

        [Theory]
        [InlineData("CSV File")]
        [InlineData("CSVR File")]
        [InlineData("CSVI File")]
        public void ReadableFile_PassesTheTestGivesTheHeaderAsColumnsAndReportingSucceeds(string connectorType)
        {
            ConnectorPlugin plugin = Host.Find(connectorType);
            // The same file and properties serve all three connectors. The header is
            // ID,CallNumber,Mobile with one data row.
            Connector connector = Host.Connector("Path=" + Host.Csv("ID,CallNumber,Mobile", "1,555,556"), "PhoneNumber=Mobile");

            Assert.Null(plugin.TestConnector(connector));
            // The columns come back as the file's header, in file order.
            Assert.Equal(new[] { "ID", "CallNumber", "Mobile" }, plugin.GetConnectorColumns(connector));
            Assert.True(plugin.IsReportingSupported());
            Assert.Null(plugin.WriteReport(new Campaign(), new List<CallReport>()));
        }

        [Theory]
        [InlineData("CSV File")]
        [InlineData("CSVR File")]
        [InlineData("CSVI File")]
        public void MissingFileNoPathOrDoubledPath_FailsTheTestAndGivesNoColumns(string connectorType)
        {
            ConnectorPlugin plugin = Host.Find(connectorType);
            string file = Host.Csv("ID,CallNumber", "1,555");
            Connector missing = Host.Connector("Path=" + Path.Combine(Path.GetTempPath(), "no-such-calls.csv"));
            Connector doubled = Host.Connector("Path=" + file, "Path=" + file);

            // Every connector uses the same error code for a missing file and for a connector with
            // no Path at all.
            Assert.Equal("Path DATA_SOURCE_READ_FAIL", Describe(plugin.TestConnector(missing)));
            Assert.Equal("Path DATA_SOURCE_READ_FAIL", Describe(plugin.TestConnector(Host.Connector())));
            // Two Path properties fail with their own code, even though the named file is
            // readable.
            Assert.Equal("Path DUPLICATE_PATHS", Describe(plugin.TestConnector(doubled)));
            // A connector that fails its test in either way gives null columns, not an empty list.
            Assert.Null(plugin.GetConnectorColumns(missing));
            Assert.Null(plugin.GetConnectorColumns(doubled));
        }

        [Fact]
        public void CsvFile_CallList_CopiesIdAndPutsTheChosenColumnsDigitsBesideItsValue()
        {
            // The phone column comes before ID; the row without digits is skipped, the repeated row kept once.
            string file = Host.Csv("Work,ID,Name,Mobile", "(555) 100-2000,7,Ann,555-1", "n/a,8,Bob,555-2", "555.300,9,Cy,555-3", "555.300,9,Cy,555-3");

            // Trace of row 7: CallID takes ID's 7, ID stays 7, and CallNumber takes Work's digits
            // "5551002000". Work stays "(555) 100-2000" and Name is Ann. Mobile is not requested,
            // so it is left out. Bob's "n/a" has no digits, so his row is dropped. The second Cy
            // row repeats the first and appears once.
            Assert.Equal(new[] { "7,7,5551002000,(555) 100-2000,Ann", "9,9,555300,555.300,Cy" }, Host.Rows(Host.Find("CSV File").GetCallListData(
                Host.Connector("Path=" + file, "PhoneNumber=Work"), Host.Columns("CallID", "ID", "CallNumber", "Work", "Name"), false)));
        }

        [Fact]
        public void CsvrFile_CallList_CopiesIdKeepsTheNumberAsWrittenAndSkipsRowsWithoutDigits()
        {
            string file = Host.Csv("Name,ID,CallNumber", "Ann,7,(555) 100-2000", "Bob,8,none", "Cy,9,555.300");

            // Here CallNumber stays as written, "(555) 100-2000". Bob's "none" still drops his
            // row.
            Assert.Equal(new[] { "7,7,(555) 100-2000,Ann", "9,9,555.300,Cy" }, Host.Rows(Host.Find("CSVR File").GetCallListData(
                Host.Connector("Path=" + file), Host.Columns("CallID", "ID", "CallNumber", "Name"), false)));
        }

        [Fact]
        public void CsviFile_CallList_KeepsTheHeaderAsItIsAndStripsApostrophesFromRows()
        {
            string file = Host.Csv("Last'Name,Mobile,First", "O'Hara,555,Gus", "Ray,556,Hal");

            // The header keeps its apostrophe, so the requested "Last'Name" matches it. Row values
            // lose theirs: "O'Hara" becomes "OHara". The First column is not requested and does
            // not appear.
            Assert.Equal(new[] { "OHara,555", "Ray,556" }, Host.Rows(Host.Find("CSVI File").GetCallListData(
                Host.Connector("Path=" + file), Host.Columns("Last'Name", "Mobile"), false)));
        }

        [Theory]
        [InlineData("CSV File", "ID,Mobile,Name", "Bob")]
        [InlineData("CSVR File", "ID,CallNumber,Name", "Bob")]
        [InlineData("CSVI File", "ID,CallNumber,Name", "Ann")]
        public void TestCall_KeepsOneRow_TheFirstWithDigitsWhereTheConnectorChecks(string connectorType, string header, string kept)
        {
            string file = Host.Csv(header, "1,none,Ann", "2,555-1,Bob", "3,555-2,Cy");

            // The first row reads "none" in the second column. CSV File checks Mobile and CSVR
            // File checks CallNumber, so both skip to Bob. CSVI File keeps Ann, the first row.
            Assert.Equal(new[] { kept }, Host.Rows(Host.Find(connectorType).GetCallListData(
                Host.Connector("Path=" + file, "PhoneNumber=Mobile"), Host.Columns("Name"), true)));
        }

        [Theory]
        [InlineData("CSV File", "ID,Mobile")]
        [InlineData("CSVR File", "ID,CallNumber")]
        [InlineData("CSVI File", "ID,CallNumber")]
        public void RequestedColumnMissingFromTheFile_GivesAnEmptyTable(string connectorType, string header)
        {
            string file = Host.Csv(header, "1,555");

            // A requested column the file lacks yields a table with no rows, not an exception.
            Assert.Empty(Host.Rows(Host.Find(connectorType).GetCallListData(
                Host.Connector("Path=" + file, "PhoneNumber=Mobile"), Host.Columns("ID", "Missing"), false)));
        }
    }
}
