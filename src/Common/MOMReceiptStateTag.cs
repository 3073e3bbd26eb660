namespace SelsaRo.AIF.MOM.Common
{
	/// <summary>
	/// 回执状态
	/// </summary>
	public enum MOMReceiptStateTag
	{
		ValidatedSucc,
		ValidatedError,
		Failed
	}
}
