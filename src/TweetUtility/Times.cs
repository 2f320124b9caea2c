using System;
using System.Globalization;

namespace TweetUtility
{
    /// <summary>
    /// 日時の変換
    /// </summary>
    public static class Times
    {
        /// <summary>
        /// Reads the API's date form, e.g. "Wed Aug 27 13:08:45 +0000 2008", as local time; null
        /// when the text is not in that form.
        /// </summary>
        public static DateTime? ConvertToDateTime(string value)
        {
            DateTimeOffset result;
            if (DateTimeOffset.TryParseExact(value, "ddd MMM dd HH:mm:ss zzz yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result.LocalDateTime;
            }
            return null;
        }
    }
}
