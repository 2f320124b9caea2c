using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PeldeVia
{
    /// <summary>
    /// NotifyWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class NotifyWindow : Window
    {
        /// <summary>
        /// How long the notice stays before it closes by itself.
        /// </summary>
        private static readonly TimeSpan ShowTime = TimeSpan.FromSeconds(5);

        public NotifyWindow()
        {
            // Loads the list defined in the XAML.
            this.InitializeComponent();
        }

        /// <summary>
        /// Lists the statuses, newest first, at the bottom right of the work area.
        /// </summary>
        public NotifyWindow(List<TweetStatusItem> items)
            : this()
        {
            this.LstStatus.ItemsSource = items.OrderByDescending(i => i.StatusID).ToList();
            this.Loaded += (s, e) =>
            {
                this.Left = SystemParameters.WorkArea.Right - this.ActualWidth;
                this.Top = SystemParameters.WorkArea.Bottom - this.ActualHeight;
            };
            var timer = new DispatcherTimer() { Interval = ShowTime };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                this.Close();
            };
            timer.Start();
        }
    }
}
