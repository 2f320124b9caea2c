/*
 * Coordinates reading and writing of Twitter timelines. One shared instance owns a TweetReader
 * that reads timelines and a TweetWriter that posts, deletes, favorites, follows and blocks. Each
 * write from the queued methods runs on the ThreadPool and is serialized through writerLock.
 * Column lists register their timelines through AddTimelines, where reference counts decide when a
 * timeline reader is built or torn down. Listeners register named read, write and delete actions
 * in three lock-guarded dictionaries. When the reader reports new statuses, reader_Read filters
 * them per read action, paces their delivery to the WPF dispatcher, then stores them in a
 * per-account, per-timeline cache that later read actions are replayed from.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using PeldeVia.Setting;

namespace PeldeVia
{
    /// <summary>
    /// ツイートを管理するクラスです。
    /// </summary>
    class TweetManager
    {
        /// <summary>
        /// 読み取り時のウェイト算出の基準時間
        /// </summary>
        private const int READ_DELAY_TIME = 4000;
        /// <summary>
        /// 読み取り時のウェイトの最大値
        /// </summary>
        private const int READ_DELAY_MAX = 120;
        /// <summary>
        /// キャッシュするツイートの最大数
        /// </summary>
        private const int STATUS_LIST_MAX = 400;

        /// <summary>
        /// 現在のTweetManagerインスタンスを取得します。
        /// </summary>
        public static TweetManager Current
        {
            // Returns the instance built by the static initializer below;
            // SendTweet(TweetEventArgs) also routes its direct-message case through this property.
            get { return _current; }
        }
        /// <summary>
        /// Built during type initialization, so the constructor's reads of AXSetting and its
        /// subscriptions to the settings Changed events happen the first time any TweetManager
        /// member is touched.
        /// </summary>
        private static TweetManager _current = new TweetManager();

        /// <summary>
        /// ツイート設定が操作された時に発生します。（投稿フォーム等への反映に使用）
        /// </summary>
        public event EventHandler<TweetEventArgs> SetTweet;
        /// <summary>
        /// ツイート動作が操作された時に発生します。（RT等の単純ツイートが操作された時に発生）
        /// </summary>
        public event EventHandler<TweetEventArgs> Tweet;
        /// <summary>
        /// タイムラインリストが追加された時に発生します。（カラム追加等に使用）
        /// </summary>
        public event EventHandler<TweetListEventArgs> ListAdd;
        /// <summary>
        /// タイムラインリストが削除された時に発生します。（カラム削除等に使用）
        /// </summary>
        public event EventHandler<TweetListEventArgs> ListRemove;
        /// <summary>
        /// ネットワーク状態が変更された時に発生します。
        /// </summary>
        public event EventHandler<TweetNetworkEventArgs> Network;

        /// <summary>
        /// ThreadPoolの最小スレッド数
        /// </summary>
        private int minWorker;
        /// <summary>
        /// ThreadPoolの最小スレッド数(IO)
        /// </summary>
        private int minIOC;
        /// <summary>
        /// 最大スレッド数
        /// </summary>
        private int threadMax;

        /// <summary>
        /// 読み取りアクションのリスト
        /// </summary>
        private Dictionary<string, ReaderAction> readActionList = new Dictionary<string, ReaderAction>();
        /// <summary>
        /// 読み取りアクションリストのロック
        /// </summary>
        private object readActionListLock = new object();
        /// <summary>
        /// 書き込みアクションのリスト
        /// </summary>
        private Dictionary<string, WriteAction> writeActionList = new Dictionary<string, WriteAction>();
        /// <summary>
        /// 書き込みアクションリストのロック
        /// </summary>
        private object writeActionListLock = new object();
        /// <summary>
        /// 削除アクションのリスト
        /// </summary>
        private Dictionary<string, DeleteAction> deleteActionList = new Dictionary<string, DeleteAction>();
        /// <summary>
        /// 削除アクションリストのロック
        /// </summary>
        private object deleteActionListLock = new object();

        /// <summary>
        /// 読み取り処理クラスのインスタンス
        /// </summary>
        private TweetReader reader = new TweetReader();
        /// <summary>
        /// 書き込み処理クラスのインスタンス
        /// </summary>
        private TweetWriter writer = new TweetWriter();
        /// <summary>
        /// 書き込み処理クラスのロック
        /// </summary>
        private object writerLock = new object();

        /// <summary>
        /// タイムライン読み出しリスト
        /// </summary>
        /// <remarks>
        /// ※Key：タイムライン名
        /// </remarks>
        private Dictionary<string, List<TweetTimeline>> timelineList = new Dictionary<string, List<TweetTimeline>>();
        /// <summary>
        /// タイムライン読み出し参照リスト
        /// </summary>
        private RefCounter<TweetTimeline> timelineRefCount = new RefCounter<TweetTimeline>();
        /// <summary>
        /// タイムライン読み出しリストの要素リスト
        /// </summary>
        private Dictionary<TweetTimeline, TweetTimelineItem> timelineItemList = new Dictionary<TweetTimeline, TweetTimelineItem>();

        /// <summary>
        /// タイムライン読み取りReader
        /// </summary>
        private Dictionary<string, Timeline.TimelineReaderBase> timelineReaderList = new Dictionary<string, Timeline.TimelineReaderBase>();

        /// <summary>
        /// ツイートデータを一時格納するリスト（Key：アカウントID  Class<Key：タイムラインID  Value：ツイートデータ>）
        /// </summary>
        private Dictionary<string, Dictionary<string, Dictionary<long, TweetStatusItem>>> statusItemList = new Dictionary<string, Dictionary<string, Dictionary<long, TweetStatusItem>>>();
        /// <summary>
        /// ツイートデータ一時格納リストのロック
        /// </summary>
        private object statusItemListLock = new object();

        /// <summary>
        /// 再更新が有効なタイムラインリスト
        /// </summary>
        private List<TimelineType> timelineTypes = new List<TimelineType>()
        {
            TimelineType.Home,  //ホームタイムライン
            TimelineType.Direct,   //ダイレクトメッセージ
            TimelineType.Favorite,     //ファボられた一覧
            TimelineType.Mentions, //リプ一覧
            TimelineType.Search,  //通常の単語検索、公式RT等の一覧
            TimelineType.User,    //ユーザーのツイート一覧
        };

        /// <summary>
        /// ユーザー情報を格納するリスト（Key:UserID）
        /// </summary>
        private AXCacheList<string, TweetUserDetailItem> userDetailItemList = new AXCacheList<string, TweetUserDetailItem>() { Interval = 1800 };

        /// <summary>
        /// TweetManagerクラスのインスタンスを初期化します。
        /// </summary>
        public TweetManager()
        {
            //イベント登録
            reader.Readed += new EventHandler<TweetReader.TweetReadEventArgs>(reader_Read);
            // Both handlers are attached before any timeline is added or StartRead is called, so
            // the first batch the reader reports already goes to reader_Read and network changes
            // to reader_Network.
            reader.Network += new EventHandler<TweetNetworkEventArgs>(reader_Network);

            //設定項目の監視
            AXSetting.Tweet.Changed += (s, e) =>
                {
                    // Only the SSL flag is mirrored from the tweet settings: when it changed, the
                    // reader and writer are switched together so reads and writes follow the same
                    // setting.
                    if (AXSetting.Tweet.UseSSL.IsChanged)
                    {
                        reader.IsSSL = AXSetting.Tweet.UseSSL.Value;
                        writer.IsSSL = AXSetting.Tweet.UseSSL.Value;
                    }
                };
            // Runs on every timeline-settings change and does two things in order: it first writes
            // fixed intervals when automatic adjustment has just been switched off, then pushes
            // any changed per-type interval to the live readers.
            AXSetting.Timeline.Changed += (s, e) =>
                {
                    //自動調整設定を適応
                    if (AXSetting.Timeline.UserAdjustInterval.IsChanged
                        && AXSetting.Timeline.UserAdjustInterval.Value == false)
                    {
                        // Fixed fallback intervals used when adjustment is turned off; Home and
                        // Search reuse READ_DELAY_MAX and so get 120, while the other four types
                        // get their own literal values.
                        AXSetting.Timeline.TimelineItems[TimelineType.Home].Interval.Value = READ_DELAY_MAX;
                        AXSetting.Timeline.TimelineItems[TimelineType.Direct].Interval.Value = 300;
                        AXSetting.Timeline.TimelineItems[TimelineType.Favorite].Interval.Value = 3600;
                        AXSetting.Timeline.TimelineItems[TimelineType.Mentions].Interval.Value = 180;
                        AXSetting.Timeline.TimelineItems[TimelineType.Search].Interval.Value = READ_DELAY_MAX;
                        AXSetting.Timeline.TimelineItems[TimelineType.User].Interval.Value = 300;
                    }
                    //更新間隔の変更監視
                    if (AXSetting.Timeline.TimelineItems.IsChanged)
                    {
                        // Only the six types listed in timelineTypes are examined, so an interval
                        // change for any other TimelineType stays in settings and is not pushed to
                        // a running reader here.
                        timelineTypes.ForEach(t =>
                            {
                                if (AXSetting.Timeline.TimelineItems[t].IsChanged)
                                {
                                    // Every registered reader of the changed type gets the new
                                    // interval, not just the first; two search columns both pick
                                    // up a new Search interval. Only readers kept in
                                    // timelineReaderList are reached, which is the map AddTimeline
                                    // fills.
                                    foreach (var timelineReader in this.timelineReaderList)
                                    {
                                        if (timelineReader.Value.TimelineType == t)
                                        {
                                            timelineReader.Value.AccessInterval = AXSetting.Timeline.TimelineItems[t].Interval.Value;
                                        }
                                    }
                                }
                            });
                    }
                };

            //初期化
            reader.IsSSL = AXSetting.Tweet.UseSSL.Value;
            // The initial SSL state is taken from settings once here; later changes arrive through
            // the Tweet.Changed handler above.
            writer.IsSSL = AXSetting.Tweet.UseSSL.Value;

            //································
            //スレッド制御数の初期化
            //································
            ThreadPool.GetMinThreads(out minWorker, out minIOC);
            // The pool minimums read just above are kept so reader_Read can restore them after an
            // empty batch, and threadMax caps how far reader_Read may raise the worker minimum: 5
            // on a single-processor machine, 20 otherwise.
            if (Environment.ProcessorCount == 1)
            {
                threadMax = 5;
            }
            else
            {
                threadMax = 20;
            }
        }

        /// <summary>
        /// このクラスで管理しているツイートの読み取り処理を停止します。
        /// </summary>
        public void Close()
        {
            // Stops only the reader; write work items already queued on the ThreadPool and
            // callbacks already posted to the dispatcher still run, and the registered actions and
            // the status cache are left in place.
            reader.Close();
        }

        /// <summary>
        /// タイムラインリストを追加します。
        /// </summary>
        /// <param name="name">リスト名</param>
        /// <param name="title">リストタイトル</param>
        /// <param name="filter">リストのフィルタ動作</param>
        /// <param name="timeline">リストが取得するタイムラインの情報</param>
        public void AddList(string name, string title, Func<TweetStatusItem, bool> filter, List<TweetTimeline> timeline)
        {
            // The manager keeps no record of the list itself, so when nobody is subscribed to
            // ListAdd the call has no effect at all.
            if (ListAdd != null)
            {
                var eventArgs = new TweetListEventArgs()
                {
                    Name = name,
                    Filter = filter,
                    Title = title
                };
                // The timelines are handed to the event args one by one, in the order of the given
                // list, before the single ListAdd call.
                timeline.ForEach(t => { eventArgs.AddTimeline(t); });
                ListAdd(this, eventArgs);
            }
        }

        /// <summary>
        /// タイムラインリストを削除します。
        /// </summary>
        /// <param name="name">リスト名</param>
        public void RemoveList(string name)
        {
            if (ListRemove != null)
            {
                // Only the name is sent, so handlers must find the column by name; the timelines
                // the column read are not touched here, RemoveTimelines releases them.
                ListRemove(this, new TweetListEventArgs() { Name = name });
            }
        }

        /// <summary>
        /// タイムラインリストを追加します。
        /// </summary>
        /// <param name="name">リスト名</param>
        /// <param name="timelines">リストのタイムライン情報</param>
        public void AddTimelines(string name, List<TweetTimeline> timelines)
        {
            // A null or empty list is ignored entirely, so an existing registration under the same
            // name stays as it was instead of being cleared.
            if (timelines != null && timelines.Count > 0)
            {
                //すでにリストが登録されている場合
                if (timelineList.ContainsKey(name))
                {
                    //既存リストを取得
                    var temp = timelineList[name];

                    //重複している項目は優先順位をそのままに、取得設定の変更と実行状態の増減を行う
                    RemoveTimelineList(temp);

                    //重複を除いた要素追加
                    timelineList[name] = timelines;
                }
                //リストが登録されていない場合、リストを追加
                else
                {
                    // The caller's list object itself is stored, so RemoveTimelines later releases
                    // whatever that same list holds at that time.
                    timelineList.Add(name, timelines);
                }
                // The new list is counted after the old one was released, so a timeline present in
                // both lists and referenced by no other list first has its reader and cached
                // statuses removed and is then rebuilt here with a fresh reader.
                AddTimelineList(timelines);
            }
        }

        /// <summary>
        /// タイムラインリストを削除します。
        /// </summary>
        /// <param name="name">リスト名</param>
        public void RemoveTimelines(string name)
        {
            //現在個別削除はできない（削除は全件のみ）
            if (timelineList.ContainsKey(name))
            {
                //参照が無くなるタイムラインの実行停止を行う
                RemoveTimelineList(timelineList[name]);

                //除去
                timelineList.Remove(name);
            }
        }

        /// <summary>
        /// 追加読み出しを追加します。
        /// </summary>
        /// <param name="timeline">読み出し処理</param>
        public void AddTimeline(Timeline.TimelineReaderBase timeline)
        {
            //更新間隔の設定を適応
            if (AXSetting.Timeline.TimelineItems.ContainsKey(timeline.TimelineType))
            {
                // Only types that have a settings entry get an interval here; a reader of any
                // other type keeps the AccessInterval it was built with.
                timeline.AccessInterval = AXSetting.Timeline.TimelineItems[timeline.TimelineType].Interval.Value;
            }

            //タイムライントラッキング用に外部からTimelineReaderに参照リスト
            if (!timelineReaderList.ContainsKey(timeline.Name))
            {
                // Readers are tracked by Name so ReadTimeline and the interval handler can find
                // them; when a reader with the same Name is already present, the first one stays
                // in this map, yet the new one is still handed to the reader below.
                timelineReaderList.Add(timeline.Name, timeline);
            }

            //Readerに追加
            reader.AddTimeline(timeline);
        }

        /// <summary>
        /// 追加読み出しを削除します。
        /// </summary>
        /// <param name="timelineName">タイムラインの名称</param>
        public void RemoveTimeline(string timelineName)
        {
            //キャッシュされたツイートデータを除去
            RemoveStatusItemList(timelineName);
            //登録されたタイムライン読み出し処理を除去
            if (timelineReaderList.ContainsKey(timelineName))
            {
                // Removing the tracking entry first means the interval handler and ReadTimeline
                // stop finding this reader before the reader itself drops it.
                timelineReaderList.Remove(timelineName);
            }

            // timelineName is used as the cache's timeline key, the tracking key and the argument
            // to reader.RemoveTimeline, so cached statuses are cleared only when their ExTimeline
            // equals this name.
            reader.RemoveTimeline(timelineName);
        }

        /// <summary>
        /// 読み出しの認証情報を更新します。
        /// </summary>
        /// <param name="accountID">アカウントID</param>
        /// <param name="accessToken">アクセストークン</param>
        /// <param name="tokenSecret">トークンシークレット</param>
        public void UpdateTimelineToken(string accountID, string accessToken, string tokenSecret)
        {
            // Forwarded unchanged to the reader; the readers kept in timelineReaderList are not
            // updated here.
            reader.UpdateTimelineToken(accountID, accessToken, tokenSecret);
        }

        /// <summary>
        /// 読み取り完了時アクションを登録します、
        /// </summary>
        /// <param name="actionName">アクション名</param>
        /// <param name="action">登録するアクション</param>
        public void AddReadAction(string actionName, ReaderAction action)
        {

            // The replay below is queued while the lock is held but runs later on a pool thread,
            // so the new action receives everything already cached and, independently, any batch
            // reader_Read delivers; the two streams can interleave.
            lock (readActionListLock)
            {
                if (readActionList.ContainsKey(actionName))
                {
                    // Registering an existing name replaces its action; the old action gets no
                    // further batches from reader_Read, but a cache replay already queued for it
                    // still runs.
                    readActionList[actionName] = action;
                }
                else
                {
                    readActionList.Add(actionName, action);
                }

                ThreadPool.QueueUserWorkItem(o =>
                    {
                        // The captured action, not the dictionary entry, is replayed, so removing
                        // or replacing the name in the meantime does not stop this replay.
                        ReadFromCacheList(action);
                    });
            }
        }

        /// <summary>
        /// 読み取り完了時アクションを削除します、
        /// </summary>
        /// <param name="actionName">登録されたアクション名</param>
        public void RemoveReadAction(string actionName)
        {
            lock (readActionListLock)
            {
                // Removing an unknown name has no effect because Dictionary.Remove just returns
                // false; a replay already queued for the action keeps running.
                readActionList.Remove(actionName);
            }
        }

        /// <summary>
        /// 書き込み完了時アクションを登録します。
        /// </summary>
        /// <param name="actionName">アクション名</param>
        /// <param name="action">登録するアクション</param>
        public void AddWriteAction(string actionName, WriteAction action)
        {
            lock (writeActionListLock)
            {
                // Same replace-or-add rule as read actions, but with no replay: a write action
                // only sees writes that finish after it is registered.
                if (writeActionList.ContainsKey(actionName))
                {
                    writeActionList[actionName] = action;
                }
                else
                {
                    writeActionList.Add(actionName, action);
                }
            }
        }

        /// <summary>
        /// 書き込み完了時アクションを削除します。
        /// </summary>
        /// <param name="actionName">アクション名</param>
        public void RemoveWriteAction(string actionName)
        {
            lock (writeActionListLock)
            {
                // Dispatches DoWriteAction already posted for this action still run, since they
                // were queued before the removal.
                writeActionList.Remove(actionName);
            }
        }

        /// <summary>
        /// 削除完了時アクションを登録します。
        /// </summary>
        /// <param name="actionName">アクション名</param>
        /// <param name="action">登録するアクション</param>
        public void AddDeleteAction(string actionName, DeleteAction action)
        {
            lock (deleteActionListLock)
            {
                // Delete actions follow the same replace-by-name rule; only deletions reported
                // after registration reach them.
                if (deleteActionList.ContainsKey(actionName))
                {
                    deleteActionList[actionName] = action;
                }
                else
                {
                    deleteActionList.Add(actionName, action);
                }
            }
        }

        /// <summary>
        /// 削除完了時アクションを削除します。
        /// </summary>
        /// <param name="actionName">アクション名</param>
        public void RemoveDeleteAction(string actionName)
        {
            lock (deleteActionListLock)
            {
                // Removing an unknown name has no effect; callbacks already posted for the action
                // still run.
                deleteActionList.Remove(actionName);
            }
        }

        /// <summary>
        /// タイムライン取得処理を開始します。
        /// </summary>
        public void StartRead()
        {
            // AddTimelineList calls this again after every batch of timelines, including when
            // reading is already running.
            reader.Start();
        }

        /// <summary>
        /// タイムライン取得を再始動します。
        /// </summary>
        /// <param name="reloadAction">再始動時アクション</param>
        public void Reload(Action reloadAction)
        {
            // SendTweet and the Twitter media path call this after posting so the new status can
            // be read back, passing an empty action.
            reader.Reload(reloadAction, false);
        }

        /// <summary>
        /// タイムラインをリロードを行います。
        /// </summary>
        /// <param name="timelineName">タイムラインキー</param>
        /// <param name="type">タイムラインリストの動作タイプ</param>
        public void ReadTimeline(string timelineName, ListType type, TimelineDirection direction, long statusID, Action completeAction = null)
        {
            // All lookup and fetching happens on a pool thread, so the caller returns at once;
            // completeAction is posted afterwards even when no read action matched.
            ThreadPool.QueueUserWorkItem(s =>
                {
                    List<TweetStatusItem> cachedStatusItemList;
                    ReaderAction action = null;
                    List<string> timelineNameList = new List<string>();
                    // The column name plus Read (for example main becomes mainRead) is used both
                    // to find the column's timeline list in timelineList and its action in
                    // readActionList.
                    string key = timelineName + "Read";

                    // Three ways of choosing which readers to page are tried in order: a
                    // registered column list under the key, then a single reader named
                    // timelineName, then every reader whose type matches type.
                    if (timelineList.ContainsKey(key))
                    {
                        //リスト名に一致したタイムラインを取得し、参照しているタイムラインのタイムラインリストに追加
                        timelineNameList = timelineItemList.Where(item => timelineList[key].Contains(item.Key)).Select(t => t.Value.Name).ToList();
                    }
                    else if (timelineReaderList.ContainsKey(timelineName))
                    {
                        timelineNameList = new List<string>() { timelineReaderList[timelineName].Name };
                    }
                    else
                    {
                        // A Group request that matched neither a column list nor a reader name
                        // falls back to Home.
                        if (type == ListType.Group)
                        {
                            // Readers are then chosen by comparing the TimelineType name with the
                            // ListType name as text, so a ListType value whose name no
                            // TimelineType shares selects no reader and the fetch list is empty.
                            type = ListType.Home;
                        }
                        //動作タイプに一致したタイムラインを取得し、参照しているタイムラインのタイムラインリストに追加
                        timelineNameList = timelineReaderList.Values.Where(t => t.TimelineType.ToString() == type.ToString()).Select(t => t.Name).ToList();
                    }

                    //指定した状態の情報を取得
                    cachedStatusItemList = reader.GetTimeline(timelineNameList, direction, statusID);
                    // Backward pages are reversed so items reach the UI in the opposite order to
                    // what GetTimeline returned; both directions are then limited to the first 40
                    // items below.
                    if (direction == TimelineDirection.Backward)
                    {
                        cachedStatusItemList.Reverse();
                    }

                    // The action is read under the lock and used outside it, so the lock is not
                    // held while posting to the dispatcher.
                    lock (readActionListLock)
                    {
                        if (readActionList.ContainsKey(key))
                        {
                            action = readActionList[key];
                        }
                    }

                    //動作イベントの実施
                    if (action != null)
                    {
                        // At most 40 items are handled per call; of 60 fetched statuses the last
                        // 20 are neither shown nor cached. Items passing the filter are posted
                        // with animation skipped, every one of the 40 is cached whether it passed
                        // or not, and when no action exists nothing is cached.
                        foreach (TweetStatusItem statusItem in cachedStatusItemList.Take(40))
                        {
                            if (action.Filter(statusItem))
                            {
                                var eventArgs = new TweetStatusEventArgs()
                                {
                                    StatusItem = statusItem,
                                    Direction = direction,
                                    IsSkipAddAnimation = true
                                };
                                // Posted without the per-item sleep used in reader_Read, so a page
                                // of up to 40 items is queued at Background priority in one burst.
                                Application.Current.Dispatcher.BeginInvoke(action.Action, DispatcherPriority.Background, eventArgs);
                            }
                            // Statuses already cached under the same account, timeline and ID are
                            // skipped by AddStatusItemList, so paging over an overlap adds no
                            // copies.
                            AddStatusItemList(statusItem);
                        }
                    }

                    //完了時イベントの実施
                    if (completeAction != null)
                    {
                        // Posted after the item dispatches and at the same Background priority, so
                        // the dispatcher runs it after those items.
                        Application.Current.Dispatcher.BeginInvoke(completeAction, DispatcherPriority.Background);
                    }
                });
        }

        /// <summary>
        /// ツイートを行います（主に入力フォーム、リプライで使用）。
        /// </summary>
        /// <param name="accountID">アカウントID</param>
        /// <param name="message">メッセージ</param>
        /// <param name="replyStatusId">返信先の情報ID</param>
        public void SetTweetMessage(string accountID, string message, long replyStatusId)
        {
            TweetType tweetType = TweetType.Tweet;
            // A replyStatusId of 0 marks a plain tweet; any other value, for example 12345, makes
            // it a Reply carrying that ID.
            if (replyStatusId != 0)
            {
                tweetType = TweetType.Reply;
            }
            var eventArgs = new TweetEventArgs()
            {
                AccountID = accountID,
                Tweet = message,
                ReplyToStatusID = replyStatusId,
                Type = tweetType
            };

            //イベントの発生
            if (SetTweet != null)
            {
                // Raised synchronously on the caller's thread; nothing is sent here, the args only
                // reach the SetTweet handlers.
                SetTweet(this, eventArgs);
            }
        }

        /// <summary>
        /// リツイートを行います（主に入力フォームで使用）。
        /// </summary>
        /// <param name="accountID">アカウントID</param>
        /// <param name="message">メッセージ</param>
        /// <param name="statusId">返信先の情報ID</param>
        public void SetReTweetMessage(string accountID, string message, long statusId)
        {
            // Unlike SetTweetMessage, the status ID goes into TargetStatusID, which
            // SendTweet(TweetEventArgs) reads for the ReTweet case.
            var eventArgs = new TweetEventArgs()
            {
                AccountID = accountID,
                Tweet = message,
                Type = TweetType.ReTweet,
                TargetStatusID = statusId
            };

            //イベントの発生
            if (SetTweet != null)
            {
                SetTweet(this, eventArgs);
            }
        }

        /// <summary>
        /// ツイートを送信します。
        /// </summary>
        /// <param name="e">Tweetイベント</param>
        public void SendTweet(TweetEventArgs e)
        {
            // Only the two callbacks are copied out of the args; each case below reads different
            // fields of e.
            SendAction action = new SendAction()
            {
                Complete = e.Complete,
                Failed = e.Failed
            };

            // ReTweet uses AccountID and TargetStatusID, DirectMessage uses Tweet and
            // SendToUserID, and every other type, Tweet and Reply included, posts text with
            // ReplyToStatusID.
            switch (e.Type)
            {
                case TweetType.ReTweet:
                   SendReTweet(e.AccountID, e.TargetStatusID, action);
                    break;

                case TweetType.DirectMessage:
                    // Called through the static Current instead of this instance; the two are the
                    // same object whenever this manager is the one Current returns.
                    Current.SendDirectMessage(e.AccountID, e.Tweet, e.SendToUserID, action);
                    break;

                default:
                // An attached file switches to the upload path, whose handling depends on the
                // configured tweet service.
                if (e.AttachedFile == null)
                {
                    SendTweet(e.AccountID, e.Tweet, e.ReplyToStatusID, action);
                }
                else
                {
                    TweetForAttach(e.AccountID, e.Tweet, e.ReplyToStatusID, e.AttachedFile, action);
                }
                    break;
            }



        }

        /// <summary>
        /// ツイートを送信します。
        /// </summary>
        /// <param name="accountID">アカウントID</param>
        /// <param name="message">メッセージ</param>
        /// <param name="replyStatusId">返信先の情報ID</param>
        /// <param name="action">完了、失敗時アクション</param>
        public void SendTweet(string accountID, string message, long replyStatusId, SendAction action)
        {

            // Returns at once; the post, the reload and the callbacks all run on a pool thread.
            ThreadPool.QueueUserWorkItem(s =>
                {
                    try
                    {
                        // The lock is held across both the post and the Reload call, so other
                        // writes wait until the reload has been requested.
                        lock (writerLock)
                        {
                            writer.Tweet(accountID, message, replyStatusId);
                            // Asks the reader to restart so the newly posted status can be read
                            // back; the empty action means nothing extra runs when that happens.
                            Reload(() =>
                                {
                                });
                        }
                        if (action != null && action.Complete != null)
                        {
                            // Complete is posted at Input priority, above the Background priority
                            // used for Failed and for timeline items, so success is handled ahead
                            // of pending Background work.
                            Application.Current.Dispatcher.BeginInvoke(action.Complete, DispatcherPriority.Input);
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception, from the writer or from Reload, lands here; the error
                        // message is posted first and Failed after it, both at Background
                        // priority, so Failed runs after the message.
                        Application.Current.Dispatcher.BeginInvoke(
                            new Action(() =>
                                {
                                    MessageManager.ShowMessage(null, "MSG10002");
                                }), DispatcherPriority.Background);
                        if (action != null && action.Failed != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(action.Failed, DispatcherPriority.Background);
                        }
                    }
                });
        }

        /// <summary>
        /// Posts a tweet with a file: with the Twitter service the file goes up together with the
        /// tweet, while the other services upload the file first and return a URL that is appended
        /// to the text, which is then posted through SendTweet.
        /// </summary>
        public void TweetForAttach(string accountID, string message, long replyStatusId, FileInfo fileInfo, SendAction action)
        {

            ThreadPool.QueueUserWorkItem(s =>
            {
                try
                {
                    // tweetMedia stays true for every service except Twitter, meaning the text
                    // still has to be posted with the URL; url starts empty, so a service value
                    // that matches no case still posts the text with a single space appended.
                    bool tweetMedia = true;
                    string url = string.Empty;

                    lock (writerLock)
                    {
                        // The service setting is read once inside the lock, so a change during the
                        // upload does not affect this post.
                        switch (AXSetting.Tweet.TweetService.Value)
                        {
                            case AXSetting.TweetService.Twitter:
                                writer.TweetWithMedia(accountID, message, replyStatusId, fileInfo);
                                Reload(() =>
                                {
                                });
                                // The Twitter path already posted the text together with the
                                // media, so no second tweet is sent.
                                tweetMedia = false;
                                break;
                            case AXSetting.TweetService.TwitPic:
                                // TwitPic and Imgly receive the message along with the file, while
                                // yfrog and TwipplePhoto receive only the file; each returns the
                                // URL to append.
                                url = writer.UploadForTwitpic(accountID, message, fileInfo);
                                break;
                            case AXSetting.TweetService.yfrog:
                                url = writer.UploadForYFrog(accountID, fileInfo);
                                break;
                            case AXSetting.TweetService.TwipplePhoto:
                                url = writer.UploadForTwipplePhoto(accountID, fileInfo);
                                break;
                            case AXSetting.TweetService.Imgly:
                                url = writer.UploadForImgly(accountID, message, fileInfo);
                                break;
                        }
                    }

                    // This part runs outside writerLock; SendTweet takes the lock again on its own
                    // pool thread.
                    if (tweetMedia)
                    {
                        // Keeps the text within 140 characters: a 130-character message with a
                        // 20-character URL gives 130+20+1 = 151, so the message is cut to 140-20-1
                        // = 119 characters and the result is 119+1+20 = 140. A URL of 140
                        // characters or more gives Substring a negative length, which throws into
                        // the catch below.
                        if ((message.Length + url.Length + 1) > 140)
                        {
                            message = message.Substring(0, 140 - url.Length - 1);
                        }
                        message = message + " " + url;

                        // Handing off to SendTweet queues another work item, so a failure while
                        // posting is reported through SendTweet's message and action.Failed, not
                        // through this method's catch.
                        SendTweet(accountID, message, replyStatusId, action);
                    }
                    else
                    {
                        // Only the Twitter path completes here; for the other services Complete is
                        // posted by SendTweet after the text is sent.
                        if (action != null && action.Complete != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(action.Complete, DispatcherPriority.Input);
                        }
                    }

                }
                catch (Exception)
                {
                    // Upload failures show their own message, which includes the service name, and
                    // Failed is posted after it.
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                            {
                                MessageManager.ShowMessage(null, "MSG10003",AXSetting.Tweet.TweetService.Value.ToString());
                            }), DispatcherPriority.Background);
                    if (action != null && action.Failed != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(action.Failed, DispatcherPriority.Background);
                    }
                }
            });

        }


        /// <summary>
        /// ツイートをリツイートします。
        /// </summary>
        /// <param name="accountID">アカウントID</param>
        /// <param name="statusID">ツイートの情報ID</param>
        /// <param name="action">完了、失敗時アクション</param>
        public void SendReTweet(string accountID, long statusID, SendAction action)
        {
            // Unlike SendTweet, a retweet requests no reload; only Complete or Failed is reported.
            ThreadPool.QueueUserWorkItem(s =>
                {
                    try
                    {
                        lock (writerLock)
                        {
                            writer.ReTweet(accountID, statusID);
                        }
                        if (action != null && action.Complete != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(action.Complete, DispatcherPriority.Input);
                        }
                    }
                    catch (Exception)
                    {
                        Application.Current.Dispatcher.BeginInvoke(
                            new Action(() =>
                                {
                                    MessageManager.ShowMessage(null, "MSG10002");
                                }), DispatcherPriority.Background);
                        if (action != null && action.Failed != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(action.Failed, DispatcherPriority.Background);
                        }
                    }
                });
        }

        /// <summary>
        /// ツイートを削除します。
        /// </summary>
        /// <param name="accountID">アカウントID</param>
        /// <param name="statusID">ツイートの情報ID</param>
        public void DeleteTweet(string accountID, long statusID)
        {
            // Deletion has no completion callback: success reaches only the registered delete
            // actions, and failure only shows a message.
            ThreadPool.QueueUserWorkItem(s =>
            {
                try
                {
                    lock (writerLock)
                    {
                        writer.Delete(accountID, statusID);

                        var eventArgs = new TweetDeleteEventArgs()
                        {
                            AccountID = accountID,
                            StatusID = statusID,
                            DeleteType = TweetDeleteType.Tweet
                        };
                        // Called while writerLock is still held; DoDeleteAction only posts to the
                        // dispatcher, so the handlers themselves run later, after the lock is
                        // released.
                        DoDeleteAction(eventArgs);
                    }
                }
                catch (Exception)
                {
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            MessageManager.ShowMessage(null, "MSG10101");
                        }), DispatcherPriority.Background);
                }
            });
        }

        /// <summary>
        /// ダイレクトメッセージを送信します。
        /// </summary>
        /// <param name="accountID">アカウントID</param>
        /// <param name="message">メッセージ</param>
        /// <param name="sendToUserID">送信先ユーザーのユーザーID</param>
        /// <param name="action">完了、失敗時アクション</param>
        public void SendDirectMessage(string accountID, string message, string sendToUserID, SendAction action)
        {
            // Same shape as SendReTweet with its own failure message; the text is passed to the
            // writer as given, with no length check here.
            ThreadPool.QueueUserWorkItem(s =>
                {
                    try
                    {
                        lock (writerLock)
                        {
                            writer.DirectMessage(accountID, message, sendToUserID);
                        }
                        if (action != null && action.Complete != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(action.Complete, DispatcherPriority.Input);
                        }
                    }
                    catch (Exception)
                    {
                        Application.Current.Dispatcher.BeginInvoke(
                            new Action(() =>
                                {
                                    MessageManager.ShowMessage(null, "MSG10011");
                                }), DispatcherPriority.Background);
                        if (action != null && action.Failed != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(action.Failed, DispatcherPriority.Background);
                        }
                    }
                });

        }

        /// <summary>
        /// ダイレクトメッセージを削除します。
        /// </summary>
        /// <param name="accountID">アカウントID</param>
        /// <param name="statusID">メッセージの情報ID</param>
        public void DeleteDirectMessage(string accountID, long statusID)
        {
            ThreadPool.QueueUserWorkItem(s =>
            {
                try
                {
                    lock (writerLock)
                    {
                        writer.DeleteDirectMessage(accountID, statusID);
                    }

                    // Reported with DeleteType Tweet, the same type DeleteTweet uses, so delete
                    // actions treat it like a removed tweet with this status ID.
                    var eventArgs = new TweetDeleteEventArgs()
                    {
                        AccountID = accountID,
                        StatusID = statusID,
                        DeleteType = TweetDeleteType.Tweet
                    };
                    DoDeleteAction(eventArgs);
                }
                catch (Exception)
                {
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            MessageManager.ShowMessage(null, "MSG10101");
                        }), DispatcherPriority.Background);
                }
            });
        }

        /// <summary>
        /// ツイートにお気に入り（ふぁぼ）を送ります。
        /// </summary>
        /// <param name="accountID">アカウントID</param>
        /// <param name="statusID">ツイートの情報ID</param>
        public void SendFavorite(string accountID, long statusID)
        {
            // A new favorite is reported to write actions, while DeleteFavorite reports to delete
            // actions with DeleteType Favorite.
            ThreadPool.QueueUserWorkItem(s =>
                {
                    try
                    {
                        lock (writerLock)
                        {
                            writer.Favorite(accountID, statusID);

                            var eventArgs = new TweetWriteEventArgs()
                            {
                                AccountID = accountID,
                                StatusID = statusID,
                                WriteType = TweetWriteType.Favorite
                            };
                            // Every registered write action receives these args, posted while
                            // writerLock is still held.
                            DoWriteAction(eventArgs);
                        }
                    }
                    catch (Exception)
                    {
                        Application.Current.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                MessageManager.ShowMessage(null, "MSG11001");
                            }), DispatcherPriority.Background);
                    }
                });
        }

        /// <summary>
        /// ツイートのお気に入り（ふぁぼ）を外します。
        /// </summary>
        /// <param name="accountID">アカウントID</param>
        /// <param name="statusID">ツイートの情報ID</param>
        public void DeleteFavorite(string accountID, long statusID)
        {
            ThreadPool.QueueUserWorkItem(s =>
            {
                try
                {
                    lock (writerLock)
                    {
                        writer.DeleteFavorite(accountID, statusID);
                    }

                    // Unlike SendFavorite, the delete event is built and posted after the lock is
                    // released.
                    var eventArgs = new TweetDeleteEventArgs()
                    {
                        AccountID = accountID,
                        StatusID = statusID,
                        DeleteType = TweetDeleteType.Favorite
                    };
                    DoDeleteAction(eventArgs);
                }
                catch (Exception)
                {
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            MessageManager.ShowMessage(null, "MSG11002");
                        }), DispatcherPriority.Background);
                }
            });
        }

        /// <summary>
        /// ユーザをフォローします。
        /// </summary>
        /// <param name="accountID">アカウントID</param>
        /// <param name="targetId">フォロー先ユーザーID</param>
        /// <param name="successAction">実施後に実行する処理</param>
        public void FollowUser(string accountID, string targetId, Action successAction = null)
        {
            ThreadPool.QueueUserWorkItem(s =>
            {
                try
                {
                    lock (writerLock)
                    {
                        writer.Follow(accountID, targetId);
                        // The success message includes targetId and is posted before
                        // successAction, both at Background priority, so they run in that order;
                        // neither is posted if Follow throws.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MessageManager.ShowMessage(null, "MSG21003", targetId);
                            }), DispatcherPriority.Background);

                        if (successAction != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(successAction, DispatcherPriority.Background);
                        }
                    }
                }
                catch (Exception)
                {
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            MessageManager.ShowMessage(null, "MSG21001");
                        }), DispatcherPriority.Background);
                }
            });

        }

        /// <summary>
        /// ユーザのフォローを外します。
        /// </summary>
        /// <param name="accountID">アカウントID</param>
        /// <param name="targetId">フォロー対象ユーザーID</param>
        /// <param name="successAction">実施後に実行する処理</param>
        public void UnFollowUser(string accountID, string targetId, Action successAction = null)
        {
            ThreadPool.QueueUserWorkItem(s =>
            {
                try
                {
                    lock (writerLock)
                    {
                        // Same sequence as FollowUser with its own messages; no write or delete
                        // action is notified.
                        writer.UnFollow(accountID, targetId);
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MessageManager.ShowMessage(null, "MSG21004", targetId);
                            }), DispatcherPriority.Background);

                        if (successAction != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(successAction, DispatcherPriority.Background);
                        }
                    }
                }
                catch (Exception)
                {
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            MessageManager.ShowMessage(null, "MSG21002");
                        }), DispatcherPriority.Background);
                }
            });
        }

        /// <summary>
        /// ユーザをブロックします。
        /// </summary>
        /// <param name="accountID">アカウントID</param>
        /// <param name="targetId">ブロック対象ユーザーID</param>
        /// <param name="successAction">実施後に実行する処理</param>
        public void BlockUser(string accountID, string targetId, Action successAction = null)
        {
            ThreadPool.QueueUserWorkItem(s =>
            {
                try
                {
                    lock (writerLock)
                    {
                        // Blocking notifies no listeners, while UnBlockUser also reports a
                        // Blocking delete event.
                        writer.Block(accountID, targetId);
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MessageManager.ShowMessage(null, "MSG22003", targetId);
                            }), DispatcherPriority.Background);

                        if (successAction != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(successAction, DispatcherPriority.Background);
                        }
                    }
                }
                catch (Exception)
                {
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            MessageManager.ShowMessage(null, "MSG22001");
                        }), DispatcherPriority.Background);
                }
            });

        }

        /// <summary>
        /// ユーザのブロックを解除します。
        /// </summary>
        /// <param name="accountID">アカウントID</param>
        /// <param name="targetId">解除対象ユーザーのID</param>
        /// <param name="successAction">実施後に実行する処理</param>
        public void UnBlockUser(string accountID, string targetId, Action successAction = null)
        {
            ThreadPool.QueueUserWorkItem(s =>
            {
                try
                {
                    lock (writerLock)
                    {
                        writer.UnBlock(accountID, targetId);
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                MessageManager.ShowMessage(null, "MSG22004", targetId);
                            }), DispatcherPriority.Background);

                        if (successAction != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(successAction, DispatcherPriority.Background);
                        }

                        // The delete event carries TargetUserID instead of a status ID, so delete
                        // actions can tell it apart by DeleteType Blocking; it is posted after
                        // successAction.
                        var eventArgs = new TweetDeleteEventArgs()
                        {
                            AccountID = accountID,
                            TargetUserID = targetId,
                            DeleteType = TweetDeleteType.Blocking
                        };
                        DoDeleteAction(eventArgs);
                    }
                }
                catch (Exception)
                {
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            MessageManager.ShowMessage(null, "MSG22002");
                        }), DispatcherPriority.Background);
                }
            });
        }

        /// <summary>
        /// プロフィールを更新します。
        /// </summary>
        /// <param name="accountID">アカウントID</param>
        /// <param name="userName">ユーザー名</param>
        /// <param name="location">所在地</param>
        /// <param name="url">URL</param>
        /// <param name="description">自己紹介</param>
        /// <returns>成功した場合trueを返します。</returns>
        public bool EditProfile(string accountID, string userName, string location, string url, string description)
        {
            // Unlike the other writes this runs synchronously on the caller's thread and can wait
            // on writerLock while a queued write is running; any exception is swallowed and shows
            // only as false.
            try
            {
                lock (writerLock)
                {
                    writer.EditProfile(accountID, userName, location, url, description);
                }
                return true;
            }
            catch (Exception) { }
            return false;
        }


        /// <summary>
        /// プロフィールイメージを更新します。
        /// </summary>
        /// <param name="accountID">アカウントID</param>
        /// <param name="fileInfo">イメージファイル</param>
        /// <returns>成功した場合trueを返します。</returns>
        public bool EditProfileImage(string accountID, FileInfo fileInfo)
        {
            // Same synchronous pattern as EditProfile; any exception thrown while taking the lock
            // or by the writer yields false.
            try
            {
                lock (writerLock)
                {
                    writer.EditProfileImage(accountID, fileInfo);
                }
                return true;
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// 書き込みイベントを実施します。
        /// </summary>
        /// <param name="e">書き込みイベント</param>
        private void DoWriteAction(TweetWriteEventArgs e)
        {
            List<WriteAction> actions;

            lock (writeActionListLock)
            {
                // The actions are copied under the lock and posted outside it, so registering or
                // removing an action during dispatch cannot break the enumeration; every action
                // receives the same args object.
                actions = writeActionList.Values.ToList();
            }

            actions.ForEach(d => { Application.Current.Dispatcher.BeginInvoke(d.Action, DispatcherPriority.Background, e); });

        }

        /// <summary>
        /// 削除イベントを実施します。
        /// </summary>
        /// <param name="e">削除イベント</param>
        private void DoDeleteAction(TweetDeleteEventArgs e)
        {
            List<DeleteAction> actions;

            lock (deleteActionListLock)
            {
                // Same copy-then-post pattern; each delete action is posted at Background priority
                // with the shared args.
                actions = deleteActionList.Values.ToList();
            }

            actions.ForEach(d => { Application.Current.Dispatcher.BeginInvoke(d.Action, DispatcherPriority.Background, e); });
        }

        /// <summary>
        /// ユーザープロフィールを取得します。
        /// </summary>
        /// <param name="accountID">アカウントID</param>
        /// <param name="userID">UserID</param>
        /// <returns>ユーザープロフィールの情報</returns>
        public TweetUserDetailItem GetUserProfile(string accountID, string userID)
        {
            //自ユーザー情報なら所有情報として取得する
            bool ownUser = (accountID == userID);

            // The cache is keyed by userID alone, so looking up the same user through different
            // accounts shares one entry; the loader calls reader.GetUserProfile with the account
            // that asked, and ownUser is true when an account looks itself up.
            return userDetailItemList.Get(userID, () => { return reader.GetUserProfile(accountID, userID); }, ownUser);
        }

        /// <summary>
        /// ユーザー間のフォロー関係情報を取得します。
        /// </summary>
        /// <param name="userID">UserID</param>
        /// <param name="targetUserID">対象TargetUserID</param>
        /// <returns>ユーザー間のフォロー関係の情報</returns>
        public FriendshipInfo GetFriendshipInfo(string userID, string targetUserID)
        {
            // Not cached: every call goes straight to the reader.
            return reader.GetFriendshipInfo(userID, targetUserID);
        }

        private void reader_Network(object sender, TweetNetworkEventArgs e)
        {
            if (Network != null)
            {
                // Reader network events are re-raised on the UI thread at Input priority, so
                // Network handlers may touch UI objects.
                Application.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                        {
                            Network(this, e);
                        }), DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// ツイートデータ取得時の処理を行います（追加読み出しリストからの読み取り時に発生します）。
        /// </summary>
        private void reader_Read(object sender, TweetReader.TweetReadEventArgs e)
        {
            //取得間隔を算出
            List<TweetStatusItem> statusItemList = e.TweetStatusList;
            // Pacing delay in milliseconds: READ_DELAY_TIME spread over the items and capped at
            // READ_DELAY_MAX. 10 items give 4000/10 = 400, capped to 120; 50 items give 80; an
            // empty list divides by 1 and is capped to 120. Each action below recomputes it from
            // its own match count.
            int wait = READ_DELAY_TIME / (statusItemList.Count == 0 ? 1 : statusItemList.Count);
            wait = (wait > READ_DELAY_MAX) ? READ_DELAY_MAX : wait;

            //ReaderActionのリストをコピー
            List<ReaderAction> actions;
            lock (readActionListLock)
            {
                // A snapshot of the actions is taken so the lock is not held during the long,
                // sleeping loop below; actions registered while the loop runs do not receive this
                // batch here.
                actions = readActionList.Values.ToList();
            }
            //スレッド制限を緩和
            if (statusItemList.Count > 0)
            {
                int worker, ioc;
                ThreadPool.GetMinThreads(out worker, out ioc);

                // Raises the pool's minimum worker count for large batches to one thread per ten
                // statuses plus one, capped at threadMax: 45 statuses give 45/10+1 = 5, while 300
                // give 31, capped to 20 on a multi-core machine. The minimum is raised only when
                // above the current one, and ioc is kept.
                int min = statusItemList.Count / 10 + 1;

                if (min > threadMax)
                {
                    min = threadMax;
                }

                if (min > worker)
                {
                    ThreadPool.SetMinThreads(min, ioc);
                }
            }
            else
            {
                // An empty batch resets both minimums to the values read in the constructor,
                // undoing any earlier increase.
                ThreadPool.SetMinThreads(minWorker, minIOC);
            }

            //アクションスレッドを生成
            actions.ForEach(
                actionItem =>
                {
                    //実施対象ステータスの抜き出し
                    var target = statusItemList.Where(s => actionItem.Filter(s));
                    //上限値を設定
                    int count = target.Count();
                    // Keeps the last 100 matches: with 130 matches the first 30 are skipped. Zero
                    // matches end this action early, so its StartAction and CompletedAction are
                    // not posted for this batch.
                    if (count > 100)
                    {
                        target = target.Skip(count - 100);
                    }
                    else if (count == 0)
                    {
                        return;
                    }
                    //取得間隔を算出
                    wait = READ_DELAY_TIME / (count == 0 ? 1 : count);
                    // Per-action pacing from the match count: 100 matches give 4000/100 = 40 ms
                    // each, about 4 seconds in all; 5 matches are capped at 120 ms each, about 0.6
                    // seconds. Actions are handled one after another on this thread, so these
                    // times add up across actions.
                    wait = (wait > READ_DELAY_MAX) ? READ_DELAY_MAX : wait;
                    //開始イベントの実施
                    if (actionItem.StartAction != null)
                    {
                        // StartAction, each item and CompletedAction are all posted at Background
                        // priority in that order, so handlers see the start, then the items, then
                        // the completion.
                        Application.Current.Dispatcher.BeginInvoke(actionItem.StartAction, DispatcherPriority.Background);
                    }
                    //実施対象ステータスの実施
                    foreach (TweetStatusItem statusItem in target)
                    {
                        TweetStatusEventArgs eventArgs = new TweetStatusEventArgs()
                        {
                            StatusItem = statusItem,
                            Direction = TimelineDirection.Forward
                        };
                        
                        //大量のツイートがある場合、アニメーション効果を飛ばす
                        if (statusItemList.Count > 10 && AXSetting.Timeline.IsControlAddAnimation.Value)
                        {
                            // The skip depends on the whole batch size, not on this action's match
                            // count: a batch of 12 statuses skips animation even for an action
                            // that matched only 2.
                            eventArgs.IsSkipAddAnimation = true;
                        }

                        // The sleep that follows runs on the thread that raised Readed, so
                        // reader_Read does not return until every action has been paced through.
                        Application.Current.Dispatcher.BeginInvoke(actionItem.Action, DispatcherPriority.Background, eventArgs);

                        Thread.Sleep(wait);   //時間を開けてDispatcherが他のEventを処理する間を与える
                    }
                    //完了イベントの実施
                    if (actionItem.CompletedAction != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(actionItem.CompletedAction, DispatcherPriority.Background);
                    }
                });

            //キャッシュにステータスを追加
            statusItemList.ForEach(statusItem => { AddStatusItemList(statusItem); });

            //新着の通知
            var notifyList = statusItemList.Where(s => s.ExItemType != TweetItemType.User).ToList();
            // Statuses whose ExItemType is User are left out of notifications though they were
            // cached just above; notifying also requires the DoNotify setting.
            if (notifyList.Count > 0 && AXSetting.Notify.DoNotify.Value)
            {
                NotifyManager.Current.NotifyTweet(notifyList);
            }

            //ユーザー情報のキャッシュを更新
            if (statusItemList.Count > 0)
            {
                // Collects one user per IdName, keeping the user from the first status when the
                // same account appears several times in the batch.
                Dictionary<string, TweetUserItem> userList = new Dictionary<string, TweetUserItem>();
                foreach (var statusItem in statusItemList)
                {
                    if (!userList.ContainsKey(statusItem.User.IdName))
                    {
                        userList.Add(statusItem.User.IdName, statusItem.User);
                    }
                }

                // Settings are compared and changed on the UI thread; only users already present
                // in AXSetting.UserList are updated, and the file is saved at most once per batch,
                // only when a stored UserName differed.
                Application.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                        {
                            bool saveRequest = false;
                            foreach (var userPair in userList)
                            {
                                if (AXSetting.UserList.ContainsKey(userPair.Value.IdName) && AXSetting.UserList[userPair.Value.IdName].UserName.Value != userPair.Value.UserName)
                                {
                                    AXSetting.UserList[userPair.Value.IdName].UserName.Value = userPair.Value.UserName;
                                    saveRequest = true;
                                }
                            }
                            if (saveRequest)
                            {
                                AXSetting.SaveFile();
                            }
                        }), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// 動作イベントの実施を行います（キャッシュしたデータを対象に実施）。
        /// </summary>
        /// <param name="readAction">読み取り時アクション</param>
        private void ReadFromCacheList(ReaderAction readAction)
        {
            //キャッシュしたデータを取得
            List<TweetStatusItem> tempTweetDataList = new List<TweetStatusItem>();
            // Every account and every timeline is gathered into one list under the lock; a status
            // cached under two timelines appears twice here and is delivered twice.
            lock (statusItemListLock)
            {
                foreach (var accountItem in this.statusItemList)
                {
                    foreach (var timeLineItem in accountItem.Value)
                    {
                        tempTweetDataList.AddRange(timeLineItem.Value.Values);
                    }
                }
            }

            //時間順に並び替えて取得対象リストを作成
            List<TweetStatusItem> statusItemList = tempTweetDataList.OrderBy(s => s.StatusID).ToList();


            //取得間隔を算出
            int wait = READ_DELAY_TIME / (statusItemList.Count == 0 ? 1 : statusItemList.Count); //ウェイト
            // Unlike reader_Read, the delay uses the total cached count rather than the filtered
            // count, and no 100-item limit applies: 400 cached statuses give 10 ms per matching
            // item, and items the filter rejects cause no sleep.
            wait = (wait > READ_DELAY_MAX) ? READ_DELAY_MAX : wait;

            //動作アクションのスレッドを生成
            statusItemList.ForEach(
                statusItem =>
                {
                    //実施条件を満たすかどうか
                    if (readAction.Filter(statusItem))   
                    {
                        // No Direction is set, so the args keep their default for it, and the
                        // action's StartAction and CompletedAction are not posted during a replay.
                        TweetStatusEventArgs eventArgs = new TweetStatusEventArgs()
                        {
                            StatusItem = statusItem
                        };

                        //大量のツイートがある場合、アニメーション効果を飛ばす
                        if (statusItemList.Count > 10 && AXSetting.Timeline.IsControlAddAnimation.Value)
                        {
                            eventArgs.IsSkipAddAnimation = true;
                        }

                        // Items are posted one by one at Background priority, ascending by
                        // StatusID from the sort above.
                        Application.Current.Dispatcher.BeginInvoke(readAction.Action, DispatcherPriority.Background, eventArgs);

                        Thread.Sleep(wait);   //時間を開けてDispatcherが他のEventを処理する間を与える
                    }
                });
        }

        /// <summary>
        /// ツイートデータをキャッシュ用リストに追加します。
        /// </summary>
        /// <param name="statusItem">追加するデータ</param>
        private void AddStatusItemList(TweetStatusItem statusItem)
        {
            // Statuses are filed by ExAccount, then ExTimeline, then StatusID; the two outer
            // levels are created on first use.
            lock (statusItemListLock)
            {
                //アカウントに紐づいたリストがなければ追加
                if (!this.statusItemList.ContainsKey(statusItem.ExAccount))
                {
                    this.statusItemList.Add(statusItem.ExAccount, new Dictionary<string, Dictionary<long, TweetStatusItem>>());
                }
                var tweetAccountItem = this.statusItemList[statusItem.ExAccount];

                //タイムラインに紐づいたリストがなければ追加
                if (!tweetAccountItem.ContainsKey(statusItem.ExTimeline))
                {
                    tweetAccountItem.Add(statusItem.ExTimeline, new Dictionary<long, TweetStatusItem>());
                }
                var tweetTimelineItem = tweetAccountItem[statusItem.ExTimeline];


                // A status already cached under the same account, timeline and ID is ignored, so
                // the first copy stays and later versions of it are not stored.
                if (!tweetTimelineItem.ContainsKey(statusItem.StatusID))
                {
                    // Eviction is checked before adding: with 401 entries the smallest StatusID is
                    // removed and the new one added, so a timeline settles at 401 entries. The new
                    // status is added even when its ID is smaller than every kept one.
                    if (tweetTimelineItem.Count > STATUS_LIST_MAX)
                    {
                        //一番古いデータ（一番小さいキーID）を削除
                        long key = tweetTimelineItem.Keys.Min();
                        tweetTimelineItem.Remove(key);
                    }

                    tweetTimelineItem.Add(statusItem.StatusID, statusItem);
                }

            }
        }

        /// <summary>
        /// キャッシュのデータを削除します。
        /// </summary>
        /// <param name="timelineName">タイムラインのID</param>
        private void RemoveStatusItemList(string timelineName)
        {
            lock (statusItemListLock)
            {
                // Removes the timeline from every account; account dictionaries left empty stay in
                // statusItemList.
                foreach (var account in statusItemList)
                {
                    if (account.Value.ContainsKey(timelineName))
                    {
                        account.Value.Remove(timelineName);
                    }
                }
            }
        }

        /// <summary>
        /// 指定されたタイムラインを追加リストに追加します。
        /// </summary>
        /// <param name="list">追加するタイムラインのリスト情報</param>
        private void AddTimelineList(List<TweetTimeline> list)
        {
            // Increments the reference count of each timeline; a reader is built only when the
            // count after Add is 1, so a timeline shared by several column lists gets one reader.
            list.ForEach(t =>
                {
                    timelineRefCount.Add(t);
                    if (timelineRefCount[t] == 1)
                    {
                        TweetTimelineItem item = new TweetTimelineItem(t);
                        //タイプごとに読み出し処理を生成する
                        Timeline.TimelineReaderBase timeline;
                        // The reader's Name, which later keys timelineReaderList and the cache,
                        // comes from a different field per type: the target account for User, the
                        // account for Home, Mentions, Direct and Favorite, and the search word for
                        // Search.
                        switch (t.Timeline)
                        {
                            case TimelineType.User:
                                timeline = new Timeline.UserTimelineReader()
                                {
                                    Name = t.TargetAccountID,
                                    TargetUserID = t.TargetAccountID,
                                    UserID = t.AccountID
                                };
                                break;

                            case TimelineType.Home:
                                timeline = new Timeline.HomeTimelineReader()
                                {
                                    Name = t.AccountID,
                                    UserID = t.AccountID
                                };
                                break;

                            case TimelineType.Mentions:
                                timeline = new Timeline.MentionsTimelineReader()
                                {
                                    Name = t.AccountID,
                                    UserID = t.AccountID
                                };
                                break;

                            case TimelineType.Direct:
                                timeline = new Timeline.DirectMessageTimelineReader()
                                {
                                    Name = t.AccountID,
                                    UserID = t.AccountID
                                };
                                break;

                            case TimelineType.Favorite:
                                timeline = new Timeline.FavoritesTimelineReader()
                                {
                                    Name = t.AccountID,
                                    UserID = t.AccountID
                                };
                                break;
                            case TimelineType.Search:
                                // A user search carries the account as UserID, while a word search
                                // sets only Name and SearchWord.
                                if (t.SearchType == SearchType.User)
                                {
                                    timeline = new Timeline.SearchUserTimelineReader()
                                    {
                                        Name = t.SearchWord,
                                        SeachWord = t.SearchWord,
                                        UserID = t.AccountID
                                    };
                                }
                                else
                                {
                                    timeline = new Timeline.SearchTimelineReader()
                                    {
                                        Name = t.SearchWord,
                                        SearchWord = t.SearchWord
                                    };
                                }
                                break;

                            default:
                                // Any other type gets a Home reader with no Name or UserID set.
                                timeline = new Timeline.HomeTimelineReader();
                                break;
                        }
                        // Tokens are copied from the stored account when one matches AccountID;
                        // otherwise the reader is added without them.
                        if (!string.IsNullOrEmpty(t.AccountID) && AXSetting.Accounts.ContainsKey(t.AccountID))
                        {
                            AXSetting.Account account = AXSetting.Accounts[t.AccountID];
                            timeline.AccessToken = account.AccessToken.Value;
                            timeline.TokenSecret = account.TokenSecret.Value;
                        }
                        AddTimeline(timeline);
                        // The item records the reader's Name, which RemoveTimelineList later
                        // passes to RemoveTimeline to stop exactly this reader.
                        item.Name = timeline.Name;
                        timelineItemList.Add(t, item);
                    }
                });

            //スレッドを起こす
            StartRead();
        }

        /// <summary>
        /// 指定されたタイムラインを追加リストから削除します。
        /// </summary>
        /// <param name="list">削除するタイムラインのリスト情報</param>
        private void RemoveTimelineList(List<TweetTimeline> list)
        {
            list.ForEach(t =>
                {
                    // When Remove returns false, the timeline's reader, its cached statuses and
                    // its item entry are dropped; the item is looked up by key, so the timeline
                    // must have been added through AddTimelineList.
                    if (!timelineRefCount.Remove(t))
                    {
                        //タイムラインの参照がなくなったら削除
                        RemoveTimeline(timelineItemList[t].Name);
                        timelineItemList.Remove(t);
                    }
                });
        }

        /// <summary>
        /// 読み取り完了時アクションに関するデータを保持させるクラスです。
        /// </summary>
        public class ReaderAction
        {
            /// <summary>
            /// 読み取り完了時アクションにおけるフィルターを取得、設定します。
            /// </summary>
            public Func<TweetStatusItem, bool> Filter { get; set; }
            /// <summary>
            /// 読み取り開始時アクションを取得、設定します。
            /// </summary>
            public Action StartAction { get; set; }
            /// <summary>
            /// 読み取り完了時アクションを取得、設定します。
            /// </summary>
            public Action<TweetStatusEventArgs> Action { get; set; }
            /// <summary>
            /// 読み取り完了後アクションを取得、設定ます。
            /// </summary>
            public Action CompletedAction { get; set; }
        }

        /// <summary>
        /// 書き込み完了時アクションに関するデータを保持させるクラスです。
        /// </summary>
        public class WriteAction
        {
            /// <summary>
            /// 書き込み完了時アクションを取得、設定します。
            /// </summary>
            public Action<TweetWriteEventArgs> Action { get; set; }
        }

        /// <summary>
        /// 削除完了時アクションに関するデータを保持させるクラスです。
        /// </summary>
        public class DeleteAction
        {
            /// <summary>
            /// 削除完了時アクションを取得、設定します。
            /// </summary>
            public Action<TweetDeleteEventArgs> Action { get; set; }
        }

        /// <summary>
        /// 送信時アクションデータを保持させるクラスです。
        /// </summary>
        public class SendAction
        {
            /// <summary>
            /// 完了時アクションを取得、設定します。
            /// </summary>
            public Action Complete { get; set; }
            /// <summary>
            /// 失敗時アクションを取得、設定します。
            /// </summary>
            public Action Failed { get; set; }
        }
    }
}
