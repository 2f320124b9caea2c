/*
 * Reads the public timeline with a plain request that has no query parameters. Every parsed entry
 * is typed as a Tweet.
 */
using System.Collections.Generic;
using PeldeVia.Setting;

namespace PeldeVia.Timeline
{
    /// <summary>
    /// パブリックタイムラインの読み込みクラス
    /// </summary>
    public class PublicTimelineReader : TimelineReaderBase
    {
        public override string TimelineName { get { return TIMELINE_NAME; } }
        public const string TIMELINE_NAME = "Public";
        private const string timelineUriString = "statuses/public_timeline.xml";

        private string name;
        /// <summary>
        /// The setter stores the value with a prefix, so setting "x" makes Name return "Public_x".
        /// </summary>
        public override string Name { get { return name; } set { name = "Public_" + value; } }

        public override TimelineType TimelineType { get { return TimelineType.Public; } }

        public PublicTimelineReader() : base()
        {
            timelineUri = GetTimelineUri();
        }

        protected override string GetURL()
        {
            return "api.twitter.com/1/statuses/public_timeline.xml";
        }

        /// <summary>
        /// パブリックタイムライン情報をXMLから取得する
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        protected override List<TweetStatusItem> GetTimelineList(TimelineDirection direction)
        {
            // The direction is ignored, and no since or max bounds are sent.
            var list = GetStatusItemList(GetResponse(timelineUri, null), TweetItemType.Tweet);
            return list;
        }

    }

}
