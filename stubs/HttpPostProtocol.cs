// Stand-in for the Remoting and WebService transmission plug-ins, which carry a message to a MOM
// server. This one posts the message XML to the URL of its protocol parameters and returns the
// answer; on failure it returns MOMErrorConst.MOM_TRANS_FALSE and GetException tells why.
using System;
using System.Net;
using System.Text;
using System.Xml;
using SelsaRo.AIF.MOM.Common.Error;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;
using SelsaRo.AIF.MOM.MOMProtocol;

namespace SelsaRo.AIF.MOM.Stubs
{
	public class HttpPostProtocol : IMOMProtocol
	{
		private string __sException = "";

		public string Send(MOMMessage msg, string protocolParams)
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(protocolParams);
				XmlElement url = (XmlElement)doc.SelectSingleNode("//runtimeParameters/param[@name='URL']");
				using (WebClient client = new WebClient())
				{
					client.Encoding = Encoding.UTF8;
					return client.UploadString(url.GetAttribute("value"), msg.ToXml());
				}
			}
			catch (Exception ex)
			{
				__sException = ex.Message;
				return MOMErrorConst.MOM_TRANS_FALSE;
			}
		}

		public string GetException()
		{
			return __sException;
		}
	}
}
