using PeldeVia.Panels;
using PeldeVia.Setting;
using PeldeVia.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Windows.Threading;
namespace PeldeVia
{
	public partial class TweetItem : UserControl
	{
		/// <summary>
		/// Which control shows the message: Text is the height-limited label LblTweet, Document is
		/// the document viewer DocTweet.
		/// </summary>
		private enum ShowTweet
		{
			Text,
			Document
		}

		/// <summary>
		/// The list kind passed to SetItem; only SetItem writes it.
		/// </summary>
		internal ListType ListType
		{
			get;
			private set;
		}

		/// <summary>
		/// Changing IsSelected runs IsSelectedChanged, which expands the item through SelectItem or
		/// restores the size chosen by the height setting through UnSelectItem. Defaults to false.
		/// </summary>
		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(TweetItem), new PropertyMetadata(false, TweetItem.IsSelectedChanged));

		/// <summary>
		/// Changing IsReaded runs IsReadedChanged, which animates the read bar and mark in or out.
		/// Defaults to false.
		/// </summary>
		public static readonly DependencyProperty IsReadedProperty = DependencyProperty.Register("IsReaded", typeof(bool), typeof(TweetItem), new PropertyMetadata(false, TweetItem.IsReadedChanged));

		/// <summary>
		/// Widths for the three ItemWidth settings, used at construction and in Style_Changed;
		/// Width is animated between them when the setting changes.
		/// </summary>
		private const double NARROW_WIDTH = 220.0;

		private const double NORMAL_WIDTH = 320.0;

		private const double WIDE_WIDTH = 420.0;

		/// <summary>
		/// Thumbnail box sizes: 64 for the Inline setting and 96 for InlineLarge. 64 is also the
		/// fallback when neither applies.
		/// </summary>
		private const double THUMBNAIL_SIZE_S = 64.0;

		private const double THUMBNAIL_SIZE_L = 96.0;

		/// <summary>
		/// The status shown; null before SetItem and after RemoveItem. Most handlers read it
		/// without a check, so they rely on being called in between.
		/// </summary>
		private TweetStatusItem statusItem;

		/// <summary>
		/// Created on first use and then reused for every MaxHeight move; expandWidthAnimation does
		/// the same for Width.
		/// </summary>
		private MoveAnimation<double> expandAnimation;

		private MoveAnimation<double> expandWidthAnimation;

		/// <summary>
		/// Mode last chosen by SetItemHeight. SetItem uses it to build the first content, while
		/// selection shows the document without changing it.
		/// </summary>
		private TweetItem.ShowTweet showTweet;

		/// <summary>
		/// Maps each URL as written in the message to its resolved location. Null until
		/// SetLineMessage meets the first http or https piece; SetToolTip and UpdateUrlCache read
		/// it without a check and are reached only after such a link was created.
		/// </summary>
		private Dictionary<string, string> urlCache;

		/// <summary>
		/// One record per thumbnail URL found. The layout code resizes only the first entry's
		/// image, and ShowThumbnail starts at most one load per item.
		/// </summary>
		private List<ThumbnailInfo> thumbnailInfo = new List<ThumbnailInfo>();

		/// <summary>
		/// True while the document is laid out at full height through the Expand setting;
		/// SelectItem and the Expand branch skip their grow animation when it is already set.
		/// </summary>
		private bool isExpanded;

		/// <summary>
		/// Set by RemoveItem; background URL work and image callbacks check it and stop, so a
		/// removed item is not updated.
		/// </summary>
		private bool isRemoved;

		private bool isFavorited;

		/// <summary>
		/// Set as soon as a thumbnail load is started, so later URLs in the same message add no
		/// second thumbnail; ChangeThumbnail clears it when the thumbnail is removed.
		/// </summary>
		private bool isShowThumbnail;

		/// <summary>
		/// Collapsed height limit: 75 for the Default height setting, 60 for Tight. It is also the
		/// start value when growing to full height and the height of the box used to scale
		/// thumbnails.
		/// </summary>
		private double baseMaxHeight = 75.0;

		/// <summary>
		/// Number of lines counted in LblTweet at the last arrange of an unselected item, at most
		/// 100.
		/// </summary>
		private int lineCount;

		/// <summary>
		/// Message text with each cached URL replaced by its resolved location; SetToolTip keeps it
		/// current and Grid_MouseLeftButtonUp hands it to the command popup.
		/// </summary>
		private string message;

		/// <summary>
		/// Matches http or https, then one or more dot-separated host labels of word characters or
		/// hyphens, then an optional path; case is ignored here.
		/// </summary>
		private static Regex urlRegex = new Regex("http(s)?://([\\w-]+\\.)+[\\w-]+(/[\\w-./?%&=]*)?", RegexOptions.Compiled | RegexOptions.IgnoreCase);

		private static Regex userIDRegex = new Regex("@([A-Za-z0-9_])+", RegexOptions.Compiled);

		/// <summary>
		/// One or more half- or full-width number signs, then characters up to the first
		/// whitespace, ideographic space, ideographic full stop or comma, ASCII comma or period; in
		/// "#wpf," the match is "#wpf".
		/// </summary>
		private static Regex hashTagRegex = new Regex("(#|＃)+([^ \\f\\n\\r\\t\\v\u3000。、,.])+", RegexOptions.Compiled);

		/// <summary>
		/// Rejects tags that end as a number sign plus one or two digits, such as "#1" or "#12";
		/// "#123" does not match and stays a link.
		/// </summary>
		private static Regex hashTagRejectRegex = new Regex("(#|＃)+([0-9]){1,2}$", RegexOptions.Compiled);

		public bool IsSelected
		{
			get
			{
				return (bool)base.GetValue(TweetItem.IsSelectedProperty);
			}
			set
			{
				base.SetValue(TweetItem.IsSelectedProperty, value);
			}
		}

		public bool IsReaded
		{
			get
			{
				return (bool)base.GetValue(TweetItem.IsReadedProperty);
			}
			set
			{
				base.SetValue(TweetItem.IsReadedProperty, value);
			}
		}

		public TweetStatusItem StatusItem
		{
			get
			{
				return this.statusItem;
			}
		}

		public TweetItem()
		{
			this.InitializeComponent();
			// Runs before any status is set, so it only chooses the mode and height limits;
			// ShowDocument builds nothing while statusItem is null. IsSelected is still false, so
			// the chosen branch applies.
			this.SetItemHeight(false);
			// These static events hold a reference to this item until RemoveItem detaches them.
			AXSetting.Accounts.Changed += new EventHandler<SettingChangedEventArgs>(this.Accounts_Changed);
			AXSetting.Style.Changed += new EventHandler<SettingChangedEventArgs>(this.Style_Changed);
			AXSetting.UserGroup.Changed += new EventHandler<SettingChangedEventArgs>(this.UserGroup_Changed);
			AXSetting.UserList.Changed += new EventHandler<SettingChangedEventArgs>(this.UserList_Changed);
			(base.LayoutTransform as ScaleTransform).ScaleY = 0.0;
			// Preview handler: it runs on the tunneling pass, before the viewer and its parents
			// handle the release.
			this.DocTweet.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(this.DocTweet_MouseLeftButtonUp);
			// Item widths: Narrow 220, Default 320, Wide 420, the same as in Style_Changed.
			switch (AXSetting.Style.TweetItemWidth.Value)
			{
			case AXSetting.ItemWidth.Default:
				this.Width = NORMAL_WIDTH;
				break;
			case AXSetting.ItemWidth.Narrow:
				this.Width = NARROW_WIDTH;
				break;
			case AXSetting.ItemWidth.Wide:
				this.Width = WIDE_WIDTH;
				break;
			}
			this.SetBackground();
		}

		/// <summary>
		/// With text selected in the viewer, opens a search and copy menu for it; Handled stops the
		/// release from bubbling to parent elements. A release without a selection passes through.
		/// </summary>
		private void DocTweet_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (this.DocTweet.Selection != null && !this.DocTweet.Selection.IsEmpty)
			{
				this.DocTweet.ContextMenu = this.CreateDocContextMenu(this.DocTweet);
				this.DocTweet.ContextMenu.IsOpen = true;
				e.Handled = true;
			}
		}

		/// <summary>
		/// The selected text is copied into the search item's Tag now, so later selection changes
		/// don't alter the search; Copy and Select All use the built-in commands on the focused
		/// element.
		/// </summary>
		private ContextMenu CreateDocContextMenu(AXFlowDocumentScrollViewer doc)
		{
			MenuItem searchMenuItem = new MenuItem
			{
				Header = "Search for Google ",
				InputGestureText = "Google検索"
			};
            searchMenuItem.Tag = doc.Selection.Text;
			searchMenuItem.Click += new RoutedEventHandler(this.searchWord_Click);
			MenuItem copyMenuItem = new MenuItem
			{
				Header = "Copy",
				InputGestureText = "コピー"
			};
			copyMenuItem.Command = ApplicationCommands.Copy;
			MenuItem selectAllMenuItem = new MenuItem
			{
				Header = "Select All",
				InputGestureText = "すべて選択"
			};
			selectAllMenuItem.Command = ApplicationCommands.SelectAll;
			return new ContextMenu
			{
				Items = 
				{
					new MenuItem
					{
						// Disabled, non-focusable first entry that serves as the menu title; the
						// other menus in this class open with the same kind of entry.
						Header = "Select Menu",
						IsHitTestVisible = false,
						IsTabStop = false
					},
					searchMenuItem,
					copyMenuItem,
					selectAllMenuItem
				}
			};
		}

		private void searchWord_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
            string selectText = menuItem.Tag as string;
			// The selection is URL-encoded into a Google search query and opened through the
			// shell, which starts the default browser; the main window is then activated again.
			string url = "http://www.google.co.jp/search?gcx=c&ie=UTF-8&q=" + HttpUtility.UrlEncode(selectText);
			Process.Start(url);
			Application.Current.MainWindow.Activate();
            // Turns off text selection in the viewer and resets its cursor after a search.
            DocTweet.IsSelectionEnabled = false;
            DocTweet.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Must run before the item is used: it stores the status that nearly every handler reads,
		/// builds the visible text and applies the color labels.
		/// </summary>
		public void SetItem(TweetStatusItem item, ListType listType)
		{
			this.statusItem = item;
			this.ListType = listType;
			if (!string.IsNullOrEmpty(item.User.ImageURL))
			{
				// For a retweet the large icon shows the retweeted author (ReTweetItem.User), and
				// a half-size, 80% opaque overlay in cell (1,1) of GrdIcon shows the status's own
				// User; with a 48x48 icon the overlay is 24x24.
				if (item.ReTweetItem != null && item.ReTweetItem.User != null)
				{
					Border userImageBorder = new Border();
					userImageBorder.BorderBrush = new SolidColorBrush(Color.FromArgb(250, 40, 60, 80));
					userImageBorder.BorderThickness = new Thickness(1.0);
					userImageBorder.IsHitTestVisible = false;
					userImageBorder.HorizontalAlignment = HorizontalAlignment.Left;
					userImageBorder.VerticalAlignment = VerticalAlignment.Top;
					Grid.SetColumn(userImageBorder, 1);
					Grid.SetRow(userImageBorder, 1);
					Image reTweetImage = new Image();
					reTweetImage.Width = this.ImgProfileIcon.Width / 2.0;
					reTweetImage.Height = this.ImgProfileIcon.Height / 2.0;
					reTweetImage.Stretch = Stretch.UniformToFill;
					reTweetImage.IsHitTestVisible = false;
					reTweetImage.Opacity = 0.8;
					userImageBorder.Child = reTweetImage;
					if (!string.IsNullOrEmpty(item.User.ImageURL))
					{
						Uri userImageUri = new Uri(item.User.ImageURL);
						TweetUtility.Images.GetProfileImage(userImageUri, delegate(ImageSource x)
						{
							reTweetImage.Source = x;
						}, true, true);
					}
					if (!string.IsNullOrEmpty(item.ReTweetItem.User.ImageURL))
					{
						Uri reTweetUserImageUri = new Uri(item.ReTweetItem.User.ImageURL);
						TweetUtility.Images.GetProfileImage(reTweetUserImageUri, delegate(ImageSource x)
						{
							this.ImgProfileIcon.Source = x;
						}, true, true);
					}
					this.GrdIcon.Children.Add(userImageBorder);
				}
				else
				{
					// Plain status: the image URL is first passed through GetProfileImageURL, and
					// the result goes into the main icon.
					Uri userImageUri = new Uri(TweetUtility.Images.GetProfileImageURL(item.User.ImageURL));
					TweetUtility.Images.GetProfileImage(userImageUri, delegate(ImageSource x)
					{
						this.ImgProfileIcon.Source = x;
					}, true, false);
				}
			}
			// Starts as the raw message; SetToolTip later replaces it with the URL-expanded text.
			this.message = item.TweetMessage;
			this.LblTweet.FontFamily = AXSetting.Style.TweetFont.Value;
			ToolTip toolTip = new ToolTip();
			toolTip.Style = (FindResource("TextToolTip") as Style);
			toolTip.Content = item.TweetMessage;
			this.LblTweet.ToolTip = toolTip;
			// Builds the message content for the mode chosen in the constructor, now that
			// statusItem is set.
			this.ShowDocument(this.showTweet);
			// Underscores are doubled because a Label treats a single underscore as an access-key
			// marker. The tooltip is not processed that way and shows the ID unchanged.
			this.LblTweetName.Content = item.User.UserName + " (" + item.User.IdName.Replace("_", "__") + ")";
			this.LblTweetName.ToolTip = "Tweet User:\r\n" + item.User.UserName + " (" + item.User.IdName + ")";
			// Retweet name in parentheses with a trailing comma and line breaks removed; empty
			// when there is no retweet user.
			this.LblReTweetID.Content = ((item.ReTweetItem == null || item.ReTweetItem.User == null) ? string.Empty : ("(" + item.ReTweetItem.User.UserName.Replace("\n", string.Empty).Replace("\r", string.Empty) + "),"));
			// Short form: two-digit year, month and day without padding, 24-hour time. The tooltip
			// uses the culture's full date and short time pattern.
			this.LblTweetDateTime.Content = (item.CreateDate.HasValue ? item.CreateDate.Value.ToString("yy/M/d HH:mm") : string.Empty);
			this.LblTweetDateTime.ToolTip = (item.CreateDate.HasValue ? item.CreateDate.Value.ToString("f") : string.Empty);
			this.LblTitleTweetVia.Content = ((!string.IsNullOrEmpty(item.TweetSource)) ? ", via " : string.Empty);
			this.LblTweetVia.AnchorTag = ((!string.IsNullOrEmpty(item.TweetSource)) ? item.TweetSource : string.Empty);
			// The via text stays hidden until the pointer enters the item; Hidden keeps its space,
			// so hovering doesn't move the layout.
			this.LblTitleTweetVia.Visibility = Visibility.Hidden;
			this.LblTweetVia.Visibility = Visibility.Hidden;
			this.SetAccountColor();
			this.SetGroupColor();
			this.SetUserColor();
			this.isFavorited = this.statusItem.Favorited;
			this.SetFavorite(this.isFavorited);
			// Adds the author to the user list with ID and name when automatic adding is on, the
			// item's account isn't "@Public" or adding isn't limited to home, and the ID isn't
			// listed yet. The settings file is saved at once.
			if (AXSetting.Group.AutomaticAppendUser.Value && (!AXSetting.Group.AutomaticAppendUserOnlyHome.Value || !(item.ExAccount == "@Public")) && !AXSetting.UserList.ContainsKey(item.User.IdName))
			{
				AXSetting.UserInfo userInfo = new AXSetting.UserInfo();
				userInfo.UserID.Value = item.User.IdName;
				userInfo.UserName.Value = item.User.UserName;
				AXSetting.UserList.Add(item.User.IdName, userInfo);
				AXSetting.SaveFile();
			}
		}

		/// <summary>
		/// Shows or hides both favorite marks and records the state BtnFavorite_Click uses to
		/// choose between removing and adding a favorite.
		/// </summary>
		public void SetFavorite(bool favorited)
		{
			this.IcoFavriteMark.Visibility = (favorited ? Visibility.Visible : Visibility.Collapsed);
            this.FavriteMarkBack.Visibility = (favorited ? Visibility.Visible : Visibility.Collapsed);
			this.isFavorited = favorited;
		}

		/// <summary>
		/// Reveals a newly added item. The constructor starts the item's ScaleTransform at ScaleY
		/// 0, so it takes no height. With animation ScaleY grows to 1 over 600 ms; either way the
		/// transform is dropped at the end, so later layout is unscaled.
		/// </summary>
		public void InsertItem(bool isAnimation = true)
		{
			if (isAnimation)
			{
				Storyboard storyboard = new Storyboard();
				DoubleAnimation doubleAnimation = new DoubleAnimation();
				doubleAnimation.From = 0.0;
				doubleAnimation.To = 1.0;
				doubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(600.0));
				Storyboard.SetTarget(doubleAnimation, this);
				Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("(FrameworkElement.LayoutTransform).(ScaleTransform.ScaleY)"));
                storyboard.Completed += (object s, EventArgs e) => { this.LayoutTransform = null; };
				storyboard.Children.Add(doubleAnimation);
				storyboard.Begin();
				return;
			}
			this.LayoutTransform = null;
		}

		/// <summary>
		/// Call when the item leaves the list.
		/// </summary>
		public void RemoveItem()
		{
			// Set first so URL workers and image callbacks still pending see it and stop before
			// touching the control.
			this.isRemoved = true;
			this.LblTweet.Inlines.Clear();
			this.DocTweet.Document = null;
			// Without these removals the static setting events would keep the item alive and call
			// its handlers, which read statusItem after it is nulled below.
			AXSetting.Accounts.Changed -= new EventHandler<SettingChangedEventArgs>(this.Accounts_Changed);
			AXSetting.Style.Changed -= new EventHandler<SettingChangedEventArgs>(this.Style_Changed);
			AXSetting.UserGroup.Changed -= new EventHandler<SettingChangedEventArgs>(this.UserGroup_Changed);
			AXSetting.UserList.Changed -= new EventHandler<SettingChangedEventArgs>(this.UserList_Changed);
			// Unhooks the click handler from each loaded thumbnail; entries whose image never
			// loaded have a null ThumbnailImage.
			this.thumbnailInfo.ForEach(delegate(ThumbnailInfo t)
			{
				if (t.ThumbnailImage != null)
				{
					t.ThumbnailImage.MouseLeftButtonUp -= this.ImgThumbnail_MouseLeftButtonUp;
				}
				t.Clear();
			});
			this.thumbnailInfo.Clear();
			this.statusItem = null;
		}

		/// <summary>
		/// Applies the predicate to the status, collapses the item when it fails and returns the
		/// result; a collapsed item keeps its state and reappears after a later passing filter.
		/// </summary>
		public bool Filter(Func<TweetStatusItem, bool> filter)
		{
			bool flag = filter(this.statusItem);
			this.Visibility = (flag ? Visibility.Visible : Visibility.Collapsed);
			return flag;
		}

		/// <summary>
		/// Auto starts at 48x48 and drops 12 for Tight height and 12 more for Narrow width, so
		/// Tight plus Narrow gives 24x24 and either one alone 36x36. Small is 24, Medium 36, Large
		/// and any other value 48.
		/// </summary>
		private static Size GetProfileImageSize()
		{
			AXSetting.ShowProfileImage value = AXSetting.Style.TweetItemProfileImage.Value;
			if (value == AXSetting.ShowProfileImage.Auto)
			{
				Size result = new Size(48.0, 48.0);
				if (AXSetting.Style.TweetItemHeight.Value == AXSetting.ItemHeight.Tight)
				{
					result.Height -= 12.0;
					result.Width -= 12.0;
				}
				if (AXSetting.Style.TweetItemWidth.Value == AXSetting.ItemWidth.Narrow)
				{
					result.Height -= 12.0;
					result.Width -= 12.0;
				}
				return result;
			}
			if (value != AXSetting.ShowProfileImage.Small)
			{
				if (value != AXSetting.ShowProfileImage.Medium)
				{
					if (value != AXSetting.ShowProfileImage.Large)
					{
						return new Size(48.0, 48.0);
					}
					return new Size(48.0, 48.0);
				}
				else
				{
					return new Size(36.0, 36.0);
				}
			}
			else
			{
				return new Size(24.0, 24.0);
			}
		}

		private void ShowDocument(TweetItem.ShowTweet showTweet)
		{
			switch (showTweet)
			{
			case TweetItem.ShowTweet.Text:
				this.LblTweet.Visibility = Visibility.Visible;
				this.DocTweet.Visibility = Visibility.Collapsed;
				// The label is filled only once, while it is still empty; later calls just switch
				// visibility.
				if (this.LblTweet.Inlines.Count == 0 && this.statusItem != null)
				{
					// A separate document is built at 11 points and its inlines are moved into the
					// label. A LineBreak follows each paragraph, and so each message line,
					// including the last.
					FlowDocument flowDocument = this.ConvertTweetToFlowDocument(this.statusItem.TweetMessage);
					flowDocument.FontSize = 11.0;
					this.LblTweet.Inlines.Clear();
					// ToList snapshots the collections, so moving inlines into the label doesn't
					// alter what the loops enumerate.
					List<Block> blocks = flowDocument.Blocks.ToList<Block>();
					// Every block is a Paragraph, since SetLineMessage adds only paragraphs.
					foreach (Paragraph paragraph in blocks)
					{
						List<Inline> inlines = paragraph.Inlines.ToList<Inline>();
						foreach (Inline item in inlines)
						{
							this.LblTweet.Inlines.Add(item);
						}
						this.LblTweet.Inlines.Add(new LineBreak());
					}
					return;
				}
				break;
			case TweetItem.ShowTweet.Document:
				this.LblTweet.Visibility = Visibility.Collapsed;
				this.DocTweet.Visibility = Visibility.Visible;
				// The viewer gets its own document at 12 points, built once. Building it parses
				// links again, so any URL resolved by then is taken from urlCache instead of being
				// looked up.
				if (this.DocTweet.Document == null && this.statusItem != null)
				{
					FlowDocument flowDocument = this.ConvertTweetToFlowDocument(this.statusItem.TweetMessage);
					flowDocument.FontSize = 12.0;
					this.DocTweet.Document = flowDocument;
					return;
				}
				break;
			default:
				return;
			}
		}

		/// <summary>
		/// Applies the height setting only while not selected: a selected item stays fully open,
		/// and UnSelectItem calls this afterwards. isAnimation decides whether MaxHeight jumps or
		/// is animated.
		/// </summary>
		private void SetItemHeight(bool isAnimation)
		{
			switch (AXSetting.Style.TweetItemHeight.Value)
			{
			case AXSetting.ItemHeight.Default:
				if (!this.IsSelected)
				{
					this.showTweet = TweetItem.ShowTweet.Text;
					this.ShowDocument(TweetItem.ShowTweet.Text);
					// Default: the label is limited to 43 and the item to 75.
					this.LblTweet.MaxHeight = 43.0;
					this.baseMaxHeight = 75.0;
					Size profileImageSize = TweetItem.GetProfileImageSize();
					this.ImgProfileIcon.Width = profileImageSize.Width;
					this.ImgProfileIcon.Height = profileImageSize.Height;
					if (isAnimation)
					{
						// Forces a layout pass so ActualHeight is the current full height, which
						// becomes the animation start; for example, a selected item 140 high
						// shrinks from 140 to 75.
						this.InvalidateMeasure();
						this.UpdateLayout();
						double actualHeight = base.ActualHeight;
						if (this.expandAnimation == null)
						{
							this.expandAnimation = new MoveAnimation<double>(this, FrameworkElement.MaxHeightProperty);
						}
						this.expandAnimation.Move(actualHeight, 75.0);
					}
					else
					{
						base.MaxHeight = 75.0;
					}
					// Fits the first thumbnail into a box 64 (Inline) or 96 (InlineLarge) wide and
					// baseMaxHeight high; other settings keep 64. Column 1 gets the scaled width
					// plus the image's horizontal margins, so a scaled width of 64 with the 2 and
					// 4 margins from SetThumbnail gives 70.
					if (this.thumbnailInfo.Count > 0)
					{
						Image thumbnailImage = this.thumbnailInfo[0].ThumbnailImage;
						double thumbnailWidth = THUMBNAIL_SIZE_S;
						if (AXSetting.Style.TweetItemThumbnail.Value == AXSetting.ShowThumbnail.Inline)
						{
							thumbnailWidth = THUMBNAIL_SIZE_S;
						}
						else
						{
							if (AXSetting.Style.TweetItemThumbnail.Value == AXSetting.ShowThumbnail.InlineLarge)
							{
								thumbnailWidth = THUMBNAIL_SIZE_L;
							}
						}
						if (thumbnailImage != null)
						{
							Size scaleSize = TweetUtility.Images.GetScaleSize(new Size(thumbnailImage.Source.Width, thumbnailImage.Source.Height), new Size(thumbnailWidth, this.baseMaxHeight), null);
							thumbnailImage.MaxWidth = scaleSize.Width;
							thumbnailImage.MaxHeight = scaleSize.Height;
							this.GrdItemBack.ColumnDefinitions[1].Width = new GridLength(scaleSize.Width + thumbnailImage.Margin.Left + thumbnailImage.Margin.Right);
						}
					}
					this.isExpanded = false;
					return;
				}
				break;
			// Expand: the document is shown with no height limit.
			case AXSetting.ItemHeight.Expand:
				if (!this.IsSelected)
				{
					this.showTweet = TweetItem.ShowTweet.Document;
					this.ShowDocument(TweetItem.ShowTweet.Document);
					base.MaxHeight = double.PositiveInfinity;
					Size profileImageSize = TweetItem.GetProfileImageSize();
					this.ImgProfileIcon.Width = profileImageSize.Width;
					this.ImgProfileIcon.Height = profileImageSize.Height;
					// Grows only when not already expanded: the viewer is laid out unbounded to
					// learn the full height, MaxHeight is clamped back to baseMaxHeight and then
					// animated up to that height. Without animation the limit simply stays
					// infinite.
					if (isAnimation && !this.isExpanded)
					{
						this.DocTweet.InvalidateMeasure();
						this.DocTweet.UpdateLayout();
						double actualHeight = base.ActualHeight;
						base.MaxHeight = this.baseMaxHeight;
						if (this.expandAnimation == null)
						{
							this.expandAnimation = new MoveAnimation<double>(this, FrameworkElement.MaxHeightProperty);
						}
						this.expandAnimation.Move(base.MaxHeight, actualHeight);
					}
					if (this.thumbnailInfo.Count > 0)
					{
						// An Auto column lets the thumbnail take its own size.
						this.GrdItemBack.ColumnDefinitions[1].Width = GridLength.Auto;
					}
					this.isExpanded = true;
					return;
				}
				break;
			// Tight: the same steps as Default with a 32 label limit and a 60 item limit; here the
			// thumbnail is checked for null before its size is read.
			case AXSetting.ItemHeight.Tight:
				if (!this.IsSelected)
				{
					this.showTweet = TweetItem.ShowTweet.Text;
					this.ShowDocument(TweetItem.ShowTweet.Text);
					this.LblTweet.MaxHeight = 32.0;
					this.baseMaxHeight = 60.0;
					Size profileImageSize = TweetItem.GetProfileImageSize();
					this.ImgProfileIcon.Width = profileImageSize.Width;
					this.ImgProfileIcon.Height = profileImageSize.Height;
					if (isAnimation)
					{
						this.InvalidateMeasure();
						this.UpdateLayout();
						double actualHeight = base.ActualHeight;
						if (this.expandAnimation == null)
						{
							this.expandAnimation = new MoveAnimation<double>(this, FrameworkElement.MaxHeightProperty);
						}
						this.expandAnimation.Move(actualHeight, 60.0);
					}
					else
					{
						base.MaxHeight = 60.0;
					}
					if (this.thumbnailInfo.Count > 0 && this.thumbnailInfo[0].ThumbnailImage != null)
					{
						Image thumbnailImage = this.thumbnailInfo[0].ThumbnailImage;
						double thumbnailWidth = THUMBNAIL_SIZE_S;
						if (AXSetting.Style.TweetItemThumbnail.Value == AXSetting.ShowThumbnail.Inline)
						{
							thumbnailWidth = THUMBNAIL_SIZE_S;
						}
						else
						{
							if (AXSetting.Style.TweetItemThumbnail.Value == AXSetting.ShowThumbnail.InlineLarge)
							{
								thumbnailWidth = THUMBNAIL_SIZE_L;
							}
						}
						Size scaleSize = TweetUtility.Images.GetScaleSize(new Size(thumbnailImage.Source.Width, thumbnailImage.Source.Height), new Size(thumbnailWidth, this.baseMaxHeight), null);
						thumbnailImage.MaxWidth = scaleSize.Width;
						thumbnailImage.MaxHeight = scaleSize.Height;
						this.GrdItemBack.ColumnDefinitions[1].Width = new GridLength(scaleSize.Width + thumbnailImage.Margin.Left + thumbnailImage.Margin.Right);
					}
					this.isExpanded = false;
					return;
				}
				break;
			default:
				return;
			}
			
		}

		/// <summary>
		/// After each arrange of an unselected item, counts the lines of LblTweet:
		/// GetLineStartPosition moves up to 100 lines forward and reports the number actually moved
		/// into lineCount.
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			Size result = base.ArrangeOverride(arrangeBounds);
			if (!this.IsSelected)
			{
				TextPointer contentStart = this.LblTweet.ContentStart;
				contentStart.GetLineStartPosition(100, out this.lineCount);
			}
			return result;
		}

		/// <summary>
		/// The label brush is the resource "ColorLabel" plus the color's enum name. TryFindResource
		/// returns null for a missing key, which leaves the label unfilled, as do an unknown
		/// account and the None color.
		/// </summary>
		private void SetAccountColor()
		{
			AXSetting.AccountColor accountColor;
			if (AXSetting.Accounts.ContainsKey(this.statusItem.ExAccount))
			{
				accountColor = AXSetting.Accounts[this.statusItem.ExAccount].Color.Value;
			}
			else
			{
				accountColor = AXSetting.AccountColor.None;
			}
			if (accountColor == AXSetting.AccountColor.None)
			{
				this.RctColorLabel.Fill = null;
				return;
			}
			this.RctColorLabel.Fill = (this.TryFindResource("ColorLabel" + accountColor.ToString()) as Brush);
		}

		/// <summary>
		/// Same lookup, keyed by the author's ID in the user list; the None color clears the label.
		/// </summary>
		private void SetUserColor()
		{
			AXSetting.AccountColor ucolor;
			if (AXSetting.UserList.ContainsKey(this.statusItem.User.IdName))
			{
				ucolor = AXSetting.UserList[this.statusItem.User.IdName].Color.Value;
			}
			else
			{
				ucolor = AXSetting.AccountColor.None;
			}
			this.SetUserColorLabel(ucolor);
		}

		/// <summary>
		/// Candidate groups are those with no account or whose account matches the status's account
		/// through Compare. The first candidate listing the author supplies the color, so when
		/// several do, the order of UserGroup.Values decides.
		/// </summary>
		private void SetGroupColor()
		{
			AXSetting.AccountColor gcolor;
			AXSetting.UserGroupItem userGroupItem = AXSetting.UserGroup.Values.Where((AXSetting.UserGroupItem g) => !g.AccountID.HasValue || TweetUtility.Common.Compare(this.statusItem.ExAccount, g.AccountID.Value)).FirstOrDefault((AXSetting.UserGroupItem u) => u.Users.ContainsKey(this.statusItem.User.IdName));
			if (userGroupItem != null)
			{
				gcolor = userGroupItem.Color.Value;
			}
			else
			{
				gcolor = AXSetting.AccountColor.None;
			}
			this.SetGroupColorLabel(gcolor);
		}

		private void SetGroupColorLabel(AXSetting.AccountColor gcolor)
		{
			if (gcolor == AXSetting.AccountColor.None)
			{
				this.RctGroupColorLabel.Fill = null;
				return;
			}
			this.RctGroupColorLabel.Fill = (this.TryFindResource("ColorLabel" + gcolor.ToString()) as Brush);
		}

		private void SetUserColorLabel(AXSetting.AccountColor ucolor)
		{
			if (ucolor == AXSetting.AccountColor.None)
			{
				this.RctUserColorLabel.Fill = null;
				return;
			}
			this.RctUserColorLabel.Fill = (this.TryFindResource("ColorLabel" + ucolor.ToString()) as Brush);
		}

		/// <summary>
		/// The None setting clears the background. Otherwise FindResource looks up
		/// "ColorItemBackground" plus the enum name and throws when no such resource exists.
		/// </summary>
		private void SetBackground()
		{
			if (AXSetting.Style.TweetItemBackground.Value == AXSetting.ItemBackground.None)
			{
				base.Background = null;
				return;
			}
			base.Background = (this.FindResource("ColorItemBackground" + AXSetting.Style.TweetItemBackground.Value.ToString()) as Brush);
		}

		/// <summary>
		/// The hover brush is set only when not selected, so the selected brush is kept; the via
		/// labels appear on every hover.
		/// </summary>
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			if (!this.IsSelected)
			{
				this.GrdItemBack.Background = (this.FindResource("ColorItemBackground_Over") as Brush);
			}
			this.LblTitleTweetVia.Visibility = Visibility.Visible;
			this.LblTweetVia.Visibility = Visibility.Visible;
			base.OnMouseEnter(e);
		}

		/// <summary>
		/// Restores the normal brush unless selected and hides the via labels again.
		/// </summary>
		protected override void OnMouseLeave(MouseEventArgs e)
		{
			if (!this.IsSelected)
			{
				this.GrdItemBack.Background = (this.FindResource("ColorItemBackground") as Brush);
			}
			this.LblTitleTweetVia.Visibility = Visibility.Hidden;
			this.LblTweetVia.Visibility = Visibility.Hidden;
			base.OnMouseLeave(e);
		}

		/// <summary>
		/// Static callback shared by all items; it forwards to the instance's SelectItem or
		/// UnSelectItem according to the new value.
		/// </summary>
		private static void IsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			TweetItem tweetItem = d as TweetItem;
			if (tweetItem != null)
			{
				if (tweetItem.IsSelected)
				{
					tweetItem.SelectItem();
					return;
				}
				tweetItem.UnSelectItem();
			}
		}

		/// <summary>
		/// Read: both marks are made visible and grown from 0 over 500 ms, the bar to width 12 and
		/// the mark to height 24. Unread: both shrink to 0 from their current size and are hidden
		/// when the storyboard completes. The animations hold their final values afterwards.
		/// </summary>
		private static void IsReadedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
            TweetItem tweetItem = d as TweetItem;
            if (tweetItem != null)
            {
                if (tweetItem.IsReaded)
                {
                    tweetItem.RctReadedBar.Visibility = Visibility.Visible;
                    tweetItem.RctReadedMark.Visibility = Visibility.Visible;
                    Storyboard showStoryboard = new Storyboard();
                    DoubleAnimation showBarAnimation = new DoubleAnimation
                    {
                        From = 0.0,
                        To = 12.0,
                        Duration = new Duration(TimeSpan.FromMilliseconds(500.0))
                    };
                    Storyboard.SetTargetProperty(showBarAnimation, new PropertyPath(FrameworkElement.WidthProperty));
                    Storyboard.SetTarget(showBarAnimation, tweetItem.RctReadedBar);
                    DoubleAnimation showMarkAnimation = new DoubleAnimation
                    {
                        From = 0.0,
                        To = 24.0,
                        Duration = new Duration(TimeSpan.FromMilliseconds(500.0))
                    };
                    Storyboard.SetTargetProperty(showMarkAnimation, new PropertyPath(FrameworkElement.HeightProperty));
                    Storyboard.SetTarget(showMarkAnimation, tweetItem.RctReadedMark);
                    showStoryboard.Children.Add(showBarAnimation);
                    showStoryboard.Children.Add(showMarkAnimation);
                    showStoryboard.Begin();
                    return;
                }
                Storyboard hideStoryboard = new Storyboard();
                hideStoryboard.Completed += delegate(object ss, EventArgs se)
                {
                    tweetItem.RctReadedBar.Visibility = Visibility.Hidden;
                    tweetItem.RctReadedMark.Visibility = Visibility.Hidden;
                };
                DoubleAnimation hideBarAnimation = new DoubleAnimation
                {
                    To = 0.0,
                    Duration = new Duration(TimeSpan.FromMilliseconds(500.0))
                };
                Storyboard.SetTargetProperty(hideBarAnimation, new PropertyPath(FrameworkElement.WidthProperty));
                Storyboard.SetTarget(hideBarAnimation, tweetItem.RctReadedBar);
                DoubleAnimation hideMarkAnimation = new DoubleAnimation
                {
                    To = 0.0,
                    Duration = new Duration(TimeSpan.FromMilliseconds(500.0))
                };
                Storyboard.SetTargetProperty(hideMarkAnimation, new PropertyPath(FrameworkElement.HeightProperty));
                Storyboard.SetTarget(hideMarkAnimation, tweetItem.RctReadedMark);
                hideStoryboard.Children.Add(hideBarAnimation);
                hideStoryboard.Children.Add(hideMarkAnimation);
                hideStoryboard.Begin();
            }
		}

		/// <summary>
		/// Starts a new post of "RT @" and the author's ID, followed by the label's current text,
		/// on the status's account with no reply target (0).
		/// </summary>
		private void BtnUnReTweet_Click(object sender, RoutedEventArgs e)
		{
			TweetManager.Current.SetTweetMessage(this.statusItem.ExAccount, "RT @" + this.statusItem.User.IdName + " " + this.LblTweet.Text, 0L);
			this.PopCommand.IsOpen = false;
		}

		/// <summary>
		/// Retweets the wrapped status when this item carries a retweet with a nonzero ID, else
		/// this status itself; for example, retweet item 9 of status 5 sends 5.
		/// </summary>
		private void BtnReTweet_Click(object sender, RoutedEventArgs e)
		{
			long statusID = (this.statusItem.ReTweetItem != null && this.statusItem.ReTweetItem.StatusID != 0L) ? this.statusItem.ReTweetItem.StatusID : this.statusItem.StatusID;
			TweetManager.Current.SetReTweetMessage(this.statusItem.ExAccount, this.LblTweet.Text, statusID);
			this.PopCommand.IsOpen = false;
		}

		/// <summary>
		/// Prefills "@" plus the author's ID and a space, as a reply to this status's ID.
		/// </summary>
		private void BtnReply_Click(object sender, RoutedEventArgs e)
		{
			TweetManager.Current.SetTweetMessage(this.statusItem.ExAccount, "@" + this.statusItem.User.IdName + " ", this.statusItem.StatusID);
			this.PopCommand.IsOpen = false;
		}

		/// <summary>
		/// Prefills a direct message of "D " plus the author's ID, with no reply target.
		/// </summary>
		private void BtnDirect_Click(object sender, RoutedEventArgs e)
		{
			TweetManager.Current.SetTweetMessage(this.statusItem.ExAccount, "D " + this.statusItem.User.IdName + " ", 0L);
			this.PopCommand.IsOpen = false;
		}

		private void BtnFavorite_Click(object sender, RoutedEventArgs e)
		{
			// Items of the "@Public" account act through the default user from the settings. The
			// request is chosen from isFavorited; the marks change only when SetFavorite is
			// called.
			string accountId = (this.statusItem.ExAccount == "@Public") ? AXSetting.General.DefaultUserID.Value : this.statusItem.ExAccount;
			if (this.isFavorited)
			{
				TweetManager.Current.DeleteFavorite(accountId, this.statusItem.StatusID);
			}
			else
			{
				TweetManager.Current.SendFavorite(accountId, this.statusItem.StatusID);
			}
			this.PopCommand.IsOpen = false;
		}

		private void BtnDelete_Click(object sender, RoutedEventArgs e)
		{
			string accountId = (this.statusItem.ExAccount == "@Public") ? AXSetting.General.DefaultUserID.Value : this.statusItem.ExAccount;
			// Only tweets and direct messages can be deleted; for any other item type only the
			// popup closes.
			if (this.statusItem.ExItemType == TweetItemType.Tweet)
			{
				TweetManager.Current.DeleteTweet(accountId, this.statusItem.StatusID);
			}
			else
			{
				if (this.statusItem.ExItemType == TweetItemType.DirectMessage)
				{
					TweetManager.Current.DeleteDirectMessage(accountId, this.statusItem.StatusID);
				}
			}
			this.PopCommand.IsOpen = false;
		}

		private void SelectItem()
		{
			// Shows the full document; showTweet is left unchanged, so UnSelectItem returns to the
			// configured mode.
			this.ShowDocument(TweetItem.ShowTweet.Document);
			base.MaxHeight = double.PositiveInfinity;
			// When not already expanded: lay out unbounded to measure the full height, give an
			// inline thumbnail its full square box (64 or 96) and an Auto column, then clamp
			// MaxHeight to baseMaxHeight and animate it up to the measured height.
			if (!this.isExpanded)
			{
				this.InvalidateMeasure();
				this.UpdateLayout();
				if (this.thumbnailInfo.Count > 0)
				{
					Image thumbnailImage = this.thumbnailInfo[0].ThumbnailImage;
					if (thumbnailImage != null)
					{
						if (AXSetting.Style.TweetItemThumbnail.Value == AXSetting.ShowThumbnail.Inline)
						{
							thumbnailImage.MaxHeight = THUMBNAIL_SIZE_S;
							thumbnailImage.MaxWidth = THUMBNAIL_SIZE_S;
						}
						else
						{
							if (AXSetting.Style.TweetItemThumbnail.Value == AXSetting.ShowThumbnail.InlineLarge)
							{
								thumbnailImage.MaxHeight = THUMBNAIL_SIZE_L;
								thumbnailImage.MaxWidth = THUMBNAIL_SIZE_L;
							}
						}
					}
					this.GrdItemBack.ColumnDefinitions[1].Width = GridLength.Auto;
				}
				double actualHeight = base.ActualHeight;
				base.MaxHeight = this.baseMaxHeight;
				if (this.expandAnimation == null)
				{
					this.expandAnimation = new MoveAnimation<double>(this, FrameworkElement.MaxHeightProperty);
				}
				this.expandAnimation.Move(this.MaxHeight, actualHeight);
			}
			// The selected brush replaces the hover brush.
			this.GrdItemBack.Background = (this.FindResource("ColorItemBackground_Selected") as Brush);
		}

		private void UnSelectItem()
		{
            // IsSelected is already false here, so SetItemHeight applies the setting with
            // animation; the brush then depends on whether the pointer is over the item.
            this.SetItemHeight(true);
			if (base.IsMouseOver)
			{
				this.GrdItemBack.Background = (this.FindResource("ColorItemBackground_Over") as Brush);
				return;
			}
			this.GrdItemBack.Background = (this.FindResource("ColorItemBackground") as Brush);
		}

		/// <summary>
		/// Builds one paragraph per message line after turning CRLF into LF, so "a\r\nb" gives two
		/// paragraphs. An empty line becomes an empty paragraph, and a lone CR is not a break.
		/// </summary>
		private FlowDocument ConvertTweetToFlowDocument(string message)
		{
			FlowDocument flowDocument = new FlowDocument();
            flowDocument.TextAlignment = TextAlignment.Left;
            flowDocument.FontFamily = AXSetting.Style.TweetFont.Value;
            flowDocument.PagePadding = new Thickness(1);
            flowDocument.LineHeight = 12;

			message = message.Replace("\r\n", "\n");
			if (message.Contains("\n"))
			{
				string[] lines = message.Split(new char[]{
					'\n'
				});
				foreach (string line in lines)
				{
					this.SetLineMessage(flowDocument, line);
				}
			}
			else
			{
				this.SetLineMessage(flowDocument, message);
			}
			return flowDocument;
		}

		private void SetLineMessage(FlowDocument doc, string message)
		{
			Paragraph paragraph = new Paragraph();
			paragraph.BreakPageBefore = false;
			paragraph.KeepWithNext = false;
			paragraph.Padding = new Thickness(0.0);
			paragraph.Margin = new Thickness(0.0);
			paragraph.LineHeight = 13.0;
			MatchCollection urlMatches = TweetItem.urlRegex.Matches(message);
			if (urlMatches.Count > 0)
			{
				List<string> urlStrings = TweetUtility.Common.GetMatchStrings(message, urlMatches);
				
				foreach (string text in urlStrings)
				{
					if (text.Length != 0)
					{
						if (text.StartsWith("http://") || text.StartsWith("https://"))
						{
							if (this.urlCache == null)
							{
								this.urlCache = new Dictionary<string, string>();
							}
							Hyperlink hlink = new Hyperlink();
							// A URL already resolved, for instance while the other view's document
							// was built, shows and navigates to its location at once, refreshes
							// the tooltip and is offered for a thumbnail.
							if (this.urlCache.ContainsKey(text))
							{
								hlink.Inlines.Add(new Run(this.urlCache[text]));
								hlink.NavigateUri = new Uri(this.urlCache[text]);
								hlink.ToolTip = this.urlCache[text];
								this.SetToolTip();
								this.ShowThumbnail(text, this.urlCache[text]);
							}
							else
							{
								// Otherwise the link shows and keeps navigating to the URL as
								// written; only its text and tooltip change once the location is
								// known.
								hlink.Inlines.Add(new Run(text));
								hlink.NavigateUri = new Uri(text);
								// Resolution runs on the thread pool with the URL text as state.
								// The first location and its thumbnail URL are posted to the UI
								// thread at Background priority. When no thumbnail came from it,
								// the full location is resolved and posted again if it differs
								// from both the written URL and the first location; isRemoved is
								// checked before each stage.
								ThreadPool.QueueUserWorkItem(delegate(object o)
								{
									Uri url = new Uri(o as string);
									if (this.isRemoved)
									{
										return;
									}
									string httpLocation = TweetUtility.HTTP.GetHttpLocation(url);
									Uri thumbnailUrl = TweetUtility.HTTP.GetThumbnailUrl(httpLocation);
									this.Dispatcher.BeginInvoke(new Action(delegate
									{
										this.UpdateUrlLink(hlink, url, httpLocation, thumbnailUrl);
									}), DispatcherPriority.Background, null);
									// Yields the rest of this thread's time slice before the
									// second lookup.
									Thread.Sleep(0);
									if (this.isRemoved)
									{
										return;
									}
									if (thumbnailUrl == null)
									{
										string httpFullLocation = TweetUtility.HTTP.GetHttpFullLocation(url);
										if (httpFullLocation != url.OriginalString && httpLocation != httpFullLocation)
										{
											thumbnailUrl = TweetUtility.HTTP.GetThumbnailUrl(httpFullLocation);
											this.Dispatcher.BeginInvoke(new Action(delegate
											{
												this.UpdateUrlLink(hlink, url, httpFullLocation, thumbnailUrl);
											}), DispatcherPriority.Background, null);
										}
									}
								}, text);
							}
							// Keeps the link's tooltip open for 200 seconds.
							ToolTipService.SetShowDuration(hlink, 200000);
							hlink.RequestNavigate += new RequestNavigateEventHandler(this.h_RequestNavigate);
							paragraph.Inlines.Add(hlink);
						}
						else
						{
							this.ParseUserID(paragraph, text);
						}
					}
				}
			}
			else
			{
				this.ParseUserID(paragraph, message);
			}
			doc.Blocks.Add(paragraph);
		}

		/// <summary>
		/// Runs on the UI thread for each resolution result; a second result for the same link
		/// overwrites the text, tooltip and cache entry. A thumbnail URL records a ThumbnailInfo
		/// and offers it to ShowThumbnail, which ignores it once a thumbnail is shown.
		/// </summary>
		private void UpdateUrlLink(Hyperlink hlink, Uri url, string location, Uri thumbnail)
		{
			if (this.isRemoved)
			{
				return;
			}
			this.InvalidateMeasure();
			hlink.Inlines.Clear();
			hlink.Inlines.Add(new Run(location));
			hlink.ToolTip = location;
			// The cache key is the URL as written, the same key SetLineMessage checks.
			this.UpdateUrlCache(url, location);
			this.SetToolTip();
			if (thumbnail != null)
			{
				ThumbnailInfo thumbnailInfo = new ThumbnailInfo
				{
					OriginalUrl = url,
					ThumbnailUrl = new UrlInfo
					{
						Original = new Uri(location),
						Current = thumbnail
					}
				};
				this.thumbnailInfo.Add(thumbnailInfo);
				this.ShowThumbnail(thumbnailInfo);
			}
			this.UpdateLayout();
		}

		/// <summary>
		/// Rebuilds from the raw message each time, replacing every cached URL with its location:
		/// with one entry mapping a short URL S to a location L, each S in the message becomes L.
		/// The result is also kept in message for the command popup.
		/// </summary>
		private void SetToolTip()
		{
			ToolTip toolTip = new ToolTip();
			toolTip.Style = (FindResource("TextToolTip") as Style);
			string text = this.statusItem.TweetMessage;
			foreach (KeyValuePair<string, string> item in this.urlCache)
			{
				text = text.Replace(item.Key, item.Value);
			}
			this.message = text;
			toolTip.Content = text;
			this.LblTweet.ToolTip = toolTip;
		}

		/// <summary>
		/// Adds the entry for the URL as written, or overwrites it when present.
		/// </summary>
		private void UpdateUrlCache(Uri uri, string location)
		{
			if (this.urlCache.ContainsKey(uri.OriginalString))
			{
				this.urlCache[uri.OriginalString] = location;
				return;
			}
			this.urlCache.Add(uri.OriginalString, location);
		}

		/// <summary>
		/// Splits on single spaces and handles each word. A word with an at sign yields user links
		/// and plain runs; otherwise a word with a half- or full-width number sign yields hashtag
		/// links and plain runs; anything else is one plain run. A word holding both signs is only
		/// checked for users.
		/// </summary>
		private void ParseUserID(Paragraph p, string line)
		{
			// Empty words stay in the array, so "a  b" gives "a", "" and "b", and both spaces come
			// back through the separators added after each word.
			string[] items = line.Split(new char[]
			{
				' '
			});
			Array.ForEach<string>(items, delegate(string s)
			{
				if (s.Contains("@"))
				{
					MatchCollection userMatches = TweetItem.userIDRegex.Matches(s);
					if (userMatches.Count > 0)
					{
						List<string> userStrings = TweetUtility.Common.GetMatchStrings(s, userMatches);
						foreach (string text in userStrings)
						{
							// Pieces starting with an at sign become links; other pieces from
							// GetMatchStrings are added as plain runs.
							if (text.StartsWith("@"))
							{
								string userID = text.TrimStart(new char[]
								{
									'@'
								});
								// The link's Tag holds the ID without the at sign, which
								// user_Click passes to the user menu.
								Hyperlink hyperlink = new Hyperlink();
								hyperlink.Style = (FindResource("TweetUserLink") as Style);
								hyperlink.Inlines.Add(new Run(text));
								hyperlink.Click += user_Click;
								hyperlink.Tag = userID;
								hyperlink.ToolTip = "User:\r\n" + text;
								p.Inlines.Add(hyperlink);
								// Mentioned users are added with only their ID when automatic
								// adding and adding from messages are both on, the "@Public"
								// home-only rule allows it and the ID isn't listed yet; each
								// addition saves the settings file.
								if (AXSetting.Group.AutomaticAppendUser.Value && AXSetting.Group.AutomaticAppendUserInMessage.Value && (!AXSetting.Group.AutomaticAppendUserOnlyHome.Value || !(this.statusItem.ExAccount == "@Public")) && !AXSetting.UserList.ContainsKey(userID))
								{
									AXSetting.UserInfo userInfo = new AXSetting.UserInfo();
									userInfo.UserID.Value = userID;
									AXSetting.UserList.Add(userID, userInfo);
									AXSetting.SaveFile();
								}
							}
							else
							{
								p.Inlines.Add(new Run(text));
							}
						}
					}
					else
					{
						// A word with an at sign but no valid ID after it, such as "a@" or "@!",
						// stays plain text.
						p.Inlines.Add(new Run(s));
					}
				}
				else if (s.Contains("#") || s.Contains("＃"))
				{
					MatchCollection hashMatches = TweetItem.hashTagRegex.Matches(s);
					if (hashMatches.Count > 0)
					{
						List<string> hashStrings = TweetUtility.Common.GetMatchStrings(s, hashMatches);
						foreach (string text in hashStrings)
						{
							// Tags ending in one or two digits after the number sign stay plain
							// text. The Tag holds the text after the first character, so "##a"
							// stores "#a".
							if ((text.StartsWith("#") || text.StartsWith("＃")) && !TweetItem.hashTagRejectRegex.IsMatch(text))
							{
								string hashtag = text.Substring(1);
								Hyperlink hyperlink = new Hyperlink();
								hyperlink.Style = (FindResource("TweetHashTagLink") as Style);
								hyperlink.Inlines.Add(new Run(text));
								hyperlink.Click += hash_Click;
								hyperlink.Tag = hashtag;
								hyperlink.ToolTip = text;
								p.Inlines.Add(hyperlink);
								// With automatic adding on, new tags go into the group named
								// "Auto", created when missing, unless the tag is already in some
								// group; each addition saves the settings file.
								if (AXSetting.Group.AutomaticAppendHashtagInMessage.Value)
								{
									AXSetting.HashtagGroupItem hashtagGroupItem = AXSetting.HashtagGroup.Values.FirstOrDefault((AXSetting.HashtagGroupItem g) => g.Name.Value == "Auto");
									if (hashtagGroupItem == null)
									{
										hashtagGroupItem = TweetUtility.Group.CreateHashtagGroup("Auto");
									}
									if (!TweetUtility.Group.ExistHashtag(hashtag))
									{
										TweetUtility.Group.AddHashtagItem(hashtag, hashtagGroupItem);
										AXSetting.SaveFile();
									}
								}
							}
							else
							{
								p.Inlines.Add(new Run(text));
							}
						}
					}
					else
					{
						p.Inlines.Add(new Run(s));
					}
				}
				else
				{
					p.Inlines.Add(new Run(s));
				}
                p.Inlines.Add(new Run(" "));
			});
			// Every piece is followed by a space, so the last one is always one too many. A
			// trailing space in line is already kept by the empty last piece.
			p.Inlines.Remove(p.Inlines.LastInline);
		}

		/// <summary>
		/// Used for URLs found in the cache: the thumbnail URL is derived from the location on the
		/// calling thread. Nothing happens once a thumbnail is shown, or when no thumbnail URL can
		/// be derived.
		/// </summary>
		private void ShowThumbnail(string originalUrl, string location)
		{
			if (this.isShowThumbnail)
			{
				return;
			}
			Uri thumbnailUrl = TweetUtility.HTTP.GetThumbnailUrl(location);
			if (thumbnailUrl != null)
			{
				ThumbnailInfo thumbnailInfo = new ThumbnailInfo
				{
					OriginalUrl = new Uri(originalUrl),
					ThumbnailUrl = new UrlInfo
					{
						Original = new Uri(location),
						Current = thumbnailUrl
					}
				};
				this.thumbnailInfo.Add(thumbnailInfo);
				this.ShowThumbnail(thumbnailInfo);
			}
		}

		private void ShowThumbnail(ThumbnailInfo info)
		{
			// The flag is set as soon as loading is requested, not when the image arrives, so only
			// the first candidate per item is loaded.
			if (this.isShowThumbnail || info == null)
			{
				return;
			}
			this.SetThumbnail(info);
			this.isShowThumbnail = true;
		}

		/// <summary>
		/// Loads the picture through the image loader and, in its callback, builds the image and
		/// adds it to the layout. Nothing happens while thumbnails are turned off; ChangeThumbnail
		/// calls this again when they are turned back on.
		/// </summary>
		private void SetThumbnail(ThumbnailInfo thumbnailInfo)
		{
			if (AXSetting.Style.TweetItemThumbnail.Value != AXSetting.ShowThumbnail.None)
			{
				bool isBlockingMode = false;
				bool isReload = false;
				Uri uri = thumbnailInfo.ThumbnailUrl.Current;
				TweetUtility.Images.GetProfileImage(uri, delegate(ImageSource s)
				{
					if (this.isRemoved)
					{
						return;
					}
					BitmapImage bitmapImage = s as BitmapImage;
					// Tooltip picture box: 480 for Large, 240 for Medium, 120 for Small and 240
					// otherwise; the picture is scaled into it.
					double height = 240.0;
					double width = 240.0;
					switch (AXSetting.Style.TweetItemThumbnailToolTip.Value)
					{
					case AXSetting.ThumbnailTooltipSize.Large:
						height = (width = 480.0);
						break;
					case AXSetting.ThumbnailTooltipSize.Medium:
						height = (width = 240.0);
						break;
					case AXSetting.ThumbnailTooltipSize.Small:
						height = (width = 120.0);
						break;
					}
					// The pixel size falls back to the size in device-independent units when the
					// pixel size is 0.
					double pixelWidth = (bitmapImage.PixelWidth > 0) ? bitmapImage.PixelWidth : bitmapImage.Width;
					double pixelHeight = (bitmapImage.PixelHeight > 0) ? bitmapImage.PixelHeight : bitmapImage.Height;
					Size toolTipSize = TweetUtility.Images.GetScaleSize(new Size(pixelWidth, pixelHeight), new Size(width, height), null);
					// The loader sets StreamSource to a MemoryStream whose buffer holds exactly the
					// picture's bytes.
					byte[] buffer = ((MemoryStream)bitmapImage.StreamSource).GetBuffer();
					// Keeps a stream over the same bytes, created with a visible buffer, so
					// saving, viewing and extension detection can later read the whole array
					// through GetBuffer.
					thumbnailInfo.ThumbnailSource = new MemoryStream(buffer, 0, buffer.Length, true, true)
					{
						Position = 0L
					};
					thumbnailInfo.OriginalSize = new Size(pixelWidth, pixelHeight);
					BitmapImage thumbnailBitmap = new BitmapImage();
					thumbnailBitmap.BeginInit();
					thumbnailBitmap.StreamSource = new MemoryStream(((MemoryStream)bitmapImage.StreamSource).GetBuffer());
					// The displayed bitmap is decoded no larger than a 480 box and frozen, so the
					// tooltip and the thumbnail can share it.
					Size decodeSize = TweetUtility.Images.GetScaleSize(new Size(pixelWidth, pixelHeight), new Size(480.0, 480.0), null);
					thumbnailBitmap.DecodePixelHeight = (int)decodeSize.Height;
					thumbnailBitmap.DecodePixelWidth = (int)decodeSize.Width;
					thumbnailBitmap.EndInit();
					thumbnailBitmap.Freeze();
					Image image = new Image();
					image.Name = "ImgThumbnail";
					image.ToolTip = new Image
					{
						Opacity = 0.8,
						Width = toolTipSize.Width,
						Height = toolTipSize.Height,
						Source = thumbnailBitmap
					};
					ToolTipService.SetShowDuration(image, 200000);
					image.Source = thumbnailBitmap;
					image.Margin = new Thickness(2.0, 4.0, 4.0, 4.0);
					// Each image gets its own click handler, which RemoveItem and ChangeThumbnail
					// unhook again.
					image.MouseLeftButtonUp += this.ImgThumbnail_MouseLeftButtonUp;
					image.Cursor = Cursors.Hand;
					// Tag and ThumbnailImage are set after the image is placed; the click handler
					// reads the record back from Tag.
					this.AddThumbnailImage(thumbnailInfo.OriginalSize, image);
					image.Tag = thumbnailInfo;
					thumbnailInfo.ThumbnailImage = image;
				}, isBlockingMode, isReload);
			}
		}

		/// <summary>
		/// Background: the picture sits in a right-aligned grid at most 120 wide across both
		/// columns and rows, under a translucent dark border that ignores hit testing, so clicks
		/// still reach the image. Inline: the image goes in column 1 over two rows, scaled into a
		/// box 64 or 96 wide whose height is the current MaxHeight, or the same square size when
		/// MaxHeight is unlimited; Inline on a collapsed Default item uses 64x75.
		/// </summary>
		private void AddThumbnailImage(Size originalSize, Image thumb)
		{
			if (AXSetting.Style.TweetItemThumbnail.Value == AXSetting.ShowThumbnail.Background)
			{
				Grid grid = new Grid();
				grid.Name = "GrdThumbnail";
				grid.HorizontalAlignment = HorizontalAlignment.Right;
				grid.MaxWidth = 120.0;
				Grid.SetColumnSpan(grid, 2);
				Grid.SetRowSpan(grid, 2);
				Border border = new Border
				{
					Background = new SolidColorBrush(Color.FromArgb(80, 0, 0, 0))
				};
				border.Margin = new Thickness(2.0, 4.0, 4.0, 4.0);
				border.IsHitTestVisible = false;
				grid.Children.Add(thumb);
				grid.Children.Add(border);
				Panel.SetZIndex(grid, 0);
				// Measuring is invalidated before the grid is added and layout is run after, so
				// the new grid is laid out at once.
				this.InvalidateMeasure();
				this.GrdItemBack.Children.Add(grid);
				this.UpdateLayout();
				return;
			}
			if (AXSetting.Style.TweetItemThumbnail.Value == AXSetting.ShowThumbnail.Inline || AXSetting.Style.TweetItemThumbnail.Value == AXSetting.ShowThumbnail.InlineLarge)
			{
				thumb.VerticalAlignment = VerticalAlignment.Center;
				thumb.HorizontalAlignment = HorizontalAlignment.Right;
				double maxWidth = THUMBNAIL_SIZE_S;
				double maxHeight = THUMBNAIL_SIZE_S;
				if (AXSetting.Style.TweetItemThumbnail.Value == AXSetting.ShowThumbnail.Inline)
				{
					maxWidth = THUMBNAIL_SIZE_S;
					maxHeight = ((base.MaxHeight == double.PositiveInfinity) ? THUMBNAIL_SIZE_S : base.MaxHeight);
				}
				else
				{
					if (AXSetting.Style.TweetItemThumbnail.Value == AXSetting.ShowThumbnail.InlineLarge)
					{
						maxWidth = THUMBNAIL_SIZE_L;
						maxHeight = ((base.MaxHeight == double.PositiveInfinity) ? THUMBNAIL_SIZE_L : base.MaxHeight);
					}
				}
				Size scaleSize = TweetUtility.Images.GetScaleSize(originalSize, new Size(maxWidth, maxHeight), null);
				thumb.MaxWidth = scaleSize.Width;
				thumb.MaxHeight = scaleSize.Height;
				Grid.SetColumn(thumb, 1);
				Grid.SetRowSpan(thumb, 2);
				this.GrdItemBack.Children.Add(thumb);
			}
		}

		/// <summary>
		/// Opens the hashtag menu at the link, with the tag in the menu's Tag; Handled stops the
		/// click from reaching parent elements.
		/// </summary>
		private void hash_Click(object sender, RoutedEventArgs e)
		{
			Hyperlink hyperlink = sender as Hyperlink;
			string hashtag = hyperlink.Tag as string;
			hyperlink.ContextMenu = this.CreateHashContextMenu(hashtag);
			hyperlink.ContextMenu.Tag = hashtag;
			hyperlink.ContextMenu.IsOpen = true;
			e.Handled = true;
		}

		/// <summary>
		/// Add Group lists New Group plus each group that doesn't hold the tag yet, looked up by
		/// the tag's string hash code. New Group is always present, so the submenu is always added.
		/// </summary>
		private ContextMenu CreateHashContextMenu(string hashTag)
		{
			MenuItem searchMenuItem = new MenuItem
			{
				Header = "Search",
				InputGestureText = "検索する",
				Icon = TweetUtility.UI.GetIcon("IcoSearch")
			};
			searchMenuItem.Click += new RoutedEventHandler(this.searchTimeline_Click);
			MenuItem tweetMenuItem = new MenuItem
			{
				Header = "Tweet",
				InputGestureText = "つぶやく"
			};
			tweetMenuItem.Click += new RoutedEventHandler(this.tweetMenu_Click);
			MenuItem addGroupMenuItem = new MenuItem
			{
				Header = "Add Group",
				InputGestureText = "グループに追加"
			};
			MenuItem newGroupMenuItem = new MenuItem
			{
				Header = "New Group",
				InputGestureText = "新規作成"
			};
			newGroupMenuItem.Click += new RoutedEventHandler(this.createHashtagGroupItem_Click);
			addGroupMenuItem.Items.Add(newGroupMenuItem);
			foreach (AXSetting.HashtagGroupItem hashtagGroupItem in AXSetting.HashtagGroup.Values)
			{
				if (!hashtagGroupItem.Hashtags.ContainsKey(hashTag.GetHashCode()))
				{
					MenuItem groupMenuItem = new MenuItem
					{
						Header = hashtagGroupItem.Name.Value
					};
					groupMenuItem.Tag = hashtagGroupItem;
					groupMenuItem.Click += new RoutedEventHandler(this.hashtagGroupItem_Click);
					addGroupMenuItem.Items.Add(groupMenuItem);
				}
			}
			ContextMenu contextMenu = new ContextMenu();
			contextMenu.Items.Add(new MenuItem
			{
				Header = "Hashtag Menu",
				IsHitTestVisible = false,
				IsTabStop = false
			});
			contextMenu.Items.Add(searchMenuItem);
			contextMenu.Items.Add(tweetMenuItem);
			if (addGroupMenuItem != null && addGroupMenuItem.HasItems)
			{
				contextMenu.Items.Add(addGroupMenuItem);
			}
			return contextMenu;
		}

		/// <summary>
		/// Opens the create-group dialog modally; on success the tag is added to the new group and
		/// the settings are saved. The handler sits on a submenu item, so the tag is two Parent
		/// steps up, on the context menu.
		/// </summary>
		private void createHashtagGroupItem_Click(object sender, RoutedEventArgs e)
		{
			Window parent = TweetUtility.UI.GetParent<Window>(this);
			AXDialog dialog = AXDialog.ShowDialog(parent, new CreateGroupPanel
			{
				Type = CreateGroupPanel.GroupType.Hashtag
			});
			if (dialog.Result)
			{
				MenuItem menuItem = (MenuItem)sender;
				string hashtag = ((menuItem.Parent as MenuItem).Parent as ContextMenu).Tag as string;
				AXSetting.HashtagGroupItem hashtagGroup = (AXSetting.HashtagGroupItem)((CreateGroupPanel)dialog.Panel).GroupItem;
				TweetUtility.Group.AddHashtagItem(hashtag, hashtagGroup);
				AXSetting.SaveFile();
			}
		}

		private void tweetMenu_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			string hashtag = (menuItem.Parent as ContextMenu).Tag as string;
			string accountId = (this.statusItem.ExAccount == "@Public") ? AXSetting.General.DefaultUserID.Value : this.statusItem.ExAccount;
			TweetManager.Current.SetTweetMessage(accountId, "#" + hashtag, 0L);
		}

		/// <summary>
		/// Opens a new search list for the tag as a word condition.
		/// </summary>
		private void searchTimeline_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			string hashtag = (menuItem.Parent as ContextMenu).Tag as string;
			PeldeViaWindow.CreateSearchList(null, "#" + hashtag, AXSetting.ConditionType.Word);
		}

		/// <summary>
		/// Saves only when AddHashtagItem reports that the tag was added.
		/// </summary>
		private void hashtagGroupItem_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			string hashtag = ((menuItem.Parent as MenuItem).Parent as ContextMenu).Tag as string;
			AXSetting.HashtagGroupItem hashtagGroupItem = (AXSetting.HashtagGroupItem)menuItem.Tag;
			if (TweetUtility.Group.AddHashtagItem(hashtag, hashtagGroupItem))
			{
				AXSetting.SaveFile();
			}
		}

		/// <summary>
		/// Opens the user menu for the status's author when the name label is clicked.
		/// </summary>
		private void LblTweetName_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			Label label = sender as Label;
			string userID = this.statusItem.User.IdName;
			label.ContextMenu = this.CreateUserContextMenu(userID);
			label.ContextMenu.Tag = userID;
			label.ContextMenu.IsOpen = true;
			e.Handled = true;
		}

		/// <summary>
		/// Opens the user menu for a mention link, using the ID stored in its Tag.
		/// </summary>
		private void user_Click(object sender, RoutedEventArgs e)
		{
			Hyperlink hyperlink = sender as Hyperlink;
			string userID = hyperlink.Tag as string;
			hyperlink.ContextMenu = this.CreateUserContextMenu(userID);
			hyperlink.ContextMenu.Tag = userID;
			hyperlink.ContextMenu.IsOpen = true;
			e.Handled = true;
		}

		/// <summary>
		/// Same pattern as the hashtag menu: the items read the user ID from the menu's Tag, and
		/// Add Group lists New Group plus each group whose Users lacks this ID, so it is always
		/// added.
		/// </summary>
		private ContextMenu CreateUserContextMenu(string userID)
		{
			MenuItem profileMenuItem = new MenuItem
			{
				Header = "Show Profile",
				InputGestureText = "プロフィール表示",
				Icon = TweetUtility.UI.GetIcon("IcoProfile")
			};
			profileMenuItem.Click += new RoutedEventHandler(this.showUserProfile_Click);
			MenuItem timelineMenuItem = new MenuItem
			{
				Header = "Show Timeline",
				InputGestureText = "タイムライン表示"
			};
			timelineMenuItem.Click += new RoutedEventHandler(this.showTimeline_Click);
			MenuItem followMenuItem = new MenuItem
			{
				Header = "Follow",
				InputGestureText = "フォローする"
			};
			followMenuItem.Click += new RoutedEventHandler(this.follow_Click);
			MenuItem unfollowMenuItem = new MenuItem
			{
				Header = "UnFollow",
				InputGestureText = "フォロー解除する"
			};
			unfollowMenuItem.Click += new RoutedEventHandler(this.unfollow_Click);
			MenuItem blockMenuItem = new MenuItem
			{
				Header = "Block User",
				InputGestureText = "ブロックする"
			};
			blockMenuItem.Click += new RoutedEventHandler(this.block_Click);
			MenuItem unblockMenuItem = new MenuItem
			{
				Header = "Unblock User",
				InputGestureText = "ブロック解除する"
			};
			unblockMenuItem.Click += new RoutedEventHandler(this.unblock_Click);
			MenuItem userHomeMenuItem = new MenuItem
			{
				Header = "OpenUserHome",
				InputGestureText = "ホーム画面を開く",
				Icon = TweetUtility.UI.GetIcon("IcoWeb")
			};
			userHomeMenuItem.Click += new RoutedEventHandler(this.showUserHome_Click);
			MenuItem addGroupMenuItem = new MenuItem
			{
				Header = "Add Group",
				InputGestureText = "グループに追加"
			};
			MenuItem newGroupMenuItem = new MenuItem
			{
				Header = "New Group",
				InputGestureText = "新規作成"
			};
			newGroupMenuItem.Click += new RoutedEventHandler(this.createUserGroupItem_Click);
			addGroupMenuItem.Items.Add(newGroupMenuItem);
			foreach (AXSetting.UserGroupItem userGroupItem in AXSetting.UserGroup.Values)
			{
				if (!userGroupItem.Users.ContainsKey(userID))
				{
					MenuItem groupMenuItem = new MenuItem
					{
						Header = userGroupItem.Name.Value
					};
					groupMenuItem.Tag = userGroupItem;
					groupMenuItem.Click += new RoutedEventHandler(this.groupItem_Click);
					addGroupMenuItem.Items.Add(groupMenuItem);
				}
			}
			ContextMenu contextMenu = new ContextMenu();
			contextMenu.Items.Add(new MenuItem
			{
				Header = "User Menu",
				IsHitTestVisible = false,
				IsTabStop = false
			});
			contextMenu.Items.Add(profileMenuItem);
			contextMenu.Items.Add(timelineMenuItem);
			contextMenu.Items.Add(followMenuItem);
			contextMenu.Items.Add(unfollowMenuItem);
			contextMenu.Items.Add(blockMenuItem);
			contextMenu.Items.Add(unblockMenuItem);
			contextMenu.Items.Add(userHomeMenuItem);
			if (addGroupMenuItem != null && addGroupMenuItem.Items.Count > 0)
			{
				contextMenu.Items.Add(addGroupMenuItem);
			}
			return contextMenu;
		}

		/// <summary>
		/// On success the user joins the new group; the current status goes along to AddGroupUser
		/// even when the ID came from a mention rather than the author.
		/// </summary>
		private void createUserGroupItem_Click(object sender, RoutedEventArgs e)
		{
			Window parent = TweetUtility.UI.GetParent<Window>(this);
			AXDialog dialog = AXDialog.ShowDialog(parent, new CreateGroupPanel
			{
				Type = CreateGroupPanel.GroupType.User
			});
			if (dialog.Result)
			{
				MenuItem menuItem = (MenuItem)sender;
				string userId = ((menuItem.Parent as MenuItem).Parent as ContextMenu).Tag as string;
				AXSetting.UserGroupItem userGroup = (AXSetting.UserGroupItem)((CreateGroupPanel)dialog.Panel).GroupItem;
				TweetUtility.Group.AddGroupUser(userId, this.statusItem, userGroup);
				AXSetting.SaveFile();
			}
		}

		/// <summary>
		/// Saves only when AddGroupUser reports a change.
		/// </summary>
		private void groupItem_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			string userID = ((menuItem.Parent as MenuItem).Parent as ContextMenu).Tag as string;
			AXSetting.UserGroupItem userGroupItem = (AXSetting.UserGroupItem)menuItem.Tag;
			if (TweetUtility.Group.AddGroupUser(userID, this.statusItem, userGroupItem))
			{
				AXSetting.SaveFile();
			}
		}

		/// <summary>
		/// For the author the dialog also gets the already loaded User object; for any other ID it
		/// gets only the account and user IDs.
		/// </summary>
		private void showUserProfile_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			string userID = (menuItem.Parent as ContextMenu).Tag as string;
			string accountID = (this.statusItem.ExAccount == "@Public") ? AXSetting.General.DefaultUserID.Value : this.statusItem.ExAccount;
			if (userID == this.statusItem.User.IdName)
			{
				Window parent = TweetUtility.UI.GetParent<Window>(this);
				AXDialog.ShowDialog(parent, new ProfilePanel
				{
					UserItem = this.statusItem.User,
					AccountID = accountID,
					UserID = userID
				});
				return;
			}
			Window parent2 = TweetUtility.UI.GetParent<Window>(this);
			AXDialog.ShowDialog(parent2, new ProfilePanel
			{
				AccountID = accountID,
				UserID = userID
			});
		}

		/// <summary>
		/// Opens the user's web page in the browser, with the scheme chosen by the SSL setting.
		/// </summary>
		private void showUserHome_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			string userID = (menuItem.Parent as ContextMenu).Tag as string;
			bool isSecure = AXSetting.Tweet.UseSSL.Value;
			Process.Start(TweetUtility.HTTP.GetScheme(isSecure) + "twitter.com/#!/" + userID);
		}

		private void unfollow_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			string userID = (menuItem.Parent as ContextMenu).Tag as string;
			string accountId = (this.statusItem.ExAccount == "@Public") ? AXSetting.General.DefaultUserID.Value : this.statusItem.ExAccount;
			TweetManager.Current.UnFollowUser(accountId, userID, null);
		}

		private void follow_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			string userID = (menuItem.Parent as ContextMenu).Tag as string;
			string accountId = (this.statusItem.ExAccount == "@Public") ? AXSetting.General.DefaultUserID.Value : this.statusItem.ExAccount;
			TweetManager.Current.FollowUser(accountId, userID, null);
		}

		private void unblock_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			string userID = (menuItem.Parent as ContextMenu).Tag as string;
			string accountId = (this.statusItem.ExAccount == "@Public") ? AXSetting.General.DefaultUserID.Value : this.statusItem.ExAccount;
			TweetManager.Current.UnBlockUser(accountId, userID, null);
		}

		private void block_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			string userID = (menuItem.Parent as ContextMenu).Tag as string;
			string accountId = (this.statusItem.ExAccount == "@Public") ? AXSetting.General.DefaultUserID.Value : this.statusItem.ExAccount;
			TweetManager.Current.BlockUser(accountId, userID, null);
		}

		/// <summary>
		/// Opens a timeline list for the user on the chosen account.
		/// </summary>
		private void showTimeline_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			string userID = (menuItem.Parent as ContextMenu).Tag as string;
			string accountID = (this.statusItem.ExAccount == "@Public") ? AXSetting.General.DefaultUserID.Value : this.statusItem.ExAccount;
			PeldeViaWindow.CreateUserList(userID, accountID);
		}

		/// <summary>
		/// Opens the thumbnail menu, with the ThumbnailInfo from the image's Tag as the menu's Tag.
		/// </summary>
		private void ImgThumbnail_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			Image image = sender as Image;
			ThumbnailInfo thumbnailInfo = (ThumbnailInfo)image.Tag;
			image.ContextMenu = this.CreateThumbnailContextMenu();
			image.ContextMenu.Tag = thumbnailInfo;
			image.ContextMenu.IsOpen = true;
			e.Handled = true;
		}

		/// <summary>
		/// Menu for a thumbnail with view, save, open-location and copy-location items; each item
		/// reads the record from the menu's Tag.
		/// </summary>
		private ContextMenu CreateThumbnailContextMenu()
		{
			MenuItem showMenuItem = new MenuItem
			{
				Header = "Show Picture",
				InputGestureText = "画像表示",
				Icon = TweetUtility.UI.GetIcon("IcoPicture")
			};
			showMenuItem.Click += new RoutedEventHandler(this.showImage_Click);
			MenuItem saveMenuItem = new MenuItem
			{
				Header = "Save As",
				InputGestureText = "画像を保存",
				Icon = TweetUtility.UI.GetIcon("IcoSave")
			};
			saveMenuItem.Click += new RoutedEventHandler(this.saveImage_Click);
			MenuItem openURLMenuItem = new MenuItem
			{
				Header = "Open URL",
				InputGestureText = "URLを開く",
				Icon = TweetUtility.UI.GetIcon("IcoWeb")
			};
			openURLMenuItem.Click += new RoutedEventHandler(this.openURL_Click);
			MenuItem copyURLMenuItem = new MenuItem
			{
				Header = "Copy URL",
				InputGestureText = "URLをコピー"
			};
			copyURLMenuItem.Click += new RoutedEventHandler(this.copyURL_Click);
			return new ContextMenu
			{
				Items = 
				{
					new MenuItem
					{
						Header = "Thumbnail Menu",
						IsHitTestVisible = false,
						IsTabStop = false
					},
					showMenuItem,
					saveMenuItem,
					openURLMenuItem,
					copyURLMenuItem
				}
			};
		}

		/// <summary>
		/// Copies the resolved location. It is looked up in urlCache by its absolute form, which
		/// can differ from the stored string (a bare host gains a trailing slash); on a miss the
		/// absolute form itself is copied.
		/// </summary>
		private void copyURL_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			ThumbnailInfo thumbnailInfo = (menuItem.Parent as ContextMenu).Tag as ThumbnailInfo;
			Uri original = thumbnailInfo.ThumbnailUrl.Original;
			if (this.urlCache.ContainsKey(original.AbsoluteUri))
			{
				Clipboard.SetText(this.urlCache[original.AbsoluteUri]);
				return;
			}
			Clipboard.SetText(original.AbsoluteUri);
		}

		/// <summary>
		/// Saves the kept bytes under the name from GetImageFileName.
		/// </summary>
		private void saveImage_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			ThumbnailInfo thumbnailInfo = (menuItem.Parent as ContextMenu).Tag as ThumbnailInfo;
			string imageFileName = this.GetImageFileName(thumbnailInfo);
			TweetUtility.Images.SaveImage(imageFileName, thumbnailInfo.ThumbnailSource);
		}

		/// <summary>
		/// The name is the last path segment of the thumbnail URL. Without an extension,
		/// GetHttpLocation is asked for the URL's location and that name is used if it has one;
		/// otherwise the bytes are decoded and the codec's extension appended, so "abc" decoded as
		/// PNG becomes "abc.png". A path ending in a slash gives just the extension.
		/// </summary>
		private string GetImageFileName(ThumbnailInfo info)
		{
			Uri uri = info.ThumbnailUrl.Current;
			string fileName = System.IO.Path.GetFileName(uri.AbsolutePath);
			if (string.IsNullOrEmpty(System.IO.Path.GetExtension(uri.AbsolutePath)))
			{
				string httpLocation = TweetUtility.HTTP.GetHttpLocation(uri);
				Uri locationUri = new Uri(httpLocation);
				if (!string.IsNullOrEmpty(System.IO.Path.GetExtension(locationUri.AbsolutePath)))
				{
					fileName = System.IO.Path.GetFileName(locationUri.AbsolutePath);
				}
				else
				{
					// Rewinding doesn't affect the stream below, since GetBuffer returns the whole
					// array whatever the position.
					info.ThumbnailSource.Seek(0L, SeekOrigin.Begin);
					using (MemoryStream memoryStream = new MemoryStream(info.ThumbnailSource.GetBuffer()))
					{
						// FileExtensions is a comma-separated list; the common formats are reduced
						// to one fixed extension, and any other codec uses its first entry.
						BitmapDecoder bitmapDecoder = BitmapDecoder.Create(memoryStream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
						string extension = bitmapDecoder.CodecInfo.FileExtensions.ToLower();
						if (extension.Contains(".jpg"))
						{
							extension = ".jpg";
						}
						else
						{
							if (extension.Contains(".png"))
							{
								extension = ".png";
							}
							else
							{
								if (extension.Contains(".tif"))
								{
									extension = ".tif";
								}
								else
								{
									if (extension.Contains(".gif"))
									{
										extension = ".gif";
									}
									else
									{
										extension = extension.Split(new char[]
										{
											','
										})[0];
									}
								}
							}
						}
						fileName += extension;
					}
				}
			}
			return fileName;
		}

		/// <summary>
		/// Opens the resolved location only for http and https, then brings the main window back to
		/// the front.
		/// </summary>
		private void openURL_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			ThumbnailInfo thumbnailInfo = (menuItem.Parent as ContextMenu).Tag as ThumbnailInfo;
			Uri original = thumbnailInfo.ThumbnailUrl.Original;
			if (original.Scheme != Uri.UriSchemeHttp && original.Scheme != Uri.UriSchemeHttps)
			{
				return;
			}
			Process.Start(original.AbsoluteUri);
			Application.Current.MainWindow.Activate();
		}

		/// <summary>
		/// Decodes the kept bytes at full size, freezes the bitmap and shows it in the picture
		/// viewer dialog with the derived file name.
		/// </summary>
		private void showImage_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			ThumbnailInfo info = (menuItem.Parent as ContextMenu).Tag as ThumbnailInfo;
			Window parent = TweetUtility.UI.GetParent<Window>(this);
			string imageFileName = this.GetImageFileName(info);
			BitmapImage bitmapImage = new BitmapImage();
			bitmapImage.BeginInit();
			info.ThumbnailSource.Seek(0L, SeekOrigin.Begin);
			bitmapImage.StreamSource = new MemoryStream(info.ThumbnailSource.GetBuffer());
			bitmapImage.EndInit();
			bitmapImage.Freeze();
			AXDialog.ShowDialog(parent, new PictureViewerPanel
			{
				Picture = bitmapImage,
				FileName = imageFileName
			});
		}

		/// <summary>
		/// Opens the link's NavigateUri in the browser, which is either the URL as written or a
		/// cached location; other schemes are ignored.
		/// </summary>
		private void h_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			Hyperlink hyperlink = sender as Hyperlink;
			Uri navigateUri = hyperlink.NavigateUri;
			if (navigateUri.Scheme != Uri.UriSchemeHttp && navigateUri.Scheme != Uri.UriSchemeHttps)
			{
				return;
			}
			Process.Start(navigateUri.AbsoluteUri);
			Application.Current.MainWindow.Activate();
		}

		/// <summary>
		/// Opens the command popup with a new panel each time, passing the status, the URL-expanded
		/// message and the favorite state; each button handler closes the popup. A click while it
		/// is open does nothing.
		/// </summary>
		private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (!this.PopCommand.IsOpen)
			{
				TweetItemCommand tweetItemCommand = new TweetItemCommand();
				tweetItemCommand.StatusItem = this.statusItem;
				tweetItemCommand.Message = this.message;
				tweetItemCommand.IsFavorited = this.isFavorited;
				tweetItemCommand.BtnReply.Click += this.BtnReply_Click;
				tweetItemCommand.BtnReTweet.Click += this.BtnReTweet_Click;
				tweetItemCommand.BtnUnReTweet.Click += this.BtnUnReTweet_Click;
				tweetItemCommand.BtnDirect.Click += this.BtnDirect_Click;
				tweetItemCommand.BtnFavorite.Click += this.BtnFavorite_Click;
				tweetItemCommand.BtnDelete.Click += this.BtnDelete_Click;
				this.PopCommand.Child = tweetItemCommand;
				this.PopCommand.IsOpen = true;
				e.Handled = true;
			}
		}

		private void Style_Changed(object sender, SettingChangedEventArgs e)
		{
			// Each block reacts only to a style value marked as changed.
			if (AXSetting.Style.TweetFont.IsChanged)
			{
				this.LblTweet.FontFamily = AXSetting.Style.TweetFont.Value;
				// The document exists only once it has been shown. Once built it takes the new font
				// too, whether the item is selected or only expanded.
				if (this.DocTweet.Document != null)
				{
					this.DocTweet.Document.FontFamily = AXSetting.Style.TweetFont.Value;
				}
			}
			// Re-applies the height with animation; a selected item ignores it until it is
			// unselected.
			if (AXSetting.Style.TweetItemHeight.IsChanged)
			{
				this.SetItemHeight(true);
			}
			// Animates Width from its current value to 220, 320 or 420 and resizes the profile
			// icon, since the Auto size depends on the Narrow width.
			if (AXSetting.Style.TweetItemWidth.IsChanged)
			{
				if (this.expandWidthAnimation == null)
				{
					this.expandWidthAnimation = new MoveAnimation<double>(this, FrameworkElement.WidthProperty);
				}
				double newWidth = NORMAL_WIDTH;
				switch (AXSetting.Style.TweetItemWidth.Value)
				{
				case AXSetting.ItemWidth.Default:
					newWidth = NORMAL_WIDTH;
					break;
				case AXSetting.ItemWidth.Narrow:
					newWidth = NARROW_WIDTH;
					break;
				case AXSetting.ItemWidth.Wide:
					newWidth = WIDE_WIDTH;
					break;
				}
				Size profileImageSize = TweetItem.GetProfileImageSize();
				this.ImgProfileIcon.Width = profileImageSize.Width;
				this.ImgProfileIcon.Height = profileImageSize.Height;
				this.expandWidthAnimation.Move(this.Width, newWidth);
			}
			if (AXSetting.Style.TweetItemProfileImage.IsChanged)
			{
				Size profileImageSize = TweetItem.GetProfileImageSize();
				this.ImgProfileIcon.Width = profileImageSize.Width;
				this.ImgProfileIcon.Height = profileImageSize.Height;
			}
			if (AXSetting.Style.TweetItemBackground.IsChanged)
			{
				this.SetBackground();
			}
			if (AXSetting.Style.TweetItemThumbnail.IsChanged)
			{
				this.ChangeThumbnail();
			}
		}

		/// <summary>
		/// Moves the shown thumbnail between layouts when the thumbnail setting changes, or loads
		/// it when none is shown.
		/// </summary>
		private void ChangeThumbnail()
		{
			switch (AXSetting.Style.TweetItemThumbnail.Value)
			{
			// None: removes the background grid or inline image, closes column 1 and clears every
			// record's image, while the records stay so the thumbnail can be loaded again later.
			// isShowThumbnail is reset only when something was removed.
			case AXSetting.ShowThumbnail.None:
				if (this.isShowThumbnail)
				{
					Grid grid = this.GrdItemBack.Children.OfType<Grid>().FirstOrDefault((Grid g) => g.Name == "GrdThumbnail");
					if (grid != null)
					{
						this.GrdItemBack.Children.Remove(grid);
						this.isShowThumbnail = false;
					}
					Image image = this.GrdItemBack.Children.OfType<Image>().FirstOrDefault((Image i) => i.Name == "ImgThumbnail");
					if (image != null)
					{
						this.GrdItemBack.Children.Remove(image);
						this.isShowThumbnail = false;
					}
					this.GrdItemBack.ColumnDefinitions[1].Width = new GridLength(0.0);
					this.thumbnailInfo.ForEach(delegate(ThumbnailInfo t)
					{
						// ThumbnailImage is null while its image is still loading or failed to load.
						if (t.ThumbnailImage != null)
						{
							t.ThumbnailImage.MouseLeftButtonUp -= this.ImgThumbnail_MouseLeftButtonUp;
						}
						t.Clear();
					});
					return;
				}
				break;
			case AXSetting.ShowThumbnail.Inline:
			case AXSetting.ShowThumbnail.InlineLarge:
				// Inline from Background: a new image with the same source and tooltip replaces
				// the grid in column 1, scaled as in AddThumbnailImage, and the first record then
				// points to it. An image that is already inline is left unchanged.
				if (this.isShowThumbnail)
				{
					Grid grid = this.GrdItemBack.Children.OfType<Grid>().FirstOrDefault((Grid g) => g.Name == "GrdThumbnail");
					if (grid != null)
					{
						Image oldImage = grid.Children.OfType<Image>().FirstOrDefault((Image i) => i.Name == "ImgThumbnail");
						if (oldImage != null)
						{
							Image newImage = new Image();
							newImage.Name = "ImgThumbnail";
							newImage.ToolTip = oldImage.ToolTip;
							ToolTipService.SetShowDuration(newImage, 200000);
							newImage.Source = oldImage.Source;
							newImage.Margin = new Thickness(2.0, 4.0, 4.0, 4.0);
							newImage.MouseLeftButtonUp += this.ImgThumbnail_MouseLeftButtonUp;
							newImage.Cursor = Cursors.Hand;
							newImage.VerticalAlignment = VerticalAlignment.Center;
							newImage.HorizontalAlignment = HorizontalAlignment.Right;
							double maxWidth = THUMBNAIL_SIZE_S;
							double maxHeight = THUMBNAIL_SIZE_S;
							if (AXSetting.Style.TweetItemThumbnail.Value == AXSetting.ShowThumbnail.Inline)
							{
								maxWidth = THUMBNAIL_SIZE_S;
								maxHeight = ((base.MaxHeight == double.PositiveInfinity) ? THUMBNAIL_SIZE_S : base.MaxHeight);
							}
							else
							{
								if (AXSetting.Style.TweetItemThumbnail.Value == AXSetting.ShowThumbnail.InlineLarge)
								{
									maxWidth = THUMBNAIL_SIZE_L;
									maxHeight = ((base.MaxHeight == double.PositiveInfinity) ? THUMBNAIL_SIZE_L : base.MaxHeight);
								}
							}
							Size scaleSize = TweetUtility.Images.GetScaleSize(new Size(newImage.Source.Width, newImage.Source.Height), new Size(maxWidth, maxHeight), null);
							newImage.MaxWidth = scaleSize.Width;
							newImage.MaxHeight = scaleSize.Height;
							Grid.SetColumn(newImage, 1);
							Grid.SetRowSpan(newImage, 2);
							this.GrdItemBack.Children.Remove(grid);
							this.GrdItemBack.Children.Add(newImage);
							this.GrdItemBack.ColumnDefinitions[1].Width = new GridLength(scaleSize.Width + newImage.Margin.Left + newImage.Margin.Right);
							this.thumbnailInfo[0].ThumbnailImage.MouseLeftButtonUp -= this.ImgThumbnail_MouseLeftButtonUp;
							this.thumbnailInfo[0].ThumbnailImage = newImage;
							this.isShowThumbnail = true;
							return;
						}
					}
				}
				else
				{
					// Nothing shown: when any record reports it is not shown, the first record is
					// loaded again through SetThumbnail.
					if (this.thumbnailInfo.Any((ThumbnailInfo t) => !t.IsShow))
					{
						this.SetThumbnail(this.thumbnailInfo[0]);
						return;
					}
				}
				break;
			case AXSetting.ShowThumbnail.Background:
				// Background from Inline: the inline image is replaced by a new one inside a fresh
				// background grid, and column 1 is closed.
				if (this.isShowThumbnail)
				{
					Image oldImage = this.GrdItemBack.Children.OfType<Image>().FirstOrDefault((Image i) => i.Name == "ImgThumbnail");
					if (oldImage != null)
					{
						Image newImage = new Image();
						newImage.Name = "ImgThumbnail";
						newImage.ToolTip = oldImage.ToolTip;
						ToolTipService.SetShowDuration(newImage, 200000);
						newImage.Source = oldImage.Source;
						newImage.Margin = new Thickness(2.0, 4.0, 4.0, 4.0);
						newImage.MouseLeftButtonUp += this.ImgThumbnail_MouseLeftButtonUp;
						newImage.Cursor = Cursors.Hand;
						Grid grid = new Grid();
						grid.Name = "GrdThumbnail";
						grid.HorizontalAlignment = HorizontalAlignment.Right;
						grid.MaxWidth = 120.0;
						Grid.SetColumnSpan(grid, 2);
						Grid.SetRowSpan(grid, 2);
						Border border = new Border
						{
							Background = new SolidColorBrush(Color.FromArgb(80, 0, 0, 0))
						};
						border.Margin = new Thickness(2.0, 4.0, 4.0, 4.0);
						border.IsHitTestVisible = false;
						grid.Children.Add(newImage);
						grid.Children.Add(border);
						Panel.SetZIndex(grid, 0);
						this.GrdItemBack.Children.Remove(oldImage);
						this.GrdItemBack.Children.Add(grid);
						this.GrdItemBack.ColumnDefinitions[1].Width = new GridLength(0.0);
						this.thumbnailInfo[0].ThumbnailImage.MouseLeftButtonUp -= this.ImgThumbnail_MouseLeftButtonUp;
						this.thumbnailInfo[0].ThumbnailImage = newImage;
						this.isShowThumbnail = true;
						return;
					}
				}
				else
				{
					if (this.thumbnailInfo.Any((ThumbnailInfo t) => !t.IsShow))
					{
						this.SetThumbnail(this.thumbnailInfo[0]);
					}
				}
				break;
			default:
				return;
			}
		}

		/// <summary>
		/// Only a color change on this status's own account updates the label.
		/// </summary>
		private void Accounts_Changed(object sender, SettingChangedEventArgs e)
		{
			if (AXSetting.Accounts.ContainsKey(this.statusItem.ExAccount) && AXSetting.Accounts[this.statusItem.ExAccount].Color.IsChanged)
			{
				this.SetAccountColor();
			}
		}

		/// <summary>
		/// The first group listing the author is found without the account filter that
		/// SetGroupColor applies; with none the label is cleared. A change-list entry adding this
		/// author, or a changed group color, makes SetGroupColor recompute the label.
		/// </summary>
		private void UserGroup_Changed(object sender, SettingChangedEventArgs e)
		{
			string userID = this.statusItem.User.IdName;
			AXSetting.UserGroupItem userGroupItem = AXSetting.UserGroup.Values.FirstOrDefault((AXSetting.UserGroupItem g) => g.Users.ContainsKey(userID));
			if (userGroupItem == null)
			{
				this.SetGroupColorLabel(AXSetting.AccountColor.None);
				return;
			}
			foreach (SettingList<string, AXSetting.GroupUserInfo>.Changes change in userGroupItem.Users.ChangeList)
			{
				if (change.Change == Change.Add && change.Key == userID)
				{
					this.SetGroupColor();
					return;
				}
			}
			if (userGroupItem.Color.IsChanged)
			{
				this.SetGroupColor();
			}
		}

		/// <summary>
		/// A removed author clears the user label; otherwise only a changed color is applied.
		/// </summary>
		private void UserList_Changed(object sender, SettingChangedEventArgs e)
		{
			string userID = this.statusItem.User.IdName;
			if (!AXSetting.UserList.ContainsKey(userID))
			{
				this.SetUserColorLabel(AXSetting.AccountColor.None);
				return;
			}
			AXSetting.UserInfo userInfo = AXSetting.UserList[userID];
			if (userInfo.Color.IsChanged)
			{
				this.SetUserColorLabel(userInfo.Color.Value);
			}
		}
	}
}
