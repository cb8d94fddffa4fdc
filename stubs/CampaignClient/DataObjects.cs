// Stand-in for the campaign client's and campaign server's data objects: the host is not to be had
// here. Each carries only the members that the connectors and the example program use.
using System.Collections.Generic;

namespace Vertical.Wave.Applications.VoiceServer.Outbound.CampaignClient.DataObjects
{
    public enum FieldTypes
    {
        Text,
        ComboBox,
        CSVFile,
        String
    }

    public class ConnectorFieldDefinition
    {
        public string FieldName { get; set; }
        public string LabelText { get; set; }
        public FieldTypes FieldType { get; set; }
        public bool IsRequired { get; set; }
        public int Sequence { get; set; }
        public List<string> Data { get; set; }
    }

    public class ConnectorTemplate
    {
        public ConnectorTemplate(string connectorType)
        {
            ConnectorType = connectorType;
        }

        public string ConnectorType { get; private set; }
        public List<ConnectorFieldDefinition> ConnectorFieldDefinitions { get; set; }
        public List<string> Columns { get; set; }
    }

    public class ConnectorProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class Connector
    {
        public List<ConnectorProperty> ConnectorProperties { get; set; } = new List<ConnectorProperty>();
    }

    public class Error
    {
        public Error(string field, string code, string message)
        {
            Field = field;
            Code = code;
            Message = message;
        }

        public string Field { get; private set; }
        public string Code { get; private set; }
        public string Message { get; private set; }
    }

    /// <summary>
    /// What a connector answers when something failed: the connector it was asked about and the errors.
    /// </summary>
    public class Result
    {
        public Result(Connector connector, List<Error> errors)
        {
            Connector = connector;
            Errors = errors;
        }

        public Connector Connector { get; private set; }
        public List<Error> Errors { get; private set; }
    }

    public class CampaignManagerColumn
    {
        public string ColumnName { get; set; }
    }

    public class Campaign
    {
    }
}

namespace Vertical.Wave.Applications.VoiceServer.Outbound.CampaignServer.DataObjects
{
    public class CallReport
    {
    }
}
