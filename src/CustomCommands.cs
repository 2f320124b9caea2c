/*
 * Provides WPF routed commands that empty a TextBox or PasswordBox and remove its tooltip. Each
 * closed ClearCommand<T> builds one RoutedUICommand in its static constructor and registers a
 * class-level binding for T, so every control of that type handles the command without
 * per-instance setup.
 */
using System.Windows.Input;
using System.Windows.Controls;

namespace PeldeVia
{
    internal static class CustomCommands
    {
        public static RoutedUICommand ClearText
        {
            // Reading this property the first time runs ClearCommand<TextBox>'s static
            // constructor, which registers the class binding before the command is returned.
            get { return CustomCommands.ClearCommand<System.Windows.Controls.TextBox>.Command; }
        }

        public static RoutedUICommand ClearPassword
        {
            get { return CustomCommands.ClearCommand<PasswordBox>.Command; }
        }

        public class ClearCommand<T> where T : Control
        {
            private static RoutedUICommand command;
            public static RoutedUICommand Command
            {
                get { return CustomCommands.ClearCommand<T>.command; }
            }

            /// <summary>
            /// Runs once per closed T, so ClearText and ClearPassword get separate command objects,
            /// both named "ClearText" but owned by different control types.
            /// </summary>
            static ClearCommand()
            {
                var clearCommand = new CommandBinding();
                command = new RoutedUICommand("ClearText", "ClearText", typeof(T));
                clearCommand.Command = command;

                // The sender is the control the class binding fired on; the command is enabled
                // only while that control holds non-empty text or a non-empty password.
                clearCommand.CanExecute += (s, e) =>
                {
                    var text = s as TextBox;
                    if (text != null)
                    {
                        e.CanExecute = !string.IsNullOrEmpty(text.Text);
                        return;
                    }

                    var password = s as PasswordBox;
                    if (password != null)
                    {
                        e.CanExecute = !string.IsNullOrEmpty(password.Password);
                        return;
                    }
                    e.CanExecute = false;
                };

                clearCommand.Executed += (s, e) =>
                {
                    var text = s as TextBox;
                    if (text != null)
                    {
                        text.Clear();
                        text.ToolTip = null;
                        return;
                    }

                    var password = s as PasswordBox;
                    if (password != null)
                    {
                        password.Clear();
                        password.ToolTip = null;
                        return;
                    }
                };

                CommandManager.RegisterClassCommandBinding(
                    typeof(T),
                    clearCommand
                );
            }
        }
    }
}
