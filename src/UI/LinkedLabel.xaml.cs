/*
 * Shows a label that turns into a clickable link when it holds an address. AnchorTag is the main
 * input: a bare http string or markup with an a tag is split into the label shown in LblUri and a
 * Uri. Each change of Uri then switches the underline, tooltip and hand cursor on or off. The
 * mouse handlers pass http and https addresses to Process.Start on release and swap in
 * ForegroundHover while the pointer is over a linked label.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace PeldeVia.UI
{
    /// <summary>
    /// LinkedLabel.xaml の相互作用ロジック
    /// </summary>
    public partial class LinkedLabel : UserControl
    {

        /// <summary>
        /// <see cref="ForegroundHover"/>
        /// </summary>
        public static readonly DependencyProperty ForegroundHoverProperty =
            DependencyProperty.Register("ForegroundHover", typeof(System.Windows.Media.Brush), typeof(LinkedLabel));

        /// <summary>
        /// <see cref="Text"/>
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(LinkedLabel), new PropertyMetadata(TextPropertyChanged));

        /// <summary>
        /// <see cref="Uri"/>
        /// </summary>
        public static readonly DependencyProperty UriProperty =
            DependencyProperty.Register("Uri", typeof(Uri), typeof(LinkedLabel), new PropertyMetadata(UriPropertyChanged));

        /// <summary>
        /// <see cref="AnchorTag"/>
        /// </summary>
        public static readonly DependencyProperty AnchorTagProperty =
            DependencyProperty.Register("AnchorTag", typeof(string), typeof(LinkedLabel), new PropertyMetadata(AnchorTagPropertyChanged));

        private System.Windows.Media.Brush originalForeground;

        public LinkedLabel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hover時に色を変えるには色を指定
        /// </summary>
        public System.Windows.Media.Brush ForegroundHover
        {
            get
            {
                return this.GetValue(ForegroundHoverProperty) as System.Windows.Media.Brush;
            }
            set
            {
                this.SetValue(ForegroundHoverProperty, value);
            }
        }

        /// <summary>
        /// 表示名
        /// </summary>
        public string Text
        {
            get
            {
                return this.GetValue(TextProperty) as string;
            }
            set
            {
                this.SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Writes the new value straight into LblUri. AnchorTag fills LblUri only when it is empty,
        /// so a Text set before or after AnchorTag stays as the label.
        /// </summary>
        public static void TextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LinkedLabel control = d as LinkedLabel;
            control.LblUri.Text = e.NewValue as string;
        }

        /// <summary>
        /// リンク先のURI
        /// </summary>
        public Uri Uri
        {
            get
            {
                return this.GetValue(UriProperty) as Uri;
            }
            set
            {
                this.SetValue(UriProperty, value);
            }
        }

        /// <summary>
        /// Keeps the link cues in step with Uri. A set Uri gets an underline, a tooltip with the
        /// full address and a hand cursor; a null Uri gets none of them.
        /// </summary>
        public static void UriPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as LinkedLabel;
            if (e.NewValue == null)
            {
                control.LblUri.TextDecorations = null;
                control.ToolTip = null;
                control.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            else
            {
                // FindResource throws when the underline resource is missing. The tooltip style
                // below uses TryFindResource instead and falls back to the default style when that
                // resource is absent.
                control.LblUri.TextDecorations = control.FindResource("UnderLineTextDecoration") as System.Windows.TextDecorationCollection;

                var tooltip = new System.Windows.Controls.ToolTip();
                tooltip.Style = control.TryFindResource("TextToolTip") as Style;
                tooltip.Content = e.NewValue.ToString();
                control.ToolTip = tooltip;
                control.Cursor = System.Windows.Input.Cursors.Hand;
            }
        }

        /// <summary>
        /// ツイート内のaタグ
        /// </summary>
        public string AnchorTag
        {
            get
            {
                return this.GetValue(AnchorTagProperty) as string;
            }
            set
            {
                this.SetValue(AnchorTagProperty, value);
            }
        }

        public static void AnchorTagPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LinkedLabel control = d as LinkedLabel;

            if (string.IsNullOrEmpty(e.NewValue as string))
            {
                control.LblUri.Text = string.Empty;
                control.Uri = null;
                return;
            }

            // Bare ampersands, common in href query strings, would make the XML parse fail, so
            // each & is escaped first. For example, an href of ?a=1&b=2 becomes ?a=1&amp;b=2 and
            // reads back as ?a=1&b=2. Input that already holds &amp; comes back still escaped.
            string anchorString = (e.NewValue as string).Replace("&", "&amp;");
            // A string starting with http, in any letter case, is taken whole as the address. Uri
            // gets the raw value, not the escaped one.
            if (anchorString.ToLower().StartsWith("http"))
            {
                control.Uri = new Uri(e.NewValue as string);
                if (string.IsNullOrEmpty(control.LblUri.Text))
                    control.LblUri.Text = e.NewValue as string;
            }
            else
            {
                var dummy = "<?xml version='1.0'?><peldevia>" + anchorString + "</peldevia>";
                XElement xml;
                try
                {
                    xml = XElement.Parse(dummy);
                    if (xml.HasElements)
                    {
                        // Element takes the first direct child named a. When the root has elements
                        // but none of them is an a, neither the label nor Uri changes.
                        xml = xml.Element("a");
                        if (xml != null)
                        {
                            if (xml.Name == "a")
                            {
                                if (string.IsNullOrEmpty(control.LblUri.Text))
                                    control.LblUri.Text = xml.Value;
                                // For an a with no href, Attribute returns null. The resulting
                                // NullReferenceException lands in the catch below, which clears
                                // Uri but keeps the label that was set just above.
                                control.Uri = new Uri(xml.Attribute("href").Value);
                            }
                        }
                    }
                    else
                    {
                        // Textにリンクが含まれていない
                        if (string.IsNullOrEmpty(control.LblUri.Text))
                            control.LblUri.Text = e.NewValue as string;
                        control.Uri = null;
                    }
                }
                catch (Exception)
                {
                    // Anchorタグのパース失敗
                    if (string.IsNullOrEmpty(control.LblUri.Text))
                        control.LblUri.Text = e.NewValue as string;
                    control.Uri = null;
                }
            }
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // URI指定があれば、eをマークしておく
            if (Uri != null && !e.Handled)
            {
                // Handling the press stops it from bubbling on to ancestors' handlers. The release
                // below is a separate event with its own Handled flag.
                e.Handled = true;
            }

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            // URI指定があれば別スレッドで開く
            // OnMouseLeftButtonDownで処理しないと効かない
            if (Uri != null && !e.Handled &&
                (Uri.Scheme == Uri.UriSchemeHttp || Uri.Scheme == Uri.UriSchemeHttps))
            {
                // The address is read here on the UI thread, because the pool thread that starts
                // the process may not read this control's dependency properties. Starting the
                // process on the pool keeps the UI from waiting on it.
                string url = Uri.AbsoluteUri;
                ThreadPool.QueueUserWorkItem(s =>
                {
                    Process.Start(url);
                });
            }
            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            // Only linked labels change color. The current foreground, inherited or not, is saved
            // so that leave can restore it.
            if (ForegroundHover != null && Uri != null)
            {
                originalForeground = this.Foreground;
                this.Foreground = ForegroundHover;
            }
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            if (ForegroundHover != null && Uri != null)
            {
                // Restoring writes a local value, so after the first hover the label stops
                // following an inherited Foreground. If Uri or ForegroundHover is cleared during a
                // hover, the hover color stays.
                this.Foreground = originalForeground;
            }
            base.OnMouseLeave(e);
        }
    }
}
