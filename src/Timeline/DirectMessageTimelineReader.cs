/*
 * Reads the account's direct messages with authentication, paging forward with since_id and
 * backward with max_id. It backs off its access interval while reads come back empty.
 */
using System.Collections.Generic;

namespace PeldeVia.Timeline
{
    public class DirectMessageTimelineReader : TimelineReaderBase
    {
        public const string TIMELINE_NAME = "DirectMessage";

        const string timelineUriString = "direct_messages.xml";

        string name;

        public override string TimelineName { get { return TIMELINE_NAME; } }
        /// <summary>
        /// The getter returns null until Name is set; setting "x" stores "DirectMessage_x".
        /// </summary>
        public override string Name { get { return name; } set { name = "DirectMessage_" + value; } }
        public override TimelineType TimelineType { get { return TimelineType.Direct; } }
        protected override bool IsNeedAuth { get { return true; } }

        public DirectMessageTimelineReader()
        {
            this.AccessInterval = 300;     //< 5分
            timelineUri = GetTimelineUri();
        }

        protected override string GetURL() { return "api.twitter.com/1/direct_messages.xml"; }

        protected override List<TweetStatusItem> GetTimelineList(TimelineDirection direction)
        {
            List<TweetUtility.HTTP.QueryParameter> query = new List<TweetUtility.HTTP.QueryParameter>();
            // Forward reads ask for up to 120 newer items, with since_id only once a status ID is
            // known; backward reads ask for 40 older ones. Any other direction sends no
            // parameters.
            if (direction == TimelineDirection.Forward)
            {
                if (LastStatusID != 0)
                {
                    query.Add(new TweetUtility.HTTP.QueryParameter("since_id", LastStatusID.ToString()));
                }
                query.Add(new TweetUtility.HTTP.QueryParameter("count", 120.ToString()));
            }
            else if (direction == TimelineDirection.Backward)
            {
                if (FirstStatusID != 0)
                {
                    query.Add(new TweetUtility.HTTP.QueryParameter("max_id", FirstStatusID.ToString()));
                }
                query.Add(new TweetUtility.HTTP.QueryParameter("count", 40.ToString()));
            }
            var resultList = GetDirectItemList(GetResponse(timelineUri, query));
            UpdateFirstLastStatusID(resultList);

            // リクエストがエラーになった場合はダークリクエストでリクエスト時間が開ける
            if (resultList.Count > 0)
            {
                AccessInterval = 300;   //< 5分に戻す
            }
            else
            {
                // An empty read doubles the interval up to 3600: 300, 600, 1200, 2400, and then
                // 4800 is cut to 3600; one non-empty read returns it to 300.
                this.AccessInterval *= 2;
                if (AccessInterval > 3600)
                {
                    AccessInterval = 3600;
                }
            }
            return resultList;
        }
    }
}
