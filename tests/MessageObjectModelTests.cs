/*
 * Checks the message object model on its own. It covers the example message's trip through XML,
 * telling a message apart from other transport answers, building a receipt, CleanMessage's checks,
 * and reading report and receipt XML with or without the message namespace.
 */
using System.IO;
using System.Linq;
using SelsaRo.AIF.MOM.Common;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;
using Xunit;

namespace SelsaRo.AIF.MOM.Tests
{
	public class MessageObjectModelTests
	{
		[Fact]
		public void ExampleMessage_KeepsHeadReceiversAndBody_ThroughToXml()
		{
			MOMMessage msg = TestDB.Message(MsgMode.Publish, DeliveryMode.Online);
			string xml = msg.ToXml();
			MOMMessage back = new MOMMessage();
			Assert.True(back.ConstructFromXml(xml));
			Assert.Equal(msg.MsgHead.MsgProperties.MsgID, back.MsgHead.MsgProperties.MsgID);
			Assert.Equal("SaleOrder", back.MsgHead.MsgProperties.MsgType);
			Assert.Equal(MsgMode.Publish, back.MsgHead.MsgControls.MessageMode);
			Assert.Equal(DeliveryMode.Online, back.MsgHead.MsgControls.MsgDeliveryMode);
			MessageReceiver receiver = back.MsgHead.MsgCourses.CurrentRPC.MsgReceivers.Single();
			Assert.Equal(new[] { "HQ", "ERP", "001", "SaleOrder" }, new[] { receiver.EntityTag.IBNodeName,
				receiver.ApplicationType.IBNodeName, receiver.ApplicationTag.IBNodeName, receiver.MsgType.Value });
			Assert.Equal(msg.MsgBody.MessageBodyData, back.MsgBody.MessageBodyData);
			// Writing the parsed message again gives the same XML, so nothing is lost or
			// reordered.
			Assert.Equal(xml, back.ToXml());
		}

		[Fact]
		public void IsMOMMessage_TellsAMessageFromOtherAnswers()
		{
			string xml = "  " + TestDB.Message(MsgMode.Async, DeliveryMode.Offline).ToXml();
			// Leading blanks are accepted, and the ref string comes back trimmed so that it starts
			// at the element.
			Assert.True(MOMMessage.IsMOMMessage(ref xml));
			Assert.StartsWith("<MOMMessage", xml);
			// Plain answers are refused, and so is a message with only an empty head.
			foreach (string answer in new[] { "true", "MOM_TRANS_FALSE", "<MOMMessage><MsgHead/></MOMMessage>" })
			{
				string text = answer;
				Assert.False(MOMMessage.IsMOMMessage(ref text));
			}
		}

		[Fact]
		public void CreateStandardReceipt_CarriesTheStateAndReason()
		{
			MOMMessage msg = TestDB.Message(MsgMode.Async, DeliveryMode.Offline);
			// The receipt has an ID of its own and points back to the original message through
			// MOMReceipt.MsgID.
			MOMMessage receipt = MessageUtilities.CreateStandardReceipt(msg, MOMReceiptStateTag.Failed, "SRV", "CLUSTER", "no route");
			MOMMessage back = new MOMMessage();
			Assert.True(back.ConstructFromXml(receipt.ToXml()));
			Assert.Equal(MOMNoticeType.Receipt, back.MsgBody.MOMNotices.NoticeType);
			Assert.Equal(msg.MsgHead.MsgProperties.MsgID, back.MsgBody.MOMNotices.MOMReceipt.MsgID);
			Assert.Equal(MOMReceiptStateTag.Failed, TestDB.State(back).ReceiptStateTag);
			Assert.Equal("no route", TestDB.State(back).Reason);
			Assert.NotEqual(msg.MsgHead.MsgProperties.MsgID, back.MsgHead.MsgProperties.MsgID);
		}

		[Fact]
		public void CleanMessage_RefusesAMessageWithoutHeadOrReceivers()
		{
			string reason;
			MOMMessage msg = TestDB.Message(MsgMode.Async, DeliveryMode.Offline);
			msg.MsgHead.MsgProperties.MsgID = null;
			// A missing ID is not an error: CleanMessage fills one in and returns true.
			Assert.True(MessageUtilities.CleanMessage(ref msg, out reason));
			Assert.NotEmpty(msg.MsgHead.MsgProperties.MsgID);

			msg.MsgHead.MsgCourses.CurrentRPC.MsgReceivers = null;
			// With no receivers, or with no head at all, it returns false and gives a reason.
			Assert.False(MessageUtilities.CleanMessage(ref msg, out reason));
			Assert.Equal("消息没有接收方.", reason);
			msg.MsgHead = null;
			Assert.False(MessageUtilities.CleanMessage(ref msg, out reason));
			Assert.Equal("消息头不完整.", reason);
		}

		[Fact]
		public void ChannelReportAndAppReceipt_ReadTheirXml_WithAndWithoutNamespace()
		{
			const string withNs = "<MOMChannelReport xmlns=\"urn:SelsaRo:AIF:MOM:Message\"><ChannelID>CH1</ChannelID></MOMChannelReport>";
			const string withoutNs = "<MOMChannelReport><ChannelID>CH2</ChannelID></MOMChannelReport>";
			MOMChannelReport report = new MOMChannelReport();
			Assert.True(report.ConstructFromXml(withNs));
			Assert.Equal("CH1", report.ChannelID);
			// ConstructFromXml needs the message namespace and ConstructFromXmlWithoutNs needs
			// none; each returns false on the other form.
			Assert.False(report.ConstructFromXml(withoutNs));
			Assert.True(report.ConstructFromXmlWithoutNs(withoutNs));
			Assert.Equal("CH2", report.ChannelID);
			Assert.False(report.ConstructFromXmlWithoutNs(withNs));

			MOMAppReceipt receipt = new MOMAppReceipt();
			Assert.True(receipt.ConstructFromXmlWithoutNs("<MOMAppReceipt><ReceiptType>E</ReceiptType><ReceiptState>"
				+ "<ReceiptStateTag>ValidatedError</ReceiptStateTag></ReceiptState></MOMAppReceipt>"));
			// The receipt type letter maps to the AppReceiptType of the same name.
			Assert.Equal(AppReceiptType.E, receipt.ReceiptType);
			Assert.Equal(MOMReceiptStateTag.ValidatedError, receipt.ReceiptState.ReceiptStateTag);
			// Text that is not XML gives false rather than an exception.
			Assert.False(receipt.ConstructFromXmlWithoutNs("true"));
		}
	}
}
