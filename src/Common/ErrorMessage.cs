using System;

namespace SelsaRo.AIF.MOM.Common
{
	/// <summary>
	/// 错误队列中的一条错误消息
	/// </summary>
	[Serializable]
	public class ErrorMessage
	{
		public string MessageID;
		/// <summary>
		/// 消息方式：0 同步，1 异步，2 发布
		/// </summary>
		public int MsgMode;
		public DateTime SendAt;
		/// <summary>
		/// 发送失败的接收方
		/// </summary>
		public ErrorMessageReceiver Receiver;
	}

	/// <summary>
	/// 错误消息的接收方
	/// </summary>
	[Serializable]
	public class ErrorMessageReceiver
	{
		public string EntityTag;
		public string AppType;
		public string AppTag;
		public string MsgType;
	}
}
