/*
 * Implements a tweet input control that sorts typed text into a tweet, reply or direct message,
 * counts the characters left, manages an image attachment, and raises the Tweet event for whatever
 * does the actual sending. Text reaches the box by typing, through the user and hashtag pickers,
 * or through TweetManager.Current.SetTweet, which preloads a type, text, account and target IDs
 * into tweetEventArgs. TextChanged reclassifies the text on each edit. SendTweet classifies it
 * again, builds a new TweetEventArgs with the selected account and attachment, and raises it with
 * Complete and Failed callbacks. tweetType, tweetEventArgs and attachedFile are the state these
 * steps share, and ClearTweet resets all three along with the read-only and button state. The
 * parent ExpandPanel, found on Loaded, is opened when a tweet is preloaded and after a failure,
 * and closed after sending unless settings keep it open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using PeldeVia.Setting;
using PeldeVia.UI;
using Microsoft.Win32;
using TweetUtility;

namespace PeldeVia
{
    /// <summary>
    /// 入力画面
    /// </summary>
    public partial class TweetBox : System.Windows.Controls.UserControl
    {
        /// <summary>ユーザー名を表す正規表現</summary>
        private Regex userReg = new Regex(@"([A-Za-z0-9_])+ ", RegexOptions.Compiled);
        // 入力文字数
        private int CONST_MAX_CHAR = 140;

        /// <summary>
        /// 投げるイベント
        /// </summary>
        [Browsable(true)]
        public event EventHandler<TweetEventArgs> Tweet;

        /// <summary>このツイートの種類</summary>
        private TweetType tweetType;
        /// <summary>ツイート時の引数</summary>
        private TweetEventArgs tweetEventArgs;
        /// <summary>添付ファイル</summary>
        private FileInfo attachedFile;


        //--------添付
        /// <summary>親ウィンドウ</summary>
        private Window parentWindow;
        /// <summary>パネル(ペット的に住んでいる)</summary>
        private ExpandPanel panel;
        /// <summary>メッセージボックスの状態</summary>
        private bool isExpand;
        /// <summary>メッセージボックスの広げるアニメーション処理</summary>
        private MoveAnimation<double> expandMessageBox;

        /// <summary>
        /// 種類を表す色に変更
        /// </summary>
        public TweetType TweetType
        {
            set
            {
                tweetType = value;

                // UnReTweet is shown as Tweet, so the two share the label text and the colour
                // resource; the tweetType field still keeps UnReTweet.
                TweetType displayKind = value;
                if (displayKind == TweetType.UnReTweet)
                    displayKind = TweetType.Tweet;

                this.LblTweetType.Content = displayKind.ToString();

                // The brush key is built from the shown kind's name, so Reply looks up
                // ColorTweetTypeTrans_Reply; if no such resource exists, TryFindResource gives
                // null and the bar keeps its previous fill.
                if (this.TryFindResource("ColorTweetTypeTrans_" + displayKind.ToString()) is System.Windows.Media.Brush brush)
                {
                    this.RctTypeColorBar.Fill = brush;
                }
            }
        }


        /// <summary>
        /// 初期化
        /// </summary>
        public TweetBox()
        {
            InitializeComponent();

            // The counter starts at the full 140 because the box starts empty.
            this.LblCharNum.Text = CONST_MAX_CHAR.ToString();
            this.TxtTweet.Text = string.Empty;

            // Tweets preloaded elsewhere in the program arrive through this shared manager event
            // and are handled by Current_SetTweet.
            TweetManager.Current.SetTweet += new EventHandler<TweetEventArgs>(this.Current_SetTweet);

            // When the account list changes, the combo box is rebuilt and the colour refreshed in
            // the same order as on Loaded, because AccountSelectChange reads the selection that
            // SetAccount makes.
            AXSetting.Accounts.Changed += (s, e) =>
            {
                this.SetAccount();
                this.AccountSelectChange();
            };
            // Animates this control's Height; the SizeChanged handler below drives it.
            this.expandMessageBox = new MoveAnimation<double>(this, FrameworkElement.HeightProperty);
            this.SizeChanged += (s, e) =>
            {
                // isExpand makes the animation run only when the width crosses 420, not on every
                // resize. At 500 wide with isExpand true, the control shrinks from its current
                // height to 110 and clears the flag. Later resizes above 420 do nothing until it
                // narrows again and grows to 140.
                if (this.ActualWidth > 420)
                {
                    if (this.isExpand)
                    {
                        this.isExpand = false;
                        this.expandMessageBox.Move(this.Height, 110);
                    }
                }
                else
                {
                    if (!this.isExpand)
                    {
                        this.isExpand = true;
                        this.expandMessageBox.Move(this.Height, 140);
                    }
                }
            };

            // 表示設定の変更を受け取る
            AXSetting.Style.Changed += (s, e) =>
                {
                    // Only settings flagged IsChanged are applied again, so a style change that
                    // touched neither input font value leaves the box as it is.
                    if (AXSetting.Style.TweetInputFont.IsChanged) this.TxtTweet.FontFamily = AXSetting.Style.TweetInputFont.Value;
                    if (AXSetting.Style.TweetInputFontSize.IsChanged) this.TxtTweet.FontSize = AXSetting.Style.TweetInputFontSize.Value;
                };

        }

        /// <summary>
        /// 読み込んだ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The parent lookups are skipped in the designer; panel and parentWindow are used
            // later by Current_SetTweet, SendTweet and message dialogs, so those paths expect
            // Loaded to have run.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // 親ウィンドウを取っておく
                this.parentWindow = this.GetParent<Window>();
                // パネルを取っておく
                this.panel = this.GetParent<ExpandPanel>();
            }

            // The account list and colour are built here as well as on account changes, so a
            // selection and its colour exist once the control is shown.
            this.SetAccount();
            this.AccountSelectChange();

            // フォントとフォントサイズの設定
            this.TxtTweet.FontSize = AXSetting.Style.TweetInputFontSize.Value;
            this.TxtTweet.FontFamily = AXSetting.Style.TweetInputFont.Value;
        }


        /// <summary>
        /// Preloads the box with a tweet handed over through TweetManager and opens the panel so
        /// the user can finish or confirm it.
        /// </summary>
        private void Current_SetTweet(object sender, TweetEventArgs e)
        {
            // Clearing first resets the read-only state, buttons, attachment and tweetEventArgs,
            // so nothing from an earlier preload carries into this one.
            ClearTweet();

            // The type is set before the text because assigning Text raises TextChanged, which
            // reclassifies using tweetType. With ReTweet already stored, a retweet's text stays
            // ReTweet instead of being turned into a Tweet or Reply.
            this.TweetType = e.Type;
            this.TxtTweet.Text = e.Tweet;
            this.CmbAccount.SelectedValue = e.AccountID;
            // If the requested account is not in the list, the first account is selected instead.
            if (this.CmbAccount.SelectedIndex == -1)
                this.CmbAccount.SelectedIndex = 0;
            
            // For UnReTweet the caret goes to the start, so typed words land ahead of the
            // preloaded text.
            if (e.Type == TweetType.UnReTweet)
            {
                // フォーカスとカレット位置
                this.TxtTweet.CaretIndex = 0;
            }
            else if (e.Type == TweetType.ReTweet)
            {
                // A retweet's text cannot be edited, and attaching, adding hashtags and adding
                // users are disabled; ClearTweet undoes each of these.
                this.TxtTweet.IsReadOnly = true;
                this.BdrTweetText.Background = this.FindResource("SimpleTextBoxBackground_ReadOnly") as System.Windows.Media.Brush;
                this.BtnAttach.IsEnabled = false;
                this.BtnHashtag.IsEnabled = false;
                this.BtnUser.IsEnabled = false;
            }

            // Kept so SendTweet can reuse the preloaded type, ReplyToStatusID and TargetStatusID.
            tweetEventArgs = e;

            this.panel.IsOpened = true;
        }


        /// <summary>
        /// ツイートする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.SendTweet();
        }


        /// <summary>
        /// ツイートを送信する
        /// </summary>
        private void SendTweet()
        {
            // 何かかかれているなら
            if (!string.IsNullOrEmpty(this.TxtTweet.Text))
            {
                // 受け取るイベントが設定されているなら
                if (this.Tweet != null)
                {
                    // アカウントID
                    string accountID = CmbAccount.SelectedValue as string;
                    // With nothing selected, the first configured account is used; with no
                    // accounts at all, a message is shown and nothing is sent.
                    if (accountID == null)
                    {
                        if (AXSetting.Accounts.Values.Count > 0)
                            accountID = AXSetting.Accounts[0].UserID.Value;
                        else
                        {
                            MessageManager.ShowMessage(this.parentWindow, "MSG10001");
                            return;
                        }
                    }


                    // tweet is what gets sent and sendText is what the confirmation dialog shows.
                    // They differ for replies: sendText has the leading @name removed, but tweet
                    // keeps it.
                    string tweet = this.TxtTweet.Text ?? string.Empty;
                    string sendTo = null;
                    string sendText = tweet;
                    
                    // 種類判別
                    TweetType sendType = tweetEventArgs?.Type ?? TweetType.Tweet;
                    // The starting type is the preloaded one, or Tweet. Only ReTweet survives;
                    // every other type is worked out again from the text. For a direct message,
                    // tweet itself is rewritten: "d alice hi" becomes "hi" with sendTo alice, so
                    // the prefix is not sent as text. For ReTweet, sendTo stays empty.
                    CheckTweetType(sendType, ref tweet, out sendType, out sendTo, out sendText);

                    // Confirmation is a per-account setting. A dialog result of false leaves the
                    // method at once, so the text, attachment and panel stay as they were.
                    if (AXSetting.Accounts[accountID].ConfirmTweet.Value)
                    {
                        // 送信前に確認
                        if (AXDialog.ShowDialog(this.parentWindow, new PeldeVia.Panels.ConfirmTweetPanel()
                        {
                            Tweet = sendText,
                            TweetType = sendType,
                            AccountID = accountID,
                            SendTo = sendTo,
                            FileName = attachedFile != null ? attachedFile.FullPath : null
                        }).Result == false)
                        {
                            return;
                        }
                    }

                    // When enabled, each new hashtag in the sent text is recorded in the hashtag
                    // group named AutoTweet, which is created if it is not found.
                    if(AXSetting.Group.AutomaticAppendTweetHashtag.Value)
                    {
                        // ハッシュタグを自動追加する
                        // 自動ツイートグループを取得する
                        var hashtagGroup = AXSetting.HashtagGroup.Values.FirstOrDefault(g => g.Name.Value == "AutoTweet");
                        if (hashtagGroup == null)
                        {
                            hashtagGroup = TweetUtility.Group.CreateHashtagGroup("AutoTweet");
                        }

                        // Tracks whether any tag was actually added, so the settings file is
                        // written only when something changed.
                        bool isAddHashtag = false;
                        // 入力ツイートにハッシュタグがあるなら
                        string v = tweet.Replace("\r\n", "\n");
                        foreach (var lst in v.Split('\n'))
                        {
                            foreach (var block in lst.Split(' '))
                            {
                                var matches = Const.hashTagRegex.Matches(block);
                                if (matches.Count > 0)
                                {
                                    // Leading half-width and full-width hash signs are trimmed so
                                    // only the tag name is stored; a match of ＃news stores news.
                                    var hashtags = matches.Cast<Match>().Select(m => m.Value.TrimStart('#', '＃')).ToList();
                                    hashtags.ForEach(hashtag => 
                                        {
                                            // Tags for which ExistHashtag returns true are not
                                            // added again.
                                            if (!TweetUtility.Group.ExistHashtag(hashtag))
                                            {
                                                // ハッシュタググループに追加していく
                                                TweetUtility.Group.AddHashtagItem(hashtag, hashtagGroup);
                                                isAddHashtag = true;
                                            }
                                        });
                                }
                            }
                        }

                        if (isAddHashtag)
                        {
                            // 設定を保存する
                            AXSetting.SaveFile();
                        }
                    }
                    
                    // 送信する
                    this.Tweet(this, new TweetEventArgs()
                    {
                        AccountID = accountID,
                        Tweet = tweet,
                        Date = DateTime.Now,
                        ReplyToStatusID = tweetEventArgs?.ReplyToStatusID ?? 0,
                        SendToUserID = sendTo,
                        TargetStatusID = tweetEventArgs?.TargetStatusID ?? 0,
                        Type = sendType,
                        AttachedFile = attachedFile,
                        Complete = () =>
                        {
                            // Complete and Failed are called by the event's receiver. On success
                            // the whole box is reset, including the attachment and the preloaded
                            // arguments.
                            this.ClearTweet();
                        },
                        Failed = () =>
                        {
                            // The panel is closed right after this event is raised unless
                            // TweetBoxStaysOpen is set. A failure reopens it and leaves the text
                            // in place so it can be sent again.
                            this.panel.IsOpened = true;
                        }
                    });
                }

                // 毎回閉じるか
                if (AXSetting.Tweet.TweetBoxStaysOpen.Value == false)
                {
                    // パネルを閉じる
                    this.panel.IsOpened = false;
                }
            }
        }



        /// <summary>
        /// クリアボタンを押した
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            this.ClearTweet();
        }


        /// <summary>
        /// ツイートの種類を確認
        /// </summary>
        /// <param name="message"></param>
        /// <param name="type"></param>
        private void CheckTweetType(TweetType type, ref string message, out TweetType outType, out string sendToUserID, out string sendMessage)
        {
            // Defaults are no recipient, an unchanged message and the incoming type; they survive
            // only for ReTweet.
            sendToUserID = string.Empty;
            sendMessage = message;
            outType = type;

            // Other types are checked in order: direct message first, then reply, otherwise Tweet.
            // Only the direct message check rewrites message through ref; the reply check leaves
            // message as it is and returns the stripped text in sendMessage.
            if (type != TweetType.ReTweet)
            {
                outType = TweetType.Tweet;
                if (this.CheckDirectMessage(ref message, out sendToUserID))
                {
                    outType = TweetType.DirectMessage;
                }
                else if (this.CheckReplyMessage(message, out sendMessage, out sendToUserID))
                {
                    outType = TweetType.Reply;
                }
            }
        }



        /// <summary>
        /// Reclassifies the text on each edit so the type label and colour follow what is typed,
        /// then updates the counter of characters left.
        /// </summary>
        private void TxtTweet_TextChanged(object sender, TextChangedEventArgs e)
        {
            string message = this.TxtTweet.Text ?? string.Empty;
            string sendToUserID;
            string sendmsg;
            TweetType type;
            // message is passed by ref, so for a direct message the count below leaves out the "D
            // name " prefix: "D alice hello" counts as "hello", leaving 135. A reply's @name still
            // counts.
            this.CheckTweetType(this.tweetType, ref message, out type, out sendToUserID, out sendmsg);
            this.TweetType = type;



            // For example, 125 characters leave 15, which is under 20 and shows the warning brush.
            // 141 characters leave -1 and show the error brush. 20 or more left shows the normal
            // brush.
            int leftChar = CONST_MAX_CHAR - message.Length;
            this.LblCharNum.Text = leftChar.ToString();
            // まだ入力できるか
            if (leftChar < 0)
            {
                // エラー
                this.LblCharNum.Foreground = this.FindResource("Color_ErrorForeground") as System.Windows.Media.Brush;
            }
            else if (leftChar < 20)
            {
                // ウォーニング
                this.LblCharNum.Foreground = this.FindResource("Color_WarningForeground") as System.Windows.Media.Brush;
            }
            else
            {
                // 変更なし
                this.LblCharNum.Foreground = this.FindResource("Color_NormalForeground") as System.Windows.Media.Brush;
            }
        }


        /// <summary>
        /// ダイレクトメッセージか確認
        /// </summary>
        /// <param name="message"></param>
        /// <param name="sendToUserID"></param>
        /// <returns></returns>
        private bool CheckDirectMessage(ref string message, out string sendToUserID)
        {
            // ダイレクトメッセージのコードか
            bool isDirectMessage = false;
            sendToUserID = string.Empty;

            // Only an uppercase or lowercase D followed by a space starts a direct message.
            if (message.StartsWith("D ") || message.StartsWith("d "))
            {
                // ユーザ名が入っているか
                Match userMatch = this.userReg.Match(message.Substring(2));
                // userReg needs a run of letters, digits or underscores followed by a space, and
                // Index 0 requires that run right after the prefix. For "D alice hi", Substring(2)
                // is "alice hi" and the match is "alice " of length 6, so sendToUserID is alice
                // and message becomes "hi". "D alice" with no trailing space does not match and
                // stays a Tweet.
                if (userMatch.Success && userMatch.Index == 0)
                {
                    // ダイレクトメッセージで決定
                    isDirectMessage = true;
                    sendToUserID = userMatch.Value.Trim();

                    // ユーザ名を取っ払う
                    message = message.Substring(2 + userMatch.Length);
                }
            }

            return isDirectMessage;
        }



        /// <summary>
        /// リプライメッセージか確認
        /// </summary>
        /// <param name="message"></param>
        /// <param name="text"></param>
        /// <param name="replyToUserID"></param>
        /// <returns></returns>
        private bool CheckReplyMessage(string message, out string text, out string replyToUserID)
        {
            // リプライのコードか
            bool isReplyMessage = false;
            replyToUserID = string.Empty;
            text = message;

            // Replies are detected the same way after a single @. For "@bob thanks" the match is
            // "bob ", so replyToUserID is bob and text is "thanks"; "@bob" alone does not qualify.
            if (message.StartsWith("@"))
            {
                // ユーザ名が入っているか
                Match userMatch = this.userReg.Match(message.Substring(1));
                if (userMatch.Success && userMatch.Index == 0)
                {
                    // リプライで決定
                    isReplyMessage = true;
                    replyToUserID = userMatch.Value.Trim();

                    // ユーザ名を取っ払う
                    text = message.Substring(1 + userMatch.Length);
                }
            }

            return isReplyMessage;
        }


        private void TxtTweet_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            this.BdrTweetText.BorderBrush = this.FindResource("SimpleTextBoxBorder_Focus") as System.Windows.Media.Brush;
        }

        private void TxtTweet_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // The border stays highlighted while the mouse is over the box or it has focus. Each
            // leave handler resets it only when the other condition no longer holds.
            if (!this.TxtTweet.IsMouseOver)
            {
                this.BdrTweetText.BorderBrush = this.FindResource("SimpleTextBoxBorder") as System.Windows.Media.Brush;
            }
        }

        private void TxtTweet_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.BdrTweetText.BorderBrush = this.FindResource("SimpleTextBoxBorder_Focus") as System.Windows.Media.Brush;
        }

        private void TxtTweet_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!this.TxtTweet.IsFocused)
            {
                this.BdrTweetText.BorderBrush = this.FindResource("SimpleTextBoxBorder") as System.Windows.Media.Brush;
            }
        }


        /// <summary>
        /// ツイートをリセットする
        /// </summary>
        private void ClearTweet()
        {
            // ツイートボックス
            this.TxtTweet.Clear();
            // Undoes the retweet lock set by Current_SetTweet.
            this.TxtTweet.IsReadOnly = false;
            this.BdrTweetText.Background = this.FindResource("SimpleTextBoxBackground") as System.Windows.Media.Brush;
            this.BtnAttach.IsEnabled = true;
            this.BtnHashtag.IsEnabled = true;
            this.BtnUser.IsEnabled = true;

            // ツイート３タイプ
            this.TweetType = TweetType.Tweet;
            // Dropping the preloaded arguments makes the next send start as a plain Tweet with
            // zero reply and target IDs.
            this.tweetEventArgs = null;

            // 添付をやめる
            this.attachedFile = null;
            // Both the attachment data and its thumbnail are removed, so what is sent and what is
            // shown agree.
            this.ClearImgAttach();
        }

        /// <summary>
        /// キー入力
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtTweet_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only a plain Return counts. When the IME used the key, for example to confirm a
            // conversion, ImeProcessedKey is set and nothing is sent.
            if (e.Key == Key.Return && e.ImeProcessedKey == Key.None)
            {
                // Enterキーで送るか、Ctrl + Enterキーで送るか
                switch (AXSetting.Tweet.TweetEnterKey.Value)
                {
                    // In Enter mode, plain Enter sends and marks the key handled so no newline is
                    // typed. Ctrl+Enter inserts a line break through the editing command.
                    // Shift+Enter returns without handling, leaving the key to the text box and
                    // other handlers.
                    case AXSetting.TweetEnter.Enter:
                        {
                            // Enterキーが押された場合で、Ctrlが押されているなら
                            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                // コミットせず改行のみ行う
                                EditingCommands.EnterLineBreak.Execute(null, this.TxtTweet);
                            }
                            else if (Keyboard.IsKeyDown(Key.LeftShift))
                            {
                                // 改行します
                                return;
                            }
                            else if (Keyboard.IsKeyDown(Key.RightShift))
                            {
                                // 10月9日 Shift + エンターをホットキーにするための修正
                                return;
                            }
                            else
                            {
                                // ツイートする
                                this.SendTweet();
                                e.Handled = true;
                            }
                        }
                        break;
                    // In CtrlEnter mode only Ctrl+Enter sends; plain Enter and Shift+Enter are
                    // left unhandled for the text box and other handlers.
                    case AXSetting.TweetEnter.CtrlEnter:
                        {

                            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                // ツイートする
                                this.SendTweet();
                                e.Handled = true;
                            }
                            else if (!(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)))
                            {
                                // コミットせず改行のみ行う
                            }
                            else
                            {
                                // 10月9日 Shift +エンターをホットキーにするための修正
                                return;
                            }
                        }
                        break;
                    // In ShiftEnter mode Ctrl comes first and inserts a line break, Shift+Enter
                    // sends, and plain Enter is left to the text box.
                    case AXSetting.TweetEnter.ShiftEnter:
                        {
                            // Shift + Enterキーが押された場合で、Ctrlが押されているなら
                            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                // コミットせず改行のみ行う
                                EditingCommands.EnterLineBreak.Execute(null, this.TxtTweet);
                            }
                            else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                            {
                                // ツイートする
                                this.SendTweet();
                                e.Handled = true;
                            }
                            else
                            {
                                // そのまま改行する
                            }
                        }
                        break;
                }
            }
        }


        #region アカウント
        /// <summary>
        /// アカウントのセットを行う
        /// </summary>
        private void SetAccount()
        {
            // Each account becomes a pair whose name and value are both its UserID, so the
            // selected value and the shown text are the same ID.
            this.CmbAccount.ItemsSource = AXSetting.Accounts.Values.Select(x => new NameValuePair<string, string>(x.UserID.Value, x.UserID.Value));
            this.CmbAccount.SelectedValuePath = "Name";
            this.CmbAccount.DisplayMemberPath = "Value";
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                // Without a default user the first entry is selected; otherwise the default
                // account's UserID is selected by value.
                if (string.IsNullOrEmpty(AXSetting.General.DefaultUserID.Value))
                {
                    this.CmbAccount.SelectedIndex = 0;
                }
                else
                {
                    this.CmbAccount.SelectedValue = AXSetting.Accounts[AXSetting.General.DefaultUserID.Value].UserID.Value;
                }
            }

            // With zero or one account there is nothing to choose, so the combo box is collapsed;
            // SendTweet still falls back to the first account when nothing is selected.
            if (AXSetting.Accounts.Values.Count < 2)
            {
                this.CmbAccount.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.CmbAccount.Visibility = Visibility.Visible;
            }
        }

        private void CmbAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.AccountSelectChange();
        }

        /// <summary>
        /// アカウントを変更した
        /// </summary>
        private void AccountSelectChange()
        {
            // 色を変える
            string strAccountID = null;
            if (this.CmbAccount.SelectedValue != null)
            {
                // The account ID is read through reflection from the selected item's property
                // named by SelectedValuePath, which SetAccount sets to Name.
                strAccountID = this.CmbAccount.SelectedItem.GetType().GetProperty(this.CmbAccount.SelectedValuePath)
                       .GetValue(this.CmbAccount.SelectedItem, null) as string;
            }

            SetAccountColor(strAccountID);
        }

        /// <summary>
        /// アカウントに色をつける
        /// </summary>
        /// <param name="accountID"></param>
        private void SetAccountColor(string accountID)
        {
            // With no account ID the colour stays None and the marker is emptied. Otherwise the
            // resource key is ColorLabel plus the colour's enum name, and a missing resource also
            // leaves Fill null.
            AXSetting.AccountColor color = AXSetting.AccountColor.None;
            if (!string.IsNullOrEmpty(accountID))
                color = AXSetting.Accounts[accountID].Color.Value;

            if (color == AXSetting.AccountColor.None)
                this.RctAccountColor.Fill = null;
            else
                this.RctAccountColor.Fill = this.TryFindResource("ColorLabel" + color.ToString()) as System.Windows.Media.Brush;
        }


        #region ポップアップメニュー関係
        /// <summary>
        /// ユーザー追加を押した
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnUser_Click(object sender, RoutedEventArgs e)
        {
            // 表示
            this.PopAdduser.IsOpen = true;
        }

        /// <summary>
        /// OKを押した
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LstAddUser_ClickOK(object sender, RoutedEventArgs e)
        {
            // Only a selected user inserts text; the popup closes either way.
            var user = this.LstAddUser.SelectedItem as AXSetting.UserInfo;
            if (user != null)
            {
                // 入力欄に追加する
                string v = "@" + user.UserID.Value + " ";
                // The "@name " text goes in at the caret, or becomes the whole text when the box
                // is empty. The caret is then moved past what was inserted; it is read first,
                // because setting Text puts it back at the start.
                int caretIndex = this.TxtTweet.CaretIndex;
                if (string.IsNullOrEmpty(this.TxtTweet.Text))
                    this.TxtTweet.Text = v;
                else
                    this.TxtTweet.Text = this.TxtTweet.Text.Insert(caretIndex, v);

                this.TxtTweet.CaretIndex = caretIndex + v.Length;
            }

            // ポップアップを閉じる
            this.PopAdduser.IsOpen = false;
        }


        /// <summary>
        /// キャンセルを押した
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LstAddUser_ClickCancel(object sender, RoutedEventArgs e)
        {
            // ポップアップを閉じる
            this.PopAdduser.IsOpen = false;
        }



        /// <summary>
        /// ハッシュタグ追加を押した
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnHashtag_Click(object sender, RoutedEventArgs e)
        {
            // 表示
            this.PopAddHashtag.IsOpen = true;
        }

        /// <summary>
        /// OKを押した
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LstAddHashtag_ClickOK(object sender, RoutedEventArgs e)
        {
            // Unlike user names, the hashtag is added at the end with a leading space, so the tag
            // news adds " #news".
            var hashtag = this.LstAddHashtag.SelectedItem as AXSetting.HashtagItem;
            if (hashtag != null)
            {
                // 入力欄に追加する
                string v = " #" + hashtag.Hashtag.Value;
                this.TxtTweet.AppendText(v);
                // The caret is moved forward by the appended length from where it stood.
                this.TxtTweet.CaretIndex = this.TxtTweet.CaretIndex + v.Length;
            }

            // ポップアップを閉じる
            this.PopAddHashtag.IsOpen = false;
        }


        /// <summary>
        /// キャンセルを押した
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LstAddHashtag_ClickCancel(object sender, RoutedEventArgs e)
        {
            // ポップアップを閉じる
            this.PopAddHashtag.IsOpen = false;
        }

        #endregion

        #endregion

        #region ファイルドラッグアンドドロップ
        /// <summary>
        /// ドラッグオーバー時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtTweet_DragOver(object sender, DragEventArgs e)
        {
            // Copy is offered only for a single existing file with an allowed extension; anything
            // else shows the no-drop effect. Handled is set so the text box's own drag handling
            // does not replace this effect.
            var fileName = IsSingleFile(e);
            if (fileName != null)
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        /// <summary>
        /// ドロップ時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TxtTweet_Drop(object sender, DragEventArgs e)
        {
            // Marked handled even when the drop is rejected, so no other handler processes it.
            e.Handled = true;

            var fileName = IsSingleFile(e);
            if (fileName == null)
                return;

            // 添付点をここに設定
            CreateAttachedFile(fileName);
        }


        /// <summary>
        /// 添付ファイルを作成する
        /// </summary>
        /// <param name="fileName"></param>
        private void CreateAttachedFile(string fileName)
        {
            // Replaces any earlier attachment. The file's bytes are read fully into memory before
            // the picture is checked.
            this.attachedFile = new FileInfo()
            {
                FileName = System.IO.Path.GetFileName(fileName),
                FullPath = fileName
            };

            using (var fileStream = System.IO.File.OpenRead(fileName))
            {
                this.attachedFile.File = new byte[fileStream.Length];
                fileStream.Read(this.attachedFile.File, 0, (int)fileStream.Length);
            }

            // 前に適用されたものを消しておく
            this.ClearImgAttach();

            // 画像を追加する
            var img = new System.Windows.Controls.Image();
            BitmapImage img_source;
            // Decoding runs after the old thumbnail is removed. A file that fails to load
            // therefore leaves neither the earlier image nor a new attachment.
            try
            {
                img_source = new BitmapImage(new Uri(fileName));
            }
            catch (Exception)
            {
                // A file that does not decode as a picture is not attached.
                this.attachedFile = null;
                return;
            }
            img.Source = img_source;

            // マウスオーバー時の画像を変更する
            var size = TweetUtility.Images.GetScaleSize(
                new Size(img_source.Width, img_source.Height),
                new Size(200, 200));
            // The tooltip shows a larger, partly transparent copy, sized by GetScaleSize from the
            // picture's own size against a 200 by 200 box.
            img.ToolTip = new System.Windows.Controls.Image()
            {
                Opacity = 0.8,
                Width = size.Width,
                Height = size.Height,
                Source = img_source
            };

            // These names are what ClearImgAttach searches for, so the two places must use the
            // same names.
            img.Name = "ImgAttach";
            img.MaxWidth = 60;
            img.Margin = new Thickness(4, 4, 20, 4);
            Grid.SetColumn(img, 1);
            Grid.SetColumnSpan(img, 2);
            Panel.SetZIndex(img, 1);
            this.GrdTweet.Children.Add(img);

            // 画像に色を変える
            var brdt = new System.Windows.Controls.Border();
            brdt.Name = "BrdImgAttach";
            brdt.Margin = new Thickness(2, 2, 20, 2);
            brdt.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0x50, 0x00, 0x00, 0x00));
            brdt.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xC8, 0xC8, 0xFF, 0xFF));
            // The border overlays the thumbnail at the same Z index and is added after it, so it
            // draws on top. Hit testing is off so the mouse still reaches the image and its
            // tooltip.
            brdt.IsHitTestVisible = false;
            Grid.SetColumn(brdt, 1);
            Grid.SetColumnSpan(brdt, 2);
            Panel.SetZIndex(brdt, 1);
            this.GrdTweet.Children.Add(brdt);
        }


        /// <summary>
        /// ファイルか
        /// </summary>
        /// <param name="args"></param>
        private string IsSingleFile(DragEventArgs args)
        {

            // Returns the path only when the drag carries exactly one file that exists and whose
            // extension, lowercased and without the dot, is in Const.UPLOADFILE_EXT. A.PNG is
            // checked as png. Anything else returns null.
            if (args.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                string[] fileName = args.Data.GetData(DataFormats.FileDrop, true) as string[];
                if (fileName.Length == 1)
                {
                    var ext = System.IO.Path.GetExtension(fileName[0]).TrimStart('.').ToLower();
                    if (Const.UPLOADFILE_EXT.Contains(ext) && System.IO.File.Exists(fileName[0]))
                        return fileName[0];
                }
            }
            return null;
        }
        #endregion

        #region 添付




        /// <summary>
        /// 添付ボタンを押した
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnAttach_Click(object sender, RoutedEventArgs e)
        {
            // With no attachment the button opens the file dialog directly; with one, it offers a
            // menu to pick another file or cancel.
            if (this.attachedFile == null)
            {
                this.OpenAttachFile();
            }
            else
            {
                // メニュー
                var ctxmenu = new ContextMenu();
                // The first item is only a title; it takes no clicks and no tab focus.
                ctxmenu.Items.Add(new System.Windows.Controls.MenuItem()
                {
                    Header = "Attach Menu",
                    IsHitTestVisible = false,
                    IsTabStop = false
                });

                // メニュー０ : ファイルを開く
                var attachFileMenu = new System.Windows.Controls.MenuItem()
                {
                    Header = "Open Attach File",
                    InputGestureText = "添付ファイルを選択"
                };
                attachFileMenu.Click += new RoutedEventHandler(attachFileMenu_Click);
                ctxmenu.Items.Add(attachFileMenu);

                // メニュー１ : 添付をやめる
                var cancelAttacheMenu = new System.Windows.Controls.MenuItem()
                {
                    Header = "Cancel Attach",
                    InputGestureText = "添付をやめる"
                };
                cancelAttacheMenu.Click += new RoutedEventHandler(cancelAttacheMenu_Click);
                ctxmenu.Items.Add(cancelAttacheMenu);


                // The menu is built anew on each click, attached to the button and opened at once.
                this.BtnAttach.ContextMenu = ctxmenu;
                this.BtnAttach.ContextMenu.IsOpen = true;
            }
        }


        /// <summary>
        /// 添付やめるボタンを押した
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cancelAttacheMenu_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling removes the data, the menu and the thumbnail, so the next click on the
            // button goes straight to the file dialog.
            this.attachedFile = null;
            this.BtnAttach.ContextMenu = null;
            this.ClearImgAttach();
        }

        private void ClearImgAttach()
        {
            // Finds the thumbnail and its overlay by the names CreateAttachedFile gives them.
            // Either one that is missing is skipped, so the call has no effect when nothing is
            // attached.
            var attachImage = this.GrdTweet.Children.OfType<System.Windows.Controls.Image>().FirstOrDefault(i => i.Name == "ImgAttach");
            if (attachImage != null) this.GrdTweet.Children.Remove(attachImage);

            var attachBorder = this.GrdTweet.Children.OfType<System.Windows.Controls.Border>().FirstOrDefault(i => i.Name == "BrdImgAttach");
            if (attachBorder != null) this.GrdTweet.Children.Remove(attachBorder);
        }

        private void attachFileMenu_Click(object sender, RoutedEventArgs e)
        {
            this.OpenAttachFile();
        }

        private void OpenAttachFile()
        {
            // ファイルを開く
            var dlg = new Microsoft.Win32.OpenFileDialog();
            // The dialog offers only GIF, JPEG and PNG files, while a dropped file is checked
            // against Const.UPLOADFILE_EXT instead.
            dlg.Filter = "イメージファイル(*.gif;*.jpg;*.jpeg;*.png)|*.gif;*.jpg;*.jpeg;*.png";

            // ShowDialog returns a nullable bool, so only an explicit true, a confirmed choice,
            // attaches the file.
            if (dlg.ShowDialog() == true)
            {
                string fileName = dlg.FileName;
                // 添付点をここに設定
                CreateAttachedFile(fileName);
            }
        }
        #endregion
    }
}
