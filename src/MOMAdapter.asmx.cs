/*
 * Exposes queries and maintenance operations on the middleware's message queues as web methods.
 * Each method creates a new MOMBaseAdapter, passes its arguments through, and returns the
 * adapter's result. Methods that get a MOMMessage call SetValidate on it and return its XML text,
 * or return null when the adapter finds nothing. The class derives from MarshalByRefObject and
 * implements IMOMQueryServiceProxy, so callers can also reach it by reference through that
 * interface.
 */
using System;
using System.Web.Services;
using SelsaRo.AIF.MOM.Common;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;

namespace SelsaRo.AIF.MOM.Adapter
{
    /// <summary>
    /// 后台中间件查询服务
    /// </summary>
    public class MOMQueryService : MarshalByRefObject,IMOMQueryServiceProxy
    {
        /// <summary>
        /// No state is kept here, because every method builds its own MOMBaseAdapter and calls do
        /// not share anything through this instance.
        /// </summary>
        public MOMQueryService() { }

        /// <summary>
        /// 获得错误队列中的错误消息
        /// </summary>
        /// <returns>错误消息集合(Array)</returns>
        [WebMethod]
        public ErrorMessage[] GetErrorMessages()
        {
            MOMBaseAdapter momBase = new MOMBaseAdapter();
            return momBase.GetErrorMessages();
        }

        /// <summary>
        /// 根据错误消息对象的ID提取错误回执信息
        /// </summary>
        /// <param name="sMsgID">错误消息ID</param>
        /// <returns>错误回执信息字符串</returns>
        [WebMethod]
        public string QueryReturnMessage(string sMsgID)
        {
            MOMBaseAdapter momBase = new MOMBaseAdapter();
            MOMMessage momMsg = momBase.QueryReturnMessage(sMsgID);
            // A missing receipt gives null, not an empty string, so callers must test for null
            // before using the result.
            if (momMsg != null)
            {
                // The message is marked with SetValidate before it is serialized, as in every
                // XML-returning method of this class.
                momMsg.SetValidate();
                return momMsg.ToXml();
            }
            return null;
        }

        /// <summary>
        /// 根据错误消息对象的ID提取等待消息的信息
        /// </summary>
        /// <param name="sMsgID">错误消息等待消息ID</param>
        /// <returns>等待消息信息字符串</returns>
        [WebMethod]
        public string QueryMessageWitting(string sMsgID)
        {
            MOMBaseAdapter momBase = new MOMBaseAdapter();
            MOMMessage momMsg = momBase.QueryMessageWitting(sMsgID);
            if (momMsg != null)
            {
                momMsg.SetValidate();
                return momMsg.ToXml();
            }
            return null;
        }

        /// <summary>
        /// 按目标系统信息提取超时等待队列消息
        /// 仅接收方入口适配器启动时执行本方法
        /// </summary>
        [WebMethod]
        public string QueryMessageWittingByTargetInfo(string sMsgID, string sTargetEntityTag, 
            string sTargetAppType, string sTargetAppTag, string sTargetMsgType)
        {
            // The MessageReceiver constructor depends on which optional values are present. If
            // both the application tag and the message type are null or empty, the two-argument
            // form is used. If only the message type is present, it is added as the third
            // argument. If both are present, the four-argument form is used.
            MessageReceiver msgReceiver = null;
            if (sTargetAppTag == null || sTargetAppTag.Length == 0)
            {
                if (sTargetMsgType == null || sTargetMsgType.Length == 0)
                {
                    msgReceiver = new MessageReceiver(sTargetEntityTag, sTargetAppType);
                }
                else
                {
                    msgReceiver = new MessageReceiver(sTargetEntityTag, sTargetAppType, sTargetMsgType);
                }
            }
            else
            {
                if (sTargetMsgType == null || sTargetMsgType.Length == 0)
                {
                    msgReceiver = new MessageReceiver(sTargetEntityTag, sTargetAppType);
                    // No constructor takes an application tag without a message type, so the tag
                    // is attached afterwards. For example, tag "A1" becomes
                    // IBNode("applicationTag", "A1").
                    msgReceiver.ApplicationTag = new IBNode("applicationTag", sTargetAppTag);
                }
                else
                {
                    msgReceiver = new MessageReceiver(sTargetEntityTag, sTargetAppType, sTargetMsgType, sTargetAppTag);
                }
            }
            MOMBaseAdapter momBase = new MOMBaseAdapter();
            // The receiver built above limits the lookup to the target system, and sMsgID is
            // passed on unchanged.
            MOMMessage momMsg = momBase.QueryMessageWittingByTargetInfo(sMsgID, msgReceiver);
            if (momMsg != null)
            {
                momMsg.SetValidate();
                return momMsg.ToXml();
            }
            return null;
        }

        /// <summary>
        /// 重新向待发送队列发送错误消息
        /// <param name="errorMsg">错误消息对象</param>
        /// <returns>操作成功失败</returns>
        /// </summary>
        [WebMethod]
        public bool ReEnqueue(ErrorMessage errorMsg)
        {
            MOMBaseAdapter momBase = new MOMBaseAdapter();
            // The adapter's success flag is returned as is.
            return momBase.ReEnqueue(errorMsg);
        }

        /// <summary>
        /// 删除错误队列中的错误消息对象
        /// </summary>
        /// <param name="errorMsg">错误消息对象</param>
        /// <returns>操作成功与否</returns>
        [WebMethod]
        public string DeleteErrorMessage(ErrorMessage errorMsg)
        {
            MOMBaseAdapter momBase = new MOMBaseAdapter();
            // The adapter's string result is returned without any interpretation here.
            return momBase.DeleteErrorMessage(errorMsg);
        }

        /// <summary>
        /// 根据队列的消息ID，提取消息对象
        /// </summary>
        /// <param name="sMsgID">消息ID</param>
        /// <returns>消息对象字符串</returns>
        [WebMethod]
        public string GetMessage(string sMsgID)
        {
            MOMBaseAdapter momBase = new MOMBaseAdapter();
            MOMMessage momMsg = momBase.GetMessage(sMsgID);
            if (momMsg != null)
            {
                momMsg.SetValidate();
                return momMsg.ToXml();
            }
            return null;
        }

        /// <summary>
        /// 根据队列的消息ID提取消息对象
        /// </summary>
        /// <param name="errMsg">错误消息对象</param>
        /// <returns>消息对象字符串</returns>
        [WebMethod(MessageName = "GetMessageByErrorMessage")]
        public string GetMessage(ErrorMessage errMsg)
        {
            // Web service operations need unique names, so this overload is published as
            // GetMessageByErrorMessage while the string overload keeps the name GetMessage.
            MOMBaseAdapter momBase = new MOMBaseAdapter();
            MOMMessage momMsg = momBase.GetMessage(errMsg);
            if (momMsg != null)
            {
                momMsg.SetValidate();
                return momMsg.ToXml();
            }
            return null;
        }
    }
}
