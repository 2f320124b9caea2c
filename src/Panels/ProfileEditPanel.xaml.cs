/*
 * Shows the account's own profile and sends back whatever the user changed in it. The profile is
 * fetched on a thread-pool thread and handed to the UI thread, which fills the text boxes and
 * draws the sidebar and background colours. Picking a new profile image decodes the file on a
 * thread-pool thread and previews it on the UI thread. On OK, only the edited text fields and any
 * picked image file are uploaded. The three fields are written only on the UI thread: the fetched
 * profile, the fetched image and the picked path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Threading;
using System.IO;
using TweetUtility;

namespace PeldeVia.Panels
{
    /// <summary>
    /// ProfileEditPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class ProfileEditPanel : AXPanelBase
    {
        /// <summary>
        /// Set when the fetched profile is shown in the text boxes; OnOK compares the text boxes
        /// against it and does nothing while it is still null.
        /// </summary>
        TweetUserDetailItem userDetailItem = null;
        /// <summary>
        /// The account's fetched profile image, kept so the clear button can restore it; it stays
        /// null until the image callback runs.
        /// </summary>
        ImageSource originalImage = null;
        /// <summary>
        /// Path of the last picked file that decoded; while it is non-empty, OnOK uploads that
        /// file. The clear button resets it to null.
        /// </summary>
        string loadedFileName = null;

        public override bool UseMargin
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Must be set before OnLoad. It is shown in the label and passed as both arguments of the
        /// profile fetch.
        /// </summary>
        public string AccountID { get; set; }

        public ProfileEditPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Locks the fields and the image button before the fetch starts, so nothing typed can be
        /// overwritten when the profile arrives.
        /// </summary>
        protected override void OnLoad()
        {
            this.LblUserID.Text = "@" + this.AccountID;

            this.TxtLocation.IsReadOnly = true;
            this.TxtUserName.IsReadOnly = true;
            this.TxtWeb.IsReadOnly = true;
            this.TxtDescription.IsReadOnly = true;

            this.BtnOpenProfileImage.IsEnabled = false;
            this.LblNoSelectImage.Visibility = Visibility.Visible;
            this.BtnClearProfileImage.Visibility = Visibility.Collapsed;

            ThreadPool.QueueUserWorkItem(p =>
            {
                // Blocking network call, kept off the UI thread; the result is marshalled back
                // through the Dispatcher at Input priority.
                var detail = TweetManager.Current.GetUserProfile(this.AccountID, this.AccountID);
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Written on the UI thread together with the text boxes, so OnOK never
                        // compares against values that are not shown yet. A failed fetch leaves
                        // the fields read-only.
                        this.userDetailItem = detail;
                        if (detail != null)
                            this.ShowProfile(detail);
                    }), DispatcherPriority.Input, null);
            });

            base.OnLoad();
        }

        /// <summary>
        /// Runs on the UI thread from OnLoad's dispatcher callback. The image arrives later through
        /// its own callback, and the open-image button is enabled only there; when ImageURL is
        /// empty it stays disabled.
        /// </summary>
        private void ShowProfile(TweetUserDetailItem detailItem)
        {
            if (!string.IsNullOrEmpty(detailItem.ImageURL))
            {
                Uri imgUri = new Uri(Images.GetProfileImageURL(detailItem.ImageURL));
                Images.GetProfileImage(imgUri, new Action<ImageSource>(s =>
                    {
                        this.BtnOpenProfileImage.IsEnabled = true;

                        this.originalImage = s;
                        this.ShowProfileImage(s);
                    }), false, false);
            }

            this.TxtLocation.IsReadOnly = false;
            this.TxtUserName.IsReadOnly = false;
            this.TxtWeb.IsReadOnly = false;
            this.TxtDescription.IsReadOnly = false;

            // These values are the baseline that OnOK compares against, since userDetailItem holds
            // the same strings.
            this.TxtUserName.Text = detailItem.UserName;
            this.TxtLocation.Text = detailItem.Location;
            this.TxtWeb.Text = detailItem.URL;
            this.TxtDescription.Text = detailItem.Description;

            // The counts are display only and are never sent back.
            this.TxtTweetNum.Text = detailItem.TweetNum.ToString();
            this.TxtFollowingNum.Text = detailItem.FriendsNum.ToString();
            this.TxtFollowerNum.Text = detailItem.FollowersNum.ToString();


            // The colours come without a leading '#', so a value such as 336699 becomes #336699
            // before conversion.
            Color sidebarClr = (Color)ColorConverter.ConvertFromString("#" + detailItem.SidebarColor);
            // The sidebar brushes mirror each other along the default diagonal. The left one fades
            // from alpha 200 at the start to transparent by offset 0.9. The right one is
            // transparent up to 0.1 and reaches alpha 200 at the end.
            LinearGradientBrush sidebarLeftBrush = new LinearGradientBrush(new GradientStopCollection(
                 new[] { new GradientStop(Color.FromArgb(200, sidebarClr.R, sidebarClr.G, sidebarClr.B), 0.0),
                         new GradientStop(Color.FromArgb(180, sidebarClr.R, sidebarClr.G, sidebarClr.B), 0.3),
                         new GradientStop(Color.FromArgb(0, sidebarClr.R, sidebarClr.G, sidebarClr.B), 0.9)}));
            LinearGradientBrush sidebarRightBrush = new LinearGradientBrush(new GradientStopCollection(
                 new[] { new GradientStop(Color.FromArgb(0, sidebarClr.R, sidebarClr.G, sidebarClr.B), 0.1),
                         new GradientStop(Color.FromArgb(180, sidebarClr.R, sidebarClr.G, sidebarClr.B), 0.7),
                         new GradientStop(Color.FromArgb(200, sidebarClr.R, sidebarClr.G, sidebarClr.B), 1.0)}));

            this.RctSidebarLeft.Fill = sidebarLeftBrush;
            this.RctSidebarRight.Fill = sidebarRightBrush;

            Color backgroundClr = (Color)ColorConverter.ConvertFromString("#" + detailItem.BackgroundColor);

            // Vertical gradient from alpha 120 at the top to fully transparent at 90% of the
            // height.
            LinearGradientBrush backgroundBrush = new LinearGradientBrush(new GradientStopCollection(
                new[] { new GradientStop(Color.FromArgb(120, backgroundClr.R, backgroundClr.G, backgroundClr.B), 0.0),
                        new GradientStop(Color.FromArgb(0, backgroundClr.R, backgroundClr.G, backgroundClr.B), 0.9)}), new Point(0.5, 0.0), new Point(0.5, 1.0));
            this.RctBackground.Fill = backgroundBrush;
        }

        /// <summary>
        /// Only a BitmapImage gets a hover preview, scaled to fit 200x200 at opacity 0.8. Any other
        /// source, including null from the clear button, is shown with no tooltip.
        /// </summary>
        private void ShowProfileImage(ImageSource s)
        {
            var bmp = s as BitmapImage;
            if (bmp == null)
            {
                this.ImgProfile.ToolTip = null;
                this.ImgProfile.Source = s;
                return;
            }

            var size = Images.GetScaleSize(new Size(bmp.PixelWidth, bmp.PixelHeight), new Size(200, 200));

            this.ImgProfile.ToolTip = new Image()
            {
                Opacity = 0.8,
                Width = size.Width,
                Height = size.Height,
                Source = s,
            };

            this.ImgProfile.Source = s;
        }

        /// <summary>
        /// Does nothing if the profile never loaded. Otherwise each text box whose text equals the
        /// fetched value is passed as null, so only edited fields are sent. For example, changing
        /// only the location calls EditProfile(id, null, newLocation, null, null).
        /// </summary>
        protected override void OnOK(RoutedEventArgs e)
        {
            if (this.userDetailItem != null)
            {
                string editName = this.TxtUserName.Text != this.userDetailItem.UserName ? this.TxtUserName.Text : null;
                string editLocation = this.TxtLocation.Text != this.userDetailItem.Location ? this.TxtLocation.Text : null;
                string editWeb = this.TxtWeb.Text != this.userDetailItem.URL ? this.TxtWeb.Text : null;
                string editDesc = this.TxtDescription.Text != this.userDetailItem.Description ? this.TxtDescription.Text : null;

                // No request is made when nothing was edited.
                if (editName != null || editLocation != null || editWeb != null || editDesc != null)
                {
                    if (TweetManager.Current.EditProfile(this.AccountID, editName, editLocation, editWeb, editDesc) == false)
                    {
                        MessageManager.ShowMessage(this.ParentWindow, "MSG50002");
                        // The failure is reported and the event marked handled, but base.OnOK
                        // still runs below.
                        e.Handled = true;
                    }
                }

                // The image upload is independent of the text result. Both can run, and each
                // failure shows its own message.
                if (!string.IsNullOrEmpty(this.loadedFileName))
                {
                    byte[] rb;
                    // The whole file is read into memory, and its length is cast to int for Read.
                    using (var stream = new FileStream(this.loadedFileName, FileMode.Open, FileAccess.Read))
                    {
                        rb = new byte[stream.Length];
                        stream.Read(rb, 0, (int)stream.Length);
                        stream.Close();
                    }

                    var fi = new FileInfo()
                    {
                        FileName = Path.GetFileName(this.loadedFileName),
                        File = rb,
                        FullPath = this.loadedFileName,
                    };

                    if (TweetManager.Current.EditProfileImage(this.AccountID, fi) == false)
                    {
                        MessageManager.ShowMessage(this.ParentWindow, "MSG50003");
                        e.Handled = true;
                    }
                }
            }


            base.OnOK(e);
        }

        /// <summary>
        /// The button stays disabled while the chosen file decodes, so a second pick cannot overlap
        /// the first.
        /// </summary>
        private void BtnOpenProfileImage_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "イメージファイル(*.gif;*.jpg;*.jpeg;*.png)|*.gif;*.jpg;*.jpeg;*.png";

            if (dlg.ShowDialog() == true)
            {
                var fileName = dlg.FileName;

                this.BtnOpenProfileImage.IsEnabled = false;

                ThreadPool.QueueUserWorkItem(
                     o =>
                     {
                         // Decoding runs off the UI thread. Freeze lets the finished bitmap be
                         // used from the UI thread in the callback below.
                         var bmp = new BitmapImage();
                         Size size;
                         try
                         {
                             bmp.BeginInit();
                             bmp.UriSource = new Uri(fileName);
                             bmp.EndInit();
                             // The preview size is the pixel size scaled to fit within 200x200.
                             size = Images.GetScaleSize(new Size(bmp.PixelWidth, bmp.PixelHeight), new Size(200, 200));

                             bmp.DecodePixelWidth = (int)size.Width;
                             bmp.DecodePixelHeight = (int)size.Height;
                             bmp.Freeze();
                         }
                         catch (Exception)
                         {
                             // A file that does not decode is not taken; the button comes back
                             // for another pick.
                             this.Dispatcher.BeginInvoke(new Action(() =>
                             {
                                 this.BtnOpenProfileImage.IsEnabled = true;
                             }), DispatcherPriority.Input, null);
                             return;
                         }

                         // Only a file that decoded reaches this point, so loadedFileName never
                         // holds a path that failed to load.
                         this.Dispatcher.BeginInvoke(new Action(() =>
                         {
                             this.LblProfileImageFileName.Text = Path.GetFileName(fileName);
                             this.LblProfileImageFileName.ToolTip = fileName;

                             this.loadedFileName = fileName;
                             this.BtnOpenProfileImage.IsEnabled = true;
                             this.LblNoSelectImage.Visibility = Visibility.Collapsed;
                             this.BtnClearProfileImage.Visibility = Visibility.Visible;

                             this.ImgProfile.Source = bmp;
                             this.ImgProfile.ToolTip = new Image()
                             {
                                 Opacity = 0.8,
                                 Width = size.Width,
                                 Height = size.Height,
                                 Source = bmp,
                             };

                         }), DispatcherPriority.Input, null);
                     }
                    );

            }
        }

        /// <summary>
        /// Restores the fetched image and forgets the picked file, so OnOK uploads no image.
        /// </summary>
        private void BtnClearProfileImage_Click(object sender, RoutedEventArgs e)
        {
            this.ShowProfileImage(this.originalImage);
            this.LblProfileImageFileName.Text = null;
            this.LblProfileImageFileName.ToolTip = null;
            this.loadedFileName = null;
            this.LblNoSelectImage.Visibility = Visibility.Visible;
            this.BtnClearProfileImage.Visibility = Visibility.Collapsed;
        }
    }
}
