/*
 * Sends messages through MOMAdapter's transmission plugins: the local plugin into this test's DB,
 * the WebService and Remoting plugins to the MOM server program that the Hosts fixture runs on its
 * own DB, and a given connection string. It also checks the failed receipts for a disabled plugin
 * or a missing DLL, and puts the shared settings back afterwards.
 */
using System.Xml;
using SelsaRo.AIF.MOM.Adapter;
using SelsaRo.AIF.MOM.Common;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;
using Xunit;
using AdapterCommon = SelsaRo.AIF.MOM.Adapter.Common;

namespace SelsaRo.AIF.MOM.Tests
{
	[Collection("hosts")]
	public class SendMessageTests
	{
		private readonly Hosts hosts;
		/// <summary>
		/// This DB is made current here, so local sends land in it while the server program writes
		/// to the fixture's DB.
		/// </summary>
		private readonly TestDB db = new TestDB().Use();

		public SendMessageTests(Hosts hosts)
		{
			this.hosts = hosts;
		}

		[Fact]
		public void SendMessage_GoesThroughTheEnabledLocalPlugin()
		{
			MOMMessage msg = TestDB.Message(MsgMode.Async, DeliveryMode.Offline);
			Assert.Equal(MOMReceiptStateTag.ValidatedSucc, TestDB.State(new MOMAdapter().SendMessage(msg)).ReceiptStateTag);
			Assert.Equal(1L, db.Count("Message", msg.MsgHead.MsgProperties.MsgID));
		}

		[Fact]
		public void SendMessage_ToAServer_ReachesItOverWebServiceAndRemoting()
		{
			MOMAdapter adapter = new MOMAdapter();
			foreach (bool usingWebservice in new[] { true, false })
			{
				// An unreachable server gives a Failed receipt with a reason rather than an
				// exception.
				MOMReceiptState failed = TestDB.State(adapter.SendMessage(
					TestDB.Message(MsgMode.Async, DeliveryMode.Offline), "nohost.invalid", usingWebservice));
				Assert.Equal(MOMReceiptStateTag.Failed, failed.ReceiptStateTag);
				Assert.NotEmpty(failed.Reason);

				MOMMessage msg = TestDB.Message(MsgMode.Publish, DeliveryMode.Offline);
				MOMReceiptState state = TestDB.State(adapter.SendMessage(msg, "localhost", usingWebservice));
				Assert.Equal(MOMReceiptStateTag.ValidatedSucc, state.ReceiptStateTag);
				// Success shows as a row in the server's DB, not in this one.
				Assert.Equal(1L, hosts.DB.Count("Message", msg.MsgHead.MsgProperties.MsgID));
			}
		}

		[Fact]
		public void SendMessage_WithAConnectionString_StoresInThatDB()
		{
			TestDB other = new TestDB();
			MOMMessage msg = TestDB.Message(MsgMode.Async, DeliveryMode.Online);
			Assert.Equal(MOMReceiptStateTag.ValidatedSucc, TestDB.State(new MOMAdapter().SendMessage(msg, other.ConStr)).ReceiptStateTag);
			Assert.Equal(1L, other.Count("Message", msg.MsgHead.MsgProperties.MsgID));

			db.Use();
			msg = TestDB.Message(MsgMode.Async, DeliveryMode.Online);
			// An empty connection string falls back to the current DB.
			Assert.Equal(MOMReceiptStateTag.ValidatedSucc, TestDB.State(new MOMAdapter().SendMessage(msg, "")).ReceiptStateTag);
			Assert.Equal(1L, db.Count("Message", msg.MsgHead.MsgProperties.MsgID));
		}

		[Fact]
		public void SendMessage_WithoutAUsablePlugin_GivesAFailedReceipt()
		{
			XmlElement local = (XmlElement)AdapterCommon.ConfigDOM.SelectSingleNode("//plugin[@name='Local']");
			XmlElement assemblyPath = (XmlElement)local.SelectSingleNode(".//interfaceInfo[@name='AssemblyPath']");
			try
			{
				// A disabled plugin counts as unregistered.
				local.SetAttribute("enabled", "false");
				MOMReceiptState state = TestDB.State(new MOMAdapter().SendMessage(TestDB.Message(MsgMode.Async, DeliveryMode.Offline)));
				Assert.Equal(MOMReceiptStateTag.Failed, state.ReceiptStateTag);
				Assert.Equal("找不到组件注册信息.", state.Reason);

				local.SetAttribute("enabled", "true");
				// An enabled plugin whose DLL is missing gives a different reason.
				assemblyPath.SetAttribute("value", "Missing.dll");
				Assert.Equal("组件DLL不存在.", TestDB.State(new MOMAdapter().SendMessage(TestDB.Message(MsgMode.Async, DeliveryMode.Offline))).Reason);
			}
			finally
			{
				// ConfigDOM is shared by the whole run, so the shipped plugin settings must be put
				// back.
				local.SetAttribute("enabled", "true");
				assemblyPath.SetAttribute("value", "MOMAdapter.dll");
			}
		}
	}
}
