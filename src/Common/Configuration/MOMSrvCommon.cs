/*
 * Loads the server settings file once, when the class is first used, and exposes from it a shared
 * log, the server's identity and cluster names, and the message database connection string. A
 * missing or unreadable file leaves an empty document, so every setting read from it comes back as
 * an empty string rather than failing.
 */
using System.Xml;
using SelsaRo.AIF.MOM.Common.DB;

namespace SelsaRo.AIF.MOM.Common.Configuration
{
	/// <summary>
	/// MOM服务器端的公共设置，读自MOM安装目录下的UFMOMCF\MOMServer.xml。
	/// </summary>
	public class MOMSrvCommon
	{
		public readonly static string __sCfgPath = (RegistryHelper.MOMInstallDir + @"\UFMOMCF\MOMServer.xml");

		/// <summary>
		/// Static initializers run in textual order, so this must stay after __sCfgPath and before
		/// MOMSrvConfig, which reads from it.
		/// </summary>
		private static XmlDocument __cfgDom = LoadConfig();

		/// <summary>
		/// 日志记录静态访问入口。
		/// </summary>
		public static readonly LogService Log = new LogService(__sCfgPath, "MOMServer");

		/// <summary>
		/// 本服务器的标识名称与集群服务器名称
		/// </summary>
		public static readonly MOMSrvConfig MOMSrvConfig = new MOMSrvConfig(
			ReadSetting("server", "identityName"), ReadSetting("server", "clusterSrvName"));

		private static string __sDbConStr = null;

		/// <summary>
		/// 消息库的连接字符串；未设置时取配置文件中的值。
		/// </summary>
		public static string DbConStr
		{
			get
			{
				// Built on first read and then kept; assigning a value beforehand overrides the
				// file, and assigning null makes the next read rebuild it.
				if (__sDbConStr == null)
				{
					__sDbConStr = DbUtility.BuildMOMDataSource(ReadSetting("messageDB", "connectionString"));
				}
				return __sDbConStr;
			}
			set
			{
				__sDbConStr = value;
			}
		}

		private static XmlDocument LoadConfig()
		{
			XmlDocument cfg = new XmlDocument();
			try
			{
				cfg.Load(__sCfgPath);
			}
			catch { }
			return cfg;
		}

		private static string ReadSetting(string sNode, string sAttribute)
		{
			XmlElement node = __cfgDom.SelectSingleNode("/configuration/" + sNode) as XmlElement;
			return node == null ? "" : node.GetAttribute(sAttribute);
		}
	}

	/// <summary>
	/// MOM服务器的名称设置
	/// </summary>
	public class MOMSrvConfig
	{
		public readonly string IdentityName;
		public readonly string ClusterSrvName;

		public MOMSrvConfig(string identityName, string clusterSrvName)
		{
			IdentityName = identityName;
			ClusterSrvName = clusterSrvName;
		}
	}
}
