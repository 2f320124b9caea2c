using System.Windows;
using System.Windows.Controls;

namespace PeldeVia
{
    /// <summary>
    /// NotifyWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class NotifyWindow : Window
    {
        public NotifyWindow()
        {
            // Loads the grid defined in the XAML.
            this.InitializeComponent();
        }
    }
}
