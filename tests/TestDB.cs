using System;
using System.IO;
using Mono.Data.Sqlite;
using SelsaRo.AIF.MOM.Common.Configuration;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelsaRo.AIF.MOM.Tests
{
	/// <summary>
	/// A fresh message DB made from the shipped schema in a folder of its own, and the example message.
	/// </summary>
	public class TestDB
	{
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "momtest-" + Guid.NewGuid().ToString("N"));
		public readonly string ConStr;

		public TestDB()
		{
			Directory.CreateDirectory(Folder);
			ConStr = "Data Source=" + Path.Combine(Folder, "MessageDB.db");
			Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UFMOMCF", "MessageDB.sql")));
		}

		/// <summary>Makes this DB the one that MOMBaseAdapter works on.</summary>
		public TestDB Use()
		{
			MOMSrvCommon.DbConStr = ConStr;
			return this;
		}

		public object Execute(string sql, params object[] args)
		{
			using (SqliteConnection con = new SqliteConnection(ConStr))
			{
				con.Open();
				SqliteCommand cmd = con.CreateCommand();
				cmd.CommandText = sql;
				for (int i = 0; i < args.Length; i++)
					cmd.Parameters.AddWithValue("@p" + i, args[i]);
				return cmd.ExecuteScalar();
			}
		}

		public long Count(string table, string msgID)
		{
			return (long)Execute("SELECT COUNT(*) FROM " + table + " WHERE MsgID = @p0", msgID);
		}

		/// <summary>The example message with a new ID and the modes given.</summary>
		public static MOMMessage Message(MsgMode mode, DeliveryMode delivery)
		{
			MOMMessage msg = new MOMMessage();
			Assert.True(msg.ConstructFromXml(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Message.xml"))));
			msg.MsgHead.MsgProperties.MsgID = Guid.NewGuid().ToString().ToUpper();
			msg.MsgHead.MsgControls.MessageMode = mode;
			msg.MsgHead.MsgControls.MsgDeliveryMode = delivery;
			return msg;
		}

		public static MOMReceiptState State(MOMMessage receipt)
		{
			return receipt.MsgBody.MOMNotices.MOMReceipt.ReceiptState;
		}
	}
}
