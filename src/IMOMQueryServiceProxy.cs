using SelsaRo.AIF.MOM.Common;



namespace SelsaRo.AIF.MOM.Adapter
{
    /// <summary>
    /// 定义消息查询服务器操作
    /// </summary>
    public interface IMOMQueryServiceProxy
    {
        /// <summary>
        /// 获取当前局点的所有处理异常的消息
        /// </summary>
        /// <returns>出错消息</returns>
        ErrorMessage[] GetErrorMessages();


        /// <summary>
        /// 查找应答消息
        /// </summary>
        /// <param name="sMsgID">请求消息ID</param>
        string QueryReturnMessage(string sMsgID);

        /// <summary>
        /// 查找等待消息
        /// </summary>
        /// <param name="sMsgID">消息ID</param>
        string QueryMessageWitting(string sMsgID);

        /// <summary>
        /// 通过接收信息条件（接收实体标识，接收应用类型，接收应用标识，消息类型）查找等待消息。
        /// </summary>
        /// <param name="sMsgID">消息ID</param>
        /// <param name="sTargetEntityTag">目标实体标识</param>
        /// <param name="sTargetAppType">目标应用类型</param>
        /// <param name="sTargetAppTag">目标应用标识</param>
        /// <param name="sTargetMsgType">目标消息类型</param>
        string QueryMessageWittingByTargetInfo(string sMsgID, string sTargetEntityTag,
            string sTargetAppType, string sTargetAppTag, string sTargetMsgType);      

        /// <summary>
        /// 重队指定的错误消息。
        /// </summary>
        /// <param name="errorMsg">出错消息体</param>
        /// <returns>重队是否成功</returns>
        bool ReEnqueue(ErrorMessage errorMsg);

        /// <summary>
        /// 删除指定数据库中阻塞队列中的消息。
        /// </summary>
        /// <param name="errorMsg">错误消息</param>
        /// <returns>如果删除出错，则返回错误信息，否则返回空</returns>
        string DeleteErrorMessage(ErrorMessage errorMsg);

        /// <summary>
        /// 根据MsgID和MOMURL读取消息。
        /// </summary>
        /// <param name="sMsgID">消息ID</param>
        /// <returns>以字符串格式返回的消息</returns>
        string GetMessage(string sMsgID);

        /// <summary>
        /// 根据MsgID和MOMURL读取消息。
        /// </summary>
        /// <param name="errMsg">错误消息定义</param>
        /// <returns>字符创形式的消息体</returns>
        string  GetMessage(ErrorMessage errMsg);
    }
}
