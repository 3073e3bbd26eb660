/*
 * Lets plug-in assemblies find their dependencies. InitForSTA hooks an AssemblyResolve handler
 * once per application domain. Whenever the runtime then fails to resolve an assembly, the handler
 * looks for <simple name>.dll in whatever directory CurrentAsmDir holds at that moment, so callers
 * set CurrentAsmDir before loading a plug-in.
 */
using System;
using System.IO;
using System.Reflection;

namespace SelsaRo.AIF.MOM.Common
{
	/// <summary>
	/// 插件程序集的加载辅助：插件所依赖的程序集到插件所在目录（CurrentAsmDir）中查找。
	/// </summary>
	public class AssemblyHelper
	{
		private static bool __isInit = false;
		private static object initLock = new object();

		/// <summary>
		/// 当前正在加载的插件所在目录；为空时不额外查找。
		/// </summary>
		public static string CurrentAsmDir = "";

		/// <summary>
		/// 挂接程序集解析事件（只挂接一次）。
		/// </summary>
		public static void InitForSTA()
		{
			lock (initLock)
			{
				if (!__isInit)
				{
					AppDomain.CurrentDomain.AssemblyResolve += ResolveFromCurrentAsmDir;
					__isInit = true;
				}
			}
		}

		private static Assembly ResolveFromCurrentAsmDir(object sender, ResolveEventArgs args)
		{
			string sDir = CurrentAsmDir;
			if (sDir == null || sDir.Length == 0)
			{
				return null;
			}
			string sName = new AssemblyName(args.Name).Name;
			string sPath = Path.Combine(sDir, sName + ".dll");
			if (File.Exists(sPath))
			{
				return Assembly.LoadFrom(sPath);
			}
			return null;
		}
	}
}
