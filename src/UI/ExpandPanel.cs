/*
 * Builds its own template in code: a DockPanel with a toggle button docked on top and the content
 * presenter filling the rest. Both are bound to IsOpened on the templated parent, so the button's
 * checked state and the content's visibility change together.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace PeldeVia.UI
{
    /// <summary>
    /// 中身を開閉するパネル
    /// </summary>
    /// <remarks>
    /// A toggle strip at the top opens and closes the content below it.
    /// </remarks>
    public class ExpandPanel : ContentControl
    {
        /// <summary>
        /// <see cref="IsOpened"/>
        /// </summary>
        public static readonly DependencyProperty IsOpenedProperty =
            DependencyProperty.Register("IsOpened", typeof(bool), typeof(ExpandPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ExpandPanel()
        {
            var toggle = new FrameworkElementFactory(typeof(ToggleButton));
            toggle.SetValue(DockPanel.DockProperty, Dock.Top);
            // The caption is a fixed string, so every panel shows the same label.
            toggle.SetValue(ContentControl.ContentProperty, "Tweet");
            toggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsOpened") { RelativeSource = RelativeSource.TemplatedParent });

            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            // The converter gives Collapsed for false, so the content of a closed panel takes no
            // space.
            content.SetBinding(UIElement.VisibilityProperty, new Binding("IsOpened") { RelativeSource = RelativeSource.TemplatedParent, Converter = new BooleanToVisibilityConverter() });

            var panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.AppendChild(toggle);
            panel.AppendChild(content);
            // As a local value, this template outranks any Template that a Style sets, so styles
            // cannot replace it.
            this.Template = new ControlTemplate(typeof(ExpandPanel)) { VisualTree = panel };
        }

        /// <summary>
        /// 中身を表示しているか
        /// </summary>
        public bool IsOpened
        {
            get { return (bool)this.GetValue(IsOpenedProperty); }
            set { this.SetValue(IsOpenedProperty, value); }
        }
    }
}
