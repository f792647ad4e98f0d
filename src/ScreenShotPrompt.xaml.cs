/*
 * Code-behind for a prompt window whose NoShow property reports the checkbox state and whose close
 * button ends the dialog with a true result.
 */
using System.Windows;

namespace Ask.App
{
    /// <summary>
    /// ScreenShotPrompt.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenShotPromptWindow : Window
    {
        public ScreenShotPromptWindow()
        {
            InitializeComponent();
        }

        public bool NoShow
        {
            get
            {
                return cbxNoShow.IsChecked.Value;
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
