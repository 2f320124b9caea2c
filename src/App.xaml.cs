using System.Windows;

namespace PeldeVia
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    /// <remarks>
    /// Starts PeldeViaWindow as the main window and holds the application resources.
    /// </remarks>
    public partial class App : Application
    {
    }
}
