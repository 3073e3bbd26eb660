// Stand-in for the MOM server's online router, which delivers a sync message to its target
// systems and hands back their answer. That router commands other machines and is not rebuilt
// here: this plain stand-in, compiled into MOMAdapter.dll, answers each message with a return
// message built from it (new ID, the request's controls, receivers and body data).
using SelsaRo.AIF.MOM.Common;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;

namespace SelsaRo.AIF.MOM.Engine
{
	public class MOMMessageOnLineRouter
	{
		public void Route(MOMMessage msg, out object result)
		{
			MOMMessage retMsg = new MOMMessage();
			retMsg.MsgHead = new MessageHead();
			retMsg.MsgHead.MsgControls = msg.MsgHead.MsgControls;
			retMsg.MsgHead.MsgProperties = new MessageProperties(MessageUtilities.CreateMessageID(), msg.MsgHead.MsgProperties.MsgType);
			retMsg.MsgHead.MsgCourses = msg.MsgHead.MsgCourses;
			retMsg.MsgBody.BodyDataType = MsgBodyDataType.XmlData;
			retMsg.MsgBody.MessageBodyData = msg.MsgBody.MessageBodyData;
			result = retMsg;
		}
	}
}
