/*
 * A hashtag picker control. On load it merges the hashtags of every group in
 * AXSetting.HashtagGroup into valueList, keeping one item per tag text. When ShowGroup is on, the
 * field current steps through the groups with wrap-around: 0 means All and n means group n-1.
 * SetGroup then rebinds listView1 and relabels the back, current and forward labels. Typing in the
 * search box copies the bound source into searchList and filters it item by item through queued
 * dispatcher callbacks. Clearing the text rebinds the saved originalSource.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using PeldeVia.Setting;


namespace PeldeVia
{
    /// <summary>
    /// HashtagList.xaml の相互作用ロジック
    /// </summary>
    public partial class HashtagList : UserControl
    {
        //***************************************************************************
        #region public Property

        /// <summary>
        /// ハッシュタグリストのソース
        /// </summary>
        [System.ComponentModel.Bindable( true )]
        [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
        public System.Collections.IEnumerable ItemsSource
        {
            // Passes straight through to listView1, so setting it replaces whatever group or
            // search list is currently shown.
            get { return listView1.ItemsSource; }
            set
            {
                listView1.ItemsSource = value;
            }
        }

        /// <summary>
        /// ハッシュタグリストで選択されているアイテム
        /// </summary>
        [System.ComponentModel.Bindable( true )]
        [System.ComponentModel.Category( "Appearance" )]
        [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
        [System.ComponentModel.ReadOnly( true )]
        public object SelectedItem
        {
            get { return listView1.SelectedItem; }
        }

        /// <summary>
        /// OKボタンの実装
        /// </summary>
        [System.ComponentModel.Category( "Behavior" )]
        public event RoutedEventHandler ClickOK
        {
            add
            {
                // Handlers are attached to the button itself, so the sender they receive is BtnOK
                // rather than this control.
                BtnOK.Click += value;
            }
            remove
            {
                BtnOK.Click -= value;
            }
        }

        /// <summary>
        /// キャンセルボタンの実装
        /// </summary>
        [System.ComponentModel.Category( "Behavior" )]
        public event RoutedEventHandler ClickCancel
        {
            add
            {
                // Handlers go straight onto BtnCancel, the same way ClickOK forwards to BtnOK.
                BtnCancel.Click += value;
            }
            remove
            {
                BtnCancel.Click -= value;
            }
        }

        /// <summary>
        /// Backed by ShowGroupProperty; each change runs ShowGroupChanged, which shows or hides the
        /// group selector.
        /// </summary>
        [System.ComponentModel.Bindable( true )]
        public bool ShowGroup
        {
            get { return (bool)GetValue( ShowGroupProperty ); }
            set { SetValue( ShowGroupProperty, value ); }
        }

        #endregion
        //***************************************************************************
        #region Dependency Properties

        public static readonly DependencyProperty ShowGroupProperty =
           DependencyProperty.Register( "ShowGroup", typeof( bool ), typeof( HashtagList ), new PropertyMetadata( false, new PropertyChangedCallback( ShowGroupChanged ) ) );

        #endregion
        //***************************************************************************
        #region コンストラクタ

        public HashtagList()
        {
            this.InitializeComponent();

            // Runs on every Loaded, so the merged list is rebuilt from the current settings each
            // time the control enters the visual tree.
            this.Loaded += (s, e) =>
            {
                #region グループを「ALL」にして全ハッシュタグを検索する。

                // Deduplicates by tag text: if the same tag is in groups A and B, only the item
                // met first in HashtagGroup.Values order is kept.
                Dictionary<string, AXSetting.HashtagItem> hashtagDic = new Dictionary<string, AXSetting.HashtagItem>();
                foreach ( var group in AXSetting.HashtagGroup.Values )
                {
                    foreach ( var item in group.Hashtags.Values )
                    {
                        if ( !hashtagDic.ContainsKey( item.Hashtag.Value ) )
                            hashtagDic.Add( item.Hashtag.Value, item );
                    }
                }

                // Cleared first so that repeated Loaded events do not append duplicates to the
                // bound collection.
                valueList.Clear();
                foreach ( var item in hashtagDic )
                {
                    valueList.Add( item.Value );
                }

                // Only the grouped mode rebinds the list here and resets to group 0 (All);
                // otherwise the list keeps whatever ItemsSource was assigned from outside.
                if ( ShowGroup )
                {
                    current = 0;
                    this.listView1.ItemsSource = valueList;

                    this.SetGroup();
                }
                GrdSearch.Visibility = Visibility.Collapsed;
                TxtSearch.Text = string.Empty;

                #endregion
            };
        }

        /// <summary>
        /// Resets only the search UI, the same way the end of the Loaded handler does, without
        /// rebuilding the list.
        /// </summary>
        public void Initialize()
        {
            GrdSearch.Visibility = Visibility.Collapsed;
            TxtSearch.Text = string.Empty;
        }

        /// <summary>
        /// Static dependency-property callback; the "as" check skips any object that is not a
        /// HashtagList.
        /// </summary>
        private static void ShowGroupChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var cntrl = d as HashtagList;
            if ( cntrl != null )
            {
                cntrl.GrdGroupSelecter.Visibility = ( (bool)e.NewValue ) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #endregion
        //***************************************************************************
        #region Private

        private int current;
        /// <summary>
        /// The same instance is reused across loads and group switches, so bindings to it see its
        /// updates in place.
        /// </summary>
        private ObservableCollection<AXSetting.HashtagItem> valueList = new ObservableCollection<AXSetting.HashtagItem>();


        #region method
        /// <summary>
        /// Labels the neighbours of current with wrap-around. With 3 groups and current=0, the
        /// labels read back=group 3, current=All, fore=group 1. With current=3, they read
        /// back=group 2, current=group 3, fore=All.
        /// </summary>
        private void SetGroup()
        {
            if ( AXSetting.HashtagGroup.Count > 0 )
            {
                //ゼロ番目の1つ前へきたら最終に移動
                if ( current - 1 < 0 )
                {
                    LblBack.Content = AXSetting.HashtagGroup.Values.Last().Name.Value;
                }
                else
                {
                    LblBack.Content = GetGroupName( current - 1 );
                }

                //カレントのグループ名を設定
                LblCurrent.Content = GetGroupName( current );

                //最終のグループ名
                if ( current + 1 > AXSetting.HashtagGroup.Count )
                {
                    LblFore.Content = "All";
                }
                else
                {
                    LblFore.Content = GetGroupName( current + 1 );
                }

                // The search text is cleared before the source swap and restored after it.
                // Clearing makes TextBox_TextChanged rebind and forget the old saved source;
                // restoring makes it snapshot the new group and filter that instead.
                string searchWord = TxtSearch.Text;
                TxtSearch.Text = string.Empty;
                //グループ0（ALL）の時は全結果を表示
                if ( current == 0 )
                {
                    this.listView1.ItemsSource = valueList;
                }
                else
                {
                    // current is one-based over the groups, because index 0 is taken by All.
                    this.listView1.ItemsSource = AXSetting.HashtagGroup[current - 1].Hashtags.Values;
                }
                TxtSearch.Text = searchWord;
            }
            else
            {
                // With no groups, every label shows All and the full merged list is bound.
                LblFore.Content = "All";
                LblBack.Content = "All";
                LblCurrent.Content = "All";
                this.listView1.ItemsSource = valueList;
            }
        }

        /// <summary>
        /// グループの名前を返す
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private static string GetGroupName( int index )
        {
            // Same mapping as current: 0 is All, and n is the group at position n-1.
            if ( index == 0 )
                return "All";
            return AXSetting.HashtagGroup.Values[index - 1].Name.Value;
        }

        #endregion

        #endregion
        //***************************************************************************
        #region ControlEvent

        private void LblBack_MouseUp( object sender, MouseButtonEventArgs e )
        {
            current--;

            //ゼロ番目の1つ前へきたら最終に移動
            if ( current < 0 )
            {
                // Stepping back from All wraps to the last group, index Count; with no groups this
                // is 0 again.
                current = AXSetting.HashtagGroup.Count;
            }

            SetGroup();
        }

        private void LblFore_MouseUp( object sender, MouseButtonEventArgs e )
        {
            current++;

            //最終の次はAllに移動
            if ( current > AXSetting.HashtagGroup.Count )
            {
                // Stepping forward past the last group wraps to All.
                current = 0;
            }

            SetGroup();
        }

        private void BtnSeach_Click( object sender, RoutedEventArgs e )
        {
            if ( GrdSearch.Visibility == Visibility.Collapsed )
                GrdSearch.Visibility = Visibility.Visible;
            else
            {
                // Hiding the search box also clears its text, which ends any active filter.
                GrdSearch.Visibility = Visibility.Collapsed;
                TxtSearch.Text = string.Empty;
            }
        }


        #region Sort & Option

        /// <summary>
        /// Bound while the search text is non-empty; it is refilled from the saved source whenever
        /// a new filter starts.
        /// </summary>
        private ObservableCollection<AXSetting.HashtagItem> searchList = new ObservableCollection<AXSetting.HashtagItem>();
        /// <summary>
        /// Null means no filter is active; otherwise it holds the source to rebind once the search
        /// text is emptied.
        /// </summary>
        System.Collections.IEnumerable originalSource;

        //***************************************************************************
        /// <summary>
        /// ハッシュタグの絞り込みを行うリストを別途用意し、絞り込みを別リスト上で行う。
        /// そのリストをソース化することで入力と動作が同時にスムーズ化された
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_TextChanged( object sender, TextChangedEventArgs e )
        {
            TextBox textBox = sender as TextBox;

            if ( String.IsNullOrEmpty( textBox.Text ) )
            {
                listView1.ItemsSource = originalSource;
                originalSource = null;
            }
            else
            {
                // On the first non-empty text, the current source is saved and copied, so the list
                // starts full and items drop out as callbacks run.
                if ( originalSource == null )
                {
                    // オリジナルコレクションの退避
                    originalSource = listView1.ItemsSource;

                    searchList.Clear();
                    foreach ( var item in originalSource )
                    {
                        searchList.Add( (AXSetting.HashtagItem)item );
                    }

                    listView1.ItemsSource = searchList;
                }

                //***************************************************************************
                #region 末尾に検索タグが無ければ削除、あれば変更しない

                foreach ( AXSetting.HashtagItem item in originalSource )
                {
                    // One callback is queued per item at Input priority. Each callback reads
                    // textBox.Text when it runs, not when it was queued, so callbacks left over
                    // from earlier keystrokes apply the latest text.
                    Dispatcher.BeginInvoke( DispatcherPriority.Input, (Action<AXSetting.HashtagItem>)( i =>
                     {
                         if ( TweetUtility.Common.ContainsIgnoreCase( i.Hashtag.Value, textBox.Text ) )
                         {
                             if ( !searchList.Contains( i ) )
                             {
                                 try
                                 {
                                     // A newly matching item goes at the end: IndexOf(Last())+1
                                     // equals Count. On an empty list, Last throws, and the catch
                                     // inserts at 0 instead. Items that come back may therefore
                                     // end up in a different order from the original source.
                                     AXSetting.HashtagItem afterItem = searchList.Last();
                                     int index = searchList.IndexOf( afterItem );

                                     searchList.Insert( index + 1, i );
                                 }
                                 catch ( Exception )
                                 {
                                     searchList.Insert( 0, i );
                                 }
                             }
                         }
                         else
                         {
                             // Non-matching items are removed only if present, so the same item
                             // can be tested repeatedly across keystrokes.
                             if ( searchList.Contains( i ) )
                             {
                                 searchList.Remove( i );
                             }
                         }
                         // Each callback blocks the UI thread for about a millisecond, so
                         // filtering 200 items takes at least about 200 ms in total.
                         Thread.Sleep( 1 );
                     } ), item );
                }

                #endregion
                //***************************************************************************
            }
        }

        #endregion
        #endregion
    }
}
