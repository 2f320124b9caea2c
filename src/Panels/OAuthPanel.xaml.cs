/*
 * Runs the Twitter PIN-based OAuth sign-in inside an embedded browser. The constructor asks
 * TweetUtility.Auth for an authorization link and request token, then navigates to the link. When
 * the authorization page finishes loading, the PIN is read from the page into a text box and the
 * OK button is made to blink and take focus. OnOK exchanges the token and PIN for credentials and
 * exposes them through read-only properties. If that fails, it shows a message and marks the event
 * handled.
 */
using System.Text.RegularExpressions;
using System.Windows;

namespace PeldeVia.Panels {

	/// <summary>
	/// OAuth認証用のコントロール
	/// </summary>
	public partial class OAuthPanel : AXPanelBase {
		/// <summary>
		/// Filled by GetAuthorizationLink in the constructor and needed later by GetAuth; the token
		/// and the PIN must come from the same request.
		/// </summary>
		private string authToken = string.Empty;

		public OAuthPanel() {
			InitializeComponent();

			ParentWindowChanged += delegate(object s, System.EventArgs e) {
				// Runs on every ParentWindow assignment, so the dialog has AllowsTransparency
				// turned off whenever this panel is attached.
				this.ParentWindow.AllowsTransparency = false;
			};

			// パネルタイトルセット
			this.Title = "Twitter 認証";

			string authLink = string.Empty;
			TweetUtility.Auth.GetAuthorizationLink(out authLink, out this.authToken);

			this.WebMain.Source = new System.Uri(authLink);
			this.WebMain.LoadCompleted += this.WebMain_LoadCompleted;

			this.TxtGuidMessage.Text = "UserNameとPasswordを入力して「連携アプリを認証」してください。";
		}

		// ===============================================================================
		// |
		// |   概要:   Webのロードが完了したときに表示をエミュレートする。
		// -------------------------------------------------------------------------------
		private void WebMain_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e) {
			// An exact string comparison, so any other page, including a redirected or
			// query-bearing address, is ignored.
			if (e.Uri.OriginalString == "https://api.twitter.com/oauth/authorize") {
				// Captures the digits inside a code tag; for example "<code>1234567</code>" puts
				// 1234567 into the box. Without a match the box keeps its text, and the user can
				// type the PIN.
				Regex reg = new Regex(@"<code>(\d+)</code>", RegexOptions.IgnoreCase);
				dynamic doc = this.WebMain.Document;

				Match match = reg.Match((string)doc.body.innerHTML);
				if (match.Success) {
					this.TxtPinCode.Text = match.Result("${1}");
				}

				this.TxtGuidMessage.Text = "画面に表示されているPinCodeと下部に表示されているPinCodeを確認し「OK」ボタンを押して認証を完了します。";
				
				// Blink comes before Focus so the restyled button is the one that receives focus.
				this.OkButtonStatus = ButtonStatus.Blink;
				this.OkButtonStatus = ButtonStatus.Focus;
			}
		}

		public string AccessToken {
			get;
			private set;
		}

		public string TokenSecret {
			get;
			private set;
		}

		public string UserID {
			get;
			private set;
		}

		protected override void OnOK(RoutedEventArgs e) {
			// The PIN is trimmed, so a box that holds only spaces is treated as empty and gets the
			// same message as a failed exchange.
			string pinCode = (this.TxtPinCode.Text ?? string.Empty);
			pinCode = pinCode.Trim();
			if (pinCode.Length > 0) {
				string userID;
				string accessToken;
				string secret;
				if (TweetUtility.Auth.GetAuth(this.authToken, pinCode, out userID, out accessToken, out secret)) {

					this.AccessToken = accessToken;
					this.TokenSecret = secret;
					this.UserID = userID;
				} else {
					MessageManager.ShowMessage(this.ParentWindow, "MSG01001");
					// Setting Handled reports the failure back through the routed args that the
					// caller passed to ExecuteOK; the credential properties stay unset.
					e.Handled = true;
				}
			} else {
				MessageManager.ShowMessage(this.ParentWindow, "MSG01001");
				e.Handled = true;
			}
		}
	}
} // end of namespace
