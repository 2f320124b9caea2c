/*
 * Gives the follow relation between two users as two separate flags, so both, one or neither may
 * be true.
 */
namespace PeldeVia
{
	public class FriendshipInfo
	{
		public string UserID { get; set; }

		public string TargetUserID { get; set; }

		/// <summary>
		/// UserIDがTargetUserIDをフォロー
		/// </summary>
		public bool IsFollowing { get; set; }

		/// <summary>
		/// TargetのフォローにUserがいるかどうか
		/// </summary>
		public bool IsFollowed { get; set; }
	}
}
