/*
 * Read-only confirmation panel that shows what is about to be sent. Its write-only properties push
 * the account, tweet type, recipient, body text and attachment path straight into named XAML
 * elements. Colour bars come from resources whose keys are built from settings values or type
 * names, so an entry with no resource shows no colour. OnLoad hides the account area when exactly
 * one account is configured.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using PeldeVia.Setting;

namespace PeldeVia.Panels {
	/// <summary>
	/// ツイート内容確認用のパネル
	/// </summary>
	public partial class ConfirmTweetPanel : AXPanelBase {

		// ===============================================================================
		// |
		// |   概要:   デフォルトコンストラクタ処理
		// |
		// -------------------------------------------------------------------------------
		public ConfirmTweetPanel() {
			InitializeComponent();
			// The host dialog reads Title from the base class.
			this.Title = "Confirm Tweet";
		}

		// ===============================================================================
		// |
		// |   概要:   アカウントIDをセットする。
		// |
		// -------------------------------------------------------------------------------
		public string AccountID {
			// Shows the ID as-is, then colours the bar from that account's configured colour.
			set {
				this.LblAccountName.Text = value;

				// An ID missing from AXSetting.Accounts is treated like colour None, which clears
				// the bar.
				AXSetting.AccountColor ac = AXSetting.Accounts.ContainsKey(value) ?
					AXSetting.Accounts[value].Color.Value : AXSetting.AccountColor.None;
				if (ac == AXSetting.AccountColor.None) {
					this.RctAccountColorBar.Fill = null;
				} else {
					// The key is "ColorLabel" plus the colour's enum name; TryFindResource returns
					// null when no such resource exists, which also leaves the bar empty.
					this.RctAccountColorBar.Fill = TryFindResource("ColorLabel" + ac.ToString()) as System.Windows.Media.Brush;
				}
			}
		}


		// ===============================================================================
		// |
		// |   概要:   ツイート種別をセットする。
		// |
		// -------------------------------------------------------------------------------
		public TweetType TweetType {
			set {
				TweetType TweetType = value;
				// UnReTweet is shown with the Tweet label and colour rather than its own.
				if (TweetType == TweetType.UnReTweet) {
					TweetType = TweetType.Tweet;
				}

				this.LblTweetType.Text = TweetType.ToString();

				System.Windows.Media.Brush br = TryFindResource("ColorTweetType_" + TweetType.ToString()) as System.Windows.Media.Brush;
				// With no brush named "ColorTweetType_" plus the type, the earlier foreground and
				// bar fill stay as they were.
				if (br != null) {
					this.LblTweetType.Foreground = br;
					this.RctTypeColorBar.Fill = br;
				}

			}
		}


		public string SendTo {
			set {
				this.LblTweetTo.Text = value;
				// An unknown recipient leaves the user bar's previous fill untouched instead of
				// clearing it.
				if (AXSetting.UserList.ContainsKey(value)) {
					// ユーザー固有の色がある場合はそれも設定
					this.RctUserColorBar.Fill = TryFindResource("ColorLabel" + AXSetting.UserList[value].Color.Value.ToString()) as System.Windows.Media.Brush;
				}
			}
		}


		// ===============================================================================
		// |
		// |   概要:   ツイート本文をセットする。
		// |
		// -------------------------------------------------------------------------------
		public string Tweet {
			set {
				this.TxtTweet.Text = value;
			}
		}

		// ===============================================================================
		// |
		// |   概要:   添付画像をセットする。
		// |
		// -------------------------------------------------------------------------------
		public string FileName {
			set {
				// Null or empty hides the image area; Hidden keeps its layout space, unlike
				// Collapsed.
				if (string.IsNullOrEmpty(value)) {
					this.ImgAttach.Source = null;
					this.GrdAttachImage.Visibility = System.Windows.Visibility.Hidden;
				} else {
					this.GrdAttachImage.Visibility = System.Windows.Visibility.Visible;
					// Decoding is queued at Background priority so the panel appears first. The
					// value must be an absolute URI string, since the Uri constructor throws on a
					// relative one, and it would throw inside this callback.
					this.Dispatcher.BeginInvoke(new System.Action(delegate() {
						this.ImgAttach.Source = new BitmapImage(new System.Uri(value));
					}), System.Windows.Threading.DispatcherPriority.Background, null);
				}
			}
		}

		// ===============================================================================
		// |
		// |   概要:   ロード完了時の処理
		// |
		// -------------------------------------------------------------------------------
		protected override void OnLoad() {
			// ユーザーが一人の場合にはアカウント情報は表示をしない
			if (AXSetting.Accounts.Values.Count == 1) {
				// The area stays visible for zero accounts or for more than one.
				this.GrdAccount.Visibility = Visibility.Hidden;
			}
		}
	}
} // end of namespace
