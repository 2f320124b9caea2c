/*
 * Authenticated reader of mention posts with a fixed 180-second access interval. Each read builds
 * the paging parameters, parses the response as tweets and passes the list to
 * UpdateFirstLastStatusID before returning it.
 */
using System.Collections.Generic;
using static TweetUtility.HTTP;

namespace PeldeVia.Timeline
{
    /// <summary>
    /// Reads the posts that mention the account, paging forward with since_id and backward with
    /// max_id.
    /// </summary>
    public class MentionsTimelineReader : TimelineReaderBase
    {
        public const string TIMELINE_NAME = "Mentions";
        const string timelineUriString = "statuses/mentions.xml";

        public override string TimelineName { get { return TIMELINE_NAME; } }
        private string name;
        /// <summary>
        /// Setting "x" stores "Mentions_x"; until then Name is null.
        /// </summary>
        public override string Name { get { return this.name; } set { this.name = "Mentions_" + value; } }
        public override TimelineType TimelineType { get { return TimelineType.Mentions; } }
        protected override bool IsNeedAuth { get { return true; } }

        public MentionsTimelineReader()
            : base()
        {
            // Unlike the direct message reader, this interval is not changed after reads.
            this.AccessInterval = 180;
            this.timelineUri = GetTimelineUri();
        }

        protected override string GetURL()
        {
            return "api.twitter.com/1/statuses/mentions.xml";
        }

        protected override List<TweetStatusItem> GetTimelineList(TimelineDirection direction)
        {
            var parameters = new List<QueryParameter>();

            // Forward reads ask for up to 80 newer posts and backward reads for 40 older ones;
            // since_id and max_id are sent only when their ID is not 0, and any other direction
            // sends nothing.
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

            var tl = GetStatusItemList(GetResponse(this.timelineUri, parameters), TweetItemType.Tweet);
            UpdateFirstLastStatusID(tl);
            return tl;
        }
    }
}
