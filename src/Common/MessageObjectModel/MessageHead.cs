/*
 * Models the message header: controls for delivery and messaging mode, properties carrying the ID
 * and type, and courses holding the current step's receivers. Storage and routing read MsgID from
 * the properties and the receiver list from MsgCourses.CurrentRPC.MsgReceivers, which CleanMessage
 * requires to be present and non-empty. Receivers identify their target by entity tag, application
 * type, an optional application tag and a message type.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelsaRo.AIF.MOM.Common.MessageObjectModel
{
	/// <summary>
	/// 消息头
	/// </summary>
	public class MessageHead
	{
		public MessageControls MsgControls;
		public MessageProperties MsgProperties;
		public MessageCourses MsgCourses;
	}

	/// <summary>
	/// 消息控制：投递方式与消息方式
	/// </summary>
	public class MessageControls
	{
		public DeliveryMode MsgDeliveryMode;
		public MsgMode MessageMode;
	}

	/// <summary>
	/// 投递方式：在线（实时转发）或离线（先入消息库）
	/// </summary>
	public enum DeliveryMode
	{
		Online,
		Offline
	}

	/// <summary>
	/// 消息方式：0 同步，1 异步（点对点），2 发布
	/// </summary>
	public enum MsgMode
	{
		/// <summary>
		/// The numeric values 0, 1 and 2 match the MsgMode column of the error queue, where 0 marks
		/// synchronous messages.
		/// </summary>
		Sync,
		Async,
		Publish
	}

	/// <summary>
	/// 消息属性
	/// </summary>
	public class MessageProperties
	{
		public string MsgID;
		public string MsgType;

		public MessageProperties() { }

		public MessageProperties(string msgID, string msgType)
		{
			MsgID = msgID;
			MsgType = msgType;
		}
	}

	/// <summary>
	/// 消息历程
	/// </summary>
	public class MessageCourses
	{
		public MessageRPC CurrentRPC;
	}

	/// <summary>
	/// 当前的投递步骤
	/// </summary>
	public class MessageRPC
	{
		public MessageReceivers MsgReceivers;
	}

	/// <summary>
	/// 接收方集合
	/// </summary>
	public class MessageReceivers : List<MessageReceiver>
	{
		public MessageReceivers() { }

		public MessageReceivers(MessageReceiver receiver)
		{
			Add(receiver);
		}
	}

	/// <summary>
	/// 接收方：接收实体标识，接收应用类型，接收应用标识，消息类型
	/// </summary>
	public class MessageReceiver
	{
		public IBNode EntityTag;
		public IBNode ApplicationType;
		public IBNode ApplicationTag;
		public MessageType MsgType;

		public MessageReceiver() { }

		/// <summary>
		/// Each chained constructor adds one field, so a receiver built with fewer arguments leaves
		/// MsgType or ApplicationTag null.
		/// </summary>
		public MessageReceiver(string entityTag, string appType)
		{
			EntityTag = new IBNode("entityTag", entityTag);
			ApplicationType = new IBNode("applicationType", appType);
		}

		public MessageReceiver(string entityTag, string appType, string msgType)
			: this(entityTag, appType)
		{
			MsgType = new MessageType(msgType);
		}

		public MessageReceiver(string entityTag, string appType, string msgType, string appTag)
			: this(entityTag, appType, msgType)
		{
			ApplicationTag = new IBNode("applicationTag", appTag);
		}
	}

	/// <summary>
	/// 信息总线上的节点：节点种类与节点名称
	/// </summary>
	public class IBNode
	{
		/// <summary>
		/// Serialized as a type attribute with the name as element text, for example &lt;EntityTag
		/// type="entityTag"&gt;X&lt;/EntityTag&gt;.
		/// </summary>
		[XmlAttribute("type")]
		public string IBNodeType;
		[XmlText]
		public string IBNodeName;

		public IBNode() { }

		public IBNode(string nodeType, string nodeName)
		{
			IBNodeType = nodeType;
			IBNodeName = nodeName;
		}
	}

	/// <summary>
	/// 接收方的消息类型
	/// </summary>
	public class MessageType
	{
		[XmlText]
		public string Value;

		public MessageType() { }

		public MessageType(string value)
		{
			Value = value;
		}
	}
}
