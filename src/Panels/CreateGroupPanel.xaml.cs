using System;
using System.Windows;
using PeldeVia.Setting;

namespace PeldeVia.Panels
{
    /// <summary>
    /// Interaction logic for CreateGroupPanel.xaml
    /// </summary>
    public partial class CreateGroupPanel : AXPanelBase
    {
        /// <summary>
        /// 作成するグループの種類
        /// </summary>
        public enum GroupType
        {
            User,
            Hashtag
        }

        public CreateGroupPanel()
        {
            InitializeComponent();
            Title = "Create Group";
        }

        public GroupType Type { get; set; }

        /// <summary>
        /// 作成したグループ（UserGroupItem または HashtagGroupItem）
        /// </summary>
        public object GroupItem { get; private set; }

        protected override void OnLoad()
        {
            TxtGroupName.Focus();
        }

        /// <summary>
        /// An empty name marks the event handled, which keeps the dialog open; otherwise the group
        /// is created and registered as the settings window does.
        /// </summary>
        protected override void OnOK(RoutedEventArgs e)
        {
            string name = (TxtGroupName.Text ?? string.Empty).Trim();
            if (name.Length == 0)
            {
                e.Handled = true;
                return;
            }

            if (Type == GroupType.Hashtag)
            {
                GroupItem = TweetUtility.Group.CreateHashtagGroup(name);
                return;
            }

            var group = new AXSetting.UserGroupItem();
            string groupID = Math.Abs(group.GetHashCode()).ToString();
            while (AXSetting.UserGroup.ContainsKey(groupID))
            {
                groupID = Math.Abs(groupID.GetHashCode() + 1).ToString();
            }
            group.GroupID.Value = groupID;
            group.Name.Value = name;
            AXSetting.UserGroup.Add(group.GroupID.Value, group);
            GroupItem = group;
        }
    }
}
