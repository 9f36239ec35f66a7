/*
 * Reports whether a string contains any character in the CJK range U+4E00 to U+9FA5.
 */
using System;
using System.Text.RegularExpressions;

namespace ElneTor.Utils
{
    public class StringUtil
    {
        public static Boolean HasChinese(string str)
        {
            return Regex.IsMatch(str, @"[\u4e00-\u9fa5]");
        }
    }
}
