/*
 * Reads one user's Favorites timeline. Each GetTimelineList call builds paging parameters from the
 * stored first and last status IDs, then fetches and parses the response. It then moves those IDs
 * to the edges of the items just read, so the next call continues from there.
 */
using System.Security.Cryptography;
using System.Collections.Generic;
using static TweetUtility.HTTP;

namespace PeldeVia.Timeline
{
    public class FavoritesTimelineReader : TimelineReaderBase
    {
        public const string TIMELINE_NAME = "Favorites";
        const string timelineUriString = "favorites.xml";

        public override string TimelineName { get { return TIMELINE_NAME; } }
        private string name;
        /// <summary>
        /// The setter stores the value with a "Favorites_" prefix, so setting "abc" makes Name read
        /// back as "Favorites_abc".
        /// </summary>
        public override string Name { get { return this.name; } set { this.name = "Favorites_" + value; } }
        public override TimelineType TimelineType { get { return TimelineType.Favorite; } }
        protected override bool IsNeedAuth { get { return true; } }

        public FavoritesTimelineReader()
            : base()
        {
            this.AccessInterval = 3600;
            this.timelineUri = GetTimelineUri();
        }

        protected override string GetURL()
        {
            return "api.twitter.com/1/favorites.xml";
        }

        protected override List<TweetStatusItem> GetTimelineList(TimelineDirection direction)
        {
            var parameters = new List<QueryParameter>();

            // Forward asks for up to 50 items newer than LastStatusID, and Backward for up to 40
            // items older than FirstStatusID. An ID of 0 sends no bound, and any other direction
            // sends no paging parameters.
            if (direction == TimelineDirection.Forward)
            {
                if (this.LastStatusID != 0)
                    parameters.Add(new QueryParameter("since_id", this.LastStatusID.ToString()));
                parameters.Add(new QueryParameter("count", "50"));
            }
            else if (direction == TimelineDirection.Backward)
            {
                if (this.FirstStatusID != 0)
                    parameters.Add(new QueryParameter("max_id", this.FirstStatusID.ToString()));
                parameters.Add(new QueryParameter("count", "40"));
            }

            // The user ID is sent for every direction.
            parameters.Add(new QueryParameter("id", this.UserID));

            var tl = GetStatusItemList(GetResponse(this.timelineUri, parameters), TweetItemType.Favorites);
            UpdateFirstLastStatusID(tl);
            return tl;
        }
    }
}
