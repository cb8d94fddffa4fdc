using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Data;
using System.IO;
using System.Linq;

using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignClient.DataObjects;
using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignClient.Plugin;

using Xunit;

// The tests share the log file and the report folder, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Does the campaign client's part for the tests: every ConnectorPlugin export is composed with
    /// MEF from the assemblies in the test folder, and a connector is picked by its type.
    /// </summary>
    public static class Host
    {
        public static readonly List<ConnectorPlugin> Plugins = new CompositionContainer(
            new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory)).GetExportedValues<ConnectorPlugin>().ToList();

        public static ConnectorPlugin Find(string connectorType)
        {
            return Plugins.Single(p => p.GetConnectorType() == connectorType);
        }

        /// <summary>
        /// A connector whose properties are the Name=Value pairs, in order.
        /// </summary>
        public static Connector Connector(params string[] properties)
        {
            return new Connector
            {
                ConnectorProperties = properties.Select(p => new ConnectorProperty { Name = p.Substring(0, p.IndexOf('=')), Value = p.Substring(p.IndexOf('=') + 1) }).ToList()
            };
        }

        public static string Csv(params string[] lines)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            return path;
        }

        public static List<CampaignManagerColumn> Columns(params string[] names)
        {
            return names.Select(n => new CampaignManagerColumn { ColumnName = n }).ToList();
        }

        public static IEnumerable<string> Rows(DataTable table)
        {
            return table.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray));
        }
    }
}
