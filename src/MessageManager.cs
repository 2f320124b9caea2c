using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace PeldeVia
{
    /// <summary>
    /// IDで指定したメッセージを表示する
    /// </summary>
    /// <remarks>
    /// Each message of the XML has an id, a type (MessageType), a button set
    /// (MessageBoxButton), a Title and a Text in which {0}, {1}.. are filled from the arguments.
    /// </remarks>
    public static class MessageManager
    {
        private static Type windowType;
        private static Dictionary<string, XElement> messages = new Dictionary<string, XElement>();

        /// <summary>
        /// メッセージを表示するウィンドウ（IMessageBoxを実装するWindow）
        /// </summary>
        public static void SetWindow(Type type)
        {
            windowType = type;
        }

        /// <summary>
        /// メッセージ定義を読み込む
        /// </summary>
        public static void LoadMessage(string xml)
        {
            messages = XElement.Parse(xml).Elements("Message").ToDictionary(m => (string)m.Attribute("id"));
        }

        /// <summary>
        /// Shows the message as a dialog over the owner (none when null); true when OK or Yes was
        /// chosen.
        /// </summary>
        public static bool ShowMessage(Window owner, string id, params string[] args)
        {
            var message = messages[id];
            var window = (Window)Activator.CreateInstance(windowType);
            var box = (IMessageBox)window;
            box.MessageCd = id;
            box.MessageTitle = (string)message.Element("Title");
            box.Message = string.Format((string)message.Element("Text"), args);
            box.MessageButton = (MessageBoxButton)Enum.Parse(typeof(MessageBoxButton), (string)message.Attribute("button"));
            box.MessageType = (MessageType)Enum.Parse(typeof(MessageType), (string)message.Attribute("type"));
            box.MessageResult = MessageBoxResult.None;
            if (owner != null)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            window.ShowDialog();
            return box.MessageResult == MessageBoxResult.OK || box.MessageResult == MessageBoxResult.Yes;
        }
    }
}
