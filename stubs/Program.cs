// Stand-in for the MOM server's receiving end of the Remoting and WebService transmission
// plug-ins: listens on the loopback URL it is given (default http://localhost:8090/MOMServer/),
// hands each posted message to MOMBaseAdapter.SendMessage on the message DB of
// UFMOMCF\MOMServer.xml and answers the resulting message's XML.
using System;
using System.IO;
using System.Net;
using System.Text;
using SelsaRo.AIF.MOM.Adapter;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;

namespace SelsaRo.AIF.MOM.Stubs
{
	public class MOMServerStub
	{
		public static void Main(string[] args)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://localhost:8090/MOMServer/");
			listener.Start();
			Console.WriteLine("MOM server stand-in on " + string.Join(" ", listener.Prefixes));
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string sAnswer;
				using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				{
					MOMMessage msg = new MOMMessage();
					sAnswer = msg.ConstructFromXml(reader.ReadToEnd()) ? new MOMBaseAdapter().SendMessage(msg).ToXml() : "非法的消息.";
				}
				byte[] body = Encoding.UTF8.GetBytes(sAnswer);
				context.Response.ContentType = "text/xml; charset=utf-8";
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}
	}
}
