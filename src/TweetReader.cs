using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

using PeldeVia.Timeline;
using TweetUtility;
using QueryParameter = TweetUtility.HTTP.QueryParameter;

namespace PeldeVia
{
    /// <summary>
    /// Polls every registered timeline on a shared timer, merges new posts by status ID, and keeps
    /// a per-timeline cache of older posts for scrolling back.
    /// </summary>
    public class TweetReader
    {
        bool isSSL = true;
        public bool IsSSL
        {
            get { return isSSL; }
            // A change is pushed to every registered timeline so they all use the same scheme;
            // timelines added later are aligned in AddTimeline.
            set
            {
                if (isSSL != value)
                {
                    isSSL = value;
                    foreach (var t in timelineList)
                    {
                        if (t.Value.IsSSL != isSSL)
                            t.Value.IsSSL = isSSL;
                    }
                }
            }
        }

        private OAuthTwitter oAuth = new OAuthTwitter();        

        private int _interval = 20;
        /// <summary>
        /// Seconds between timer ticks. A new value only takes effect on the next Start, because
        /// Start reads it when it sets the period.
        /// </summary>
        public int Interval
        {
            get
            {
                return _interval;
            }
            set
            {
                _interval = value;
            }
        }
        
        public event EventHandler<TweetReadEventArgs> Readed;
        public event EventHandler<TweetNetworkEventArgs> Network;

        public class TweetReadEventArgs : EventArgs
        {
            public TweetReadEventArgs(List<TweetStatusItem> statusList)
            {
                TweetStatusList = statusList;                
            }

            public List<TweetStatusItem> TweetStatusList { get; private set; }
        }

        /// <summary>
        /// Guards timelineList and statusItemList. Held only while the reader list is copied, so a
        /// slow network read never blocks AddTimeline or RemoveTimeline.
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// Serializes whole read passes, so a timer tick, a Reload and a GetTimeline never read at
        /// once and never update LastStatusID or FirstStatusID concurrently.
        /// </summary>
        private readonly object lockTimerObject = new object();
        
        private Timer readerTimer;
        
        private Dictionary<string, TimelineReaderBase> timelineList = new Dictionary<string, TimelineReaderBase>();
        private Dictionary<string, StatusItemInfo> statusItemList = new Dictionary<string, StatusItemInfo>();

        /// <summary>
        /// The first tick comes after 100 ms, then every Interval seconds. Calling Start again only
        /// reschedules the same timer.
        /// </summary>
        public void Start()
        {
            if (readerTimer == null)
                readerTimer = new Timer(ReadAction);

            readerTimer.Change(100, _interval * 1000);
        }

        public void Reload(Action reloadAction, bool isForceRead = false)
        {
            // The read runs off the UI thread. The callback is then marshalled to the WPF
            // dispatcher at Input priority, so reloadAction may touch UI elements.
            ThreadPool.QueueUserWorkItem((o) =>
            {
                ReadTweet(isForceRead ? TimelineReaderBase.ReadType.Force : TimelineReaderBase.ReadType.MinAccess);

                var action = new Action(() =>
                {
                    reloadAction();
                });

                App.Current.Dispatcher.BeginInvoke(action, System.Windows.Threading.DispatcherPriority.Input, null);
            });
        }

        /// <summary>
        /// Stop and Close assume Start has already created the timer; otherwise readerTimer is
        /// null.
        /// </summary>
        public void Stop()
        {
            readerTimer.Change(-1, -1);
        }

        public void Close()
        {
            readerTimer.Dispose();
        }

        /// <summary>
        /// A duplicate name is ignored and the first reader is kept, but a missing cache entry is
        /// still created, so both dictionaries end up with the same keys.
        /// </summary>
        public void AddTimeline(TimelineReaderBase timeline)
        {
            lock (lockObject)
            {
                if (!timelineList.ContainsKey(timeline.Name))
                {
                    if (timeline.IsSSL != isSSL)
                        timeline.IsSSL = isSSL;

                    timelineList.Add(timeline.Name, timeline);
                }

                if (!statusItemList.ContainsKey(timeline.Name))
                    statusItemList.Add(timeline.Name, new StatusItemInfo());
            }
        }

        public void RemoveTimeline(string name)
        {
            lock (lockObject)
            {
                if (timelineList.ContainsKey(name))
                    timelineList.Remove(name);

                if (statusItemList.ContainsKey(name))
                    statusItemList.Remove(name);
            }
        }

        public void UpdateTimelineToken(string accountID, string accessToken, string tokenSecret)
        {
            lock (lockObject)
            {
                foreach (var t in timelineList)
                {
                    if (t.Value.UserID == accountID)
                    {
                        t.Value.AccessToken = accessToken;
                        t.Value.TokenSecret = tokenSecret;
                    }
                }
            }
        }

        /// <summary>
        /// Returns merged posts in ascending ID order. Only Backward with a status ID yields posts;
        /// Forward merely moves each named reader's LastStatusID and returns an empty list.
        /// </summary>
        public List<TweetStatusItem> GetTimeline(List<string> names, TimelineDirection direction, long? statusID)
        {
            var result = new List<List<TweetStatusItem>>();

            // Held for the whole pass, like a timer read, so the two never move the same reader's
            // IDs or fetch with it at once.
            lock (lockTimerObject)
            {
                List<KeyValuePair<string, TimelineReaderBase>> readers;
                Dictionary<string, StatusItemInfo> infos;
                lock (lockObject)
                {
                    readers = timelineList.ToList();
                    infos = new Dictionary<string, StatusItemInfo>(statusItemList);
                }

                foreach (var t in readers)
                {
                    if (names.Contains(t.Key) && statusID.HasValue)
                    {
                        if (direction == TimelineDirection.Forward)
                        {
                            t.Value.LastStatusID = statusID.Value;
                        }
                        else
                        {
                            // The cache already reaches below statusID, so serve from it when it
                            // holds more than 40 older posts; otherwise fetch one more backward
                            // page and merge it with the cached posts taken before the fetch.
                            if (infos[t.Value.Name].FirstStatusID < statusID.Value)
                            {
                                var cacheList = infos[t.Value.Name].ItemList.Where(s => s.StatusID < statusID.Value).ToList();
                                int cachcCount = cacheList.Count();
                                if (cachcCount > 40)
                                {
                                    result.Add(cacheList.OrderByDescending(k => k.StatusID).Take(40).ToList());
                                }
                                else
                                    {
                                    var dataList = t.Value.GetTweet(TimelineReaderBase.ReadType.Force, TimelineDirection.Backward);
                                    if (dataList.Count > 0)
                                    {
                                        infos[t.Value.Name].ItemList.AddRange(dataList);
                                        infos[t.Value.Name].FirstStatusID = dataList.First().StatusID;                                    
                                    }

                                    dataList.AddRange(cacheList);
                                    result.Add(dataList.OrderByDescending(k => k.StatusID).Take(40).ToList());
                                }
                        }
                            else if (infos[t.Value.Name].FirstStatusID == statusID.Value)
                            {
                                t.Value.FirstStatusID = statusID.Value;
                                var dataList = t.Value.GetTweet(TimelineReaderBase.ReadType.Force, TimelineDirection.Backward);
                                if (dataList.Count > 0)
                                {
                                    result.Add(dataList);
                                    infos[t.Value.Name].ItemList.AddRange(dataList);
                                    infos[t.Value.Name].FirstStatusID = dataList.First().StatusID;
                                }
                            }
                            else
                            {
                                // statusID lies below the cache, for example the first scroll when
                                // FirstStatusID is still long.MaxValue. Pages are fetched until one
                                // holds a post older than statusID or a page brings nothing new.
                                var resultList = new List<TweetStatusItem>();
                                t.Value.FirstStatusID = statusID.Value;
                                bool isNext = true;
                                while (isNext)
                                {
                                    // The check runs before the fetch, so one more page is always
                                    // read after the stop condition is met.
                                    if (resultList.Any(s => s.StatusID < statusID.Value))
                                        isNext = false;

                                    var l = t.Value.GetTweet(TimelineReaderBase.ReadType.Force, TimelineDirection.Backward);
                                    if (l.Any(s => !resultList.Any(r => r.StatusID == s.StatusID)))
                                    {
                                        resultList.AddRange(l);
                                    }
                                    else
                                        isNext = false;
                                }

                                result.Add(resultList.OrderByDescending(k => k.StatusID).Take(40).ToList());

                                infos[t.Value.Name].ItemList.AddRange(resultList);
                                if (resultList.Count > 0)
                                    infos[t.Value.Name].FirstStatusID = resultList.First().StatusID;
                            }
                        }
                    }
                }
            }

            // Empty lists must go, because Min over an empty sequence below would throw.
            result.RemoveAll(l => l.Count == 0);

            var timelines = new List<TweetStatusItem>();
            if (direction == TimelineDirection.Backward && result.Count > 0)
            {
                // Cut-off at the highest of the per-timeline oldest IDs, so no timeline shows a
                // gap. For example, oldest IDs 500 and 800 give 800, and posts below 800 from the
                // first list are held back until a later scroll.
                var oldStatusID = result.Max((l) =>
                    {
                        return (from s in l
                                select s.StatusID).Min();
                    });

                result.ForEach((l) =>
                    {
                        timelines.AddRange(from s in l
                                           where s.StatusID >= oldStatusID
                                           select s);
                    });
            }

            if (timelines.Count > 0)
                timelines = (from x in timelines
                             orderby x.StatusID ascending
                             select x)
                                .ToList();

            return timelines;
        }

        /// <summary>
        /// Looks up one profile by screen name with the account's token. Returns null when the call
        /// fails or finds nobody.
        /// </summary>
        public TweetUserDetailItem GetUserProfile(string accountID, string userID)
        {
            var query = new List<QueryParameter>();
            query.Add(new QueryParameter("screen_name", userID));
            var detailList = GetUserItemList(GetResponseData(accountID, new Uri(TweetUtility.HTTP.GetAPIUrl(IsSSL) + "users/lookup.xml"), query));
            if (detailList.Count > 0)
                return detailList[0];

            return null;
        }

        /// <summary>
        /// Unauthenticated call. On failure the result keeps both flags at their default false,
        /// which cannot be told apart from "not following".
        /// </summary>
        public FriendshipInfo GetFriendshipInfo(string userID, string targetUserID)
        {
            var query = new List<QueryParameter>();
            query.Add(new QueryParameter("source_screen_name", userID));
            query.Add(new QueryParameter("target_screen_name", targetUserID));
            var response = GetResponseData(null, new Uri(HTTP.GetAPIUrl(IsSSL) + "friendships/show.xml"), query, false);
            var result = new FriendshipInfo() { UserID = userID, TargetUserID = targetUserID };
            if (response.Length > 0)
            {
                var docs = XElement.Parse(response);
                foreach (var d in docs.Descendants("source"))
                {
                    var followingElement = d.Element("following");
                    if (followingElement != null)
                        result.IsFollowing = Convert.ToBoolean(followingElement.Value);

                    var followerElement = d.Element("followed_by");
                    if (followerElement != null)
                        result.IsFollowed = Convert.ToBoolean(followerElement.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// Any failure, including an unknown accountID, yields an empty string; callers treat
        /// length 0 as "no data".
        /// </summary>
        private string GetResponseData(string accountID, Uri url, List<QueryParameter> query, bool isAuth = true)
        {
            try
            {
                if (isAuth)
                {
                    // The shared oAuth object's token is overwritten on each call, so concurrent
                    // calls for different accounts can race.
                    var account = PeldeVia.Setting.AXSetting.Accounts[accountID];
                    oAuth.Token = account.AccessToken.Value;
                    oAuth.TokenSecret = account.TokenSecret.Value;

                    return HTTP.GetResponsData(oAuth.GetOAuthWebRequest(url, query));                    
                }
                else
                    return HTTP.GetResponsNoAuth(url, query);
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        protected List<TweetUserDetailItem> GetUserItemList(string data)
        {
            if (data.Length > 0)
            {
                try
                {
                    var elementItem = XElement.Parse(data);
                    return StatusItem.ParseUserItem(elementItem).ToList();
                }
                catch (Exception)
                {
                    return new List<TweetUserDetailItem>();
                }
            }
            else
                return new List<TweetUserDetailItem>();
        }

        private void ReadAction(object state)
        {
            ReadTweet(TimelineReaderBase.ReadType.Normal);
        }

        private void ReadTweet(TimelineReaderBase.ReadType readType)
        {
            var isNetwork = false;

            try
            {
                lock (lockTimerObject)
                {
                    List<TimelineReaderBase> readerList;
                    Dictionary<string, StatusItemInfo> infos;
                    lock (lockObject)
                    {
                        readerList = timelineList.Values.ToList();
                        infos = new Dictionary<string, StatusItemInfo>(statusItemList);
                    }

                    // Timer ticks read only when at least one reader reports IsInterval; Force and
                    // other explicit reads always go ahead.
                    if (readerList.Any(t => t.IsInterval) || readType != TimelineReaderBase.ReadType.Normal)
                    {
                        List<TweetStatusItem> resultList = new List<TweetStatusItem>();

                        if (Network != null)
                        {
                            Network(this, new TweetNetworkEventArgs { NetworkStatus = NetworkStatus.Start });
                            isNetwork = true;
                        }
                        
                        readerList.ForEach(timeLine =>
                        {
                            var l = timeLine.GetTweet(readType, TimelineDirection.Forward);
                            resultList.AddRange(l);

                            // Assumes each reader returns posts oldest first, so Last holds the
                            // newest ID.
                            if(l.Count > 0 && l.Last().StatusID > infos[timeLine.Name].LastStatusID)
                                infos[timeLine.Name].LastStatusID = l.Last().StatusID;
                        });

                        // Taken once, so a handler removed after the check is still the one called.
                        var readed = Readed;
                        if (readed != null && statusItemList.Count > 0)
                        {
                            resultList = (from x in resultList
                                          orderby x.StatusID ascending
                                          select x)
                                           .ToList();

                            // Readed fires on a pool thread without waiting, so handlers must
                            // marshal to the UI themselves.
                            ThreadPool.QueueUserWorkItem(o =>
                            {
                                readed(this, new TweetReadEventArgs(resultList));
                            });
                        }

                        if (Network != null)
                        {
                            Network(this, new TweetNetworkEventArgs { NetworkStatus = NetworkStatus.Completed });
                            isNetwork = false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                if (Network != null)
                {
                    if (isNetwork)
                        Network(this, new TweetNetworkEventArgs { NetworkStatus = NetworkStatus.Completed });
                }
            }
        }

        private class StatusItemInfo
        {
            public StatusItemInfo()
            {
                // long.MaxValue means "nothing cached yet", so any real statusID compares as older
                // and takes the page-until-found branch.
                FirstStatusID = long.MaxValue;
                ItemList = new List<TweetStatusItem>();
            }
            internal long LastStatusID { get; set; }
            internal long FirstStatusID { get; set; }
            internal List<TweetStatusItem> ItemList { get; set; }
        }
    }
}
