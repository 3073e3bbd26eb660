/*
 * Calls the query web service over SOAP. Each method passes its arguments to Invoke under the
 * operation name and casts the first returned value to its result type. Url must be set before any
 * call, as MOMQueryServiceProxyFactory does. The SOAP action of each operation is the binding
 * namespace followed by the operation name.
 */
using System.Web.Services;
using System.Web.Services.Protocols;
using SelsaRo.AIF.MOM.Common;

namespace SelsaRo.AIF.MOM.Adapter
{
    /// <summary>
    /// 消息查询Web服务（MOMAdapter.asmx）的SOAP客户端代理
    /// </summary>
    [WebServiceBinding(Name = "MOMQueryServiceSoap", Namespace = "http://tempuri.org/")]
    public class MOMQueryServiceWebProxy : SoapHttpClientProtocol, IMOMQueryServiceProxy
    {
        [SoapDocumentMethod("http://tempuri.org/GetErrorMessages")]
        public ErrorMessage[] GetErrorMessages()
        {
            // Invoke returns the response parts in order; element 0 is the operation's return
            // value.
            return (ErrorMessage[])Invoke("GetErrorMessages", new object[0])[0];
        }

        [SoapDocumentMethod("http://tempuri.org/QueryReturnMessage")]
        public string QueryReturnMessage(string sMsgID)
        {
            return (string)Invoke("QueryReturnMessage", new object[] { sMsgID })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/QueryMessageWitting")]
        public string QueryMessageWitting(string sMsgID)
        {
            return (string)Invoke("QueryMessageWitting", new object[] { sMsgID })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/QueryMessageWittingByTargetInfo")]
        public string QueryMessageWittingByTargetInfo(string sMsgID, string sTargetEntityTag,
            string sTargetAppType, string sTargetAppTag, string sTargetMsgType)
        {
            // The argument order must match this method's parameter order, because Invoke maps the
            // values by position.
            return (string)Invoke("QueryMessageWittingByTargetInfo", new object[] { sMsgID,
                sTargetEntityTag, sTargetAppType, sTargetAppTag, sTargetMsgType })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/ReEnqueue")]
        public bool ReEnqueue(ErrorMessage errorMsg)
        {
            return (bool)Invoke("ReEnqueue", new object[] { errorMsg })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/DeleteErrorMessage")]
        public string DeleteErrorMessage(ErrorMessage errorMsg)
        {
            return (string)Invoke("DeleteErrorMessage", new object[] { errorMsg })[0];
        }

        [SoapDocumentMethod("http://tempuri.org/GetMessage")]
        public string GetMessage(string sMsgID)
        {
            return (string)Invoke("GetMessage", new object[] { sMsgID })[0];
        }

        /// <summary>
        /// Both GetMessage overloads reach the service, so this one travels under its own message
        /// name, GetMessageByErrorMessage, with matching request and response element names.
        /// </summary>
        [WebMethod(MessageName = "GetMessageByErrorMessage")]
        [SoapDocumentMethod("http://tempuri.org/GetMessageByErrorMessage", RequestElementName = "GetMessageByErrorMessage",
            ResponseElementName = "GetMessageByErrorMessageResponse")]
        public string GetMessage(ErrorMessage errMsg)
        {
            return (string)Invoke("GetMessageByErrorMessage", new object[] { errMsg })[0];
        }
    }
}
