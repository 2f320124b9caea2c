/*
 * Holds a timeline's statuses in a dictionary keyed by numeric status ID, which keeps one entry
 * per ID, and tracks the lowest and highest IDs added. Get serves only backward paging: it returns
 * stored statuses older than the reader's FirstStatusID, and when too few are stored it makes the
 * reader fetch more and merges the two sets. A forward request returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldeVia.Setting;

namespace PeldeVia
{
    /// <summary>
    /// Statusを管理するクラス
    /// </summary>
    internal class TweetStatusItemManager
    {
        // 重複防止、Statusリスト
        private Dictionary<long, TweetStatusItem> statusItemList = new Dictionary<long, TweetStatusItem>();

        //　Timelineが持つ最新のStatusIDを保持しておく
        private long lastStatusID = 0;
        /// <summary>
        /// firstStatusID starts at MaxValue and lastStatusID at zero, so the first Add sets both of
        /// them to that item's ID.
        /// </summary>
        private long firstStatusID = long.MaxValue;

        /// <summary>
        /// タイムライン呼び出し用
        /// </summary>
        internal Timeline.TimelineReaderBase Timeline { get; set; }

        /// <summary>
        /// 指定した件数のStatus一覧を取得する
        /// </summary>
        /// <param name="count">取得する件数</param>
        /// <returns></returns>
        internal List<TweetStatusItem> Get(int count, TimelineDirection direction = TimelineDirection.Forward)
        {
            if (direction == TimelineDirection.Backward) // 遡り
            {
                // The cut-off is the reader's FirstStatusID, not this manager's firstStatusID.
                var targetList = statusItemList.Where(i => i.Key < Timeline.FirstStatusID).ToList();
                var targetCount = targetList.Count();

                // With count 20 and only 5 stored, the reader is forced to fetch, the 5 are
                // appended, and the whole merged list is returned newest first, with no cap at
                // count.
                if (targetCount < count)
                {
                    // 不足分は読み込ませる
                    var returnList = Timeline.GetTweet(PeldeVia.Timeline.TimelineReaderBase.ReadType.Force, direction);
                    returnList.AddRange(targetList.Select(s => s.Value));
                    return returnList.OrderByDescending(k => k.StatusID).ToList();
                }

                // Otherwise the newest count entries below the cut-off are returned.
                return targetList.OrderByDescending(k => k.Key).Take(count).Select(s => s.Value).ToList();
            }

            // 正順取得は廃止
            return new List<TweetStatusItem>();
        }

        /// <summary>
        /// 要素を追加
        /// </summary>
        /// <param name="item"></param>
        internal void Add(TweetStatusItem item)
        {
            // The ID is converted to Int64, and a duplicate ID makes Dictionary.Add below throw.
            long statusID = Convert.ToInt64(item.StatusID);
            if (statusID > lastStatusID)
            {
                lastStatusID = statusID;
            }
            if (statusID < firstStatusID)
            {
                firstStatusID = statusID;
            }
            statusItemList.Add(statusID, item);
        }

        /// <summary>
        /// 要素を追加
        /// </summary>
        /// <param name="collection"></param>
        internal void AddRange(IEnumerable<TweetStatusItem> collection)
        {
            foreach (TweetStatusItem item in collection)
            {
                Add(item);
            }
        }

        /// <summary>
        /// 即時削除
        /// </summary>
        /// <param name="item"></param>
        internal void Delete(TweetStatusItem item)
        {
            // An ID that is not stored is ignored, and the tracked first and last IDs are not
            // recalculated.
            long targetID = Convert.ToInt64(item.StatusID);
            statusItemList.Remove(targetID);
        }

        internal void Remove(TweetStatusItem item)
        {
            long targetID = Convert.ToInt64(item.StatusID);
        }

        public TweetStatusItemManager()
        {
        }
    }

    public class TweetListCondition
    {
        public TweetListCondition()
        {
        }
    }
}
