/*
 * Reads install directories from the machine registry key, falling back to the application base
 * directory when a value is absent, not a string, or blank. Trailing slashes are trimmed so that
 * callers can append a path such as \UFMOMCF\MOMServer.xml, as MOMSrvCommon does.
 */
using System;
using Microsoft.Win32;

namespace SelsaRo.AIF.MOM.Common
{
	/// <summary>
	/// 从注册表读取MOM的安装目录；注册表中没有时，取当前应用程序的启动目录。
	/// </summary>
	public class RegistryHelper
	{
		private const string __sRegKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\SelsaRo\AIF\MOM";

		/// <summary>
		/// MOM安装目录（其下有UFMOMCF配置目录）
		/// </summary>
		public static string MOMInstallDir
		{
			get { return ReadDir("InstallDir"); }
		}

		/// <summary>
		/// MOMAdapter安装目录（传输插件的相对路径以此为根）
		/// </summary>
		public static string MOMAdapterInstallDir
		{
			get { return ReadDir("MOMAdapterInstallDir"); }
		}

		private static string ReadDir(string sValueName)
		{
			string sDir = Registry.GetValue(__sRegKey, sValueName, null) as string;
			if (sDir == null || sDir.Trim().Length == 0)
			{
				sDir = AppDomain.CurrentDomain.BaseDirectory;
			}
			return sDir.TrimEnd('\\', '/');
		}
	}
}
