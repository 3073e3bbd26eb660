/*
 * Holds one cached transport component together with its protocol parameters XML. It can rewrite
 * the URL parameter in that XML so the component targets a chosen server.
 */
using System;
using System.Xml;

namespace SelsaRo.AIF.MOM.Adapter
{
    public class TransportObjectInfo
    {
        /// <summary>
        /// This is the loaded .NET or COM transport object. SendMessage tells the two kinds apart
        /// by whether the object implements IMOMProtocol.
        /// </summary>
        public object TransObject;

        /// <summary>
        /// The value starts as an XML declaration only. The caller appends the momEndPointProtocol
        /// element, which becomes the document root.
        /// </summary>
        public string ProtocolParams =
                            "<?xml version=\"1.0\" encoding=\"utf-8\" ?>";

        /// <summary>
        /// The URL is rewritten only when momSrv is non-empty and the root's name attribute is
        /// Remoting or WebService. Any exception is swallowed, and because ProtocolParams is
        /// assigned last, it stays unchanged.
        /// </summary>
        public void ModifyRemotingAndWebserviceServerAddress(string momSrv)
        {
            try
            {
                if (string.IsNullOrEmpty(momSrv))
                {
                    return;
                }
                XmlDocument doc = new XmlDocument();
                // Setting XmlResolver to null keeps LoadXml from resolving external resources.
                doc.XmlResolver = null;
                doc.LoadXml(ProtocolParams);
                if (doc.DocumentElement != null)
                {
                    if (doc.DocumentElement.Attributes["name"].Value != "Remoting" &&
                        doc.DocumentElement.Attributes["name"].Value != "WebService")
                    {
                        return;
                    }
                    XmlNodeList runtimeParameters = doc.DocumentElement.SelectNodes("runtimeParameters/param");
                    if (runtimeParameters != null && runtimeParameters.Count > 0)
                    {
                        foreach (XmlNode node in runtimeParameters)
                        {
                            // Only the first param whose name is URL, in any letter case, is
                            // changed. An empty value ends the search without a change.
                            if (node.Attributes["name"].Value.ToUpper() == "URL")
                            {
                                string urlValue = node.Attributes["value"].Value;
                                if (string.IsNullOrEmpty(urlValue))
                                {
                                    break;
                                }
                                string strtmp = SelsaRo.AIF.MOM.Common.StringUitity.GetSubString("%", "%", urlValue);
                                if (!string.IsNullOrEmpty(strtmp))
                                {
                                    urlValue = urlValue.Replace("%" + strtmp + "%", momSrv);
                                }
                                else
                                {
                                    UriBuilder u = new UriBuilder(urlValue);
                                    u.Host = momSrv;
                                    urlValue = u.Uri.AbsoluteUri;
                                }
                                node.Attributes["value"].Value = urlValue;
                                // The whole document, now holding the new URL and still including
                                // its declaration, replaces ProtocolParams.
                                ProtocolParams = doc.OuterXml;
                                break;
                            }
                        }
                        
                    }
                }
            }
            catch
            {}
        }
    }
}
