/*
 * Exercises the timeline readers and OAuthTwitter against an ApiServer with three accounts, whose
 * token and secret are always "token-" and "secret-" plus the account name. The default web proxy
 * points at the server, so requests to the API addresses reach it. Post signs a form POST as an
 * account, and Reader builds a reader with that account's credentials. Tests create data through
 * Post, read it back through a reader and check the parsed items, paging and access interval.
 * xUnit creates the class afresh for each test and then disposes it, so no test sees another's
 * server or data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ApiStub;
using PeldeVia.Timeline;
using Xunit;
using static TweetUtility.HTTP;

namespace PeldeVia.Tests
{
    /// <summary>
    /// The readers and OAuthTwitter against the local API replacement, reached through a proxy
    /// so the project's own addresses are used unchanged.
    /// </summary>
    public class TimelineTests : IDisposable
    {
        /// <summary>
        /// One server per test; some tests also inspect its Store directly.
        /// </summary>
        private readonly ApiServer server;

        public TimelineTests()
        {
            var oAuth = new OAuthTwitter();
            // The server is given the consumer key and secret of a default OAuthTwitter, so
            // signatures made by any OAuthTwitter in these tests match.
            server = new ApiServer(oAuth.ConsumerKey, oAuth.ConsumerSecret);
            foreach (var name in new[] { "alice", "bob", "carol" })
            {
                server.AddAccount(name, "token-" + name, "secret-" + name);
            }
            // DefaultWebProxy is process-wide, so every WebRequest without its own proxy goes to
            // this test's server.
            WebRequest.DefaultWebProxy = new WebProxy(server.ProxyUri);
        }

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>
        /// fields are read pairwise as name then value, so callers always pass an even count; with
        /// no fields the POST carries an empty form.
        /// </summary>
        private static string Post(string account, string path, params string[] fields)
        {
            var oAuth = new OAuthTwitter() { Token = "token-" + account, TokenSecret = "secret-" + account };
            var query = new List<QueryParameter>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                query.Add(new QueryParameter(fields[i], fields[i + 1]));
            }
            return oAuth.PostOAuthWebRequest(new Uri("http://api.twitter.com/1/" + path), query);
        }

        private static T Reader<T>(string account) where T : TimelineReaderBase, new()
        {
            // The credentials follow the same naming as the accounts added in the constructor, so
            // the server accepts the reader's signature; IsSSL is false here.
            return new T() { Name = account, UserID = account, AccessToken = "token-" + account, TokenSecret = "secret-" + account, IsSSL = false };
        }

        [Fact]
        public void PostedStatusesAreReadForwardThenBackward()
        {
            Post("bob", "statuses/update.xml", "status", "first");
            Post("alice", "statuses/update.xml", "status", "second & more");
            var reader = Reader<HomeTimelineReader>("alice");

            var list = reader.GetTweet(TimelineReaderBase.ReadType.Force);

            // Statuses come back oldest first. The ampersand in the text survives form encoding
            // and XML parsing, and each item is tagged with the timeline name and the reader's
            // Name.
            Assert.Equal(new[] { "first", "second & more" }, list.Select(s => s.TweetMessage));
            Assert.All(list, s => Assert.Equal("Home", s.ExTimeline));
            Assert.All(list, s => Assert.Equal("alice", s.ExAccount));
            Assert.Equal("bob", list[0].User.IdName);
            Assert.Equal(DateTime.Today, list[0].CreateDate.Value.Date);

            Post("bob", "statuses/update.xml", "status", "third", "in_reply_to_status_id", list[1].StatusID.ToString());
            // The reader remembers how far it has read, so a second forced read returns only the
            // status posted since.
            var next = reader.GetTweet(TimelineReaderBase.ReadType.Force);
            Assert.Equal("third", Assert.Single(next).TweetMessage);
            Assert.Equal(list[1].StatusID.ToString(), next[0].ReplyToStatusId);

            // With FirstStatusID set to the newest status of the first batch, a Backward read
            // returns both earlier statuses, including the one whose id equals FirstStatusID.
            reader.FirstStatusID = list[1].StatusID;
            var older = reader.GetTweet(TimelineReaderBase.ReadType.Force, TimelineDirection.Backward);
            Assert.Equal(list.Select(s => s.StatusID), older.Select(s => s.StatusID));
        }

        [Fact]
        public void PictureIsPostedAsMultipart()
        {
            var oAuth = new OAuthTwitter() { Token = "token-alice", TokenSecret = "secret-alice" };
            var picture = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x00, 0xFF };

            // Text and binary fields go out together as one multipart request; the content type is
            // chosen from the file name.
            oAuth.PostOAuthBinaryWebRequest(new Uri("http://upload.twitter.com/1/statuses/update_with_media.xml"),
                new List<QueryParameter>() { new QueryParameter("status", "写真です") },
                new List<QueryBinaryParameter>() { new QueryBinaryParameter("media", picture) { FileName = "a.png", ContentType = GetContentType("a.png") } });

            var status = Assert.Single(server.Store.Statuses);
            Assert.Equal("写真です", status.Text);
            // The server stored one status, keeping the UTF-8 text intact and all 8 bytes of
            // media.
            Assert.Equal(picture.Length, status.MediaLength);
        }

        [Fact]
        public void WrongTokenSecretGivesAnEmptyList()
        {
            Post("alice", "statuses/update.xml", "status", "hello");
            var reader = Reader<HomeTimelineReader>("alice");
            reader.TokenSecret = "wrong";

            // A read that the server rejects gives an empty list rather than an exception, while a
            // direct Post for an account the server lacks throws WebException.
            Assert.Empty(reader.GetTweet(TimelineReaderBase.ReadType.Force));
            Assert.Throws<WebException>(() => Post("nobody", "statuses/update.xml", "status", "x"));
        }

        [Fact]
        public void DirectMessagesAreReadAndTheIntervalFollowsTheResult()
        {
            Post("bob", "direct_messages/new.xml", "text", "secret plan", "user", "alice");
            var reader = Reader<DirectMessageTimelineReader>("alice");

            var message = Assert.Single(reader.GetTweet(TimelineReaderBase.ReadType.Force));
            Assert.Equal("bob", message.User.IdName);
            Assert.Equal(TweetItemType.DirectMessage, message.ExItemType);
            // After a read with a result, the interval is 300; an empty read moves it to 600, and
            // a read with a message brings it back to 300.
            Assert.Equal(300, reader.AccessInterval);

            Assert.Empty(reader.GetTweet(TimelineReaderBase.ReadType.Force));
            Assert.Equal(600, reader.AccessInterval);
            Post("carol", "direct_messages/new.xml", "text", "hi", "user", "alice");
            Assert.Single(reader.GetTweet(TimelineReaderBase.ReadType.Force));
            Assert.Equal(300, reader.AccessInterval);
        }

        [Fact]
        public void MentionsReaderReadsOnlyMentions()
        {
            Post("bob", "statuses/update.xml", "status", "@alice lunch?");
            Post("bob", "statuses/update.xml", "status", "nobody here");

            // Of two statuses from bob, only the one naming @alice reaches her mentions.
            var mention = Assert.Single(Reader<MentionsTimelineReader>("alice").GetTweet(TimelineReaderBase.ReadType.Force));
            Assert.Equal("@alice lunch?", mention.TweetMessage);
            Assert.Equal("Mentions", mention.ExTimeline);
        }

        [Fact]
        public void UserReaderReadsTheTargetUser()
        {
            Post("bob", "statuses/update.xml", "status", "from bob");
            Post("carol", "statuses/update.xml", "status", "from carol");
            var reader = Reader<UserTimelineReader>("alice");
            // TargetUserID picks whose statuses are read, apart from the account that signs the
            // request.
            reader.TargetUserID = "carol";

            var status = Assert.Single(reader.GetTweet(TimelineReaderBase.ReadType.Force));
            Assert.Equal("carol", status.User.IdName);
            Assert.Equal("User", status.ExTimeline);
        }

        [Fact]
        public void FavoritesReaderReadsFavouritedStatuses()
        {
            Post("bob", "statuses/update.xml", "status", "liked");
            Post("bob", "statuses/update.xml", "status", "not liked");
            // The favourite is created by the server's id of the first stored status; the POST
            // carries no form fields.
            Post("alice", "favorites/create/" + server.Store.Statuses[0].Id + ".xml");

            var favorite = Assert.Single(Reader<FavoritesTimelineReader>("alice").GetTweet(TimelineReaderBase.ReadType.Force));
            Assert.Equal("liked", favorite.TweetMessage);
            Assert.Equal(TweetItemType.Favorites, favorite.ExItemType);
        }

        [Fact]
        public void BlockingReaderReadsBlockedUsers()
        {
            Post("alice", "blocks/create.xml", "id", "carol");

            var user = Assert.Single(Reader<BlockingTimelineReader>("alice").GetTweet(TimelineReaderBase.ReadType.Force));
            Assert.Equal("carol", user.User.IdName);
            Assert.Equal(TweetItemType.User, user.ExItemType);
            // A blocked user is returned as a User item, with the profile text from the server in
            // TweetMessage and the ampersand decoded.
            Assert.Equal("I am carol & friends", user.TweetMessage);
        }

        [Fact]
        public void SearchUserReaderFindsUsersByWord()
        {
            var reader = Reader<SearchUserTimelineReader>("alice");
            // The property name SeachWord is used as declared. The upper-case word still finds
            // "carol", so the search ignores case, and the word comes back in ExIdentify.
            reader.SeachWord = "CAR";

            var user = Assert.Single(reader.GetTweet(TimelineReaderBase.ReadType.Force));
            Assert.Equal("carol", user.User.IdName);
            Assert.Equal("CAR", user.ExIdentify);
        }

        [Fact]
        public void StatusItemManagerPagesBackwardThroughItsTimeline()
        {
            foreach (var text in new[] { "one", "two", "three" })
            {
                Post("bob", "statuses/update.xml", "status", text);
            }
            var reader = Reader<HomeTimelineReader>("alice");
            var read = reader.GetTweet(TimelineReaderBase.ReadType.Force);
            var manager = new TweetStatusItemManager() { Timeline = reader };
            manager.Add(read[2]);
            reader.FirstStatusID = read[1].StatusID;

            // The manager holds only "three", so the older posts below FirstStatusID come from the
            // server: "two" (at FirstStatusID) and then "one".
            var older = manager.Get(40, TimelineDirection.Backward);

            Assert.Equal(new[] { "two", "one" }, older.Select(s => s.TweetMessage));

            // Enough stored posts below the reader's place are served from the store, cut to count.
            manager.AddRange(new[] { read[0], read[1] });
            reader.FirstStatusID = read[2].StatusID;
            // The store now holds "one" and "two" below "three". The request for one item returns
            // the nearest older post, "two", without another read.
            Assert.Equal(new[] { "two" }, manager.Get(1, TimelineDirection.Backward).Select(s => s.TweetMessage));
        }
    }
}
