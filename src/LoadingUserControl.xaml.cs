/*
 * Code-behind for a loading UserControl; its constructor only builds the content defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ask.App
{
    /// <summary>
    /// LoadingUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingUserControl : System.Windows.Controls.UserControl
    {
        public LoadingUserControl()
        {
            InitializeComponent();
        }
    }
}
