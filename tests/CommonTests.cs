/*
 * Checks the static settings of the adapter's Common class: the plugin path, the query server's
 * protocol and name, TransportObjectInfo's URL rewriting and the debug log. ConfigDOM is one
 * document shared by the whole test run, so tests that edit it put the shipped values back in
 * finally blocks. Behaviour at first use is checked in a fresh AppDomain, whose statics are not
 * yet loaded.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using SelsaRo.AIF.MOM.Adapter;
using SelsaRo.AIF.MOM.Common;
using Xunit;
using AdapterCommon = SelsaRo.AIF.MOM.Adapter.Common;

namespace SelsaRo.AIF.MOM.Tests
{
	public class CommonTests
	{
		/// <summary>
		/// The trailing '/' is trimmed so that the install folder, a backslash and the configured
		/// path add up to what Common builds.
		/// </summary>
		private static readonly string InstallDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');

		[Fact]
		public void ShippedSettings_GiveThePluginPathAndQueryServer()
		{
			Assert.Equal(InstallDir + @"\.", AdapterCommon.TransPluginFilePath);
			Assert.Equal(CommunicationType.WebService, AdapterCommon.MOMQuerySrvComProtocol);
			Assert.Equal("localhost:8080", AdapterCommon.MOMQueryServerName);
		}

		[Fact]
		public void PluginPath_FollowsItsMode()
		{
			XmlElement plugins = (XmlElement)AdapterCommon.ConfigDOM.SelectSingleNode("//transmissionPlugins");
			try
			{
				plugins.SetAttribute("mode", "absolute");
				plugins.SetAttribute("path", "/opt/plugins");
				Assert.Equal("/opt/plugins", AdapterCommon.GetTransPluginFilePath());
				plugins.SetAttribute("mode", "other");
				// Any mode other than absolute joins the path to the install folder with a
				// backslash, as relative does; with no mode at all the path is null.
				Assert.Equal(InstallDir + @"\/opt/plugins", AdapterCommon.GetTransPluginFilePath());
				plugins.RemoveAttribute("mode");
				Assert.Null(AdapterCommon.GetTransPluginFilePath());
			}
			finally
			{
				plugins.SetAttribute("mode", "relative");
				plugins.SetAttribute("path", ".");
			}
		}

		[Fact]
		public void QueryServerSettings_MapTheTypeAndDefaultTheName()
		{
			XmlElement server = (XmlElement)AdapterCommon.ConfigDOM.SelectSingleNode("//momQueryServer/server");
			XmlElement protocol = (XmlElement)server.SelectSingleNode("communicationProtocol");
			try
			{
				protocol.SetAttribute("type", "DotNETRemotting");
				// The protocol is cached, so it is read again after each attribute change.
				AdapterCommon.InitMOMQueryServerInfo();
				Assert.Equal(CommunicationType.DotNETRemotting, AdapterCommon.MOMQuerySrvComProtocol);
				protocol.SetAttribute("type", "COM+");
				AdapterCommon.InitMOMQueryServerInfo();
				Assert.Equal(CommunicationType.ComPlus, AdapterCommon.MOMQuerySrvComProtocol);
				// With no type the protocol reads as ComPlus, and with no server name the name
				// becomes localhost.
				protocol.RemoveAttribute("type");
				server.RemoveAttribute("name");
				AdapterCommon.InitMOMQueryServerInfo();
				Assert.Equal(CommunicationType.ComPlus, AdapterCommon.MOMQuerySrvComProtocol);
				Assert.Equal("localhost", AdapterCommon.MOMQueryServerName);
			}
			finally
			{
				protocol.SetAttribute("type", "WebService");
				server.SetAttribute("name", "localhost:8080");
				AdapterCommon.InitMOMQueryServerInfo();
			}
		}

		[Fact]
		public void QueryServerName_SetBeforeTheFirstRead_IsKept()
		{
			// The name set here must survive Common's first load of its settings, and only a fresh
			// domain makes sure that load has not happened yet.
			Assert.Equal("momhost:9000", InFreshDomain(SetThenRead));
		}

		[Fact]
		public void ConfigDOM_ReadByManyThreadsAtFirstUse_IsLoadedForEach()
		{
			// The result counts readers that saw a document without the query server node, so zero
			// means every thread got the loaded settings.
			Assert.Equal(0, InFreshDomain(ReadFromManyThreads));
		}

		private static object InFreshDomain(CrossAppDomainDelegate call)
		{
			AppDomain fresh = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				fresh.DoCallBack(call);
				// The delegate runs inside the other domain, so its result comes back through that
				// domain's data slot.
				return fresh.GetData("result");
			}
			finally
			{
				AppDomain.Unload(fresh);
			}
		}

		private static void SetThenRead()
		{
			AdapterCommon.MOMQueryServerName = "momhost:9000";
			AppDomain.CurrentDomain.SetData("result", AdapterCommon.MOMQueryServerName);
		}

		private static void ReadFromManyThreads()
		{
			int unloaded = 0;
			Barrier start = new Barrier(8);
			Thread[] readers = new Thread[8];
			for (int i = 0; i < readers.Length; i++)
			{
				readers[i] = new Thread(() =>
				{
					// All eight threads wait here and are released together, so their first reads
					// of ConfigDOM overlap.
					start.SignalAndWait();
					if (AdapterCommon.ConfigDOM.SelectSingleNode("//momQueryServer") == null)
						Interlocked.Increment(ref unloaded);
				});
				readers[i].Start();
			}
			foreach (Thread reader in readers)
				reader.Join();
			AppDomain.CurrentDomain.SetData("result", unloaded);
		}

		[Fact]
		public void ServerAddress_GoesIntoRemotingAndWebServiceURLs()
		{
			// The Remoting URL's placeholder and the WebService URL's host both become the given
			// server, while a Local entry keeps its URL.
			Assert.Equal("http://momhost:8090/x", Modify("Remoting", "http://%MOMServer%:8090/x"));
			Assert.Equal("http://momhost:8090/x", Modify("WebService", "http://old:8090/x"));
			Assert.Equal("http://old:8090/x", Modify("Local", "http://old:8090/x"));
		}

		private static string Modify(string name, string url)
		{
			TransportObjectInfo info = new TransportObjectInfo();
			info.ProtocolParams += "<momEndPointProtocol name=\"" + name + "\"><runtimeParameters><param name=\"URL\" value=\""
				+ url + "\" /></runtimeParameters></momEndPointProtocol>";
			info.ModifyRemotingAndWebserviceServerAddress("momhost");
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(info.ProtocolParams);
			return ((XmlElement)doc.SelectSingleNode("//param")).GetAttribute("value");
		}

		[Fact]
		public void WriteDebug_AppendsTimeStampedLines()
		{
			string line = "test line " + Guid.NewGuid();
			AdapterCommon.Log.WriteDebug(line);
			string log = File.ReadAllText(Path.Combine(InstallDir, "UFMOMCF", "MOMAdapter", "MOMAdapter.log"));
			// Each line holds a time stamp down to milliseconds, then the MOMAdapter tag, then the
			// text.
			Assert.Matches(@"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} \[MOMAdapter\] " + line, log);
		}
	}
}
