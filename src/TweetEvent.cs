/*
 * Event payloads for posting, timeline lists, incoming statuses, writes, deletions and network
 * state changes. TweetEventArgs carries one post request, with an optional attached file and
 * Complete and Failed callbacks. TweetListEventArgs pairs a name, title and status filter with a
 * set of timeline descriptions.
 */
using System;
using System.Collections.Generic;

namespace PeldeVia
{
	public class TweetEventArgs : EventArgs
	{
		public string AccountID { get; set; }

		public string Tweet { get; set; }

		public long ReplyToStatusID { get; set; }

		public string SendToUserID { get; set; }

		public DateTime Date { get; set; }

		public TweetType Type { get; set; }

		public long TargetStatusID { get; set; }

		public FileInfo AttachedFile { get; set; }

		/// <summary>
		/// Null unless the sender assigns them, so a raiser must check before invoking.
		/// </summary>
		public Action Complete { get; set; }

		public Action Failed { get; set; }
	}

	public class TweetListEventArgs : EventArgs
	{
		public string Name { get; set; }

		public string Title { get; set; }

		public Func<TweetStatusItem, bool> Filter { get; set; }

		/// <summary>
		/// TweetTimeline does not override equality, so this set removes duplicates by reference
		/// only. Two separately built but identical descriptions both stay.
		/// </summary>
		HashSet<TweetTimeline> _Timeline = new HashSet<TweetTimeline>();

		/// <summary>
		/// Returns the live set, so callers can add or remove entries directly without going
		/// through AddTimeline.
		/// </summary>
		public HashSet<TweetTimeline> Timeline
		{
			get { return _Timeline; }
		}

		public void AddTimeline(TweetTimeline timeline)
		{
			_Timeline.Add(timeline);
		}
	}

	public class TweetStatusEventArgs : EventArgs
	{
		public TweetStatusItem StatusItem { get; set; }

		public bool IsSkipAddAnimation { get; set; }

		public TimelineDirection Direction { get; set; }
	}

	public class TweetWriteEventArgs : EventArgs
	{
		public long StatusID { get; set; }

		public string AccountID { get; set; }

		public TweetWriteType WriteType { get; set; }
	}

	public class TweetDeleteEventArgs : EventArgs
	{
		public long StatusID { get; set; }

		public string AccountID { get; set; }

		public string TargetUserID { get; set; }

		public TweetDeleteType DeleteType { get; set; }

	}

	public class TweetNetworkEventArgs : EventArgs
	{
		public NetworkStatus NetworkStatus { get; set; }
	}
}
