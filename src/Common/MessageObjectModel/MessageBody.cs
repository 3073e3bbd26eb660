/*
 * Describes message bodies: either application XML carried as a string, or a server notice that is
 * a receipt or a route report. BodyDataType tells a reader which member to look at, and NoticeType
 * likewise picks between MOMReceipt and MOMReport. The two notice constructors set that tag
 * themselves, so it matches the member they fill. Channel reports and application receipts can be
 * read from XML with or without the message namespace, and each read copies fields into the
 * existing object only when parsing succeeds.
 */
using System.Collections.Generic;

namespace SelsaRo.AIF.MOM.Common.MessageObjectModel
{
	/// <summary>
	/// 消息体：应用数据（XmlData）或MOM服务器通知（MOMNotices）
	/// </summary>
	public class MessageBody
	{
		public MsgBodyDataType BodyDataType;
		public string MessageBodyData;
		public MOMServerNotices MOMNotices;
	}

	public enum MsgBodyDataType
	{
		XmlData,
		MOMNotices
	}

	public enum MOMNoticeType
	{
		Receipt,
		Report
	}

	/// <summary>
	/// MOM服务器通知：回执或路由报告
	/// </summary>
	public class MOMServerNotices
	{
		public string ServerName;
		public MOMNoticeType NoticeType;
		public MOMReceipt MOMReceipt;
		public MOMReportFramework MOMReport;

		/// <summary>
		/// XmlSerializer needs a parameterless constructor to build these objects when reading
		/// messages.
		/// </summary>
		public MOMServerNotices() { }

		public MOMServerNotices(string serverName, MOMReceipt receipt)
		{
			ServerName = serverName;
			NoticeType = MOMNoticeType.Receipt;
			MOMReceipt = receipt;
		}

		public MOMServerNotices(string serverName, MOMReportFramework report)
		{
			ServerName = serverName;
			NoticeType = MOMNoticeType.Report;
			MOMReport = report;
		}
	}

	/// <summary>
	/// MOM回执：所回执的消息ID、集群服务器名称与回执状态
	/// </summary>
	public class MOMReceipt
	{
		public string MsgID;
		public string ClusterSrvName;
		public MOMReceiptState ReceiptState;
	}

	/// <summary>
	/// 回执状态与原因
	/// </summary>
	public class MOMReceiptState
	{
		public MOMReceiptStateTag ReceiptStateTag;
		public string Reason;
	}

	/// <summary>
	/// 消息的路由报告：各通道的报告
	/// </summary>
	public class MOMReportFramework
	{
		public string MsgID;
		public string Description;
		public MOMRouteReports RouteReports;

		public MOMReportFramework() { }

		public MOMReportFramework(string msgID, string description, MOMRouteReports routeReports)
		{
			MsgID = msgID;
			Description = description;
			RouteReports = routeReports;
		}
	}

	/// <summary>
	/// Deriving from List lets XmlSerializer write the reports as a repeated sequence of elements.
	/// </summary>
	public class MOMRouteReports : List<MOMChannelReport>
	{
	}

	/// <summary>
	/// 一个通道的路由报告
	/// </summary>
	public class MOMChannelReport
	{
		public string ChannelID;
		public MOMReceiptState ReportState;

		public bool ConstructFromXml(string sXml)
		{
			return CopyFrom(MessageXml.Read(typeof(MOMChannelReport), sXml, MOMMessage.XmlNamespace) as MOMChannelReport);
		}

		/// <summary>
		/// For report text stored or returned without the message namespace; the namespaced variant
		/// above rejects such text and returns false.
		/// </summary>
		public bool ConstructFromXmlWithoutNs(string sXml)
		{
			return CopyFrom(MessageXml.Read(typeof(MOMChannelReport), sXml, null) as MOMChannelReport);
		}

		private bool CopyFrom(MOMChannelReport report)
		{
			if (report == null)
			{
				return false;
			}
			ChannelID = report.ChannelID;
			ReportState = report.ReportState;
			return true;
		}
	}

	/// <summary>
	/// 应用回执的类型：R 收到，E 执行结果
	/// </summary>
	public enum AppReceiptType
	{
		R,
		E
	}

	/// <summary>
	/// 目标应用返回的回执
	/// </summary>
	public class MOMAppReceipt
	{
		public AppReceiptType ReceiptType;
		public MOMReceiptState ReceiptState;

		public bool ConstructFromXmlWithoutNs(string sXml)
		{
			MOMAppReceipt receipt = MessageXml.Read(typeof(MOMAppReceipt), sXml, null) as MOMAppReceipt;
			if (receipt == null)
			{
				return false;
			}
			ReceiptType = receipt.ReceiptType;
			ReceiptState = receipt.ReceiptState;
			return true;
		}
	}
}
