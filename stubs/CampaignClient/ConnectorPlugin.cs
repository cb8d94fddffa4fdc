// Stand-in for the campaign client's plug-in contract: the host that loads the connectors is not
// to be had here. It holds the eight methods that the connectors implement, and no more.
using System.Collections.Generic;
using System.Data;
using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignClient.DataObjects;
using Vertical.Wave.Applications.VoiceServer.Outbound.CampaignServer.DataObjects;

namespace Vertical.Wave.Applications.VoiceServer.Outbound.CampaignClient.Plugin
{
    public interface ConnectorPlugin
    {
        string GetApplicationID();
        string GetConnectorType();
        ConnectorTemplate GetConnectorTemplate();
        Result TestConnector(Connector connector);
        List<string> GetConnectorColumns(Connector connector);
        DataTable GetCallListData(Connector connector, List<CampaignManagerColumn> campaignManagerColumns, bool testCall);
        bool IsReportingSupported();
        Result WriteReport(Campaign campaign, List<CallReport> report);
    }
}
