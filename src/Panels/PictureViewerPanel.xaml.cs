/*
 * Shows one bitmap in a scrolling viewer with animated zoom, rotation, fit-to-view, saving and
 * drag-to-scroll. The zoom buttons move an index through a fixed list of ratios and ask a
 * MoveAnimation to drive ScaleProperty between percent values. The property's change callback
 * copies each animated value into Scale, which updates the scale transform and the zoom label.
 * Rotation works the same way through AngleProperty and Angle. A drag scrolls directly while the
 * mouse moves, then on release animates on toward a target pushed further by the last movement.
 * FitImage and BtnSave_Click read the bitmap stored by Picture.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using TweetUtility;


namespace PeldeVia.Panels
{
    /// <summary>
    /// PictureViewerPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class PictureViewerPanel : AXPanelBase
    {
        /**********************************************
         *		Public
         **********************************************/
        #region Picture, FileName, Scale
        
        private BitmapImage source = null;
        public BitmapImage Picture
        {
            get
            {
                return source;
            }
            set
            {
                // The image control and the stored field get the same bitmap, so FitImage and save
                // work on what is shown.
                ImgPicture.Source = value;
                source = value;

                // Shows the pixel size as width "x" height, for example "640x480".
                LblPicSize.Content =
                    value.PixelWidth.ToString() + "x" + value.PixelHeight.ToString();
            }
        }

        /// <summary>
        /// ファイル名を取得/設定します。
        /// </summary>
        public string FileName { get; set; }
        #endregion

        public override bool ShowCancel
        {
            get
            {
                return false;
            }
        }

        #region Zoom Property
        
        /// <summary>
        /// 拡大率をパーセントで指定/取得します。
        /// </summary>
        public double Scale
        {
            get
            {
                // The transform holds a ratio and this property works in percent, so a ScaleX of
                // 1.5 reads as 150.
                return STPicture.ScaleX * 100;
            }
            set
            {
                // Both axes get the same ratio, so the aspect ratio is kept; 150 becomes 1.5.
                STPicture.ScaleX = value / 100f;
                STPicture.ScaleY = value / 100f;

                // The label drops the fraction, so 45.7 shows as "45%".
                LblPicZoom.Content = ((int)value).ToString() + "%";
            }
        }
        /// <summary>
        /// The animation drives this dependency property; it is not the store behind Scale, and its
        /// callback pushes each new value into Scale.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty
            = DependencyProperty.Register(
                "Scale", 
                typeof(double),
                typeof(PictureViewerPanel),
                new PropertyMetadata(1d, OnScalePropertyChanged));
        private static void OnScalePropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var prev = depObj as PictureViewerPanel;

            if (prev != null)
            {
                // Each animated value reaches the transform and the label only through this
                // assignment.
                prev.Scale = (double)e.NewValue;
            }
        }
        #endregion

        #region Angle Property (非表示)
        
        /// <summary>
        /// 角度を指定/取得します。
        /// </summary>
        public double Angle
        {
            get
            {
                return RTPicture.Angle;
            }
            set
            {
                // Degrees go straight to the rotate transform; the value is not normalized here.
                RTPicture.Angle = value;
            }
        }
        public static readonly DependencyProperty AngleProperty
            = DependencyProperty.Register(
                "Angle",
                typeof(double),
                typeof(PictureViewerPanel),
                new PropertyMetadata(0d, OnAnglePropertyChanged));
        private static void OnAnglePropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var prev = depObj as PictureViewerPanel;

            if (prev != null)
            {
                prev.Angle = (double)e.NewValue;
            }
        }
        #endregion

        /***********************************************
         *	Private
         ***********************************************/
        #region Variables
        private double[] scaleList =
            { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9,
		      1.0, 1.1, 1.2, 1.3, 1.4, 1.5,
              2f, 2.5f, 3f, 4f, 5f, 6f, 7f, 8f, 9f, 10f };
        /// <summary>
        /// Drives ScaleProperty in percent values.
        /// </summary>
        private MoveAnimation<double> scaleAnimation;
        /// <summary>
        /// Drives AngleProperty in degrees.
        /// </summary>
        private MoveAnimation<double> rotateAnimation;
        /// <summary>
        /// Index into scaleList of the current zoom step, not a percent.
        /// </summary>
        private int scale = 1;
        /// <summary>
        /// Target angle in degrees, wrapped back into 0 to 270 after each turn starts.
        /// </summary>
        private int rotate = 0;

        /// <summary>
        /// Set on left-button down; MouseMove only scrolls while it is set.
        /// </summary>
        private bool isMousePress = false;
        /// <summary>
        /// Becomes true once a drag passes the 6-unit threshold; release then animates the scroll
        /// and marks the event handled.
        /// </summary>
        private bool isMouseMove = false;
        /// <summary>
        /// Scroll offsets taken at button down; drag distances are added to these.
        /// </summary>
        private double baseVerticalOffset = 0.0;
        private double baseHorizontalOffset = 0.0;
        /// <summary>
        /// Offsets the release animation scrolls to.
        /// </summary>
        private double targetVerticalOffset = 0.0;
        private double targetHorizontalOffset = 0.0;
        private Point originalMousePoint = new Point();
        private Point prevMousePoint = new Point();
        #endregion

        #region Constructor

        /// <summary>
        /// PictureViewerPanel の新しいインスタンスを初期化します。
        /// </summary>
        public PictureViewerPanel()
        {
            this.InitializeComponent();

            scaleAnimation = new MoveAnimation<double>(this,
                ScaleProperty)
            { Time = 600 };
            rotateAnimation = new MoveAnimation<double>(this,
                AngleProperty)
            { Time = 800 };

            // Eight steps are below 1, so the start index is 8, which points at 1.0 (100%).
            scale = scaleList.Count(s => s < 1);
        }
        #endregion
        protected override void OnLoad()
        {
            this.Title = this.FileName;
        }
        #region Events
        //Zoom
        private void BtnZoomUp_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the last index, 24 (10x).
            if (scale < scaleList.Count() - 1)
            {
                int prev = scale++;
                // Animates between the two steps in percent, for example index 8 to 9 goes from
                // 100 to 110.
                scaleAnimation.Move(scaleList[prev] * 100, scaleList[scale] * 100);
            }
        }
        private void BtnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            // scale is an int, so this passes for index 1 or more and zooming out stops at index 0
            // (10%).
            if (scale > 0.1)
            {
                int prev = scale--;
                scaleAnimation.Move(scaleList[prev] * 100, scaleList[scale] * 100);
            }
        }
        private void BtnFit_Click(object sender, RoutedEventArgs e)
        {
            FitImage();
        }
        private void FitImage()
        {
            //Scaleをギリギリに設定
            Size dispSize
                = Images.GetScaleSize(new Size(source.PixelWidth, source.PixelHeight),
                new Size(this.ScvPicture.ViewportWidth, this.ScvPicture.ViewportHeight));

            int prev = scale;
            // The ratio of fitted width to the shown image width becomes the new zoom ratio.
            var newsize = dispSize.Width / ImgPicture.Source.Width;
            // After fitting, the index points at the first step not smaller than the fit ratio, so
            // the next zoom step moves on from near the fitted size. Example: a ratio of 0.45
            // gives index 4 (0.5). A ratio above the last step keeps the last index.
            scale = Math.Min(scaleList.Count(s => s < newsize), scaleList.Count() - 1);

            //Animation
            this.scaleAnimation.Move(scaleList[prev] * 100, newsize * 100);
        }

        /*BtnRotate*/
        //RotateLeft
        private void BtnRotateLeft_Click(object sender, RoutedEventArgs e)
        {
            int prev = rotate;

            rotate -= 90;
            // The animation runs from the unwrapped values, for example 0 to -90, and only
            // afterwards is the stored angle wrapped to 270.
            rotateAnimation.Move(prev, rotate);
            if (rotate < 0)
            {
                rotate += 360;
            }
        }

        //RotateRight
        private void BtnRotateRight_Click(object sender, RoutedEventArgs e)
        {
            int prev = rotate;

            rotate += 90;
            // Likewise 270 goes to 360 here and is then stored as 0.
            this.rotateAnimation.Move(prev, rotate);
            if (rotate >= 360)
            {
                rotate -= 360;
            }
        }

        //Save
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Saves the stored bitmap under FileName.
            Images.SaveImage(this.FileName, source);
        }

        //MouseDrag
        private void GrdImg_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMousePress)
            {
                // If the button was released without an up event reaching this grid, the drag
                // state is cleared here.
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                {
                    isMousePress = false;
                    return;
                }

                var currentMousePoint = Mouse.GetPosition(this);
                // The steps from here to the sign each give the same size, so dy ends up equal to
                // original.Y minus current.Y; dragging upward by 20 gives dy 20, which scrolls the
                // content down.
                var dy = Math.Abs(originalMousePoint.Y - currentMousePoint.Y) * 1;
                dy = dy < Math.Abs(originalMousePoint.Y - currentMousePoint.Y) ?
                    Math.Abs(originalMousePoint.Y - currentMousePoint.Y) : dy * 1;
                dy *= Math.Sign(originalMousePoint.Y - currentMousePoint.Y);

                var dx = Math.Abs(originalMousePoint.X - currentMousePoint.X) * 1;
                dx = dx < Math.Abs(originalMousePoint.X - currentMousePoint.X) ?
                    Math.Abs(originalMousePoint.X - currentMousePoint.X) : dx * 1;
                dx *= Math.Sign(originalMousePoint.X - currentMousePoint.X);

                // Movements of 6 units or less on both axes count as no drag, so a plain click
                // does not scroll.
                if (Math.Abs(dx) > 6 || Math.Abs(dy) > 6)
                {
                    if (Math.Abs(dx) > 6)
                    {
                        this.ScvPicture.ScrollToHorizontalOffset(this.baseHorizontalOffset + dx);
                        // The target adds 16 times the movement since the last event, so a fast
                        // final flick carries the scroll on after release; a last step of 3 left
                        // adds 48.
                        this.targetHorizontalOffset =
                            (this.baseHorizontalOffset + dx) + (this.prevMousePoint.X - currentMousePoint.X) * 16;
                    }
                    else
                    {
                        // An axis that has not passed the threshold keeps its current offset as
                        // the target.
                        this.targetHorizontalOffset = this.ScvPicture.HorizontalOffset;
                    }
                    if (Math.Abs(dy) > 6)
                    {
                        this.ScvPicture.ScrollToVerticalOffset(this.baseVerticalOffset + dy);
                        this.targetVerticalOffset =
                            (this.baseVerticalOffset + dy) + (this.prevMousePoint.Y - currentMousePoint.Y) * 16;
                    }
                    else
                    {
                        this.targetVerticalOffset = this.ScvPicture.VerticalOffsetOver;
                    }
                    isMouseMove = true;
                }
                prevMousePoint = currentMousePoint;

                if (isMouseMove)
                    GrdImg.CaptureMouse();
            }
        }
        private void GrdImg_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.originalMousePoint = Mouse.GetPosition(this);
            // Base offsets for the drag; MouseMove adds its distances to these.
            this.baseVerticalOffset = this.ScvPicture.VerticalOffsetOver;
            this.baseHorizontalOffset = this.ScvPicture.HorizontalOffset;
            this.prevMousePoint = originalMousePoint;
            this.isMousePress = true;
        }
        private void GrdImg_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GrdImg.ReleaseMouseCapture();
            this.isMousePress = false;

            if (isMouseMove)
            {
                // Marking a dragged release as handled stops it from routing further as a click.
                e.Handled = true;
                e.MouseDevice.Capture(null);

                this.ScvPicture.AnimateScrollToHorizontalOffset(this.targetHorizontalOffset);
                this.ScvPicture.AnimateScrollToVerticalOffset(this.targetVerticalOffset);
            }
            // Reset whatever happened, so the next press starts fresh.
            isMouseMove = false;
        }
        #endregion
    }
}
