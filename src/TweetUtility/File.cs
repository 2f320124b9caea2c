using System;
using System.IO;
using System.Text;
using System.Windows;

namespace TweetUtility
{
    /// <summary>
    /// ファイルの読み込み
    /// </summary>
    public static class File
    {
        /// <summary>
        /// Reads a text file built into the program as a resource, e.g. "Resource/Message.xml".
        /// </summary>
        public static string ReadAllFromResorce(string path)
        {
            var resource = Application.GetResourceStream(new Uri(path, UriKind.Relative));
            using (var reader = new StreamReader(resource.Stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
