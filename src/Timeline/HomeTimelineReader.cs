/*
 * Reads the signed-in account's home timeline over an authenticated request. Forward reads ask for
 * up to 120 statuses newer than the last known ID, and backward reads ask for up to 40 at or below
 * the first known ID. After each read the reader moves those first and last IDs, so repeated calls
 * page through the timeline.
 */
using System.Collections.Generic;
using TweetUtility;
using System.Web;
using static TweetUtility.HTTP;

namespace PeldeVia.Timeline
{
    public class HomeTimelineReader : TimelineReaderBase
    {
        public const string TIMELINE_NAME = "Home";
        const string timelineUriString = "statuses/home_timeline.xml";
        string name;

        public override string TimelineName
        {
            get
            {
                return TIMELINE_NAME;
            }
        }

        /// <summary>
        /// The setter prefixes the value, so setting "abc" makes Name return "Home_abc".
        /// </summary>
        public override string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = "Home_" + value;
            }
        }

        public override TimelineType TimelineType
        {
            get
            {
                return TimelineType.Home;
            }
        }

        public HomeTimelineReader()
        {
            // Built once here and reused by every GetTimelineList call.
            this.timelineUri = GetTimelineUri();
        }

        protected override string GetURL()
        {
            return "api.twitter.com/1/statuses/home_timeline.xml";
        }

        protected override bool IsNeedAuth
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// An ID of 0 means no bound yet, so the first read only sends a count. A direction other
        /// than Forward or Backward sends no parameters.
        /// </summary>
        protected override List<TweetStatusItem> GetTimelineList(TimelineDirection direction)
        {
            List<QueryParameter> qp = new List<QueryParameter>();

            if (direction == TimelineDirection.Forward)
            {
                if (this.LastStatusID != 0)
                {
                    qp.Add(new QueryParameter("since_id", this.LastStatusID.ToString()));
                }

                qp.Add(new QueryParameter("count", "120"));
            }
            else if (direction == TimelineDirection.Backward)
            {
                if (this.FirstStatusID != 0)
                {
                    qp.Add(new QueryParameter("max_id", this.FirstStatusID.ToString()));
                }

                qp.Add(new QueryParameter("count", "40"));
            }

            // The tracked IDs are updated from this batch before it is returned, so the next call
            // continues from its edges.
            List<TweetStatusItem> list = GetStatusItemList(GetResponse(this.timelineUri, qp), TweetItemType.Tweet);

            this.UpdateFirstLastStatusID(list);
            return list;
        }
    }
}
