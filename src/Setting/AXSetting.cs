/*
 * Holds the program's whole configuration in static sections and keyed lists, and turns it into
 * one XML document and back. The static constructor gives each top-level list its Name and key
 * selector before any caller can reach it, and hooks UserList so that every change renumbers its
 * users. Save has each section and list write into one AXConfig root, and only after all of those
 * writes have run does it call Commit on each. Load parses the text and hands the same sequence of
 * root children to every section and list. It then gives List items fresh positions from 1 when
 * any of them has position 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using Microsoft.Win32;

namespace PeldeVia.Setting
{
    internal static class AXSetting
    {
        /// <summary>
        /// Rebuilt on every read from the folder the Windows Forms application started from. The
        /// file therefore always sits beside the executable, whatever the current directory is.
        /// </summary>
        public static string SettingFileName
        {
            get { return Path.Combine(System.Windows.Forms.Application.StartupPath, "PeldeViaSetting.config"); }
        }
        /// <summary>
        /// Field initializers run before the static constructor body, so all six section objects
        /// exist before the lists are built and before any Save or Load. They are plain public
        /// fields, and Save and Load use whatever objects they hold at the time of the call.
        /// </summary>
        public static _General General = new _General();
        public static _Tweet Tweet = new _Tweet();
        public static _Timeline Timeline = new _Timeline();
        public static _Style Style = new _Style();
        public static _Notify Notify = new _Notify();
        public static _Group Group = new _Group();

        /// <summary>
        /// Each top-level list gets a Name and a GetKey selector that picks the string identifying
        /// an entry: the user ID for Accounts and UserList, the list name for List, and the group
        /// ID for both group lists. Only UserList also gets a Sort selector and a Changed handler.
        /// </summary>
        static AXSetting()
        {
            Accounts = new SettingList<string, AXSetting.Account>()
            {
                Name = "Accounts",
                GetKey = a => a.UserID.Value
            };
            List = new SettingList<string, AXSetting.ListItem>()
            {
                Name = "List",
                GetKey = l => l.Name.Value,
            };
            UserGroup = new SettingList<string, AXSetting.UserGroupItem>()
            {
                Name = "UserGroup",
                GetKey = u => u.GroupID.Value,
            };
            UserList = new SettingList<string, AXSetting.UserInfo>()
            {
                Name = "UserList",
                GetKey = u => u.UserID.Value,
                Sort = u => u.UserID.Value,
            };
            // Subscribed once, here. Each Changed event on UserList therefore renumbers every
            // user, not only the one that changed.
            UserList.Changed += UserList_Changed;
            HashtagGroup = new SettingList<string, AXSetting.HashtagGroupItem>()
            {
                Name = "HashtagGroup",
                GetKey = h => h.GroupID.Value,
            };
        }

        /// <summary>
        /// Walks the users in ascending UserID order and gives them consecutive OrderNo values from
        /// 0, whatever order Values returns them in. Example: users c, a, b end up as a=0, b=1,
        /// c=2. Every value is rewritten on each call, so after it runs the numbers form a gap-free
        /// sequence from 0.
        /// </summary>
        private static void UserList_Changed(object sender, SettingChangedEventArgs e)
        {
            int orderNo = 0;
            // OrderBy on strings uses the default comparer, which is culture-sensitive, so the
            // numbering follows culture order rather than ordinal order.
            foreach (AXSetting.UserInfo current in UserList.Values.OrderBy(u => u.UserID.Value))
            {
                current.OrderNo = orderNo++;
            }
        }

        /// <summary>
        /// The setters are private and the static constructor is the only place that assigns them.
        /// Callers change what is in each list, never the list object itself.
        /// </summary>
        public static SettingList<string, PeldeVia.Setting.AXSetting.ListItem> List
        {
            get;
            private set;
        }

        public static SettingList<string, AXSetting.Account> Accounts
        {
            get;
            private set;
        }

        public static SettingList<string, PeldeVia.Setting.AXSetting.UserGroupItem> UserGroup
        {
            get;
            private set;
        }

        public static SettingList<string, AXSetting.UserInfo> UserList
        {
            get;
            private set;
        }

        public static SettingList<string, AXSetting.HashtagGroupItem> HashtagGroup
        {
            get;
            private set;
        }

        /// <summary>
        /// Builds the document in two passes: first every section and list writes its part into one
        /// root element, then each one is committed. If any Save call throws, the exception leaves
        /// before any Commit runs. The Version element is always "0.1" and comes before every
        /// section.
        /// </summary>
        public static string Save()
        {
            XElement xElement = new XElement("AXConfig");
            xElement.Add(new XElement("Version", "0.1"));
            AXSetting.Style.Save(xElement);
            AXSetting.Tweet.Save(xElement);
            AXSetting.Timeline.Save(xElement);
            AXSetting.General.Save(xElement);
            AXSetting.Group.Save(xElement);
            AXSetting.Notify.Save(xElement);
            AXSetting.Accounts.Save(xElement);
            AXSetting.List.Save(xElement);
            AXSetting.UserGroup.Save(xElement);
            AXSetting.UserList.Save(xElement);
            AXSetting.HashtagGroup.Save(xElement);
            // Commits begin only after all eleven writes above have returned. Their order differs
            // from the write order: General is committed second here but written fourth.
            AXSetting.Style.Commit();
            AXSetting.General.Commit();
            AXSetting.Tweet.Commit();
            AXSetting.Timeline.Commit();
            AXSetting.Group.Commit();
            AXSetting.Notify.Commit();
            AXSetting.Accounts.Commit();
            AXSetting.List.Commit();
            AXSetting.UserGroup.Commit();
            AXSetting.UserList.Commit();
            AXSetting.HashtagGroup.Commit();
            // XElement.ToString gives indented XML with no declaration, so one is prefixed by
            // hand, followed by CRLF. It names version 1.0 only and no encoding.
            return "<?xml version='1.0'?>\r\n" + xElement.ToString();
        }

        /// <summary>
        /// File.WriteAllText replaces any existing file and writes UTF-8 without a byte order mark.
        /// That matches a declaration that names no encoding. IO exceptions are not caught here and
        /// reach the caller. By the time the write is tried, Save has already run every Commit, and
        /// a failed write does not undo them.
        /// </summary>
        public static void SaveFile()
        {
            string text = AXSetting.Save();
            File.WriteAllText(AXSetting.SettingFileName, text);
        }

        /// <summary>
        /// XElement.Parse throws XmlException on malformed text, and nothing here catches it, so a
        /// bad file stops loading before any section is touched. The Version element is not checked
        /// against anything in this method.
        /// </summary>
        public static void Load(string config)
        {
            XElement xElement = XElement.Parse(config);
            // The sequence from Elements() is lazy and can be enumerated again, so each Load call
            // below gets a full pass over all root children, not what an earlier call left over.
            IEnumerable<XElement> xElements = xElement.Elements();
            // Load order differs from Save order: General comes first here, and all six sections
            // load before the five lists.
            AXSetting.General.Load(xElements);
            AXSetting.Style.Load(xElements);
            AXSetting.Tweet.Load(xElements);
            AXSetting.Timeline.Load(xElements);
            AXSetting.Group.Load(xElements);
            AXSetting.Notify.Load(xElements);
            AXSetting.Accounts.Load(xElements);
            AXSetting.List.Load(xElements);
            AXSetting.UserGroup.Load(xElements);
            AXSetting.UserList.Load(xElements);
            AXSetting.HashtagGroup.Load(xElements);
            // Numbering of List items starts at 1, so 0 marks an item without a position. If even
            // one item has 0, every item is renumbered 1, 2, 3 in ascending OrderNo. OrderBy is
            // stable, so items with equal values keep the order Values gives them. Example: orders
            // 0, 0, 3 become 1, 2, 3, and orders 0, 2, 5 also become 1, 2, 3. Orders 2, 5, 9
            // contain no zero and stay as they are.
            if (AXSetting.List.Values.Any(l => l.OrderNo.Value == 0))
            {
                int key = 1;
                foreach (AXSetting.ListItem current in AXSetting.List.Values.OrderBy(l => l.OrderNo.Value))
                {
                    // The OrderNo property has a private setter, but its Value can still be
                    // assigned. That is how the renumbering changes the stored number in place.
                    current.OrderNo.Value = key++;
                }
            }
        }

        /// <summary>
        /// One entry of List, keyed there by Name. It owns two nested lists: RequestAccounts, keyed
        /// by AccountID, and TargetConditions. OrderNo is its position, which Load renumbers from 1
        /// when any item has 0.
        /// </summary>
        public class ListItem : SettingBase
        {
            public ListItem()
            {
                this.Name = new SettingItem<string>();
                this.DiaplayName = new SettingItem<string>();
                this.RequestAccounts = new SettingList<string, AXSetting.RequestAccount>()
                {
                    Name = "RequestAccounts",
                    GetKey = a => a.AccountID.Value
                };
                // A condition has no ID field of its own, so its key is its GetHashCode turned
                // into a string. The key thus depends on how hash codes are computed for these
                // objects, not on any stored item.
                this.TargetConditions = new SettingList<string, AXSetting.TargetCondition>()
                {
                    Name = "TargetConditions",
                    GetKey = c => c.GetHashCode().ToString()
                };
                // ListType and OrderNo have private setters, so their SettingItem objects stay
                // fixed after construction and only their Value changes.
                this.ListType = new SettingItem<ListType>();
                this.OrderNo = new SettingItem<int>();
                this.Bookmark = new SettingItem<long>();
            }

            public SettingItem<string> Name
            {
                get;
                set;
            }

            public SettingItem<string> DiaplayName
            {
                get;
                set;
            }

            public SettingList<string, AXSetting.RequestAccount> RequestAccounts
            {
                get;
                private set;
            }

            public SettingList<string, AXSetting.TargetCondition> TargetConditions
            {
                get;
                private set;
            }

            public SettingItem<ListType> ListType
            {
                get;
                private set;
            }

            public SettingItem<int> OrderNo
            {
                get;
                private set;
            }

            public SettingItem<long> Bookmark
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Links a list item to one account by ID. AccountID is the key of this entry in
        /// ListItem.RequestAccounts.
        /// </summary>
        public class RequestAccount : SettingBase
        {
            public RequestAccount()
            {
                this.AccountID = new SettingItem<string>();
            }

            public SettingItem<string> AccountID
            {
                get;
                set;
            }
        }

        /// <summary>
        /// One entry of ListItem.TargetConditions. Type takes a ConditionType, TextValue holds
        /// text, and Match takes a MatchType. None of these three feeds the entry's key.
        /// </summary>
        public class TargetCondition : SettingBase
        {
            public TargetCondition()
            {
                this.Type = new SettingItem<AXSetting.ConditionType>();
                this.TextValue = new SettingItem<string>();
                this.Match = new SettingItem<AXSetting.MatchType>();
            }

            public SettingItem<AXSetting.ConditionType> Type
            {
                get;
                set;
            }

            public SettingItem<string> TextValue
            {
                get;
                set;
            }

            public SettingItem<AXSetting.MatchType> Match
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Top-level section, written and loaded by Save and Load. WindowStatus is a SettingItem
        /// whose value type is itself a SettingBase, which nests the window geometry group inside
        /// this section.
        /// </summary>
        public class _General : SettingBase
        {
            public _General()
            {
                this.DefaultUserID = new SettingItem<string>();
                this.Topmost = new SettingItem<bool>();
                this.SaveWindowPosition = new SettingItem<bool>();
                this.WindowStatus = new SettingItem<AXSetting._WindowStatus>();
            }

            public SettingItem<string> DefaultUserID
            {
                get;
                set;
            }

            public SettingItem<bool> Topmost
            {
                get;
                set;
            }

            public SettingItem<bool> SaveWindowPosition
            {
                get;
                set;
            }

            public SettingItem<AXSetting._WindowStatus> WindowStatus
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Window geometry as four doubles plus an open flag. It is reached only as the value of
        /// General.WindowStatus.
        /// </summary>
        public class _WindowStatus : SettingBase
        {
            public _WindowStatus()
            {
                this.Top = new SettingItem<double>();
                this.Left = new SettingItem<double>();
                this.Width = new SettingItem<double>();
                this.Height = new SettingItem<double>();
                this.IsOpen = new SettingItem<bool>();
            }

            public SettingItem<double> Top
            {
                get;
                set;
            }

            public SettingItem<double> Left
            {
                get;
                set;
            }

            public SettingItem<double> Width
            {
                get;
                set;
            }

            public SettingItem<double> Height
            {
                get;
                set;
            }

            public SettingItem<bool> IsOpen
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Display options. The two fonts, the input font size, the profile image mode and the
        /// thumbnail tooltip size get explicit values here. The other items keep whatever a new
        /// SettingItem starts with.
        /// </summary>
        public class _Style : SettingBase
        {
            public _Style()
            {
                this.BackgroundImage = new SettingItem<string>();
                this.BackgroundImageOpacity = new SettingItem<double>();
                this.BackgroundImageAlignment = new SettingItem<System.Windows.HorizontalAlignment>();
                this.TweetFont = new SettingItem<System.Windows.Media.FontFamily>();
                // In WPF a FontFamily name with commas is a fallback list: characters missing from
                // the first family are drawn from the next one. The input font below uses the same
                // pair.
                this.TweetFont.Value = new System.Windows.Media.FontFamily("Meiryo, MS Gothic");
                this.TweetItemHeight = new SettingItem<AXSetting.ItemHeight>();
                this.TweetItemWidth = new SettingItem<AXSetting.ItemWidth>();
                this.TweetItemBackground = new SettingItem<AXSetting.ItemBackground>();
                this.TweetItemProfileImage = new SettingItem<AXSetting.ShowProfileImage>();
                this.TweetItemProfileImage.Value = AXSetting.ShowProfileImage.Auto;
                this.TweetInputFont = new SettingItem<System.Windows.Media.FontFamily>();
                this.TweetInputFont.Value = new System.Windows.Media.FontFamily("Meiryo, MS Gothic");
                this.TweetInputFontSize = new SettingItem<double>();
                // WPF measures font size in device-independent units of 1/96 inch, so 12.0 is an
                // eighth of an inch.
                this.TweetInputFontSize.Value = 12.0;
                this.TweetItemThumbnail = new SettingItem<AXSetting.ShowThumbnail>();
                this.TweetItemThumbnailToolTip = new SettingItem<AXSetting.ThumbnailTooltipSize>();
                this.TweetItemThumbnailToolTip.Value = AXSetting.ThumbnailTooltipSize.Medium;
            }

            public SettingItem<string> BackgroundImage
            {
                get;
                set;
            }

            public SettingItem<double> BackgroundImageOpacity
            {
                get;
                set;
            }

            public SettingItem<System.Windows.HorizontalAlignment> BackgroundImageAlignment
            {
                get;
                set;
            }

            public SettingItem<System.Windows.Media.FontFamily> TweetFont
            {
                get;
                set;
            }

            public SettingItem<AXSetting.ItemHeight> TweetItemHeight
            {
                get;
                set;
            }

            public SettingItem<AXSetting.ItemWidth> TweetItemWidth
            {
                get;
                set;
            }

            public SettingItem<AXSetting.ItemBackground> TweetItemBackground
            {
                get;
                set;
            }

            public SettingItem<AXSetting.ShowThumbnail> TweetItemThumbnail
            {
                get;
                set;
            }

            public SettingItem<AXSetting.ThumbnailTooltipSize> TweetItemThumbnailToolTip
            {
                get;
                set;
            }

            public SettingItem<AXSetting.ShowProfileImage> TweetItemProfileImage
            {
                get;
                set;
            }

            public SettingItem<System.Windows.Media.FontFamily> TweetInputFont
            {
                get;
                set;
            }

            public SettingItem<double> TweetInputFontSize
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Timeline behaviour flags, four of which start as true, plus polling intervals per
        /// timeline in TimelineItems. Those intervals are keyed by TimelineType.
        /// </summary>
        public class _Timeline : SettingBase
        {
            public _Timeline()
            {
                this.IsControlAddAnimation = new SettingItem<bool>();
                this.RemoveDuplicateRetweet = new SettingItem<bool>();
                this.RemoveDuplicateRetweet.Value = true;
                this.IsAutoScroll = new SettingItem<bool>();
                this.IsAutoScroll.Value = true;
                this.UseBookmark = new SettingItem<bool>();
                this.UseBookmark.Value = true;
                this.SaveBookmark = new SettingItem<bool>();
                this.SaveBookmark.Value = true;
                this.PointSelectAction = new SettingItem<AXSetting.PointerSelectType>();
                this.BackwardTimeline = new SettingItem<AXSetting.BackwardTimelineType>();
                this.BackwardTimeline.Value = AXSetting.BackwardTimelineType.None;
                this.UserAdjustInterval = new SettingItem<bool>();
                this.UserAdjustInterval.Value = false;
                // Seeded below with one item for each of six timeline types, so each of them has
                // an interval before any file is loaded. Every seeded item gets the same
                // TimelineType value as the key it is added under, which matches what GetKey would
                // pick.
                this.TimelineItems = new SettingList<TimelineType, AXSetting.TimelineItem>()
                {
                    Name = "TimelineItems",
                    GetKey = u => u.TimelineType.Value
                };
                AXSetting.TimelineItem homeItem = new AXSetting.TimelineItem();
                homeItem.TimelineType.Value = TimelineType.Home;
                // Intervals are in seconds. Home is 120, which is two minutes.
                homeItem.Interval.Value = 120;
                this.TimelineItems.Add(TimelineType.Home, homeItem);
                AXSetting.TimelineItem userItem = new AXSetting.TimelineItem();
                userItem.TimelineType.Value = TimelineType.User;
                // 300 seconds is five minutes; Direct below uses the same interval.
                userItem.Interval.Value = 300;
                this.TimelineItems.Add(TimelineType.User, userItem);
                AXSetting.TimelineItem directItem = new AXSetting.TimelineItem();
                directItem.TimelineType.Value = TimelineType.Direct;
                directItem.Interval.Value = 300;
                this.TimelineItems.Add(TimelineType.Direct, directItem);
                AXSetting.TimelineItem favoriteItem = new AXSetting.TimelineItem();
                favoriteItem.TimelineType.Value = TimelineType.Favorite;
                // 3600 seconds is one hour, the longest of the six intervals.
                favoriteItem.Interval.Value = 3600;
                this.TimelineItems.Add(TimelineType.Favorite, favoriteItem);
                AXSetting.TimelineItem mentionsItem = new AXSetting.TimelineItem();
                mentionsItem.TimelineType.Value = TimelineType.Mentions;
                // 180 seconds is three minutes, between Home at 120 and User at 300.
                mentionsItem.Interval.Value = 180;
                this.TimelineItems.Add(TimelineType.Mentions, mentionsItem);
                AXSetting.TimelineItem searchItem = new AXSetting.TimelineItem();
                searchItem.TimelineType.Value = TimelineType.Search;
                searchItem.Interval.Value = 120;
                this.TimelineItems.Add(TimelineType.Search, searchItem);
            }

            public SettingItem<bool> IsControlAddAnimation
            {
                get;
                set;
            }

            public SettingItem<bool> RemoveDuplicateRetweet
            {
                get;
                set;
            }

            public SettingItem<bool> IsAutoScroll
            {
                get;
                set;
            }

            public SettingItem<bool> UseBookmark
            {
                get;
                set;
            }

            public SettingItem<bool> SaveBookmark
            {
                get;
                set;
            }

            public SettingItem<AXSetting.PointerSelectType> PointSelectAction
            {
                get;
                set;
            }

            public SettingItem<AXSetting.BackwardTimelineType> BackwardTimeline
            {
                get;
                set;
            }

            public SettingItem<bool> UserAdjustInterval
            {
                get;
                set;
            }

            /// <summary>
            /// Unlike the top-level lists, this property has a public setter. Assigning a new list
            /// replaces the six seeded items along with the old list.
            /// </summary>
            public SettingList<TimelineType, AXSetting.TimelineItem> TimelineItems
            {
                get;
                set;
            }
        }

        /// <summary>
        /// One polling entry. TimelineType is also its key in TimelineItems, and Interval is in
        /// seconds, as in the seeded defaults.
        /// </summary>
        public class TimelineItem : SettingBase
        {
            public TimelineItem()
            {
                this.TimelineType = new SettingItem<TimelineType>();
                this.Interval = new SettingItem<int>();
            }

            public SettingItem<TimelineType> TimelineType
            {
                get;
                set;
            }

            public SettingItem<int> Interval
            {
                get;
                set;
            }
        }

        /// <summary>
        /// One account in Accounts, keyed by UserID. AccessToken and TokenSecret hold its
        /// credential strings, Color takes an AccountColor, and ConfirmTweet is a per-account flag.
        /// </summary>
        public class Account : SettingBase
        {
            public Account()
            {
                this.UserID = new SettingItem<string>();
                this.AccessToken = new SettingItem<string>();
                this.TokenSecret = new SettingItem<string>();
                this.Color = new SettingItem<AXSetting.AccountColor>();
                this.ConfirmTweet = new SettingItem<bool>();
            }

            public SettingItem<string> UserID
            {
                get;
                set;
            }

            public SettingItem<string> AccessToken
            {
                get;
                set;
            }

            public SettingItem<string> TokenSecret
            {
                get;
                set;
            }

            public SettingItem<AXSetting.AccountColor> Color
            {
                get;
                set;
            }

            public SettingItem<bool> ConfirmTweet
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Posting options. Only UseSSL gets an explicit value here, true. The two enum items keep
        /// the SettingItem starting value.
        /// </summary>
        public class _Tweet : SettingBase
        {
            public _Tweet()
            {
                this.TweetEnterKey = new SettingItem<AXSetting.TweetEnter>();
                this.TweetBoxStaysOpen = new SettingItem<bool>();
                this.UseSSL = new SettingItem<bool>();
                this.UseSSL.Value = true;
                this.TweetService = new SettingItem<AXSetting.TweetService>();
            }

            public SettingItem<AXSetting.TweetEnter> TweetEnterKey
            {
                get;
                set;
            }

            public SettingItem<bool> TweetBoxStaysOpen
            {
                get;
                set;
            }

            public SettingItem<bool> UseSSL
            {
                get;
                set;
            }

            public SettingItem<AXSetting.TweetService> TweetService
            {
                get;
                set;
            }
        }

        /// <summary>
        /// The smallest section: a single flag, written and loaded with the others by Save and
        /// Load.
        /// </summary>
        public class _Notify : SettingBase
        {
            public _Notify()
            {
                this.DoNotify = new SettingItem<bool>();
            }

            public SettingItem<bool> DoNotify
            {
                get;
                set;
            }
        }

        /// <summary>
        /// A user group, keyed in UserGroup by GroupID. Users is a nested list keyed and sorted by
        /// UserID. Order is a stored number that none of the code here renumbers, unlike List's
        /// OrderNo or UserList's OrderNo.
        /// </summary>
        public class UserGroupItem : SettingBase
        {
            public UserGroupItem()
            {
                this.GroupID = new SettingItem<string>();
                this.Name = new SettingItem<string>();
                this.Color = new SettingItem<AXSetting.AccountColor>();
                this.AccountID = new SettingItem<string>();
                this.Order = new SettingItem<int>();
                this.Users = new SettingList<string, AXSetting.GroupUserInfo>()
                {
                    Name = "Users",
                    GetKey = u => u.UserID.Value,
                    Sort = u => u.UserID.Value
                };
            }

            public SettingItem<string> GroupID
            {
                get;
                set;
            }

            public SettingItem<string> Name
            {
                get;
                set;
            }

            public SettingItem<AXSetting.AccountColor> Color
            {
                get;
                set;
            }

            public SettingItem<string> AccountID
            {
                get;
                set;
            }

            public SettingItem<int> Order
            {
                get;
                set;
            }

            public SettingList<string, AXSetting.GroupUserInfo> Users
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Holds only a user ID, which serves as both key and sort value in UserGroupItem.Users.
        /// </summary>
        public class GroupUserInfo : SettingBase
        {
            public GroupUserInfo()
            {
                this.UserID = new SettingItem<string>();
            }

            public SettingItem<string> UserID
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Five flags for the group section. Only AutomaticAppendUserOnlyHome is set in the
        /// constructor, to true.
        /// </summary>
        public class _Group : SettingBase
        {
            public _Group()
            {
                this.AutomaticAppendUser = new SettingItem<bool>();
                this.AutomaticAppendUserOnlyHome = new SettingItem<bool>();
                this.AutomaticAppendUserOnlyHome.Value = true;
                this.AutomaticAppendUserInMessage = new SettingItem<bool>();
                this.AutomaticAppendTweetHashtag = new SettingItem<bool>();
                this.AutomaticAppendHashtagInMessage = new SettingItem<bool>();
            }

            public SettingItem<bool> AutomaticAppendUser
            {
                get;
                set;
            }

            public SettingItem<bool> AutomaticAppendUserOnlyHome
            {
                get;
                set;
            }

            public SettingItem<bool> AutomaticAppendUserInMessage
            {
                get;
                set;
            }

            public SettingItem<bool> AutomaticAppendTweetHashtag
            {
                get;
                set;
            }

            public SettingItem<bool> AutomaticAppendHashtagInMessage
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Entry of UserList, keyed and sorted by UserID. TempUserID and OrderNo are plain
        /// properties rather than SettingItem objects. OrderNo is rewritten for every user by
        /// UserList_Changed, and TempUserID starts as an empty string rather than null.
        /// </summary>
        public class UserInfo : SettingBase
        {
            public UserInfo()
            {
                this.UserID = new SettingItem<string>();
                this.Color = new SettingItem<AXSetting.AccountColor>();
                this.UserName = new SettingItem<string>();
                this.TempUserID = string.Empty;
            }

            public SettingItem<string> UserID
            {
                get;
                set;
            }

            public SettingItem<string> UserName
            {
                get;
                set;
            }

            public SettingItem<AXSetting.AccountColor> Color
            {
                get;
                set;
            }

            public string TempUserID
            {
                get;
                set;
            }

            public int OrderNo
            {
                get;
                set;
            }
        }

        /// <summary>
        /// A hashtag group, keyed in HashtagGroup by GroupID. Its Hashtags list is keyed by the int
        /// HashtagID rather than by the hashtag text, the only key in this class that is not a
        /// string.
        /// </summary>
        public class HashtagGroupItem : SettingBase
        {
            public HashtagGroupItem()
            {
                this.GroupID = new SettingItem<string>();
                this.Name = new SettingItem<string>();
                this.Order = new SettingItem<int>();
                this.Hashtags = new SettingList<int, AXSetting.HashtagItem>()
                {
                    Name = "Hashtags",
                    GetKey = u => u.HashtagID.Value
                };
            }

            public SettingItem<string> GroupID
            {
                get;
                set;
            }

            public SettingItem<string> Name
            {
                get;
                set;
            }

            public SettingItem<int> Order
            {
                get;
                set;
            }

            public SettingList<int, AXSetting.HashtagItem> Hashtags
            {
                get;
                set;
            }
        }

        /// <summary>
        /// HashtagID is the key of this entry in HashtagGroupItem.Hashtags; Hashtag is the text
        /// that goes with it.
        /// </summary>
        public class HashtagItem : SettingBase
        {
            public HashtagItem()
            {
                this.Hashtag = new SettingItem<string>();
                this.HashtagID = new SettingItem<int>();
            }

            public SettingItem<string> Hashtag
            {
                get;
                set;
            }

            public SettingItem<int> HashtagID
            {
                get;
                set;
            }
        }

        /// <summary>
        /// DisplayName attaches a label to each value. The values count up from 0 in declaration
        /// order, so ShiftEnter is 2.
        /// </summary>
        public enum TweetEnter
        {
            [DisplayName("Enter")]
            Enter = 0,
            [DisplayName("Ctrl+Enter")]
            CtrlEnter,
            [DisplayName("Shift+Enter")]
            ShiftEnter
        }
        /// <summary>
        /// Used by _Timeline.PointSelectAction, with each value numbered explicitly.
        /// </summary>
        public enum PointerSelectType
        {
            Nothing = 0,
            ToBookmark = 1,
            ToUnread = 2
        }
        /// <summary>
        /// Used by _Timeline.BackwardTimeline, which the constructor sets to None.
        /// </summary>
        public enum BackwardTimelineType
        {
            None = 0,
            Auto = 1,
            Click = 2
        }
        public enum ItemWidth
        {
            Default = 0,
            Narrow,
            Wide
        }
        public enum ItemHeight
        {
            Default = 0,
            Expand,
            Tight
        }
        /// <summary>
        /// Used by _Style.TweetItemBackground. The members count up from Default at 0, so Red is
        /// 10.
        /// </summary>
        public enum ItemBackground
        {
            Default = 0,
            None,
            Black,
            Dark,
            DimGray,
            Light,
            Highlight,
            Horizontal,
            Blue,
            Green,
            Red
        }
        public enum ShowThumbnail
        {
            [DisplayName("None")]
            None = 0,
            [DisplayName("Inline")]
            Inline,
            [DisplayName("Inline Large")]
            InlineLarge,
            [DisplayName("Background")]
            Background
        }
        /// <summary>
        /// Each label states the tooltip's size in pixels. _Style selects Medium, value 1, as its
        /// default.
        /// </summary>
        public enum ThumbnailTooltipSize
        {
            [DisplayName("Small (120x120)")]
            Small = 0,
            [DisplayName("Medium (240x240)")]
            Medium,
            [DisplayName("Large (480x480)")]
            Large
        }
        /// <summary>
        /// Chosen by TargetCondition.Type, counting up from UserID at 0 to All at 5.
        /// </summary>
        public enum ConditionType
        {
            UserID = 0,
            GroupID,
            Message,
            Name,
            Word,
            All
        }
        /// <summary>
        /// Chosen by TargetCondition.Match, counting up from Full at 0 to Backward at 3.
        /// </summary>
        public enum MatchType
        {
            Full = 0,
            Middle,
            Forward,
            Backward
        }
        /// <summary>
        /// Used by _Tweet.TweetService, with values counting from 0 in declaration order.
        /// </summary>
        public enum TweetService
        {
            Twitter = 0,
            TwitPic,
            yfrog,
            TwipplePhoto,
            Imgly
        }
        /// <summary>
        /// _Style selects Auto, value 1, as its default rather than None at 0.
        /// </summary>
        public enum ShowProfileImage
        {
            [DisplayName("None")]
            None = 0,
            [DisplayName("Auto")]
            Auto,
            [DisplayName("Small")]
            Small,
            [DisplayName("Medium")]
            Medium,
            [DisplayName("Large")]
            Large
        }
        public enum GroupType
        {
            All = 0,
            User
        }
        /// <summary>
        /// Shared by Account, UserGroupItem and UserInfo through their Color items. None is 0 and
        /// Teal is 18.
        /// </summary>
        public enum AccountColor
        {
            None = 0,
            Green,
            Red,
            Blue,
            Black,
            White,
            Yellow,
            LimeGreen,
            Purple,
            Orange,
            Aqua,
            Pink,
            EmeraldGreen,
            Brown,
            Magenta,
            RoyalBlue,
            SlateGray,
            Salmon,
            Teal
        }
    }
}
