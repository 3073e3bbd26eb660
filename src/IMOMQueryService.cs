using SelsaRo.AIF.MOM.Common;
using SelsaRo.AIF.MOM.Common.MessageObjectModel;

namespace SelsaRo.AIF.MOM.Adapter
{
    /// <summary>
    /// 定义消息查询服务器操作
    /// </summary>
    public interface IMOMQueryService
    {
        /// <summary>
        /// 获取当前局点所有处理异常的消息
        /// </summary>
        /// <returns>出错消息</returns>
        ErrorMessage[] GetErrorMessages();


        /// <summary>
        /// 查找应答消息
        /// </summary>
        /// <param name="sMsgID">请求消息ID</param>
        /// <returns>查找到的应答消息或Null</returns>
        MOMMessage QueryReturnMessage(string sMsgID);

        

        /// <summary>
        /// 查找等待消息
        /// </summary>
        /// <param name="sMsgID">消息ID</param>
        /// <returns>查找到的等待消息或Null</returns>
        MOMMessage QueryMessageWitting(string sMsgID);

        /// <summary>
        /// 通过接收信息条件（接收实体标识，接收应用类型，接收应用标识，消息类型）查找等待消息。
        /// </summary>
        /// <param name="sMsgID">消息ID</param>
        /// <param name="receiveInfo">接收信息的其余属性entity tag，app tag，app type ,msgtype</param>
        /// <returns>查找到的等待消息Null</returns>
        MOMMessage QueryMessageWittingByTargetInfo(string sMsgID, MessageReceiver receiveInfo);      

        /// <summary>
        ///  错误消息自动重发。
        /// </summary>
        /// <param name="errorMsg">出错消息体</param>
        /// <returns>重队是否成功</returns>
        bool ReEnqueue(ErrorMessage errorMsg);

        /// <summary>
        /// 删除指定数据库中阻塞队列中的MSG。
        /// </summary>
        /// <param name="errorMsg">错误消息</param>
        /// <returns>如果删除产生异常，则返回错误信息，否则返回空</returns>
        string DeleteErrorMessage(ErrorMessage errorMsg);

        /// <summary>
        /// 根据消息ID读取消息。
        /// </summary>
        /// <param name="sMsgID">消息ID</param>
        /// <returns>消息实体对象</returns>
        MOMMessage GetMessage(string sMsgID);

        /// <summary>
        /// 根据MsgID和MOMURL读取消息。
        /// </summary>
        /// <param name="errMsg">错误消息的定义</param>
        /// <returns>MOM消息体实例</returns>
        MOMMessage GetMessage(ErrorMessage errMsg);
    }
}
