/*
 * Reads the list of users blocked by the account, re-read at most once per 3600 seconds. A request
 * sends the reader's UserID as the "id" parameter and parses the reply as user items, not
 * statuses.
 */
using System.Collections.Generic;
using PeldeVia.Setting;
using QueryParameter = TweetUtility.HTTP.QueryParameter;

namespace PeldeVia.Timeline
{
    /// <summary>
    /// ブロック中の人一覧
    /// </summary>
    public class BlockingTimelineReader : TimelineReaderBase
    {
        public override string TimelineName { get { return TIMELINE_NAME; } }
        public const string TIMELINE_NAME = "Blocking";
        private const string timelineUriString = "blocks/blocking.xml";

        private string name;
        /// <summary>
        /// The setter stores the value with a prefix, so setting "main" makes Name return
        /// "Blocking_main".
        /// </summary>
        public override string Name { get { return name; } set { name = "Blocking_" + value; } }

        public override TimelineType TimelineType { get { return TimelineType.Blocking; } }

        /// <summary>
        /// 認証が必要なタイムラインかを取得する
        /// </summary>
        protected override bool IsNeedAuth { get { return true; } }

        public BlockingTimelineReader() : base()
        {
            this.AccessInterval = 3600; // 1時間
            timelineUri = GetTimelineUri();
        }

        protected override string GetURL()
        {
            // The address has no scheme.
            return "api.twitter.com/1/blocks/blocking.xml";
        }

        protected override List<TweetStatusItem> GetTimelineList(TimelineDirection direction)
        {
            List<QueryParameter> queryList = new List<QueryParameter>(); 
            queryList.Add(new QueryParameter("id", this.UserID));
            // The direction is ignored; each call returns the whole list as parsed by
            // GetUserItemList.
            var list = GetUserItemList(GetResponse(timelineUri, queryList));
            return list;
        }
    }

}
