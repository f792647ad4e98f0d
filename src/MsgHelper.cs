/*
 * Thin wrappers around the WPF MessageBox that set the caption and icon by kind: information,
 * warning, error and yes/no question. Each call blocks until the user closes the box.
 */
using System.Windows;
using WPFDevelopers.Controls;

namespace Ask.App
{
    static class MsgHelper
    {
        public static void Info(string text)
        {
            System.Windows.MessageBox.Show(text, "提示", System.Windows.MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static void Warn(string text)
        {
            System.Windows.MessageBox.Show(text, "警告", System.Windows.MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void Error(string text)
        {
            System.Windows.MessageBox.Show(text, "错误", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Returns true only when Yes is chosen; the overload below takes a caption of the caller's
        /// choosing.
        /// </summary>
        public static bool Confirm(string text)
        {
            return System.Windows.MessageBox.Show(text, "确认", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes;
        }
        public static bool Confirm(string text,string title)
        {
            return System.Windows.MessageBox.Show(text, title, System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes;
        }
    }
}
