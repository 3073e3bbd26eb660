/*
 * Builds headers for report messages: a fresh ID, type Report, online asynchronous mode, and an
 * empty receiver list for the caller to fill, since CleanMessage rejects a message while that list
 * is empty.
 */
using SelsaRo.AIF.MOM.Common;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;

namespace SelsaRo.AIF.MOM.Engine
{
	/// <summary>
	/// 路由公共方法
	/// </summary>
	public class RouterCommon
	{
		/// <summary>
		/// 构造报告消息的消息头（新的消息ID，在线异步，尚无接收方）。
		/// </summary>
		public static MessageHead ConstructReportMsgHead()
		{
			MessageHead head = new MessageHead();
			head.MsgControls = new MessageControls();
			head.MsgControls.MsgDeliveryMode = DeliveryMode.Online;
			head.MsgControls.MessageMode = MsgMode.Async;
			head.MsgProperties = new MessageProperties(MessageUtilities.CreateMessageID(), "Report");
			head.MsgCourses = new MessageCourses();
			head.MsgCourses.CurrentRPC = new MessageRPC();
			head.MsgCourses.CurrentRPC.MsgReceivers = new MessageReceivers();
			return head;
		}
	}
}
