/*
 * Describes a timeline source by its type, account, target account and search settings.
 * TweetTimelineItem adds a Name and can be built from another description or refreshed with one.
 */
namespace PeldeVia
{
	public class TweetTimeline
	{
		public TimelineType Timeline { get; set; }

		public string AccountID { get; set; }

		public string TargetAccountID { get; set; }

		public string SearchWord { get; set; }

		public SearchType SearchType { get; set; }
	}

	public class TweetTimelineItem : TweetTimeline
	{
		public TweetTimelineItem()
		{

		}

		public TweetTimelineItem(TweetTimeline timeline)
		{
			// Name is not part of TweetTimeline, so an item built here starts with Name null.
			Copy(timeline);
		}

		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Copies every property of the given timeline description.
		/// </summary>
		public void Copy(TweetTimeline timeline)
		{
			// Name is left unchanged, and a null argument throws NullReferenceException at this
			// first read.
			AccountID = timeline.AccountID;
			TargetAccountID = timeline.TargetAccountID;
			Timeline = timeline.Timeline;
			SearchWord = timeline.SearchWord;
			SearchType = timeline.SearchType;
		}
	}
}
