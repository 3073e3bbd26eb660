/*
 * Extracts text between markers. GetSubString("<a>", "</a>", "x<a>hi</a>") starts after "<a>" at
 * index 4, finds "</a>" at index 6, and returns "hi".
 */
namespace SelsaRo.AIF.MOM.Common
{
	/// <summary>
	/// 字符串工具
	/// </summary>
	public class StringUitity
	{
		/// <summary>
		/// 取第一个begin与其后第一个end之间的文本；找不到时返回空串。
		/// </summary>
		public static string GetSubString(string begin, string end, string s)
		{
			if (s == null)
			{
				return "";
			}
			int iBegin = s.IndexOf(begin);
			if (iBegin < 0)
			{
				return "";
			}
			iBegin += begin.Length;
			int iEnd = s.IndexOf(end, iBegin);
			if (iEnd < 0)
			{
				return "";
			}
			return s.Substring(iBegin, iEnd - iBegin);
		}
	}
}
