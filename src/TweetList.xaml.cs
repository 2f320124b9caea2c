using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using PeldeVia.Setting;
using PeldeVia.UI;

namespace PeldeVia
{
	/// <summary>
	/// TweetList.xaml の相互作用ロジック
	/// </summary>
	/// <remarks>
	/// One column of the main window. It owns the TweetItem controls of the statuses it shows,
	/// newest at the top.
	/// </remarks>
	public partial class TweetList : UserControl
	{
		/// <summary>
		/// ScrollToItemのスクロール先
		/// </summary>
		public enum ScrollType
		{
			Bookmark,
			ScreenUnread
		}

		/// <summary>
		/// リスト移動イベントの引数
		/// </summary>
		public class MoveListEventArgs : EventArgs
		{
			public ListMoveDirection MoveDirection { get; set; }
		}

		private AXSetting.ListItem listItem;

		private bool isShow;

		/// <summary>
		/// True while a backward read of this column is in progress, so only one is asked for.
		/// </summary>
		private bool isBackwardReading;

		/// <summary>
		/// The item at the top of the view when a live batch started, and its place then.
		/// </summary>
		private TweetItem anchorItem;

		private double anchorTop;

		/// <summary>
		/// Live batches started and not yet completed.
		/// </summary>
		private int readingCount;

		/// <summary>
		/// True once the column is removed; it then adds nothing.
		/// </summary>
		private bool isRemoved;

		public event EventHandler<MoveListEventArgs> MoveList;

		public TweetList()
		{
			this.InitializeComponent();
			this.SetWidth();
			this.SetMoreButton();
			AXSetting.Style.Changed += new EventHandler<SettingChangedEventArgs>(this.Style_Changed);
			AXSetting.Timeline.Changed += new EventHandler<SettingChangedEventArgs>(this.Timeline_Changed);
		}

		/// <summary>
		/// リスト名（TweetManagerでの識別子）
		/// </summary>
		public string ListName
		{
			get;
			private set;
		}

		/// <summary>
		/// 列の見出し
		/// </summary>
		public string Title
		{
			get;
			private set;
		}

		/// <summary>
		/// 列の設定
		/// </summary>
		internal AXSetting.ListItem ListItem
		{
			get
			{
				return this.listItem;
			}
			set
			{
				this.listItem = value;
				// The title colour is bound to ListType, which is known from here on.
				this.GrdTitle.DataContext = this;
			}
		}

		public ListType ListType
		{
			get
			{
				return (this.listItem != null) ? this.listItem.ListType.Value : ListType.Home;
			}
		}

		/// <summary>
		/// 列を並べているウィンドウのスクロール
		/// </summary>
		public AnimateScrollViewer ParentScrollOwner
		{
			get;
			set;
		}

		/// <summary>
		/// 未読の数
		/// </summary>
		public int UnreadCount
		{
			get
			{
				return this.Items.Count(i => !i.IsReaded);
			}
		}

		/// <summary>
		/// Whether the column is in the window's view. A shown column marks its items read.
		/// </summary>
		public bool IsShow
		{
			get
			{
				return this.isShow;
			}
			set
			{
				this.isShow = value;
				if (value)
				{
					foreach (var item in this.Items.Where(i => !i.IsReaded))
					{
						item.IsReaded = true;
					}
					this.SetUnreadCount();
				}
			}
		}

		private IEnumerable<TweetItem> Items
		{
			get
			{
				return this.PnlItems.Children.OfType<TweetItem>();
			}
		}

		public void SetListName(string name, string title)
		{
			this.ListName = name;
			this.Title = title;
			this.LblTitle.Text = title;
			this.LblTitle.ToolTip = title;
		}

		/// <summary>
		/// Enables the move buttons from the column's place among the columns. It runs after the
		/// current layout work, so a column added or removed right after the call is counted.
		/// </summary>
		public void SetMoveButton()
		{
			this.Dispatcher.BeginInvoke(new Action(() =>
			{
				var panel = this.Parent as Panel;
				if (panel != null)
				{
					var lists = panel.Children.OfType<TweetList>().ToList();
					int index = lists.IndexOf(this);
					this.BtnMoveLeft.IsEnabled = index > 0;
					this.BtnMoveRight.IsEnabled = index >= 0 && index < lists.Count - 1;
				}
			}), DispatcherPriority.Loaded);
		}

		/// <summary>
		/// Shows the status. A status already shown is not added again, nor, with
		/// RemoveDuplicateRetweet, a retweet of a status already shown. Forward items take their
		/// place by StatusID, backward ones go to the bottom.
		/// </summary>
		public void AddItem(TweetStatusEventArgs e)
		{
			TweetStatusItem status = e.StatusItem;
			if (this.isRemoved || this.Items.Any(i => i.StatusItem.StatusID == status.StatusID))
			{
				return;
			}
			if (AXSetting.Timeline.RemoveDuplicateRetweet.Value && status.ReTweetItem != null && status.ReTweetItem.StatusID != 0L)
			{
				long originalID = status.ReTweetItem.StatusID;
				if (this.Items.Any(i => i.StatusItem.StatusID == originalID
					|| (i.StatusItem.ReTweetItem != null && i.StatusItem.ReTweetItem.StatusID == originalID)))
				{
					return;
				}
			}

			TweetItem item = new TweetItem();
			item.SetItem(status, this.ListType);
			item.MouseLeftButtonUp += new MouseButtonEventHandler(this.Item_MouseLeftButtonUp);

			int index = this.PnlItems.Children.Count;
			if (e.Direction == TimelineDirection.Forward)
			{
				TweetItem next = this.Items.FirstOrDefault(i => i.StatusItem.StatusID < status.StatusID);
				if (next != null)
				{
					index = this.PnlItems.Children.IndexOf(next);
				}
			}
			this.PnlItems.Children.Insert(index, item);
			// Older statuses read backward were asked for, so they count as read.
			item.IsReaded = this.isShow || e.Direction == TimelineDirection.Backward;
			item.InsertItem(!e.IsSkipAddAnimation);
			this.SetUnreadCount();

			if (AXSetting.Timeline.IsAutoScroll.Value && index == 0 && this.anchorItem == null)
			{
				this.ScvItems.AnimateScrollToVerticalOffset(0);
			}
		}

		/// <summary>
		/// 読み込み開始（ライブの一括読み込み）
		/// </summary>
		public void ReadItemStart()
		{
			// The top item in view is remembered, so the view can stay on it while newer items
			// are inserted above and grow; a place already held is kept.
			this.readingCount++;
			if (this.anchorItem == null && this.ScvItems.VerticalOffset > 0)
			{
				this.anchorItem = this.GetTopItem();
				this.anchorTop = (this.anchorItem != null) ? this.GetItemTop(this.anchorItem) : 0.0;
			}
		}

		/// <summary>
		/// 読み込み完了
		/// </summary>
		public void ReadItemCompleted()
		{
			this.readingCount--;
			if (AXSetting.Timeline.IsAutoScroll.Value)
			{
				this.ScvItems.AnimateScrollToVerticalOffset(0);
			}
			this.SetUnreadCount();
		}

		/// <summary>
		/// 条件に一致するアイテムを削除する
		/// </summary>
		public void DeleteItem(Func<TweetStatusItem, bool> filter)
		{
			foreach (TweetItem item in this.Items.Where(i => filter(i.StatusItem)).ToList())
			{
				this.PnlItems.Children.Remove(item);
				item.RemoveItem();
			}
			this.SetUnreadCount();
		}

		/// <summary>
		/// お気に入り状態を反映する
		/// </summary>
		public void FavoriteItem(string accountID, long statusID, bool favorited)
		{
			foreach (TweetItem item in this.Items.Where(i => i.StatusItem.StatusID == statusID && i.StatusItem.ExAccount == accountID))
			{
				item.SetFavorite(favorited);
			}
		}

		/// <summary>
		/// To the bookmarked status, or to the oldest unread one.
		/// </summary>
		public void ScrollToItem(ScrollType type)
		{
			TweetItem target = null;
			if (type == ScrollType.Bookmark)
			{
				if (this.listItem != null)
				{
					target = this.Items.FirstOrDefault(i => i.StatusItem.StatusID == this.listItem.Bookmark.Value);
				}
			}
			else
			{
				target = this.Items.LastOrDefault(i => !i.IsReaded);
			}
			if (target != null)
			{
				this.ScvItems.AnimateScrollToVerticalOffset(this.ScvItems.VerticalOffset + this.GetItemTop(target));
			}
		}

		/// <summary>
		/// At exit: keeps the status at the top of the view as the bookmark.
		/// </summary>
		public void Close()
		{
			if (AXSetting.Timeline.UseBookmark.Value && AXSetting.Timeline.SaveBookmark.Value && this.listItem != null)
			{
				TweetItem top = this.GetTopItem();
				if (top != null)
				{
					this.listItem.Bookmark.Value = top.StatusItem.StatusID;
				}
			}
		}

		/// <summary>
		/// When the column is removed: releases every item and the setting subscriptions.
		/// </summary>
		public void Remove()
		{
			this.isRemoved = true;
			AXSetting.Style.Changed -= new EventHandler<SettingChangedEventArgs>(this.Style_Changed);
			AXSetting.Timeline.Changed -= new EventHandler<SettingChangedEventArgs>(this.Timeline_Changed);
			foreach (TweetItem item in this.Items.ToList())
			{
				this.PnlItems.Children.Remove(item);
				item.RemoveItem();
			}
		}

		/// <summary>
		/// Asks for the statuses older than the oldest one shown, one request at a time.
		/// </summary>
		private void ReadBackward()
		{
			TweetItem last = this.Items.LastOrDefault();
			if (this.isBackwardReading || last == null)
			{
				return;
			}
			this.isBackwardReading = true;
			TweetManager.Current.ReadTimeline(this.ListName, this.ListType, TimelineDirection.Backward, last.StatusItem.StatusID, () =>
			{
				this.isBackwardReading = false;
			});
		}

		private TweetItem GetTopItem()
		{
			return this.Items.FirstOrDefault(i => this.GetItemTop(i) + i.ActualHeight > 0.0);
		}

		/// <summary>
		/// The item's place from the top of the view.
		/// </summary>
		private double GetItemTop(TweetItem item)
		{
			return item.TransformToAncestor(this.ScvItems).Transform(new Point(0.0, 0.0)).Y;
		}

		private void SetUnreadCount()
		{
			int count = this.UnreadCount;
			this.LblUnread.Text = (count > 0) ? count.ToString() : string.Empty;
		}

		/// <summary>
		/// Items are 220, 320 or 420 wide and the column 20 more, as the window assumes.
		/// </summary>
		private void SetWidth()
		{
			switch (AXSetting.Style.TweetItemWidth.Value)
			{
			case AXSetting.ItemWidth.Narrow:
				this.Width = 240.0;
				break;
			case AXSetting.ItemWidth.Wide:
				this.Width = 440.0;
				break;
			default:
				this.Width = 340.0;
				break;
			}
		}

		private void SetMoreButton()
		{
			this.BtnMore.Visibility = (AXSetting.Timeline.BackwardTimeline.Value == AXSetting.BackwardTimelineType.Click) ? Visibility.Visible : Visibility.Collapsed;
		}

		private void Style_Changed(object sender, SettingChangedEventArgs e)
		{
			if (AXSetting.Style.TweetItemWidth.IsChanged)
			{
				this.SetWidth();
			}
		}

		private void Timeline_Changed(object sender, SettingChangedEventArgs e)
		{
			if (AXSetting.Timeline.BackwardTimeline.IsChanged)
			{
				this.SetMoreButton();
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.SetMoveButton();
		}

		/// <summary>
		/// Selects the clicked item; the one selected before is unselected.
		/// </summary>
		private void Item_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			TweetItem clicked = sender as TweetItem;
			if (e.Handled || clicked.IsSelected)
			{
				return;
			}
			foreach (TweetItem item in this.Items.Where(i => i.IsSelected))
			{
				item.IsSelected = false;
			}
			clicked.IsSelected = true;
		}

		/// <summary>
		/// Keeps the remembered item at its place while items come in and grow above it, until no
		/// batch is coming in and every new item has grown (its LayoutTransform is then removed).
		/// A scroll of the view itself moves the place.
		/// </summary>
		private void KeepAnchor(ScrollChangedEventArgs e)
		{
			if ((this.readingCount <= 0 && !this.Items.Any(i => i.LayoutTransform != null)) || !this.PnlItems.Children.Contains(this.anchorItem))
			{
				this.anchorItem = null;
			}
			else if (e.ExtentHeightChange == 0.0)
			{
				this.anchorTop = this.GetItemTop(this.anchorItem);
			}
			else if (!AXSetting.Timeline.IsAutoScroll.Value)
			{
				this.ScvItems.ScrollToVerticalOffset(this.ScvItems.VerticalOffset + this.GetItemTop(this.anchorItem) - this.anchorTop);
			}
		}

		private void ScvItems_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			if (this.anchorItem != null)
			{
				this.KeepAnchor(e);
			}
			if (AXSetting.Timeline.BackwardTimeline.Value == AXSetting.BackwardTimelineType.Auto
				&& e.VerticalChange > 0 && this.ScvItems.VerticalOffset >= this.ScvItems.ScrollableHeight)
			{
				this.ReadBackward();
			}
		}

		private void BtnMore_Click(object sender, RoutedEventArgs e)
		{
			this.ReadBackward();
		}

		private void BtnMoveLeft_Click(object sender, RoutedEventArgs e)
		{
			this.Move(ListMoveDirection.Left);
		}

		private void BtnMoveRight_Click(object sender, RoutedEventArgs e)
		{
			this.Move(ListMoveDirection.Right);
		}

		private void Move(ListMoveDirection direction)
		{
			var panel = this.Parent as Panel;
			if (this.MoveList != null)
			{
				this.MoveList(this, new MoveListEventArgs() { MoveDirection = direction });
			}
			// Every column's buttons follow the new order.
			if (panel != null)
			{
				foreach (TweetList list in panel.Children.OfType<TweetList>())
				{
					list.SetMoveButton();
				}
			}
		}

		private void BtnClose_Click(object sender, RoutedEventArgs e)
		{
			TweetManager.Current.RemoveList(this.ListName);
		}
	}
}
