/*
 * Reads a replies timeline that needs authentication. Forward asks for items newer than
 * LastStatusID and Backward for items older than FirstStatusID. After each read, both IDs are
 * updated from the items just read, so the next request pages on from them.
 */
#region Using
using System.Security.Cryptography;
using System.Collections.Generic;
using static TweetUtility.HTTP;
#endregion

namespace PeldeVia.Timeline
{
    public class RepliesTimelineReader : TimelineReaderBase
    {
        public const string TIMELINE_NAME = "Replies";
        const string timelineUriString = "statuses/replies.xml";

        public override string TimelineName { get { return TIMELINE_NAME; } }
        /// <summary>
        /// Name is fixed, and any assigned value is discarded.
        /// </summary>
        public override string Name { get { return "RepliesTimeline"; } set { } }
        public override TimelineType TimelineType { get { return TimelineType.Mentions; } }
        protected override bool IsNeedAuth { get { return true; } }

        public RepliesTimelineReader()
            : base()
        {
            this.AccessInterval = 180;
            this.timelineUri = GetTimelineUri();
        }

        protected override string GetURL()
        {
            return "api.twitter.com/1/statuses/replies.xml";
        }

        protected override List<TweetStatusItem> GetTimelineList(TimelineDirection direction)
        {
            var parameters = new List<QueryParameter>();

            // Forward requests up to 80 items and Backward up to 40. While the matching ID is
            // still 0, no since_id or max_id bound is sent.
            if (direction == TimelineDirection.Forward)
            {
                if (this.LastStatusID != 0)
                    parameters.Add(new QueryParameter("since_id", this.LastStatusID.ToString()));
                parameters.Add(new QueryParameter("count", "80"));
            }
            else if (direction == TimelineDirection.Backward)
            {
                if (this.FirstStatusID != 0)
                    parameters.Add(new QueryParameter("max_id", this.FirstStatusID.ToString()));
                parameters.Add(new QueryParameter("count", "40"));
            }

            // Unlike the favorites reader, no user id is sent, and items are parsed as
            // TweetItemType.Tweet.
            var tl = GetStatusItemList(GetResponse(this.timelineUri, parameters), TweetItemType.Tweet);
            UpdateFirstLastStatusID(tl);
            return tl;
        }
    }
}
