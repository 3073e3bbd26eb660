/*
 * Runs every MOMAdapter query through the WebService, Remoting and ComPlus transports against the
 * servers that the shared Hosts fixture starts. The constructor makes the fixture's DB current, so
 * the rows written here are the same ones the servers read, since they run in that DB's folder.
 */
using System.Linq;
using System.Net;
using System.Xml;
using SelsaRo.AIF.MOM.Adapter;
using SelsaRo.AIF.MOM.Common;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;
using Xunit;
using AdapterCommon = SelsaRo.AIF.MOM.Adapter.Common;

namespace SelsaRo.AIF.MOM.Tests
{
	[Collection("hosts")]
	public class QueryServiceTests
	{
		private readonly Hosts hosts;

		public QueryServiceTests(Hosts hosts)
		{
			this.hosts = hosts;
			hosts.DB.Use();
		}

		/// <summary>A MOMAdapter on settings that name this transport and server, as MOMAdapter.xml would.</summary>
		private static MOMAdapter AdapterOn(string type, string server)
		{
			XmlElement node = (XmlElement)AdapterCommon.ConfigDOM.SelectSingleNode("//momQueryServer/server");
			try
			{
				node.SetAttribute("name", server);
				((XmlElement)node.FirstChild).SetAttribute("type", type);
				// The server settings are cached, so they are reloaded after the edit and again
				// after the shipped values come back in finally.
				AdapterCommon.InitMOMQueryServerInfo();
				return new MOMAdapter();
			}
			finally
			{
				node.SetAttribute("name", "localhost:8080");
				((XmlElement)node.FirstChild).SetAttribute("type", "WebService");
				AdapterCommon.InitMOMQueryServerInfo();
			}
		}

		[Theory]
		[InlineData("WebService", "localhost:8080")]
		[InlineData("DotNETRemotting", "localhost:8085")]
		[InlineData("ComPlus", "")]
		public void MOMAdapter_AnswersTheQueries_FromTheServersDB(string type, string server)
		{
			// WebService is the shipped transport, so that case needs no edit; ComPlus gets no
			// server name.
			MOMAdapter adapter = type == "WebService" ? new MOMAdapter() : AdapterOn(type, server);
			MOMMessage msg = TestDB.Message(MsgMode.Sync, DeliveryMode.Offline);
			string id = msg.MsgHead.MsgProperties.MsgID;
			// Offline sync messages are stored, so GetMessage and ReEnqueue have a message to
			// find.
			new MOMBaseAdapter().SendMessage(msg);
			hosts.DB.Execute("INSERT INTO ErrorMessage VALUES (@p0, 0, 'HQ', 'ERP', '001', 'SaleOrder')", id);
			hosts.DB.Execute("INSERT INTO ReturnMessage VALUES (@p0, 1, @p1)", id, msg.ToXml());
			hosts.DB.Execute("INSERT INTO ChannelReport VALUES (@p0, 0, 1, 'CH1', 0, 'HQ', 'ERP', '001', 'SaleOrder', @p1)", id,
				"<MOMChannelReport><ChannelID>CH1</ChannelID></MOMChannelReport>");

			ErrorMessage error = adapter.GetErrorMessages().Single(e => e.MessageID == id);
			Assert.Equal("001", error.Receiver.AppTag);
			Assert.Equal(id, adapter.QueryReturnMessage(id).MsgHead.MsgProperties.MsgID);
			Assert.Null(adapter.QueryReturnMessage("NONE"));
			Assert.Equal("CH1", adapter.QueryMessageWitting(id).MsgBody.MOMNotices.MOMReport.RouteReports.Single().ChannelID);
			// This receiver carries the message type and application tag that the channel report
			// row names.
			Assert.Equal("CH1", adapter.QueryMessageWittingByTargetInfo(id, new MessageReceiver("HQ", "ERP", "SaleOrder", "001"))
				.MsgBody.MOMNotices.MOMReport.RouteReports.Single().ChannelID);
			Assert.Equal(id, adapter.GetMessage(id).MsgHead.MsgProperties.MsgID);
			Assert.Equal(id, adapter.GetMessage(error).MsgHead.MsgProperties.MsgID);
			Assert.Null(adapter.GetMessage("NONE"));
			Assert.True(adapter.ReEnqueue(error));
			Assert.Equal("", adapter.DeleteErrorMessage(error));
			// After the delete through the transport, the error row is gone from the servers' DB.
			Assert.Equal(0L, hosts.DB.Count("ErrorMessage", id));
		}

		[Fact]
		public void WebService_AnswersWsdl()
		{
			// The service description must list these operations.
			string wsdl = new WebClient().DownloadString("http://localhost:8080/MOMAdapter/MOMAdapter.asmx?wsdl");
			Assert.Contains("GetMessageByErrorMessage", wsdl);
			Assert.Contains("QueryMessageWittingByTargetInfo", wsdl);
		}
	}
}
