/*
 * Lets the user look up a question and shows the answer, login name and remaining count. Slow
 * ApiClient calls run through Task.Run, and each writes its result or error back with
 * Dispatcher.Invoke, since WPF controls belong to the UI thread. Loading wires up the new-version
 * dialog, starts the version check, and fetches the login state and the count in parallel. A
 * capture of the primary screen goes to OcrWindow, and the text it returns fills the question box.
 */
using System;
using System.Drawing;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace Ask.App
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set from the prompt's NoShow once the prompt closes. While true, the screenshot prompt
        /// is skipped; as an instance field it starts false again for each new window.
        /// </summary>
        bool _noShowPrompt = false;
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Attached before CheckNewVerAsync starts, so an early result still finds the handler;
            // Dispatcher.Invoke lets any thread raise the event.
            AppBLL.Instance.NewAppVer += (s, args) => this.Dispatcher.Invoke(() =>
            {
                new NewVerWindow(args.Vers) { Owner = this }.ShowDialog();
            });
            AppBLL.Instance.CheckNewVerAsync();
            // Login state and the count (through RefreshCount) are fetched on separate tasks, so
            // the two labels can fill in either order.
            Task.Run(() =>
            {
                try
                {
                    string user;
                    var isLogin = ApiClient.IsLoginUser(out user);
                    this.Dispatcher.Invoke(() =>
                    {
                        lblUser.Content = isLogin ? user : "未登录";
                    });
                }
                catch
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        MsgHelper.Error("获取登录状态发生了错误！请联系网站客服。");
                    });
                }
            });
            RefreshCount();
        }

        private void RefreshCount()
        {
            Task.Run(() =>
            {
                try
                {
                    var count = ApiClient.AvailableCount();
                    this.Dispatcher.Invoke(() =>
                    {
                        lblCount.Content = string.Format("剩余次数：{0}", count);
                    });
                }
                catch
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        MsgHelper.Error("获取剩余次数发生了错误！请联系网站客服。");
                    });
                }
            });
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            var login = new LoginWindow { Owner = this };
            if (login.ShowDialog() == true)
            {
                lblUser.Content = login.UserName;
                RefreshCount();
            }
        }

        private void btnAsk_Click(object sender, RoutedEventArgs e)
        {
            // IsNullOrEmpty lets whitespace-only text through. An empty box turns red and takes
            // focus; a filled one goes back to gray.
            tbxQuestion.BorderBrush = string.IsNullOrEmpty(tbxQuestion.Text) ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.LightGray;
            if (string.IsNullOrEmpty(tbxQuestion.Text))
            {
                tbxQuestion.Focus();
                return;
            }
            // Both are reset on every path below: success, a non-200 reply and an exception. An
            // exception in the UI-thread block comes back out of Invoke into the catch as well.
            btnAsk.IsEnabled = false;
            loading.Visibility = Visibility.Visible;
            var question = tbxQuestion.Text;
            Task.Run(() =>
            {
                try
                {
                    var result = ApiClient.Ask(question);
                    this.Dispatcher.Invoke(() =>
                    {
                        // Any code other than 200 is shown as the code and the error joined by a
                        // comma, for example 403 followed by its message.
                        if (result.Code == 200)
                        {
                            // The answer line comes first, then for each reference a blank line
                            // and its question, answer and address; two references give 1 + 2 × 4
                            // = 9 lines.
                            var strb = new StringBuilder();
                            strb.AppendLine("答案：" + result.Data.Answer);
                            foreach (var reference in result.Data.References)
                            {
                                strb.AppendLine("");
                                strb.AppendLine("题目：" + reference.Question);
                                strb.AppendLine("答案：" + reference.Answer);
                                strb.AppendLine("地址：" + reference.Url);
                            }
                            tbxAnswer.Text = strb.ToString();
                            lblCount.Content = string.Format("剩余次数：{0}", result.Data.AvailableCount);
                        }
                        else
                        {
                            MsgHelper.Warn(string.Format("{0},{1}", result.Code, result.Error));
                        }
                        loading.Visibility = Visibility.Collapsed;
                        btnAsk.IsEnabled = true;
                    });
                }
                catch
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        loading.Visibility = Visibility.Collapsed;
                        btnAsk.IsEnabled = true;
                        MsgHelper.Error("搜题发生了错误！请联系网站客服。");
                    });
                }
            });
        }

        private void btnScreenshot_Click(object sender, RoutedEventArgs e)
        {
            if (!_noShowPrompt)
            {
                var prompt = new ScreenShotPromptWindow { Owner = this };
                prompt.ShowDialog();
                _noShowPrompt = prompt.NoShow;
            }
            // The screen size is in device-independent units; the capture needs pixels.
            var toDevice = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            // At 150% scaling, a screen reported as 1920 × 1080 units gives M11 and M22 of 1.5 and
            // a 2880 × 1620 bitmap; the casts truncate any fraction.
            var bitmap = new Bitmap((int)(SystemParameters.PrimaryScreenWidth * toDevice.M11), (int)(SystemParameters.PrimaryScreenHeight * toDevice.M22));
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(0, 0, 0, 0, bitmap.Size);
            }
            var ocr = new OcrWindow(bitmap) { Owner = this };
            if (ocr.ShowDialog() == true)
            {
                tbxQuestion.Text = ocr.OcrText;
            }
        }

        private void btnKefu_Click(object sender, RoutedEventArgs e)
        {
            AppBLL.Instance.OpenKefu();
        }

        private void btnGetVIP_Click(object sender, RoutedEventArgs e)
        {
            AppBLL.Instance.OpenGetVIP();
        }
    }
}
