/*
 * Authenticated reader of one user's posts with a fixed 300-second interval. Every request names
 * the user with id and then adds the same forward and backward paging as the mentions reader.
 */
using System.Collections.Generic;
using static TweetUtility.HTTP;

namespace PeldeVia.Timeline
{
    /// <summary>
    /// Reads the posts of one user (TargetUserID), read with the account's token.
    /// </summary>
    public class UserTimelineReader : TimelineReaderBase
    {
        public const string TIMELINE_NAME = "User";
        const string timelineUriString = "statuses/user_timeline.xml";

        public override string TimelineName { get { return TIMELINE_NAME; } }
        private string name;
        /// <summary>
        /// Setting "x" stores "User_x"; Name is null until it is set.
        /// </summary>
        public override string Name { get { return this.name; } set { this.name = "User_" + value; } }
        public override TimelineType TimelineType { get { return TimelineType.User; } }
        protected override bool IsNeedAuth { get { return true; } }

        /// <summary>
        /// 読み込む対象のユーザー
        /// </summary>
        public string TargetUserID { get; set; }

        public UserTimelineReader()
            : base()
        {
            this.AccessInterval = 300;
            this.timelineUri = GetTimelineUri();
        }

        protected override string GetURL()
        {
            return "api.twitter.com/1/statuses/user_timeline.xml";
        }

        protected override List<TweetStatusItem> GetTimelineList(TimelineDirection direction)
        {
            var parameters = new List<QueryParameter>();
            // id goes first in every direction, so TargetUserID has to be set before the first
            // read.
            parameters.Add(new QueryParameter("id", this.TargetUserID));

            // Forward asks for up to 80 newer posts, with since_id once LastStatusID is not 0;
            // backward asks for 40 older ones, with max_id once FirstStatusID is not 0.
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

            // The response is parsed as tweets, and the list is given to UpdateFirstLastStatusID
            // before it is returned.
            var tl = GetStatusItemList(GetResponse(this.timelineUri, parameters), TweetItemType.Tweet);
            UpdateFirstLastStatusID(tl);
            return tl;
        }
    }
}
