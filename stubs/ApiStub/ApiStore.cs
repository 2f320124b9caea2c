// A small local replacement of the micro-blogging service's v1 XML web API, for the tests:
// the in-memory data behind ApiServer, and the XML it answers with.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ApiStub
{
    public class ApiStatus
    {
        public long Id;
        public string Text;
        public string Author;
        public DateTime CreatedAt;
        public long? InReplyTo;
        public int MediaLength;
    }

    public class ApiDirectMessage
    {
        public long Id;
        public string Text;
        public string Sender;
        public string Recipient;
        public DateTime CreatedAt;
    }

    public class ApiStore
    {
        private long nextId = 1000;
        private readonly List<string> users = new List<string>();
        public List<ApiStatus> Statuses { get; } = new List<ApiStatus>();
        public List<ApiDirectMessage> DirectMessages { get; } = new List<ApiDirectMessage>();
        /// <summary>Account to the ids of the statuses it favourited.</summary>
        public Dictionary<string, HashSet<long>> Favorites { get; } = new Dictionary<string, HashSet<long>>();
        /// <summary>Account to the screen names it blocks.</summary>
        public Dictionary<string, HashSet<string>> Blocks { get; } = new Dictionary<string, HashSet<string>>();

        public void AddUser(string screenName)
        {
            lock (this) if (!users.Contains(screenName)) users.Add(screenName);
        }

        /// <summary>The XML answer to a verified request, or null for an unknown address.</summary>
        public string Answer(ApiRequest r)
        {
            var path = r.Url.AbsolutePath;
            lock (this)
            {
                if (r.Method == "POST")
                {
                    if (path == "/1/statuses/update.xml" || path == "/1/statuses/update_with_media.xml")
                    {
                        var status = new ApiStatus { Id = ++nextId, Text = r["status"], Author = r.Account, CreatedAt = DateTime.UtcNow,
                            InReplyTo = long.TryParse(r["in_reply_to_status_id"], out var reply) ? reply : (long?)null,
                            MediaLength = r.Parts.TryGetValue("media", out var media) ? media.Length : 0 };
                        Statuses.Add(status);
                        return StatusXml(status).ToString();
                    }
                    if (path == "/1/direct_messages/new.xml")
                    {
                        var dm = new ApiDirectMessage { Id = ++nextId, Text = r["text"], Sender = r.Account, Recipient = r["user"], CreatedAt = DateTime.UtcNow };
                        DirectMessages.Add(dm);
                        return DirectXml(dm).ToString();
                    }
                    if (path.StartsWith("/1/favorites/create/"))
                    {
                        var id = long.Parse(path.Substring(20).Replace(".xml", ""));
                        SetOf(Favorites, r.Account).Add(id);
                        return StatusXml(Statuses.Single(s => s.Id == id)).ToString();
                    }
                    if (path == "/1/blocks/create.xml")
                    {
                        SetOf(Blocks, r.Account).Add(r["id"]);
                        return UserXml(r["id"]).ToString();
                    }
                    return null;
                }

                switch (path)
                {
                    case "/1/statuses/home_timeline.xml":
                        // The home timeline here holds every stored status from every author,
                        // unlike the real one, which keeps to the user and the accounts that user
                        // follows.
                        return StatusList(Statuses, r);
                    case "/1/statuses/mentions.xml":
                        return StatusList(Statuses.Where(s => s.Text.Contains("@" + r.Account)), r);
                    case "/1/statuses/user_timeline.xml":
                        return StatusList(Statuses.Where(s => s.Author == r["id"]), r);
                    case "/1/favorites.xml":
                        var favorites = SetOf(Favorites, r["id"]);
                        return StatusList(Statuses.Where(s => favorites.Contains(s.Id)), r);
                    case "/1/direct_messages.xml":
                        return new XElement("direct-messages", Page(DirectMessages.Where(d => d.Recipient == r.Account), d => d.Id, r)
                            .Select(DirectXml)).ToString();
                    case "/1/blocks/blocking.xml":
                        return new XElement("users", SetOf(Blocks, r["id"]).Select(UserXml)).ToString();
                    case "/1/users/search.xml":
                        return new XElement("users", users.Where(u => u.IndexOf(r["q"], StringComparison.OrdinalIgnoreCase) >= 0)
                            .Take(int.Parse(r["per_page"] ?? "20")).Select(UserXml)).ToString();
                    default:
                        return null;
                }
            }
        }

        private static HashSet<T> SetOf<T>(Dictionary<string, HashSet<T>> sets, string account)
        {
            if (!sets.TryGetValue(account, out var set)) sets[account] = set = new HashSet<T>();
            return set;
        }

        /// <summary>Newest first; since_id is exclusive, max_id inclusive, at most count.</summary>
        private static IEnumerable<T> Page<T>(IEnumerable<T> items, Func<T, long> id, ApiRequest r)
        {
            var list = items.OrderByDescending(id).AsEnumerable();
            if (long.TryParse(r["since_id"], out var since)) list = list.Where(i => id(i) > since);
            if (long.TryParse(r["max_id"], out var max)) list = list.Where(i => id(i) <= max);
            return list.Take(int.TryParse(r["count"], out var count) ? count : 20).ToList();
        }

        private string StatusList(IEnumerable<ApiStatus> statuses, ApiRequest r) =>
            new XElement("statuses", new XAttribute("type", "array"), Page(statuses, s => s.Id, r).Select(StatusXml)).ToString();

        private static string Date(DateTime time) => time.ToString("ddd MMM dd HH:mm:ss +0000 yyyy", CultureInfo.InvariantCulture);

        /// <summary>
        /// source, retweet_count and in_reply_to_user_id are constant here for every status, unlike
        /// the real service.
        /// </summary>
        private XElement StatusXml(ApiStatus s) => new XElement("status",
            new XElement("created_at", Date(s.CreatedAt)),
            new XElement("id", s.Id),
            new XElement("text", s.Text),
            new XElement("source", "web"),
            new XElement("favorited", Favorites.Values.Any(f => f.Contains(s.Id)) ? "true" : "false"),
            new XElement("in_reply_to_status_id", s.InReplyTo?.ToString() ?? ""),
            new XElement("in_reply_to_user_id", ""),
            new XElement("retweet_count", 0),
            UserXml(s.Author));

        private XElement DirectXml(ApiDirectMessage d) => new XElement("direct_message",
            new XElement("id", d.Id),
            new XElement("text", d.Text),
            new XElement("created_at", Date(d.CreatedAt)),
            new XElement("sender_screen_name", d.Sender),
            UserXml(d.Sender, "sender"),
            UserXml(d.Recipient, "recipient"));

        private XElement UserXml(string screenName) => UserXml(screenName, "user");

        /// <summary>
        /// The id comes from string.GetHashCode, which .NET randomizes per process, so a user's id
        /// can differ between runs, unlike the fixed ids of the real service. Location and colors
        /// are constant, and the follower and friend counts are simply all other stored users.
        /// </summary>
        private XElement UserXml(string screenName, string element) => new XElement(element,
            new XElement("id", Math.Abs(screenName.GetHashCode() % 100000) + 1),
            new XElement("name", screenName.ToUpperInvariant()),
            new XElement("screen_name", screenName),
            new XElement("profile_image_url", "http://a0.twimg.com/profile_images/" + screenName + ".png"),
            new XElement("url", "http://example.com/" + screenName),
            new XElement("description", "I am " + screenName + " & friends"),
            new XElement("location", "Tokyo"),
            new XElement("followers_count", users.Count - 1),
            new XElement("friends_count", users.Count - 1),
            new XElement("statuses_count", Statuses.Count(s => s.Author == screenName)),
            new XElement("profile_sidebar_fill_color", "DDEEF6"),
            new XElement("profile_background_color", "C0DEED"));
    }
}
