// A small local replacement of the micro-blogging service's v1 XML web API, for the tests.
// It listens on 127.0.0.1 as an HTTP proxy: the client keeps its own absolute addresses
// (http://api.twitter.com/1/..., upload..., search...) and sends them here through
// WebRequest.DefaultWebProxy. Each request's OAuth HMAC-SHA1 signature is checked against the
// consumer secret and the token pair of an account it was given; a bad one gets 401.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace ApiStub
{
    /// <summary>One HTTP request as the stub read it.</summary>
    public class ApiRequest
    {
        public string Method;
        public Uri Url;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Query and urlencoded form fields, decoded.</summary>
        public List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();
        /// <summary>Multipart parts: name to content bytes.</summary>
        public Dictionary<string, byte[]> Parts = new Dictionary<string, byte[]>();
        /// <summary>The account whose token signed the request.</summary>
        public string Account;

        public string this[string name] => Fields.Where(f => f.Key == name).Select(f => f.Value).FirstOrDefault()
            ?? (Parts.TryGetValue(name, out var b) ? Encoding.UTF8.GetString(b) : null);
    }

    public class ApiServer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly string consumerKey;
        private readonly string consumerSecret;
        private readonly Dictionary<string, (string Account, string Secret)> tokens = new Dictionary<string, (string, string)>();

        /// <summary>What was written, answered back on reads.</summary>
        public ApiStore Store { get; } = new ApiStore();

        public ApiServer(string consumerKey, string consumerSecret)
        {
            this.consumerKey = consumerKey;
            this.consumerSecret = consumerSecret;
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>The address to use as the client's proxy.</summary>
        public Uri ProxyUri => new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");

        /// <summary>Adds a user who signs with the given token pair.</summary>
        public void AddAccount(string screenName, string token, string tokenSecret)
        {
            lock (tokens) tokens[token] = (screenName, tokenSecret);
            Store.AddUser(screenName);
        }

        public void Dispose() => listener.Stop();

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                int status = 200;
                string body;
                try
                {
                    var request = Read(stream);
                    if (!Verify(request))
                    {
                        status = 401;
                        body = "<hash><error>Could not authenticate you.</error></hash>";
                    }
                    else
                    {
                        body = Store.Answer(request);
                        if (body == null) { status = 404; body = "<hash><error>Not found</error></hash>"; }
                    }
                }
                catch (Exception e)
                {
                    status = 500;
                    body = "<hash><error>" + SecurityElement(e.Message) + "</error></hash>";
                }
                var content = Encoding.UTF8.GetBytes(body);
                // The rate-limit headers are constant here, so Remaining reads 349 on every
                // answer; the real service lowers it with each call.
                var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : " Error")
                    + "\r\nContent-Type: application/xml; charset=utf-8\r\nContent-Length: " + content.Length
                    + "\r\nX-RateLimit-Limit: 350\r\nX-RateLimit-Remaining: 349\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(content, 0, content.Length);
            }
        }

        private static string SecurityElement(string text) => System.Security.SecurityElement.Escape(text);

        private static ApiRequest Read(Stream stream)
        {
            var request = new ApiRequest();
            var parts = ReadLine(stream).Split(' ');
            request.Method = parts[0];
            request.Url = new Uri(parts[1]);
            string line;
            while ((line = ReadLine(stream)).Length > 0)
            {
                int colon = line.IndexOf(':');
                request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            var body = new byte[request.Headers.TryGetValue("Content-Length", out var length) ? int.Parse(length) : 0];
            for (int read = 0; read < body.Length;)
            {
                int n = stream.Read(body, read, body.Length - read);
                if (n == 0) break;
                read += n;
            }

            request.Fields.AddRange(ParseForm(request.Url.Query.TrimStart('?')));
            request.Headers.TryGetValue("Content-Type", out var type);
            if (type != null && type.StartsWith("application/x-www-form-urlencoded"))
                request.Fields.AddRange(ParseForm(Encoding.UTF8.GetString(body)));
            else if (type != null && type.StartsWith("multipart/form-data"))
                ParseMultipart(body, type.Substring(type.IndexOf("boundary=") + 9), request.Parts);
            return request;
        }

        private static string ReadLine(Stream stream)
        {
            var bytes = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n') bytes.Add((byte)b);
            return Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\r');
        }

        private static IEnumerable<KeyValuePair<string, string>> ParseForm(string text)
        {
            foreach (var pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string name = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? "" : pair.Substring(eq + 1);
                yield return new KeyValuePair<string, string>(Decode(name), Decode(value));
            }
        }

        private static string Decode(string text) => Uri.UnescapeDataString(text.Replace('+', ' '));

        private static void ParseMultipart(byte[] body, string boundary, Dictionary<string, byte[]> parts)
        {
            var latin = Encoding.GetEncoding("ISO-8859-1");
            var text = latin.GetString(body);
            foreach (var section in text.Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                int split = section.IndexOf("\r\n\r\n");
                if (split < 0) continue;
                var header = section.Substring(0, split);
                int nameAt = header.IndexOf("name=\"") + 6;
                var name = header.Substring(nameAt, header.IndexOf('"', nameAt) - nameAt);
                var content = section.Substring(split + 4);
                if (content.EndsWith("\r\n")) content = content.Substring(0, content.Length - 2);
                parts[name] = latin.GetBytes(content);
            }
        }

        /// <summary>
        /// Rebuilds the RFC 5849 signature base string from what arrived and checks the
        /// signature with the consumer secret and the secret of the token that was sent.
        /// </summary>
        private bool Verify(ApiRequest request)
        {
            var oauth = new List<KeyValuePair<string, string>>(request.Fields);
            if (request.Headers.TryGetValue("Authorization", out var header) && header.StartsWith("OAuth "))
            {
                foreach (var pair in header.Substring(6).Split(','))
                {
                    int eq = pair.IndexOf('=');
                    oauth.Add(new KeyValuePair<string, string>(pair.Substring(0, eq).Trim(), Decode(pair.Substring(eq + 1).Trim('"'))));
                }
            }
            string Get(string name) => oauth.Where(p => p.Key == name).Select(p => p.Value).FirstOrDefault();

            var signature = Get("oauth_signature");
            if (signature == null) return request.Url.AbsolutePath.EndsWith("friendships/show.xml") || request.Url.Host.StartsWith("search.");
            var token = Get("oauth_token");
            (string Account, string Secret) owner;
            lock (tokens)
                if (token == null || Get("oauth_consumer_key") != consumerKey || !tokens.TryGetValue(token, out owner)) return false;

            // oauth_timestamp and oauth_nonce are signed but never checked here, unlike the real
            // service, which refuses a timestamp far from its own clock.
            var normalized = string.Join("&", oauth.Where(p => p.Key != "oauth_signature" && p.Key != "realm")
                .Select(p => (Key: Encode(p.Key), Value: Encode(p.Value)))
                .OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value));
            var url = request.Url.GetLeftPart(UriPartial.Path);
            var baseString = request.Method + "&" + Encode(url) + "&" + Encode(normalized);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode(consumerSecret) + "&" + Encode(owner.Secret))))
            {
                if (Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString))) != signature) return false;
            }
            request.Account = owner.Account;
            return true;
        }

        /// <summary>RFC 3986 percent-encoding of the UTF-8 bytes.</summary>
        public static string Encode(string text)
        {
            var sb = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(text ?? ""))
            {
                char c = (char)b;
                if (char.IsAsciiLetterOrDigit(c) || c == '-' || c == '.' || c == '_' || c == '~') sb.Append(c);
                else sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
