using System;

namespace PeldeVia
{
	/// <summary>
	/// ツイートのユーザ情報
	/// </summary>
	public class TweetUserItem
	{
		/// <summary>
		/// ユーザID
		/// </summary>
		[StatusName("id")]
		[DirectName("id")]
		public long UserId { get; set; }

		/// <summary>
		/// ユーザ名
		/// </summary>
		[StatusName("name")]
		[DirectName("name")]
		public string UserName { get; set; }

		/// <summary>
		/// The handle, as opposed to the display name in UserName.
		/// </summary>
		[StatusName("screen_name")]
		[DirectName("screen_name")]
		public string IdName { get; set; }

		[DirectName("profile_image_url")]
		[StatusName("profile_image_url")]
		public string ImageURL { get; set; }

		[StatusName("url")]
		[DirectName("url")]
		public string URL { get; set; }

		[StatusName("description")]
		[DirectName("description")]
		public string Description { get; set; }
	}

	/// <summary>
	/// Adds counts and profile fields found only in status replies, so these members carry no
	/// DirectName.
	/// </summary>
	public class TweetUserDetailItem : TweetUserItem
	{
		/// <summary>
		/// フォロワー数
		/// </summary>
		[StatusName("followers_count")]
		public int FollowersNum { get; set; }

		/// <summary>
		/// フォロー数
		/// </summary>
		[StatusName("friends_count")]
		public int FriendsNum { get; set; }

		/// <summary>
		/// Number of posts the user has made.
		/// </summary>
		[StatusName("statuses_count")]
		public int TweetNum { get; set; }

		[StatusName("location")]
		public String Location { get; set; }

		/// <summary>
		/// Colours are kept as the strings from the reply.
		/// </summary>
		[StatusName("profile_sidebar_fill_color")]
		public string SidebarColor { get; set; }

		[StatusName("profile_background_color")]
		public string BackgroundColor { get; set; }
	}

	/// <summary>
	/// ツイートの内容本体
	/// </summary>
	public class TweetStatusItem
	{
		/// <summary>
		/// 作成された時間
		/// </summary>
		[DirectName("created_at")]
		[StatusName("created_at")]
		public DateTime? CreateDate { get; set; }

		/// <summary>
		/// ツイートのID
		/// </summary>
		[StatusName("id")]
		[DirectName("id")]
		public long StatusID { get; set; }

		/// <summary>
		/// ツイートの本文
		/// </summary>
		[StatusName("text")]
		[DirectName("text")]
		public string TweetMessage { get; set; }

		/// <summary>
		/// ツイートの送信者/アプリケーション(HTML)
		/// </summary>
		[StatusName("source")]
		public string TweetSource { get; set; }

		/// <summary>
		/// RTされた数
		/// </summary>
		[StatusName("retweet_count")]
		public int RetweetCount { get; set; }


		/// <summary>
		/// リプライ先のStatusID
		/// </summary>
		[StatusName("in_reply_to_status_id")]
		public string ReplyToStatusId { get; set; }

		/// <summary>
		/// リプライ先のUserID
		/// </summary>
		[StatusName("in_reply_to_user_id")]
		public string ReplyToUserId { get; set; }

		/// <summary>
		/// RT元情報
		/// </summary>
		[StatusName("retweeted_status", IsChild = true)]
		public TweetStatusItem ReTweetItem { get; set; }

		/// <summary>
		/// ツイート送信者
		/// </summary>
		[DirectName("sender", IsChild = true)]
		[StatusName("user", IsChild = true)]
		public TweetUserItem User { get; set; }

		/// <summary>
		/// お気に入りかどうか
		/// </summary>
		[StatusName("favorited")]
		public bool Favorited { get; set; }

		/// <summary>
		/// どのアカウントのStatusか
		/// </summary>
		public string ExAccount { get; set; }

		/// <summary>
		/// どのTimelineから来たか
		/// </summary>
		public string ExTimeline { get; set; }

		/// <summary>
		/// 区別するための情報
		/// </summary>
		public string ExIdentify { get; set; }

		/// <summary>
		/// Tells which kind of item this entry is.
		/// </summary>
		public TweetItemType ExItemType { get; set; }
	}

	/// <summary>
	/// ツイート投稿時の情報
	/// </summary>
	public class TweetPostItem
	{
		/// <summary>
		/// 本文
		/// </summary>
		public string Tweet { get; set; }

		/// <summary>
		/// リプライ日のStatusID
		/// </summary>
		public long ReplyStatusID { get; set; }

		/// <summary>
		/// リプライ先のユーザID
		/// </summary>
		public string ReplyUserID { get; set; }

		/// <summary>
		/// 送信元アプリケーションのID
		/// </summary>
		public string Source { get; set; }

		/// <summary>
		/// 送信したStatusID。投稿後に入る
		/// </summary>
		public long StatusID { get; set; }

		/// <summary>
		/// ID of the status to be retweeted.
		/// </summary>
		public long ReTweetStatusID { get; set; }
	}
}
