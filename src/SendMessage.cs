/*
 * Sends a MOMMessage through a transport component and turns the component's string reply into a
 * MOMMessage, or into a failed receipt on any detected error. The three Send overloads follow one
 * pattern: get a transport object, call its Send with the message and protocol parameters, and
 * reject empty replies and three MOMErrorConst failure codes. A reply that passes IsMOMMessage is
 * then parsed. The first overload loads the enabled plugin once and keeps it in fields. The second
 * loads a plugin by name and caches it per server in a dictionary. The third sends through a local
 * protocol object after setting a database connection string.
 */
using System;
using System.Reflection;
using System.Xml;
using System.IO;
using SelsaRo.AIF.MOM.Common;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;
using SelsaRo.AIF.MOM.MOMProtocol;
using SelsaRo.AIF.MOM.Common.Error;
using System.Collections.Generic;

namespace SelsaRo.AIF.MOM.Adapter
{
    /// <summary>
    /// 封装了消息发送功能
    /// </summary>
	internal class SendMessage
	{
        /// <summary>
        /// 传输组件类型
        /// </summary>
        private string sTransProtocol;
        /// <summary>
        /// 数据访问组件类型，.net 或者 com
        /// </summary>
        private string sPluginType;

        /// <summary>
        /// 传输组件对象
        /// </summary>
        private System.Object transObjCache;
        /// <summary>
        /// This is the COM type of transObjCache, set only when the enabled plugin is COM and used
        /// for every late-bound InvokeMember call on it.
        /// </summary>
        private System.Type comObjType;

        /// <summary>
        /// This is the local protocol used by the connection-string overload, created on first use
        /// and reused afterwards.
        /// </summary>
        private IMOMProtocol dbProtocolSrv;

        /// <summary>
        /// 传输协议配置信息
        /// </summary>
        private string sProtocolParams = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";

        /// <summary>
        /// Transport objects for the server-specific overload are keyed by plugin name and server,
        /// for example "Remoting@hostA". An entry is added only after its component and protocol
        /// loaded without error, and the code here never removes one.
        /// </summary>
        private Dictionary<string, TransportObjectInfo> _transObjectDic = new Dictionary<string, TransportObjectInfo>();

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public SendMessage()
        {
        }
        /// <summary>
        /// The finalizer clears the cached protocol name and transport object and requests a
        /// garbage collection.
        /// </summary>
        ~SendMessage()
        {
            sTransProtocol = "";
            transObjCache = null;
            System.GC.Collect();
        }

        /// <summary>
        /// 通过配置中启用的传输组件发送消息
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public MOMMessage Send(MOMMessage msg)
        {
            // The plugin folder recorded in AssemblyHelper is cleared first, and it is set again
            // below only when this call loads a .NET plugin.
            AssemblyHelper.CurrentAsmDir = "";
            string errmsg = "";
            // Every failure detected here and below jumps to ERROR_STEP, which turns errmsg into a
            // failed receipt.
            if (msg == null)
            {
                errmsg = "消息对象为空.";
                Common.Log.WriteDebug(errmsg);
                goto ERROR_STEP;
            }

            string ret = "";
            #region 1 装载传输层组件，拿到传输层组件对象
            // The plugin is loaded only while no protocol name is cached. After one successful
            // load, sTransProtocol, sPluginType, transObjCache and sProtocolParams are reused by
            // later calls on this instance.
            if (sTransProtocol == null || sTransProtocol.Length == 0)
            {
                //loadTransPlugin
                System.Xml.XmlNode xmlNode = Common.ConfigDOM.DocumentElement.SelectSingleNode("/configuration/application[@name='MOMAdapter']/transmissionPlugins/plugin[@enabled='true']/momExtendInterface");
                // SelectSingleNode takes the momExtendInterface of the first plugin marked
                // enabled="true" under the MOMAdapter application. If no plugin is enabled, the
                // call fails here.
                if (xmlNode == null)
                {
                    errmsg = "找不到组件注册信息.";
                    Common.Log.WriteDebug(errmsg);
                    goto ERROR_STEP;
                }
                if (xmlNode.Attributes["type"] == null)
                {
                    errmsg = "解析组件注册信息出错.";
                    Common.Log.WriteDebug(errmsg);
                    goto ERROR_STEP;
                }
                // The type attribute chooses the loader below: "DOTNET" for an assembly or "COM"
                // for a ProgID. Any other value ends in the default branch.
                string sType = xmlNode.Attributes["type"].Value;
                if (sType == null || sType.Trim().Length == 0)
                {
                    errmsg = "解析组件注册信息出错.";
                    Common.Log.WriteDebug(errmsg);
                    goto ERROR_STEP;
                }

                try
                {
                    switch (sType)
                    {
                        case "DOTNET":
                            {
                                // A .NET plugin needs both the plugin folder from Common and an
                                // AssemblyPath entry.
                                if (Common.TransPluginFilePath == null || Common.TransPluginFilePath.Trim().Length == 0)
                                {
                                    errmsg = "组件物理路径不完整.";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }
                                System.Xml.XmlNode assemblyPathNode =
                                    xmlNode.SelectSingleNode("interfaceInfo[@name='AssemblyPath']");
                                if (assemblyPathNode == null)
                                {
                                    errmsg = "组件物理路径不完整.";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }
                                string fileName = assemblyPathNode.Attributes["value"].Value;
                                System.Xml.XmlNode classFullNameNode =
                                    xmlNode.SelectSingleNode("interfaceInfo[@name='ClassFullName']");
                                if (classFullNameNode == null)
                                {
                                    errmsg = "找不到组件的类注册信息.";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }

                                string classFullName = classFullNameNode.Attributes["value"].Value;

                                // The full path joins folder and file with a backslash. For
                                // example, C:\Plugins and Trans.dll give C:\Plugins\Trans.dll.
                                string sPlugInFullName = Common.TransPluginFilePath + @"\" + fileName;
                                if (!File.Exists(sPlugInFullName))
                                {
                                    errmsg = "组件DLL不存在.";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }
                                // The plugin's folder is recorded in AssemblyHelper.CurrentAsmDir
                                // before LoadFrom runs.
                                AssemblyHelper.CurrentAsmDir = Path.GetDirectoryName(sPlugInFullName);
                                System.Reflection.Assembly transAssembly = System.Reflection.Assembly.LoadFrom(sPlugInFullName);
                                if (transAssembly == null)
                                {
                                    errmsg = "Assembly加载失败!";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }
                                // Assembly.CreateInstance returns null when the assembly has no
                                // type with this full name, and that case is reported as a failure
                                // to create the class.
                                object obj = transAssembly.CreateInstance(classFullName);
                                if (obj == null)
                                {
                                    errmsg = "创建类" + classFullName + "对象失败!";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }
                                // 获取协议
                                XmlNode transProtNode = xmlNode.ParentNode.
                                    SelectSingleNode("momEndPointProtocol");
                                // The protocol settings come from the momEndPointProtocol element
                                // that sits beside momExtendInterface under the same plugin
                                // element.
                                if (transProtNode == null)
                                {
                                    errmsg = "没有配置协议.";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }
                                // These fields are set only after every check has passed. If one
                                // of them throws, the catch clears sTransProtocol, so the next
                                // call loads again.
                                sPluginType = "DOTNET";
                                transObjCache = obj;
                                sTransProtocol = transProtNode.Attributes["name"].Value;
                                // The protocol element's XML is appended after the XML declaration
                                // the field starts with, which forms the document given to the
                                // component's Send.
                                sProtocolParams += transProtNode.OuterXml; // 协议参数
                            }
                            break;
                        case "COM":
                            {
                                // The ProgID is read from the interfaceInfo entry whose name is
                                // 'ProcID'.
                                System.Xml.XmlNode progIDNode = xmlNode.SelectSingleNode("interfaceInfo[@name='ProcID']");
                                if (progIDNode == null)
                                {
                                    errmsg = "找不到COM组件的ProcID.";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }
                                string progID = progIDNode.Attributes["value"].Value;
                                // With throwOnError set to true, an unknown ProgID throws, and the
                                // catch below reports the exception's message.
                                comObjType = System.Type.GetTypeFromProgID(progID, true);

                                //传输对象
                                object obj = System.Activator.CreateInstance(comObjType);
                                if (obj == null)
                                {
                                    errmsg = "创建传输组件" + progID + "失败!";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }
                                // 获取协议
                                XmlNode transProtNode = xmlNode.ParentNode.SelectSingleNode(
                                    "momEndPointProtocol");
                                if (transProtNode == null)
                                {
                                    errmsg = "没有配置协议.";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }
                                sPluginType = "COM";
                                transObjCache = obj;
                                sTransProtocol = transProtNode.Attributes["name"].Value;
                                sProtocolParams += transProtNode.OuterXml; // 协议参数
                            }
                            break;
                        default:
                            errmsg = "无法识别的组件调用信息.";
                            Common.Log.WriteDebug(errmsg);
                            goto ERROR_STEP;
                    }
                }
                catch (System.Exception ex)
                {
                    // Clearing the protocol name makes the next call run the loading step again
                    // instead of using partly set fields.
                    if (sTransProtocol != null)
                        sTransProtocol = "";
                    errmsg = ex.Message;
                    Common.Log.WriteDebug(errmsg);
                    goto ERROR_STEP;
                }

            }

            // A missing protocol is reported here only when loading left neither a protocol name
            // nor an error. When a name is set, the cached object must also exist.
            if (sTransProtocol == null || sTransProtocol.Length == 0)
            {
                if (errmsg == null || errmsg.Length == 0)
                {
                    errmsg = "没有配置协议.";
                    Common.Log.WriteDebug(errmsg);
                    goto ERROR_STEP;
                }

            }
            else
            {
                if (transObjCache == null)
                {
                    errmsg = "组件对象不能为空.";
                    Common.Log.WriteDebug(errmsg);
                    goto ERROR_STEP;
                }

            }
            #endregion

            #region 2 调用传输层组件将消息传递到目的地

            // The send path follows the kind recorded at load time. A .NET object is called
            // through IMOMProtocol with the MOMMessage itself, and a COM object is called by name
            // through InvokeMember with the message serialized to XML.
            switch (sPluginType)
            {
                case "DOTNET":
                    {
						IMOMProtocol trans = (IMOMProtocol)transObjCache;
                        if (trans == null)
                        {
                            errmsg = "转换接口IMOMProtocol失败!";
                            Common.Log.WriteDebug(errmsg);
                            goto ERROR_STEP;
                        }
                        // The component returns either a reply message as XML or one of the
                        // failure codes checked next.
                        ret = trans.Send(msg, sProtocolParams);
                        if (ret == null || ret.Length == 0)
                        {
                            errmsg = "返回值不能为空.";
                            Common.Log.WriteDebug(errmsg);
                            goto ERROR_STEP;
                        }

                        // These three MOMErrorConst codes mean the transport failed. The error
                        // text is then taken from the component's GetException and is not written
                        // to the debug log.
                        if (ret == MOMErrorConst.MOM_TRANS_FALSE ||
                            ret == MOMErrorConst.MOM_BLOB_FALSE ||
                            ret == MOMErrorConst.MOM_CALLAPP_FALSE)
                        {
                            errmsg = trans.GetException();
                            goto ERROR_STEP;
                        }

                        // IsMOMMessage receives the reply by reference, so ret as parsed below is
                        // whatever value it leaves there.
                        if (!MOMMessage.IsMOMMessage(ref ret))
                        {
                            errmsg = "非法的消息.";
                            Common.Log.WriteDebug("[" + errmsg + "]" + ret);
                            goto ERROR_STEP;
                        }

                        // 转换成MOMMessage对象返回
                        MOMMessage reMessage = new MOMMessage();
                        reMessage.ConstructFromXml(ret);
                        return reMessage;
                    }
                case "COM":
                    {
                        string sSourceMsg = msg.ToXml();
                        if (sSourceMsg == "")
                        {
                            errmsg = "发送的消息不能为空.";
                            Common.Log.WriteDebug(errmsg);
                            goto ERROR_STEP;
                        }
                        // The COM Send takes two strings in this order: the message XML, then the
                        // protocol parameters.
                        object[] args = new object[2] { sSourceMsg, sProtocolParams };
                        ret = (string)comObjType.InvokeMember("Send", System.Reflection.BindingFlags.InvokeMethod, null, transObjCache, args);
                    
                        if (ret == null || ret.Length == 0)
                        {
                            errmsg = "返回值错误.";
                            Common.Log.WriteDebug(errmsg);
                            goto ERROR_STEP;
                        }

                        if (ret == MOMErrorConst.MOM_TRANS_FALSE ||
                            ret == MOMErrorConst.MOM_BLOB_FALSE ||
                            ret == MOMErrorConst.MOM_CALLAPP_FALSE)
                        {
                            // GetException is also called late-bound with no arguments, and its
                            // result is cast to string.
                            errmsg = (string)comObjType.InvokeMember("GetException", System.Reflection.BindingFlags.InvokeMethod, null, transObjCache, null);
                            goto ERROR_STEP;
                        }

                        if (!MOMMessage.IsMOMMessage(ref ret))
                        {
                            errmsg = "非法的消息.";
                            Common.Log.WriteDebug("[" + errmsg + "]" + ret);
                            goto ERROR_STEP;
                        }

                        // 转换成MOMMessage对象返回
                        MOMMessage reMessage = new MOMMessage();
                        reMessage.ConstructFromXml(ret);
                        return reMessage;
                    }
                default:
                    errmsg = "无法识别的组件调用信息.";
                    Common.Log.WriteDebug(errmsg);
                    goto ERROR_STEP;
            }
            #endregion

            // This is the shared exit for every detected failure. A blank errmsg is replaced by a
            // generic text, and CreateStandardReceipt builds a Failed receipt from the original
            // message with errmsg as its text.
            ERROR_STEP:
            if (errmsg.Trim().Length == 0)
            {
                errmsg = "调用传输层协议失败.";
            }
            return MessageUtilities.CreateStandardReceipt(msg, MOMReceiptStateTag.Failed, "", "", errmsg);
             
        }


        /// <summary>
        /// 指定发送的目的服务器地址
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="momSrv"></param>
        /// <returns></returns>
        public MOMMessage Send(MOMMessage msg, string momSrv, bool usingWebservice)
        {
            // The flow matches the single-argument overload, except that usingWebservice chooses
            // the plugin and the transport object is cached per server instead of in fields.
            AssemblyHelper.CurrentAsmDir = "";
            string errmsg = "";
            if (msg == null)
            {
                errmsg = "消息对象为空.";
                Common.Log.WriteDebug(errmsg);
                goto ERROR_STEP;
            }

            string ret = "";
            // The plugin name is Remoting unless usingWebservice is true.
            string pluginName = "Remoting";
            // 使用webservice通信
            if(usingWebservice)
                pluginName = "WebService";
            // 传输组件对象按通信方式和目的服务器缓存
            string transObjKey = pluginName + "@" + momSrv;
            #region 1 装载传输层组件，拿到传输层组件对象
            // The key combines plugin name and server. For example, usingWebservice true and
            // momSrv "hostA" give "WebService@hostA", so each transport kind and server has its
            // own object and protocol parameters.
            TransportObjectInfo transObjInfo = null;
            string transType = "";
            Type typeOfCom = null;
            // This stays true only if no transport object was obtained, because both a cache hit
            // and a successful load set it to false.
            bool loadAssemblyNecessity = true;
            if (_transObjectDic.ContainsKey(transObjKey))
            {
                transObjInfo = _transObjectDic[transObjKey];
                loadAssemblyNecessity = false;
                // Cached entries do not store their kind, so the kind is recovered from the
                // object. An IMOMProtocol object is treated as .NET; anything else is treated as
                // COM, and its runtime type is used for late binding.
                if (transObjInfo.TransObject is IMOMProtocol)
                {
                    transType = "DOTNET";
                }
                else
                {
                    transType = "COM";
                    typeOfCom = transObjInfo.TransObject.GetType();
                }
            }
            else
            {
              
                // The plugin element is chosen by its name attribute, not by enabled, so a
                // Remoting or WebService plugin is used whether or not it is marked enabled.
                string xpathStr = string.Format("/configuration/application[@name='MOMAdapter']/transmissionPlugins/plugin[@name='{0}']/momExtendInterface",
                    pluginName);
                //loadTransPlugin
                System.Xml.XmlNode xmlNode = Common.ConfigDOM.DocumentElement.SelectSingleNode(xpathStr);
                if (xmlNode == null)
                {
                    errmsg = "找不到组件注册信息.";
                    Common.Log.WriteDebug(errmsg);
                    goto ERROR_STEP;
                }
                if (xmlNode.Attributes["type"] == null)
                {
                    errmsg = "解析组件注册信息出错.";
                    Common.Log.WriteDebug(errmsg);
                    goto ERROR_STEP;
                }
                string sType = xmlNode.Attributes["type"].Value;
                if (sType == null || sType.Trim().Length == 0)
                {
                    errmsg = "解析组件注册信息出错.";
                    Common.Log.WriteDebug(errmsg);
                    goto ERROR_STEP;
                }

                try
                {
                    switch (sType)
                    {
                        case "DOTNET":
                            {
                                if (Common.TransPluginFilePath == null || Common.TransPluginFilePath.Trim().Length == 0)
                                {
                                    errmsg = "组件物理路径不完整.";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }
                                System.Xml.XmlNode assemblyPathNode =
                                    xmlNode.SelectSingleNode("interfaceInfo[@name='AssemblyPath']");
                                if (assemblyPathNode == null)
                                {
                                    errmsg = "组件物理路径不完整.";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }
                                string fileName = assemblyPathNode.Attributes["value"].Value;
                                System.Xml.XmlNode classFullNameNode =
                                    xmlNode.SelectSingleNode("interfaceInfo[@name='ClassFullName']");
                                if (classFullNameNode == null)
                                {
                                    errmsg = "找不到组件的类注册信息.";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }

                                string classFullName = classFullNameNode.Attributes["value"].Value;

                                string sPlugInFullName = Common.TransPluginFilePath + @"\" + fileName;
                                if (!File.Exists(sPlugInFullName))
                                {
                                    errmsg = "组件DLL不存在.";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }
                                AssemblyHelper.CurrentAsmDir = Path.GetDirectoryName(sPlugInFullName);
                                System.Reflection.Assembly transAssembly = System.Reflection.Assembly.LoadFrom(sPlugInFullName);
                                if (transAssembly == null)
                                {
                                    errmsg = "Assembly加载失败!";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }
                                object obj = transAssembly.CreateInstance(classFullName);
                                if (obj == null)
                                {
                                    errmsg = "创建类" + classFullName + "对象失败!";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }
                                // 获取协议
                                XmlNode transProtNode = xmlNode.ParentNode.
                                    SelectSingleNode("momEndPointProtocol");
                                if (transProtNode == null)
                                {
                                    errmsg = "没有配置协议.";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }
                                transType = "DOTNET";
                                transObjInfo = new TransportObjectInfo();
                                transObjInfo.TransObject = obj;
                                // ProtocolParams starts with the XML declaration, so appending the
                                // protocol element gives a complete document.
                                // ModifyRemotingAndWebserviceServerAddress then points its URL at
                                // momSrv.
                                transObjInfo.ProtocolParams += transProtNode.OuterXml; // 协议参数
                                transObjInfo.ModifyRemotingAndWebserviceServerAddress(momSrv);
                                // The entry is added only after every check has passed, so a
                                // failed load is tried again on the next call with the same key.
                                // The key was checked as absent above, so Add does not meet a
                                // duplicate.
                                _transObjectDic.Add(transObjKey, transObjInfo);
                                loadAssemblyNecessity = false;
                                
                            }
                            break;
                        case "COM":
                            {
                                System.Xml.XmlNode progIDNode = xmlNode.SelectSingleNode("interfaceInfo[@name='ProcID']");
                                if (progIDNode == null)
                                {
                                    errmsg = "找不到COM组件的ProcID.";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }
                                string progID = progIDNode.Attributes["value"].Value;
                                // The type is kept in typeOfCom for the late-bound calls below.
                                // With throwOnError set to true, an unknown ProgID throws and the
                                // catch handles it.
                                typeOfCom = System.Type.GetTypeFromProgID(progID, true);

                                //传输对象
                                object obj = System.Activator.CreateInstance(typeOfCom);
                                if (obj == null)
                                {
                                    errmsg = "创建传输组件" + progID + "失败!";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }
                                // 获取协议
                                XmlNode transProtNode = xmlNode.ParentNode.SelectSingleNode(
                                    "momEndPointProtocol");
                                if (transProtNode == null)
                                {
                                    errmsg = "没有配置协议.";
                                    Common.Log.WriteDebug(errmsg);
                                    goto ERROR_STEP;
                                }
                                transType = "COM";
                                transObjInfo = new TransportObjectInfo();
                                transObjInfo.TransObject = obj;
                                transObjInfo.ProtocolParams += transProtNode.OuterXml; // 协议参数
                                transObjInfo.ModifyRemotingAndWebserviceServerAddress(momSrv);
                                _transObjectDic.Add(transObjKey, transObjInfo);
                                loadAssemblyNecessity = false;
                            }
                            break;
                        default:
                            errmsg = "无法识别的组件调用信息.";
                            Common.Log.WriteDebug(errmsg);
                            goto ERROR_STEP;
                    }
                }
                catch (System.Exception ex)
                {
                    // Nothing has been added to the cache on this path, so the next call with the
                    // same key loads the plugin again.
                    errmsg = ex.Message;
                    Common.Log.WriteDebug(errmsg);
                    goto ERROR_STEP;
                }

            }

            // loadAssemblyNecessity is still true here only if loading neither succeeded nor
            // jumped to ERROR_STEP.
            if (loadAssemblyNecessity)
            {
                if (errmsg == null || errmsg.Length == 0)
                {
                    errmsg = "没有配置协议.";
                    Common.Log.WriteDebug(errmsg);
                    goto ERROR_STEP;
                }

            }
            else
            {
                if (transObjInfo == null)
                {
                    errmsg = "组件对象不能为空.";
                    Common.Log.WriteDebug(errmsg);
                    goto ERROR_STEP;
                }

            }
            #endregion

            #region 2 调用传输层组件将消息传递到目的地

            switch (transType)
            {
                case "DOTNET":
                    {
                        IMOMProtocol trans = (IMOMProtocol)transObjInfo.TransObject;
                        if (trans == null)
                        {
                            errmsg = "转换接口IMOMProtocol失败!";
                            Common.Log.WriteDebug(errmsg);
                            goto ERROR_STEP;
                        }
                        // The per-server protocol parameters carry the URL that was rewritten for
                        // momSrv.
                        ret = trans.Send(msg, transObjInfo.ProtocolParams);
                        if (ret == null || ret.Length == 0)
                        {
                            errmsg = "返回值不能为空.";
                            Common.Log.WriteDebug(errmsg);
                            goto ERROR_STEP;
                        }

                        if (ret == MOMErrorConst.MOM_TRANS_FALSE ||
                            ret == MOMErrorConst.MOM_BLOB_FALSE ||
                            ret == MOMErrorConst.MOM_CALLAPP_FALSE)
                        {
                            errmsg = trans.GetException();
                            goto ERROR_STEP;
                        }

                        if (!MOMMessage.IsMOMMessage(ref ret))
                        {
                            errmsg = "非法的消息.";
                            Common.Log.WriteDebug("[" + errmsg + "]" + ret);
                            goto ERROR_STEP;
                        }

                        // 转换成MOMMessage对象返回
                        MOMMessage reMessage = new MOMMessage();
                        reMessage.ConstructFromXml(ret);
                        return reMessage;
                    }
                case "COM":
                    {
                        string sSourceMsg = msg.ToXml();
                        if (sSourceMsg == "")
                        {
                            errmsg = "发送的消息不能为空.";
                            Common.Log.WriteDebug(errmsg);
                            goto ERROR_STEP;
                        }
                        object[] args = new object[2] { sSourceMsg, transObjInfo.ProtocolParams };
                        // typeOfCom comes from the ProgID after a fresh load, or from GetType
                        // after a cache hit.
                        ret = (string)typeOfCom.InvokeMember("Send", System.Reflection.BindingFlags.InvokeMethod, null, transObjInfo.TransObject, args);

                        if (ret == null || ret.Length == 0)
                        {
                            errmsg = "返回值错误.";
                            Common.Log.WriteDebug(errmsg);
                            goto ERROR_STEP;
                        }

                        if (ret == MOMErrorConst.MOM_TRANS_FALSE ||
                            ret == MOMErrorConst.MOM_BLOB_FALSE ||
                            ret == MOMErrorConst.MOM_CALLAPP_FALSE)
                        {
                            errmsg = (string)typeOfCom.InvokeMember("GetException", System.Reflection.BindingFlags.InvokeMethod, null, transObjInfo.TransObject, null);
                            goto ERROR_STEP;
                        }

                        if (!MOMMessage.IsMOMMessage(ref ret))
                        {
                            errmsg = "非法的消息.";
                            Common.Log.WriteDebug("[" + errmsg + "]" + ret);
                            goto ERROR_STEP;
                        }

                        // 转换成MOMMessage对象返回
                        MOMMessage reMessage = new MOMMessage();
                        reMessage.ConstructFromXml(ret);
                        return reMessage;
                    }
                default:
                    errmsg = "无法识别的组件调用信息.";
                    Common.Log.WriteDebug(errmsg);
                    goto ERROR_STEP;
            }
            #endregion

        // This is the same failure exit as in the single-argument overload.
        ERROR_STEP:
            if (errmsg.Trim().Length == 0)
            {
                errmsg = "调用传输层协议失败.";
            }
            return MessageUtilities.CreateStandardReceipt(msg, MOMReceiptStateTag.Failed, "", "", errmsg);

        }


        /// <summary>
        /// 仅仅只写表和调用本机服务。
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public MOMMessage Send(MOMMessage msg, string momDbConStr)
        {
            // A null or empty connection string falls back to the enabled plugin of the
            // single-argument overload.
            if (string.IsNullOrEmpty(momDbConStr))
            {
                return Send(msg);
            }
            string errmsg = "";
            if (msg == null)
            {
                errmsg = "消息对象为空.";
                Common.Log.WriteDebug(errmsg);
                goto ERROR_STEP;
            }

            string ret = "";

            // The connection setting is rewritten on every call, before the local protocol sends.
            SetMOMDB_TransportDataSource(momDbConStr);

            // 创建连接MOM的DB的协议
            if (dbProtocolSrv == null)
            {
                // The local protocol is created once per SendMessage instance and reused by later
                // calls.
                dbProtocolSrv = new MOMAdaLocalProtocol(); 
            }

            // No protocol parameters are passed to the local protocol. The reply is checked the
            // same way as in the other overloads.
            ret = dbProtocolSrv.Send(msg, "");
            if (ret == null || ret.Length == 0)
            {
                errmsg = "返回值不能为空.";
                Common.Log.WriteDebug(errmsg);
                goto ERROR_STEP;
            }

            if (ret == MOMErrorConst.MOM_TRANS_FALSE ||
                ret == MOMErrorConst.MOM_BLOB_FALSE ||
                ret == MOMErrorConst.MOM_CALLAPP_FALSE)
            {
                errmsg = dbProtocolSrv.GetException();
                goto ERROR_STEP;
            }

            if (!MOMMessage.IsMOMMessage(ref ret))
            {
                errmsg = "非法的消息.";
                Common.Log.WriteDebug("[" + errmsg + "]" + ret);
                goto ERROR_STEP;
            }

            // 转换成MOMMessage对象返回
            MOMMessage reMessage = new MOMMessage();
            reMessage.ConstructFromXml(ret);
            return reMessage;

        // This is the same failure exit as in the other overloads.
        ERROR_STEP:
            if (errmsg.Trim().Length == 0)
            {
                errmsg = "调用传输层协议失败.";
            }
            return MessageUtilities.CreateStandardReceipt(msg, MOMReceiptStateTag.Failed, "", "", errmsg);

        }

        /// <summary>
        /// 设置数据连接字符串
        /// </summary>
        /// <param name="momDbConStr"></param>
        private void SetMOMDB_TransportDataSource(string momDbConStr)
        {
            // DbConStr is a static member of MOMSrvCommon, so this value, built by
            // DbUtility.BuildMOMDataSource, applies to every reader in the process, not only this
            // instance.
            SelsaRo.AIF.MOM.Common.Configuration.MOMSrvCommon.DbConStr = SelsaRo.AIF.MOM.Common.DB.DbUtility.BuildMOMDataSource(momDbConStr);
        }
    }
}
