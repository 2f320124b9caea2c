/*
 * Main window of a column-based tweet reader. It loads the settings, registers timeline readers
 * for each account with TweetManager, and shows one TweetList column per configured list in the
 * horizontal panel PnlList. The same columns sit in tweetList, which also feeds the LstPointer
 * strip. TweetManager's ListAdd and ListRemove events drive adding and removing columns, so the
 * Add Column menu handlers only create an AXSetting.ListItem and queue
 * TweetListFactory.CreateTweetList. The rest handles the borderless window: dragging, edge
 * resizing, animated size presets, network and background visuals, and saving the window rectangle
 * on close.
 */
namespace PeldeVia
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using System.Collections.ObjectModel;
    using System.Windows.Media.Animation;
    using System.IO;
    using System.Windows.Interop;
    using PeldeVia.Setting;
    using PeldeVia.UI;
    using PeldeVia.Timeline;
    using System.Net;
    using System.Windows.Media.Imaging;
    using System.Net.Cache;

    public partial class PeldeViaWindow : Window, ISunglassWindow
    {
        /// <summary>
        /// The window is larger than its visible content by this margin on every side, leaving room
        /// for the resize handles. PreClose stores the inner rectangle and Window_Loaded adds the
        /// margin back. The literal 60 used alongside it is twice this value.
        /// </summary>
        private const double RESIZE_MARGIN = 30;
        /// <summary>
        /// Single-column widths used by MenuSingle_Click and MenuDouble_Click, chosen by
        /// AXSetting.Style.TweetItemWidth before the 60 margin is added.
        /// </summary>
        private const double NARROW_WIDTH = 240;
        private const double NORMAL_WIDTH = 340;
        private const double WIDE_WIDTH = 440;
        /// <summary>
        /// Small pixel corrections between the cursor and the dragged edge in Resize. The left, top
        /// and bottom edges use the small value; the right edge uses the large one.
        /// </summary>
        private const double CURSOR_OFFSET_SMALL = 3;
        private const double CURSOR_OFFSET_LARGE = 5;
        /// <summary>
        /// Columns in display order. Every insert, remove and move is applied to this collection
        /// and to PnlList.Children together, because some code indexes one and some the other. It
        /// is also the ItemsSource of LstPointer.
        /// </summary>
        private ObservableCollection<TweetList> tweetList = new ObservableCollection<TweetList>();
        /// <summary>
        /// Created lazily by the size menu handlers and then reused, so each handler sets Time
        /// again before calling Move.
        /// </summary>
        private MoveAnimation<double> widthAnimation;
        private MoveAnimation<double> heightAnimation;
        private MoveAnimation<double> topAnimation;
        private MoveAnimation<double> leftAnimation;
        /// <summary>
        /// True once the OnNetwork storyboard has been begun. Later network starts resume it rather
        /// than begin it again.
        /// </summary>
        private bool isNetWorkAnimation;

        /// <summary>
        /// Runs before the window is shown. Settings are loaded only when the settings file exists.
        /// When no default user is set, the first account's UserID fills that slot. Lists and
        /// readers are not created here; Window_Loaded does that.
        /// </summary>
        public PeldeViaWindow()
        {
            InitializeComponent();
            // Subscribed before any list exists, so every ListAdd raised later, including those
            // caused by Window_Loaded, reaches Current_AddList.
            TweetManager.Current.ListAdd += new EventHandler<TweetListEventArgs>(Current_AddList);
            TweetManager.Current.ListRemove += new EventHandler<TweetListEventArgs>(Current_RemoveList);

            if (File.Exists(AXSetting.SettingFileName))
            {
                string txt = File.ReadAllText(AXSetting.SettingFileName);
                AXSetting.Load(txt);
                if (!AXSetting.General.DefaultUserID.HasValue)
                {
                    AXSetting.General.DefaultUserID.Value = AXSetting.Accounts.Values.First().UserID.Value;
                }
            }

            this.Topmost = AXSetting.General.Topmost.Value;
            // A null default proxy makes WebRequest connect directly, with no system proxy lookup.
            WebRequest.DefaultWebProxy = null;

            // Message boxes are shown through AXMessageWindow, and their texts come from the
            // embedded Message.xml resource.
            MessageManager.SetWindow(typeof(AXMessageWindow));
            MessageManager.LoadMessage(TweetUtility.File.ReadAllFromResorce("Resource/Message.xml"));


            // 書き込み反応アクション
            TweetManager.Current.AddWriteAction("WriteItem", new TweetManager.WriteAction
            {
                Action = s =>
                {
                    // Only favorite writes need a reaction here. The status is marked favorited in
                    // every column, matched by account and status ID, and then a reload is
                    // requested with an empty completion callback.
                    if (s.WriteType == TweetWriteType.Favorite)
                    {
                        foreach (var item in tweetList)
                        {
                            item.FavoriteItem(s.AccountID, s.StatusID, true);
                        }
                        TweetManager.Current.Reload(() => { });
                    }
                }
            });

            // 削除反応アクション
            TweetManager.Current.AddDeleteAction("DeleteItem", new TweetManager.DeleteAction
            {
                Action = s =>
                {
                    // Reacts to deletions. A deleted tweet is removed from every column by status
                    // ID. A removed favorite is unmarked in every column.
                    if (s.DeleteType == TweetDeleteType.Tweet)
                    {
                        foreach (var item in tweetList)
                        {
                            item.DeleteItem(i => i.StatusID == s.StatusID);
                        }
                    }
                    else if (s.DeleteType == TweetDeleteType.Favorite)
                    {
                        foreach (var item in tweetList)
                        {
                            item.FavoriteItem(s.AccountID, s.StatusID, false);
                        }
                    }
                    else if (s.DeleteType == TweetDeleteType.Blocking)
                    {
                        foreach (var item in tweetList)
                        {
                            // An unblock removes the user only from Blocking columns, matching
                            // User.IdName against the target user ID.
                            if (item.ListType == ListType.Blocking)
                            {
                                item.DeleteItem(i => i.User.IdName == s.TargetUserID);
                            }
                        }
                    }
                }
            });

            // Binds the pointer strip to the live collection, so adds, removes and moves show up
            // there without further code.
            this.LstPointer.ItemsSource = this.tweetList;
        }

        /// <summary>
        /// Removes the column whose name matches the event. Its index in tweetList is captured
        /// first, because the move buttons are refreshed after removal. The reader action and
        /// timelines keyed Name+"Read", the same key Current_AddList registers, are unregistered,
        /// and the setting entry is deleted, which renumbers OrderNo. Example with three columns:
        /// removing index 0 refreshes the new first column; removing index 2 leaves Count 2, so
        /// index &gt;= Count refreshes the new last one; removing index 1 refreshes neither.
        /// </summary>
        void Current_RemoveList(object sender, TweetListEventArgs e)
        {
            for (int i = 0; i < this.PnlList.Children.Count; i++)
            {
                var item = this.PnlList.Children[i] as TweetList;
                if (item.ListName == e.Name)
                {
                    var index = this.tweetList.IndexOf(item);

                    TweetManager.Current.RemoveReadAction(e.Name + "Read");
                    TweetManager.Current.RemoveTimelines(e.Name + "Read");

                    RemoveListItem(item.ListItem);
                    this.PnlList.Children.Remove(item);
                    this.tweetList.Remove(item);
                    if (this.tweetList.Count > 0)
                    {
                        if (index == 0)
                        {
                            this.tweetList.First().SetMoveButton();
                        }
                        else if (index >= this.tweetList.Count)
                        {
                            this.tweetList.Last().SetMoveButton();
                        }
                    }
                    // The column's own cleanup runs only after it is detached from the panel and
                    // the collection.
                    item.Remove();
                    // Stops the loop at once, since Children has just been modified.
                    break;
                }
            }
        }

        /// <summary>
        /// A ListAdd for a name already present creates nothing. It scrolls to the existing column
        /// instead, so adding the same list twice just brings it into view.
        /// </summary>
        void Current_AddList(object sender, TweetListEventArgs e)
        {
            var list = this.tweetList.FirstOrDefault(x => x.ListName == e.Name);

            if (list == null)
            {
                list = new TweetList();
                list.SetListName(e.Name, e.Title);
                list.ParentScrollOwner = this.ScvList;
                // Reads the setting entry by name, so the ListItem must be in AXSetting.List
                // before ListAdd fires. The Create* helpers ensure this by calling AddListItem
                // first.
                list.ListItem = AXSetting.List[e.Name];
                list.MoveList += (s, me) => this.list_MoveList(s, me);


                // The current last column gets SetMoveButton called before the new column is
                // appended after it.
                if (this.tweetList.Count > 0)
                {
                    this.tweetList.Last().SetMoveButton();
                }
                this.tweetList.Add(list);
                this.PnlList.Children.Add(list);

                // スクロールバーを右端に移動させる
                this.ScvList.AnimateScrollToHorizontalOffset(this.PnlList.ActualWidth);

                // コンテンツの読み込み開始
                TweetManager.Current.AddReadAction(e.Name + "Read", new TweetManager.ReaderAction
                {
                    Filter = e.Filter,
                    Action = TweetActionFactory.GetReadAction(TweetActionFactory.ActionType.AddItem, list),
                    StartAction = () => list.ReadItemStart(),
                    CompletedAction = () => list.ReadItemCompleted()
                }
                );

                // コンテンツの更新開始
                TweetManager.Current.AddTimelines(e.Name + "Read", e.Timeline.ToList());
            }
            else
            {
                // Duplicate case: only scrolls; no reader or timeline is registered again.
                this.ScrollToList(list);
            }
        }

        /// <summary>
        /// Swaps the column with its neighbour in both tweetList and PnlList.Children and exchanges
        /// their OrderNo values. Example, Left at index 2: the column is reinserted at 1 and its
        /// OrderNo drops by one; tweetList[2] is now the former neighbour, whose OrderNo rises by
        /// one. Right mirrors this with index+1. A Left move needs index &gt;= 1 and a Right move
        /// needs index &lt;= Count-2, or Insert receives an out-of-range index.
        /// </summary>
        void list_MoveList(object sender, TweetList.MoveListEventArgs e)
        {
            var targetList = sender as TweetList;
            var targetIndex = this.tweetList.IndexOf(targetList);
            if (e.MoveDirection == ListMoveDirection.Left)
            {
                this.tweetList.Remove(targetList);
                this.tweetList.Insert(targetIndex - 1, targetList);
                targetList.ListItem.OrderNo.Value -= 1;
                this.tweetList[targetIndex].ListItem.OrderNo.Value += 1;
                this.PnlList.Children.Remove(targetList);
                this.PnlList.Children.Insert(targetIndex - 1, targetList);
            }
            else
            {
                this.tweetList.Remove(targetList);
                this.tweetList.Insert(targetIndex + 1, targetList);
                targetList.ListItem.OrderNo.Value += 1;
                this.tweetList[targetIndex].ListItem.OrderNo.Value -= 1;
                this.PnlList.Children.Remove(targetList);
                this.PnlList.Children.Insert(targetIndex + 1, targetList);
            }
            // The new order is saved at once. Scrolling to the moved column is then queued at
            // Input priority, so layout has placed it at its new position before TransformToVisual
            // measures it.
            AXSetting.SaveFile();

            // 再配置したリストにスクロールする
            this.Dispatcher.BeginInvoke(new Action(() => this.ScrollToList(targetList)), System.Windows.Threading.DispatcherPriority.Input);
        }

        #region ウィンドウ制御

        /// <summary>
        /// ウィンドウをドラッグ操作で移動できるようにする。
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Dragging is skipped while an edge resize holds the mouse. DragMove returns only when
            // the button is released, so the window is dimmed for exactly the length of the drag.
            if (!_isResizing)
            {
                this.Opacity = 0.6;
                this.DragMove();
                this.Opacity = 1;
            }
        }

        /// <summary>
        /// ウィンドウを閉じる
        /// </summary>
        private void BtnCloseWindow_Click(object sender, RoutedEventArgs e)
        {
            // Settings must be captured before Close, while the columns and the window size are
            // still live.
            PreClose();
            this.Close();
        }

        /// <summary>
        /// Stores the inner rectangle, not the outer one. Example: Top 70 and Width 460 are saved
        /// as Top 100 and Width 400. Each column is then closed and the settings file is written
        /// once for all of these changes.
        /// </summary>
        private void PreClose()
        {

            if (AXSetting.General.SaveWindowPosition.Value)
            {
                AXSetting.General.WindowStatus.Value.Top.Value = this.Top + RESIZE_MARGIN;
                AXSetting.General.WindowStatus.Value.Left.Value = this.Left + RESIZE_MARGIN;
                AXSetting.General.WindowStatus.Value.Width.Value = this.Width - 60;
                AXSetting.General.WindowStatus.Value.Height.Value = this.Height - 60;
                // Also records whether the tweet input panel is open, so Window_Loaded can restore
                // it.
                AXSetting.General.WindowStatus.Value.IsOpen.Value = PnlTweet.IsOpened;
            }

            foreach (var item in this.tweetList)
            {
                item.Close();
            }

            AXSetting.SaveFile();
        }

        /// <summary>
        /// ウィンドウを最小化する
        /// </summary>
        private void BtnMinimumWindow_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// ウィンドウが読み込まれたとき
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // First run, with no accounts: a modal settings dialog is shown behind the sunglass
            // overlay. Cancelling it closes the window and skips all reader setup.
            if (AXSetting.Accounts.Count == 0)
            {
                this.BdrSunglass.Visibility = System.Windows.Visibility.Visible;

                PeldeViaSettingWindow window = new PeldeViaSettingWindow
                {
                    Owner = this
                };
                bool? result = window.ShowDialog();

                if (!result.Value)
                {
                    this.Close();
                    return;
                }
                // 初回の場合
                CreateListItemHome(null, "All");
                CreateListItemMentions(null, "All");
                // After the first-run setup, the settings, including the two default lists created
                // above, are written straight to the settings file.
                string txt = AXSetting.Save();
                File.WriteAllText(AXSetting.SettingFileName, txt);

                this.BdrSunglass.Visibility = Visibility.Collapsed;
            }
            // アカウントの読み込み開始
            if (AXSetting.Accounts.Count > 0)
            {
                // Each account gets five readers, Home, Mentions, DirectMessage, Favorites and
                // Blocking, all named by its UserID and carrying its token pair.
                foreach (var item in AXSetting.Accounts.Values)
                {
                    TweetManager.Current.AddTimeline(new HomeTimelineReader() { Name = item.UserID.Value, UserID = item.UserID.Value, AccessToken = item.AccessToken.Value, TokenSecret = item.TokenSecret.Value });
                    TweetManager.Current.AddTimeline(new MentionsTimelineReader() { Name = item.UserID.Value, UserID = item.UserID.Value, AccessToken = item.AccessToken.Value, TokenSecret = item.TokenSecret.Value });
                    TweetManager.Current.AddTimeline(new DirectMessageTimelineReader() { Name = item.UserID.Value, UserID = item.UserID.Value, AccessToken = item.AccessToken.Value, TokenSecret = item.TokenSecret.Value });
                    TweetManager.Current.AddTimeline(new FavoritesTimelineReader() { Name = item.UserID.Value, UserID = item.UserID.Value, AccessToken = item.AccessToken.Value, TokenSecret = item.TokenSecret.Value });
                    TweetManager.Current.AddTimeline(new BlockingTimelineReader() { Name = item.UserID.Value, UserID = item.UserID.Value, AccessToken = item.AccessToken.Value, TokenSecret = item.TokenSecret.Value });
                }
            }

            // Lists are created in ascending OrderNo, so each column appended by Current_AddList
            // lands in its saved position.
            foreach (var item in AXSetting.List.Values.OrderBy(l => l.OrderNo.Value))
            {
                TweetListFactory.CreateTweetList(item);
            }
            // Reading starts only after every reader and list is registered, so the first fetch
            // already has all its consumers in place.
            TweetManager.Current.StartRead();
            this.Topmost = AXSetting.General.Topmost.Value;

            // Restores the window only when saving is enabled and a non-zero size was stored. This
            // reverses PreClose: a saved Width of 400 becomes a window Width of 460, and a saved
            // Top of 100 becomes 70.
            if (AXSetting.General.SaveWindowPosition.Value && AXSetting.General.WindowStatus.Value.Width.Value != 0 && AXSetting.General.WindowStatus.Value.Height.Value != 0)
            {
                this.Top = AXSetting.General.WindowStatus.Value.Top.Value - RESIZE_MARGIN;
                this.Left = AXSetting.General.WindowStatus.Value.Left.Value - RESIZE_MARGIN;
                this.Width = AXSetting.General.WindowStatus.Value.Width.Value + 60;
                this.Height = AXSetting.General.WindowStatus.Value.Height.Value + 60;
                this.PnlTweet.IsOpened = AXSetting.General.WindowStatus.Value.IsOpen.Value;
            }
            // 背景画像を読み込む
            this.Dispatcher.BeginInvoke(new Action(() => this.SetBackgroundImage()), System.Windows.Threading.DispatcherPriority.Background);
            // Both calls are queued at Background priority so they run after the columns and
            // window have been laid out. The second call scrolls the column strip back to its left
            // end.
            this.Dispatcher.BeginInvoke(new Action(() => this.ScvList.AnimateScrollToHorizontalOffset(0)), System.Windows.Threading.DispatcherPriority.Background);

            // Drives the OnNetwork storyboard. The first Start begins it; later Starts resume it
            // only when its progress is 1 or NaN, meaning it has finished or is not active. While
            // a request is running it repeats forever. On Completed the repeat count is set back
            // to one, so the cycle winds down.
            TweetManager.Current.Network += (s, ne) =>
            {
                if (ne.NetworkStatus == NetworkStatus.Start)
                {
                    var onNetwork = FindResource("OnNetwork") as Storyboard;
                    if (this.isNetWorkAnimation)
                    {
                        double p = onNetwork.GetCurrentProgress();
                        if (p == 1 || double.IsNaN(p))
                        {
                            onNetwork.Resume();
                        }
                    }
                    else
                    {
                        onNetwork.Begin();
                        this.isNetWorkAnimation = true;
                    }
                    onNetwork.RepeatBehavior = RepeatBehavior.Forever;

                }
                else if (ne.NetworkStatus == NetworkStatus.Completed)
                {
                    var onNetwork = FindResource("OnNetwork") as Storyboard;
                    onNetwork.RepeatBehavior = new RepeatBehavior(1);
                }
            };
        }

        /// <summary>
        /// Opens the settings dialog behind the sunglass overlay. On OK the reader registrations
        /// are brought in line with the account changes, and then the window options, the
        /// background image and the settings file are refreshed. Cancel only removes the overlay.
        /// </summary>
        private void BtnSetting_Click(object sender, RoutedEventArgs e)
        {
            SunglassOn();
            PeldeViaSettingWindow window = new PeldeViaSettingWindow
            {
                Owner = this
            };
            bool? result = window.ShowDialog();

            if (result.Value)
            {
                var changeList = AXSetting.Accounts.ChangeList;

                // Reading is restarted only when accounts changed. Other settings changes take
                // effect without touching the readers.
                if (changeList.Count > 0)
                {
                    // アカウントの設定が変更された場合
                    foreach (var item in changeList)
                    {
                        // An added account gets the same five readers as at startup: Home,
                        // Mentions, DirectMessage, Favorites and Blocking.
                        if (item.Change == Change.Add)
                        {
                            // 追加
                            var newAccount = item.Value;
                            TweetManager.Current.AddTimeline(new HomeTimelineReader() { Name = newAccount.UserID.Value, UserID = newAccount.UserID.Value, AccessToken = newAccount.AccessToken.Value, TokenSecret = newAccount.TokenSecret.Value });
                            TweetManager.Current.AddTimeline(new MentionsTimelineReader() { Name = newAccount.UserID.Value, UserID = newAccount.UserID.Value, AccessToken = newAccount.AccessToken.Value, TokenSecret = newAccount.TokenSecret.Value });
                            TweetManager.Current.AddTimeline(new DirectMessageTimelineReader() { Name = newAccount.UserID.Value, UserID = newAccount.UserID.Value, AccessToken = newAccount.AccessToken.Value, TokenSecret = newAccount.TokenSecret.Value });
                            TweetManager.Current.AddTimeline(new FavoritesTimelineReader() { Name = newAccount.UserID.Value, UserID = newAccount.UserID.Value, AccessToken = newAccount.AccessToken.Value, TokenSecret = newAccount.TokenSecret.Value });
                            TweetManager.Current.AddTimeline(new BlockingTimelineReader() { Name = newAccount.UserID.Value, UserID = newAccount.UserID.Value, AccessToken = newAccount.AccessToken.Value, TokenSecret = newAccount.TokenSecret.Value });
                        }
                        else if (item.Change == Change.Remove)
                        {
                            // 削除
                            var account = item.Value;
                            // Removal addresses the readers by kind prefix plus the UserID.
                            TweetManager.Current.RemoveTimeline("Home_" + account.UserID.Value);
                            TweetManager.Current.RemoveTimeline("Mentions_" + account.UserID.Value);
                            TweetManager.Current.RemoveTimeline("DirectMessage_" + account.UserID.Value);
                            TweetManager.Current.RemoveTimeline("Favorites_" + account.UserID.Value);
                            TweetManager.Current.RemoveTimeline("Blocking_" + account.UserID.Value);
                        }
                        else if (item.Change == Change.Item)
                        {
                            // トークンの書き換えのみ
                            var account = item.Value;
                            // An account that only got new tokens keeps its readers; only their
                            // token pair is replaced.
                            TweetManager.Current.UpdateTimelineToken(account.UserID.Value, account.AccessToken.Value, account.TokenSecret.Value);
                        }
                    }
                    TweetManager.Current.StartRead();
                }
                this.Topmost = AXSetting.General.Topmost.Value;

                // 背景画像を再度読み込む
                if (AXSetting.Style.BackgroundImage.IsChanged
                    || AXSetting.Style.BackgroundImageAlignment.IsChanged
                    || AXSetting.Style.BackgroundImageOpacity.IsChanged)
                {
                    // Queued only when the image path, alignment or opacity changed, since
                    // reloading decodes the file again.
                    this.Dispatcher.BeginInvoke(new Action(() => this.SetBackgroundImage()), System.Windows.Threading.DispatcherPriority.Background);
                }

                // The settings file is written at Background priority, after the pending UI work.
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var txt = AXSetting.Save();
                        File.WriteAllText(AXSetting.SettingFileName, txt);
                    }), System.Windows.Threading.DispatcherPriority.Background);
            }
            // Runs on both OK and Cancel, so the overlay never stays up after the dialog closes.
            SunglassOff();
        }

        /// <summary>
        /// Shows the background image only when a path is set and the file exists; otherwise the
        /// image is cleared and hidden. Layout is updated before aligning, so ScrollableWidth
        /// already reflects the new image. Centre alignment scrolls to half of it, for example 150
        /// for a ScrollableWidth of 300. Left and Right scroll to the ends. Any other alignment
        /// returns without scrolling.
        /// </summary>
        private void SetBackgroundImage()
        {
            var img = this.ImgBackground;
            // BeginInit and EndInit bracket the Source, Opacity and Visibility changes, so they
            // are applied as one batch.
            img.BeginInit();
            if (!string.IsNullOrEmpty(AXSetting.Style.BackgroundImage.Value) && File.Exists(AXSetting.Style.BackgroundImage.Value))
            {
                // 画像がある場合はその画像を設定
                img.Source = new BitmapImage(new Uri(AXSetting.Style.BackgroundImage.Value), new RequestCachePolicy(RequestCacheLevel.CacheIfAvailable));
                img.Opacity = AXSetting.Style.BackgroundImageOpacity.Value;
                img.Visibility = Visibility.Visible;
            }
            else
            {
                // 設定されていない又はファイルが存在しない場合は nullにする
                img.Source = null;
                img.Visibility = Visibility.Hidden;
            }
            img.EndInit();
            this.ScvImg.UpdateLayout();

            img.HorizontalAlignment = AXSetting.Style.BackgroundImageAlignment.Value;
            switch (img.HorizontalAlignment)
            {
                case HorizontalAlignment.Center:
                    this.ScvImg.ScrollToHorizontalOffset(this.ScvImg.ScrollableWidth / 2);
                    break;
                case HorizontalAlignment.Left:
                    this.ScvImg.ScrollToLeftEnd();
                    break;
                case HorizontalAlignment.Right:
                    this.ScvImg.ScrollToRightEnd();
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// The tweet box's event arguments are handed unchanged to TweetManager, which does the
        /// sending.
        /// </summary>
        private void TweetBox_Tweet(object sender, TweetEventArgs e)
        {
            TweetManager.Current.SendTweet(e);
        }

        #endregion

        #region リサイズ制御

        /// <summary>
        /// Set by Resize_Begin and cleared by Resize_End. Resize acts only while it is set, and
        /// Window_MouseLeftButtonDown skips DragMove while it is set.
        /// </summary>
        private bool _isResizing;

        /// <summary>
        /// Resize handles come in three element types. Capturing the mouse keeps MouseMove events
        /// coming to the handle even after the cursor leaves it during a fast drag.
        /// </summary>
        private void Resize_Begin(object sender, MouseButtonEventArgs e)
        {
            if (sender is Rectangle)
            {
                _isResizing = true;
                ((Rectangle)sender).CaptureMouse();
            }
            else if (sender is Ellipse)
            {
                _isResizing = true;
                ((Ellipse)sender).CaptureMouse();
            }
            else if (sender is ResizeGrip)
            {
                _isResizing = true;
                ((ResizeGrip)sender).CaptureMouse();
            }
        }

        /// <summary>
        /// Releasing an Ellipse handle also collapses GrdResize, which ends the resize mode that
        /// MenuResize_Click opened.
        /// </summary>
        private void Resize_End(object sender, MouseButtonEventArgs e)
        {
            if (sender is Rectangle)
            {
                _isResizing = false;
                ((Rectangle)sender).ReleaseMouseCapture();
            }
            else if (sender is Ellipse)
            {
                _isResizing = false;
                ((Ellipse)sender).ReleaseMouseCapture();
                this.GrdResize.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (sender is ResizeGrip)
            {
                _isResizing = false;
                ((ResizeGrip)sender).ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// The cursor position is taken relative to the window. The lowercased handle name selects
        /// the edges by substring, so a name containing both "top" and "left" moves two edges.
        /// Rectangles use the full margin as offset and ellipses half of it. The ResizeGrip always
        /// acts as bottom-right.
        /// </summary>
        private void Resize(object sender, MouseEventArgs e)
        {
            if (_isResizing)
            {
                if (sender is Rectangle || sender is ResizeGrip || sender is Ellipse)
                {
                    var mousePos = e.GetPosition(this);
                    var absX = mousePos.X;
                    var absY = (e.GetPosition(this)).Y;
                    double offset = 0;
                    string name = String.Empty;

                    if (sender is Rectangle)
                    {
                        name = ((Rectangle)sender).Name.ToLower();
                        offset = RESIZE_MARGIN;
                    }
                    else if (sender is Ellipse)
                    {
                        name = ((Ellipse)sender).Name.ToLower();
                        offset = RESIZE_MARGIN / 2;
                    }
                    else if (sender is ResizeGrip)
                    {
                        name = "bottomright";
                        offset = RESIZE_MARGIN;
                    }


                    if (name.Contains("left"))
                    {
                        // absX becomes the distance the left edge moves. Width shrinks by it and
                        // Left shifts by it, so the right edge stays put. Example: a rectangle
                        // handle with the cursor at X 40 gives 40-(3+30)=7, so Width drops by 7
                        // and Left rises by 7. A step outside Min/MaxWidth is dropped, not
                        // clamped.
                        absX -= CURSOR_OFFSET_SMALL + offset;
                        if (this.Width - absX >= this.MinWidth && this.Width - absX <= this.MaxWidth)
                        {
                            this.Width -= absX;
                            this.Left += absX;
                        }
                    }
                    if (name.Contains("right"))
                    {
                        // The right edge follows the cursor directly, clamped to the limits.
                        // Example: X 400 on a rectangle gives 400+5+30=435.
                        this.Width = Math.Max(this.MinWidth, Math.Min(this.MaxWidth, absX + CURSOR_OFFSET_LARGE + offset));
                    }

                    if (name.Contains("top"))
                    {
                        // Same scheme as the left edge, applied to Height and Top.
                        absY -= CURSOR_OFFSET_SMALL + offset;
                        if (this.Height - absY >= this.MinHeight && this.Height - absY <= this.MaxHeight)
                        {
                            this.Height -= absY;
                            this.Top += absY;
                        }
                    }
                    if (name.Contains("bottom"))
                    {
                        // The bottom edge uses the small cursor offset, unlike the right edge.
                        this.Height = Math.Max(this.MinHeight, Math.Min(this.MaxHeight, absY + CURSOR_OFFSET_SMALL + offset));
                    }

                    // A centred background would drift as the width changes, so it is centred
                    // again on every resize step.
                    if (this.ImgBackground.HorizontalAlignment == HorizontalAlignment.Center)
                    {
                        this.ScvImg.ScrollToHorizontalOffset(this.ScvImg.ScrollableWidth / 2);
                    }
                }
            }
        }
        #endregion

        #region アップポインター制御

        /// <summary>
        /// The left arrow shows whenever the strip is scrolled away from its start. The right arrow
        /// shows while content extends past the viewport's right edge. Example: extent 1000, offset
        /// 600 and viewport 300 give 400 &gt; 300, so the right arrow is visible.
        /// </summary>
        void LstPointer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.HorizontalOffset > 0)
            {
                this.BtnPointerLeft.Visibility = Visibility.Visible;
            }
            else
            {
                this.BtnPointerLeft.Visibility = Visibility.Hidden;
            }

            if (e.ExtentWidth - e.HorizontalOffset > e.ViewportWidth)
            {
                this.BtnPointerRight.Visibility = Visibility.Visible;
            }
            else
            {
                this.BtnPointerRight.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The scroll viewer is looked up in the ListBox template by the name Content_Scroll, so
        /// the template must contain an AnimateScrollViewer with that name. Each arrow click
        /// scrolls by half a viewport.
        /// </summary>
        private void BtnPointerLeft_Click(object sender, RoutedEventArgs e)
        {
            var s = this.LstPointer.Template.FindName("Content_Scroll", this.LstPointer) as AnimateScrollViewer;
            s.AnimateScrollToHorizontalOffset(s.HorizontalOffset - (s.ViewportWidth / 2));
        }

        private void BtnPointerRight_Click(object sender, RoutedEventArgs e)
        {
            var s = this.LstPointer.Template.FindName("Content_Scroll", this.LstPointer) as AnimateScrollViewer;
            s.AnimateScrollToHorizontalOffset(s.HorizontalOffset + (s.ViewportWidth / 2));
        }

        /// <summary>
        /// Clicking an item in the pointer strip brings that column into view.
        /// </summary>
        private void LstPointer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var l = sender as ListBox;
            if (l.SelectedItem != null)
            {
                this.ScrollToList(l.SelectedItem as TweetList);
            }
        }

        /// <summary>
        /// Updates IsShow on every column from its overlap with the viewport. -p.X is the column's
        /// left edge in panel coordinates, because p maps the panel origin into the column's space.
        /// A column counts as shown when its left edge is before the viewport's right edge and its
        /// right edge is after the viewport's left edge. Example: offset 500, viewport 400, column
        /// at 300 with width 340 is shown; a column at 1000 is not.
        /// </summary>
        private void ScvList_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            foreach (var item in this.tweetList)
            {
                var p = this.PnlList.TransformToVisual(item).Transform(new Point(0, 0));
                if (this.ScvList.HorizontalOffset + this.ScvList.ViewportWidth > -p.X)
                {
                    if (this.ScvList.HorizontalOffset < (-p.X + item.ActualWidth))
                    {
                        item.IsShow = true;
                    }
                    else
                    {
                        item.IsShow = false;
                    }
                }
                else
                {
                    item.IsShow = false;
                }
            }
        }

        /// <summary>
        /// Scrolls so the column's left edge aligns with the viewport's left edge. When bookmarks
        /// are enabled and the column has unread items, the column's own scroll to the bookmark or
        /// to the unread items is queued at Background priority, after the horizontal scroll has
        /// been started.
        /// </summary>
        private void ScrollToList(TweetList list)
        {
            if (list != null)
            {
                var dest = PnlList.TransformToVisual(list).Transform(new Point(0, 0));
                this.ScvList.AnimateScrollToHorizontalOffset(0 - dest.X);

                if (AXSetting.Timeline.UseBookmark.Value && list.UnreadCount > 0)
                {
                    if (AXSetting.Timeline.PointSelectAction.Value == AXSetting.PointerSelectType.ToBookmark)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() => list.ScrollToItem(TweetList.ScrollType.Bookmark)), System.Windows.Threading.DispatcherPriority.Background);
                    }
                    else if (AXSetting.Timeline.PointSelectAction.Value == AXSetting.PointerSelectType.ToUnread)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() => list.ScrollToItem(TweetList.ScrollType.ScreenUnread)), System.Windows.Threading.DispatcherPriority.Background);
                    }
                }
            }
        }
        #endregion

        #region サングラス制御

        /// <summary>
        /// The overlay dims the window while a modal dialog is open. These members are public for
        /// the ISunglassWindow contract.
        /// </summary>
        public void SunglassOn()
        {
            this.BdrSunglass.Visibility = System.Windows.Visibility.Visible;
        }

        public void SunglassOff()
        {
            this.BdrSunglass.Visibility = System.Windows.Visibility.Collapsed;
        }

        #endregion

        #region ウィンドウの大きさと場所を設定するメニューのハンドラ

        /// <summary>
        /// Returns an animation length in milliseconds. It is 1000 unless the window is more than
        /// 800 px narrower than the primary working area, in which case it is the gap divided by
        /// 0.8, i.e. 0.8 px per ms. Example: 1920-460=1460, giving 1825 ms.
        /// </summary>
        private double GetMoveWidthTime()
        {
            var r = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            double t = 1000;
            if (r.Width - this.Width > 800)
            {
                //ミリ秒
                t = Math.Abs(r.Width - this.Width) / 0.8;
            }
            return t;
        }
        /// <summary>
        /// Same as the width version, with a 600 px threshold and 0.6 px per ms. Example:
        /// 1040-460=580 does not exceed 600, so the result is 1000 ms.
        /// </summary>
        private double GetMoveHeightTime()
        {
            var r = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            double t = 1000;
            if (r.Height - this.Height > 600)
            {
                //ミリ秒
                t = Math.Abs(r.Height - this.Height) / 0.6;
            }
            return t;
        }

        /// <summary>
        /// The window is returned to Normal first, because the animated Width and Left are meant
        /// for a normal window. Width grows to the primary working-area width while Left moves to
        /// 0. Both animations get the same time so the edges move together.
        /// </summary>
        private void MenuExtendWidth_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
            var r = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            var time = GetMoveWidthTime();
            if (this.widthAnimation == null)
            {
                this.widthAnimation = new MoveAnimation<double>(this, WidthProperty) { Time = time };
            }

            if (this.leftAnimation == null)
            {
                this.leftAnimation = new MoveAnimation<double>(this, LeftProperty) { Time = time };
            }
            this.widthAnimation.Time = time;
            this.leftAnimation.Time = time;

            this.widthAnimation.Move(this.Width, r.Width);
            this.leftAnimation.Move(this.Left, 0);
        }

        /// <summary>
        /// The vertical counterpart: Height grows to the working-area height while Top moves to 0,
        /// with the same time for both.
        /// </summary>
        private void MenuExtendHeight_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
            var r = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            var time = GetMoveHeightTime();
            if (this.heightAnimation == null)
            {
                this.heightAnimation = new MoveAnimation<double>(this, HeightProperty) { Time = time };
            }

            if (this.topAnimation == null)
            {
                this.topAnimation = new MoveAnimation<double>(this, TopProperty) { Time = time };
            }
            this.heightAnimation.Time = time;
            this.topAnimation.Time = time;

            this.heightAnimation.Move(this.Height, r.Height);
            this.topAnimation.Move(this.Top, 0);
        }

        /// <summary>
        /// All four animations use the longer of the two computed times so they finish together.
        /// Example: 1825 ms for width and 1000 ms for height gives 1825 ms for all four.
        /// </summary>
        private void MenuMaximum_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
            var r = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            var width = GetMoveWidthTime();
            var height = GetMoveHeightTime();
            var time = width > height ? width : height;
            if (this.widthAnimation == null)
            {
                this.widthAnimation = new MoveAnimation<double>(this, WidthProperty) { Time = time };
            }

            if (this.leftAnimation == null)
            {
                this.leftAnimation = new MoveAnimation<double>(this, LeftProperty) { Time = time };
            }

            if (this.heightAnimation == null)
            {
                this.heightAnimation = new MoveAnimation<double>(this, HeightProperty) { Time = time };
            }

            if (this.topAnimation == null)
            {
                this.topAnimation = new MoveAnimation<double>(this, TopProperty) { Time = time };
            }

            this.widthAnimation.Time = time;
            this.leftAnimation.Time = time;
            this.heightAnimation.Time = time;
            this.topAnimation.Time = time;

            this.widthAnimation.Move(this.Width, r.Width);
            this.leftAnimation.Move(this.Left, 0);
            this.heightAnimation.Move(this.Height, r.Height);
            this.topAnimation.Move(this.Top, 0);
        }

        /// <summary>
        /// Shrinks to MinWidth and MinHeight without moving the window's top-left corner.
        /// </summary>
        private void MenuMinimum_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
            var r = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            var width = GetMoveWidthTime();
            var height = GetMoveHeightTime();
            var time = width > height ? width : height;

            if (this.widthAnimation == null)
            {
                this.widthAnimation = new MoveAnimation<double>(this, WidthProperty) { Time = time };
            }

            if (this.heightAnimation == null)
            {
                this.heightAnimation = new MoveAnimation<double>(this, HeightProperty) { Time = time };
            }

            this.widthAnimation.Time = time;
            this.heightAnimation.Time = time;

            this.widthAnimation.Move(this.Width, this.MinWidth);
            this.heightAnimation.Move(this.Height, this.MinHeight);
        }

        /// <summary>
        /// Sizes the window for one column: the column width plus the 60 margin, e.g. Narrow gives
        /// 240+60=300. If the right edge would pass the working area, Left moves to
        /// r.Width-width-2. Example: width 400 at Left 1700 on a 1920 screen gives 2100 &gt; 1920,
        /// so Left goes to 1518. A leftAnimation created earlier keeps the Time it was last given.
        /// </summary>
        private void MenuSingle_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
            if (this.widthAnimation == null)
            {
                this.widthAnimation = new MoveAnimation<double>(this, WidthProperty) { Time = 1000 };
            }
            this.widthAnimation.Time = 1000;

            double width = NORMAL_WIDTH;
            switch (AXSetting.Style.TweetItemWidth.Value)
            {
                case AXSetting.ItemWidth.Default:
                    width = NORMAL_WIDTH;
                    break;
                case AXSetting.ItemWidth.Narrow:
                    width = NARROW_WIDTH;
                    break;
                case AXSetting.ItemWidth.Wide:
                    width = WIDE_WIDTH;
                    break;
            }
            width += 60;

            var r = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            if (r.Width < this.Left + width)
            {
                if (this.leftAnimation == null)
                {
                    this.leftAnimation = new MoveAnimation<double>(this, LeftProperty) { Time = 1000 };
                }
                this.leftAnimation.Move(this.Left, (r.Width - width - 2));
            }

            this.widthAnimation.Move(this.Width, width);
        }

        /// <summary>
        /// Two columns plus a 4 px gap, then the margin. Example: Default gives 340*2+4+60=744. The
        /// off-screen check works as in MenuSingle_Click.
        /// </summary>
        private void MenuDouble_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
            if (this.widthAnimation == null)
            {
                this.widthAnimation = new MoveAnimation<double>(this, WidthProperty) { Time = 1000 };
            }
            this.widthAnimation.Time = 1000;

            double width = NORMAL_WIDTH;
            switch (AXSetting.Style.TweetItemWidth.Value)
            {
                case AXSetting.ItemWidth.Default:
                    width = NORMAL_WIDTH * 2 + 4;
                    break;
                case AXSetting.ItemWidth.Narrow:
                    width = NARROW_WIDTH * 2 + 4;
                    break;
                case AXSetting.ItemWidth.Wide:
                    width = WIDE_WIDTH * 2 + 4;
                    break;
            }
            width += 60;

            // 画面外か判断
            var r = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            if (r.Width < this.Left + width)
            {
                if (this.leftAnimation == null)
                {
                    this.leftAnimation = new MoveAnimation<double>(this, LeftProperty) { Time = 1000 };
                }
                this.leftAnimation.Move(this.Left, (r.Width - width - 2));
            }

            this.widthAnimation.Move(this.Width, width);
        }

        /// <summary>
        /// Shows the GrdResize handle overlay; releasing its Ellipse handle hides it again.
        /// </summary>
        private void MenuResize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
            this.GrdResize.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion

        #region
        /// <summary>
        /// The command button opens its context menu on a normal click.
        /// </summary>
        private void BtnWindowCommand_Click(object sender, RoutedEventArgs e)
        {
            this.BtnWindowCommand.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// A list name that is already present is ignored, leaving the existing entry and its order
        /// unchanged. A new entry gets OrderNo equal to the count after adding, which places it
        /// last: three lists means the new one gets 4. Saves immediately.
        /// </summary>
        private static void AddListItem(AXSetting.ListItem listItem)
        {
            if (!AXSetting.List.ContainsKey(listItem.Name.Value))
            {
                AXSetting.List.Add(listItem.Name.Value, listItem);
                listItem.OrderNo.Value = AXSetting.List.Count;
                AXSetting.SaveFile();
            }

        }

        /// <summary>
        /// Deletes the entry and closes the gap in OrderNo by renumbering the later entries,
        /// starting from the removed number. Example: orders 1,2,3,4 with 2 removed become 1,2,3.
        /// Names that are not present are ignored.
        /// </summary>
        private static void RemoveListItem(AXSetting.ListItem listItem)
        {
            if (AXSetting.List.ContainsKey(listItem.Name.Value))
            {
                AXSetting.List.Remove(listItem.Name.Value);

                int orderNo = listItem.OrderNo.Value;
                foreach (var l in AXSetting.List.Values.Where(l => l.OrderNo.Value > orderNo).OrderBy(l => l.OrderNo.Value))
                {
                    l.OrderNo.Value = orderNo++;
                }

                AXSetting.SaveFile();
            }

        }

        /// <summary>
        /// Rebuilds the Add Column menu on every click, so it reflects the current accounts, groups
        /// and users. Each timeline kind has an All item plus one item per account, whose Tag and
        /// Header both hold the UserID; the handlers read the Tag as the account and the Header as
        /// the display prefix.
        /// </summary>
        private void BtnAddList_Click(object sender, RoutedEventArgs e)
        {
            #region ハンドラー等ご登録
            //
            //  ホーム
            // 
            MenuItem itemHome = new MenuItem()
            {
                Header = "Home",
                InputGestureText = "ホーム",
                Icon = TweetUtility.UI.GetIcon("IcoHome")
            };

            MenuItem itemHomeAll = new MenuItem();
            itemHomeAll.Header = "All";
            itemHomeAll.InputGestureText = "すべて";
            itemHomeAll.Click += menuHomeAll_Click;
            itemHome.Items.Add(itemHomeAll);

            foreach (var account in AXSetting.Accounts.Values)
            {
                MenuItem itemHomeAccount = new MenuItem() { Header = account.UserID.Value };
                itemHomeAccount.Tag = account.UserID.Value;
                itemHomeAccount.Click += menuHomeAccount_Click;
                itemHome.Items.Add(itemHomeAccount);
            }

            //
            //  言及・返信(Mentions)
            // 
            MenuItem itemMentions = new MenuItem()
            {
                Header = "Mentions",
                InputGestureText = "言及・返信",
                Icon = TweetUtility.UI.GetIcon("IcoAt")
            };

            MenuItem itemMentionsAll = new MenuItem();
            itemMentionsAll.Header = "All";
            itemMentionsAll.InputGestureText = "すべて";
            itemMentionsAll.Click += menuMentionsAll_Click;
            itemMentions.Items.Add(itemMentionsAll);

            foreach (var account in AXSetting.Accounts.Values)
            {
                MenuItem itemMentionsAccount = new MenuItem() { Header = account.UserID.Value };
                itemMentionsAccount.Tag = account.UserID.Value;
                itemMentionsAccount.Click += menuMentionsAccount_Click;
                itemMentions.Items.Add(itemMentionsAccount);
            }
            //
            // ダイレクトメッセージ (DirectMessage)
            // 
            MenuItem itemDirect = new MenuItem()
            {
                Header = "DirectMessage",
                InputGestureText = "ダイレクトメッセージ",
                Icon = TweetUtility.UI.GetIcon("IcoDirectMessage")
            };

            MenuItem itemDirectAll = new MenuItem();
            itemDirectAll.Header = "All";
            itemDirectAll.InputGestureText = "すべて";
            itemDirectAll.Click += menuDirectAll_Click;
            itemDirect.Items.Add(itemDirectAll);

            foreach (var account in AXSetting.Accounts.Values)
            {
                MenuItem itemDirectAccount = new MenuItem() { Header = account.UserID.Value };
                itemDirectAccount.Tag = account.UserID.Value;
                itemDirectAccount.Click += menuDirectAccount_Click;
                itemDirect.Items.Add(itemDirectAccount);
            }

            //
            // お気に入り (Favorites)
            // 
            MenuItem itemFavorite = new MenuItem()
            {
                Header = "Favorites",
                InputGestureText = "お気に入り",
                Icon = TweetUtility.UI.GetIcon("IcoFavorite")
            };

            MenuItem itemFavoriteAll = new MenuItem();
            itemFavoriteAll.Header = "All";
            itemFavoriteAll.InputGestureText = "すべて";
            itemFavoriteAll.Click += menuFavoriteAll_Click;
            itemFavorite.Items.Add(itemFavoriteAll);

            foreach (var account in AXSetting.Accounts.Values)
            {
                MenuItem itemFavoriteAccount = new MenuItem() { Header = account.UserID.Value };
                itemFavoriteAccount.Tag = account.UserID.Value;
                itemFavoriteAccount.Click += menuFavoriteAccount_Click;
                itemFavorite.Items.Add(itemFavoriteAccount);
            }

            //
            // ブロック (Blocking)
            // 
            MenuItem itemBlock = new MenuItem()
            {
                Header = "Blocking",
                InputGestureText = "ブロック",
                Icon = TweetUtility.UI.GetIcon("IcoBlock")
            };

            MenuItem itemBlockAll = new MenuItem();
            itemBlockAll.Header = "All";
            itemBlockAll.InputGestureText = "すべて";
            itemBlockAll.Click += menuBlockAll_Click;
            itemBlock.Items.Add(itemBlockAll);

            foreach (var account in AXSetting.Accounts.Values)
            {
                MenuItem itemBlockAccount = new MenuItem() { Header = account.UserID.Value };
                itemBlockAccount.Tag = account.UserID.Value;
                itemBlockAccount.Click += menuBlockAccount_Click;
                itemBlock.Items.Add(itemBlockAccount);
            }
            //
            // グループメニュー
            // 

            MenuItem itemGroup = null;

            // The Group submenu offers only groups without an open column, detected by the Group_
            // prefix that groupItem_Click gives list names.
            if (AXSetting.UserGroup.Count > 0)
            {
                itemGroup = new MenuItem()
                {
                    Header = "Group",
                    InputGestureText = "グループ"
                };

                foreach (var userGourp in AXSetting.UserGroup.Values)
                {
                    var groupListName = "Group_" + userGourp.GroupID.Value;
                    if (!this.tweetList.Any(t => t.ListName == groupListName))
                    {
                        MenuItem groupItem = new MenuItem()
                        {
                            Header = userGourp.Name.Value
                        };
                        groupItem.Tag = userGourp.GroupID.Value;
                        groupItem.Click += groupItem_Click;
                        itemGroup.Items.Add(groupItem);
                    }
                }
            }

            //
            // ユーザーメニュー
            //
            MenuItem itemUser = new MenuItem()
            {
                Header = "User",
                InputGestureText = "ユーザー",
            };

            // Select is offered only when saved users exist, since its popup lists them. Input is
            // always present.
            if (AXSetting.UserList.Count > 0)
            {
                MenuItem itemUserSelect = new MenuItem()
                {
                    Header = "Select",
                    InputGestureText = "選択",
                };
                itemUserSelect.Click += selectUser_Click;
                itemUser.Items.Add(itemUserSelect);
            }

            MenuItem itemUserInput = new MenuItem()
            {
                Header = "Input",
                InputGestureText = "入力指定",
            };
            itemUserInput.Click += menuUserInput_Click;
            itemUser.Items.Add(itemUserInput);

            //
            // 検索メニュー
            // 
            MenuItem itemSearch = new MenuItem()
            {
                Header = "Search",
                InputGestureText = "検索",
                Icon = TweetUtility.UI.GetIcon("IcoSearch")
            };

            MenuItem itemCustomSearch = new MenuItem()
            {
                Header = "Word",
                InputGestureText = "単語検索",
            };
            itemCustomSearch.Click += menuCustomSearch_Click;
            itemSearch.Items.Add(itemCustomSearch);

            MenuItem itemUserSearch = new MenuItem()
            {
                Header = "User",
                InputGestureText = "ユーザー検索",
            };
            itemUserSearch.Click += menuUserSearch_Click;
            itemSearch.Items.Add(itemUserSearch);
            MenuItem itemHashtagSearch = new MenuItem()
            {
                Header = "Hashtag",
                InputGestureText = "ハッシュタグ検索"
            };
            itemHashtagSearch.Click += menuHashtagSearch_Click;
            itemSearch.Items.Add(itemHashtagSearch);

            #endregion
            // The first entry is a heading that cannot be clicked or focused.
            var menu = new ContextMenu();
            menu.Items.Add(new MenuItem()
            {
                Header = "Add Column",
                IsHitTestVisible = false,
                IsTabStop = false
            });
            menu.Items.Add(itemHome);
            menu.Items.Add(itemMentions);
            menu.Items.Add(itemDirect);
            menu.Items.Add(itemFavorite);
            menu.Items.Add(itemBlock);
            // The Group submenu is left out when it has no entries, e.g. when every group already
            // has a column.
            if (itemGroup != null && itemGroup.Items.Count > 0)
            {
                menu.Items.Add(itemGroup);
            }
            menu.Items.Add(itemUser);
            menu.Items.Add(itemSearch);

            // The menu is attached and opened in code, since the button's click is what builds it.
            BtnAddList.ContextMenu = menu;
            BtnAddList.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Creates a user-ID search column, with the UserID from Accounts[0] as the requesting
        /// account.
        /// </summary>
        private void menuUserSearch_Click(object sender, RoutedEventArgs e)
        {
            AXDialog d = AXDialog.ShowDialog(this, new PeldeVia.Panels.InputSearchWordPanel { Title = "Input Search User" });
            if (d.Result)
            {
                var account = AXSetting.Accounts[0].UserID.Value;

                CreateSearchList(account, ((PeldeVia.Panels.InputSearchWordPanel)d.Panel).InputSearchWord, AXSetting.ConditionType.UserID);
            }
        }

        private void menuHashtagSearch_Click(object sender, RoutedEventArgs e)
        {
            this.PopSelectHashtag.IsOpen = true;
        }

        /// <summary>
        /// The selected hashtag is searched as a word condition with "#" prefixed. The popup closes
        /// whether or not an item was selected.
        /// </summary>
        private void LstSelectHashtag_ClickOK(object sender, RoutedEventArgs e)
        {
            var hashtag = this.LstSelectHashtag.SelectedItem as AXSetting.HashtagItem;
            if (hashtag != null)
            {
                var word = hashtag.Hashtag.Value;
                var account = AXSetting.Accounts[0].UserID.Value;
                CreateSearchList(account, "#" + word, AXSetting.ConditionType.Word);
            }

            this.PopSelectHashtag.IsOpen = false;
        }

        private void LstSelectHashtag_ClickCancel(object sender, RoutedEventArgs e)
        {
            this.PopSelectHashtag.IsOpen = false;
        }


        /// <summary>
        /// A word search with no requesting account, so no RequestAccounts entry is added.
        /// </summary>
        private void menuCustomSearch_Click(object sender, RoutedEventArgs e)
        {
            AXDialog d = AXDialog.ShowDialog(this, new PeldeVia.Panels.InputSearchWordPanel());
            if (d.Result)
            {
                CreateSearchList(null, ((PeldeVia.Panels.InputSearchWordPanel)d.Panel).InputSearchWord, AXSetting.ConditionType.Word);
            }
        }

        /// <summary>
        /// Builds a search list named Search_ plus the word, with a single full-match condition
        /// under the key "1". The same word twice yields the same name, so AddListItem skips the
        /// second entry while CreateTweetList is still queued. CreateTweetList is queued on the
        /// main window's dispatcher because the method is static and has no window instance.
        /// </summary>
        internal static void CreateSearchList(string accountID, string searchWord, AXSetting.ConditionType conditionType)
        {
            AXSetting.ListItem listItem = new AXSetting.ListItem();
            listItem.Name.Value = "Search_" + searchWord;
            listItem.DiaplayName.Value = "Search[" + searchWord + "]";
            listItem.ListType.Value = ListType.Search;
            if (!string.IsNullOrEmpty(accountID))
            {
                var r = new AXSetting.RequestAccount();
                r.AccountID.Value = accountID;
                listItem.RequestAccounts.Add(accountID, r);
            }

            AXSetting.TargetCondition condition = new AXSetting.TargetCondition();
            condition.Type.Value = conditionType;
            condition.Match.Value = AXSetting.MatchType.Full;
            condition.TextValue.Value = searchWord;

            listItem.TargetConditions.Add("1", condition);

            AddListItem(listItem);
            Application.Current.MainWindow.Dispatcher.BeginInvoke(new Action(() => TweetListFactory.CreateTweetList(listItem)), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// The account item's Tag holds the UserID; the Header supplies the display-name prefix.
        /// </summary>
        private void menuHomeAccount_Click(object sender, RoutedEventArgs e)
        {
            var clickItem = sender as MenuItem;
            string userID = clickItem.Tag.ToString();
            string name = clickItem.Header.ToString();

            CreateListItemHome(userID, name);
        }

        /// <summary>
        /// Example: accountID "abc" gives Name "Home_abc" and display name "abc Home", with abc as
        /// both the requesting account and the condition value. Null gives "HomeAll" with no
        /// requesting account. The entry is stored first, and the column is created later through
        /// the factory.
        /// </summary>
        private static void CreateListItemHome(string accountID, string name)
        {
            AXSetting.ListItem listItem = new AXSetting.ListItem();
            // A null or empty account gives the "All" variant. Its single condition is All, with
            // a null value, instead of UserID.
            listItem.Name.Value = string.IsNullOrEmpty(accountID) ? "HomeAll" : "Home_" + accountID;
            listItem.DiaplayName.Value = name + " Home";
            listItem.ListType.Value = ListType.Home;
            if (!string.IsNullOrEmpty(accountID))
            {
                var r = new AXSetting.RequestAccount();
                r.AccountID.Value = accountID;
                listItem.RequestAccounts.Add(accountID, r);
            }
            AXSetting.TargetCondition condition = new AXSetting.TargetCondition();
            condition.Type.Value = string.IsNullOrEmpty(accountID) ? AXSetting.ConditionType.All : AXSetting.ConditionType.UserID;
            condition.Match.Value = AXSetting.MatchType.Full;
            condition.TextValue.Value = accountID;

            listItem.TargetConditions.Add("1", condition);

            AddListItem(listItem);
            Application.Current.MainWindow.Dispatcher.BeginInvoke(new Action(() => TweetListFactory.CreateTweetList(listItem)), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void menuHomeAll_Click(object sender, RoutedEventArgs e)
        {
            CreateListItemHome(null, "All");
        }

        private void menuMentionsAccount_Click(object sender, RoutedEventArgs e)
        {
            var clickItem = sender as MenuItem;
            string userID = clickItem.Tag.ToString();
            string name = clickItem.Header.ToString();

            CreateListItemMentions(userID, name);
        }

        /// <summary>
        /// Follows the same pattern as the Home version. "abc" gives "Mentions_abc" with display
        /// name "abc Mentions"; null or empty gives "MentionsAll" with an All condition.
        /// </summary>
        private static void CreateListItemMentions(string accountID, string name)
        {
            AXSetting.ListItem listItem = new AXSetting.ListItem();
            listItem.Name.Value = string.IsNullOrEmpty(accountID) ? "MentionsAll" : "Mentions_" + accountID;
            listItem.DiaplayName.Value = name + " Mentions";
            listItem.ListType.Value = ListType.Mentions;
            if (!string.IsNullOrEmpty(accountID))
            {
                var r = new AXSetting.RequestAccount();
                r.AccountID.Value = accountID;
                listItem.RequestAccounts.Add(accountID, r);
            }
            AXSetting.TargetCondition condition = new AXSetting.TargetCondition();
            condition.Type.Value = string.IsNullOrEmpty(accountID) ? AXSetting.ConditionType.All : AXSetting.ConditionType.UserID;
            condition.Match.Value = AXSetting.MatchType.Full;
            condition.TextValue.Value = accountID;

            listItem.TargetConditions.Add("1", condition);
            AddListItem(listItem);
            Application.Current.MainWindow.Dispatcher.BeginInvoke(new Action(() => TweetListFactory.CreateTweetList(listItem)), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void menuMentionsAll_Click(object sender, RoutedEventArgs e)
        {
            CreateListItemMentions(null, "All");
        }

        private void menuDirectAccount_Click(object sender, RoutedEventArgs e)
        {
            var clickItem = sender as MenuItem;
            string userID = clickItem.Tag.ToString();
            string name = clickItem.Header.ToString();

            CreateListItemDirect(userID, name);
        }

        /// <summary>
        /// Same pattern: "abc" gives "Direct_abc" with display name "abc DirectMessage"; null or
        /// empty gives "DirectAll".
        /// </summary>
        private static void CreateListItemDirect(string accountID, string name)
        {
            AXSetting.ListItem listItem = new AXSetting.ListItem();
            listItem.Name.Value = string.IsNullOrEmpty(accountID) ? "DirectAll" : "Direct_" + accountID;
            listItem.DiaplayName.Value = name + " DirectMessage";
            listItem.ListType.Value = ListType.Direct;
            if (!string.IsNullOrEmpty(accountID))
            {
                var r = new AXSetting.RequestAccount();
                r.AccountID.Value = accountID;
                listItem.RequestAccounts.Add(accountID, r);
            }
            AXSetting.TargetCondition condition = new AXSetting.TargetCondition();
            condition.Type.Value = string.IsNullOrEmpty(accountID) ? AXSetting.ConditionType.All : AXSetting.ConditionType.UserID;
            condition.Match.Value = AXSetting.MatchType.Full;
            condition.TextValue.Value = accountID;
            listItem.TargetConditions.Add("1", condition);
            AddListItem(listItem);
            Application.Current.MainWindow.Dispatcher.BeginInvoke(new Action(() => TweetListFactory.CreateTweetList(listItem)), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void menuDirectAll_Click(object sender, RoutedEventArgs e)
        {
            CreateListItemDirect(null, "All");
        }

        private void menuFavoriteAccount_Click(object sender, RoutedEventArgs e)
        {
            var clickItem = sender as MenuItem;
            string userID = clickItem.Tag.ToString();
            string name = clickItem.Header.ToString();

            CreateListItemFavorite(userID, name);
        }

        /// <summary>
        /// Same pattern: "abc" gives "Favorite_abc" with display name "abc Favorite"; null or empty
        /// gives "FavoriteAll".
        /// </summary>
        private static void CreateListItemFavorite(string accountID, string name)
        {
            AXSetting.ListItem listItem = new AXSetting.ListItem();
            listItem.Name.Value = string.IsNullOrEmpty(accountID) ? "FavoriteAll" : "Favorite_" + accountID;
            listItem.DiaplayName.Value = name + " Favorite";
            listItem.ListType.Value = ListType.Favorite;
            if (!string.IsNullOrEmpty(accountID))
            {
                var r = new AXSetting.RequestAccount();
                r.AccountID.Value = accountID;
                listItem.RequestAccounts.Add(accountID, r);
            }
            AXSetting.TargetCondition condition = new AXSetting.TargetCondition();
            condition.Type.Value = string.IsNullOrEmpty(accountID) ? AXSetting.ConditionType.All : AXSetting.ConditionType.UserID;
            condition.Match.Value = AXSetting.MatchType.Full;
            condition.TextValue.Value = accountID;

            listItem.TargetConditions.Add("1", condition);

            AddListItem(listItem);
            Application.Current.MainWindow.Dispatcher.BeginInvoke(new Action(() => TweetListFactory.CreateTweetList(listItem)), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void menuFavoriteAll_Click(object sender, RoutedEventArgs e)
        {
            CreateListItemFavorite(null, "All");
        }

        private void menuBlockAccount_Click(object sender, RoutedEventArgs e)
        {
            var clickItem = sender as MenuItem;
            string userID = clickItem.Tag.ToString();
            string name = clickItem.Header.ToString();

            CreateListItemBlock(userID, name);
        }

        /// <summary>
        /// Same pattern: "abc" gives "Blocking_abc" with display name "abc Blocking"; null or empty
        /// gives the All name written on the next line.
        /// </summary>
        private static void CreateListItemBlock(string accountID, string name)
        {
            AXSetting.ListItem listItem = new AXSetting.ListItem();
            listItem.Name.Value = string.IsNullOrEmpty(accountID) ? "BlokingAll" : "Blocking_" + accountID;
            listItem.DiaplayName.Value = name + " Blocking";
            listItem.ListType.Value = ListType.Blocking;
            if (!string.IsNullOrEmpty(accountID))
            {
                var r = new AXSetting.RequestAccount();
                r.AccountID.Value = accountID;
                listItem.RequestAccounts.Add(accountID, r);
            }
            AXSetting.TargetCondition condition = new AXSetting.TargetCondition();
            condition.Type.Value = string.IsNullOrEmpty(accountID) ? AXSetting.ConditionType.All : AXSetting.ConditionType.UserID;
            condition.Match.Value = AXSetting.MatchType.Full;
            condition.TextValue.Value = accountID;

            listItem.TargetConditions.Add("1", condition);

            AddListItem(listItem);
            Application.Current.MainWindow.Dispatcher.BeginInvoke(new Action(() => TweetListFactory.CreateTweetList(listItem)), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void menuBlockAll_Click(object sender, RoutedEventArgs e)
        {
            CreateListItemBlock(null, "All");
        }

        private void menuUserInput_Click(object sender, RoutedEventArgs e)
        {
            AXDialog d = AXDialog.ShowDialog(this, new PeldeVia.Panels.InputSearchWordPanel { Title = "Input User" });
            if (d.Result)
            {
                var typeAccount = AXSetting.General.DefaultUserID.Value;
                var typeID = ((PeldeVia.Panels.InputSearchWordPanel)d.Panel).InputSearchWord.Trim().TrimStart('@');

                CreateUserList(typeID, typeAccount);
            }
        }

        private void selectUser_Click(object sender, RoutedEventArgs e)
        {
            this.PopSelectUser.IsOpen = true;
        }

        /// <summary>
        /// The selected user's timeline is read through Accounts[0]. The popup closes whether or
        /// not an item was selected.
        /// </summary>
        private void LstSelectUser_ClickOK(object sender, RoutedEventArgs e)
        {
            var util = this.LstSelectUser.SelectedItem as AXSetting.UserInfo;
            if (util != null)
            {
                var id = util.UserID.Value;
                var accountID = AXSetting.Accounts[0].UserID.Value;

                CreateUserList(id, accountID);
            }

            this.PopSelectUser.IsOpen = false;
        }

        /// <summary>
        /// Unlike the timeline helpers, this one always adds a requesting account. Example:
        /// targetUser "foo" gives Name "User_foo" and display name "foo's Timeline", with a UserID
        /// condition on foo.
        /// </summary>
        public static void CreateUserList(string targetUser, string accountID)
        {
            AXSetting.ListItem listItem = new AXSetting.ListItem();
            listItem.Name.Value = "User_" + targetUser;
            listItem.DiaplayName.Value = targetUser + "'s Timeline";
            listItem.ListType.Value = ListType.User;

            var r = new AXSetting.RequestAccount();
            r.AccountID.Value = accountID;
            listItem.RequestAccounts.Add(accountID, r);

            AXSetting.TargetCondition condition = new AXSetting.TargetCondition();
            condition.Type.Value = AXSetting.ConditionType.UserID;
            condition.Match.Value = AXSetting.MatchType.Full;
            condition.TextValue.Value = targetUser;

            listItem.TargetConditions.Add("1", condition);

            AddListItem(listItem);
            Application.Current.MainWindow.Dispatcher.BeginInvoke(new Action(() => TweetListFactory.CreateTweetList(listItem)), System.Windows.Threading.DispatcherPriority.Input);
        }

        private void LstSelectUser_ClickCancel(object sender, RoutedEventArgs e)
        {
            this.PopSelectUser.IsOpen = false;
        }

        /// <summary>
        /// The Tag holds the GroupID and becomes both the name suffix and the condition value. No
        /// requesting account is added.
        /// </summary>
        private void groupItem_Click(object sender, RoutedEventArgs e)
        {
            var clickItem = sender as MenuItem;
            var listItem = new AXSetting.ListItem();
            listItem.Name.Value = "Group_" + clickItem.Tag.ToString();
            listItem.DiaplayName.Value = clickItem.Header + " Group";
            listItem.ListType.Value = ListType.Group;

            AXSetting.TargetCondition condition = new AXSetting.TargetCondition();
            condition.Type.Value = AXSetting.ConditionType.GroupID;
            condition.Match.Value = AXSetting.MatchType.Full;
            condition.TextValue.Value = clickItem.Tag.ToString();

            listItem.TargetConditions.Add("1", condition);

            AddListItem(listItem);
            Application.Current.MainWindow.Dispatcher.BeginInvoke(new Action(() => TweetListFactory.CreateTweetList(listItem)), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// The button stays disabled until TweetManager calls the completion callback, so it cannot
        /// start a second reload while one is running.
        /// </summary>
        private void BtnReloadColumn_Click(object sender, RoutedEventArgs e)
        {
            this.BtnReloadColumn.IsEnabled = false;
            TweetManager.Current.Reload(() => this.BtnReloadColumn.IsEnabled = true);
        }
        #endregion
    }
}
