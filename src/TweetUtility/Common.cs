using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace TweetUtility
{
    /// <summary>
    /// 文字列の共通処理
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// True when both texts are equal, ignoring case.
        /// </summary>
        public static bool Compare(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the text contains the value, ignoring case.
        /// </summary>
        public static bool ContainsIgnoreCase(string text, string value)
        {
            if (text == null || value == null)
            {
                return false;
            }
            return text.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Profile text for display: HTML references decoded and the ends trimmed.
        /// </summary>
        public static string GetNormalizeString(string value)
        {
            return HTTP.HtmlDecode(value ?? string.Empty).Trim();
        }

        /// <summary>
        /// Cuts the text at its matches, e.g. "see http://a.b now" with a URL match gives
        /// "see ", "http://a.b", " now"; empty pieces are left out.
        /// </summary>
        public static List<string> GetMatchStrings(string text, MatchCollection matches)
        {
            var list = new List<string>();
            int index = 0;
            foreach (Match match in matches)
            {
                if (match.Index > index)
                {
                    list.Add(text.Substring(index, match.Index - index));
                }
                if (match.Length > 0)
                {
                    list.Add(match.Value);
                }
                index = match.Index + match.Length;
            }
            if (index < text.Length)
            {
                list.Add(text.Substring(index));
            }
            return list;
        }
    }
}
