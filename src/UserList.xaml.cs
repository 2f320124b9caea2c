/*
 * Lets the user pick one entry from a list of users that a search box narrows by user ID. OK and
 * Cancel are passed straight through to the two buttons' Click events. The list shows ItemsSource
 * when one is set and otherwise every value of AXSetting.UserList. It is rebuilt on load, on each
 * change to the search text and whenever ItemsSource is assigned.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PeldeVia.Setting;


namespace PeldeVia
{
    /// <summary>
    /// UserList.xaml の相互作用ロジック
    /// </summary>
    public partial class UserList : UserControl
    {
        //***************************************************************************
        #region public Property

        /// <summary>
        /// ユーザーリストのソース（未設定なら登録ユーザー全員）
        /// </summary>
        [System.ComponentModel.Bindable( true )]
        [System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Hidden )]
        public IEnumerable ItemsSource
        {
            // A null backing field falls back to AXSetting.UserList, so assigning null returns the
            // list to every user there.
            get { return itemsSource ?? AXSetting.UserList.Values; }
            set
            {
                itemsSource = value;
                SetFilter();
            }
        }

        /// <summary>
        /// ユーザーリストで選択されているアイテム
        /// </summary>
        [System.ComponentModel.Bindable( true )]
        [System.ComponentModel.ReadOnly( true )]
        public object SelectedItem
        {
            // Read from the list view itself, so it refers to the filtered list and is null when
            // nothing is selected.
            get { return listView1.SelectedItem; }
        }

        /// <summary>
        /// OKボタンの実装
        /// </summary>
        [System.ComponentModel.Category( "Behavior" )]
        public event RoutedEventHandler ClickOK
        {
            // Handlers are attached to the button itself, so the sender they receive is the
            // button, not this control.
            add { BtnOK.Click += value; }
            remove { BtnOK.Click -= value; }
        }

        /// <summary>
        /// キャンセルボタンの実装
        /// </summary>
        [System.ComponentModel.Category( "Behavior" )]
        public event RoutedEventHandler ClickCancel
        {
            add { BtnCancel.Click += value; }
            remove { BtnCancel.Click -= value; }
        }

        #endregion
        //***************************************************************************
        #region コンストラクタ

        public UserList()
        {
            this.InitializeComponent();

            // The list is read again on each load, so users added since are shown.
            this.Loaded += ( s, e ) => SetFilter();
        }

        /// <summary>
        /// 検索文字をクリアする
        /// </summary>
        public void Initialize()
        {
            // When the box held text, clearing it raises TextChanged, which runs SetFilter and
            // shows the whole source again.
            TxtSearch.Text = string.Empty;
        }

        #endregion
        //***************************************************************************
        #region Private

        private IEnumerable itemsSource;

        /// <summary>
        /// Shows the users whose ID contains the search text, ignoring case.
        /// </summary>
        private void SetFilter()
        {
            var word = TxtSearch.Text;
            // With no search word the source itself is shown. With a word, only UserInfo entries
            // are kept, and the result is copied into a list, so later changes to the source
            // appear only after the next refilter.
            listView1.ItemsSource = string.IsNullOrEmpty( word ) ? ItemsSource
                : ItemsSource.OfType<AXSetting.UserInfo>().Where( u => TweetUtility.Common.ContainsIgnoreCase( u.UserID.Value, word ) ).ToList();
        }

        private void TxtSearch_TextChanged( object sender, TextChangedEventArgs e )
        {
            SetFilter();
        }

        #endregion
    }
}
