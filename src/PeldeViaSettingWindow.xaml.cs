/*
 * Code-behind for a settings dialog. The constructor fills the combo boxes, font lists and
 * interval sliders, then copies the current AXSetting values into the controls. Account, color,
 * list-user, group and hashtag edits are written to AXSetting as soon as they are made. The scalar
 * options are copied back only in BtnAcceptWindow_Click, which also removes unnamed groups,
 * normalizes hashtags and re-keys edited list users. Cancel and the close button call Rollback on
 * General, Accounts, UserList, UserGroup and HashtagGroup. Every close path goes through the
 * private Close, which fades the window out; the fade's Completed handler then sets DialogResult
 * and really closes the window.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

using System.Text.RegularExpressions;

using PeldeVia.Setting;
using PeldeVia.UI;
using PeldeVia.Panels;
using System.Threading;
using System.Windows.Media.Imaging;

namespace PeldeVia {
	public partial class PeldeViaSettingWindow : Window, ISunglassWindow {

		#region Constructor

		public PeldeViaSettingWindow() {
			InitializeComponent();

			// One animation object handles both the fade-in started at the end of the constructor
			// and the fade-out started by Close. The Completed handler registered below tells the
			// two apart by the final opacity.
			this.fadeAnimation = new MoveAnimation<double>(this, OpacityProperty) { Time = 800 };
			this.groupUserListAnimation = new MoveAnimation<Thickness>(LstAddGroupUser, FrameworkElement.MarginProperty) { Time = 1000 };

			// 背景位置のComboBox
			CmbBackgroundAlignment.ItemsSource = Enum.GetValues(typeof(HorizontalAlignment));

			// エンター動作のComboBox
			CmbEnterAction.ItemsSource = TweetUtility.UI.GetEnumList<AXSetting.TweetEnter>();
			// GetEnumList supplies key/value pairs, so the text shown is the Value and
			// SelectedValue returns the Key. The saved setting is therefore assigned to
			// SelectedValue, and SetAcceptTweet casts SelectedValue back to the enum.
			CmbEnterAction.DisplayMemberPath = "Value";
			CmbEnterAction.SelectedValuePath = "Key";

			// ツイートサービスのComboBox
			CmbTweetService.ItemsSource = Enum.GetValues(typeof(AXSetting.TweetService));

			// 列ポインタ動作のComboBox
			CmbColumnPointerAction.ItemsSource = Enum.GetValues(typeof(AXSetting.PointerSelectType));

			// アカウントカラーのComboBox
			CmbAccountColor.ItemsSource = Enum.GetValues(typeof(AXSetting.AccountColor));

			// 遡りタイムライン取得のコンボボックス
			CmbBackwardTimeline.ItemsSource = Enum.GetValues(typeof(AXSetting.BackwardTimelineType));

			// TweetItem
			CmbTweetItemHeight.ItemsSource = Enum.GetValues(typeof(AXSetting.ItemHeight));
			CmbTweetItemWidth.ItemsSource = Enum.GetValues(typeof(AXSetting.ItemWidth));
			CmbTweetItemBackground.ItemsSource = Enum.GetValues(typeof(AXSetting.ItemBackground));
			CmbTweetItemProfileImage.ItemsSource = TweetUtility.UI.GetEnumList<AXSetting.ShowProfileImage>();
			CmbTweetItemProfileImage.DisplayMemberPath = "Value";
			CmbTweetItemProfileImage.SelectedValuePath = "Key";
			CmbTweetItemThumbnail.ItemsSource = TweetUtility.UI.GetEnumList<AXSetting.ShowThumbnail>();
			CmbTweetItemThumbnail.DisplayMemberPath = "Value";
			CmbTweetItemThumbnail.SelectedValuePath = "Key";
			CmbTweetItemThumbnailTooltip.ItemsSource = TweetUtility.UI.GetEnumList<AXSetting.ThumbnailTooltipSize>();
			CmbTweetItemThumbnailTooltip.DisplayMemberPath = "Value";
			CmbTweetItemThumbnailTooltip.SelectedValuePath = "Key";

			// フォント
			foreach(FontFamily family in Fonts.SystemFontFamilies) {
				// First pass adds only families that have a ja-jp name, under that name. This puts
				// them at the top of both font lists.
				if(!family.FamilyNames.ContainsKey(XmlLanguage.GetLanguage("ja-jp")))
					continue;

				CmbFontTweet.Items.Add(family.FamilyNames[XmlLanguage.GetLanguage("ja-jp")]);
				CmbFontTweetInput.Items.Add(family.FamilyNames[XmlLanguage.GetLanguage("ja-jp")]);
			}
			// Second pass adds every family under its first listed name, whatever its language, so
			// each family in Fonts.SystemFontFamilies is also reachable this way.
			foreach(FontFamily family in Fonts.SystemFontFamilies) {
				CmbFontTweet.Items.Add(family.FamilyNames.Values.First());
				CmbFontTweetInput.Items.Add(family.FamilyNames.Values.First());
			}
			CmbFontTweet.SelectionChanged += new SelectionChangedEventHandler(CmbFontTweet_SelectionChanged);
			CmbFontTweetInput.SelectionChanged += new SelectionChangedEventHandler(CmbFontTweetInput_SelectionChanged);

			// フォントサイズ
			CmbFontTweetInputSize.ItemsSource = new double[] { 10, 11, 12, 14, 16, 20 };

			// 更新間隔のスライダー
			this.SldHomeTimelineInterval.Ticks = new DoubleCollection() { 30, 60, 90, 120, 180, 240, 300, 600 };
			// The Direct and Favorite sliders get a longer tick set that runs up to 3600. Home,
			// Mentions, User and Search share the shorter set that ends at 600.
			this.SldDirectTimelineInterval.Ticks = new DoubleCollection() { 60, 120, 180, 240, 300, 600, 900, 1200, 1800, 2700, 3600 };
			this.SldMentionsTimelineInterval.Ticks = new DoubleCollection() { 30, 60, 90, 120, 180, 240, 300, 600 };
			this.SldFavoriteTimelineInterval.Ticks = new DoubleCollection() { 60, 120, 180, 240, 300, 600, 900, 1200, 1800, 2700, 3600 };
			this.SldUserTimelineInterval.Ticks = new DoubleCollection() { 30, 60, 90, 120, 180, 240, 300, 600 };
			this.SldSearchTimelineInterval.Ticks = new DoubleCollection() { 30, 60, 90, 120, 180, 240, 300, 600 };

			// 全アカウントリストの初期化
			SetAccountList();

			// 一般
			this.ChkTopmost.IsChecked = AXSetting.General.Topmost.Value;
			this.ChkWindowPosition.IsChecked = AXSetting.General.SaveWindowPosition.Value;
			this.ChkNotify.IsChecked = AXSetting.Notify.DoNotify.Value;

			// ツイート/タイムライン
			this.CmbEnterAction.SelectedValue = AXSetting.Tweet.TweetEnterKey.Value;
			this.CmbTweetService.SelectedValue = AXSetting.Tweet.TweetService.Value;
			this.ChkStaysOpen.IsChecked = AXSetting.Tweet.TweetBoxStaysOpen.Value;
			this.ChkUseSSL.IsChecked = AXSetting.Tweet.UseSSL.Value;
			this.ChkRemoveRetweet.IsChecked = AXSetting.Timeline.RemoveDuplicateRetweet.Value;
			this.ChkControlAddAnimation.IsChecked = AXSetting.Timeline.IsControlAddAnimation.Value;
			this.ChkUseBookmark.IsChecked = AXSetting.Timeline.UseBookmark.Value;
			this.ChkSaveBookmark.IsChecked = AXSetting.Timeline.SaveBookmark.Value;
			this.ChkIsAutoScroll.IsChecked = AXSetting.Timeline.IsAutoScroll.Value;
			this.CmbColumnPointerAction.SelectedValue = AXSetting.Timeline.PointSelectAction.Value;
			this.CmbBackwardTimeline.SelectedValue = AXSetting.Timeline.BackwardTimeline.Value;

			// スタイル
			this.TxtBgFile.Text = AXSetting.Style.BackgroundImage.Value;
			this.SldBackgroundOpacity.Value = AXSetting.Style.BackgroundImageOpacity.Value;
			this.CmbBackgroundAlignment.SelectedValue = AXSetting.Style.BackgroundImageAlignment.Value;
			SetBackgroundFileName();//背景の拡大縮小のComboBox
			// The saved font is looked up by its ja-jp name. If that name is not in the list,
			// SelectedIndex stays at -1 and the next line falls back to the first entry. The same
			// pattern is used for the input font below.
			this.CmbFontTweet.SelectedValue = AXSetting.Style.TweetFont.Value.FamilyNames[XmlLanguage.GetLanguage("ja-jp")] as string;
			if(CmbFontTweet.SelectedIndex == -1)
				CmbFontTweet.SelectedIndex = 0;

			this.CmbTweetItemBackground.SelectedValue = AXSetting.Style.TweetItemBackground.Value;
			this.CmbTweetItemProfileImage.SelectedValue = AXSetting.Style.TweetItemProfileImage.Value;
			this.CmbTweetItemHeight.SelectedValue = AXSetting.Style.TweetItemHeight.Value;
			this.CmbTweetItemWidth.SelectedValue = AXSetting.Style.TweetItemWidth.Value;
			this.CmbTweetItemThumbnail.SelectedValue = AXSetting.Style.TweetItemThumbnail.Value;
			this.CmbTweetItemThumbnailTooltip.SelectedValue = AXSetting.Style.TweetItemThumbnailToolTip.Value;

			this.CmbFontTweetInput.SelectedValue = AXSetting.Style.TweetInputFont.Value.FamilyNames[XmlLanguage.GetLanguage("ja-jp")];
			if(CmbFontTweetInput.SelectedIndex == -1)
				CmbFontTweetInput.SelectedIndex = 0;
			this.CmbFontTweetInputSize.SelectedValue = AXSetting.Style.TweetInputFontSize.Value;

			//------------------ユーザーグループ

			this.ChkAutomaticAddUser.IsChecked = AXSetting.Group.AutomaticAppendUser.Value;
			// The three list bindings are queued at Background priority, so they are assigned
			// after the constructor returns and after higher-priority dispatcher work has run,
			// rather than during construction.
			this.Dispatcher.BeginInvoke(
				DispatcherPriority.Background,
				new Action(() => {
					LstListUser.ItemsSource = AXSetting.UserList.Values;
				}));
			this.Dispatcher.BeginInvoke(
				DispatcherPriority.Background,
				new Action(() => {
					this.LstGroup.ItemsSource = AXSetting.UserGroup.Values;
				}));
			// ハッシュタググループ
			this.Dispatcher.BeginInvoke(
				DispatcherPriority.Background,
				new Action(() => {
					LstHashtagGroup.ItemsSource = AXSetting.HashtagGroup.Values;
				}));
			this.ChkAutomaticAddTweetHashtag.IsChecked = AXSetting.Group.AutomaticAppendTweetHashtag.Value;
			this.ChkAutomaticAddHashtagInMessage.IsChecked = AXSetting.Group.AutomaticAppendHashtagInMessage.Value;

			//------------------ツイッター
			this.ChkTimelineUserAdjustment.IsChecked = AXSetting.Timeline.UserAdjustInterval.Value;
			this.SldHomeTimelineInterval.Value = AXSetting.Timeline.TimelineItems[TimelineType.Home].Interval.Value;
			this.SldDirectTimelineInterval.Value = AXSetting.Timeline.TimelineItems[TimelineType.Direct].Interval.Value;
			this.SldMentionsTimelineInterval.Value = AXSetting.Timeline.TimelineItems[TimelineType.Mentions].Interval.Value;
			this.SldFavoriteTimelineInterval.Value = AXSetting.Timeline.TimelineItems[TimelineType.Favorite].Interval.Value;
			this.SldUserTimelineInterval.Value = AXSetting.Timeline.TimelineItems[TimelineType.User].Interval.Value;
			this.SldSearchTimelineInterval.Value = AXSetting.Timeline.TimelineItems[TimelineType.Search].Interval.Value;

			//-------------------------アニメーションの設定
			this.Opacity = 0;
			// Opacity was just set to 0, so the window starts invisible and fades in to 1.
			this.fadeAnimation.Move(0, 1);
			this.fadeAnimation.Completed += (s, e) => {
				// Completed also fires after the fade-in, when Opacity is 1, and nothing happens
				// then. Only the fade-out reaches 0, so that run copies the stored dialogResult
				// into DialogResult and calls base.Close(), bypassing the private Close that would
				// start another fade.
				if(this.Opacity == 0) {
					this.DialogResult = dialogResult;
					base.Close();
				}
			};

			// Accountが登録されていないなら認証画面を促す
			this.Loaded += (s, e) => {
				// With no registered account, the auth button gets the blinking style. Focus is
				// queued at Input priority so it is applied after loading finishes. The window
				// position is corrected in both cases.
				if(AXSetting.Accounts.Count == 0) {
					this.BtnAuth.Style = this.FindResource("ButtonBlinkStyle") as Style;
					this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => {
						this.BtnAuth.Focus();
					}));
				}
				TweetUtility.UI.CorrectWindowPosition(this);
			};
		}

		#endregion

		#region プロパティ

		/// <summary>
		/// Builds a fresh array of every AXSetting.AccountColor value on each read.
		/// </summary>
		public Array AccountColor { get { return Enum.GetValues(typeof(AXSetting.AccountColor)); } }

		#endregion

		#region Field

		//フォームクローズ時の値を調べる
		bool dialogResult = false;
		// フェードアニメーション
		private MoveAnimation<double> fadeAnimation;
		// ユーザーグループのUserリストアニメーション
		private MoveAnimation<Thickness> groupUserListAnimation;
		//選択に伴うイベントが発生しているか？
		bool isEvent = false;

		#endregion

		/// <summary>
		/// 全アカウントリストの初期化
		/// </summary>
		private void SetAccountList() {
			// Each entry is the user ID, with " (default)" appended for the default account, for
			// example "abc (default)". GetSelectedAccount relies on this format and cuts at the
			// first space to get the ID back.
			List<string> accountList = new List<string>();
			foreach(var account in AXSetting.Accounts.Values) {
				accountList.Add(account.UserID.Value + (AXSetting.General.DefaultUserID.Value == account.UserID.Value ? " (default)" : string.Empty));
			}
			this.LstAccounts.ItemsSource = accountList;
		}

		/// <summary>
		/// Hides Window.Close for calls made inside this class. It only starts the fade to 0, and
		/// the Completed handler in the constructor performs the real close once opacity reaches 0.
		/// </summary>
		private void Close() {
			fadeAnimation.Move(1, 0);
		}

		//------------------[イベント]

		/// <summary>
		/// LinkedLabel以外の領域でドラッグするとウィンドウを移動可能にするイベント。
		/// </summary>
		private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			// Clicks on a LinkedLabel are left alone so the link still works. Anywhere else, the
			// window is dimmed to 0.6 while DragMove runs; DragMove returns when the button is
			// released, and the opacity is then restored to 1.
			if(!(e.Source is LinkedLabel)) {
				this.Opacity = 0.6;
				DragMove();
				this.Opacity = 1.0;
			}
		}

		/// <summary>
		/// 閉じるボタンの処理
		/// </summary>
		private void BtnCloseWindow_Click(object sender, RoutedEventArgs e) {
			// Rolls back the five groups that this dialog changes directly. Style, Tweet,
			// Timeline, Notify and Group options are written only on accept, so they need no
			// rollback here. dialogResult is set to false before Close so the fade-out closes with
			// a false DialogResult.
			AXSetting.General.Rollback();
			AXSetting.Accounts.Rollback();
			AXSetting.UserList.Rollback();
			AXSetting.UserGroup.Rollback();
			AXSetting.HashtagGroup.Rollback();
			this.dialogResult = false;
			this.Close();
		}

		/// <summary>
		/// 最小化ボタンの処理
		/// </summary>
		private void BtnMinimumWindow_Click(object sender, RoutedEventArgs e) {
			this.WindowState = System.Windows.WindowState.Minimized;
		}

		/// <summary>
		/// 設定確定の処理
		/// </summary>
		private void BtnAcceptWindow_Click(object sender, RoutedEventArgs e) {
			//色々チェック
			if(!CheckSetting())
				return;

			// 一般
			AXSetting.General.Topmost.Value = this.ChkTopmost.IsChecked ?? false;
			// A null IsChecked (three-state checkbox) is stored as false, and every checkbox below
			// follows the same rule. CheckSetting runs first, so nothing is written when no
			// account is registered.
			AXSetting.General.SaveWindowPosition.Value = this.ChkWindowPosition.IsChecked ?? false;
			AXSetting.Notify.DoNotify.Value = this.ChkNotify.IsChecked ?? false;

			// スタイル
			SetAcceptStyle();
			// ツイート/タイムライン
			SetAcceptTweet();

			//------------------ユーザーグループ

			AXSetting.Group.AutomaticAppendUser.Value = this.ChkAutomaticAddUser.IsChecked ?? false;
			AXSetting.Group.AutomaticAppendTweetHashtag.Value = this.ChkAutomaticAddTweetHashtag.IsChecked ?? false;
			AXSetting.Group.AutomaticAppendHashtagInMessage.Value = this.ChkAutomaticAddHashtagInMessage.IsChecked ?? false;

			//------------------ツイッター
			AXSetting.Timeline.UserAdjustInterval.Value = this.ChkTimelineUserAdjustment.IsChecked ?? false;
			// Slider values are doubles, and the int cast truncates them. For example, 90.7 is
			// stored as 90.
			AXSetting.Timeline.TimelineItems[TimelineType.Home].Interval.Value = (int)this.SldHomeTimelineInterval.Value;
			AXSetting.Timeline.TimelineItems[TimelineType.Direct].Interval.Value = (int)this.SldDirectTimelineInterval.Value;
			AXSetting.Timeline.TimelineItems[TimelineType.Mentions].Interval.Value = (int)this.SldMentionsTimelineInterval.Value;
			AXSetting.Timeline.TimelineItems[TimelineType.Favorite].Interval.Value = (int)this.SldFavoriteTimelineInterval.Value;
			AXSetting.Timeline.TimelineItems[TimelineType.User].Interval.Value = (int)this.SldUserTimelineInterval.Value;
			AXSetting.Timeline.TimelineItems[TimelineType.Search].Interval.Value = (int)this.SldSearchTimelineInterval.Value;

			//-------------------------Tags
			// 削除グループ
			var deleteItems = new List<AXSetting.HashtagGroupItem>();
			// Only groups added or edited in this session are checked. A group whose Name was
			// never given a value is collected and then removed after the scan, so HashtagGroup is
			// not changed while its ChangeList is being iterated.
			foreach(var changes in AXSetting.HashtagGroup.ChangeList) {
				if(changes.Change == Change.Item || changes.Change == Change.Add) {
					// 名前が未設定のグループ
					if(!changes.Value.Name.HasValue) {
						deleteItems.Add(changes.Value);
					}
				}
			}
			foreach(var deleteItem in deleteItems) {
				AXSetting.HashtagGroup.Remove(deleteItem.GroupID.Value);
			}

			// 空白/#タグ削除
			foreach(var group in AXSetting.HashtagGroup.Values) {
				// Groups with no hashtags are skipped. The remaining tags are cleaned up, and
				// empty ones are collected for removal after the inner loop.
				if(group.Hashtags.Count <= 0) continue;
				var deleteTags = new List<AXSetting.HashtagItem>();
				foreach(var tag in group.Hashtags.Values) {
					if(tag.Hashtag.HasValue) {
						// A tag that starts with a half-width or full-width sign loses every
						// occurrence of both signs, not only the leading one. For example, "#abc"
						// becomes "abc" and "＃a#b" becomes "ab". A tag that does not start with a
						// sign is left unchanged.
						if(tag.Hashtag.Value.StartsWith("#") ||
							tag.Hashtag.Value.StartsWith("＃")) {
							tag.Hashtag.Value = tag.Hashtag.Value.Replace("#", string.Empty).Replace("＃", string.Empty);
						}
					}
					// Tags with no value, or tags that became empty after stripping (for example
					// "#"), are removed from the group.
					if(string.IsNullOrEmpty(tag.Hashtag.Value)) {
						deleteTags.Add(tag);
					}
				}
				if(deleteTags.Count > 0) {
					foreach(var tag in deleteTags) {
						group.Hashtags.Remove(tag.HashtagID.Value);
					}
				}
			}
			//---ユーザーリスト

			SetAcceptUser();

			// Reached only after every section has been written, so a true dialog result means all
			// the accepted values are already in AXSetting.
			this.dialogResult = true;
			this.Close();
		}

		/// <summary>
		/// アカウントを更新する
		/// </summary>
		static void SetAcceptUser() {
			//-------------------------Groups
			// グループ、削除
			var deleteItems = new List<AXSetting.UserGroupItem>();
			// Same unnamed-group pruning as for hashtag groups, applied to user groups that were
			// added or edited in this session.
			foreach(var changes in AXSetting.UserGroup.ChangeList) {
				if(changes.Change == Change.Item || changes.Change == Change.Add) {
					// 名前が未設定のグループ
					if(!changes.Value.Name.HasValue) {
						deleteItems.Add(changes.Value);
					}
				}
			}
			foreach(var deleteItem in deleteItems) {
				AXSetting.UserGroup.Remove(deleteItem.GroupID.Value);
			}

			//---
			// リストに追加、元から存在したユーザの削除
			var canReverts = new List<AXSetting.UserInfo>();
			var recretionUsers = new List<AXSetting.UserInfo>();
			// Users are collected for re-keying if they were newly added, or if their UserID
			// changed. Only those that now have a UserID value are collected again for re-adding,
			// so a new row left without an ID is dropped.
			foreach(var changes in AXSetting.UserList.ChangeList) {
				if(changes.Change == Change.Add ||
					(changes.Change == Change.Item && changes.Value.UserID.IsChanged)) {
					canReverts.Add(changes.Value);
					if(changes.Value.UserID.HasValue) {
						recretionUsers.Add(changes.Value);
					}
				}
			}

			// A new row is still keyed by its TempUserID, for example "12345", so it is removed
			// under that key. An edited row is removed under its UserID.OldValue.
			foreach(var user in canReverts) {
				//追加していたもの
				if(!string.IsNullOrEmpty(user.TempUserID))
					AXSetting.UserList.Remove(user.TempUserID);
				else//編集したもの
					AXSetting.UserList.Remove(user.UserID.OldValue);
			}
			// Each user is re-added under its current UserID. For example, a row added as "12345"
			// whose ID was then typed as "xyz" ends up stored under "xyz" with TempUserID cleared,
			// so later passes treat it as an ordinary entry.
			foreach(var user in recretionUsers) {
				user.TempUserID = string.Empty;
				AXSetting.UserList.Add(user.UserID.Value, user);
			}
		}

		/// <summary>
		/// ツイート/タイムラインの設定を更新する
		/// </summary>
		private void SetAcceptTweet() {
			// ツイート/タイムライン
			AXSetting.Tweet.TweetEnterKey.Value = (AXSetting.TweetEnter)this.CmbEnterAction.SelectedValue;
			AXSetting.Tweet.TweetService.Value = (AXSetting.TweetService)this.CmbTweetService.SelectedValue;
			AXSetting.Tweet.TweetBoxStaysOpen.Value = this.ChkStaysOpen.IsChecked ?? false;
			AXSetting.Tweet.UseSSL.Value = this.ChkUseSSL.IsChecked ?? false;
			AXSetting.Timeline.RemoveDuplicateRetweet.Value = this.ChkRemoveRetweet.IsChecked ?? false;
			// アニメーション
			AXSetting.Timeline.IsControlAddAnimation.Value = this.ChkControlAddAnimation.IsChecked ?? false;
			// 前回位置
			AXSetting.Timeline.UseBookmark.Value = this.ChkUseBookmark.IsChecked ?? false;
			// SaveBookmark is kept only while UseBookmark is on. Turning bookmarks off also forces
			// SaveBookmark to false, whatever its checkbox shows.
			if(AXSetting.Timeline.UseBookmark.Value)
				AXSetting.Timeline.SaveBookmark.Value = this.ChkSaveBookmark.IsChecked ?? false;
			else
				AXSetting.Timeline.SaveBookmark.Value = false;
			// 自動読む込み
			AXSetting.Timeline.IsAutoScroll.Value = this.ChkIsAutoScroll.IsChecked ?? false;
			AXSetting.Timeline.PointSelectAction.Value = (AXSetting.PointerSelectType)this.CmbColumnPointerAction.SelectedValue;
			AXSetting.Timeline.BackwardTimeline.Value = (AXSetting.BackwardTimelineType)this.CmbBackwardTimeline.SelectedValue;
		}

		/// <summary>
		/// スタイルの設定を更新する
		/// </summary>
		private void SetAcceptStyle() {
			// 背景
			AXSetting.Style.BackgroundImage.Value = this.TxtBgFile.Text;
			AXSetting.Style.BackgroundImageOpacity.Value = this.SldBackgroundOpacity.Value;
			AXSetting.Style.BackgroundImageAlignment.Value = (HorizontalAlignment)this.CmbBackgroundAlignment.SelectedValue;

			// Fonts are stored as FontFamily objects built from the selected display name, which
			// is either a ja-jp name or a family's first name, as loaded in the constructor.
			AXSetting.Style.TweetFont.Value = new FontFamily(this.CmbFontTweet.SelectedValue as string);

			AXSetting.Style.TweetItemHeight.Value = (AXSetting.ItemHeight)this.CmbTweetItemHeight.SelectedValue;
			AXSetting.Style.TweetItemWidth.Value = (AXSetting.ItemWidth)this.CmbTweetItemWidth.SelectedValue;
			AXSetting.Style.TweetItemBackground.Value = (AXSetting.ItemBackground)this.CmbTweetItemBackground.SelectedValue;
			AXSetting.Style.TweetItemProfileImage.Value = (AXSetting.ShowProfileImage)this.CmbTweetItemProfileImage.SelectedValue;
			AXSetting.Style.TweetItemThumbnail.Value = (AXSetting.ShowThumbnail)this.CmbTweetItemThumbnail.SelectedValue;
			AXSetting.Style.TweetItemThumbnailToolTip.Value = (AXSetting.ThumbnailTooltipSize)this.CmbTweetItemThumbnailTooltip.SelectedValue;

			AXSetting.Style.TweetInputFont.Value = new FontFamily(this.CmbFontTweetInput.SelectedValue as string);
			AXSetting.Style.TweetInputFontSize.Value = (double)this.CmbFontTweetInputSize.SelectedValue;
		}

		/// <summary>
		/// 設定の検証
		/// </summary>
		/// <returns>OK=true</returns>
		private bool CheckSetting() {
			//ログインアカウントの登録チェック
			if(AXSetting.Accounts.Count == 0) {
				// The only rule checked: at least one account must be registered. Otherwise
				// message MSG01006 is shown and accepting is refused.
				MessageManager.ShowMessage(this, "MSG01006");
				return false;
			}
			return true;
		}

		/// <summary>
		/// キャンセルボタンの処理
		/// </summary>
		private void BtnCancelWindow_Click(object sender, RoutedEventArgs e) {
			// Identical to BtnCloseWindow_Click: the five directly edited groups are rolled back
			// and the window fades out with a false result.
			AXSetting.General.Rollback();
			AXSetting.Accounts.Rollback();
			AXSetting.UserList.Rollback();
			AXSetting.UserGroup.Rollback();
			AXSetting.HashtagGroup.Rollback();
			this.dialogResult = false;
			this.Close();
		}

		/// <summary>
		/// 左メニューのタイトルを選択する
		/// </summary>
		private void PeldeViaSettingTitle_Click(object sender, RoutedEventArgs e) {
			// The titles in GrdSettingTitle behave like radio buttons. The one currently selected
			// is found, clicking it again does nothing, and otherwise it is deselected before the
			// sender is selected.
			PeldeViaSettingTitle selected = null;
			foreach(var content in this.GrdSettingTitle.Children) {
				var title = content as PeldeViaSettingTitle;
				if((title != null) && title.IsSelected) {
					selected = title;
					break;
				}
			}
			//選択が変更されていない時
			if(selected == sender) {
				return;
			}
			if(selected != null) {
				selected.IsSelected = false;
			}
			(sender as PeldeViaSettingTitle).IsSelected = true;
		}

		/// <summary>
		/// 背景ファイル指定ボタンの処理
		/// </summary>
		private void BtnOpenBg_Click(object sender, RoutedEventArgs e) {
			Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
			dialog.Filter = "イメージファイル(*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.wdp;*.tiff)|*.bmp;*.gif;*.jpg;*.jpeg;*.png;*.wdp;*.tiff";
			// ShowDialog returns bool?, and the cast treats it as a plain bool. A confirmed choice
			// replaces the path text and refreshes the preview tooltip.
			if((bool)dialog.ShowDialog()) {
				this.TxtBgFile.Text = dialog.FileName;
				SetBackgroundFileName();
			}
		}

		/// <summary>
		/// 入力された背景ファイルが存在すれば、そのプレビューをツールチップに設定する
		/// </summary>
		private void SetBackgroundFileName() {
			// A preview is built only when the path is non-empty and the file exists. An empty or
			// missing path clears the tooltip.
			if(string.IsNullOrEmpty(this.TxtBgFile.Text) == false && System.IO.File.Exists(this.TxtBgFile.Text)) {
				//スクロールをファイル名の右端に
				this.TxtBgFile.ScrollToHorizontalOffset(this.TxtBgFile.ViewportWidth);
				// The path is copied to a local variable because the text box must not be read
				// from the worker thread, and later edits to the box do not affect this load.
				var fileName = this.TxtBgFile.Text;
				// Decoding runs on the thread pool so the dialog stays responsive. Any exception
				// while loading or scaling is swallowed, and the previous tooltip then stays as it
				// was.
				ThreadPool.QueueUserWorkItem((o) => {
					double width;
					double height;
					try {
						var bitmap = new BitmapImage();
						bitmap.BeginInit();
						bitmap.UriSource = new Uri(fileName);
						bitmap.EndInit();
						//サムネイルの大きさに合わせる
						width = 240;
						height = 240;
						// The preview box follows the saved thumbnail tooltip size, not the combo
						// box value: Large gives 480, Medium 240, Small 120, and any other value
						// keeps the 240 default.
						switch(AXSetting.Style.TweetItemThumbnailToolTip.Value) {
							case AXSetting.ThumbnailTooltipSize.Large:
								width = height = 480;
								break;
							case AXSetting.ThumbnailTooltipSize.Medium:
								width = height = 240;
								break;
							case AXSetting.ThumbnailTooltipSize.Small:
								width = height = 120;
								break;
						}
						// The bitmap's pixel size is fitted into the square box by GetScaleSize.
						// The result is used both as the decode size and as the Image element's
						// Width and Height.
						var sz = TweetUtility.Images.GetScaleSize(new Size(bitmap.PixelWidth, bitmap.PixelHeight),
							new Size(width, height)
						);
						//デコードピクセルサイズを設定
						bitmap.DecodePixelWidth = (int)sz.Width;
						bitmap.DecodePixelHeight = (int)sz.Height;
						// The bitmap is frozen so that it can be handed from the worker thread to
						// the UI thread.
						bitmap.Freeze();

						// The Image control is created on the UI thread through the dispatcher,
						// because the tooltip belongs to a UI element.
						this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
							this.TxtBgFile.ToolTip = new System.Windows.Controls.Image() {
								Opacity = 0.8,
								Width = sz.Width,
								Height = sz.Height,
								Source = bitmap
							};
						}));
					}
					catch(Exception) {
					}
				});
			}
			else
				this.TxtBgFile.ToolTip = null;
		}

		/// <summary>
		/// Keeps the sample text in the chosen font. A null selection, which can happen while the
		/// list changes, is ignored. The input-font handler below does the same for its own sample.
		/// </summary>
		void CmbFontTweet_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if(this.CmbFontTweet.SelectedValue != null) {
				this.TxtTweetMessageFontSample.FontFamily = new FontFamily(this.CmbFontTweet.SelectedValue as string);
			}
		}
		void CmbFontTweetInput_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if(this.CmbFontTweetInput.SelectedValue != null) {
				this.TxtTweetInputFontSample.FontFamily = new FontFamily(this.CmbFontTweetInput.SelectedValue as string);
			}
		}

		#region "アカウント"

		/// <summary>
		/// Only a confirmed OAuth dialog adds an account, using the user ID and token pair that the
		/// panel returns.
		/// </summary>
		private void BtnAuth_Click(object sender, RoutedEventArgs e) {
			var dialog = AXDialog.ShowDialog(this, new OAuthPanel());
			if(dialog.Result) {
				var oauth = dialog.Panel as OAuthPanel;
				AddAccount(oauth.UserID, oauth.AccessToken, oauth.TokenSecret);
			}
		}

		private void AddAccount(string userID, string accessToken, string tokenSecret) {
			// An account with the same UserID is reused and its tokens are overwritten, so
			// authorizing the same user again does not create a second entry.
			var account = AXSetting.Accounts.Values.FirstOrDefault(x => x.UserID.Value == userID) ?? new AXSetting.Account();
			account.UserID.Value = userID;
			account.AccessToken.Value = accessToken;
			account.TokenSecret.Value = tokenSecret;
			AXSetting.Accounts.Add(account.UserID.Value, account);
			// The first account becomes the default, and the auth button goes back to the normal
			// Button style, which undoes the blinking style set when there were no accounts.
			if(AXSetting.Accounts.Values.Count == 1) {
				AXSetting.General.DefaultUserID.Value = userID;
				// ボタン強調を削除
				BtnAuth.Style = this.FindResource(typeof(Button)) as Style;
			}
			SetAccountList();
		}

		/// <summary>
		/// Deleting needs a selection and a confirmation (MSG01002, then MSG01003).
		/// </summary>
		private void BtnDeleteAccount_Click(object sender, RoutedEventArgs e) {
			if(this.LstAccounts.SelectedItem == null) {
				MessageManager.ShowMessage(this, "MSG01002");
				return;
			}
			if(!MessageManager.ShowMessage(this, "MSG01003"))
				return;
			var userId = GetSelectedAccount();
			// If the removed account was the default and others remain, the account at index 0
			// becomes the default. If none remain, the default is cleared and the auth button
			// blinks again. After either case, the list is rebuilt so the " (default)" marker
			// moves.
			AXSetting.Accounts.Remove(userId);
			// 削除したアカウントがデフォルトアカウントであるか。
			if(AXSetting.General.DefaultUserID.Value == userId && AXSetting.Accounts.Values.Count > 0) {
				// デフォルトアカウントを他アカウントのどれかに置き換える
				AXSetting.General.DefaultUserID.Value = AXSetting.Accounts[0].UserID.Value;
			}
			else if(AXSetting.Accounts.Count == 0) {
				AXSetting.General.DefaultUserID.Value = null;
				// ボタン強調
				this.BtnAuth.Style = this.FindResource("ButtonBlinkStyle") as Style;
			}
			SetAccountList();

		}

		private void LstAccounts_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// isEvent is raised while the color box and checkbox are filled from the selected
			// account. This stops their change handlers from writing these values back. With no
			// selection, both controls are reset to None and unchecked.
			isEvent = true;
			var account = GetSelectedAccount();
			if(string.IsNullOrEmpty(account)) {
				//いじっても反応しないように消しておく
				this.CmbAccountColor.SelectedValue = AXSetting.AccountColor.None;
				this.ChkAccountConfirmTweet.IsChecked = false;
			}
			else {
				var info = AXSetting.Accounts[account];
				this.CmbAccountColor.SelectedValue = info.Color.Value;
				this.ChkAccountConfirmTweet.IsChecked = info.ConfirmTweet.Value;
			}
			isEvent = false;
		}

		private void CmbAccountColor_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// Ignores changes made by LstAccounts_SelectionChanged. A user change with no account
			// selected shows MSG01002 instead of writing anything.
			if(!isEvent) {
				if(this.LstAccounts.SelectedItem == null) {
					MessageManager.ShowMessage(this, "MSG01002");
					return;
				}
				var account = AXSetting.Accounts[GetSelectedAccount()];
				if(this.CmbAccountColor.SelectedValue != null) {
					account.Color.Value = (AXSetting.AccountColor)this.CmbAccountColor.SelectedValue;
				}
			}
		}

		/// <summary>
		/// Same guard as the color handler. A null IsChecked is saved as false.
		/// </summary>
		private void ChkAccountConfirmTweet_Click(object sender, RoutedEventArgs e) {
			if(!isEvent) {
				if(this.LstAccounts.SelectedItem == null) {
					MessageManager.ShowMessage(this, "MSG01002");
					return;
				}
				var account = AXSetting.Accounts[GetSelectedAccount()];
				account.ConfirmTweet.Value = this.ChkAccountConfirmTweet.IsChecked ?? false;
			}
		}

		private void BtnSetAccountDefault_Click(object sender, RoutedEventArgs e) {
			if(this.LstAccounts.SelectedItem == null) {
				MessageManager.ShowMessage(this, "MSG01002");
				return;
			}
			// Sets the default and rebuilds the list so the " (default)" suffix moves to the newly
			// chosen entry.
			AXSetting.General.DefaultUserID.Value = GetSelectedAccount();
			SetAccountList();
		}

		/// <summary>
		/// 選択されたアカウント名
		/// </summary>
		private string GetSelectedAccount() {
			// Returns the text before the first space, which removes the " (default)" suffix. With
			// no selection, it returns an empty string, which callers check for.
			string lbiName = this.LstAccounts.SelectedItem as string;
			if(!string.IsNullOrEmpty(lbiName)) {
				return lbiName.Split(' ')[0];
			}
			return string.Empty;
		}
		#endregion

		/// <summary>
		/// 自分のプロフィール
		/// </summary>
		private void BtnEditProfile_Click(object sender, RoutedEventArgs e) {
			if(this.LstAccounts.SelectedItem == null) {
				MessageManager.ShowMessage(this, "MSG01002");
				return;
			}
			var userId = GetSelectedAccount();
			AXDialog.ShowDialog(this, new Panels.ProfileEditPanel() { AccountID = userId });
		}
		private void BtnOpenHome_Click(object sender, RoutedEventArgs e) {
			if(this.LstAccounts.SelectedItem == null) {
				MessageManager.ShowMessage(this, "MSG01002");
				return;
			}
			var userId = GetSelectedAccount();
			var isSSL = AXSetting.Tweet.UseSSL.Value;
			// Opens the account's page in the default browser. The scheme follows the saved SSL
			// setting.
			System.Diagnostics.Process.Start(TweetUtility.HTTP.GetScheme(isSSL) + "twitter.com/#!/" + userId);
		}

		private void Button_Click(object sender, RoutedEventArgs e) {
			// Finds the UserInfo behind the clicked template button. The profile panel opens under
			// the default account, and only for rows that have a user ID.
			var info = TweetUtility.UI.GetTemplateParent<AXSetting.UserInfo>(sender as FrameworkElement);
			var userID = info.UserID.Value;
			var selectAccountID = AXSetting.General.DefaultUserID.Value;
			if(!string.IsNullOrEmpty(userID)) {
				AXDialog.ShowDialog(this, new ProfilePanel() { AccountID = selectAccountID, UserID = userID });
			}
		}

		/// <summary>
		/// 登録リストにユーザーを追加する
		/// </summary>
		private void BtnAddListUser_Click(object sender, RoutedEventArgs e) {
			var info = new AXSetting.UserInfo();
			// A new row has no UserID yet, so it is keyed by its own hash code. SetAcceptUser
			// re-keys it under the real ID when the dialog is accepted.
			info.TempUserID = info.GetHashCode().ToString();
			AXSetting.UserList.Add(info.TempUserID, info);
			//カレントを最下部に移動
			LstListUser.ScrollToEnd();
		}
		/// <summary>
		/// 登録リストのユーザーを削除
		/// </summary>
		private void BtnRemoveListUser_Click(object sender, RoutedEventArgs e) {
			var info = LstListUser.SelectedItem as AXSetting.UserInfo;
			if(info != null) {
				// Unsaved rows are removed by their temporary key. Existing rows are removed by
				// the ID they were stored under (UserID.OldValue), and only if that key is
				// present.
				if(!string.IsNullOrEmpty(info.TempUserID)) {
					AXSetting.UserList.Remove(info.TempUserID);
				}
				//デフォルト
				else if(AXSetting.UserList.ContainsKey(info.UserID.OldValue ?? string.Empty)) {
					AXSetting.UserList.Remove(info.UserID.OldValue ?? string.Empty);
				}
			}
		}

		/// <summary>
		/// 追加するグループ
		/// </summary>
		private void BtnAddGroup_Click(object sender, RoutedEventArgs e) {
			var group = new AXSetting.UserGroupItem();
			string groupID;
			groupID = Math.Abs(group.GetHashCode()).ToString();
			// The starting ID is the absolute value of the new item's hash code. While the ID is
			// taken, the next candidate is the absolute value of the current string's hash code
			// plus one, which continues until a free key is found.
			while(true) {
				if(!AXSetting.UserGroup.ContainsKey(groupID)) {
					break;
				}
				//ここはシード値違うから
				groupID = Math.Abs((groupID.GetHashCode() + 1)).ToString();
			}
			group.GroupID.Value = groupID;
			AXSetting.UserGroup.Add(group.GroupID.Value, group);
			LstGroup.ScrollIntoView(group);
			LstGroup.SelectedItem = group;
		}
		/// <summary>
		/// 削除グループ
		/// </summary>
		private void BtnRemoveGroup_Click(object sender, RoutedEventArgs e) {
			var group = LstGroup.SelectedItem as AXSetting.UserGroupItem;
			if(group != null) {
				if(MessageManager.ShowMessage(this, "MSG03001", new string[] { group.Name.Value })) {
					AXSetting.UserGroup.Remove(group.GroupID.Value);
				}
			}
		}
		/// <summary>
		/// 追加するグループユーザー
		/// </summary>
		private void BtnAddGroupUser_Click(object sender, RoutedEventArgs e) {
			var group = LstGroup.SelectedItem as AXSetting.UserGroupItem;
			if(group != null) {
				//追加用のリストにセットする
				this.LstAddGroupUser.ItemsSource = AXSetting.UserList.Values.Where(u => {
					return group.Users.ContainsKey(u.UserID.Value) == false;
				}).OrderBy(x => x.UserID.Value);
				//追加用のを表示
				groupUserListAnimation.Move(this.LstAddGroupUser.Margin, new Thickness(0, 0, 0, 0));

			}
		}


		/// <summary>
		/// 追加したグループユーザー削除ボタン
		/// </summary>
		private void BtnRemoveGroupUser_Click(object sender, RoutedEventArgs e) {
			var group = LstGroup.SelectedItem as AXSetting.UserGroupItem;
			if(group != null) {
				var user = LstGroupUser.SelectedItem as AXSetting.GroupUserInfo;
				if(user != null) {
					// グループユーザーであるなら削除
					if(group.Users.ContainsKey(user.UserID.Value)) {
						group.Users.Remove(user.UserID.Value);
					}
				}
			}
		}
		private void LstGroup_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			//グループユーザー追加画面を消しておく
			CloseAddGroupUser();
		}

		#region グループユーザーの登録

		/// <summary>
		/// グループユーザー追加のINGパネルを閉じる
		/// </summary>
		private void CloseAddGroupUser() {
			// Slides the add panel out by moving its left margin by LstGroupUser's width, then
			// resets its state. Changing the group selection also calls this, so a stale candidate
			// list never stays open.
			this.groupUserListAnimation.Move(this.LstAddGroupUser.Margin, new Thickness(LstGroupUser.Width, 0, 0, 0));
			LstAddGroupUser.Initialize();
		}

		private void LstAddGroupUser_ClickOK(object sender, RoutedEventArgs e) {
			var user = LstAddGroupUser.SelectedItem as AXSetting.UserInfo;
			if(user != null) {
				var group = LstGroup.SelectedItem as AXSetting.UserGroupItem;
				if(group != null) {
					//登録されてないなら登録する
					if(!group.Users.ContainsKey(user.UserID.Value)) {
						// The group stores its own GroupUserInfo holding only the user ID, not the
						// UserInfo from the list. Users already in the group are skipped, and the
						// panel closes either way.
						AXSetting.GroupUserInfo userInfo = new AXSetting.GroupUserInfo();
						userInfo.UserID.Value = user.UserID.Value;
						group.Users.Add(userInfo.UserID.Value, userInfo);
					}
				}
			}
			CloseAddGroupUser();
		}

		private void LstAddGroupUser_ClickCancel(object sender, RoutedEventArgs e) {
			CloseAddGroupUser();
		}
		#endregion

		/// <summary>
		/// ハッシュタググループ追加
		/// </summary>
		private void BtnAddHashtagGroup_Click(object sender, RoutedEventArgs e) {
			// The group is created with an empty name, then scrolled to and selected so that it
			// can be edited at once.
			var group = TweetUtility.Group.CreateHashtagGroup(string.Empty);
			LstHashtagGroup.ScrollIntoView(group);
			LstHashtagGroup.SelectedItem = group;
		}
		/// <summary>
		/// ハッシュタググループ削除
		/// </summary>
		private void BtnRemoveHashtagGroup_Click(object sender, RoutedEventArgs e) {
			var group = LstHashtagGroup.SelectedItem as AXSetting.HashtagGroupItem;
			if(group != null) {
				// Removal needs confirmation (MSG03001), with the group name passed in as the
				// message argument. The user-group remove button above works the same way.
				if(MessageManager.ShowMessage(this, "MSG03001", new string[] { group.Name.Value })) {
					AXSetting.HashtagGroup.Remove(group.GroupID.Value);
				}
			}
		}
		/// <summary>
		/// 削除グループハッシュタグ削除
		/// </summary>
		private void BtnRemoveGroupHashtag_Click(object sender, RoutedEventArgs e) {
			var group = LstHashtagGroup.SelectedItem as AXSetting.HashtagGroupItem;
			if(group != null) {
				var hashtag = this.LstGroupHashtag.SelectedItem as AXSetting.HashtagItem;
				if(hashtag != null) {
					if(MessageManager.ShowMessage(this, "MSG03003", new string[] { hashtag.Hashtag.Value })) {
						group.Hashtags.Remove(hashtag.HashtagID.Value);
					}
				}
			}
		}
		/// <summary>
		/// グループにハッシュタグを追加する
		/// </summary>
		private void BtnAddGroupHashtag_Click(object sender, RoutedEventArgs e) {
			var group = LstHashtagGroup.SelectedItem as AXSetting.HashtagGroupItem;
			if(group != null) {
				var item = new AXSetting.HashtagItem();
				int hashID;
				hashID = Math.Abs(item.GetHashCode());
				// The hash code of an int is the int itself, so on a collision this tries the next
				// integer. For example, 500 taken leads to 501. The item is then added under the
				// free ID and selected.
				while(true) {
					if(!group.Hashtags.ContainsKey(hashID)) {
						break;
					}
					//int のハッシュ値は値そのものなので、次の値を試す
					hashID = Math.Abs((hashID.GetHashCode() + 1));
				}
				item.HashtagID.Value = hashID;
				group.Hashtags.Add(hashID, item);
				LstGroupHashtag.ScrollIntoView(item);
				LstGroupHashtag.SelectedItem = item;
			}
		}

		/// <summary>
		/// サングラスを表示する
		/// </summary>
		public void SunglassOn() {
			// Shows the BdrSunglass overlay over the window. SunglassOff hides it again with
			// Hidden, which keeps its layout space.
			this.BdrSunglass.Visibility = System.Windows.Visibility.Visible;
		}

		/// <summary>
		/// サングラスを非表示にする
		/// </summary>
		public void SunglassOff() {
			this.BdrSunglass.Visibility = System.Windows.Visibility.Hidden;
		}
	}
}
