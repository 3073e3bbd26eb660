/*
 * Provides two client-side services. MOMQueryServiceRemotingProxy forwards each query call to a
 * remote object obtained from a URL. MOMAdapter sends messages through an internal SendMessage
 * object and runs every query through a proxy chosen by configuration. The proxy calls return XML
 * strings, which MOMAdapter turns back into MOMMessage objects, and a null, empty or unparsable
 * reply becomes null.
 */
using System;
using SelsaRo.AIF.MOM.Common;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;

namespace SelsaRo.AIF.MOM.Adapter
{
	/// <summary>
    /// 用于提供REMOTING查询的代理类
    /// </summary>
    public class MOMQueryServiceRemotingProxy : IMOMQueryServiceProxy
    {
        /// <summary>
        /// Set only in the constructor from Activator.GetObject; when it is null, each method
        /// returns null, false or an empty string without calling out.
        /// </summary>
        private IMOMQueryServiceProxy __oInternalObj;
       
        public string Url
        {
            get
            {
                return __sInternalUrl;
            }
        }
        private string __sInternalUrl = "";
        /// <summary>
        /// new Uri throws for a relative or malformed string, and AbsoluteUri stores the normalised
        /// form that Url exposes. Activator.GetObject only creates the remoting proxy, so
        /// connection errors first appear on a method call.
        /// </summary>
        public MOMQueryServiceRemotingProxy(string sUrl)
        {
            Uri uri = new Uri(sUrl);
            __sInternalUrl = uri.AbsoluteUri;
            __oInternalObj = (IMOMQueryServiceProxy)Activator.GetObject(typeof(IMOMQueryServiceProxy), __sInternalUrl);
        }
        #region IMOMQueryServiceProxy 成员

        public ErrorMessage[] GetErrorMessages()
        {
            if (__oInternalObj != null)
            {
                return __oInternalObj.GetErrorMessages();
            }
            return null;
        }

        public string QueryReturnMessage(string sMsgID)
        {
            if (__oInternalObj != null)
            {
                return __oInternalObj.QueryReturnMessage(sMsgID);
            }
            return null;
        }

        public string QueryMessageWitting(string sMsgID)
        {
            if (__oInternalObj != null)
            {
                return __oInternalObj.QueryMessageWitting(sMsgID);
            }
            return null;
        }

        public string QueryMessageWittingByTargetInfo(string sMsgID, 
            string sTargetEntityTag, string sTargetAppType, string sTargetAppTag, string sTargetMsgType)
        {
            if (__oInternalObj != null)
            {
                return __oInternalObj.QueryMessageWittingByTargetInfo(sMsgID, 
                    sTargetEntityTag, sTargetAppType, sTargetAppTag, sTargetMsgType);
            }
            return null;
        }

        /// <summary>
        /// Returns false when there is no remote object, the same value as a failed resend.
        /// </summary>
        public bool ReEnqueue(ErrorMessage errorMsg)
        {
            if (__oInternalObj != null)
            {
                return __oInternalObj.ReEnqueue(errorMsg);
            }
            return false;
        }

        /// <summary>
        /// Returns an empty string when there is no remote object, which callers cannot tell apart
        /// from a successful delete.
        /// </summary>
        public string DeleteErrorMessage(ErrorMessage errorMsg)
        {
            if (__oInternalObj != null)
            {
                return __oInternalObj.DeleteErrorMessage(errorMsg);
            }
            return "";
        }

        public string GetMessage(string sMsgID)
        {
            if (__oInternalObj != null)
            {
                return __oInternalObj.GetMessage(sMsgID);
            }
            return null;
        }

        public string GetMessage(ErrorMessage errMsg)
        {
            if (__oInternalObj != null)
            {
                return __oInternalObj.GetMessage(errMsg);
            }
            return null;
        }
        #endregion
    }

    /// <summary>
    /// Holds no database connection of its own: sends go through __internalSendSrv and all queries
    /// go through the configured proxy.
    /// </summary>
    public class MOMAdapter : IMOMAdapter, IMOMQueryService
    {
        /// <summary>
        /// Runs AssemblyHelper.InitForSTA once, before the type is first used, as MOMBaseAdapter
        /// also does.
        /// </summary>
        static MOMAdapter()
        {
            AssemblyHelper.InitForSTA();
        }

        /// <summary>
        /// All three SendMessage overloads delegate to this one instance, passing their arguments
        /// through unchanged.
        /// </summary>
        private SendMessage __internalSendSrv = new SendMessage();
        /// <summary>
        /// Created in the constructor by the factory from Common.MOMQuerySrvComProtocol and
        /// Common.MOMQueryServerName; the query methods call it without a null check.
        /// </summary>
        private IMOMQueryServiceProxy __momQueryProxy;

        public MOMAdapter()
        {
            __momQueryProxy = MOMQueryServiceProxyFactory.CreateMOMQueryService(Common.MOMQuerySrvComProtocol, Common.MOMQueryServerName);
        }
        #region IMOMAdapter 成员

        /// <summary>
        /// 发送消息，如果该消息同步方式发送，则返回结果消息，否则返回一个成功收到的回执。
        /// 
        /// 其中同步方式，从目前来看，由于性能等原因，在所有节点都只能是局域网的情况下，可以使用同步方式。
        /// 如果在跨广域网的情况下，或者目标很不明确的情况下，最好使用异步方式(点对点，或者发布订阅)。
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public MOMMessage SendMessage(MOMMessage msg)
        {
            return __internalSendSrv.Send(msg);
        }

        /// <summary>
        /// 发送消息，如果该消息同步方式发送，则返回结果消息，否则返回一个成功收到的回执。
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public MOMMessage SendMessage(MOMMessage msg, string momSrv, bool usingWebservice)
        {
            return __internalSendSrv.Send(msg, momSrv, usingWebservice);
        }

        /// <summary>
        /// 发送消息，如果该消息同步方式发送，则返回结果消息，否则返回一个成功收到的回执。
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public MOMMessage SendMessage(MOMMessage msg, string momDbConStr)
        {
            return __internalSendSrv.Send(msg, momDbConStr);
        }

        public ErrorMessage[] GetErrorMessages()
        {
            return __momQueryProxy.GetErrorMessages();
        }

        public MOMMessage QueryReturnMessage(string sMsgID)
        {
            // A null or empty reply yields null, and so does XML that ConstructFromXml rejects;
            // only a successfully parsed message is returned.
            string aRet = __momQueryProxy.QueryReturnMessage(sMsgID);
            if (aRet != null &&
                aRet != "")
            {
                MOMMessage retMsg = new MOMMessage();
                if (retMsg.ConstructFromXml(aRet))
                {
                    return retMsg;
                }
            }
            return null;
        }

        public MOMMessage QueryMessageWitting(string sMsgID)
        {
            string aRet = __momQueryProxy.QueryMessageWitting(sMsgID);
            if (aRet != null &&
                aRet != "")
            {
                MOMMessage retMsg = new MOMMessage();
                if (retMsg.ConstructFromXml(aRet))
                {
                    return retMsg;
                }
            }
            return null;
        }

        public MOMMessage QueryMessageWittingByTargetInfo(string sMsgID,
            MessageReceiver receiveInfo)
        {
            // Flattens the receiver into strings the same way MOMBaseAdapter does: a null
            // ApplicationTag or MsgType becomes an empty string.
            string aRet = __momQueryProxy.QueryMessageWittingByTargetInfo(sMsgID,
                receiveInfo.EntityTag.IBNodeName, receiveInfo.ApplicationType.IBNodeName
                , receiveInfo.ApplicationTag == null ? "" : receiveInfo.ApplicationTag.IBNodeName
                , receiveInfo.MsgType == null ? "" : receiveInfo.MsgType.Value);
            if (aRet != null &&
                aRet != "")
            {
                MOMMessage retMsg = new MOMMessage();
                if (retMsg.ConstructFromXml(aRet))
                {
                    return retMsg;
                }
            }
            return null;
        }

        public bool ReEnqueue(ErrorMessage errorMsg)
        {
            // The proxy's result is returned as is, with no local check of the error record.
            return __momQueryProxy.ReEnqueue(errorMsg);
        }

        public string DeleteErrorMessage(ErrorMessage errorMsg)
        {
            return __momQueryProxy.DeleteErrorMessage(errorMsg);
        }

        public MOMMessage GetMessage(string sMsgID)
        {
            string aRet = __momQueryProxy.GetMessage(sMsgID);
            if (aRet != null &&
                aRet != "")
            {
                MOMMessage retMsg = new MOMMessage();
                if (retMsg.ConstructFromXml(aRet))
                {
                    return retMsg;
                }
            }
            return null;
        }

        public MOMMessage GetMessage(ErrorMessage errMsg)
        {
            // The error record is passed to the proxy, which chooses the table by its mode; the
            // XML reply is handled like the other lookups.
            string aRet = __momQueryProxy.GetMessage(errMsg);
            if (aRet != null &&
                aRet != "")
            {
                MOMMessage retMsg = new MOMMessage();
                if (retMsg.ConstructFromXml(aRet))
                {
                    return retMsg;
                }
            }
            return null;
        }
        #endregion
    }
}
