/*
 * Selects how MOMQueryServiceProxyFactory reaches the message query service.
 */
namespace SelsaRo.AIF.MOM.Common
{
	/// <summary>
	/// 适配器连接消息查询服务所使用的通信类型
	/// </summary>
	public enum CommunicationType
	{
		WebService,
		DotNETRemotting,
		ComPlus
	}
}
