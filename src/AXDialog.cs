/*
 * Hosts an AXPanelBase inside a modal window. The static ShowDialog wires the panel to this
 * window's OK and Cancel buttons, dims the owner if it implements ISunglassWindow, and blocks
 * until the window closes. The panel is only added to GrdContent and loaded in the Loaded handler.
 * Closing always goes through CloseWindow, which stores the result, plays the OnClose storyboard
 * and fades opacity to zero. The fade's Completed handler then applies DialogResult and closes the
 * window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using PeldeVia.Panels;
using System.Windows.Threading;
using PeldeVia.UI;
using TweetUtility;

namespace PeldeVia
{
    /// <summary>
    /// AXDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class AXDialog : Window
    {
        private MoveAnimation<double> fadeAnimation;
        private bool _dialogResult;

        public AXDialog()
        {
            InitializeComponent();

            fadeAnimation = new MoveAnimation<double>(this, Window.OpacityProperty);
            // Completed can fire for any move, so only a finished fade to zero closes the window.
            // DialogResult is therefore set from _dialogResult after the animation rather than
            // when the button is pressed.
            fadeAnimation.Completed += (s, e) =>
            {
                if (this.Opacity == 0)
                {
                    DialogResult = _dialogResult;
                    Close();
                }
            };

            //表示メソッド化された時に余計なことをしないように
            Loaded += (s, e) =>
            {
                //マージンが計算されないでMeasureしたサイズでサイズが確定されてしまうため
                this.InvalidateArrange();
                GrdContent.Children.Add(Panel);
                Panel.Load();


                //マージンがちゃんと計算されるようにレイアウトの更新を促す
                this.UpdateLayout();


                LblTitle.Text = Panel.Title;

                //ウィンドウが外にはみ出さないように調整
                TweetUtility.UI.CorrectWindowPosition(this);
            };
        }


        public static AXDialog ShowDialog(Window owner, AXPanelBase panel)
        {
            AXDialog dialog = new AXDialog();
            dialog.Owner = owner;
            dialog.Panel = panel;
            panel.ParentWindow = dialog;
            panel.SetButton(dialog.BtnWindowOK, dialog.BtnWindowCancel);
            dialog.BtnWindowCancel.Visibility = 
                panel.ShowCancel ? Visibility.Visible : Visibility.Collapsed;

            if (!panel.UseMargin)
            {
                dialog.GrdContent.Margin = new Thickness(0);
            }

            ISunglassWindow sunglass = owner as ISunglassWindow;
            if (sunglass != null) sunglass.SunglassOn();

            // Blocks until the window closes; a null DialogResult counts as false.
            dialog.Result = dialog.ShowDialog() == true;

            if (sunglass != null) sunglass.SunglassOff();

            return dialog;
        }


        public bool Result { get; set; }
        public AXPanelBase Panel { get; set; }

        private void BtnWindowOK_Click(object sender, RoutedEventArgs e)
        {
            //処理を移譲し、最後に結果を通知する
            if (Panel != null) Panel.ExecuteOK(e);
            // ExecuteOK may set e.Handled to keep the dialog open; otherwise the dialog closes
            // with a true result.
            if (!e.Handled) CloseWindow(true);
        }

        private void BtnWindowCancel_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow(false);
        }

        public void CloseWindow(bool dialogResult)
        {
            _dialogResult = dialogResult;

            CloseDialog();
        }



        #region 終了処理


        private void CloseDialog()
        {
            BeginStoryboard(FindResource("OnClose") as Storyboard);
            fadeAnimation.Move(1, 0);
        }



        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove blocks until the mouse button is released, so the window stays at 0.6
            // opacity only while it is being dragged.
            this.Opacity = 0.6;
            DragMove();
            this.Opacity = 1;
        }

        #endregion




    }
}
