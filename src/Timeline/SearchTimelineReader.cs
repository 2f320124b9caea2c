/*
 * Runs a keyword search against the Atom search endpoint and returns up to 100 results per
 * request. After the first request it asks only for entries newer than LastStatusID. Each result
 * is tagged with the search word, and the first and last IDs are updated from the batch.
 */
using System.Collections.Generic;
using PeldeVia.Setting;
using QueryParameter = TweetUtility.HTTP.QueryParameter;

namespace PeldeVia.Timeline
{
    public class SearchTimelineReader : TimelineReaderBase
    {
        public override string TimelineName { get { return TIMELINE_NAME; } }
        public const string TIMELINE_NAME = "Search";
        private const string timelineUriString = "search.atom";

        private string name;
        public override string Name { get { return name; } set { name = "Search_" + value; } }

        public string SearchWord { get; set; }

        public override TimelineType TimelineType { get { return TimelineType.Search; } }

        public SearchTimelineReader() : base()
        {
            // A search is not tied to an account, so UserID is fixed at "@Public".
            UserID = "@Public";
            timelineUri = GetTimelineUri();
        }

        protected override string GetURL()
        {
            return "search.twitter.com/search.atom";
        }

        protected override List<TweetStatusItem> GetTimelineList(TimelineDirection direction)
        {
            List<QueryParameter> queryList = new List<QueryParameter>();
            // When RemoveDuplicateRetweet is on, a filter is appended: "wpf" becomes "wpf
            // exclude:retweets".
            string searchword = AXSetting.Timeline.RemoveDuplicateRetweet.Value ? SearchWord + " exclude:retweets" : SearchWord;
            queryList.Add(new QueryParameter("q", searchword));
            // A LastStatusID of zero means nothing has been read yet, so the first search sends no
            // since_id.
            if (this.LastStatusID != 0)
            {
                queryList.Add(new QueryParameter("since_id", LastStatusID.ToString()));
            }
            queryList.Add(new QueryParameter("rpp", "100"));
            var list = GetStatusItemListByAtom(GetResponse(timelineUri, queryList));
            // ユーザー名・ワード名格納
            list.ForEach(item => item.ExIdentify = SearchWord);
            // Tagging happens before this update, so the whole batch carries ExIdentify =
            // SearchWord.
            UpdateFirstLastStatusID(list);
            return list;
        }
    }
}
