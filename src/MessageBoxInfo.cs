using System.Windows;

namespace PeldeVia
{
    /// <summary>
    /// Data passed to a message box: the code, the texts shown, the buttons and the result chosen.
    /// </summary>
    public interface IMessageBox
    {
        string MessageCd { get; set; }

        string MessageTitle { get; set; }

        string Message { get; set; }

        /// <summary>
        /// [en]Sub Message[/en][ja]サブメッセージ[/ja]
        /// </summary>
        string SubMessage { get; set; }

        MessageBoxButton MessageButton { get; set; }

        MessageType MessageType { get; set; }

        MessageBoxResult MessageResult { get; set; }

    }

    public enum MessageType
    {
        Normal,
        Infomation,
        Warning,
        Question,
        Error
    }
}
