/*
 * Appends timestamped lines tagged with an application ID to a .log file beside a configuration
 * file, taking turns on writes and ignoring any failure.
 */
using System;
using System.IO;

namespace SelsaRo.AIF.MOM.Common
{
	/// <summary>
	/// 日志服务：在配置文件旁的日志文件（与配置文件同名，扩展名为.log）中追加带时间的日志行。
	/// </summary>
	public class LogService
	{
		private string __sLogPath;
		private string __sAppID;
		/// <summary>
		/// Static, so writes from every LogService instance in the process take turns, including
		/// instances that share one file.
		/// </summary>
		private static object logFileLock = new object();

		public LogService(string cfgPath, string appID)
		{
			__sLogPath = Path.ChangeExtension(cfgPath, ".log");
			__sAppID = appID;
		}

		/// <summary>
		/// 写调试日志；写日志失败不影响调用方。
		/// </summary>
		public void WriteDebug(string sMsg)
		{
			try
			{
				lock (logFileLock)
				{
					File.AppendAllText(__sLogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + __sAppID + "] " + sMsg + Environment.NewLine);
				}
			}
			catch { }
		}
	}
}
