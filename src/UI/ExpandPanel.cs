using System.Windows;
using System.Windows.Controls;

namespace PeldeVia.UI
{
    /// <summary>
    /// 中身を開閉するパネル
    /// </summary>
    public class ExpandPanel : ContentControl
    {
        /// <summary>
        /// <see cref="IsOpened"/>
        /// </summary>
        public static readonly DependencyProperty IsOpenedProperty =
            DependencyProperty.Register("IsOpened", typeof(bool), typeof(ExpandPanel), new PropertyMetadata(false, IsOpenedPropertyChanged));

        public ExpandPanel()
        {
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 中身を表示しているか
        /// </summary>
        public bool IsOpened
        {
            get { return (bool)this.GetValue(IsOpenedProperty); }
            set { this.SetValue(IsOpenedProperty, value); }
        }

        private static void IsOpenedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ExpandPanel).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
