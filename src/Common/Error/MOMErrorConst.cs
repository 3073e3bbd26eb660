/*
 * Sentinel strings that a transport plug-in returns from Send in place of reply XML when sending
 * fails.
 */
namespace SelsaRo.AIF.MOM.Common.Error
{
	/// <summary>
	/// 传输协议Send失败时的返回值；其后由GetException()取得原因。
	/// </summary>
	public class MOMErrorConst
	{
		public const string MOM_TRANS_FALSE = "MOM_TRANS_FALSE";
		public const string MOM_BLOB_FALSE = "MOM_BLOB_FALSE";
		public const string MOM_CALLAPP_FALSE = "MOM_CALLAPP_FALSE";
	}
}
