// Stand-in for the outside library CommonControlsPlane (CustomMessageBox): hands on to WPF's
// MessageBox with the matching buttons and icon.
using System;
using System.Windows;

namespace Bravevia.Laser.CommonControlsPlane
{
    /// <summary>
    /// 消息框
    /// </summary>
    public static class CustomMessageBox
    {
        public static MessageBoxResult ShowOK(string text, string caption, string okText)
        {
            return MessageBox.Show(text, caption, MessageBoxButton.OK);
        }

        public static MessageBoxResult ShowOK(string text, string caption, string okText, string icon)
        {
            return MessageBox.Show(text, caption, MessageBoxButton.OK, ToImage(icon));
        }

        public static MessageBoxResult ShowYesNo(string text, string caption, string yesText, string noText, string icon)
        {
            return MessageBox.Show(text, caption, MessageBoxButton.YesNo, ToImage(icon));
        }

        public static MessageBoxResult ShowOKCancel(string text, string caption, string okText, string cancelText, string icon)
        {
            return MessageBox.Show(text, caption, MessageBoxButton.OKCancel, ToImage(icon));
        }

        /// <summary>
        /// "Error", "Question", "Warning", "Exclamation"...; an unknown name shows no icon.
        /// </summary>
        private static MessageBoxImage ToImage(string icon)
        {
            MessageBoxImage image;
            return Enum.TryParse(icon, true, out image) ? image : MessageBoxImage.None;
        }
    }
}
