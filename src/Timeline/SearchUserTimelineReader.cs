using System.Collections.Generic;

using TweetUtility;
using QueryParameter = TweetUtility.HTTP.QueryParameter;

namespace PeldeVia.Timeline
{
    /// <summary>
    /// Searches users rather than posts; results are user items tagged with the search word.
    /// </summary>
    public class SearchUserTimelineReader : TimelineReaderBase
    {
        public const string TIMELINE_NAME = "SearchUser";

        public override string TimelineName
        {
            get
            {
                return TIMELINE_NAME;
            }
        }

        private string name;
        public override string Name
        {
            get
            {
                return name;
            }
            // The setter adds a prefix, so reading Name returns "SearchUser_" plus the assigned
            // value, never the raw value.
            set
            {
                name = "SearchUser_" + value;
            }
        }


        public string SeachWord { get; set; }

        public override TimelineType TimelineType
        {
            get { return TimelineType.Search; }
        }

        public SearchUserTimelineReader()
        {
            //Start Search interval is 10 Minutes
            AccessInterval = 600;
            UserID = "@Public";
            timelineUri = GetTimelineUri();
        }

        protected override string GetURL()
        {
            return "api.twitter.com/1/users/search.xml";
        }

        private const string timelineUriString = "users/search.xml";

        protected override bool IsNeedAuth
        {
            get
            {
                return true;
            }
        }

        protected override List<TweetStatusItem> GetTimelineList(TimelineDirection direction)
        {
            var query = new List<QueryParameter>();
            query.Add(new QueryParameter("q", SeachWord));
            query.Add(new QueryParameter("per_page", "100"));
            var result = GetUserItemList(GetResponse(timelineUri, query));
            // ExIdentify records which word produced each user, so results from several searches
            // can be told apart.
            result.ForEach(item => item.ExIdentify = SeachWord);
            return result;
        }
    }
}
