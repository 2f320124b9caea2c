/*
 * Lets a TreeView jump to its last row by finding the ScrollViewer inside its visual tree and
 * scrolling that to the end. When no ScrollViewer is found, the call does nothing.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace PeldeVia.UI
{
    /// <summary>
    /// 最下部までスクロールできるTreeView
    /// </summary>
    public class AXTreeView : TreeView
    {
        /// <summary>
        /// 最下部にスクロールする
        /// </summary>
        public void ScrollToEnd()
        {
            // The new item is laid out first, so the end includes it.
            this.UpdateLayout();
            var scrollViewer = FindScrollViewer(this);
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToEnd();
            }
        }

        /// <summary>
        /// Searches depth-first in child order and returns the first ScrollViewer it meets. Returns
        /// null when the subtree has none.
        /// </summary>
        private static ScrollViewer FindScrollViewer(Visual visual)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(visual); i++)
            {
                var child = VisualTreeHelper.GetChild(visual, i) as Visual;
                var found = child as ScrollViewer ?? (child != null ? FindScrollViewer(child) : null);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
