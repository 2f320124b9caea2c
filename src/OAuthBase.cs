/*
 * Builds OAuth 1.0 request signatures with HMAC-SHA1. A caller makes a nonce and a timestamp with
 * the two static helpers and passes them, with the keys, secrets and request, to
 * GenerateSignature. GenerateSignature gathers the URL's query and the oauth values into one list,
 * normalizes the URL and the parameter string, and signs the resulting base string with a key
 * built from both secrets. The normalized URL and parameter string are also handed back through
 * out parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using TweetUtility;

namespace PeldeVia
{
    /// <summary>
    /// OAuth 1.0 signing (HMAC-SHA1, RFC 5849).
    /// </summary>
    public class OAuthBase
    {
        protected const string OAuthVersion = "1.0";
        protected const string OAuthParameterPrefix = "oauth_";
        protected const string OAuthConsumerKeyKey = "oauth_consumer_key";
        protected const string OAuthVersionKey = "oauth_version";
        protected const string OAuthSignatureMethodKey = "oauth_signature_method";
        protected const string OAuthSignatureKey = "oauth_signature";
        protected const string OAuthTimestampKey = "oauth_timestamp";
        protected const string OAuthNonceKey = "oauth_nonce";
        protected const string OAuthTokenKey = "oauth_token";
        protected const string OAuthTokenSecretKey = "oauth_token_secret";
        protected const string OAuthVerifierKey = "oauth_verifier";
        protected const string HMACSHA1SignatureType = "HMAC-SHA1";

        /// <summary>
        /// A random value that differs on every request.
        /// </summary>
        public static string GenerateNonce()
        {
            // Format "N" gives the GUID as 32 hex digits with no hyphens or braces, so the nonce
            // needs no encoding.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static string GenerateTimeStamp()
        {
            // Convert.ToInt64 rounds the fractional seconds to the nearest whole number rather
            // than cutting them off, so 1.6 seconds past the epoch gives "2".
            TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }

        /// <summary>
        /// Signs the request. The URL's own query and the oauth_* values (empty token, verifier
        /// and xAuth values left out) are sorted into normalizedRequestParameters, which with
        /// the method and normalizedUrl make the signature base string.
        /// </summary>
        public string GenerateSignature(Uri url, string consumerKey, string consumerSecret, string token, string tokenSecret, string verifier, string xAuthUsername, string xAuthPassword, string httpMethod, string timeStamp, string nonce, out string normalizedUrl, out string normalizedRequestParameters)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            // The leading '?' is dropped, and empty pieces, as in "a=1&&b=2", are skipped.
            foreach (string pair in url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = pair.IndexOf('=');
                // A piece without '=' counts as a name with an empty value, so "flag" becomes
                // "flag=" in the parameter string.
                string name = separator < 0 ? pair : pair.Substring(0, separator);
                string value = separator < 0 ? string.Empty : pair.Substring(separator + 1);
                // Names and values are unescaped here and encoded again below, so parameters
                // already escaped in the URL are not encoded twice.
                parameters.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(name), Uri.UnescapeDataString(value)));
            }

            parameters.Add(new KeyValuePair<string, string>(OAuthVersionKey, OAuthVersion));
            parameters.Add(new KeyValuePair<string, string>(OAuthNonceKey, nonce));
            parameters.Add(new KeyValuePair<string, string>(OAuthTimestampKey, timeStamp));
            parameters.Add(new KeyValuePair<string, string>(OAuthSignatureMethodKey, HMACSHA1SignatureType));
            parameters.Add(new KeyValuePair<string, string>(OAuthConsumerKeyKey, consumerKey));
            // An empty token or verifier is left out entirely rather than sent as an empty value.
            if (!string.IsNullOrEmpty(token))
            {
                parameters.Add(new KeyValuePair<string, string>(OAuthTokenKey, token));
            }
            if (!string.IsNullOrEmpty(verifier))
            {
                parameters.Add(new KeyValuePair<string, string>(OAuthVerifierKey, verifier));
            }
            // The three xAuth values go in only when a user name is given; a null password is
            // signed as an empty one.
            if (!string.IsNullOrEmpty(xAuthUsername))
            {
                parameters.Add(new KeyValuePair<string, string>("x_auth_mode", "client_auth"));
                parameters.Add(new KeyValuePair<string, string>("x_auth_username", xAuthUsername));
                parameters.Add(new KeyValuePair<string, string>("x_auth_password", xAuthPassword ?? string.Empty));
            }

            // Query and fragment are left out of the normalized URL because the query values are
            // already among the parameters.
            normalizedUrl = url.Scheme + "://" + url.Host;
            // A port is written only when it is not the scheme's default, so https on 443 adds no
            // ":443" but port 8080 is kept.
            if (!url.IsDefaultPort)
            {
                normalizedUrl += ":" + url.Port;
            }
            normalizedUrl += url.AbsolutePath;

            // Pairs are sorted after encoding, by key and then by value with ordinal comparison,
            // so two values of one name such as id=2 and id=10 come out as id=10 before id=2.
            normalizedRequestParameters = string.Join("&", parameters
                .Select(p => new KeyValuePair<string, string>(HTTP.UrlEncode(p.Key), HTTP.UrlEncode(p.Value)))
                .OrderBy(p => p.Key, StringComparer.Ordinal)
                .ThenBy(p => p.Value, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value)
                .ToArray());

            // The base string is METHOD&encoded URL&encoded parameter string, so the already
            // encoded parameter string is encoded a second time as a whole.
            string signatureBase = httpMethod.ToUpperInvariant() + "&" + HTTP.UrlEncode(normalizedUrl) + "&" + HTTP.UrlEncode(normalizedRequestParameters);
            // The key is the encoded consumer secret, '&' and the encoded token secret; the '&' is
            // there even when there is no token.
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(HTTP.UrlEncode(consumerSecret) + "&" + HTTP.UrlEncode(tokenSecret))))
            {
                // The 20-byte HMAC-SHA1 digest is returned as 28 Base64 characters.
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
            }
        }
    }
}
