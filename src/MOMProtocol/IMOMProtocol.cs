using SelsaRo.AIF.MOM.Common.MessageObjectModel;

namespace SelsaRo.AIF.MOM.MOMProtocol
{
	/// <summary>
	/// 传输插件接口
	/// </summary>
	public interface IMOMProtocol
	{
		/// <summary>
		/// 发送消息，返回应答消息的XML；失败时返回MOMErrorConst中的值，原因由GetException()取得。
		/// </summary>
		/// <param name="msg">消息</param>
		/// <param name="protocolParams">协议参数（配置中的momEndPointProtocol节点）</param>
		string Send(MOMMessage msg, string protocolParams);

		/// <summary>
		/// 最近一次发送失败的原因
		/// </summary>
		string GetException();
	}
}
