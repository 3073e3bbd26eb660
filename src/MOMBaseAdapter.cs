/*
 * Implements message sending and message-database queries directly against storage, through one
 * MsgDBHelper per instance. SendMessage checks and cleans a message and stores it by delivery mode
 * and message mode. It then hands Sync messages to an online router and returns the router's
 * result; every other mode gets a "received" receipt. Error-message queries read one set of error
 * records, stamp each record with its stored send time and sort them newest first. The lookup
 * methods probe storage with the helper's boolean flag in a fixed order, and the report queries
 * wrap the channel reports they find in a notices message. ReEnqueue rebuilds a stored failed
 * message with a new ID and a single receiver, then resends it through SendMessage.
 */
using System;
using System.Data;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;
using SelsaRo.AIF.MOM.Common;
using SelsaRo.AIF.MOM.Common.Configuration;
using SelsaRo.AIF.MOM.Engine.DAC;
using SelsaRo.AIF.MOM.Engine;

namespace SelsaRo.AIF.MOM.Adapter
{
	/// <summary>
	/// Every send, query and delete on an instance goes through the single msgDbHelper field, so
	/// all of them use the connection string in MOMSrvCommon.DbConStr.
	/// </summary>
	public class MOMBaseAdapter : IMOMAdapter, IMOMQueryService
	{
        /// <summary>
        /// Built once per adapter instance from the shared log and connection string; nothing
        /// reassigns it afterwards.
        /// </summary>
        private MsgDBHelper msgDbHelper = new MsgDBHelper(MOMSrvCommon.Log, MOMSrvCommon.DbConStr);//用于MOM Adapter直接连接MOM的MessageDB

        #region IMOMAdapter 成员

        /// <summary>
        /// Runs once, before the type is first used, so AssemblyHelper.InitForSTA has already run
        /// before any SendMessage call reaches the router.
        /// </summary>
        static MOMBaseAdapter()
        {
            AssemblyHelper.InitForSTA();
        }

        /// <summary>
        /// 发送消息，如果该消息同步方式发送，则返回结果消息，否则返回一个成功收到的回执。
        /// 
        /// 其中同步方式，从目前来看，由于性能等原因，在所有节点都只能是局域网的情况下，可以使用同步方式。
        /// 如果在跨广域网的情况下，或者目标很不明确的情况下，最好使用异步方式(点对点，或者发布订阅)。
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public MOMMessage SendMessage(MOMMessage msg)
        {
            // Receives the failure text from CleanMessage and the storage helpers, and that text
            // becomes the message of any error receipt returned.
            string sReason = "";
            // A null message is answered before the try block and without touching storage,
            // because the catch block below would itself dereference msg.
            if (msg == null)
            {
                sReason = "消息不能为空";
                MOMSrvCommon.Log.WriteDebug(sReason);
                return MessageUtilities.CreateNullReferenceErrorReceipt(MOMSrvCommon.MOMSrvConfig.IdentityName,
                    MOMSrvCommon.MOMSrvConfig.ClusterSrvName, sReason);
            }
            try
            {
                // CleanMessage takes msg by ref, so every later step works on whatever instance it
                // leaves there; on false the reason is logged and a null-reference error receipt
                // is returned instead of storing anything.
                if (!MessageUtilities.CleanMessage(ref msg, out sReason))
                {
                    MOMSrvCommon.Log.WriteDebug(sReason);
                    return MessageUtilities.CreateNullReferenceErrorReceipt(MOMSrvCommon.MOMSrvConfig.IdentityName,
                        MOMSrvCommon.MOMSrvConfig.ClusterSrvName, sReason);
                }

                //在线投递方式下，也要先记录消息，待转发完成后，删除该消息
                //20050728：为了便于信任关系中的控制，不再将消息下行到每个节点，而是直接放到消息库中
                //和原有离线方式保持一致
                //在确认离线方式下，消息可靠可,在线方式=离线+实时成功转发
                //不确认离线方式下，消息可靠性较差,在线方式=实时转发
                DeliveryMode deliMode = msg.MsgHead.MsgControls.MsgDeliveryMode;
                // Offline delivery stores every message mode; a Publish or Async message is stored
                // with the flag false and any other mode with the flag true.
                if (deliMode == DeliveryMode.Offline)
                {
                    if (msg.MsgHead.MsgControls.MessageMode == MsgMode.Publish)
                    {
                        //为了防止消息丢失，所以保存到数据库中
                        if (!msgDbHelper.AddMsgForPublish(msg, false, out sReason))
                        {
                            // A storage failure ends the send here with a ValidatedError receipt,
                            // so the message is neither routed nor acknowledged as received.
                            return MessageUtilities.CreateStandardReceipt(msg, MOMReceiptStateTag.ValidatedError,
                                MOMSrvCommon.MOMSrvConfig.IdentityName, MOMSrvCommon.MOMSrvConfig.ClusterSrvName, sReason);
                        }
                    }
                    else if (msg.MsgHead.MsgControls.MessageMode == MsgMode.Async)
                    {
                        //为了防止消息丢失，所以保存到数据库中
                        if (!msgDbHelper.AddMsgForP2P(msg, false, out sReason))
                        {
                            return MessageUtilities.CreateStandardReceipt(msg, MOMReceiptStateTag.ValidatedError,
                                MOMSrvCommon.MOMSrvConfig.IdentityName, MOMSrvCommon.MOMSrvConfig.ClusterSrvName, sReason);
                        }
                    }
                    else
                    {
                        //为了防止消息丢失，所以保存到数据库中
                        if (!msgDbHelper.AddMsgForP2P(msg, true, out sReason))
                        {
                            // Only offline messages whose mode is neither Publish nor Async (Sync,
                            // for example) reach this store, and it is the only store that passes
                            // true; such a message is still routed by the Sync branch below.
                            return MessageUtilities.CreateStandardReceipt(msg, MOMReceiptStateTag.ValidatedError,
                                MOMSrvCommon.MOMSrvConfig.IdentityName, MOMSrvCommon.MOMSrvConfig.ClusterSrvName, sReason);
                        }
                    }
                }
                else
                {
                    // Outside offline delivery only Publish and Async messages are stored, so an
                    // online Sync message goes to the router without a stored copy.
                    if (msg.MsgHead.MsgControls.MessageMode == MsgMode.Publish)
                    {
                        if (!msgDbHelper.AddMsgForPublish(msg, false, out sReason))
                        {
                            return MessageUtilities.CreateStandardReceipt(msg, MOMReceiptStateTag.ValidatedError,
                                MOMSrvCommon.MOMSrvConfig.IdentityName, MOMSrvCommon.MOMSrvConfig.ClusterSrvName, sReason);
                        }
                    }
                    else if (msg.MsgHead.MsgControls.MessageMode == MsgMode.Async)
                    {
                        if (!msgDbHelper.AddMsgForP2P(msg, false, out sReason))
                        {
                            return MessageUtilities.CreateStandardReceipt(msg, MOMReceiptStateTag.ValidatedError,
                                MOMSrvCommon.MOMSrvConfig.IdentityName, MOMSrvCommon.MOMSrvConfig.ClusterSrvName, sReason);
                        }
                    }
                }

                // Only Sync returns the routed result; Publish and Async messages are already in
                // storage and get the receipt from the else branch.
                if (msg.MsgHead.MsgControls.MessageMode == MsgMode.Sync)
                {
                    //同步方式下，通道路由
                    AssemblyHelper.CurrentAsmDir = "";  //已经初始化线程在STA

                    // A new router is made for each call, so no routing state carries over between
                    // sends.
                    MOMMessageOnLineRouter onSrvRouter = new MOMMessageOnLineRouter();

                    //消息流转
                    object tmp = null;

                    onSrvRouter.Route(msg, out tmp);
                    // The router's result comes back as an object, and the as cast turns any
                    // non-MOMMessage result into null for the caller.
                    return tmp as MOMMessage;
                }
                else
                {
                    //异步方式，返回一个成功接收的回执
                    return MessageUtilities.CreateStandardReceipt(msg,
                        MOMReceiptStateTag.ValidatedSucc, MOMSrvCommon.MOMSrvConfig.IdentityName, MOMSrvCommon.MOMSrvConfig.ClusterSrvName, "received");
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown in the try block is logged with its stack trace and the
                // message's XML (after SetValidate), then returned as a ValidatedError receipt
                // that carries the exception text.
                MOMSrvCommon.Log.WriteDebug(ex.Message + ex.StackTrace);
                msg.SetValidate();
                MOMSrvCommon.Log.WriteDebug(msg.ToXml());
                return MessageUtilities.CreateStandardReceipt(msg, MOMReceiptStateTag.ValidatedError,
                    MOMSrvCommon.MOMSrvConfig.IdentityName, MOMSrvCommon.MOMSrvConfig.ClusterSrvName, ex.Message);
            }
        }

        public MOMMessage SendMessage(MOMMessage msg, string momSrv, bool usingWebservice)
        {
            return null;
        }

        public MOMMessage SendMessage(MOMMessage msg, string momDbConStr)
        {
            return null;
        }   

        /// <summary>
        /// Only one set of error records is ever returned: the true set is read only when the false
        /// set is null or empty, and the two sets are never merged.
        /// </summary>
        public ErrorMessage[] GetErrorMessages()
        {
            //先取同步出错的消息（MsgMode为0）
            ErrorMessage[] errMsgs = msgDbHelper.GetErrorMessages(false);
            if (errMsgs == null || errMsgs.Length == 0)
            {
                //如果没有同步出错的消息，再取异步的错误消息
                errMsgs = msgDbHelper.GetErrorMessages(true);
                if (errMsgs == null || errMsgs.Length == 0)
                {
                    // A null or empty result goes back unchanged, with no send times added and no
                    // sorting.
                    return errMsgs;
                }
                else
                {
                    return AddSendDt(errMsgs);
                }
            }
            else
            {
                return AddSendDt(errMsgs);
            }
        }

        /// <summary>
        /// Stamps each error record with its send time, then sorts the array in place; a record
        /// whose send-time row is missing keeps the SendAt value it already had.
        /// </summary>
        private ErrorMessage[] AddSendDt(ErrorMessage[] ret)
        {
            //20051228:由于QueryMessageDB中没有加入关于错误消息出错时间的字段，
            //所以暂时定该值取所有出错消息的发送消息的时间
            foreach (ErrorMessage errMsg in ret)
            {
                // Modes 0 and 1 take their send time from point-to-point storage, and every other
                // mode (2, for example) takes it from publish storage.
                if (errMsg.MsgMode == 0 || errMsg.MsgMode == 1)
                {
                    DataRow dr = msgDbHelper.GetP2PErrorMsgSendTime(errMsg.MessageID);
                    if (dr != null)
                    {
                        // The first column of the returned row is parsed with DateTime.Parse, so
                        // its stored text must be in a form that method accepts.
                        errMsg.SendAt = DateTime.Parse(dr[0].ToString());
                    }
                }
                else
                {
                    DataRow dr = msgDbHelper.GetPubErrorMsgSendTime(errMsg.MessageID);
                    if (dr != null)
                    {
                        errMsg.SendAt = DateTime.Parse(dr[0].ToString());
                    }
                }
            }
            // The array is sorted in place and returned, so the caller receives the same array
            // object that was passed in.
            return SortErrorMsgs(ret);
        }

        /// <summary>
        /// Sorts in place by SendAt, newest first, using insertion sort. With times [1,3,2], i=1
        /// swaps 3 ahead of 1 to give [3,1,2]; i=2 swaps 2 ahead of 1 to give [3,2,1], then stops
        /// because 2 is not newer than 3.
        /// </summary>
        private ErrorMessage[] SortErrorMsgs(ErrorMessage[] ret)
        {
            //采用直接插入排序法，按发送时间倒序排列
            int count = ret.Length;
            ErrorMessage curErrMsg = null;
            int sentinel = 0;
            for (int i = 0; i < count; i++)
            {
                sentinel = i;
                // sentinel follows the element being inserted as it moves left; each swap moves it
                // one place, and j always stays one place to its left.
                for (int j = sentinel - 1; j >= 0 && sentinel >= 0; sentinel--, j--)
                {
                    // Only a strictly newer time causes a swap, so records with equal SendAt keep
                    // their relative order.
                    if (ret[sentinel].SendAt > ret[j].SendAt)
                    {
                        curErrMsg = ret[sentinel];
                        ret[sentinel] = ret[j];
                        ret[j] = curErrMsg;
                    }
                    else
                    {
                        // The prefix to the left is already in order, so the first neighbour that
                        // is not older ends the walk.
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// 查询某个同步消息的返回结果消息
        /// </summary>
        /// <param name="sMsgID">消息ID</param>
        /// <returns>如果存在，则为MOMMessage的XML，否则为Null</returns>
        public MOMMessage QueryReturnMessage(string sMsgID)
        {
            MOMMessage retMsg = null;
            string reason = "";
            // The false flag is tried before the true flag, and the first success is returned; if
            // both fail the result is null and the reason text is discarded.
            if (msgDbHelper.GetRetMsgForSynchronous(sMsgID, false, out retMsg, out reason))
            {
                return retMsg;
            }
            else if (msgDbHelper.GetRetMsgForSynchronous(sMsgID, true, out retMsg, out reason))
            {
                return retMsg;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 查询某个消息的运行状态
        /// </summary>
        /// <param name="sMsgID">消息ID</param>
        /// <returns>如果存在，则为MOMReportFramework的XML，否则为Null</returns>
        public MOMMessage QueryMessageWitting(string sMsgID)
        {
            //先查询当前消息是否已经完成某个消息的路由，并产生了报告
            MOMMessage retMsg = null;
            string reason = "";
            // A stored completion report is preferred, looked up with false and then true; channel
            // reports are assembled only when neither lookup finds one.
            if (msgDbHelper.GetMsgCompleteReportForAsynchronous(sMsgID, false, out retMsg, out reason))
            {
                return retMsg;
            }
            else if (msgDbHelper.GetMsgCompleteReportForAsynchronous(sMsgID, true, out retMsg, out reason))
            {
                return retMsg;
            }
            else
            {
                //再查询所有已经完成的通道路由信息
                bool fromPublishTable = false;
                bool isReceipt = false;
                // The two out flags are set once for the whole ID list, so every channel in the
                // loop is read from the same table and with the same receipt setting.
                string[] CompleteChannelIDs = msgDbHelper.GetCompleteChannelIDs(sMsgID, out fromPublishTable, out isReceipt);
                if (CompleteChannelIDs == null ||
                    CompleteChannelIDs.Length == 0)//为null表示查询出错，Length==0表示暂时没有路由到任何目标
                {
                    //查询出错
                    return null;
                }
                else
                {
                    //一次性获取所有的转发报告
                    retMsg = new MOMMessage();
                    // The report envelope is built only after channel IDs are found; its notices
                    // carry IdentityName as their source.
                    retMsg.MsgHead = RouterCommon.ConstructReportMsgHead();

                    MOMReportFramework rf = new MOMReportFramework(sMsgID, "", new MOMRouteReports());
                    retMsg.MsgBody.BodyDataType = MsgBodyDataType.MOMNotices;
                    retMsg.MsgBody.MOMNotices = new MOMServerNotices(
                        MOMSrvCommon.MOMSrvConfig.IdentityName, rf);

                    string sMsg;
                    bool Succ;
                    MOMChannelReport cr;
                    foreach (string channelID in CompleteChannelIDs)
                    {
                        // Reset for each channel, so a failed lookup never reuses the previous
                        // channel's XML.
                        sMsg = "";
                        Succ = false;
                        if (fromPublishTable)
                        {
                            //从发布表中获得
                            if (msgDbHelper.GetPubMsgChannelReport(sMsgID,
                                channelID, isReceipt, out sMsg, out reason))
                            {
                                Succ = true;
                            }
                        }
                        else
                        {
                            //从点对点表中获得
                            if (msgDbHelper.GetP2PMsgChannelReport(sMsgID,
                                channelID, isReceipt, out sMsg, out reason))
                            {
                                Succ = true;
                            }
                        }
                        if (Succ)
                        {
                            cr = new MOMChannelReport();
                            // The channel XML is parsed with namespaces first and without them
                            // second, and a channel whose XML fails both parses is left out, so
                            // the result can hold fewer reports than channel IDs.
                            if (cr.ConstructFromXml(sMsg))
                            {
                                rf.RouteReports.Add(cr);
                            }
                            else
                            {
                                if (cr.ConstructFromXmlWithoutNs(sMsg))
                                {
                                    rf.RouteReports.Add(cr);
                                }
                            }
                        }
                    }
                    // Returned even when no channel report could be read or parsed, in which case
                    // it holds an empty report list.
                    return retMsg;
                }
            }
        }

        /// <summary>
        /// 根据目标节点信息查询某个消息的运行状态
        /// </summary>
        /// <param name="sMsgID">消息ID</param>
        /// <returns>如果存在，则为MOMReportFramework的XML，否则为Null</returns>
        public MOMMessage QueryMessageWittingByTargetInfo(string sMsgID, 
            MessageReceiver receiveInfo)
        {
            //先查询当前消息是否已经完成某个消息的路由，并产生了报告
            MOMMessage retMsg = new MOMMessage();
            // The envelope is built before any lookup but returned only on a hit; unlike
            // QueryMessageWitting, its notices carry ClusterSrvName.
            retMsg.MsgHead = RouterCommon.ConstructReportMsgHead();
            MOMReportFramework rf = new MOMReportFramework(sMsgID, "", new MOMRouteReports());
            retMsg.MsgBody.BodyDataType = MsgBodyDataType.MOMNotices;
            retMsg.MsgBody.MOMNotices = new MOMServerNotices(
                MOMSrvCommon.MOMSrvConfig.ClusterSrvName, rf);
            
            string reason = "";
            string channelReport = "";
            bool isSuccess = false;
            // Four lookups run in order: point-to-point false, publish false, point-to-point true,
            // publish true, and the first success wins. A null ApplicationTag or MsgType is sent
            // as an empty string, while EntityTag and ApplicationType are read directly.
            if (msgDbHelper.GetP2PMsgChannelReportByTargetInfos(sMsgID,
                receiveInfo.EntityTag.IBNodeName, receiveInfo.ApplicationType.IBNodeName
                , receiveInfo.ApplicationTag == null ? "" : receiveInfo.ApplicationTag.IBNodeName
                , receiveInfo.MsgType == null ? "" : receiveInfo.MsgType.Value
                , false, out channelReport, out reason))
            {
                isSuccess = true; 
            }
            else if (msgDbHelper.GetPubMsgChannelReportByTargetInfos(sMsgID,
                receiveInfo.EntityTag.IBNodeName, receiveInfo.ApplicationType.IBNodeName
                , receiveInfo.ApplicationTag == null ? "" : receiveInfo.ApplicationTag.IBNodeName
                , receiveInfo.MsgType == null ? "" : receiveInfo.MsgType.Value
                , false, out channelReport, out reason))
            {
                isSuccess = true;
            }
            else if (msgDbHelper.GetP2PMsgChannelReportByTargetInfos(sMsgID,
                receiveInfo.EntityTag.IBNodeName, receiveInfo.ApplicationType.IBNodeName
                , receiveInfo.ApplicationTag == null ? "" : receiveInfo.ApplicationTag.IBNodeName
                , receiveInfo.MsgType == null ? "" : receiveInfo.MsgType.Value
                , true, out channelReport, out reason))
            {
                isSuccess = true;
            }
            else if (msgDbHelper.GetPubMsgChannelReportByTargetInfos(sMsgID,
                receiveInfo.EntityTag.IBNodeName, receiveInfo.ApplicationType.IBNodeName
                , receiveInfo.ApplicationTag == null ? "" : receiveInfo.ApplicationTag.IBNodeName
                , receiveInfo.MsgType == null ? "" : receiveInfo.MsgType.Value
                , true, out channelReport, out reason))
            {
                isSuccess = true;
            }
            if (isSuccess)
            {
                MOMChannelReport cr = new MOMChannelReport();
                // The same two-step parse is used here; if both parses fail, the envelope is still
                // returned with no route report in it.
                if (cr.ConstructFromXml(channelReport))
                {
                    rf.RouteReports.Add(cr);
                }
                else
                {
                    if (cr.ConstructFromXmlWithoutNs(channelReport))
                    {
                        rf.RouteReports.Add(cr);
                    }
                }
                return retMsg;
            }
            else
            {
                // Null means none of the four lookups found a report for this target.
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the failed message for a single receiver made from the error record's fields,
        /// gives it a new ID and sends it again; true means the send was accepted.
        /// </summary>
        public bool ReEnqueue(ErrorMessage errorMsg)
        {
            //下次将尝试重新发送的目标节点
            MessageReceiver nextReceiver = null;
            // The MessageReceiver constructor is chosen by which of AppTag and MsgType are
            // non-empty, so an empty string is treated the same as null.
            if (errorMsg.Receiver.AppTag == null ||
                errorMsg.Receiver.AppTag.Length == 0)
            {
                if (errorMsg.Receiver.MsgType == null ||
                    errorMsg.Receiver.MsgType.Length == 0)
                {
                    nextReceiver = new MessageReceiver(
                        errorMsg.Receiver.EntityTag,
                        errorMsg.Receiver.AppType);
                }
                else
                {
                    nextReceiver = new MessageReceiver(
                        errorMsg.Receiver.EntityTag,
                        errorMsg.Receiver.AppType,
                        errorMsg.Receiver.MsgType);
                }
            }
            else
            {
                if (errorMsg.Receiver.MsgType == null ||
                    errorMsg.Receiver.MsgType.Length == 0)
                {
                    nextReceiver = new MessageReceiver(
                        errorMsg.Receiver.EntityTag,
                        errorMsg.Receiver.AppType);
                    // When AppTag is set but MsgType is empty, no constructor is used for the tag;
                    // it is attached afterwards as an IBNode named "applicationTag".
                    nextReceiver.ApplicationTag = 
                        new IBNode("applicationTag", errorMsg.Receiver.AppTag);
                }
                else
                {
                    nextReceiver = new MessageReceiver(
                        errorMsg.Receiver.EntityTag,
                        errorMsg.Receiver.AppType,
                        errorMsg.Receiver.MsgType,
                        errorMsg.Receiver.AppTag);
                }
            }

            //首先查询消息内容是否存在
            MOMMessage msgToEnqueue = null;
            string reason = "";
            // Mode 2 reads publish storage; every other mode reads point-to-point storage, with
            // the flag true tried before false.
            if (errorMsg.MsgMode == 2)
            {
                msgToEnqueue = msgDbHelper.GetPubMsg(errorMsg.MessageID, true, out reason);
                if (msgToEnqueue == null)
                {
                    msgToEnqueue = msgDbHelper.GetPubMsg(errorMsg.MessageID, false, out reason);
                    if (msgToEnqueue == null)
                    {
                        // If the stored message cannot be found under either flag, nothing is sent
                        // and the method returns false.
                        return false;
                    }
                }
            }
            else
            {
                msgToEnqueue = msgDbHelper.GetP2PMsg(errorMsg.MessageID, true, out reason);
                if (msgToEnqueue == null)
                {
                    msgToEnqueue = msgDbHelper.GetP2PMsg(errorMsg.MessageID, false, out reason);
                    if (msgToEnqueue == null)
                    {
                        return false;
                    }
                }
            }
            //修改消息ID，以免和原有消息ID产生冲突
            string newMsgID = MessageUtilities.CreateMessageID();

            string msgType = msgToEnqueue.MsgHead.MsgProperties.MsgType;
            // The properties object is replaced with one built from only the new ID and the old
            // message type.
            msgToEnqueue.MsgHead.MsgProperties = new MessageProperties(newMsgID, msgType);
            //如果传输的是发布消息，则改为异步消息
            if (msgToEnqueue.MsgHead.MsgControls.MessageMode == MsgMode.Publish)
            {
                // A Publish message is resent as Async, so SendMessage stores it as point-to-point
                // for the single target receiver.
                msgToEnqueue.MsgHead.MsgControls.MessageMode = MsgMode.Async;
            }

            //修改原投递目标节点为新的目标节点
            MessageRPC curRPC = msgToEnqueue.MsgHead.MsgCourses.CurrentRPC;
            // The current RPC's receivers are replaced by the one rebuilt receiver, and
            // SetValidate is called before the message is sent.
            curRPC.MsgReceivers = new MessageReceivers(nextReceiver);
            msgToEnqueue.SetValidate();

            // Goes through this class's own SendMessage, so the same cleaning, storage and routing
            // rules apply to the resend.
            MOMMessage retMsg = this.SendMessage(msgToEnqueue);
            // A notices reply counts as success only when it is a Receipt whose state is
            // ValidatedSucc.
            if (retMsg.MsgBody.BodyDataType == MsgBodyDataType.MOMNotices)
            {
                if (retMsg.MsgBody.MOMNotices.NoticeType == MOMNoticeType.Receipt &&
                    retMsg.MsgBody.MOMNotices.MOMReceipt.ReceiptState.ReceiptStateTag == MOMReceiptStateTag.ValidatedSucc)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else if (retMsg.MsgBody.BodyDataType == MsgBodyDataType.XmlData)
            {
                // An XmlData reply is read as an application receipt; only type E is checked for
                // ValidatedSucc.
                MOMAppReceipt appReceipt = new MOMAppReceipt();
                if (appReceipt.ConstructFromXmlWithoutNs(retMsg.MsgBody.MessageBodyData))
                {
                    if (appReceipt.ReceiptType == AppReceiptType.E)
                    {
                        if (appReceipt.ReceiptState.ReceiptStateTag ==
                            MOMReceiptStateTag.ValidatedSucc)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        //20051229:应用回执为非E类型，依然表示错误消息发送成功
                        return true;
                    }
                }
                else
                {
                    //20060802:当一个客户端发回的回执形如:"true"
                    return true;
                }
            }
            else
            {
                // Any other body type counts as a failed resend.
                return false;
            }
        }
        /// <summary>
        /// Returns an empty string on success, or the helper's reason text on failure. Mode 0
        /// deletes by message ID only, while modes 1 and 2 also match the receiver fields. Any
        /// other mode deletes nothing and also returns an empty string.
        /// </summary>
        public string DeleteErrorMessage(ErrorMessage errorMsg)
        {
            string reason = "";
            if (errorMsg.MsgMode == 0)
            {
                if (!msgDbHelper.DeleteSyncErrorMsg(errorMsg.MessageID, out reason))
                {
                    return reason;
                }
                else
                {
                    return "";
                }
            }
            else if (errorMsg.MsgMode == 1)
            {
                if (!msgDbHelper.DeleteAsyncErrorMsg(errorMsg.MessageID, errorMsg.Receiver.EntityTag,
                    errorMsg.Receiver.AppType, errorMsg.Receiver.AppTag, errorMsg.Receiver.MsgType, out reason))
                {
                    return reason;
                }
                else
                {
                    return "";
                }
            }
            else if (errorMsg.MsgMode == 2)
            {
                if (!msgDbHelper.DeletePubErrorMsg(errorMsg.MessageID, errorMsg.Receiver.EntityTag,
                    errorMsg.Receiver.AppType, errorMsg.Receiver.AppTag, errorMsg.Receiver.MsgType, out reason))
                {
                    return reason;
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Four lookups run in order: point-to-point false, publish false, point-to-point true,
        /// publish true. The first hit is returned, or null if all four miss.
        /// </summary>
        public MOMMessage GetMessage(string sMsgID)
        {
            string reason = "";
            MOMMessage retMsg = msgDbHelper.GetP2PMsg(sMsgID, false, out reason);
            if (retMsg == null)
            {
                retMsg = msgDbHelper.GetPubMsg(sMsgID, false, out reason);
                if (retMsg == null)
                {
                    retMsg = msgDbHelper.GetP2PMsg(sMsgID, true, out reason);
                    if (retMsg == null)
                    {
                        retMsg = msgDbHelper.GetPubMsg(sMsgID, true, out reason);
                    }
                }
            }
            return retMsg;
        }

        /// <summary>
        /// Uses the error record's mode to choose the table: modes 0 and 1 read point-to-point
        /// storage and every other mode reads publish storage, each trying false before true
        /// (ReEnqueue tries true first).
        /// </summary>
        public MOMMessage GetMessage(ErrorMessage errMsg)
        {
            string reason = "";
            MOMMessage retMsg;
            if (errMsg.MsgMode == 0 ||
                errMsg.MsgMode == 1)
            {
                retMsg = msgDbHelper.GetP2PMsg(errMsg.MessageID, false, out reason);
                if (retMsg == null)
                {
                    retMsg = msgDbHelper.GetP2PMsg(errMsg.MessageID, true, out reason);
                }
                return retMsg;
            }
            else
            {
                retMsg = msgDbHelper.GetPubMsg(errMsg.MessageID, false, out reason);
                if (retMsg == null)
                {
                    retMsg = msgDbHelper.GetPubMsg(errMsg.MessageID, true, out reason);
                }
                return retMsg;
            }
        }
        #endregion
    }
}
