using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PeldeVia;

namespace TweetUtility
{
    /// <summary>
    /// 画面まわりの共通処理
    /// </summary>
    public static class UI
    {
        /// <summary>
        /// Moves the window back inside the working area of the screen it is on.
        /// </summary>
        public static void CorrectWindowPosition(Window window)
        {
            var screen = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point((int)window.Left, (int)window.Top));
            var area = screen.WorkingArea;
            window.Left = Math.Max(area.Left, Math.Min(window.Left, area.Right - window.ActualWidth));
            window.Top = Math.Max(area.Top, Math.Min(window.Top, area.Bottom - window.ActualHeight));
        }

        /// <summary>
        /// A 16×16 menu icon of the application resource with the key.
        /// </summary>
        public static Image GetIcon(string key)
        {
            return new Image()
            {
                Source = Application.Current.FindResource(key) as ImageSource,
                Width = 16,
                Height = 16
            };
        }

        /// <summary>
        /// Every value of the enum with its DisplayName text (its name when it has none), for a
        /// ComboBox with SelectedValuePath "Key" and DisplayMemberPath "Value".
        /// </summary>
        public static List<KeyValuePair<T, string>> GetEnumList<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>().Select(v =>
            {
                var attribute = typeof(T).GetField(v.ToString()).GetCustomAttributes(typeof(DisplayNameAttribute), false).FirstOrDefault() as DisplayNameAttribute;
                return new KeyValuePair<T, string>(v, attribute != null ? attribute.Name : v.ToString());
            }).ToList();
        }

        /// <summary>
        /// The data item of the template the element sits in: the nearest DataContext of type T.
        /// </summary>
        public static T GetTemplateParent<T>(FrameworkElement element) where T : class
        {
            for (DependencyObject current = element; current != null; current = GetParentObject(current))
            {
                var item = current is FrameworkElement ? (current as FrameworkElement).DataContext as T : null;
                if (item != null)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// The nearest ancestor of type T, or null.
        /// </summary>
        public static T GetParent<T>(this DependencyObject element) where T : DependencyObject
        {
            for (DependencyObject current = GetParentObject(element); current != null; current = GetParentObject(current))
            {
                if (current is T)
                {
                    return current as T;
                }
            }
            return null;
        }

        private static DependencyObject GetParentObject(DependencyObject element)
        {
            // Elements outside the visual tree (in a popup, for example) are followed through
            // the logical tree.
            var parent = element is Visual ? VisualTreeHelper.GetParent(element) : null;
            return parent ?? LogicalTreeHelper.GetParent(element);
        }
    }
}
