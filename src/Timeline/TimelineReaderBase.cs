/*
 * Base class for timeline readers that throttle fetches, download XML or Atom from the timeline
 * service and turn it into TweetStatusItem lists. A derived reader supplies GetURL and
 * GetTimelineList. GetTweet compares the time since the last response with the chosen ReadType and
 * then either calls GetTimelineList or returns an empty list. GetResponse and the Get...ItemList
 * builders are the helpers for the download and parse steps. Parsing is driven by
 * StatusNameAttribute and DirectNameAttribute on TweetStatusItem and TweetUserItem properties,
 * which are gathered once into static maps. The OAuth client and the rate-limit counters are
 * static, so all reader instances share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TweetUtility;

namespace PeldeVia.Timeline
{
    public class TimelineReaderBase
    {
        /// <summary>
        /// Property-to-attribute maps filled by the static constructor; the Status maps drive
        /// parsing of status elements and the Direct maps drive parsing of direct_message elements.
        /// </summary>
        private static Dictionary<PropertyInfo, StatusNameAttribute> tweetItemAttributeList;
        private static Dictionary<PropertyInfo, StatusNameAttribute> tweetUserAttributeList;
        private static Dictionary<PropertyInfo, DirectNameAttribute> directItemAttributeList;
        private static Dictionary<PropertyInfo, DirectNameAttribute> directUserAttributeList;
        /// <summary>
        /// A single OAuth client shared by all readers; GetResponsUseAuth overwrites its token and
        /// secret before each request, so it carries the credentials of whichever reader called
        /// last.
        /// </summary>
        static OAuthTwitter oAuth;

        protected long minAccessSec = 150000000L;  //< 15秒（フォーカス時のフェッチ制限に使用）
        /// <summary>
        /// Intervals are kept in ticks of 100 ns: 600000000 ticks is 60 seconds, the default
        /// spacing between normal fetches.
        /// </summary>
        protected long accessInterval = 600000000L;
        protected bool isSSL = true;
        protected Uri timelineUri;

        /// <summary>
        /// A default DateTime has zero ticks, so before the first response the elapsed time exceeds
        /// every interval and the first GetTweet fetches; within this class only GetResponse moves
        /// it forward.
        /// </summary>
        protected DateTime lastAccessTime = new DateTime();

        protected virtual bool IsNeedAuth { get { return false; } }
        /// <summary>
        /// Changing the scheme rebuilds timelineUri at once, using whatever the derived GetURL
        /// returns at that moment.
        /// </summary>
        public bool IsSSL { get { return isSSL; } set { isSSL = value; timelineUri = GetTimelineUri(); } }
        public virtual string TimelineName { get { return "TimeLine"; } }
        public string AccessToken { get; set; }
        public string TokenSecret { get; set; }
        public string UserID { get; set; }
        public virtual string Name { get; set; }
        public virtual TimelineType TimelineType { get; protected set; }
        /// <summary>
        /// Static, so the last values read from any authenticated response are seen by every
        /// reader.
        /// </summary>
        public static int APILimit { get; protected set; }
        public static int APIRemaining { get; protected set; }
        public int AccessInterval
        {
            get
            {
                return (int)(accessInterval / TimeSpan.TicksPerSecond);
            }
            // Values under 30 are raised to 30 seconds: setting 10 stores 30 * 10,000,000 =
            // 300,000,000 ticks. The getter divides back by ticks per second and truncates to
            // whole seconds.
            set
            {
                int retValue = value < 30 ? 30 : value;
                accessInterval = retValue * TimeSpan.TicksPerSecond;
            }
        }
        public bool IsInterval
        {
            get
            {
                // Uses the same elapsed-time test as the Normal path of GetTweet.
                long interval = DateTime.Now.Ticks - lastAccessTime.Ticks;
                return interval > accessInterval;
            }
        }

        public enum ReadType
        {
            /// <summary>通常取得</summary>
            Normal = 0,
            /// <summary>前回アクセスから短時間の場合は取得せず</summary>
            MinAccess,
            /// <summary>間隔に関わらず取得</summary>
            Force,
        }

        /// <summary>直近の取得ID</summary>
        public long LastStatusID { get; set; }
        /// <summary>直近取得の一番古いID</summary>
        public long FirstStatusID { get; set; }

        // Constructer
        static TimelineReaderBase()
        {
            tweetItemAttributeList = new Dictionary<PropertyInfo, StatusNameAttribute>();
            tweetUserAttributeList = new Dictionary<PropertyInfo, StatusNameAttribute>();
            directItemAttributeList = new Dictionary<PropertyInfo, DirectNameAttribute>();
            directUserAttributeList = new Dictionary<PropertyInfo, DirectNameAttribute>();

            oAuth = new OAuthTwitter();

            //属性リスト作成
            PropertyInfo[] itemProperties = typeof(TweetStatusItem).GetProperties();
            PropertyInfo[] userProperties = typeof(TweetUserItem).GetProperties();

            foreach (var item in itemProperties)
            {
                var attrs = item.GetCustomAttributes(true);
                var twitAttr = attrs.FirstOrDefault(x => x is StatusNameAttribute) as StatusNameAttribute;
                if (twitAttr != null)
                {
                    tweetItemAttributeList.Add(item, twitAttr);
                }
                var dirAttr = attrs.FirstOrDefault(x => x is DirectNameAttribute) as DirectNameAttribute;
                if (dirAttr != null)
                {
                    directItemAttributeList.Add(item, dirAttr);
                }
            }

            foreach (var user in userProperties)
            {
                var attrs = user.GetCustomAttributes(true);
                var twitAttr = attrs.FirstOrDefault(x => x is StatusNameAttribute) as StatusNameAttribute;
                if (twitAttr != null)
                {
                    tweetUserAttributeList.Add(user, twitAttr);
                }
                var dirAttr = attrs.FirstOrDefault(x => x is DirectNameAttribute) as DirectNameAttribute;
                if (dirAttr != null)
                {
                    directUserAttributeList.Add(user, dirAttr);
                }
            }
        }

        /// <summary>
        /// TLの取得
        /// </summary>
        /// <param name="readType">読み込みタイプ</param>
        /// <param name="direction">読み込み方向</param>
        /// <returns></returns>
        public List<TweetStatusItem> GetTweet(ReadType readType = ReadType.Normal, TimelineDirection direction = TimelineDirection.Forward)
        {
            // Force fetches regardless of elapsed time, any type fetches once accessInterval has
            // passed, and MinAccess also fetches after only minAccessSec. With the defaults, 20 s
            // after the last response MinAccess fetches (20 > 15) while Normal returns an empty
            // list (20 < 60).
            long interval = DateTime.Now.Ticks - lastAccessTime.Ticks;
            if ((readType == ReadType.MinAccess && (interval > minAccessSec)) ||
                interval > accessInterval || readType == ReadType.Force)
            {
                // アクセス間隔を開ける
                return GetTimelineList(direction);
            }
            else
            {
                // When throttled the result is an empty list, not null, so callers can iterate it
                // without a check.
                return new List<TweetStatusItem>();
            }
        }

        /// <summary>
        /// Treats the last element as the newest and the first as the oldest, matching the reversed
        /// order the parsers produce. The last ID can only raise LastStatusID, and the first ID can
        /// only lower FirstStatusID, where 0 means not set yet. Example: stored First 100 and Last
        /// 200 with a list running from 150 to 250 gives First 100 and Last 250.
        /// </summary>
        protected void UpdateFirstLastStatusID(List<TweetStatusItem> list)
        {
            //未読Tweet数を数えれるようにidを保存しておく
            if (list.Count > 0)
            {
                long lid = list.Last().StatusID;
                if (LastStatusID < lid)
                {
                    LastStatusID = lid;
                }
            }
            if (list.Count > 0)
            {
                long fid = list.First().StatusID;
                if (FirstStatusID == 0)
                {
                    FirstStatusID = fid;
                }
                else if (FirstStatusID > fid)
                {
                    FirstStatusID = fid;
                }
            }
        }

        protected virtual string GetURL() { return string.Empty; }

        protected Uri GetTimelineUri()
        {
            return new Uri((isSSL ? "https://" : "http://") + GetURL());
        }

        /// <summary>
        /// Overridden by each reader to do the fetch; GetTweet returns whatever this gives, so the
        /// base version yields null.
        /// </summary>
        protected virtual List<TweetStatusItem> GetTimelineList(TimelineDirection direction) { return null; }

        /// <summary>
        /// OAuthを使用する場合
        /// </summary>
        /// <param name="url"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        protected string GetResponse(Uri url, List<TweetUtility.HTTP.QueryParameter> query)
        {
            string data;
            // Both request paths go through here so that lastAccessTime, which GetTweet's
            // throttling compares against, moves after every request that returns.
            if (IsNeedAuth)
            {
                data = GetResponsUseAuth(url, query);
            }
            else
            {
                data = HTTP.GetResponsNoAuth(url, query);
            }
            // Set even when the authenticated path caught an error and returned an empty string,
            // so a failed request still counts toward throttling.
            lastAccessTime = DateTime.Now;
            return data;
        }

        private string GetResponsUseAuth(Uri url, List<TweetUtility.HTTP.QueryParameter> query)
        {
            // The token and secret must be copied onto the shared client right before the request,
            // because other readers use the same instance.
            oAuth.Token = this.AccessToken;
            oAuth.TokenSecret = this.TokenSecret;
            try
            {
                var res = oAuth.GetOAuthWebRequest(url, query);
                // APICall制限確認
                var limit = res.Headers.Get("X-RateLimit-Limit");
                if (limit != null)
                {
                    APILimit = int.Parse(limit);
                }
                var remain = res.Headers.Get("X-RateLimit-Remaining");
                if (remain != null)
                {
                    APIRemaining = int.Parse(remain);
                }

                return HTTP.GetResponsData(res);
            }
            catch (Exception)
            {
                // Any failure yields an empty string. The item-list builders check data.Length and
                // return an empty list for it, so a failed call looks the same as a response with
                // no new items.
                return string.Empty;
            }
        }

        /// <summary>Itemのリスト作成</summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected List<TweetStatusItem> GetStatusItemList(string data, TweetItemType tweetItemType)
        {
            // Empty input and malformed XML both give an empty list. Each parsed item is tagged
            // with this reader's timeline name, account and the given item type.
            if (data.Length > 0)
            {
                try
                {
                    var xml = XElement.Parse(data);
                    var list = ParseStatusItem(xml);
                    list.ForEach(item =>
                    {
                        item.ExTimeline = TimelineName;
                        item.ExAccount = UserID;
                        item.ExItemType = tweetItemType;
                    });
                    return list;
                }
                catch (Exception)
                {
                    // データ値不正の場合
                    return new List<TweetStatusItem>();
                }
            }
            else
            {
                return new List<TweetStatusItem>();
            }
        }

        /// <summary>Status要素をリストに</summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        protected List<TweetStatusItem> ParseStatusItem(XElement xml)
        {
            List<TweetStatusItem> itemList = new List<TweetStatusItem>(128);

            // Descendants matches status elements at any depth, not only direct children of the
            // root.
            foreach (var status in xml.Descendants("status"))
            {
                var item = new TweetStatusItem();
                CreateTweetStatusItem(status, item);
                itemList.Add(item);
            }
            // Reverses document order; UpdateFirstLastStatusID takes the first item as the oldest
            // and the last as the newest.
            itemList.Reverse();
            return itemList;
        }

        /// <summary>XMlからTweetStatusItemに変換</summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private void CreateTweetStatusItem(XElement element, TweetStatusItem item)
        {
            // Each attributed property is read from the element named by its attribute. DateTime?
            // values go through Times.ConvertToDateTime, strings are taken as they are, and other
            // types go through Convert.ChangeType, so "42" for a long property gives 42L. The
            // "text" element is also HTML-decoded. A missing element leaves the property at its
            // default, and a conversion error skips only that property.
            foreach (var pi in tweetItemAttributeList)
            {
                if (!pi.Value.IsChild)
                {
                    try
                    {
                        var elem = element.Element(pi.Value.Name);
                        if (elem != null)
                        {
                            if (pi.Key.PropertyType == typeof(DateTime?))
                            {
                                pi.Key.SetValue(item, TweetUtility.Times.ConvertToDateTime(elem.Value), null);
                            }
                            else
                            {
                                object data;
                                if (pi.Key.PropertyType == typeof(string))
                                {
                                    data = elem.Value;
                                }
                                else
                                {
                                    data = Convert.ChangeType(elem.Value, pi.Key.PropertyType);
                                }
                                if (pi.Value.Name == "text")
                                {
                                    data = HTTP.HtmlDecode(data as string);
                                }
                                pi.Key.SetValue(item, data, null);
                            }
                        }
                        continue;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
                // A child property gets a new instance of the property's type, created by full
                // name from the assembly of this reader's runtime type.
                var childelem = element.Element(pi.Value.Name);
                if (childelem != null)
                {
                    var childitem = Assembly.GetAssembly(GetType()).CreateInstance(pi.Key.PropertyType.FullName);
                    if (childitem is TweetUserItem)
                    {
                        // Every mapped user field must be present as an element. A missing one
                        // makes .Value throw out of this method, and GetStatusItemList then
                        // returns an empty list for the whole response.
                        foreach (var newpi in tweetUserAttributeList)
                        {
                            object puttext = childelem.Element(newpi.Value.Name).Value;
                            if (newpi.Key.PropertyType != typeof(string))
                            {
                                puttext = Convert.ChangeType(puttext, newpi.Key.PropertyType);
                            }
                            newpi.Key.SetValue(childitem, puttext, null);
                        }
                    }
                    else if (childitem is TweetStatusItem)
                    {
                        // A nested status element is filled by the same mapping, recursively.
                        CreateTweetStatusItem(childelem, childitem as TweetStatusItem);
                    }
                    pi.Key.SetValue(item, childitem, null);
                }
            }
        }

        /// <summary>ユーザ情報からItemのリスト作成</summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected List<TweetStatusItem> GetUserItemList(string data)
        {
            if (data.Length > 0)
            {
                try
                {
                    var xml = XElement.Parse(data);
                    // Each user becomes a pseudo-status whose StatusID is the user ID and whose
                    // message is the profile description, so user results travel in the same list
                    // type as tweets.
                    var userlist = TweetUtility.StatusItem.ParseUserItem(xml);
                    var itemlist = new List<TweetStatusItem>();

                    userlist.ForEach(u =>
                    {
                        itemlist.Add(new TweetStatusItem()
                        {
                            StatusID = u.UserId,
                            TweetMessage = u.Description,
                            User = u
                        });
                    });
                    itemlist.ForEach(item =>
                    {
                        item.ExTimeline = TimelineName;
                        item.ExAccount = UserID;
                        item.ExItemType = TweetItemType.User;
                    });
                    return itemlist;
                }
                catch (Exception)
                {
                    // データ値不正の場合
                    return new List<TweetStatusItem>();
                }
            }
            else
            {
                return new List<TweetStatusItem>();
            }
        }

        /// <summary>Itemのリスト作成</summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected List<TweetStatusItem> GetStatusItemListByAtom(string data)
        {
            if (data.Length > 0)
            {
                try
                {
                    var xml = XElement.Parse(data);

                    // Atom elements live in this namespace, so every lookup below prefixes the
                    // local name with it.
                    XNamespace aw = XNamespace.Get("http://www.w3.org/2005/Atom");
                    List<TweetStatusItem> itemList = new List<TweetStatusItem>(128);

                    foreach (var entry in xml.Descendants(aw + "entry"))
                    {
                        // Each entry is converted inside its own try, so an entry that lacks an
                        // expected element or holds a malformed value is dropped and the rest are
                        // kept.
                        try
                        {
                            var item = new TweetStatusItem();
                            // The ID is the third colon-separated part of the id element; for
                            // example, "a:b:123" gives 123.
                            item.StatusID = Convert.ToInt64(entry.Element(aw + "id").Value.Split(':')[2]); // StatusID
                            item.CreateDate = DateTime.Parse(entry.Element(aw + "published").Value);
                            item.TweetMessage = HTTP.HtmlDecode(entry.Element(aw + "title").Value);
                            TweetUserItem userItem = new TweetUserItem();
                            // The avatar comes from the first link whose type is image/png; if no
                            // link matches, First throws and the entry is skipped.
                            userItem.ImageURL = entry.Elements(aw + "link").First((e) => e.Attribute("type").Value == "image/png").Attribute("href").Value;
                            var authorName = entry.Element(aw + "author").Element(aw + "name").Value;
                            // The author name is split as "id (display name)". For "alice (Alice
                            // Smith)", which has length 19, IdName is "alice", and Substring(5 +
                            // 2, 19 - 5 - 3) = Substring(7, 11) gives "Alice Smith" without the
                            // space and parentheses. A name with no space gives an empty UserName.
                            userItem.IdName = authorName.Split(' ')[0].Trim();
                            userItem.UserName = (authorName.Length > userItem.IdName.Length ? authorName.Substring(userItem.IdName.Length + 2, authorName.Length - userItem.IdName.Length - 3) : string.Empty);
                            item.User = userItem;
                            itemList.Add(item);
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }
                    itemList.ForEach(item =>
                    {
                        item.ExTimeline = TimelineName;
                        item.ExAccount = UserID;
                        item.ExItemType = TweetItemType.Tweet;
                    });
                    return itemList;
                }
                catch (Exception)
                {
                    // データ値不正の場合
                    return new List<TweetStatusItem>();
                }
            }
            else
            {
                return new List<TweetStatusItem>();
            }
        }

        /// <summary>Itemのリスト作成</summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected List<TweetStatusItem> GetDirectItemList(string data)
        {
            // Follows the same contract as GetStatusItemList, but tags every item as a direct
            // message.
            if (data.Length > 0)
            {
                try
                {
                    var xml = XElement.Parse(data);
                    var list = ParseDirectItem(xml);
                    list.ForEach(item =>
                    {
                        item.ExTimeline = TimelineName;
                        item.ExAccount = UserID;
                        item.ExItemType = TweetItemType.DirectMessage;
                    });
                    return list;
                }
                catch (Exception)
                {
                    // データ値不正の場合
                    return new List<TweetStatusItem>();
                }
            }
            else
            {
                return new List<TweetStatusItem>();
            }
        }

        /// <summary>Direct要素をリストに</summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        protected List<TweetStatusItem> ParseDirectItem(XElement xml)
        {
            List<TweetStatusItem> itemList = new List<TweetStatusItem>(128);

            foreach (var status in xml.Descendants("direct_message"))
            {
                // Unlike the status path, each direct message is converted inside its own try, so
                // one bad message is dropped without discarding the others.
                try
                {
                    var item = new TweetStatusItem();
                    CreateTweetDirectItem(status, item);
                    itemList.Add(item);
                }
                catch (Exception)
                {
                }
            }
            // Reversed to give the same first-oldest, last-newest order as ParseStatusItem.
            itemList.Reverse();
            return itemList;
        }

        /// <summary>XMlからTweetStatusItemに変換</summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private void CreateTweetDirectItem(XElement element, TweetStatusItem item)
        {
            // Uses the same property mapping as CreateTweetStatusItem but draws on the
            // DirectNameAttribute maps. Nested TweetStatusItem children are not recursed into, and
            // a child that is not a user is assigned just as it was created.
            foreach (var pi in directItemAttributeList)
            {
                if (!pi.Value.IsChild)
                {
                    try
                    {
                        var elem = element.Element(pi.Value.Name);
                        if (elem != null)
                        {
                            if (pi.Key.PropertyType == typeof(DateTime?))
                            {
                                pi.Key.SetValue(item, TweetUtility.Times.ConvertToDateTime(elem.Value), null);
                            }
                            else
                            {
                                object data;
                                if (pi.Key.PropertyType == typeof(string))
                                {
                                    data = elem.Value;
                                }
                                else
                                {
                                    data = Convert.ChangeType(elem.Value, pi.Key.PropertyType);
                                }
                                if (pi.Value.Name == "text")
                                {
                                    data = HTTP.HtmlDecode(data as string);
                                }
                                pi.Key.SetValue(item, data, null);
                            }
                        }
                        continue;
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }
                var childelem = element.Element(pi.Value.Name);
                if (childelem != null)
                {
                    var childitem = Assembly.GetAssembly(GetType()).CreateInstance(pi.Key.PropertyType.FullName);
                    if (childitem is TweetUserItem)
                    {
                        // A missing user field element throws here, and ParseDirectItem's
                        // per-message catch then drops this message.
                        foreach (var newpi in directUserAttributeList)
                        {
                            object puttext = childelem.Element(newpi.Value.Name).Value;
                            if (newpi.Key.PropertyType != typeof(string))
                            {
                                puttext = Convert.ChangeType(puttext, newpi.Key.PropertyType);
                            }
                            newpi.Key.SetValue(childitem, puttext, null);
                        }
                    }
                    pi.Key.SetValue(item, childitem, null);
                }
            }
        }
    }
}
