/*
 * A left-aligned menu button of the settings window whose text turns bold while IsSelected is true
 * and returns to normal weight when it is false.
 */
using System.Windows;
using System.Windows.Controls;

namespace PeldeVia
{
    /// <summary>
    /// 設定画面の左メニューの項目
    /// </summary>
    public class PeldeViaSettingTitle : Button
    {
        /// <summary>
        /// <see cref="IsSelected"/>
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(PeldeViaSettingTitle), new PropertyMetadata(false, IsSelectedPropertyChanged));

        /// <summary>
        /// The property callback does not run for the default false, so the normal weight that
        /// matches it is set here.
        /// </summary>
        public PeldeViaSettingTitle()
        {
            this.HorizontalContentAlignment = HorizontalAlignment.Left;
            this.Margin = new Thickness(0, 1, 0, 1);
            this.FontWeight = FontWeights.Normal;
        }

        /// <summary>
        /// 選択されているページか
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)this.GetValue(IsSelectedProperty); }
            set { this.SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Runs only when the value actually changes and sets the weight from the new value.
        /// </summary>
        private static void IsSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PeldeViaSettingTitle).FontWeight = (bool)e.NewValue ? FontWeights.Bold : FontWeights.Normal;
        }
    }
}
