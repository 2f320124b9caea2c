/*
 * Extends the WPF ScrollViewer so that scroll bar commands and programmatic scrolls glide to a
 * target over 500 ms. Vertical page scrolling may also run past either end by up to a third of the
 * viewport, then spring back. Each storyboard animates a private wrapper dependency property, and
 * its change callback performs the actual scroll, so every frame runs the same code as a direct
 * jump. Overscroll is shown as a top or bottom margin on the content, which a margin animation
 * returns to zero. OnScrollChanged switches an opacity mask on the template's PART_ScrollMask
 * border to match the vertical position.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Runtime;
using System.Security;




namespace PeldeVia.UI
{
    public class AnimateScrollViewer : ScrollViewer
    {
        /// <summary>
        /// Read by AnimateScrollToHorizontalContent and AnimateScrollToVerticalContent to pick the
        /// hit-test point; an alignment other than Left/Top or Center leaves the previous target in
        /// place.
        /// </summary>
        public HorizontalContentAlignment HorizontalContentScrollAlignment { get; set; }
        public VerticalContentAlignment VerticalContentScrollAlignment { get; set; }
        /// <summary>
        /// When true, OnScrollChanged swaps the PART_ScrollMask opacity mask; the constructor turns
        /// it on.
        /// </summary>
        public bool UseScrollMask { get; set; }

        /// <summary>
        /// Select the eased spline of each storyboard. They are read once in the Loaded handler, so
        /// changing them after loading has no effect.
        /// </summary>
        public bool IsHorizontalAccelerationScroll { get; set; }
        public bool IsVerticalAccelerationScroll { get; set; }

        /// <summary>
        /// ScrollViewer.VerticalOffset is read-only, so the storyboard animates this private
        /// property instead, and its change callback performs the scroll.
        /// </summary>
        static DependencyProperty VerticalOffsetWrapperProperty
            = DependencyProperty.Register("VerticalOffsetWrapper", typeof(double), typeof(AnimateScrollViewer), new UIPropertyMetadata(OnVerticalOffsetWrapperPropertyChanged));
        Storyboard _verticalScrollStoryboard = new Storyboard();
        /// <summary>
        /// Start and end key frames of the vertical animation; the Animate methods rewrite their
        /// Values before each Begin.
        /// </summary>
        DoubleKeyFrame _verticalScrollIn;
        DoubleKeyFrame _verticalScrollOut;

        static DependencyProperty HorizontalOffsetWrapperProperty = DependencyProperty.Register("HorizontalOffsetWrapper", typeof(double), typeof(AnimateScrollViewer), new UIPropertyMetadata(OnHorizontalOffsetWrapperPropertyChanged));
        Storyboard _horizontalScrollStoryboard = new Storyboard();
        DoubleKeyFrame _horizontalScrollIn;
        DoubleKeyFrame _horizontalScrollOut;

        /// <summary>
        /// Animates the content's Margin back to zero to end a vertical overscroll.
        /// </summary>
        MoveAnimation<Thickness> verticalMarginAnimation;

        /// <summary>
        /// Content as a FrameworkElement; the overscroll code reads its ActualHeight and Margin.
        /// </summary>
        FrameworkElement innerContent;

        /// <summary>
        /// Routes the scroll bar page and line commands of every instance to OnScrollCommand, so
        /// these commands animate instead of jumping.
        /// </summary>
        static AnimateScrollViewer()
        {
            ExecutedRoutedEventHandler onScrollCommand = new ExecutedRoutedEventHandler(OnScrollCommand);

            CommandManager.RegisterClassCommandBinding(typeof(AnimateScrollViewer),
                new CommandBinding(ScrollBar.PageUpCommand, onScrollCommand)
            );
            CommandManager.RegisterClassCommandBinding(typeof(AnimateScrollViewer),
                new CommandBinding(ScrollBar.PageDownCommand, onScrollCommand)
            );
            CommandManager.RegisterClassCommandBinding(typeof(AnimateScrollViewer),
                new CommandBinding(ScrollBar.PageLeftCommand, onScrollCommand)
            );
            CommandManager.RegisterClassCommandBinding(typeof(AnimateScrollViewer),
                new CommandBinding(ScrollBar.PageRightCommand, onScrollCommand)
            );
            CommandManager.RegisterClassCommandBinding(typeof(AnimateScrollViewer),
                new CommandBinding(ScrollBar.LineUpCommand, onScrollCommand)
            );
            CommandManager.RegisterClassCommandBinding(typeof(AnimateScrollViewer),
                new CommandBinding(ScrollBar.LineDownCommand, onScrollCommand)
            );
            CommandManager.RegisterClassCommandBinding(typeof(AnimateScrollViewer),
                new CommandBinding(ScrollBar.LineRightCommand, onScrollCommand)
            );
            CommandManager.RegisterClassCommandBinding(typeof(AnimateScrollViewer),
                new CommandBinding(ScrollBar.LineLeftCommand, onScrollCommand)
            );

        }

        private static void OnScrollCommand(object target, ExecutedRoutedEventArgs args)
        {
            AnimateScrollViewer asv = target as AnimateScrollViewer;
            if (asv != null)
            {
                // Page up and down move one viewport, minus 1 and minus a sixteenth of the
                // viewport, and may overscroll. With ViewportHeight 480 at offset 100, PageDown
                // targets 100 + 480 - 1 - 30 = 549.
                if (args.Command == ScrollBar.PageUpCommand)
                {
                    asv.AnimateScrollToVerticalOffsetOver(asv.VerticalOffset - asv.ViewportHeight + 1 + (int)(asv.ViewportHeight / 16));
                }
                else if (args.Command == ScrollBar.PageDownCommand)
                {
                    asv.AnimateScrollToVerticalOffsetOver(asv.VerticalOffset + asv.ViewportHeight - 1 - (int)(asv.ViewportHeight / 16));
                }
                else if (args.Command == ScrollBar.PageLeftCommand)
                {
                    asv.AnimateScrollToHorizontalOffset(asv.HorizontalOffset - asv.ViewportWidth + 1);
                }
                else if (args.Command == ScrollBar.PageRightCommand)
                {
                    asv.AnimateScrollToHorizontalOffset(asv.HorizontalOffset + asv.ViewportWidth - 1);
                }
                else if (args.Command == ScrollBar.LineUpCommand)
                {
                    // Line steps are a sixth of the viewport and stay clamped. With ViewportHeight
                    // 480 at offset 100, LineUp gives 100 + 1 - 80 = 21 and LineDown gives 179.
                    asv.AnimateScrollToVerticalOffset(asv.VerticalOffset + 1 - (int)(asv.ViewportHeight / 6));
                }
                else if (args.Command == ScrollBar.LineDownCommand)
                {
                    asv.AnimateScrollToVerticalOffset(asv.VerticalOffset - 1 + (int)(asv.ViewportHeight / 6));
                }
                else if (args.Command == ScrollBar.LineLeftCommand)
                {
                    // Horizontal line steps are a quarter of the viewport width.
                    asv.AnimateScrollToHorizontalOffset(asv.HorizontalOffset - (int)(asv.ViewportWidth / 4) + 1);
                }
                else if (args.Command == ScrollBar.LineRightCommand)
                {
                    asv.AnimateScrollToHorizontalOffset(asv.HorizontalOffset + (int)(asv.ViewportWidth / 4) - 1);
                }
            }
        }

        public AnimateScrollViewer()
            : base()
        {
            // Removes the keyboard focus visual.
            this.FocusVisualStyle = null;

            this.UseScrollMask = true;
            // The storyboards are built here rather than in the constructor. Until Loaded runs,
            // the key frames are null, so the Animate methods must not be called before then.
            this.Loaded += (ls, le) =>
            {
                DoubleAnimationUsingKeyFrames verticalScrollAnimation = new DoubleAnimationUsingKeyFrames();
                this._verticalScrollIn = new SplineDoubleKeyFrame()
                {
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0)),
                    Value = 0,
                };
                // The end frame at 500 ms sets the duration; both frame Values are filled in for
                // each scroll.
                this._verticalScrollOut = new SplineDoubleKeyFrame()
                {
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(500)),
                    Value = 0,
                    KeySpline = IsVerticalAccelerationScroll ?
                            new KeySpline(0.6, 0.1, 0.4, 0.9) : new KeySpline(0, 1, 0.9, 1)
                };
                verticalScrollAnimation.KeyFrames.Add(_verticalScrollIn);
                verticalScrollAnimation.KeyFrames.Add(_verticalScrollOut);
                // These two attached values make the storyboard drive VerticalOffsetWrapper on
                // this control.
                verticalScrollAnimation.SetValue(Storyboard.TargetPropertyProperty, new PropertyPath(AnimateScrollViewer.VerticalOffsetWrapperProperty));
                verticalScrollAnimation.SetValue(Storyboard.TargetProperty, this);
                this._verticalScrollStoryboard = new Storyboard();
                this._verticalScrollStoryboard.Children.Add(verticalScrollAnimation);
                // If an animation ends with a margin still set, meaning the content is pulled past
                // an end, the margin is animated back to zero to give the bounce.
                this._verticalScrollStoryboard.Completed += (s, e) =>
                {
                    if (this.innerContent.Margin.Top != 0 || this.innerContent.Margin.Bottom != 0)
                        this.verticalMarginAnimation.Move(this.innerContent.Margin, new Thickness());
                };


                DoubleAnimationUsingKeyFrames horizontalScrollAnimation = new DoubleAnimationUsingKeyFrames();
                this._horizontalScrollIn = new SplineDoubleKeyFrame()
                {
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0)),
                    Value = 0,
                };
                this._horizontalScrollOut = new SplineDoubleKeyFrame()
                {
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(500)),
                    Value = 0,
                    KeySpline = IsHorizontalAccelerationScroll ?
                            new KeySpline(0.6, 0.1, 0.4, 0.9) : new KeySpline(0, 1, 0.9, 1)
                };
                horizontalScrollAnimation.KeyFrames.Add(_horizontalScrollIn);
                horizontalScrollAnimation.KeyFrames.Add(_horizontalScrollOut);
                horizontalScrollAnimation.SetValue(Storyboard.TargetPropertyProperty, new PropertyPath(AnimateScrollViewer.HorizontalOffsetWrapperProperty));
                horizontalScrollAnimation.SetValue(Storyboard.TargetProperty, this);
                this._horizontalScrollStoryboard = new Storyboard();
                this._horizontalScrollStoryboard.Children.Add(horizontalScrollAnimation);

                // Bound to the Content present when Loaded fires; it animates that element's
                // Margin.
                this.verticalMarginAnimation = new MoveAnimation<Thickness>(this.Content, FrameworkElement.MarginProperty);
            };
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            // Content that is not a FrameworkElement leaves innerContent null, and the overscroll
            // methods dereference it.
            this.innerContent = newContent as FrameworkElement;
            base.OnContentChanged(oldContent, newContent);
        }

        double targetVerticalOffset;
        public double TargetVerticalOffset { get { return this.targetVerticalOffset; } }
        /// <summary>
        /// Clamps to 0 to ScrollableHeight, animating only moves longer than 20; shorter ones jump
        /// straight there.
        /// </summary>
        public void AnimateScrollToVerticalOffset(double offset)
        {
            this.targetVerticalOffset = offset;
            if (this.targetVerticalOffset < 0)
                this.targetVerticalOffset = 0;
            if (this.targetVerticalOffset > this.ScrollableHeight)
                this.targetVerticalOffset = this.ScrollableHeight;
            // The move is measured from VerticalOffset. Going from 100 to 110 is a difference of
            // 10, so it jumps, while going from 100 to 200 animates.
            double dif = this.targetVerticalOffset - this.VerticalOffset;
            if (Math.Abs(dif) > 20)
            {
                // Each frame reaches ScrollToVerticalOffsetOver through the wrapper callback, so
                // inside the range it also clears any overscroll margin.
                this._verticalScrollIn.Value = this.VerticalOffset;
                this._verticalScrollOut.Value = this.targetVerticalOffset;
                this._verticalScrollStoryboard.Begin();
            }
            else
            {
                this.ScrollToVerticalOffset(offset);
            }
        }
        /// <summary>
        /// Snaps the view to the top edge of the child of the Content panel found at offset plus an
        /// alignment shift; Content must be a Panel.
        /// </summary>
        public void AnimateScrollToVerticalContent(double offset)
        {
            var c = this.Content as Panel;

            FrameworkElement ui;
            switch (this.VerticalContentScrollAlignment)
            {
                case PeldeVia.UI.VerticalContentAlignment.Top:
                    // Top shifts by half the height of the child hit at the panel's origin, and
                    // Center by half the viewport.
                    ui = GetParent(c.InputHitTest(new Point(0, 0)) as FrameworkElement, c);
                    this.targetVerticalOffset = offset + ui.ActualHeight / 2;
                    break;
                case PeldeVia.UI.VerticalContentAlignment.Center:
                    this.targetVerticalOffset = offset + this.ViewportHeight / 2;
                    break;
            }
            if (this.targetVerticalOffset < 0)
                this.targetVerticalOffset = 0;
            // The bound is the full extent because this value is a point to hit-test in the panel;
            // AnimateScrollToVerticalOffset clamps the final offset again.
            if (this.targetVerticalOffset > this.ExtentHeight)
                this.targetVerticalOffset = ExtentHeight;

            // The hit point lies at the offset's height; if no child is found, nothing scrolls.
            var targetChild = GetParent(c.InputHitTest(new Point(0, this.targetVerticalOffset)) as FrameworkElement, c);
            if (targetChild != null)
            {
                // Transforming the panel origin into the child's space gives minus the child's
                // top. With Center, offset 300 and viewport 400, the hit point is 500, and a child
                // spanning 450 to 550 makes the target 450.
                var p = c.TransformToVisual(targetChild).Transform(new Point(0, 0));
                this.targetVerticalOffset = -p.Y;
                AnimateScrollToVerticalOffset(this.targetVerticalOffset);
            }
        }

        /// <summary>
        /// Lines content's top edge up with the viewport top by the same transform; content must
        /// share a visual tree with the Content panel.
        /// </summary>
        public void AnimateScrollToContentVertical(FrameworkElement content)
        {
            var c = this.Content as Panel;

            var p = c.TransformToVisual(content).Transform(new Point(0, 0));
            this.targetVerticalOffset = -p.Y;
            AnimateScrollToVerticalOffset(this.targetVerticalOffset);
        }

        public void AnimateScrollToContentBottomVertical(FrameworkElement content)
        {
            var c = this.Content as Panel;

            var p = c.TransformToVisual(content).Transform(new Point(0, 0));
            // Lines content's bottom up with the viewport bottom: top 1000, viewport 400 and
            // height 100 give 1000 - 400 + 100 = 700.
            this.targetVerticalOffset = -p.Y - this.ViewportHeight + content.ActualHeight;
            AnimateScrollToVerticalOffset(this.targetVerticalOffset);
        }

        /// <summary>
        /// Like AnimateScrollToVerticalOffset, but the target may pass either end by up to a third
        /// of the viewport. Positions use VerticalOffsetOver, so an existing overscroll is counted.
        /// </summary>
        public void AnimateScrollToVerticalOffsetOver(double offset)
        {
            // bottom is the largest in-range offset, taken from the content's own height.
            double bottom = this.innerContent.ActualHeight - this.ViewportHeight;
            this.targetVerticalOffset = offset;
            if (targetVerticalOffset < -(this.ViewportHeight / 3))
                this.targetVerticalOffset = -(this.ViewportHeight / 3);
            // With ViewportHeight 300 and bottom 1000, an offset of 1200 is 200 past the end, more
            // than 100, so the target becomes 1100. At the top, -200 becomes -100.
            double up = offset - bottom;
            if (up > (this.ViewportHeight / 3))
                this.targetVerticalOffset = bottom + (this.ViewportHeight / 3);

            double dif = this.targetVerticalOffset - this.VerticalOffsetOver;
            if (Math.Abs(dif) > 20)
            {
                this._verticalScrollIn.Value = this.VerticalOffsetOver;
                this._verticalScrollOut.Value = this.targetVerticalOffset;
                this._verticalScrollStoryboard.Begin();
            }
            else
            {
                // For a move of 20 or less while already past the same end, the margin springs
                // back to zero instead of stepping further out.
                if (this.targetVerticalOffset < 0 && this.VerticalOffsetOver < 0)
                {
                    this.verticalMarginAnimation.Move(this.innerContent.Margin, new Thickness());
                }
                else if (this.targetVerticalOffset > bottom && this.VerticalOffsetOver > bottom)
                {
                    this.verticalMarginAnimation.Move(this.innerContent.Margin, new Thickness());
                }
                else
                {
                    ScrollToVerticalOffsetOver(this.targetVerticalOffset);
                }
            }
        }

        /// <summary>
        /// Applies an offset that may lie outside the content. Past the bottom it adds a bottom
        /// margin and before the top a top margin, each capped at a third of the viewport; inside
        /// the range it clears the margin.
        /// </summary>
        public void ScrollToVerticalOffsetOver(double offset)
        {
            double bottom = this.innerContent.ActualHeight - this.ViewportHeight;

            if (offset > bottom)
            {
                double up = offset - bottom;
                if (up > (this.ViewportHeight / 3))
                    up = (this.ViewportHeight / 3);

                // The bottom margin grows the extent, so the viewer can scroll to bottom + up.
                this.innerContent.Margin = new Thickness(0, 0, 0, up);
                this.ScrollToVerticalOffset(bottom + up);
            }
            else if (offset > 0)
            {
                // Inside the content no overscroll is left showing.
                this.innerContent.Margin = new Thickness();
                this.ScrollToVerticalOffset(offset);
            }
            else if (offset <= 0)
            {
                // Above the top the viewer stays at 0 and the content is pushed down. An offset of
                // -50 sets a top margin of 50, so VerticalOffsetOver reads -50.
                if (this.VerticalOffset > 0)
                    this.ScrollToVerticalOffset(0);
                if (offset < -(this.ViewportHeight / 3))
                    offset = -(this.ViewportHeight / 3);
                this.innerContent.Margin = new Thickness(0, -offset, 0, 0);
            }
        }

        /// <summary>
        /// Walks up logical Parent links from ui and returns the ancestor whose Parent is parent.
        /// It returns null if the chain ends first, including when ui is null.
        /// </summary>
        protected static FrameworkElement GetParent(FrameworkElement ui, FrameworkElement parent)
        {
            while (ui != null)
            {
                if (ui.Parent == parent)
                    return ui;
                ui = ui.Parent as FrameworkElement;
            }
            return null;
        }

        /// <summary>
        /// Horizontal counterpart of AnimateScrollToVerticalContent, hit-testing along the panel's
        /// top edge; it has no overscroll.
        /// </summary>
        public void AnimateScrollToHorizontalContent(double offset)
        {

            var c = this.Content as Panel;

            FrameworkElement ui;
            switch (this.HorizontalContentScrollAlignment)
            {
                case PeldeVia.UI.HorizontalContentAlignment.Left:
                    ui = GetParent(c.InputHitTest(new Point(0, 0)) as FrameworkElement, c);
                    this.targetHorizontalOffset = offset + ui.ActualWidth / 2;
                    break;
                case PeldeVia.UI.HorizontalContentAlignment.Center:
                    this.targetHorizontalOffset = offset + this.ViewportWidth / 2;
                    break;
            }
            if (this.targetHorizontalOffset < 0)
                this.targetHorizontalOffset = 0;
            if (this.targetHorizontalOffset > this.ExtentWidth)
                this.targetHorizontalOffset = ExtentWidth;

            var targetChild = GetParent(c.InputHitTest(new Point(this.targetHorizontalOffset, 0)) as FrameworkElement, c);
            if (targetChild != null)
            {
                // -p.X is the child's left edge in the panel, which becomes the scroll target.
                var p = c.TransformToVisual(targetChild).Transform(new Point(0, 0));

                this.targetHorizontalOffset = -p.X;
                AnimateScrollToHorizontalOffset(this.targetHorizontalOffset);
            }
        }

        double targetHorizontalOffset;
        /// <summary>
        /// Clamps to 0 to ExtentWidth and animates only moves longer than 20; shorter ones call
        /// ScrollToHorizontalOffset directly.
        /// </summary>
        public void AnimateScrollToHorizontalOffset(double offset)
        {
            this.targetHorizontalOffset = offset;
            if (this.targetHorizontalOffset < 0)
                this.targetHorizontalOffset = 0;
            if (this.targetHorizontalOffset > this.ExtentWidth)
                this.targetHorizontalOffset = ExtentWidth;
            double dif = this.targetHorizontalOffset - this.HorizontalOffset;
            if (Math.Abs(dif) > 20)
            {
                this._horizontalScrollIn.Value = this.HorizontalOffset;
                this._horizontalScrollOut.Value = this.targetHorizontalOffset;
                this._horizontalScrollStoryboard.Begin();
            }
            else
            {
                this.ScrollToHorizontalOffset(offset);
            }
        }

        protected override void OnScrollChanged(ScrollChangedEventArgs e)
        {
            if (UseScrollMask)
                //縦方向の位置変化に対応してスクロールマスクを切り替える
                if (e.VerticalChange != 0 || e.ViewportHeightChange != 0)
                {
                    //スクロールマスクの切り替え処理
                    if (this.Template != null)
                    {
                        // A template without a PART_ScrollMask Border leaves the mask untouched.
                        var mask = this.Template.FindName("PART_ScrollMask", this) as Border;
                        if (mask != null)
                        {
                            if (this.ComputedVerticalScrollBarVisibility == System.Windows.Visibility.Visible)
                            {
                                // Uses Top while at or above the top, Bottom at or past the last
                                // in-range offset, and Center in between. Each key must resolve,
                                // because FindResource throws when it does not.
                                if (this.VerticalOffsetOver <= 0)
                                    mask.OpacityMask = this.FindResource("ScrollViewerMask_Top") as Brush;
                                else if (this.VerticalOffsetOver >= this.innerContent.ActualHeight - this.ViewportHeight)
                                    mask.OpacityMask = this.FindResource("ScrollViewerMask_Bottom") as Brush;
                                else
                                    mask.OpacityMask = this.FindResource("ScrollViewerMask_Center") as Brush;
                            }
                            else
                            {
                                // Without a visible vertical scroll bar, the mask is removed.
                                mask.OpacityMask = null;
                            }
                        }
                    }
                }
            base.OnScrollChanged(e);
        }

        double VerticalOffsetWrapper
        {
            get { return (double)GetValue(AnimateScrollViewer.VerticalOffsetWrapperProperty); }
            set { SetValue(AnimateScrollViewer.VerticalOffsetWrapperProperty, value); }
        }

        /// <summary>
        /// VerticalOffset minus the top overscroll margin, so it goes negative while the content is
        /// pulled down past the top.
        /// </summary>
        public double VerticalOffsetOver { get { return this.VerticalOffset - this.innerContent.Margin.Top; } }

        bool isAnimation;
        /// <summary>
        /// Runs on every storyboard frame and forwards the animated value into the overscroll-aware
        /// scroll.
        /// </summary>
        private static void OnVerticalOffsetWrapperPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            AnimateScrollViewer sc = depObj as AnimateScrollViewer;
            if (sc != null)
            {
                sc.isAnimation = true;
                sc.ScrollToVerticalOffsetOver((double)e.NewValue);
                sc.isAnimation = false;
            }
        }

        double HorizontalOffsetWrapper
        {
            get { return (double)GetValue(AnimateScrollViewer.HorizontalOffsetWrapperProperty); }
            set { SetValue(AnimateScrollViewer.HorizontalOffsetWrapperProperty, value); }
        }
        /// <summary>
        /// Forwards to the plain ScrollToHorizontalOffset, which keeps horizontal scrolling within
        /// range.
        /// </summary>
        private static void OnHorizontalOffsetWrapperPropertyChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            AnimateScrollViewer sc = depObj as AnimateScrollViewer;
            if (sc != null)
            {
                sc.isAnimation = true;
                sc.ScrollToHorizontalOffset((double)e.NewValue);
                sc.isAnimation = false;
            }
        }
    }
}
