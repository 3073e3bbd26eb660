/*
 * Defines the message root and the XML round trip that the rest of the code uses to store, send
 * and read back messages. Writing goes through XmlSerializer with the message namespace and no XML
 * declaration. Reading returns null on any failure, and ConstructFromXml turns that into false
 * while leaving the current head and body untouched.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SelsaRo.AIF.MOM.Common.MessageObjectModel
{
	/// <summary>
	/// 消息校验基类
	/// </summary>
	public abstract class MessageValidator
	{
		/// <summary>
		/// 修改消息之后调用，补齐写出消息所需的部分。
		/// </summary>
		public abstract void SetValidate();
	}

	/// <summary>
	/// MOM消息：消息头与消息体。其XML形式带命名空间 MOMMessage.XmlNamespace。
	/// </summary>
	public class MOMMessage : MessageValidator
	{
		public const string XmlNamespace = "urn:SelsaRo:AIF:MOM:Message";

		public MessageHead MsgHead;
		public MessageBody MsgBody = new MessageBody();

		/// <summary>
		/// Called after a message has been edited, for example by the local protocol before ToXml,
		/// so that a body set to null is replaced with an empty one.
		/// </summary>
		public override void SetValidate()
		{
			if (MsgBody == null)
			{
				MsgBody = new MessageBody();
			}
		}

		/// <summary>
		/// 消息的XML形式；消息无法写出时为空串。
		/// </summary>
		public string ToXml()
		{
			try
			{
				return MessageXml.Write(this);
			}
			catch (Exception)
			{
				return "";
			}
		}

		/// <summary>
		/// 从XML读入消息；不是消息的文本返回false。
		/// </summary>
		public bool ConstructFromXml(string sXml)
		{
			MOMMessage msg = MessageXml.Read(typeof(MOMMessage), sXml, XmlNamespace) as MOMMessage;
			if (msg == null)
			{
				return false;
			}
			MsgHead = msg.MsgHead;
			MsgBody = msg.MsgBody;
			return true;
		}

		/// <summary>
		/// 判断文本是否为消息（如"true"或错误字符串则不是）；文本去掉首尾空白。
		/// </summary>
		public static bool IsMOMMessage(ref string sXml)
		{
			// Passing by ref lets the caller keep the trimmed text; the parsed message itself is
			// discarded, and only whether parsing succeeded counts.
			sXml = sXml.Trim();
			return new MOMMessage().ConstructFromXml(sXml);
		}
	}

	/// <summary>
	/// 消息对象模型的XML读写
	/// </summary>
	internal class MessageXml
	{
		public static string Write(object o)
		{
			StringWriter sw = new StringWriter();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.OmitXmlDeclaration = true;
			using (XmlWriter writer = XmlWriter.Create(sw, settings))
			{
				new XmlSerializer(o.GetType(), MOMMessage.XmlNamespace).Serialize(writer, o);
			}
			return sw.ToString();
		}

		/// <summary>
		/// 按给定命名空间（null为无命名空间）读入；文本不符时返回null。
		/// </summary>
		public static object Read(Type type, string sXml, string sNamespace)
		{
			try
			{
				return new XmlSerializer(type, sNamespace).Deserialize(new StringReader(sXml));
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
