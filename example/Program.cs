using System;
using System.IO;
using SelsaRo.AIF.MOM.Adapter;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;

// Sends the message file given through MOMAdapter and prints the answer.
// Example.exe <message file>                        the enabled plug-in of MOMAdapter.xml
// Example.exe <message file> <server> [WebService]  a MOM server, over Remoting or Web Service
// Example.exe <message file> <connection string>    straight into that message DB
public class Example
{
	public static void Main(string[] args)
	{
		MOMMessage msg = new MOMMessage();
		msg.ConstructFromXml(File.ReadAllText(args[0]));
		MOMAdapter adapter = new MOMAdapter();
		MOMMessage answer;
		if (args.Length == 1)
			answer = adapter.SendMessage(msg);
		else if (args[1].Contains("="))
			answer = adapter.SendMessage(msg, args[1]);
		else
			answer = adapter.SendMessage(msg, args[1], args.Length > 2 && args[2] == "WebService");
		Console.WriteLine(answer.ToXml());
	}
}
