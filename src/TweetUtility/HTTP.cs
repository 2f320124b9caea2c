using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace TweetUtility
{
    /// <summary>
    /// HTTP通信の共通処理
    /// </summary>
    public static class HTTP
    {
        /// <summary>
        /// Characters that RFC 3986 leaves unreserved; every other byte is percent-encoded.
        /// </summary>
        private const string UnreservedChars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-._~";

        /// <summary>
        /// One name and text value of a query or form.
        /// </summary>
        public class QueryParameter
        {
            public QueryParameter(string name, string value)
            {
                this.Name = name;
                this.Value = value;
            }

            public string Name { get; private set; }

            public string Value { get; private set; }
        }

        /// <summary>
        /// One file part of a multipart form.
        /// </summary>
        public class QueryBinaryParameter
        {
            public QueryBinaryParameter(string name, byte[] value)
            {
                this.Name = name;
                this.Value = value;
            }

            public string Name { get; private set; }

            public byte[] Value { get; private set; }

            public string FileName { get; set; }

            public string ContentType { get; set; }
        }

        /// <summary>
        /// Percent-encodes the UTF-8 bytes of the text as OAuth requires, with upper-case hex.
        /// </summary>
        public static string UrlEncode(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var result = new StringBuilder(value.Length * 3);
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                if (UnreservedChars.IndexOf((char)b) >= 0)
                {
                    result.Append((char)b);
                }
                else
                {
                    result.Append('%').Append(b.ToString("X2"));
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Turns HTML character references such as &amp;lt; back into text.
        /// </summary>
        public static string HtmlDecode(string value)
        {
            return WebUtility.HtmlDecode(value);
        }

        /// <summary>
        /// Builds "name=value&amp;name=value" with every value encoded by UrlEncode.
        /// </summary>
        public static string GetQueryString(List<QueryParameter> query)
        {
            return string.Join("&", query.Select(q => UrlEncode(q.Name) + "=" + UrlEncode(q.Value)).ToArray());
        }

        public static string GetScheme(bool ssl)
        {
            return ssl ? "https://" : "http://";
        }

        /// <summary>
        /// Base address of the REST API, e.g. "https://api.twitter.com/1/".
        /// </summary>
        public static string GetAPIUrl(bool ssl)
        {
            return GetScheme(ssl) + "api.twitter.com/1/";
        }

        /// <summary>
        /// Reads the whole body as UTF-8 text and closes the response.
        /// </summary>
        public static string GetResponsData(HttpWebResponse response)
        {
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Plain GET without a signature; a failed request gives an empty string, as the signed
        /// reads do.
        /// </summary>
        public static string GetResponsNoAuth(Uri url, List<QueryParameter> query)
        {
            var uriBuild = new UriBuilder(url);
            uriBuild.Query = query != null ? GetQueryString(query) : string.Empty;
            try
            {
                var request = WebRequest.Create(uriBuild.Uri) as HttpWebRequest;
                request.Method = "GET";
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                return GetResponsData(request.GetResponse() as HttpWebResponse);
            }
            catch (WebException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// MIME type of an upload, by the file name's extension.
        /// </summary>
        public static string GetContentType(string fileName)
        {
            switch (Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".png":
                    return "image/png";
                case ".gif":
                    return "image/gif";
                case ".bmp":
                    return "image/bmp";
                default:
                    return "application/octet-stream";
            }
        }

        /// <summary>
        /// Where one redirect of the address leads; the address itself when it does not redirect
        /// or cannot be reached.
        /// </summary>
        public static string GetHttpLocation(Uri url)
        {
            try
            {
                var request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "HEAD";
                request.AllowAutoRedirect = false;
                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    string location = response.Headers[HttpResponseHeader.Location];
                    return string.IsNullOrEmpty(location) ? url.OriginalString : new Uri(url, location).AbsoluteUri;
                }
            }
            catch (Exception)
            {
                return url.OriginalString;
            }
        }

        /// <summary>
        /// Where the address ends after every redirect; the address itself when it cannot be
        /// reached.
        /// </summary>
        public static string GetHttpFullLocation(Uri url)
        {
            try
            {
                var request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "HEAD";
                using (var response = request.GetResponse())
                {
                    return response.ResponseUri.AbsoluteUri;
                }
            }
            catch (Exception)
            {
                return url.OriginalString;
            }
        }

        /// <summary>
        /// Address of a small image for a picture link: an image file itself, or the thumbnail
        /// of the picture services the app uploads to. Null when the link shows no picture.
        /// </summary>
        public static Uri GetThumbnailUrl(string location)
        {
            Uri uri;
            if (string.IsNullOrEmpty(location) || !Uri.TryCreate(location, UriKind.Absolute, out uri))
            {
                return null;
            }

            string path = uri.AbsolutePath.Trim('/');
            switch (Path.GetExtension(uri.AbsolutePath).ToLowerInvariant())
            {
                case ".jpg":
                case ".jpeg":
                case ".png":
                case ".gif":
                case ".bmp":
                    return uri;
            }
            if (path.Length == 0 || path.Contains("/"))
            {
                return null;
            }

            switch (uri.Host.ToLowerInvariant())
            {
                case "twitpic.com":
                    return new Uri("http://twitpic.com/show/thumb/" + path);
                case "yfrog.com":
                    return new Uri("http://yfrog.com/" + path + ":small");
                case "img.ly":
                    return new Uri("http://img.ly/show/thumb/" + path);
                case "p.twipple.jp":
                    return new Uri("http://p.twipple.jp/show/thumb/" + path);
                default:
                    return null;
            }
        }
    }
}
