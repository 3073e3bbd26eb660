/*
 * Drives MOMBaseAdapter directly against a fresh SQLite message DB and checks both the rows it
 * writes and the messages and receipts it answers. Store and ErrorRow put a message in through
 * SendMessage, then use SQL to set its send time and add an error row, so the ordering and error
 * lookups have known data. Error builds the matching ErrorMessage that the adapter's error methods
 * take.
 */
using System;
using System.Linq;
using SelsaRo.AIF.MOM.Adapter;
using SelsaRo.AIF.MOM.Common;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;
using Xunit;

namespace SelsaRo.AIF.MOM.Tests
{
	public class MOMBaseAdapterTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own DB. Use repoints
		/// one static connection string that every test shares, so the tests run one at a time.
		/// </summary>
		private readonly TestDB db = new TestDB().Use();
		private readonly MOMBaseAdapter adapter = new MOMBaseAdapter();

		private string Store(MsgMode mode, string sendTime)
		{
			// Offline delivery makes SendMessage store the message in every mode used here, so the
			// UPDATE finds its row.
			MOMMessage msg = TestDB.Message(mode, DeliveryMode.Offline);
			adapter.SendMessage(msg);
			db.Execute("UPDATE Message SET SendTime = @p1 WHERE MsgID = @p0", msg.MsgHead.MsgProperties.MsgID, sendTime);
			return msg.MsgHead.MsgProperties.MsgID;
		}

		private string ErrorRow(MsgMode mode, string sendTime)
		{
			string id = Store(mode, sendTime);
			// The values are the ID, the mode as a number, then entity tag, application type,
			// application tag and message type, the same receiver that Error builds.
			db.Execute("INSERT INTO ErrorMessage VALUES (@p0, @p1, 'HQ', 'ERP', '001', 'SaleOrder')", id, (int)mode);
			return id;
		}

		private static ErrorMessage Error(string id, int mode)
		{
			ErrorMessage err = new ErrorMessage();
			err.MessageID = id;
			err.MsgMode = mode;
			err.Receiver = new ErrorMessageReceiver { EntityTag = "HQ", AppType = "ERP", AppTag = "001", MsgType = "SaleOrder" };
			return err;
		}

		[Fact]
		public void SendMessage_StoresAsyncAndPublishMessages_AndAnswersReceived()
		{
			foreach (DeliveryMode delivery in new[] { DeliveryMode.Offline, DeliveryMode.Online })
			{
				foreach (MsgMode mode in new[] { MsgMode.Async, MsgMode.Publish })
				{
					MOMMessage msg = TestDB.Message(mode, delivery);
					MOMReceiptState state = TestDB.State(adapter.SendMessage(msg));
					Assert.Equal(MOMReceiptStateTag.ValidatedSucc, state.ReceiptStateTag);
					Assert.Equal("received", state.Reason);
					// Stored messages start with Flag 0, and Publish is 1 only for publish
					// messages, whatever the delivery mode.
					Assert.Equal(mode == MsgMode.Publish ? 1L : 0L,
						db.Execute("SELECT Publish FROM Message WHERE MsgID = @p0 AND Flag = 0", msg.MsgHead.MsgProperties.MsgID));
				}
			}
		}

		[Fact]
		public void SendMessage_RoutesSyncMessages_StoringOnlyOfflineOnes()
		{
			MOMMessage offline = TestDB.Message(MsgMode.Sync, DeliveryMode.Offline);
			// The answer to a sync message is the router's return message, which carries the
			// request's body; offline sync messages are also stored, with Flag 1.
			MOMMessage answer = adapter.SendMessage(offline);
			Assert.Equal(MsgBodyDataType.XmlData, answer.MsgBody.BodyDataType);
			Assert.Equal(offline.MsgBody.MessageBodyData, answer.MsgBody.MessageBodyData);
			Assert.Equal(1L, db.Execute("SELECT Flag FROM Message WHERE MsgID = @p0", offline.MsgHead.MsgProperties.MsgID));

			MOMMessage online = TestDB.Message(MsgMode.Sync, DeliveryMode.Online);
			Assert.Equal(MsgBodyDataType.XmlData, adapter.SendMessage(online).MsgBody.BodyDataType);
			Assert.Equal(0L, db.Count("Message", online.MsgHead.MsgProperties.MsgID));
		}

		[Fact]
		public void SendMessage_AnswersValidatedError_WithTheReason()
		{
			MOMMessage msg = TestDB.Message(MsgMode.Async, DeliveryMode.Offline);
			adapter.SendMessage(msg);
			// Sending the same ID twice breaks a UNIQUE constraint, and the receipt's reason
			// carries the database's error text.
			MOMReceiptState stored = TestDB.State(adapter.SendMessage(msg));
			Assert.Equal(MOMReceiptStateTag.ValidatedError, stored.ReceiptStateTag);
			Assert.Contains("UNIQUE", stored.Reason);

			msg.MsgHead.MsgCourses.CurrentRPC.MsgReceivers.Clear();
			Assert.Equal("消息没有接收方.", TestDB.State(adapter.SendMessage(msg)).Reason);
			Assert.Equal("消息不能为空", TestDB.State(adapter.SendMessage(null)).Reason);
		}

		[Fact]
		public void GetErrorMessages_ListsSyncErrorsFirst_NewestFirst()
		{
			Assert.Empty(adapter.GetErrorMessages());
			string async = ErrorRow(MsgMode.Async, "2026-01-05 00:00:00");
			string first = ErrorRow(MsgMode.Sync, "2026-01-01 00:00:00");
			string third = ErrorRow(MsgMode.Sync, "2026-01-03 00:00:00");
			string second = ErrorRow(MsgMode.Sync, "2026-01-02 00:00:00");

			// Only sync errors are listed while any exist, latest send time first. Rows sent
			// first, third and second come back third, second, first, and the async error is left
			// out even though it was sent last.
			ErrorMessage[] errors = adapter.GetErrorMessages();
			Assert.Equal(new[] { third, second, first }, errors.Select(e => e.MessageID));
			Assert.Equal(new DateTime(2026, 1, 3), errors[0].SendAt);
			Assert.Equal("001", errors[0].Receiver.AppTag);

			// Here MsgMode 0 marks the sync rows; once they are gone the async error is listed.
			db.Execute("DELETE FROM ErrorMessage WHERE MsgMode = 0");
			Assert.Equal(async, adapter.GetErrorMessages().Single().MessageID);
		}

		[Fact]
		public void QueryReturnMessage_FindsTheReturnOfASyncMessage()
		{
			MOMMessage ret = TestDB.Message(MsgMode.Sync, DeliveryMode.Online);
			// A return message is found by the ID of the request it answers.
			db.Execute("INSERT INTO ReturnMessage VALUES ('REQ-1', 1, @p0)", ret.ToXml());
			Assert.Equal(ret.MsgHead.MsgProperties.MsgID, adapter.QueryReturnMessage("REQ-1").MsgHead.MsgProperties.MsgID);
			Assert.Null(adapter.QueryReturnMessage("REQ-2"));
		}

		[Fact]
		public void QueryMessageWitting_GivesTheCompleteReport_OrThePerChannelReports()
		{
			MOMMessage complete = TestDB.Message(MsgMode.Async, DeliveryMode.Online);
			db.Execute("INSERT INTO CompleteReport VALUES ('MSG-1', 0, @p0)", complete.ToXml());
			Assert.Equal(complete.MsgHead.MsgProperties.MsgID, adapter.QueryMessageWitting("MSG-1").MsgHead.MsgProperties.MsgID);

			db.Execute("INSERT INTO ChannelReport VALUES ('MSG-2', 1, 0, 'CH1', 0, 'HQ', 'ERP', '', '', @p0)",
				"<MOMChannelReport xmlns=\"urn:SelsaRo:AIF:MOM:Message\"><ChannelID>CH1</ChannelID></MOMChannelReport>");
			db.Execute("INSERT INTO ChannelReport VALUES ('MSG-2', 1, 0, 'CH2', 0, 'HQ', 'CRM', '', '', @p0)",
				"<MOMChannelReport><ChannelID>CH2</ChannelID></MOMChannelReport>");
			// With no complete report, the channel report rows are joined into one Report notice;
			// XML with and without the message namespace are both read.
			MOMMessage report = adapter.QueryMessageWitting("MSG-2");
			Assert.Equal(MOMNoticeType.Report, report.MsgBody.MOMNotices.NoticeType);
			Assert.Equal(new[] { "CH1", "CH2" }, report.MsgBody.MOMNotices.MOMReport.RouteReports.Select(r => r.ChannelID));
			Assert.Null(adapter.QueryMessageWitting("MSG-3"));
		}

		[Fact]
		public void QueryMessageWittingByTargetInfo_GivesTheReportOfThatTarget()
		{
			db.Execute("INSERT INTO ChannelReport VALUES ('MSG-1', 0, 1, 'CH1', 0, 'HQ', 'ERP', '001', '', @p0)",
				"<MOMChannelReport><ChannelID>CH1</ChannelID></MOMChannelReport>");
			MessageReceiver target = new MessageReceiver("HQ", "ERP");
			target.ApplicationTag = new IBNode("applicationTag", "001");
			MOMMessage report = adapter.QueryMessageWittingByTargetInfo("MSG-1", target);
			Assert.Equal("CH1", report.MsgBody.MOMNotices.MOMReport.RouteReports.Single().ChannelID);
			// The target must match the row's application tag too, so a receiver without one finds
			// nothing.
			Assert.Null(adapter.QueryMessageWittingByTargetInfo("MSG-1", new MessageReceiver("HQ", "ERP")));
		}

		[Fact]
		public void ReEnqueue_ResendsToTheFailedReceiver_UnderANewID()
		{
			foreach (MsgMode mode in new[] { MsgMode.Async, MsgMode.Publish })
			{
				string id = ErrorRow(mode, "2026-01-01 00:00:00");
				Assert.True(adapter.ReEnqueue(Error(id, (int)mode)));
			}
			MOMMessage resent = new MOMMessage();
			// The newest non-publish row is the resent async message: it goes only to the receiver
			// named in the error, under a new ID.
			resent.ConstructFromXml((string)db.Execute("SELECT MsgXml FROM Message WHERE Publish = 0 ORDER BY rowid DESC LIMIT 1"));
			Assert.Equal(MsgMode.Async, resent.MsgHead.MsgControls.MessageMode);
			Assert.Equal("001", resent.MsgHead.MsgCourses.CurrentRPC.MsgReceivers.Single().ApplicationTag.IBNodeName);
			// Two stored messages plus two resent copies.
			Assert.Equal(4L, db.Execute("SELECT COUNT(*) FROM Message"));
			Assert.False(adapter.ReEnqueue(Error("NONE", 1)));
		}

		[Fact]
		public void DeleteErrorMessage_DeletesEachMode_AndGivesAReasonForNone()
		{
			for (int mode = 0; mode <= 2; mode++)
			{
				string id = ErrorRow((MsgMode)mode, "2026-01-01 00:00:00");
				// An empty string means the row was deleted; deleting it again gives a non-empty
				// reason.
				Assert.Equal("", adapter.DeleteErrorMessage(Error(id, mode)));
				Assert.Equal(0L, db.Count("ErrorMessage", id));
				Assert.NotEqual("", adapter.DeleteErrorMessage(Error(id, mode)));
			}
		}

		[Fact]
		public void GetMessage_ByIDAndByErrorMessage()
		{
			string p2p = Store(MsgMode.Sync, "2026-01-01 00:00:00");
			string pub = Store(MsgMode.Publish, "2026-01-01 00:00:00");
			Assert.Equal(p2p, adapter.GetMessage(p2p).MsgHead.MsgProperties.MsgID);
			Assert.Equal(pub, adapter.GetMessage(pub).MsgHead.MsgProperties.MsgID);
			// An error naming mode 2 finds the publish message but mode 1 does not, so the error's
			// mode takes part in the lookup.
			Assert.Equal(pub, adapter.GetMessage(Error(pub, 2)).MsgHead.MsgProperties.MsgID);
			Assert.Null(adapter.GetMessage(Error(pub, 1)));
			Assert.Null(adapter.GetMessage("NONE"));
		}
	}
}
