using System.Windows;
using System.Windows.Controls;

namespace PeldeVia.Panels
{
    /// <summary>
    /// Interaction logic for InputSearchWordPanel.xaml
    /// </summary>
    public partial class InputSearchWordPanel : AXPanelBase
    {
        public InputSearchWordPanel()
        {
            InitializeComponent();
            Title = "Input Search Word";
        }

        public string InputSearchWord
        {
            get
            {
                return TxtSearchWord.Text;
            }
        }

        protected override void OnLoad()
        {
            TxtSearchWord.Focus();
        }

        /// <summary>
        /// An empty word shows message MSG51001 and marks the event handled, which keeps the OK
        /// action from completing.
        /// </summary>
        protected override void OnOK(RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(TxtSearchWord.Text))
            {
                MessageManager.ShowMessage((Window)this.ParentWindow, "MSG51001");
                e.Handled = true;
            }
        }
    }
}
