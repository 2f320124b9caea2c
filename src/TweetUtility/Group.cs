using System;
using System.Linq;
using PeldeVia;
using PeldeVia.Setting;

namespace TweetUtility
{
    /// <summary>
    /// ユーザーグループ、ハッシュタググループの登録
    /// </summary>
    internal static class Group
    {
        /// <summary>
        /// Creates and registers a hashtag group with a GroupID not yet used.
        /// </summary>
        public static AXSetting.HashtagGroupItem CreateHashtagGroup(string name)
        {
            var group = new AXSetting.HashtagGroupItem();
            string groupID = Math.Abs(group.GetHashCode()).ToString();
            while (AXSetting.HashtagGroup.ContainsKey(groupID))
            {
                groupID = Math.Abs(groupID.GetHashCode() + 1).ToString();
            }
            group.GroupID.Value = groupID;
            group.Name.Value = name;
            group.Order.Value = AXSetting.HashtagGroup.Count;
            AXSetting.HashtagGroup.Add(groupID, group);
            return group;
        }

        /// <summary>
        /// True when any hashtag group holds the tag.
        /// </summary>
        public static bool ExistHashtag(string hashtag)
        {
            return AXSetting.HashtagGroup.Values.Any(g => g.Hashtags.Values.Any(h => h.Hashtag.Value == hashtag));
        }

        /// <summary>
        /// Adds the tag to the group, keyed by the tag's hash code as TweetItem looks it up;
        /// false when the group holds it already, under any key.
        /// </summary>
        public static bool AddHashtagItem(string hashtag, AXSetting.HashtagGroupItem group)
        {
            int hashtagID = hashtag.GetHashCode();
            if (group.Hashtags.ContainsKey(hashtagID) || group.Hashtags.Values.Any(h => h.Hashtag.Value == hashtag))
            {
                return false;
            }
            var item = new AXSetting.HashtagItem();
            item.HashtagID.Value = hashtagID;
            item.Hashtag.Value = hashtag;
            group.Hashtags.Add(hashtagID, item);
            return true;
        }

        /// <summary>
        /// Adds the user (by screen name) to the group, and to the user list with the name the
        /// status shows when it is the user's; false when the group holds the user already.
        /// </summary>
        public static bool AddGroupUser(string userID, TweetStatusItem statusItem, AXSetting.UserGroupItem group)
        {
            if (!AXSetting.UserList.ContainsKey(userID))
            {
                var info = new AXSetting.UserInfo();
                info.UserID.Value = userID;
                if (statusItem != null && statusItem.User != null && statusItem.User.IdName == userID)
                {
                    info.UserName.Value = statusItem.User.UserName;
                }
                AXSetting.UserList.Add(userID, info);
            }
            if (group.Users.ContainsKey(userID))
            {
                return false;
            }
            var user = new AXSetting.GroupUserInfo();
            user.UserID.Value = userID;
            group.Users.Add(userID, user);
            return true;
        }
    }
}
