/*
 * Tests for the TweetUtility helpers: OAuth signing, nonce and timestamp, percent-encoding, API
 * date parsing, user XML parsing, splitting text by regex matches, thumbnail URLs and content
 * types, and AXCacheList expiry. The last test scans the program's sources and checks that each
 * message id passed to ShowMessage is defined in Message.xml with allowed attributes. The tests
 * share no state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using TweetUtility;
using Xunit;

namespace PeldeVia.Tests
{
    public class UtilityTests
    {
        /// <summary>
        /// An empty subclass gives an instance to call GenerateSignature on.
        /// </summary>
        private class Signer : OAuthBase
        {
        }

        [Fact]
        public void SignatureOfThePublishedExampleIsThePublishedOne()
        {
            // The worked example of the OAuth 1.0 specification (appendix A.5).
            string url, parameters;
            // The query of the URL is taken apart: url comes back without it, and its pairs join
            // the oauth_ pairs in parameters.
            var signature = new Signer().GenerateSignature(new Uri("http://photos.example.net/photos?file=vacation.jpg&size=original"),
                "dpf43f3p2l4k3l03", "kd94hf93k423kf44", "nnpp935s01sl7vtp", "pfkkdhi9sl3r4s00", "", null, null,
                "GET", "1191242096", "kllo9940pd9333jh", out url, out parameters);

            Assert.Equal("tR3+Ty81lMeYAr/Fid0kMTYa/WM=", signature);
            Assert.Equal("http://photos.example.net/photos", url);
            // All pairs are sorted by name, with query and oauth_ names mixed: file comes first,
            // then the oauth_ pairs, with size last. oauth_version=1.0 is added although it was
            // not passed in.
            Assert.Equal("file=vacation.jpg&oauth_consumer_key=dpf43f3p2l4k3l03&oauth_nonce=kllo9940pd9333jh&oauth_signature_method=HMAC-SHA1"
                + "&oauth_timestamp=1191242096&oauth_token=nnpp935s01sl7vtp&oauth_version=1.0&size=original", parameters);
        }

        [Fact]
        public void NonceVariesAndTimestampIsTheCurrentSecond()
        {
            Assert.NotEqual(OAuthBase.GenerateNonce(), OAuthBase.GenerateNonce());
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The timestamp is whole seconds since the Unix epoch in UTC; a one-second margin each
            // way allows for the clock ticking between calls.
            Assert.InRange(long.Parse(OAuthBase.GenerateTimeStamp()), now - 1, now + 1);
        }

        [Fact]
        public void UrlEncodeEscapesReservedCharactersAndUtf8WithUpperCaseHex()
        {
            // Only letters, digits and "-._~" stay as they are; a space becomes %20 rather than
            // "+", and the hex digits are upper case.
            Assert.Equal("a-._~%20%2B%26%3D%2A%21", HTTP.UrlEncode("a-._~ +&=*!"));
            // Non-ASCII text is encoded byte by byte as UTF-8, three escapes per character here.
            Assert.Equal("%E3%81%82%E3%81%84", HTTP.UrlEncode("あい"));
        }

        [Fact]
        public void ApiDateIsReadAsLocalTime()
        {
            var date = Times.ConvertToDateTime("Wed Aug 27 13:08:45 +0000 2008");
            // The result is local time, so converting it back to UTC must give the 13:08:45
            // written with the +0000 offset.
            Assert.Equal(new DateTime(2008, 8, 27, 13, 8, 45, DateTimeKind.Utc), date.Value.ToUniversalTime());
            // A string in any other layout gives null instead of throwing.
            Assert.Null(Times.ConvertToDateTime("2008-08-27"));
        }

        [Fact]
        public void ParseUserItemReadsEveryUserAndSkipsBadFields()
        {
            var xml = XElement.Parse("<users><user><id>12</id><name>Alice</name><screen_name>alice</screen_name>"
                + "<followers_count>7</followers_count><statuses_count>x</statuses_count><location>Tokyo</location></user>"
                + "<user><id>13</id><screen_name>bob</screen_name><status><id>5</id>"
                + "<retweeted_status><user><id>14</id><screen_name>carol</screen_name></user></retweeted_status></status></user></users>");

            // "x" in statuses_count gives 0 without stopping the parse, and a user without a name
            // element is still read.
            var users = StatusItem.ParseUserItem(xml);

            // Only direct user children count: the user nested in a retweeted status is not a
            // third entry.
            Assert.Equal(2, users.Count);
            Assert.Equal(12, users[0].UserId);
            Assert.Equal("alice", users[0].IdName);
            Assert.Equal(7, users[0].FollowersNum);
            Assert.Equal(0, users[0].TweetNum);
            Assert.Equal("Tokyo", users[0].Location);
            Assert.Equal("bob", users[1].IdName);
            // Passed a single user element, ParseUserItem returns a one-item list for it.
            Assert.Equal("carol", StatusItem.ParseUserItem(xml.Descendants("user").Last()).Single().IdName);
        }

        [Fact]
        public void MatchStringsKeepTheTextBetweenMatches()
        {
            var regex = new Regex("http://[a-z./]+");
            var text = "see http://a.b/c and http://d.e";

            // The text is cut into alternating pieces of text between matches and the matches
            // themselves, in order.
            Assert.Equal(new[] { "see ", "http://a.b/c", " and ", "http://d.e" }, Common.GetMatchStrings(text, regex.Matches(text)));
        }
    
        [Fact]
        public void ThumbnailUrlOfPictureLinksOnly()
        {
            // A page link from a known picture site is turned into its thumbnail address, while a
            // direct link to an image file is kept as is, extension case and all.
            Assert.Equal("http://twitpic.com/show/thumb/abc12", HTTP.GetThumbnailUrl("http://twitpic.com/abc12").AbsoluteUri);
            Assert.Equal("http://example.com/a/b.PNG", HTTP.GetThumbnailUrl("http://example.com/a/b.PNG").AbsoluteUri);
            Assert.Null(HTTP.GetThumbnailUrl("http://twitpic.com/photos/user"));
            Assert.Null(HTTP.GetThumbnailUrl("http://example.com/page"));
            // The content type is chosen by extension, ignoring case.
            Assert.Equal("image/jpeg", HTTP.GetContentType("photo.JPG"));
        }

        [Fact]
        public void CacheKeepsValuesForTheIntervalAndOwnUsersForGood()
        {
            int loads = 0;
            var cache = new AXCacheList<string, string>() { Interval = 0 };

            // Trace of loads: the first Get gives "a1". With Interval 0 the next Get runs the
            // loader again and gives "a2", and the first "me" load gives "me3".
            cache.Get("a", () => "a" + ++loads, false);
            Assert.Equal("a2", cache.Get("a", () => "a" + ++loads, false));
            cache.Get("me", () => "me" + ++loads, true);
            // An entry stored with the last argument true is kept even at Interval 0, so the
            // second loader does not run and "me3" comes back.
            Assert.Equal("me3", cache.Get("me", () => "me" + ++loads, true));
            cache.Interval = 60;
            // With a 60-second interval the "a2" stored earlier is still fresh and is returned
            // without a load.
            Assert.Equal("a2", cache.Get("a", () => "a" + ++loads, false));
            Assert.Null(cache.Get("none", () => null, false));
        }

        [Fact]
        public void EveryMessageTheProgramShowsIsDefined()
        {
            // The sources are found five levels up from the test output folder, so this depends on
            // the build layout.
            var src = Path.Combine(AppContext.BaseDirectory, "../../../../../src");
            var messages = XElement.Load(Path.Combine(src, "Resource/Message.xml")).Elements("Message")
                .ToDictionary(m => (string)m.Attribute("id"));
            // The ids are collected from ShowMessage calls whose second argument is a literal
            // "MSG" id after a comma and a space.
            var used = Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories)
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), "ShowMessage\\([^,]+, \"(MSG\\d+)\"").Select(m => m.Groups[1].Value))
                .Distinct().ToList();

            // Adding or removing a distinct message id in the sources changes this count of 25.
            Assert.Equal(25, used.Count);
            Assert.All(used, id => Assert.True(messages.ContainsKey(id), id));
            Assert.All(messages.Values, m =>
            {
                // "Infomation" is matched with the spelling Message.xml uses.
                Assert.Contains((string)m.Attribute("type"), new[] { "Normal", "Infomation", "Warning", "Question", "Error" });
                Assert.Contains((string)m.Attribute("button"), new[] { "OK", "OKCancel", "YesNo", "YesNoCancel" });
            });
        }
    }
}
