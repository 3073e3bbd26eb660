using SelsaRo.AIF.MOM.Common.MessageObjectModel;

namespace SelsaRo.AIF.MOM.Adapter
{
	/// <summary>
	/// IMOMAdapter 接口定义了所有应用系统发送消息给MOM的操作
	/// </summary>
	public interface IMOMAdapter
	{
		/// <summary>
		/// 发送消息。（本方法会将消息发送到配置文件所配置的默认MOM服务器）
		/// </summary>
		/// <param name="msg">消息对象实例。</param>
		/// <returns>返回消息。当消息成功发送时，返回的是【应答消息】；当发送失败时，返回的是包含详细错误信息的【应答消息】。</returns>
		MOMMessage SendMessage(MOMMessage msg);

		/// <summary>
		/// 发送消息。（需要外部传入服务器名称或IP地址）
		/// </summary>
		/// <param name="msg">消息对象实例。</param>
		/// <param name="momSrv">MOM服务器的名称或者IP地址。</param>
		/// <returns>MOMMessage 返回消息。当消息成功发送时，返回的是【应答消息】；当发送失败时，如果采用的是：
		/// 【AutoQueue】发送接口方法，直接返回包含详细错误信息的【应答消息】，而不进行错误消息入队操作；
		/// 【NormalConnect】发送接口方法，返回的是包含详细错误信息的【应答消息】，错误消息自动入错误队列。
		/// </returns>
		MOMMessage SendMessage(MOMMessage msg, string momSrv, bool usingWebservice);

		/// <summary>
		/// 发送消息。（需要外部传入MOM数据库的链接字符串）
		/// </summary>
		/// <param name="msg">消息对象实例。</param>
		/// <param name="momDbConStr">应用系统访问本数据库的链接字符串</param>
		/// <returns>返回消息。当消息成功发送时，返回的是【应答消息】；当发送失败时，返回的是包含详细错误信息的【应答消息】。</returns>
		MOMMessage SendMessage(MOMMessage msg, string momDbConStr);
	}
}
