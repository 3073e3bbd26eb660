/*
 * Builds receipts, checks and completes incoming messages, and makes message IDs. A receipt is a
 * new message of type Receipt whose body is a server notice naming the receipted message's ID, the
 * cluster server, and a state with its reason. It copies the original's mode and delivery settings
 * when those exist, so a null or partial message still yields a receipt.
 */
using System;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;

namespace SelsaRo.AIF.MOM.Common
{
	/// <summary>
	/// 消息工具：回执的构造、消息的清理与消息ID的生成
	/// </summary>
	public class MessageUtilities
	{
		/// <summary>
		/// 构造对消息msg的标准回执（msg可为空），回执状态为stateTag，原因为sReason。
		/// </summary>
		public static MOMMessage CreateStandardReceipt(MOMMessage msg, MOMReceiptStateTag stateTag,
			string identityName, string clusterSrvName, string sReason)
		{
			MOMMessage receipt = new MOMMessage();
			receipt.MsgHead = new MessageHead();
			receipt.MsgHead.MsgControls = new MessageControls();
			receipt.MsgHead.MsgProperties = new MessageProperties(CreateMessageID(), "Receipt");
			// Without source controls, the receipt keeps the enum defaults: Online delivery and
			// Sync mode.
			if (msg != null && msg.MsgHead != null && msg.MsgHead.MsgControls != null)
			{
				receipt.MsgHead.MsgControls.MessageMode = msg.MsgHead.MsgControls.MessageMode;
				receipt.MsgHead.MsgControls.MsgDeliveryMode = msg.MsgHead.MsgControls.MsgDeliveryMode;
			}

			MOMReceipt momReceipt = new MOMReceipt();
			if (msg != null && msg.MsgHead != null && msg.MsgHead.MsgProperties != null)
			{
				momReceipt.MsgID = msg.MsgHead.MsgProperties.MsgID;
			}
			momReceipt.ClusterSrvName = clusterSrvName;
			momReceipt.ReceiptState = new MOMReceiptState();
			momReceipt.ReceiptState.ReceiptStateTag = stateTag;
			momReceipt.ReceiptState.Reason = sReason;

			receipt.MsgBody.BodyDataType = MsgBodyDataType.MOMNotices;
			receipt.MsgBody.MOMNotices = new MOMServerNotices(identityName, momReceipt);
			return receipt;
		}

		/// <summary>
		/// 构造对空消息或不完整消息的错误回执。
		/// </summary>
		public static MOMMessage CreateNullReferenceErrorReceipt(string identityName, string clusterSrvName, string sReason)
		{
			return CreateStandardReceipt(null, MOMReceiptStateTag.ValidatedError, identityName, clusterSrvName, sReason);
		}

		/// <summary>
		/// 清理消息：补齐消息ID与消息体；缺少存储和路由所读的消息头或接收方时返回false和原因。
		/// </summary>
		public static bool CleanMessage(ref MOMMessage msg, out string sReason)
		{
			sReason = "";
			MessageHead head = msg.MsgHead;
			if (head == null || head.MsgControls == null || head.MsgProperties == null)
			{
				sReason = "消息头不完整.";
				return false;
			}
			// A missing or whitespace-only ID is replaced here, before the receiver check, so even
			// a rejected message leaves with an ID.
			if (head.MsgProperties.MsgID == null || head.MsgProperties.MsgID.Trim().Length == 0)
			{
				head.MsgProperties.MsgID = CreateMessageID();
			}
			if (head.MsgCourses == null || head.MsgCourses.CurrentRPC == null ||
				head.MsgCourses.CurrentRPC.MsgReceivers == null || head.MsgCourses.CurrentRPC.MsgReceivers.Count == 0)
			{
				sReason = "消息没有接收方.";
				return false;
			}
			// Ensures a body exists, so later code can set body fields without checking for null.
			msg.SetValidate();
			return true;
		}

		/// <summary>
		/// 生成新的消息ID
		/// </summary>
		public static string CreateMessageID()
		{
			// Uppercase GUID text, for example 3F2504E0-4F89-11D3-9A0C-0305E82C3301.
			return Guid.NewGuid().ToString().ToUpper();
		}
	}
}
