/*
 * Handles all reads and writes of the SQLite message database: stored messages, the error queue,
 * return messages, complete reports and per-channel reports. Each call opens its own connection
 * through Query or Execute, binds positional arguments as @p0, @p1 and so on, and closes the
 * connection before returning, so no connection state carries between calls. Stored XML is turned
 * back into MOMMessage objects by ReadMessage. A lookup that finds no row, a database error, and
 * unparseable XML all come back as null or false with the reason set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;
using SelsaRo.AIF.MOM.Common;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;

namespace SelsaRo.AIF.MOM.Engine.DAC
{
	/// <summary>
	/// 消息库（UFMOMCF\MessageDB.sql）的数据访问。isSync是消息存储时的标志：同步消息存为true。
	/// 出错时返回false、null或空，原因由reason带回并记入日志。
	/// </summary>
	public class MsgDBHelper
	{
		/// <summary>
		/// Receives every database error and parse failure; those reasons go both here and to the
		/// caller.
		/// </summary>
		private LogService __log;
		private string __sConStr;

		public MsgDBHelper(LogService log, string conStr)
		{
			__log = log;
			__sConStr = conStr;
		}

		#region 存储消息

		public bool AddMsgForP2P(MOMMessage msg, bool isSync, out string reason)
		{
			// Publish column 0 marks point-to-point messages and AddMsgForPublish stores 1; every
			// read of Message filters on this column.
			return AddMsg(msg, 0, isSync, out reason);
		}

		public bool AddMsgForPublish(MOMMessage msg, bool isSync, out string reason)
		{
			return AddMsg(msg, 1, isSync, out reason);
		}

		private bool AddMsg(MOMMessage msg, int publish, bool isSync, out string reason)
		{
			// Requires MsgHead.MsgProperties to be set, as CleanMessage ensures. The send time is
			// stored as local time text in yyyy-MM-dd HH:mm:ss form, and the message as ToXml
			// output, which is an empty string if writing fails.
			return Execute("INSERT INTO Message (MsgID, Publish, Flag, SendTime, MsgXml) VALUES (@p0, @p1, @p2, @p3, @p4)",
				out reason, msg.MsgHead.MsgProperties.MsgID, publish, isSync, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), msg.ToXml());
		}

		public MOMMessage GetP2PMsg(string sMsgID, bool isSync, out string reason)
		{
			return ReadMessage("SELECT MsgXml FROM Message WHERE MsgID = @p0 AND Publish = 0 AND Flag = @p1", out reason, sMsgID, isSync);
		}

		public MOMMessage GetPubMsg(string sMsgID, bool isSync, out string reason)
		{
			return ReadMessage("SELECT MsgXml FROM Message WHERE MsgID = @p0 AND Publish = 1 AND Flag = @p1", out reason, sMsgID, isSync);
		}

		#endregion

		#region 错误队列

		/// <summary>
		/// false：同步出错的消息（MsgMode为0）；true：其余的出错消息。
		/// </summary>
		public ErrorMessage[] GetErrorMessages(bool isAsync)
		{
			string reason;
			// In SQLite, (MsgMode <> 0) yields 1 or 0, which is matched against isAsync bound as 1
			// or 0: false returns mode 0 rows, and true returns modes 1 and 2. SendAt keeps its
			// default because the query does not select it.
			DataTable dt = Query("SELECT MsgID, MsgMode, EntityTag, AppType, AppTag, MsgType FROM ErrorMessage WHERE (MsgMode <> 0) = @p0",
				out reason, isAsync);
			if (dt == null)
			{
				return null;
			}
			List<ErrorMessage> errMsgs = new List<ErrorMessage>();
			foreach (DataRow dr in dt.Rows)
			{
				ErrorMessage errMsg = new ErrorMessage();
				errMsg.MessageID = dr[0].ToString();
				errMsg.MsgMode = Convert.ToInt32(dr[1]);
				errMsg.Receiver = new ErrorMessageReceiver();
				errMsg.Receiver.EntityTag = dr[2].ToString();
				errMsg.Receiver.AppType = dr[3].ToString();
				errMsg.Receiver.AppTag = dr[4].ToString();
				errMsg.Receiver.MsgType = dr[5].ToString();
				errMsgs.Add(errMsg);
			}
			return errMsgs.ToArray();
		}

		public DataRow GetP2PErrorMsgSendTime(string sMsgID)
		{
			// Returns the row, not the value; gives null when the message is not stored or the
			// query fails, and the reason is discarded.
			return FirstRow(Query("SELECT SendTime FROM Message WHERE MsgID = @p0 AND Publish = 0", out _, sMsgID));
		}

		public DataRow GetPubErrorMsgSendTime(string sMsgID)
		{
			return FirstRow(Query("SELECT SendTime FROM Message WHERE MsgID = @p0 AND Publish = 1", out _, sMsgID));
		}

		public bool DeleteSyncErrorMsg(string sMsgID, out string reason)
		{
			return Execute("DELETE FROM ErrorMessage WHERE MsgID = @p0 AND MsgMode = 0", out reason, sMsgID);
		}

		public bool DeleteAsyncErrorMsg(string sMsgID, string entityTag, string appType, string appTag, string msgType, out string reason)
		{
			return DeleteErrorMsg(1, sMsgID, entityTag, appType, appTag, msgType, out reason);
		}

		public bool DeletePubErrorMsg(string sMsgID, string entityTag, string appType, string appTag, string msgType, out string reason)
		{
			return DeleteErrorMsg(2, sMsgID, entityTag, appType, appTag, msgType, out reason);
		}

		private bool DeleteErrorMsg(int msgMode, string sMsgID, string entityTag, string appType, string appTag, string msgType, out string reason)
		{
			// Null target fields are bound as empty strings, because an SQL equality test against
			// NULL never matches.
			return Execute("DELETE FROM ErrorMessage WHERE MsgID = @p0 AND MsgMode = @p1 AND EntityTag = @p2 AND AppType = @p3 AND AppTag = @p4 AND MsgType = @p5",
				out reason, sMsgID, msgMode, entityTag ?? "", appType ?? "", appTag ?? "", msgType ?? "");
		}

		#endregion

		#region 返回消息与路由报告

		public bool GetRetMsgForSynchronous(string sMsgID, bool isSync, out MOMMessage retMsg, out string reason)
		{
			// isSync is compared with the Flag column as 1 or 0, the same flag that AddMsg stored.
			retMsg = ReadMessage("SELECT RetMsgXml FROM ReturnMessage WHERE MsgID = @p0 AND Flag = @p1", out reason, sMsgID, isSync);
			return retMsg != null;
		}

		public bool GetMsgCompleteReportForAsynchronous(string sMsgID, bool isSync, out MOMMessage retMsg, out string reason)
		{
			retMsg = ReadMessage("SELECT ReportMsgXml FROM CompleteReport WHERE MsgID = @p0 AND Flag = @p1", out reason, sMsgID, isSync);
			return retMsg != null;
		}

		/// <summary>
		/// 已有报告的通道ID；查询出错时为null。是否来自发布表、是否为回执，取自第一行。
		/// </summary>
		public string[] GetCompleteChannelIDs(string sMsgID, out bool fromPublishTable, out bool isReceipt)
		{
			// Out values must be assigned on every path, so both start false and stay false when
			// no row comes back or the query fails.
			fromPublishTable = false;
			isReceipt = false;
			DataTable dt = Query("SELECT ChannelID, Publish, IsReceipt FROM ChannelReport WHERE MsgID = @p0", out _, sMsgID);
			if (dt == null)
			{
				return null;
			}
			string[] channelIDs = new string[dt.Rows.Count];
			for (int i = 0; i < channelIDs.Length; i++)
			{
				channelIDs[i] = dt.Rows[i][0].ToString();
			}
			if (channelIDs.Length > 0)
			{
				// Convert.ToBoolean reads the stored integers, with 0 as false and any other value
				// as true.
				fromPublishTable = Convert.ToBoolean(dt.Rows[0][1]);
				isReceipt = Convert.ToBoolean(dt.Rows[0][2]);
			}
			return channelIDs;
		}

		public bool GetP2PMsgChannelReport(string sMsgID, string channelID, bool isReceipt, out string sReport, out string reason)
		{
			return GetChannelReport(0, sMsgID, channelID, isReceipt, out sReport, out reason);
		}

		public bool GetPubMsgChannelReport(string sMsgID, string channelID, bool isReceipt, out string sReport, out string reason)
		{
			return GetChannelReport(1, sMsgID, channelID, isReceipt, out sReport, out reason);
		}

		private bool GetChannelReport(int publish, string sMsgID, string channelID, bool isReceipt, out string sReport, out string reason)
		{
			// isReceipt is bound as 1 or 0 and must equal the stored IsReceipt, such as the flag
			// that GetCompleteChannelIDs reported.
			sReport = ReadText("SELECT ReportXml FROM ChannelReport WHERE MsgID = @p0 AND Publish = @p1 AND ChannelID = @p2 AND IsReceipt = @p3",
				out reason, sMsgID, publish, channelID, isReceipt);
			return sReport != null;
		}

		public bool GetP2PMsgChannelReportByTargetInfos(string sMsgID, string entityTag, string appType, string appTag, string msgType,
			bool isSync, out string sReport, out string reason)
		{
			return GetChannelReportByTargetInfos(0, sMsgID, entityTag, appType, appTag, msgType, isSync, out sReport, out reason);
		}

		public bool GetPubMsgChannelReportByTargetInfos(string sMsgID, string entityTag, string appType, string appTag, string msgType,
			bool isSync, out string sReport, out string reason)
		{
			return GetChannelReportByTargetInfos(1, sMsgID, entityTag, appType, appTag, msgType, isSync, out sReport, out reason);
		}

		private bool GetChannelReportByTargetInfos(int publish, string sMsgID, string entityTag, string appType, string appTag, string msgType,
			bool isSync, out string sReport, out string reason)
		{
			// All seven values must match the row exactly; the target fields are passed as given,
			// without the empty-string substitution that DeleteErrorMsg applies.
			sReport = ReadText("SELECT ReportXml FROM ChannelReport WHERE MsgID = @p0 AND Publish = @p1 AND Flag = @p2"
				+ " AND EntityTag = @p3 AND AppType = @p4 AND AppTag = @p5 AND MsgType = @p6",
				out reason, sMsgID, publish, isSync, entityTag, appType, appTag, msgType);
			return sReport != null;
		}

		#endregion

		#region 数据库访问

		private MOMMessage ReadMessage(string sql, out string reason, params object[] args)
		{
			string sXml = ReadText(sql, out reason, args);
			if (sXml == null)
			{
				return null;
			}
			MOMMessage msg = new MOMMessage();
			// A row whose XML does not parse gets its own reason and is logged, unlike a missing
			// row, which is not logged.
			if (!msg.ConstructFromXml(sXml))
			{
				reason = "消息库中的消息无法解析.";
				__log.WriteDebug(reason);
				return null;
			}
			return msg;
		}

		/// <summary>
		/// 第一行第一列的文本；没有时为null。
		/// </summary>
		private string ReadText(string sql, out string reason, params object[] args)
		{
			DataRow dr = FirstRow(Query(sql, out reason, args));
			if (dr == null)
			{
				// An empty reason here means the query worked but returned no rows, so only then
				// is the not-found reason set; a database error keeps its message.
				if (reason.Length == 0)
				{
					reason = "没有找到.";
				}
				return null;
			}
			// DBNull in the column turns into an empty string, not null, so callers see success
			// with empty text.
			return dr[0].ToString();
		}

		private static DataRow FirstRow(DataTable dt)
		{
			return dt == null || dt.Rows.Count == 0 ? null : dt.Rows[0];
		}

		private DataTable Query(string sql, out string reason, params object[] args)
		{
			reason = "";
			try
			{
				// The connection is opened in CreateCommand and disposed at the end of the block,
				// after Fill has read every row into memory.
				using (SqliteConnection con = new SqliteConnection(__sConStr))
				using (SqliteCommand cmd = CreateCommand(con, sql, args))
				{
					DataTable dt = new DataTable();
					new SqliteDataAdapter(cmd).Fill(dt);
					return dt;
				}
			}
			catch (Exception ex)
			{
				// Errors are logged and swallowed; the null return is how callers tell failure
				// apart from an empty result.
				reason = ex.Message;
				__log.WriteDebug(reason);
				return null;
			}
		}

		/// <summary>
		/// 执行写语句；出错或没有影响任何行时返回false。
		/// </summary>
		private bool Execute(string sql, out string reason, params object[] args)
		{
			reason = "";
			try
			{
				using (SqliteConnection con = new SqliteConnection(__sConStr))
				using (SqliteCommand cmd = CreateCommand(con, sql, args))
				{
					// Zero affected rows counts as failure, so deleting an error message that has
					// already been removed returns false with the not-found reason.
					if (cmd.ExecuteNonQuery() == 0)
					{
						reason = "没有找到.";
						return false;
					}
					return true;
				}
			}
			catch (Exception ex)
			{
				reason = ex.Message;
				__log.WriteDebug(reason);
				return false;
			}
		}

		private static SqliteCommand CreateCommand(SqliteConnection con, string sql, object[] args)
		{
			con.Open();
			SqliteCommand cmd = con.CreateCommand();
			cmd.CommandText = sql;
			for (int i = 0; i < args.Length; i++)
			{
				// Bools become 1 or 0 so they compare against integer flag columns; for example,
				// args (id, true) bind @p0 = id and @p1 = 1.
				cmd.Parameters.AddWithValue("@p" + i, args[i] is bool ? ((bool)args[i] ? 1 : 0) : args[i]);
			}
			return cmd;
		}

		#endregion
	}
}
