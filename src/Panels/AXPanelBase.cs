/*
 * Base ContentControl for the panels shown inside an AXDialog. Callers assign ParentWindow, which
 * raises ParentWindowChanged so subclasses can adjust the dialog. They hand over the dialog's OK
 * and cancel buttons through SetButton, then call Load and ExecuteOK, which forward to the
 * overridable OnLoad and OnOK hooks. Subclasses change those buttons only through the write-only
 * OkButtonStatus and CancelButtonStatus, which share SetButtonStatus and keep one blink flag per
 * button. Close passes the result to the parent dialog's CloseWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PeldeVia.Panels {
	/// <summary>
	/// AXTweeetに表示するパネルの基本クラスです。
	/// </summary>
	public class AXPanelBase : ContentControl {

		#region [ IDE Code ]

		// ===============================================================================
		// |
		// |   ボタンの表示状態を表す列挙子
		// |
		// -------------------------------------------------------------------------------
		protected enum ButtonStatus {
			Default,
			Visible,
			Hidden,
			Blink,
			Focus
		}

		#endregion

		#region [ Private Property ]
		// 親ウィンドウのプロパティ
		private AXDialog parentWindow = null;
		#endregion


		#region [ Public Property ]

		/// <summary>
		/// Subclasses set this in their constructors; nothing in this class reads it.
		/// </summary>
		public string Title {
			get;
			set;
		}

		/// <summary>
		/// キャンセルボタンを表示するかどうかを表す値
		/// </summary>
		public virtual bool ShowCancel {
			// Has no setter, so each subclass fixes the value by overriding; the base answer is
			// true.
			get { return true; }
		}

		/// <summary>
		/// マージンを使用するかを表す値
		/// </summary>
		public virtual bool UseMargin {
			get { return true; }
		}

		#endregion

		#region [ Event ]
		// 親ウィンドウの変更時
		protected event EventHandler ParentWindowChanged;
		#endregion


		// ===============================================================================
		// |
		// |   プロパティ情報
		// |   説明:     *必須プロパティです。 親ウィンドウのプロパティです。
		// |
		// -------------------------------------------------------------------------------
		public AXDialog ParentWindow {
			// The event fires on every assignment, including null and the same value again, and
			// only after the field is stored, so handlers read the new window through this
			// property.
			get { return this.parentWindow; }
			set {
				this.parentWindow = value;
				// プロパティが変わったことをハンドラに知らせる
				if (ParentWindowChanged != null) {
					ParentWindowChanged(this, new EventArgs());
				}
			}
		}

		// ===============================================================================
		// |
		// |   ボタンの値をセットする
		// |   説明:     起動パネルのボタンをセットする
		// |
		// -------------------------------------------------------------------------------
		private Button okButton;
		private Button cancelButton;
		/// <summary>
		/// Must be called before any button status is set, because every case in SetButtonStatus
		/// dereferences the stored button.
		/// </summary>
		public void SetButton(Button ok, Button cancel) {
			this.okButton = ok;
			this.cancelButton = cancel;
		}

		// ===============================================================================
		// |
		// |   OKが押された時の処理
		// |   説明:     OKボタンが押された場合に実行される処理です。
		// |
		// -------------------------------------------------------------------------------
		public void ExecuteOK(RoutedEventArgs e) {
			// The routed args are passed through so an override can set Handled; OAuthPanel does
			// this when authentication fails.
			OnOK(e);
			return;
		}
		protected virtual void OnOK(RoutedEventArgs e) {
			return;
		}

		// ===============================================================================
		// |
		// |   表示完了時の処理
		// |   説明:     パネルが表示された時に実行される処理です。
		// |
		// -------------------------------------------------------------------------------
		public void Load() {
			OnLoad();
			return;
		}
		protected virtual void OnLoad() {
			return;
		}

		// ===============================================================================
		// |
		// |   パネルを終了させる。
		// |   説明:     値が渡された場合はその値を元にDialogResultを設定する
		// |
		// -------------------------------------------------------------------------------
		protected void Close(bool result) {
			// Needs ParentWindow to be assigned first, since it is dereferenced here without a
			// check.
			this.parentWindow.CloseWindow(result);
		}


		// ===============================================================================
		// |
		// |   OKボタンのステータス状態をセットします。
		// |
		// -------------------------------------------------------------------------------
		private bool isOkButtonBlink = false;
		/// <summary>
		/// These flags record whether the blink style is applied, so a repeated Blink does nothing
		/// and Default only restores the style after a Blink.
		/// </summary>
		private bool isCancelButtonBlink = false;
		protected ButtonStatus OkButtonStatus {
			set {
				// The flag goes by ref so SetButtonStatus updates the field of this button and not
				// a copy.
				SetButtonStatus(this.okButton, value, ref this.isOkButtonBlink);
			}
		}

		protected ButtonStatus CancelButtonStatus {
			set {
				SetButtonStatus(this.cancelButton, value, ref this.isCancelButtonBlink);
			}
		}

		// ===============================================================================
		// |
		// |   ボタンの状態をセットします。
		// |
		// -------------------------------------------------------------------------------
		private void SetButtonStatus(Button button, ButtonStatus buttonStatus, ref bool isButtonBlink) {
			switch (buttonStatus) {
				// 点滅表示
				case ButtonStatus.Blink: {
					// Example: Blink, Blink, Default swaps the style on the first call, skips the
					// second, and restores the normal style on the third.
					if (isButtonBlink == false) {
						isButtonBlink = true;
						button.Style = FindResource("ButtonBlinkStyle") as Style;
						// Builds the new template at once instead of waiting for the next layout
						// pass.
						button.ApplyTemplate();
					}
					break;
				}
				// デフォルトの表示
				case ButtonStatus.Default: {
					if (isButtonBlink == true) {
						isButtonBlink = false;
						// Looks up the implicit Button style keyed by type; FindResource throws if
						// no such resource exists.
						button.Style = FindResource(typeof(Button)) as Style;
					}
					break;
				}
				case ButtonStatus.Focus: {
					// Focus leaves the blink flag and visibility unchanged, so it can follow Blink
					// without undoing it.
					button.Focus();
					break;
				}
				// 表示
				case ButtonStatus.Visible: {
					if (button.Visibility != Visibility.Visible) {
						button.Visibility = Visibility.Visible;
					}
					break;
				}
				// 非表示状態時
				case ButtonStatus.Hidden: {
					if (button.Visibility != Visibility.Collapsed) {
						button.Visibility = Visibility.Hidden;
					}
					break;
				}
			}
		}
	}
} // end of namespace
