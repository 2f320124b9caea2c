using System.Windows.Controls;

namespace PeldeVia
{
    /// <summary>
    /// TweetItemCommand.xaml の相互作用ロジック
    /// </summary>
    /// <remarks>
    /// The popup of a tweet. Its buttons are handled by the TweetItem that opens it.
    /// </remarks>
    public partial class TweetItemCommand : UserControl
    {
        private bool isFavorited;

        public TweetItemCommand()
        {
            this.InitializeComponent();
        }

        public TweetStatusItem StatusItem { get; set; }

        /// <summary>
        /// 表示するメッセージ
        /// </summary>
        public string Message
        {
            get { return this.TxtMessage.Text; }
            set { this.TxtMessage.Text = value; }
        }

        /// <summary>
        /// The favourite button removes the favourite when the status is already one.
        /// </summary>
        public bool IsFavorited
        {
            get
            {
                return this.isFavorited;
            }
            set
            {
                this.isFavorited = value;
                this.BtnFavorite.Content = value ? "UnFavorite" : "Favorite";
            }
        }
    }
}
