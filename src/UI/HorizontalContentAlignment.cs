using System.Windows;

namespace PeldeVia.UI
{
    /// <summary>
    /// Horizontal placement choices for content.
    /// </summary>
    public enum HorizontalContentAlignment
    {
        Left,

        Center
    }
}
