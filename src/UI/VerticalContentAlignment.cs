using System.Windows;
using System.Windows.Controls;

namespace PeldeVia.UI
{
    /// <summary>
    /// Vertical placement choices for content.
    /// </summary>
    public enum VerticalContentAlignment
    {
        Top,

        Center
    }
}
