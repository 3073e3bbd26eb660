/*
 * Chooses the query service client from the communication type: a MOMQueryServiceRemotingProxy
 * over tcp to MOMQueryService.rem on the server, a SOAP proxy to MOMAdapter/MOMAdapter.asmx over
 * http, or, for ComPlus and any other value, an in-process MOMQueryService. The server text goes
 * into the address unchanged, so "host:8080" also selects the port.
 */
using SelsaRo.AIF.MOM.Common;

namespace SelsaRo.AIF.MOM.Adapter
{
    /// <summary>
    /// 按通信类型创建消息查询服务的代理
    /// </summary>
    public class MOMQueryServiceProxyFactory
    {
        /// <param name="comType">通信类型</param>
        /// <param name="sServer">查询服务器名称或地址（可带端口）</param>
        public static IMOMQueryServiceProxy CreateMOMQueryService(CommunicationType comType, string sServer)
        {
            switch (comType)
            {
                case CommunicationType.DotNETRemotting:
                    return new MOMQueryServiceRemotingProxy("tcp://" + sServer + "/MOMQueryService.rem");
                case CommunicationType.WebService:
                    MOMQueryServiceWebProxy webProxy = new MOMQueryServiceWebProxy();
                    webProxy.Url = "http://" + sServer + "/MOMAdapter/MOMAdapter.asmx";
                    return webProxy;
                default:
                    //本机上没有COM+，在本进程中创建查询服务
                    return new MOMQueryService();
            }
        }
    }
}
