/*
 * A draggable dialog window that implements IMessageBox. The caller sets the title, message,
 * button set and message type before the window loads. Window_Loaded then turns the button set
 * into up to three visible buttons and fills the text. It also picks the colours from resources
 * whose keys end with the message type's name. Clicking a button stores the result carried in that
 * button's Tag into MessageResult and closes the window, so the caller reads the choice
 * afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace PeldeVia
{
    /// <summary>
    /// AXMessageWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AXMessageWindow : Window, IMessageBox
    {
        //***************************************************************************
        #region public

        public AXMessageWindow()
        {
            this.InitializeComponent();

            // Position correction waits for Loaded, so it runs on the window as loaded rather than
            // straight after InitializeComponent.
            this.Loaded += (s, e) =>
            {
                TweetUtility.UI.CorrectWindowPosition( this );
            };
        }

        public string MessageCd { get; set; }
        public string MessageTitle { get; set; }
        public string Message { get; set; }
        public string SubMessage { get; set; }
        public MessageBoxButton MessageButton { get; set; }
        public MessageType MessageType { get; set; }
        public MessageBoxResult MessageResult { get; set; }

        #endregion
        //***************************************************************************
        #region private event

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left mouse button is held, which is why it is called
            // from the left-button-down handler.
            this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The negative or cancelling choice goes on BtnWindow1 and the positive ones on later
            // buttons; unused slots get None and are collapsed. For example, YesNoCancel gives
            // 1=Cancel, 2=No, 3=Yes. A button set with no matching case leaves all three buttons
            // as they were.
            switch ( MessageButton )
            {
                case MessageBoxButton.OK:
                    SetButton( BtnWindow1, MessageBoxResult.OK );
                    SetButton( BtnWindow2, MessageBoxResult.None );
                    SetButton( BtnWindow3, MessageBoxResult.None );
                    break;

                case MessageBoxButton.OKCancel:
                    SetButton( BtnWindow1, MessageBoxResult.Cancel );
                    SetButton( BtnWindow2, MessageBoxResult.OK );
                    SetButton( BtnWindow3, MessageBoxResult.None );
                    break;

                case MessageBoxButton.YesNo:
                    SetButton( BtnWindow1, MessageBoxResult.No );
                    SetButton( BtnWindow2, MessageBoxResult.Yes );
                    SetButton( BtnWindow3, MessageBoxResult.None );
                    break;
                case MessageBoxButton.YesNoCancel:
                    SetButton( BtnWindow1, MessageBoxResult.Cancel );
                    SetButton( BtnWindow2, MessageBoxResult.No );
                    SetButton( BtnWindow3, MessageBoxResult.Yes );
                    break;
            }

            LblMessage.Text = Message;
            LblTitle.Text = MessageTitle;
            LblType.Content = MessageType.ToString();

            // Resource keys are built from the enum name, so a type named X needs
            // ColorMessageWindowBackground_X, ColorMessageBar_X and ColorMessage_X. FindResource
            // throws if a key is missing, and "as Brush" yields null for a non-brush resource.
            GrdWindow.Background = this.FindResource( "ColorMessageWindowBackground_" + MessageType.ToString() ) as Brush;
            RctLowerBar.Stroke = this.FindResource( "ColorMessageBar_" + MessageType.ToString() ) as Brush;
            RctUpperBar.Fill = this.FindResource( "ColorMessageBar_" + MessageType.ToString() ) as Brush;
            RctTypeBar.Fill = this.FindResource( "ColorMessage_" + MessageType.ToString() ) as Brush;
        }

        #region private method

        /// <summary>
        /// Shows or collapses one button; the result's enum name becomes the caption, and the
        /// result itself is kept in Tag for BtnWindow_Click to read back.
        /// </summary>
        private void SetButton( Button button, MessageBoxResult result )
        {
            if ( result == MessageBoxResult.None )
            {
                button.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                button.Visibility = System.Windows.Visibility.Visible;
                button.Content = result.ToString();
                button.Tag = result;

                // Only No and Cancel switch to the red style; other results keep the button's
                // existing style.
                if ( result == MessageBoxResult.No || result == MessageBoxResult.Cancel )
                {
                    button.Style = this.FindResource( "ButtonRedStyle" ) as Style;
                }
            }
        }
        #endregion


        #endregion
        //***************************************************************************
        #region private event

        private void BtnWindow_Click(object sender, RoutedEventArgs e)
        {
            // Only visible buttons have had their Tag set, so the cast relies on hidden buttons
            // never being clicked; the result is stored before Close so it is already in place
            // when the window closes.
            MessageResult = (MessageBoxResult)( (Button)sender ).Tag;
            this.Close();
        }
        #endregion
    }
}
