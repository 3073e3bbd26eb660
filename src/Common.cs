/*
 * Holds process-wide adapter settings as lazily initialised statics, all drawn from one XML
 * configuration file under the MOM install directory. ConfigDOM loads and caches that document.
 * The plugin-path, server-name and protocol accessors read their values from it by XPath under the
 * application element named MOMAdapter. Server name and protocol share one initialisation flag and
 * lock, so the first read of either fills both. Load and read failures are swallowed, leaving null
 * results or the field defaults.
 */
using System;
using System.Xml;
using SelsaRo.AIF.MOM.Common;

namespace SelsaRo.AIF.MOM.Adapter
{
	public class Common
	{
		public Common()
		{
		}

		/// <summary>
		/// Guards only the first load of the configuration document.
		/// </summary>
		private static object commonLock = new object();
		/// <summary>
		/// 配置文件的路径；采用RegistryHelper类定位MOM安装目录下的配置文件
		/// </summary>
        public readonly static string __sCfgPath = (RegistryHelper.MOMInstallDir + @"\UFMOMCF\MOMAdapter\MOMAdapter.xml");
		/// <summary>
		/// 应用组件ID
		/// </summary>
        public static string __sAppID = "MOMAdapter";
		private static XmlDocument __cfgDom = null;
		/// <summary>
		/// 配置文件的XML对象。虽然Common类的对象没有提供给外部使用，
		/// 但相关类仍然应该使用该静态属性，以保持运行时配置的一致性。
		/// </summary>
		public static XmlDocument ConfigDOM
		{
			get
			{
				// The null check is repeated inside the lock, and the document is published only
				// after Load, so no caller sees one that is still loading.
				if (Common.__cfgDom == null)
				{
                    lock (commonLock)
                    {
                        if (Common.__cfgDom != null) return Common.__cfgDom;
                        XmlDocument cfgDom = new XmlDocument();
                        try
                        {
                            // A missing or malformed file is ignored and the empty document is
                            // still cached, so it is never reloaded. Its DocumentElement is then
                            // null, so later XPath calls throw inside the callers' catch blocks,
                            // which fall back to null or defaults.
                            cfgDom.Load(Common.__sCfgPath);
                        }
                        catch (Exception){ }
                        Common.__cfgDom = cfgDom;
                    }
				}
				return Common.__cfgDom;
			}
		}

        private static string __sTransPluginFilePath = null;

		private static object transPluginLock = new object();

        /// <summary>
        /// 表格操作转换插件的路径 
        /// </summary>
        public static string TransPluginFilePath
        {
            get
            {
                // Only a non-blank path stays cached; a null or blank result is recomputed from
                // the cached configuration on every access.
                if (__sTransPluginFilePath == null || __sTransPluginFilePath.Trim().Length == 0)
                {
                    lock (transPluginLock)
                    {
                        //从配置文件读取插件路径（用户可通过配置文件配置插件路径，不需要修改程序源代码）。
                        __sTransPluginFilePath = GetTransPluginFilePath();
                    }
                }
                return __sTransPluginFilePath;
            }
        }

		/// <summary>
		/// Resolves the plugin path from the transmissionPlugins node, which needs both path and
		/// mode attributes. Mode "absolute" returns the path unchanged. Any other mode prefixes the
		/// adapter install directory, so directory D and path P give D\P. Returns null when the
		/// node, either attribute or a non-blank install directory is missing, or on any exception.
		/// </summary>
		public static string GetTransPluginFilePath()
		{
			try
			{
				XmlDocument cfg = Common.ConfigDOM; 
				if (cfg != null)
				{
                    XmlNode transPluginNode = cfg.DocumentElement.SelectSingleNode("/configuration/application[@name='MOMAdapter']/transmissionPlugins");
					if(transPluginNode==null)
						return null;
					XmlAttribute relativePath = transPluginNode.Attributes["path"];
					if (relativePath!=null)
					{
						XmlAttribute mode = transPluginNode.Attributes["mode"];
						if (mode!=null)
						{
							if (mode.Value=="absolute")  //绝对路径
							{
								return relativePath.Value;
							}
							else //相对路径
							{
								//读注册表获取相对路径
								string sMomUserSrvPath = RegistryHelper.MOMAdapterInstallDir;
								if (sMomUserSrvPath != null && sMomUserSrvPath.Trim().Length > 0)
								{
									return sMomUserSrvPath+@"\"+relativePath.Value;
								}
							}
						}
					}
				}
				return null;
			}
			catch
			{
				return null;
			}
		}

		private static LogService __log = null;

		private static object logLock = new object();

		/// <summary>
		/// 日志记录静态访问入口。
		/// </summary>
        public static LogService Log
		{
			get
			{
                // The check is outside the lock, so concurrent first calls may each create a LogService.
                if (Common.__log == null)
				{
                    lock (logLock)
                    {
                        // The log is built from the same configuration file path and the
                        // application ID "MOMAdapter" used by the settings here.
                        Common.__log = new LogService(Common.__sCfgPath, __sAppID);
                    }
				}
                return Common.__log;
			}
		}

        /// <summary>
        /// These defaults stand when the configuration has no server node or the read fails: the
        /// WebService protocol and an empty server name.
        /// </summary>
        private static CommunicationType __communicationType = CommunicationType.WebService;
        private static string __sServer = "";
        private static bool __isInit = false;

		private static object comTypeLock = new object();

        /// <summary>
        /// 适配器端连接消息路由总局端所使用的通信类型 
        /// </summary>
        public static CommunicationType MOMQuerySrvComProtocol
        {
            get
            {
                // The flag is set after the call even when nothing was read, so a failed read is
                // not retried and the defaults persist.
                if (!__isInit)
                {
                    lock (comTypeLock)
                    {
                        InitMOMQueryServerInfo();
                        __isInit = true;
                    }
                }

                return __communicationType;
            }
        }

        /// <summary>
        /// 消息路由总局服务名称或IP地址 
        /// </summary>
        public static string MOMQueryServerName
        {
            get
            {
                if (!__isInit)
                {
                    lock (comTypeLock)
                    {
                        InitMOMQueryServerInfo();
                        __isInit = true;
                    }
                }
                return __sServer; 
            }
            // Null or empty values are ignored, so the name can be overridden but not cleared; the
            // settings are read first, so a later first read does not overwrite a value set here.
            set 
            {
                if (value != null && value.Length > 0)
                {
                    CommunicationType comType = MOMQuerySrvComProtocol;
                    __sServer = value;
                }
            }
        }


        /// <summary>
        /// 初始化 
        /// </summary>
        public static void InitMOMQueryServerInfo()
        {
            // Any exception, for example from a server node without a communicationProtocol child,
            // is swallowed. Values assigned before it, such as the server name, remain.
            try
            {
                XmlDocument cfg = Common.ConfigDOM;
                if (cfg != null)
                {
                    //查找URL节点
                    XmlNode serverNode = cfg.DocumentElement.SelectSingleNode("/configuration/application[@name='MOMAdapter']/momQueryServer/server");
                    if (serverNode != null)
                    {
                        XmlAttribute name = serverNode.Attributes["name"];
                        if (name == null)
                        {
                            // A server node without a name attribute falls back to localhost,
                            // whereas a missing server node keeps the empty default.
                            __sServer = "localhost";
                        }
                        else
                        {
                            __sServer = name.Value;
                        }

                        XmlNode communicationProtocol = serverNode.SelectSingleNode("communicationProtocol");
                        XmlAttribute type = communicationProtocol.Attributes["type"];
                        // Without a type attribute the protocol keeps its previous value. An
                        // unrecognised type string maps to ComPlus, and matching is
                        // case-sensitive.
                        if (type != null)
                        {
                            string sComType = type.Value;

                            if (sComType == "DotNETRemotting")                            
                                __communicationType = CommunicationType.DotNETRemotting;
                            
                            else if (sComType == "WebService")
                                __communicationType = CommunicationType.WebService;
                            else
                                __communicationType = CommunicationType.ComPlus;   //默认
                        }

						// Marks initialisation only when a server node was found; the property
						// getters set the flag again after calling this in every case.
						__isInit = true;
                    }
                }
            }
            catch { }
        }		
	}
}
