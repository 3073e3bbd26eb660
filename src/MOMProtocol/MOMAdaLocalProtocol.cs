/*
 * Implements the plug-in interface in process: it passes the message to MOMBaseAdapter and returns
 * the reply as XML. On any exception it returns MOM_TRANS_FALSE and keeps the exception message
 * for GetException.
 */
using System;
using SelsaRo.AIF.MOM.Adapter;
using SelsaRo.AIF.MOM.Common.Error;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;

namespace SelsaRo.AIF.MOM.MOMProtocol
{
	/// <summary>
	/// 本地协议：把消息直接交给MOMBaseAdapter，写入MOMSrvCommon.DbConStr所指的消息库。
	/// </summary>
	public class MOMAdaLocalProtocol : IMOMProtocol
	{
		/// <summary>
		/// Holds only the latest failure; a later successful Send does not clear it.
		/// </summary>
		private string __sException = "";

		public string Send(MOMMessage msg, string protocolParams)
		{
			try
			{
				MOMMessage retMsg = new MOMBaseAdapter().SendMessage(msg);
				retMsg.SetValidate();
				return retMsg.ToXml();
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
