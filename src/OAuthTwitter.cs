/*
 * Wraps OAuth 1.0 signing around HttpWebRequest for a Twitter client. It gets a request token and
 * authorization link, then trades the token and verifier, or an xAuth username and password, for
 * an access token. It then signs GET, POST, multipart upload and OAuth Echo requests. Token,
 * TokenSecret, Verifier and the xAuth credentials are instance state that every signing call
 * passes to GenerateSignature from OAuthBase, so the token calls must run on the same instance
 * before signed API calls. Each request builds a fresh nonce and timestamp, signs, and hands the
 * URL or body to private helpers that send it and read the response body as a string.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Web;
using System.Diagnostics;
using System.Globalization;

using TweetUtility;
using static TweetUtility.HTTP;

namespace PeldeVia
{
    /// <summary>
    /// OAuth client for the Twitter REST API.
    /// </summary>
    public class OAuthTwitter : OAuthBase
    {
        #region REST API URLs
        /// <summary>
        /// Endpoints of the token flow: GetAuthorizationLink calls REQUEST_TOKEN and builds a link
        /// on AUTHORIZE, while GetAccessToken and xAuthAccessTokenGet both call ACCESS_TOKEN.
        /// </summary>
        public const string REQUEST_TOKEN = "https://api.twitter.com/oauth/request_token";
        public const string AUTHORIZE = "https://api.twitter.com/oauth/authorize";
        public const string ACCESS_TOKEN = "https://api.twitter.com/oauth/access_token";
        /// <summary>
        /// Same address as ACCESS_TOKEN; nothing in this class reads this constant.
        /// </summary>
        public const string XAUTH_ACCESS_TOKEN = "https://api.twitter.com/oauth/access_token";
        /// <summary>
        /// Base of the OAuth Echo verification URL; PostOAuthEchoWebRequest appends .xml or .json
        /// to it and signs a GET for the result.
        /// </summary>
        public const string AUTH_PROVIDER_URL = "https://api.twitter.com/1/account/verify_credentials";
        /// <summary>
        /// Sent as the realm value of the OAuth Echo header.
        /// </summary>
        public const string AUTH_REALM_URL = "http://api.twitter.com/";
        #endregion

        /// <summary>
        /// Empty until a token call fills it; holds the request token after GetAuthorizationLink
        /// and the access token after GetAccessToken or xAuthAccessTokenGet.
        /// </summary>
        private string _token = "";
        private string _tokenSecret = "";
        /// <summary>
        /// Set only by GetAccessToken and kept afterwards, so every later signature on this
        /// instance is given the same verifier.
        /// </summary>
        private string _verifier = "";

        #region xAuth Vars
        /// <summary>
        /// Set only by xAuthAccessTokenGet; they stay set and are also passed to GenerateSignature
        /// by the POST and multipart signing paths.
        /// </summary>
        private string _xAuthUsername = "";
        private string _xAuthPassword = "";
        #endregion

        #region HTTP Call method GET/POST
        /// <summary>
        /// oAuthWebRequest passes method.ToString() to GenerateSignature as the HTTP verb, so the
        /// member names must stay exactly GET and POST.
        /// </summary>
        public enum Method : int { GET, POST }
        /// <summary>
        /// Chooses the .xml or .json suffix of the Echo verification URL.
        /// </summary>
        public enum ProviderType : int { XML, JSON }
        #endregion

        /// <summary>
        /// Returned unchanged by ConsumerKey and ConsumerSecret and passed into every signature.
        /// </summary>
        private const string _consumerKey = "YOUR_CONSUMER_KEY";
        private const string _consumerSecret = "YOUR_CONSUMER_SECRET";

        /// <summary>
        /// Twitter Consumer Key
        /// </summary>
        public string ConsumerKey { get { return _consumerKey; } }
        /// <summary>
        /// Twitter Consumer Secret
        /// </summary>
        public string ConsumerSecret { get { return _consumerSecret; } }

        /// <summary>
        /// OAuth Token.
        /// This value is available, after the 'GetAuthorizationLink' is called
        /// </summary>
        public string Token { get { return _token; } set { _token = value; } }
        /// <summary>
        /// OAuth Token Secret.
        /// This value is available, after the 'GetAccessToken' is called
        /// </summary>
        public string TokenSecret { get { return _tokenSecret; } set { _tokenSecret = value; } }
        /// <summary>
        /// Private, so only GetAccessToken can set it.
        /// </summary>
        private string Verifier { get { return _verifier; } set { _verifier = value; } }

        #region xAuth Properties
        /// <summary>
        /// xAuth Username
        /// </summary>
        private string xAuthUsername { get { return _xAuthUsername; } set { _xAuthUsername = value; } }
        /// <summary>
        /// xAuth Password
        /// </summary>
        private string xAuthPassword { get { return _xAuthPassword; } set { _xAuthPassword = value; } }
        #endregion

        /// <summary>
        /// Written after each file part in SendData; these are always UTF-8 bytes, whatever
        /// encoding the caller passes.
        /// </summary>
        private byte[] crlfByte = System.Text.Encoding.UTF8.GetBytes("\r\n");


        #region Public Methods

        #region Common OAuth calls
        /// <summary>
        /// Get request token
        /// https://api.twitter.com/oauth/request_token
        /// 
        /// And verify core key and secret key with user
        /// http://dev.twitter.com/pages/oauth_single_token
        /// </summary>
        /// <returns></returns>
        public string GetAuthorizationLink()
        {
            string Url = string.Empty;
            // Signed with whatever Token and TokenSecret the instance holds, which are empty on a
            // new instance.
            string response = oAuthWebRequest(Method.GET, REQUEST_TOKEN, string.Empty);

            // If the response is empty or has no token key, Url stays empty, so callers get an
            // empty string instead of a link.
            if (response.Length > 0)
            {
                //response contains token and token secret.  We only need the token.
                System.Collections.Specialized.NameValueCollection qs = System.Web.HttpUtility.ParseQueryString(response);

                if (qs[OAuthTokenKey] != null)
                {
                    // Example: if the response's OAuthTokenKey entry is abc, the link is AUTHORIZE
                    // followed by ?oauth_token=abc. The same value is kept in Token, while the
                    // token secret in the response is not stored and TokenSecret keeps its old
                    // value.
                    Url = AUTHORIZE + "?oauth_token=" + qs[OAuthTokenKey];
                    Token = qs[OAuthTokenKey];
                }
            }

            return Url;
        }

        /// <summary>
        /// Get access token when OAuth
        /// GET oauth/access_token
        /// http://dev.twitter.com/pages/auth#request-token
        /// </summary>
        /// <returns></returns>
        public void GetAccessToken(string authToken, string verifier, out string userId)
        {
            // The request token and verifier are stored first because oAuthWebRequest signs with
            // the instance fields, not with these arguments.
            Token = authToken;
            Verifier = verifier;
            // Assigned up front so the out parameter is set even when the response is empty or has
            // no screen_name.
            userId = string.Empty;

            string response = oAuthWebRequest(Method.GET, ACCESS_TOKEN, string.Empty);
            if (response.Length > 0)
            {
                //Store the Token and Token Secret
                System.Collections.Specialized.NameValueCollection qs = System.Web.HttpUtility.ParseQueryString(response);

                // Each key is copied only if present, so a partial response keeps the previous
                // Token or TokenSecret rather than clearing it.
                if (qs[OAuthTokenKey] != null)
                {
                    Token = qs[OAuthTokenKey];
                }

                if (qs[OAuthTokenSecretKey] != null)
                {
                    TokenSecret = qs[OAuthTokenSecretKey];
                }

                if (qs["screen_name"] != null)
                {
                    // The screen_name value is what comes back through userId.
                    userId = qs["screen_name"];
                }
            }
        }

        /// <summary>
        /// Get Access token for xAuth
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public void xAuthAccessTokenGet(string username, string password)
        {
            // Stored before the call because oAuthWebRequest reads them from the fields and passes
            // them to GenerateSignature.
            xAuthUsername = username;
            xAuthPassword = password;

            // A POST with empty postData adds no query; oAuthWebRequest turns the signed OAuth
            // parameters into the form body.
            string response = oAuthWebRequest(Method.POST, ACCESS_TOKEN, string.Empty);

            if (response.Length > 0)
            {
                //Store the Token and Token Secret
                System.Collections.Specialized.NameValueCollection qs = System.Web.HttpUtility.ParseQueryString(response);
                // As in GetAccessToken, missing keys leave the current values in place; no screen
                // name is read here.
                if (qs[OAuthTokenKey] != null)
                {
                    Token = qs[OAuthTokenKey];
                }
                if (qs[OAuthTokenSecretKey] != null)
                {
                    TokenSecret = qs[OAuthTokenSecretKey];
                }
            }
        }

        /// <summary>
        /// Get OAuthWebRequest with query parameters
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public HttpWebResponse GetOAuthWebRequest(Uri uri, List<QueryParameter> query)
        {
            //URL Build
            UriBuilder uriBuild = new UriBuilder(uri);
            // The caller's query is put on the URI before signing so the signed URI carries those
            // parameters; a null list gives an empty query.
            uriBuild.Query = query != null ? GetQueryString(query) : string.Empty;

            //make separate, signed, authorization header
            string nonce = OAuthBase.GenerateNonce();
            string timeStamp = OAuthBase.GenerateTimeStamp();

            string normalizedUrl;
            string normalizedReqParam;
            // Signed as GET with null xAuth values, unlike the POST paths, which pass the stored
            // credentials.
            string sig = GenerateSignature(
                uriBuild.Uri
                , ConsumerKey
                , ConsumerSecret
                , Token
                , TokenSecret
                , Verifier
                , null
                , null
                , "GET"
                , timeStamp
                , nonce
                , out normalizedUrl
                , out normalizedReqParam);

            // The signature is encoded with HTTP.UrlEncode and appended to the normalized
            // parameters, which then travel as the query string of the GET.
            normalizedReqParam = normalizedReqParam + "&" + OAuthSignatureKey + "=" + HTTP.UrlEncode(sig);

            // normalizedReqParam always holds at least the signature pair at this point, so the
            // question mark is always added.
            if (normalizedReqParam.Length > 0)
                normalizedUrl += "?";

            // Returns the raw HttpWebResponse; the caller must read and dispose it.
            return WebRequest(normalizedUrl + normalizedReqParam) as HttpWebResponse;
        }

        /// <summary>
        /// Simple get the response from POST OAuthWeb
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public string PostOAuthWebRequest(Uri uri, List<QueryParameter> query)
        {
            string normalizedURL;
            string normalizedReqParam;
            string responseData;

            //URL Build
            UriBuilder uriBuild = new UriBuilder(uri);
            // Same query handling as GetOAuthWebRequest, but signed as POST with the stored xAuth
            // credentials.
            uriBuild.Query = query != null ? GetQueryString(query) : string.Empty;

            //make separate, signed, authorization header
            string nonce = OAuthBase.GenerateNonce();
            string timeStamp = OAuthBase.GenerateTimeStamp();
            string sig = GenerateSignature(
                uriBuild.Uri
                , ConsumerKey
                , ConsumerSecret
                , Token
                , TokenSecret
                , Verifier
                , xAuthUsername
                , xAuthPassword
                , "POST"
                , timeStamp
                , nonce
                , out normalizedURL
                , out normalizedReqParam);

            // The signed parameters plus the signature form the application/x-www-form-urlencoded
            // body that the two-argument WebRequest sends to normalizedURL.
            normalizedReqParam = normalizedReqParam + "&" + OAuthSignatureKey + "=" + HTTP.UrlEncode(sig);

            responseData = WebRequest(normalizedURL, normalizedReqParam);
            return responseData;
        }
        #endregion

        /// <summary>
        /// Posts parameters and files as multipart form-data,
        /// signed with an OAuth authorization header.
        /// </summary>
        /// <param name="uri">URI</param>
        /// <param name="param">Parameters</param>
        /// <param name="binaryParam">uploaded file</param>
        /// <returns></returns>
        public string PostOAuthBinaryWebRequest(Uri uri, List<QueryParameter> param, List<QueryBinaryParameter> binaryParam)
        {
            // The request is created first so the Authorization header can be added before
            // SendData opens the request stream; HttpWebRequest rejects header changes once
            // writing has started.
            HttpWebRequest fileWebRequest = System.Net.WebRequest.Create(uri) as HttpWebRequest;
            fileWebRequest.Method = "POST";
            // Turns off the Expect: 100-continue handshake so the body goes out with the headers
            // in one exchange.
            fileWebRequest.ServicePoint.Expect100Continue = false;

            string normalizedURL;
            string normalizedReqParam;

            //make separate, signed, authorization header
            string nonce = GenerateNonce();
            string timeStamp = GenerateTimeStamp();
            // Only the URI and OAuth values are signed; the multipart fields and files written by
            // SendData are not part of the signature.
            string sig = GenerateSignature(
                uri
                , ConsumerKey
                , ConsumerSecret
                , Token
                , TokenSecret
                , Verifier
                , xAuthUsername
                , xAuthPassword
                , "POST"
                , timeStamp
                , nonce
                , out normalizedURL
                , out normalizedReqParam);

            StringBuilder oAuthHeaderBuild = new StringBuilder("OAuth ");
            // The normalized parameters are parsed back into pairs so they can be rewritten as a
            // header, and the raw signature is added as one more pair.
            NameValueCollection qsColl = System.Web.HttpUtility.ParseQueryString(normalizedReqParam);
            qsColl.Add(OAuthSignatureKey, sig);

            foreach (string key in qsColl.AllKeys)
            {
                // Only keys starting with OAuthParameterPrefix go into the header, each as
                // key="encoded value" followed by a comma; two pairs give OAuth k1="v1",k2="v2",
                // once the last comma is cut.
                if (key.StartsWith(OAuthParameterPrefix))
                    oAuthHeaderBuild.AppendFormat("{0}=\"{1}\",", key, HTTP.UrlEncode(qsColl[key]));
            }
            // Drops the comma after the last pair.
            oAuthHeaderBuild.Remove(oAuthHeaderBuild.Length - 1, 1);
            fileWebRequest.Headers.Add(HttpRequestHeader.Authorization, oAuthHeaderBuild.ToString());

            //SendData
            SendData(fileWebRequest, Encoding.UTF8, param, binaryParam);

            //Return
            return WebResponseGet(fileWebRequest.GetResponse());
        }

        /// <summary>
        /// Posts parameters and files as multipart form-data to a third-party service,
        /// passing OAuth Echo credentials for the XML account verification URL.
        /// </summary>
        /// <param name="uri">URI</param>
        /// <param name="param">Parameters</param>
        /// <param name="binaryParam">uploaded file</param>
        /// <returns></returns>
        public string PostOAuthEchoWebRequest(Uri uri, List<QueryParameter> param, List<QueryBinaryParameter> binaryParam)
        {
            // Default overload that uses a UTF-8 body and the .xml verification URL.
            return PostOAuthEchoWebRequest(uri, Encoding.UTF8, ProviderType.XML, param, binaryParam);
        }

        /// <summary>
        /// Posts parameters and files as multipart form-data to a third-party service,
        /// passing OAuth Echo credentials for the account verification URL.
        /// </summary>
        /// <param name="uri">URI</param>
        /// <param name="enc">Encoding of the request and response</param>
        /// <param name="providerType">Format of the verification URL</param>
        /// <param name="param">Parameters</param>
        /// <param name="binaryParam">uploaded file</param>
        /// <returns></returns>
        public string PostOAuthEchoWebRequest(Uri uri, Encoding enc, ProviderType providerType, List<QueryParameter> param, List<QueryBinaryParameter> binaryParam)
        {
            HttpWebRequest fileWebRequest = System.Net.WebRequest.Create(uri) as HttpWebRequest;
            fileWebRequest.Method = "POST";
            fileWebRequest.ServicePoint.Expect100Continue = false;

            string normalizedURL;
            string normalizedReqParam;

            // For JSON the signed URL is AUTH_PROVIDER_URL followed by .json; any ProviderType
            // other than XML or JSON leaves the base URL with no suffix.
            string providerUrl = AUTH_PROVIDER_URL;

            switch (providerType)
            {
                case ProviderType.XML:
                    providerUrl += ".xml";
                    break;
                case ProviderType.JSON:
                    providerUrl += ".json";
                    break;
            }

            //make separate, signed, authorization header
            string nonce = GenerateNonce();
            string timeStamp = GenerateTimeStamp();
            // Signs a GET for the verification URL rather than for uri, with empty xAuth values.
            // Under OAuth Echo the receiving service uses these credentials to check the user with
            // that URL.
            string sig = GenerateSignature(
                new Uri(providerUrl)
                , ConsumerKey
                , ConsumerSecret
                , Token
                , TokenSecret
                , Verifier
                , string.Empty
                , string.Empty
                , "GET"
                , timeStamp
                , nonce
                , out normalizedURL
                , out normalizedReqParam);

            // Names the URL the credentials were signed for, so it must be the same providerUrl
            // that was signed above.
            fileWebRequest.Headers.Add("X-Auth-Service-Provider", providerUrl);

            // The header is built from a fixed template instead of the normalized parameters, so
            // it lists only these fields, and the signature is encoded here with
            // HttpUtility.UrlEncode.
            string oAuthHeaderFormat = "OAuth realm=\"{0:s}\", oauth_consumer_key=\"{1:s}\", oauth_signature_method=\"HMAC-SHA1\", oauth_token=\"{2:s}\", oauth_timestamp=\"{3:s}\", oauth_nonce=\"{4:s}\", oauth_version=\"1.0\", oauth_signature=\"{5:s}\"";
            // InvariantCulture keeps the formatting independent of the current thread culture.
            string oAuthHeader = string.Format(CultureInfo.InvariantCulture, oAuthHeaderFormat, AUTH_REALM_URL, ConsumerKey, Token, timeStamp, nonce, System.Web.HttpUtility.UrlEncode(sig));

            // The Echo credentials travel in this header; the request itself carries no
            // Authorization header.
            fileWebRequest.Headers.Add("X-Verify-Credentials-Authorization", oAuthHeader);

            //SendData
            SendData(fileWebRequest, enc, param, binaryParam);

            //Return
            return WebResponseGet(fileWebRequest.GetResponse());
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Writes the parameters and files to the request as multipart form-data.
        /// </summary>
        /// <param name="webRequest"></param>
        /// <param name="enc"></param>
        /// <param name="param"></param>
        /// <param name="binaryParam"></param>
        private void SendData(HttpWebRequest webRequest, Encoding enc, List<QueryParameter> param, List<QueryBinaryParameter> binaryParam)
        {
            // The boundary is the tick count as a decimal string, for example 123456. Content-Type
            // must be set before GetRequestStream below.
            string boundary = Environment.TickCount.ToString();
            webRequest.ContentType = "multipart/form-data; boundary=" + boundary;

            // Disposing the stream at the end of the block closes the body before the callers call
            // GetResponse.
            using (Stream dataStream = webRequest.GetRequestStream())
            {
                //header write
                if (param != null)
                {
                    // All text fields are gathered into one string and written in one call; the
                    // capacity is only a starting size. With boundary 123456 and field status=hi,
                    // the part is --123456, CRLF, Content-Disposition: form-data; name="status", a
                    // blank line, hi, CRLF. Names and values are written as given, with no
                    // escaping.
                    StringBuilder contentInfoHeader = new StringBuilder(param.Count * 64);
                    foreach (QueryParameter p in param)
                    {
                        contentInfoHeader.Append("--");
                        contentInfoHeader.Append(boundary);
                        contentInfoHeader.Append("\r\n");
                        contentInfoHeader.Append("Content-Disposition: form-data; name=\"");
                        contentInfoHeader.Append(p.Name);
                        contentInfoHeader.Append("\"");
                        contentInfoHeader.Append("\r\n\r\n");
                        contentInfoHeader.Append(p.Value);
                        contentInfoHeader.Append("\r\n");
                    }

                    byte[] headerInfo = enc.GetBytes(contentInfoHeader.ToString());
                    dataStream.Write(headerInfo, 0, headerInfo.Length);
                }

                //multipart form-data write
                if (binaryParam != null)
                {
                    // One builder is reused for all files and cleared at the start of each file
                    // part.
                    StringBuilder contentInfoHeader = new StringBuilder(64);
                    foreach (QueryBinaryParameter p in binaryParam)
                    {
                        contentInfoHeader.Length = 0;
                        contentInfoHeader.Append("--");
                        contentInfoHeader.Append(boundary);
                        contentInfoHeader.Append("\r\n");
                        contentInfoHeader.Append("Content-Disposition: form-data; name=\"");
                        contentInfoHeader.Append(p.Name);
                        contentInfoHeader.Append("\"; filename=\"");
                        contentInfoHeader.Append(p.FileName);
                        contentInfoHeader.Append("\"");
                        contentInfoHeader.Append("\r\n");
                        contentInfoHeader.Append("Content-Type: ");
                        contentInfoHeader.Append(p.ContentType);
                        contentInfoHeader.Append("\r\n\r\n");

                        // Each part header is encoded and written, then the file bytes as they
                        // are, then a CRLF before the next boundary.
                        byte[] headerInfo = enc.GetBytes(contentInfoHeader.ToString());
                        dataStream.Write(headerInfo, 0, headerInfo.Length);

                        //write multipart form-data
                        dataStream.Write(p.Value, 0, p.Value.Length);
                        dataStream.Write(crlfByte, 0, crlfByte.Length);
                    }
                }

                // The closing delimiter ends the body; when both lists are null, the body is only
                // this line.
                byte[] finalheaderInfo = enc.GetBytes("--" + boundary + "--\r\n");
                dataStream.Write(finalheaderInfo, 0, finalheaderInfo.Length);
            }
        }

        /// <summary>
        /// Oauth webrequest method using default UTF8 encoding.
        /// </summary>
        /// <param name="method"></param>
        /// <param name="url"></param>
        /// <param name="postData"></param>
        /// <returns></returns>
        private string oAuthWebRequest(Method method, string url, string postData)
        {
            // For a POST with data, the pairs are moved onto the URL so they are part of the
            // signed URI; postData is replaced by the signed parameters further down.
            if (method == Method.POST && postData.Length > 0)
            {
                NameValueCollection qscoll = HttpUtility.ParseQueryString(postData);
                StringBuilder sb = new StringBuilder(postData.Length);
                foreach (string k in qscoll.AllKeys)
                {
                    // Each value is decoded and then encoded again with HTTP.UrlEncode, so the URL
                    // carries that encoder's form however the caller escaped it.
                    qscoll[k] = HttpUtility.UrlDecode(qscoll[k]);
                    qscoll[k] = HTTP.UrlEncode(qscoll[k]);

                    sb.Append(k);
                    sb.Append("=");
                    sb.Append(qscoll[k]);
                    sb.Append("&");
                }

                if (sb.Length > 0)
                {
                    // Removes the trailing ampersand.
                    sb.Remove(sb.Length - 1, 1);
                }

                // Adds & when the URL already has a ? after its first character, otherwise starts
                // a query with ?.
                if (url.IndexOf("?") > 0)
                {
                    url += "&";
                }
                else
                {
                    url += "?";
                }

                url += sb.ToString();
            }

            Uri uri = new Uri(url);

            string nonce = OAuthBase.GenerateNonce();
            // A fresh nonce and timestamp are made per call, and method.ToString() in the call
            // below gives the HTTP verb for the signature.
            string timeStamp = OAuthBase.GenerateTimeStamp();

            //Generate Signature
            string sig = GenerateSignature(uri
                , ConsumerKey
                , ConsumerSecret
                , Token
                , TokenSecret
                , Verifier
                , xAuthUsername
                , xAuthPassword
                , method.ToString()
                , timeStamp
                , nonce
                , out string normalizedUrl
                , out string normalizedReqParam);

            // For GET the signed parameters become the query string; for POST they become the body
            // and the query part is cleared, so the request goes to normalizedUrl alone.
            normalizedReqParam = normalizedReqParam + "&" + OAuthSignatureKey + "=" + HTTP.UrlEncode(sig);

            if (method == Method.POST)
            {
                postData = normalizedReqParam;
                normalizedReqParam = "";
            }

            // After the POST branch normalizedReqParam is empty, so no ? is added; for GET it
            // always holds the signature pair.
            if (normalizedReqParam.Length > 0)
            {
                normalizedUrl = normalizedUrl + "?";
            }

            string retVal = "";

            if (method == Method.POST)
            {
                // normalizedReqParam is empty here, so this posts to normalizedUrl with the signed
                // parameters as a form body.
                retVal = WebRequest(normalizedUrl + normalizedReqParam, postData);

            }
            else
            {
                // A GET sends everything in the URL and returns the body text.
                retVal = WebRequestGet(normalizedUrl + normalizedReqParam);

            }

            return retVal;
        }

        /// <summary>
        /// Get the webResponse for GET Webrequest.  
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static HttpWebResponse WebRequest(string url)
        {
            // GET with gzip and deflate decompression turned on, so compressed responses arrive
            // already expanded.
            HttpWebRequest webRequest = System.Net.WebRequest.Create(url) as HttpWebRequest;
            webRequest.Method = "GET";
            webRequest.ServicePoint.Expect100Continue = false;
            webRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            // GetResponse throws WebException for error statuses, so callers get an exception
            // rather than an error body.
            return webRequest.GetResponse() as HttpWebResponse;
        }

        /// <summary>
        /// Simple get the response from GET webrequest.  Used when you dont need a signature 
        /// in the header.  For example when getting an Access Token.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private static string WebRequestGet(string url)
        {
            // Joins the GET helper with WebResponseGet to return the body as a string.
            return WebResponseGet(WebRequest(url));
        }

        /// <summary>
        /// Makes a POST webrequest to Twitter and returns the response.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="postData"></param>
        /// <returns></returns>
        private static string WebRequest(string url, string postData)
        {
            HttpWebRequest webRequest = System.Net.WebRequest.Create(url) as HttpWebRequest;
            webRequest.Method = "POST";
            webRequest.ServicePoint.Expect100Continue = false;

            // Form encoding matches the key=value&... body that the signing callers build.
            webRequest.ContentType = "application/x-www-form-urlencoded";

            //POST the data.
            using (StreamWriter requestWriter = new StreamWriter(webRequest.GetRequestStream()))
            {
                // The writer is disposed before GetResponse, which closes the request stream;
                // StreamWriter writes with its default UTF-8 encoding.
                requestWriter.Write(postData);
            }

            string responseData = WebResponseGet(webRequest.GetResponse());
            webRequest = null;
            return responseData;
        }

        /// <summary>
        /// Process the web response.
        /// </summary>
        /// <param name="webResponse"></param>
        /// <returns></returns>
        private static string WebResponseGet(WebResponse webResponse)
        {
            // Reads the whole body into a string, letting StreamReader detect the encoding with
            // UTF-8 as its default; disposing the reader and stream releases the response stream.
            Stream responseStream = webResponse.GetResponseStream();
            string responseData;
            using (Stream streamRead = responseStream)
            {
                using (StreamReader streamReader = new StreamReader(streamRead))
                {
                    responseData = streamReader.ReadToEnd();
                }
            }
            return responseData;
        }

        #endregion
    }
}
