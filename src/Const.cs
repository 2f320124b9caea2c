using System.Text.RegularExpressions;

namespace PeldeVia
{
    /// <summary>
    /// 定数
    /// </summary>
    public static class Const
    {
        /// <summary>
        /// ハッシュタグ: one or more '#' or '＃' up to the first whitespace, '。', '、', ',' or '.'.
        /// </summary>
        public static readonly Regex hashTagRegex = new Regex("(#|＃)+([^ \\f\\n\\r\\t\\v\u3000。、,.])+", RegexOptions.Compiled);

        /// <summary>
        /// 添付できるファイルの拡張子（小文字、ドットなし）
        /// </summary>
        public static readonly string[] UPLOADFILE_EXT = new string[] { "jpg", "jpeg", "png", "gif", "bmp" };
    }
}
