using System;
using PeldeVia;

namespace TweetUtility
{
    /// <summary>
    /// OAuthによるアカウント認証
    /// </summary>
    public static class Auth
    {
        /// <summary>
        /// Asks for a request token; gives the page where the user allows the app, and the token.
        /// </summary>
        public static void GetAuthorizationLink(out string link, out string token)
        {
            var oAuth = new OAuthTwitter();
            link = oAuth.GetAuthorizationLink();
            token = oAuth.Token;
        }

        /// <summary>
        /// Trades the request token and the PIN for the account's access token pair; false when
        /// the service refuses or does not answer.
        /// </summary>
        public static bool GetAuth(string token, string pin, out string userID, out string accessToken, out string secret)
        {
            var oAuth = new OAuthTwitter();
            userID = accessToken = secret = string.Empty;
            try
            {
                oAuth.GetAccessToken(token, pin, out userID);
            }
            catch (Exception)
            {
                return false;
            }
            accessToken = oAuth.Token;
            secret = oAuth.TokenSecret;
            return !string.IsNullOrEmpty(userID) && !string.IsNullOrEmpty(secret);
        }
    }
}
