/*
 * Shows one user's profile in a panel and lets the signed-in account follow or unfollow that user.
 * OnLoad hides the follow controls, then fetches the profile detail on a thread-pool thread and
 * sends every control update back through the Dispatcher. If a list item was passed in as
 * UserItem, the basic fields are drawn from it at once; if not, they are drawn when the fetched
 * detail arrives. After the profile, the same worker thread fetches the friendship state, and the
 * follow buttons appear only if the panel is still visible. A failed profile fetch shows message
 * MSG50001 and closes the panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using PeldeVia.Setting;
using System.Diagnostics;
using System.Web.Security;

using System.Windows.Threading;
using System.Threading;

namespace PeldeVia.Panels
{
    public partial class ProfilePanel : AXPanelBase
    {
        /// <summary>
        /// 一覧上のユーザー情報
        /// </summary>
        public TweetUserItem UserItem { get; set; }

        public string AccountID { get; set; }

        public string UserID { get; set; }

        public override bool ShowCancel { get { return false; } }

        public override bool UseMargin { get { return false; } }

        public ProfilePanel()
            : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The two branches differ only in when SetProfileBasic runs and which object it reads, so
        /// any change to one worker body usually belongs in the other too.
        /// </summary>
        protected override void OnLoad()
        {
            // 前回情報は一端リセットする

            BtnFollow.Visibility = System.Windows.Visibility.Hidden;
            BtnUnFollow.Visibility = System.Windows.Visibility.Hidden;
            TxtFollowed.Visibility = System.Windows.Visibility.Hidden;
            TxtNotFollow.Visibility = System.Windows.Visibility.Hidden;
            TxtLocation.Visibility = System.Windows.Visibility.Collapsed;

            // ボタン類は情報が取れてから描画する
            if (UserItem == null)
            {
                // GetUserProfile blocks, so it runs off the UI thread, and nothing inside this
                // lambda touches a control except through BeginInvoke.
                ThreadPool.QueueUserWorkItem(s =>
                {

                    // ユーザ情報の取得
                    var detailItem = TweetManager.Current.GetUserProfile(AccountID, this.UserID);

                    // A null detail is treated as a failed lookup. On success, SetFriendshipInfo
                    // is called on this same worker thread right after the UI update is queued, so
                    // it makes a second blocking request before that update has run.
                    if (detailItem != null)
                    {
                        //UI側処理
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
                        {
                            // This runs whether or not the panel is visible, so the saved user
                            // list still gets the new name if the panel closed during the fetch.
                            UpdateUserInfo(detailItem);
                            // The panel may have been closed while the request was running, and
                            // then nothing is drawn.
                            if (this.IsVisible)
                            {
                                // UserItem must be assigned before SetProfileBasic, because that
                                // method reads every field from UserItem and it was null on this
                                // path.
                                UserItem = detailItem;
                                SetProfileBasic();
                                this.SetProfileDetail(detailItem);
                            }
                        }));

                        // Follow状況取得
                        this.SetFriendshipInfo();
                    }
                    else
                    {
                        // The error goes through the application dispatcher at Background
                        // priority, then the panel closes with false.
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                        {
                            // ユーザー情報取得に失敗
                            MessageManager.ShowMessage(this.ParentWindow, "MSG50001", this.UserID);
                            this.Close(false);
                        }));
                    }

                });
            }
            else
            {
                // Here UserItem came from the list, so the basic fields are drawn at once below
                // while this thread fetches the detail.
                ThreadPool.QueueUserWorkItem(s =>
                {
                    // ユーザー情報の取得
                    var detailItem = TweetManager.Current.GetUserProfile(AccountID, this.UserID);

                    if (detailItem != null)
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
                        {
                            // Set on the UI thread, after SetProfileBasic has read the list item.
                            UserItem = detailItem;
                            UpdateUserInfo(detailItem);
                            if (this.IsVisible)
                            {
                                // Only the detail part is drawn here, because the basic fields
                                // were already drawn from the list item.
                                SetProfileDetail(detailItem);


                            }
                        }));
                        // Follow状況取得
                        this.SetFriendshipInfo();
                    }
                    else
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                        {
                            // ユーザー情報取得に失敗
                            MessageManager.ShowMessage(this.ParentWindow, "MSG50001", this.UserID);
                            this.Close(false);
                        }));
                    }

                });


                // This runs on the UI thread right after the work item is queued, so it reads the
                // list's UserItem; the queued replacement can only run on the UI thread after this
                // method returns.
                this.SetProfileBasic();
            }


        }

        /// <summary>
        /// Called from the worker thread. A null result leaves all four follow controls hidden, as
        /// OnLoad left them.
        /// </summary>
        private void SetFriendshipInfo()
        {
            FriendshipInfo info = TweetManager.Current.GetFriendshipInfo(this.AccountID, this.UserID);
            if (info != null)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
                {
                    if (this.IsVisible)
                    {
                        // IsFollowing picks between the two buttons and IsFollowed picks between
                        // the two texts. For example, following a user who does not follow back
                        // shows BtnUnFollow and TxtNotFollow.
                        this.BtnFollow.Visibility = info.IsFollowing ? Visibility.Hidden : Visibility.Visible;
                        this.BtnUnFollow.Visibility = info.IsFollowing ? Visibility.Visible : Visibility.Hidden;
                        this.TxtFollowed.Visibility = info.IsFollowed ? Visibility.Visible : Visibility.Hidden;
                        this.TxtNotFollow.Visibility = info.IsFollowed ? Visibility.Hidden : Visibility.Visible;
                    }
                }));
            }
        }

        /// <summary>
        /// プロフィールのサイドバー・背景情報を構築
        /// </summary>
        /// <param name="detailItem"></param>
        private void SetProfileDetail(TweetUserDetailItem detailItem)
        {
            // The counts are shown as plain integer text.
            this.TxtTweetNum.Text = detailItem.TweetNum.ToString();
            this.TxtFollowingNum.Text = detailItem.FriendsNum.ToString();
            this.TxtFollowerNum.Text = detailItem.FollowersNum.ToString();
            // The location is normalized and prefixed with "at "; an empty location gives empty
            // text, and the line below collapses the block.
            this.TxtLocation.Text = string.IsNullOrEmpty(detailItem.Location) ? string.Empty
                : "at " + TweetUtility.Common.GetNormalizeString(detailItem.Location);
            this.TxtLocation.ToolTip = TxtLocation.Text;
            this.TxtLocation.Visibility = string.IsNullOrEmpty(detailItem.Location) ? Visibility.Collapsed : Visibility.Visible;

            // サイドバー色
            var sidebarColor = (Color)ColorConverter.ConvertFromString("#" + detailItem.SidebarColor);
            // The colour strings are hex without a '#', so one is added before parsing. The left
            // brush goes from alpha 200 at its start to fully transparent at 0.9 along the brush's
            // default diagonal.
            var sidebarLeftColor = new LinearGradientBrush(
                new GradientStopCollection
                {
                    new GradientStop(Color.FromArgb(200, sidebarColor.R, sidebarColor.G, sidebarColor.B),0),
                    new GradientStop(Color.FromArgb(180, sidebarColor.R, sidebarColor.G, sidebarColor.B),0.3),
                    new GradientStop(Color.FromArgb(0, sidebarColor.R, sidebarColor.G, sidebarColor.B),0.9),
                });
            // This is the mirror of the left brush: transparent up to 0.1, rising to alpha 180 at
            // 0.7 and alpha 200 at the end.
            var sidebarRightColor = new LinearGradientBrush(
                new GradientStopCollection
               {
                   new GradientStop(Color.FromArgb(0, sidebarColor.R, sidebarColor.G, sidebarColor.B),0.1),
                   new GradientStop(Color.FromArgb(180, sidebarColor.R, sidebarColor.G, sidebarColor.B),0.7),
                   new GradientStop(Color.FromArgb(200, sidebarColor.R, sidebarColor.G, sidebarColor.B),1)
               });

            this.RctSidebarLeft.Fill = sidebarLeftColor;
            this.RctSidebarRight.Fill = sidebarRightColor;

            // 背景色
            var bgColor = (Color)ColorConverter.ConvertFromString("#" + detailItem.BackgroundColor);
            // The background fades vertically from alpha 120 at the top to transparent at 0.9 of
            // the height, using the explicit start and end points.
            var bgcolor = new LinearGradientBrush(
                new GradientStopCollection
               {
                   new GradientStop(Color.FromArgb(120, bgColor.R, bgColor.G, bgColor.B),0),
                   new GradientStop(Color.FromArgb(0, bgColor.R, bgColor.G, bgColor.B),0.9),
               },
                new Point(0.5, 0), new Point(0.5, 1));
            this.RctBackground.Fill = bgcolor;
        }

        /// <summary>
        /// 基本情報の構築
        /// </summary>
        private void SetProfileBasic()
        {
            // 画像取得
            if (!string.IsNullOrEmpty(UserItem.ImageURL))
            {
                // SetProfileBasic needs a non-null UserItem. The stored image URL is first passed
                // through GetProfileImageURL, and the same conversion is used later when the image
                // is saved.
                Uri url = new Uri(TweetUtility.Images.GetProfileImageURL(UserItem.ImageURL));

                TweetUtility.Images.GetProfileImage(url, s =>
                {
                    // 目一杯大きいTipの生成
                    var image = s as BitmapImage;
                    // The tooltip copy is scaled with GetScaleSize into a 400 by 400 box, based on
                    // the bitmap's pixel size.
                    var maxSize = TweetUtility.Images.GetScaleSize(
                        new Size(image.PixelWidth, image.PixelHeight),
                        new Size(400, 400));
                    ImgProfile.ToolTip = new System.Windows.Controls.Image()
                    {
                        Opacity = 0.8,
                        Width = maxSize.Width,
                        Height = maxSize.Height,
                        Source = s
                    };
                    // The main image and its mirror share one source, so both change together.
                    ImgProfile.Source = s;
                    ImgProfileMirror.Source = s;
                }, false, false);
            }

            // ユーザー情報をバインド
            TxtUserName.Text = " " + UserItem.UserName;
            // The tooltip holds the name without the leading space that the displayed text gets.
            TxtUserName.ToolTip = UserItem.UserName;
            TxtUserID.Text = "@" + UserItem.IdName;
            TxtUserID.ToolTip = TxtUserID.Text;
            // The home URL goes to the link label as its anchor; it is not shown as plain text
            // here.
            LblURL.AnchorTag = UserItem.URL;
            TxtDescription.Text = TweetUtility.Common.GetNormalizeString(UserItem.Description);

        }

        /// <summary>
        /// Both buttons are disabled while FollowUser is called and enabled again in finally, so
        /// they come back even if the call throws. The callback swaps which button is visible.
        /// </summary>
        private void BtnFollow_Click(object sender, RoutedEventArgs e)
        {
            BtnFollow.IsEnabled = false;
            BtnUnFollow.IsEnabled = false;
            try
            {
                TweetManager.Current.FollowUser(this.AccountID, this.UserID, () =>
                {
                    // 見栄え向上のため成否に関わらずいじる
                    this.BtnFollow.Visibility = System.Windows.Visibility.Collapsed;
                    this.BtnUnFollow.Visibility = System.Windows.Visibility.Visible;
                });
            }
            finally
            {
                BtnFollow.IsEnabled = true;
                BtnUnFollow.IsEnabled = true;
            }
        }

        /// <summary>
        /// This is the mirror of BtnFollow_Click: after the call returns, the callback hides
        /// UnFollow and shows Follow.
        /// </summary>
        private void BtnUnFollow_Click(object sender, RoutedEventArgs e)
        {
            BtnFollow.IsEnabled = false;
            BtnUnFollow.IsEnabled = false;
            try
            {
                TweetManager.Current.UnFollowUser(this.AccountID, this.UserID, () =>
                {
                    // 見栄え向上のため成否に関わらずいじる
                    this.BtnUnFollow.Visibility = System.Windows.Visibility.Collapsed;
                    this.BtnFollow.Visibility = System.Windows.Visibility.Visible;
                });
            }
            finally
            {
                BtnFollow.IsEnabled = true;
                BtnUnFollow.IsEnabled = true;
            }
        }


        /// <summary>
        /// 登録しているユーザーの場合は名前を更新する
        /// </summary>
        /// <param name="item"></param>
        /// <remarks>
        /// ユーザーリストで利用しているので削除しないこと
        /// </remarks>
        private static void UpdateUserInfo(TweetUserDetailItem item)
        {
            // Users are keyed by IdName, and only registered users are changed. Each match saves
            // the settings file at once.
            var key = item.IdName;
            if (AXSetting.UserList.ContainsKey(key))
            {
                AXSetting.UserList[key].UserName.Value = item.UserName;
                AXSetting.SaveFile();
            }
        }

        /// <summary>
        /// Marking the press handled keeps it from bubbling to parent elements.
        /// </summary>
        private void ImgProfile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 見栄えのために伝搬を消す
            e.Handled = true;
        }

        /// <summary>
        /// A new menu is built on every release, so the Save item reflects whether an image has
        /// loaded yet. The first item cannot be hit-tested and acts as a title.
        /// </summary>
        private void ImgProfile_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ContextMenu contextMenu = new ContextMenu();
            contextMenu.Items.Add(new MenuItem() { Header = "User Menu", IsHitTestVisible = false, IsTabStop = false });

            if (ImgProfile.Source != null)
            {
                var cmdSaveImage = new MenuItem() { Header = "Save Image", InputGestureText = "画像を保存する" };
                cmdSaveImage.Icon = TweetUtility.UI.GetIcon("IcoSave");
                cmdSaveImage.Click += this.saveImage_Click;
                contextMenu.Items.Add(cmdSaveImage);
            }

            var cmdSearch = new MenuItem() { Header = "Open User Home", InputGestureText = "ホーム画面を開く" };
            cmdSearch.Icon = TweetUtility.UI.GetIcon("IcoWeb");
            cmdSearch.Click += this.showUserHome_Click;
            contextMenu.Items.Add(cmdSearch);

            ImgProfile.ContextMenu = contextMenu;
            // The menu opens at once, without waiting for a right click.
            ImgProfile.ContextMenu.IsOpen = true;

            e.Handled = true;
        }

        private void saveImage_Click(object sender, RoutedEventArgs e)
        {
            if (ImgProfile.Source != null)
            {
                // The file name is taken from the converted image URL. When its base name is
                // "image", the user ID is added in front, so "image.png" for user abc becomes
                // "abc_image.png".
                string s = System.IO.Path.GetFileName(TweetUtility.Images.GetProfileImageURL(this.UserItem.ImageURL));
                if (System.IO.Path.GetFileNameWithoutExtension(s) == "image")
                {
                    s = this.UserID + "_" + s;
                }
                // Saving relies on Source being a BitmapImage, which is the type the image loader
                // callback casts it to.
                TweetUtility.Images.SaveImage(s, (BitmapImage)this.ImgProfile.Source);
            }
        }

        private void showUserHome_Click(object sender, RoutedEventArgs e)
        {
            var useSSL = AXSetting.Tweet.UseSSL.Value;
            // The scheme comes from the UseSSL setting, and the user ID is appended after the
            // hash-bang path.
            Process.Start(TweetUtility.HTTP.GetScheme(useSSL) + "twitter.com/#!/" + UserID);
        }

    }


}
