/*
 * Turns the literal two-character sequences backslash-n and backslash-r into real newline and
 * carriage-return characters.
 */
using UnityEngine;

namespace utils
{
    //一些工具方法
    public class StringUtils
    {
        //格式化UI字符串
        public static string formatUIStr(string str)
        {
            str = str.Replace("\\n", '\n'.ToString());
            str = str.Replace("\\r", '\r'.ToString());
            return str;
        }
    }
}
