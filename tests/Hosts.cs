using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace SelsaRo.AIF.MOM.Tests
{
	/// <summary>
	/// The programs as a user starts them, in the folder of a fresh message DB: the MOM server
	/// stand-in (port 8090, as MOMAdapter.xml names it), the Remoting host (8085) and the Web
	/// Service host (8080, as momQueryServer names it).
	/// </summary>
	public class Hosts : IDisposable
	{
		public const int RemotingPort = 8085;
		public readonly TestDB DB = new TestDB();
		private readonly List<Process> processes = new List<Process>();
		private static readonly string Out = AppDomain.CurrentDomain.BaseDirectory;

		public Hosts()
		{
			Start("mono", Path.Combine(Out, "MOMServerStub.exe"));
			Start("mono", Path.Combine(Out, "MOMRemotingHost.exe") + " " + RemotingPort);
			Start("bash", WebStart).WaitForExit();
			WaitForPort(8090);
			WaitForPort(RemotingPort);
		}

		private static readonly string WebStart = Path.Combine(Out, "..", "src", "Web", "start.sh");

		private Process Start(string file, string args)
		{
			ProcessStartInfo info = new ProcessStartInfo(file, args);
			info.WorkingDirectory = DB.Folder;
			info.UseShellExecute = false;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			Process process = Process.Start(info);
			processes.Add(process);
			return process;
		}

		private static void WaitForPort(int port)
		{
			for (int i = 0; i < 300; i++)
			{
				try
				{
					using (new TcpClient("localhost", port))
						return;
				}
				catch (SocketException)
				{
					Thread.Sleep(200);
				}
			}
			throw new TimeoutException("nothing listens on port " + port);
		}

		public void Dispose()
		{
			foreach (Process process in processes)
				if (!process.HasExited)
					process.Kill();
			Start("bash", WebStart + " stop").WaitForExit();
		}
	}

	[CollectionDefinition("hosts")]
	public class HostsCollection : ICollectionFixture<Hosts>
	{
	}
}
