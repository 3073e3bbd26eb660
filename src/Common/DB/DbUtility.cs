/*
 * Turns a bare file path into an SQLite connection string: "msg.db" becomes "Data Source=msg.db",
 * while any text containing '=' passes through unchanged.
 */
namespace SelsaRo.AIF.MOM.Common.DB
{
	/// <summary>
	/// 消息库（SQLite）连接字符串工具
	/// </summary>
	public class DbUtility
	{
		/// <summary>
		/// 由应用系统传入的连接字符串或消息库文件路径，生成消息库的连接字符串。
		/// </summary>
		public static string BuildMOMDataSource(string sConStr)
		{
			if (sConStr.IndexOf('=') < 0)
			{
				return "Data Source=" + sConStr;
			}
			return sConStr;
		}
	}
}
