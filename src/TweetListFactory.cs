/*
 * Turns one list entry from the settings into tweet lists registered with TweetManager.Current.
 * CreateTweetList picks a builder by the entry's ListType. Each builder makes one AddList call per
 * target condition, all under the same name and display name. Each call passes a predicate that
 * keeps a TweetStatusItem when its ExTimeline tag matches, plus an account, author, group or
 * search-word test. Only the User and Search builders also pass a TweetTimeline that describes
 * what to fetch; the others pass an empty list, so they only filter items tagged by other
 * timelines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldeVia.Setting;

namespace PeldeVia {
	// ===============================================================================
	// |
	// |   概要:   TweetListを作成するクラスです
	// |
	// ===============================================================================
	internal static class TweetListFactory {

		/// <summary>
		/// ListType values without a case here register nothing.
		/// </summary>
		internal static void CreateTweetList(AXSetting.ListItem listItem) {

			switch (listItem.ListType.Value) {

				// === Home
				case ListType.Home: {
					CreateHomeList(listItem);
					break;
				}

				// === Mentions
				case ListType.Mentions: {
					CreateMentionsList(listItem);
					break;
				}

				// === Group
				case ListType.Group: {
					CreateGroupList(listItem);
					break;
				}

				// === User
				case ListType.User: {
					CreateUserList(listItem);
					break;
				}

				// === DM
				case ListType.Direct: {
					CreateDirectList(listItem);
					break;
				}

				// === Favorites
				case ListType.Favorite: {
					CreateFavoriteList(listItem);
					break;
				}

				// === Blocking
				case ListType.Blocking: {
					CreateBlockingList(listItem);
					break;
				}

				// === Search
				case ListType.Search: {
					// A single UserID condition sends the whole entry to the user-search builder,
					// which then treats every condition's text as a user search, including the
					// non-UserID ones.
					if (listItem.TargetConditions.Values.Any(c => c.Type.Value == AXSetting.ConditionType.UserID)) {
						CreateSeachUserList(listItem);
					} else {
						CreateSeachList(listItem);
					}
					break;
				}
			}
		}

		// ===============================================================================
		// |
		// |   概要:   ホームタイムラインのリストを作成する。
		// |
		// -------------------------------------------------------------------------------
		private static void CreateHomeList(AXSetting.ListItem listItem) {

			string name = listItem.Name.Value;
			string displayName = listItem.DiaplayName.Value;

			// A single All condition yields one unfiltered Home list, and every other condition on
			// the entry is ignored.
			if (listItem.TargetConditions.Values.Any(x => x.Type.Value == AXSetting.ConditionType.All)) {
				// The empty timeline list means this list requests nothing itself and only filters
				// items tagged Home.
				var tl = new List<TweetTimeline>();
				TweetManager.Current.AddList(name, displayName, delegate(TweetStatusItem item) {
					return item.ExTimeline == "Home";
				}, tl);
			} else {
				// 何かしらかのフィルタリングを行っているリストを作る
				string defaultAccount = listItem.RequestAccounts.Values.FirstOrDefault()?.AccountID.Value;
				// Example: conditions "a" and "b" give two AddList calls with the same name, one
				// keeping Home items whose ExAccount compares equal to "a" and one for "b".
				foreach (AXSetting.TargetCondition tc in listItem.TargetConditions.Values) {
					string targetUser = tc.TextValue.Value;
					var tl = new List<TweetTimeline>();
					TweetManager.Current.AddList(name, displayName, delegate(TweetStatusItem item) {
						// targetUser is declared inside the loop, so each delegate captures its
						// own value rather than the last one.
						return item.ExTimeline == "Home" && TweetUtility.Common.Compare(item.ExAccount, targetUser);
					}, tl);
				}
			}
		}

		// ===============================================================================
		// |
		// |   概要:   メンションタイムラインのリストを作成する。
		// |
		// -------------------------------------------------------------------------------
		private static void CreateMentionsList(AXSetting.ListItem listItem) {

			string name = listItem.Name.Value;
			string displayName = listItem.DiaplayName.Value;

			// Same shape as the Home builder, keyed on the Mentions tag.
			if (listItem.TargetConditions.Values.Any(x => x.Type.Value == AXSetting.ConditionType.All)) {
				var tl = new List<TweetTimeline>();
				TweetManager.Current.AddList(name, displayName, delegate(TweetStatusItem item) {
					return item.ExTimeline == "Mentions";
				}, tl);

			} else {
				// 何かしらかのフィルタリングを行っているリストを作る
				string defaultAccount = listItem.RequestAccounts.Values.FirstOrDefault()?.AccountID.Value;
				foreach (AXSetting.TargetCondition tc in listItem.TargetConditions.Values) {
					string targetUser = tc.TextValue.Value;
					var tl = new List<TweetTimeline>();
					TweetManager.Current.AddList(name, displayName, delegate(TweetStatusItem item) {
						return item.ExTimeline == "Mentions" && TweetUtility.Common.Compare(item.ExAccount, targetUser);
					}, tl);
				}
			}
		}

		// ===============================================================================
		// |
		// |   概要:   ダイレクトメッセージタイムラインのリストを作成する。
		// |
		// -------------------------------------------------------------------------------
		private static void CreateDirectList(AXSetting.ListItem listItem) {

			string name = listItem.Name.Value;
			string displayName = listItem.DiaplayName.Value;

			// Same shape as the Home builder, keyed on the DirectMessage tag.
			if (listItem.TargetConditions.Values.Any(x => x.Type.Value == AXSetting.ConditionType.All)) {
				var tl = new List<TweetTimeline>();
				TweetManager.Current.AddList(name, displayName, delegate(TweetStatusItem item) {
					return item.ExTimeline == "DirectMessage";
				}, tl);

			} else {
				// 何かしらかのフィルタリングを行っているリストを作る
				string defaultAccount = listItem.RequestAccounts.Values.FirstOrDefault()?.AccountID.Value;
				foreach (AXSetting.TargetCondition tc in listItem.TargetConditions.Values) {
					string targetUser = tc.TextValue.Value;
					var tl = new List<TweetTimeline>();
					TweetManager.Current.AddList(name, displayName, delegate(TweetStatusItem item) {
						return item.ExTimeline == "DirectMessage" && TweetUtility.Common.Compare(item.ExAccount, targetUser);
					}, tl);
				}
			}
		}

		// ===============================================================================
		// |
		// |   概要:   ファボタイムラインのリストを作成する。
		// |
		// -------------------------------------------------------------------------------
		private static void CreateFavoriteList(AXSetting.ListItem listItem) {

			string name = listItem.Name.Value;
			string displayName = listItem.DiaplayName.Value;

			// Same shape as the Home builder, keyed on the Favorites tag.
			if (listItem.TargetConditions.Values.Any(x => x.Type.Value == AXSetting.ConditionType.All)) {
				var tl = new List<TweetTimeline>();
				TweetManager.Current.AddList(name, displayName, delegate(TweetStatusItem item) {
					return item.ExTimeline == "Favorites";
				}, tl);

			} else {
				string defaultAccount = listItem.RequestAccounts.Values.FirstOrDefault()?.AccountID.Value;
				foreach (AXSetting.TargetCondition tc in listItem.TargetConditions.Values) {
					string targetUser = tc.TextValue.Value;
					var tl = new List<TweetTimeline>();
					TweetManager.Current.AddList(name, displayName, delegate(TweetStatusItem item) {
						return item.ExTimeline == "Favorites" && TweetUtility.Common.Compare(item.ExAccount, targetUser);
					}, tl);
				}
			}
		}

		// ===============================================================================
		// |
		// |   概要:   ブロックタイムラインのリストを作成する。
		// |
		// -------------------------------------------------------------------------------
		private static void CreateBlockingList(AXSetting.ListItem listItem) {

			string name = listItem.Name.Value;
			string displayName = listItem.DiaplayName.Value;

			// Same shape as the Home builder, keyed on the Blocking tag.
			if (listItem.TargetConditions.Values.Any(x => x.Type.Value == AXSetting.ConditionType.All)) {
				var tl = new List<TweetTimeline>();
				TweetManager.Current.AddList(name, displayName, delegate(TweetStatusItem item) {
					return item.ExTimeline == "Blocking";
				}, tl);

			} else {
				string defaultAccount = listItem.RequestAccounts.Values.FirstOrDefault()?.AccountID.Value;
				foreach (AXSetting.TargetCondition tc in listItem.TargetConditions.Values) {
					string targetUser = tc.TextValue.Value;
					var tl = new List<TweetTimeline>();
					TweetManager.Current.AddList(name, displayName, delegate(TweetStatusItem item) {
						return item.ExTimeline == "Blocking" && TweetUtility.Common.Compare(item.ExAccount, targetUser);
					}, tl);
				}
			}
		}

		// ===============================================================================
		// |
		// |   概要:   ユーザータイムラインのリストを作成する。
		// |
		// -------------------------------------------------------------------------------
		private static void CreateUserList(AXSetting.ListItem listItem) {

			// The first request account fetches every user timeline built from this entry.
			string defaultAccount = listItem.RequestAccounts.Values.FirstOrDefault().AccountID.Value;
			string name = listItem.Name.Value;
			string displayName = listItem.DiaplayName.Value;

			//1リスト1ユーザータイムラインの前提
			foreach (AXSetting.TargetCondition tc in listItem.TargetConditions.Values) {
				string targetUser = tc.TextValue.Value;

				// サーバーから取得用のタイムラインをセットしておく
				var tl = new List<TweetTimeline>();
				// Each condition gets its own fetch entry: the default account reads the target
				// user's User timeline.
				tl.Add(new TweetTimeline() {
					AccountID = defaultAccount,
					TargetAccountID = targetUser,
					Timeline = TimelineType.User
				}); // デフォルトのアカウント

				TweetManager.Current.AddList(name, displayName, delegate(TweetStatusItem item) {
					// Matches on the tweet author's IdName, not on ExAccount as the other builders
					// do, so it keeps tweets written by the target user.
					return item.ExTimeline == "User" && TweetUtility.Common.Compare(item.User.IdName, targetUser);
				}, tl);
			}
		}

		// ===============================================================================
		// |
		// |   概要:   グループタイムラインのリストを作成する。
		// |
		// -------------------------------------------------------------------------------
		private static void CreateGroupList(AXSetting.ListItem listItem) {

			string name = listItem.Name.Value;
			string displayName = listItem.DiaplayName.Value;

			foreach (AXSetting.TargetCondition target in listItem.TargetConditions.Values) {
				// The group is resolved once, when the list is built. If no GroupID matches,
				// groupItem is null and the predicate never matches. If a group is found, its
				// Users are read each time the predicate runs.
				AXSetting.UserGroupItem groupItem = AXSetting.UserGroup.Values.FirstOrDefault(g => g.GroupID.Value == target.TextValue.Value);

				var tl = new List<TweetTimeline>();
				// Passes no fetch timeline; the list only picks group members' tweets out of items
				// tagged Home.
				TweetManager.Current.AddList(name, displayName, delegate(TweetStatusItem item) {
					return item.ExTimeline == "Home" && groupItem != null && groupItem.Users.ContainsKey(item.User.IdName);
				}, tl);
			}
		}

		// ===============================================================================
		// |
		// |   概要:   検索リストを作成する。
		// |
		// -------------------------------------------------------------------------------
		private static void CreateSeachList(AXSetting.ListItem listItem) {

			string name = listItem.Name.Value;
			string displayName = listItem.DiaplayName.Value;
			// target is captured per iteration, and its TextValue is read each time the predicate
			// runs, not copied at build time.
			foreach (AXSetting.TargetCondition target in listItem.TargetConditions.Values) {
				var tl = new List<TweetTimeline>();
				// No AccountID is set, unlike the user search below.
				tl.Add(new TweetTimeline() {
					Timeline = TimelineType.Search,
					SearchWord = target.TextValue.Value,
					SearchType = SearchType.Word
				});

				TweetManager.Current.AddList(name, displayName, delegate(TweetStatusItem item) {
					// Items must carry the Search tag and an ExIdentify equal to the word. The ==
					// comparison is ordinal, so "cat" and "Cat" make separate lists.
					return item.ExTimeline == "Search" && item.ExIdentify == target.TextValue.Value;
				}, tl);
			}
		}

		// ===============================================================================
		// |
		// |   概要:   ユーザー検索リストを作成する。
		// |
		// -------------------------------------------------------------------------------
		private static void CreateSeachUserList(AXSetting.ListItem listItem) {

			string name = listItem.Name.Value;
			string displayName = listItem.DiaplayName.Value;
			// The account stays null when no request account is set, unlike the user list builder,
			// which throws in that case.
			string defaultAccount = null;
			if (listItem.RequestAccounts.Count > 0) {
				defaultAccount = listItem.RequestAccounts.Values.FirstOrDefault().AccountID.Value;
			}
			foreach (AXSetting.TargetCondition target in listItem.TargetConditions.Values) {
				var tl = new List<TweetTimeline>();
				// Same fetch shape as the word search, but with SearchType.User and the request
				// account when one exists.
				tl.Add(new TweetTimeline() {
					AccountID = defaultAccount,
					Timeline = TimelineType.Search,
					SearchWord = target.TextValue.Value,
					SearchType = SearchType.User
				});

				TweetManager.Current.AddList(name, displayName, delegate(TweetStatusItem item) {
					// Filters on the SearchUser tag, so items from word searches with the same
					// text do not show up here.
					return item.ExTimeline == "SearchUser" && item.ExIdentify == target.TextValue.Value;
				}, tl);
			}
		}
	}
} // end of namespace
