/*
 * SingleCall gives each incoming call a new MOMQueryService instance, so no state carries between
 * calls; a missing or non-numeric port argument throws before anything is registered.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;

namespace SelsaRo.AIF.MOM.Adapter
{
	/// <summary>
	/// 消息查询服务的.NET Remoting宿主：在给定端口注册TcpChannel，
	/// 把MOMQueryService注册为MOMQueryService.rem，然后等待。
	/// 用法：MOMRemotingHost.exe 端口
	/// </summary>
	public class RemotingHost
	{
		public static void Main(string[] args)
		{
			ChannelServices.RegisterChannel(new TcpChannel(int.Parse(args[0])), false);
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(MOMQueryService), "MOMQueryService.rem", WellKnownObjectMode.SingleCall);
			Console.WriteLine("MOMQueryService.rem on tcp port " + args[0]);
			// Main must not return, or the channel stops listening.
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
