/*
 * Sends authenticated write requests for the account given by ID. Each public method first copies
 * that account's access token and secret into one shared OAuth client, then builds text parameters
 * and, for media, multipart file parts, and posts them. Fixed endpoint URIs are built by SetURL
 * from a base and a path, with the scheme chosen by IsSSL, and are rebuilt whenever IsSSL changes.
 * The Upload methods post the file through an OAuth echo request to an image service, parse the
 * reply as XML and return the text of its URL element. Because the token lives on the shared
 * client, it stays set to the last account used until the next call replaces it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TweetUtility;
using PeldeVia.Setting;
using System.Xml.Linq;
using QueryParameter = TweetUtility.HTTP.QueryParameter;
using QueryBinaryParameter = TweetUtility.HTTP.QueryBinaryParameter;

namespace PeldeVia
{
    public class TweetWriter
    {
        /// <summary>
        /// One client is reused by every request; SetOAuth overwrites its Token and TokenSecret
        /// before each call.
        /// </summary>
        private OAuthTwitter oAuth = new OAuthTwitter();

        /// <summary>
        /// These are set only in SetURL, so they always match the current IsSSL scheme.
        /// </summary>
        private Uri tweetUrl;
        private Uri tweetWithMediaUrl;
        private Uri reTweetUrl;
        private Uri deleteTweetUrl;
        private Uri directMessageUrl;
        private Uri deleteDirectMessageUrl;
        private Uri followUrl;
        private Uri unFollowUrl;
        private Uri updateProfileUrl;
        private Uri updateProfileImageUrl;
        private Uri blockUrl;
        private Uri unBlockUrl;

        private bool isSSL = true;
        public bool IsSSL
        {
            get
            {
                return isSSL;
            }
            set
            {
                // Rebuilds the URIs only on a real change; assigning the same value does nothing.
                if (isSSL != value)
                {
                    isSSL = value;
                    SetURL();
                }
            }
        }

        public TweetWriter()
        {
            // isSSL starts true, so a new instance targets https endpoints until IsSSL is set to
            // false.
            SetURL();
        }

        private void SetURL()
        {
            tweetUrl = GetAPIUri("api.twitter.com/1/", "statuses/update.xml");
            tweetWithMediaUrl = GetAPIUri("upload.twitter.com/1/", "statuses/update_with_media.xml");
            // Ends with a slash because ReTweet appends the status id and extension to it on each
            // call.
            reTweetUrl = GetAPIUri("api.twitter.com/1/", "statuses/retweet/");
            deleteTweetUrl = GetAPIUri("api.twitter.com/1/", "statuses/destroy.xml");
            directMessageUrl = GetAPIUri("api.twitter.com/1/", "direct_messages/new.xml");
            deleteDirectMessageUrl = GetAPIUri("api.twitter.com/1/", "direct_messages/destroy.xml");
            followUrl = GetAPIUri("api.twitter.com/1/", "friendships/create.xml");
            unFollowUrl = GetAPIUri("api.twitter.com/1/", "friendships/destroy.xml");
            updateProfileUrl = GetAPIUri("api.twitter.com/1/", "account/update_profile.xml");
            updateProfileImageUrl = GetAPIUri("api.twitter.com/1/", "account/update_profile_image.xml");
            blockUrl = GetAPIUri("api.twitter.com/1/", "blocks/create.xml");
            unBlockUrl = GetAPIUri("api.twitter.com/1/", "blocks/destroy.xml");
        }

        /// <summary>
        /// Plain string concatenation: baseUrl must end with a slash and apiPath must not start
        /// with one, or the path segments join wrongly.
        /// </summary>
        private Uri GetAPIUri(string baseUrl, string apiPath)
        {
            return new Uri((isSSL ? "https://" : "http://") + baseUrl + apiPath);
        }

        public void Tweet(string accountID, string message, long replyStatusId)
        {
            SetOAuth(accountID);

            var parameters = new List<QueryParameter>();
            parameters.Add(new QueryParameter("status", message));
            parameters.Add(new QueryParameter("source", "PeldeViaer"));
            // A reply id of 0 means the status is not a reply, so in_reply_to_status_id is left
            // out.
            if (replyStatusId != 0)
            {
                parameters.Add(new QueryParameter("in_reply_to_status_id", replyStatusId.ToString()));
            }

            oAuth.PostOAuthWebRequest(tweetUrl, parameters);
        }

        public void TweetWithMedia(string accountID, string message, long replyStatusId, FileInfo fileInfo)
        {
            SetOAuth(accountID);

            var parameters = new List<QueryParameter>();
            parameters.Add(new QueryParameter("status", message));
            parameters.Add(new QueryParameter("source", "PeldeViaer"));
            if (replyStatusId != 0)
            {
                parameters.Add(new QueryParameter("in_reply_to_status_id", replyStatusId.ToString()));
            }

            List<QueryBinaryParameter> binaries = new List<QueryBinaryParameter>();
            // The file goes as a multipart part named media, with its content type derived from
            // the file name by GetContentType.
            binaries.Add(new QueryBinaryParameter("media", fileInfo.File)
            {
                FileName = fileInfo.FileName,
                ContentType = TweetUtility.HTTP.GetContentType(fileInfo.FileName)
            });

            // Posted to the upload host rather than the api host, with the same status and reply
            // parameters as Tweet.
            oAuth.PostOAuthBinaryWebRequest(tweetWithMediaUrl, parameters, binaries);
        }


        public void ReTweet(string accountID, long statusId)
        {
            SetOAuth(accountID);

            var parameters = new List<QueryParameter>();
            parameters.Add(new QueryParameter("id", statusId.ToString()));

            // The id goes into the path as well as the parameters. For example, statusId 123 turns
            // the stored base ending in statuses/retweet/ into statuses/retweet/123.xml under the
            // same scheme and host.
            var url = new Uri(reTweetUrl.OriginalString + statusId.ToString() + ".xml");

            oAuth.PostOAuthWebRequest(url, parameters);
        }

        /// <summary>
        /// The deleted status is named only by the id parameter; the URI itself is fixed.
        /// </summary>
        public void Delete(string accountID, long statusId)
        {
            SetOAuth(accountID);

            var parameters = new List<QueryParameter>();
            parameters.Add(new QueryParameter("id", statusId.ToString()));

            oAuth.PostOAuthWebRequest(deleteTweetUrl, parameters);
        }

        /// <summary>
        /// The recipient is sent as the user parameter and the text as the text parameter.
        /// </summary>
        public void DirectMessage(string accountID, string message, string sendToUserID)
        {
            SetOAuth(accountID);

            var parameters = new List<QueryParameter>();
            parameters.Add(new QueryParameter("text", message));
            parameters.Add(new QueryParameter("user", sendToUserID));
            oAuth.PostOAuthWebRequest(directMessageUrl, parameters);
        }

        public void DeleteDirectMessage(string accountID, long statusId)
        {
            SetOAuth(accountID);

            var parameters = new List<QueryParameter>();
            parameters.Add(new QueryParameter("id", statusId.ToString()));

            oAuth.PostOAuthWebRequest(deleteDirectMessageUrl, parameters);
        }


        public void Favorite(string accountID, long statusID)
        {
            SetOAuth(accountID);

            // Built per call because the id is part of the path, so no parameters are sent and
            // null is passed. GetAPIUri still applies the current isSSL.
            var url = GetAPIUri("api.twitter.com/1/", "favorites/create/" + statusID.ToString() + ".xml");

            oAuth.PostOAuthWebRequest(url, null);
        }

        /// <summary>
        /// Mirror of Favorite with the destroy path; the id again travels only in the URI.
        /// </summary>
        public void DeleteFavorite(string accountID, long statusID)
        {
            SetOAuth(accountID);

            var url = GetAPIUri("api.twitter.com/1/", "favorites/destroy/" + statusID.ToString() + ".xml");

            oAuth.PostOAuthWebRequest(url, null);
        }


        /// <summary>
        /// Follow, UnFollow, Block and UnBlock differ only in endpoint; each sends the target as a
        /// single id parameter.
        /// </summary>
        public void Follow(string accountID, string targetAccountId)
        {
            SetOAuth(accountID);

            var parameters = new List<QueryParameter>();
            parameters.Add(new QueryParameter("id", targetAccountId));

            oAuth.PostOAuthWebRequest(followUrl, parameters);
        }

        public void UnFollow(string accountID, string targetAccountId)
        {
            SetOAuth(accountID);

            var parameters = new List<QueryParameter>();
            parameters.Add(new QueryParameter("id", targetAccountId));

            oAuth.PostOAuthWebRequest(unFollowUrl, parameters);
        }


        public void EditProfile(string accountID, string userName, string location, string url, string description)
        {
            SetOAuth(accountID);

            var parameters = new List<QueryParameter>();
            // Only non-null fields are sent, so a null field is omitted from the request, while an
            // empty string is still sent as a value.
            if (userName != null) parameters.Add(new QueryParameter("name", userName));
            if (location != null) parameters.Add(new QueryParameter("location", location));
            if (url != null) parameters.Add(new QueryParameter("url", url));
            if (description != null) parameters.Add(new QueryParameter("description", description));

            oAuth.PostOAuthWebRequest(updateProfileUrl, parameters);
        }

        public void EditProfileImage(string accountID, FileInfo fileInfo)
        {
            SetOAuth(accountID);

            List<QueryBinaryParameter> binaries = new List<QueryBinaryParameter>();
            binaries.Add(new QueryBinaryParameter("image", fileInfo.File)
            {
                FileName = fileInfo.FileName,
                ContentType = TweetUtility.HTTP.GetContentType(fileInfo.FileName)
            });

            // No text parameters are passed, only the part named image.
            oAuth.PostOAuthBinaryWebRequest(updateProfileImageUrl, null, binaries);
        }

        public void Block(string accountID, string targetAccountId) 
        {
            SetOAuth(accountID);

            var parameters = new List<QueryParameter>();
            parameters.Add(new QueryParameter("id", targetAccountId));

            oAuth.PostOAuthWebRequest(blockUrl, parameters);
        }

        public void UnBlock(string accountID, string targetAccountId)
        {
            SetOAuth(accountID);

            var parameters = new List<QueryParameter>();
            parameters.Add(new QueryParameter("id", targetAccountId));

            oAuth.PostOAuthWebRequest(unBlockUrl, parameters);
        }


        /// <summary>
        /// Posts the file to the service through an OAuth echo request set up with the account's
        /// token, and returns the media URL read from the reply.
        /// </summary>
        public string UploadForYFrog(string accountID, FileInfo fileInfo)
        {
            SetOAuth(accountID);

            //yFrogはOAuth認証の署名にプロパティを使っていない
            var parameters = new List<QueryParameter>();
            parameters.Add(new QueryParameter("key", "YOUR_YFROG_API_KEY"));

            List<QueryBinaryParameter> binaries = new List<QueryBinaryParameter>();
            binaries.Add(new QueryBinaryParameter("media", fileInfo.File)
            {
                FileName = fileInfo.FileName,
                ContentType = TweetUtility.HTTP.GetContentType(fileInfo.FileName)
            });


            //yFrogはStreamReader(ResponseStream)の引数のEncodingが正しくないらしい
            var xml = oAuth.PostOAuthEchoWebRequest(new Uri("https://yfrog.com/api/xauth_upload"), Encoding.GetEncoding("iso-8859-1"), OAuthTwitter.ProviderType.XML, parameters, binaries);



            var doc = XElement.Parse(xml);
            // Only direct children of the reply's root element are searched, and the text of the
            // first mediaurl element is returned.
            var url = doc.Elements().FirstOrDefault(x => x.Name == "mediaurl");

            return url.Value;

        }

        /// <summary>
        /// Same flow as UploadForYFrog, but the message is sent along with the file, the reply is
        /// read as UTF-8, and its url element is returned.
        /// </summary>
        public string UploadForTwitpic(string accountID, string message, FileInfo fileInfo)
        {
            SetOAuth(accountID);

            //TwitpicはOAuth認証の署名にプロパティを使っていない
            var parameters = new List<QueryParameter>();
            parameters.Add(new QueryParameter("key", "YOUR_TWITPIC_API_KEY"));
            parameters.Add(new QueryParameter("message", message));

            List<QueryBinaryParameter> binaries = new List<QueryBinaryParameter>();
            binaries.Add(new QueryBinaryParameter("media", fileInfo.File)
            {
                FileName = fileInfo.FileName,
                ContentType = TweetUtility.HTTP.GetContentType(fileInfo.FileName)
            });

            var xml = oAuth.PostOAuthEchoWebRequest(new Uri("https://api.twitpic.com/2/upload.xml"), Encoding.UTF8, OAuthTwitter.ProviderType.JSON, parameters, binaries); //Encodingはレスポンスデータを読み取る際に必要

            var doc = XElement.Parse(xml);
            var url = doc.Elements().FirstOrDefault(x => x.Name == "url");

            return url.Value;
        }

        public string UploadForTwipplePhoto(string accountID, FileInfo fileInfo)
        {
            SetOAuth(accountID);

            // An empty list is passed where the other uploads send a key; this upload sends no
            // text parameters.
            var parameters = new List<QueryParameter>();

            List<QueryBinaryParameter> binaries = new List<QueryBinaryParameter>();
            binaries.Add(new QueryBinaryParameter("media", fileInfo.File)
            {
                FileName = fileInfo.FileName,
                ContentType = TweetUtility.HTTP.GetContentType(fileInfo.FileName)
            });

            var xml = oAuth.PostOAuthEchoWebRequest(new Uri("https://p.twipple.jp/api/upload2"), Encoding.GetEncoding("iso-8859-1"), OAuthTwitter.ProviderType.XML, parameters, binaries);

            var doc = XElement.Parse(xml);
            var url = doc.Elements().FirstOrDefault(x => x.Name == "mediaurl");

            return url.Value;
        }


        /// <summary>
        /// Sends the message with the file and, like UploadForTwitpic, reads the reply as UTF-8 and
        /// returns its url element.
        /// </summary>
        public string UploadForImgly(string accountID, string message, FileInfo fileInfo)
        {
            SetOAuth(accountID);

            var parameters = new List<QueryParameter>();
            parameters.Add(new QueryParameter("message", message));

            List<QueryBinaryParameter> binaries = new List<QueryBinaryParameter>();
            binaries.Add(new QueryBinaryParameter("media", fileInfo.File)
            {
                FileName = fileInfo.FileName,
                ContentType = TweetUtility.HTTP.GetContentType(fileInfo.FileName)
            });

            var xml = oAuth.PostOAuthEchoWebRequest(new Uri("https://img.ly/api/2/upload.xml"), Encoding.UTF8, OAuthTwitter.ProviderType.JSON, parameters, binaries);

            var doc = XElement.Parse(xml);
            var url = doc.Elements().FirstOrDefault(x => x.Name == "url");

            return url.Value;
        }



        /// <summary>
        /// Every public method calls this first. It looks the account up by ID in
        /// AXSetting.Accounts and copies its access token and secret into the shared client, so the
        /// request that follows is signed for that account.
        /// </summary>
        private void SetOAuth(string accountID)
        {
            var account = AXSetting.Accounts[accountID];

            oAuth.Token = account.AccessToken.Value;
            oAuth.TokenSecret = account.TokenSecret.Value;
        }

    }


}
