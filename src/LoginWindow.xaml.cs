/*
 * Code-behind for the login dialog, which accepts either an order number or an account and
 * password. Each click handler checks its fields on the UI thread, disables its button and shows a
 * progress element. It then calls ApiClient on a pool thread and returns to the UI thread through
 * Dispatcher.Invoke. On Code 200 it stores the returned user name in UserName and sets
 * DialogResult true, which closes the dialog; other codes and exceptions show a message and
 * re-enable the button.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Ask.App
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Most recent reply for each login path, written on the pool thread and read inside the
        /// dispatched callback.
        /// </summary>
        ApiResult<OrderUserResult> _orderUser = null;
        ApiResult<LoginUserResult> _loginUser = null;
        /// <summary>
        /// Set only on success, for the opener to read after ShowDialog returns true.
        /// </summary>
        public string UserName { get; private set; }
        public LoginWindow()
        {
            InitializeComponent();
        }

        private void btnOrderLogin_Click(object sender, RoutedEventArgs e)
        {
            // A red border marks an empty field; the length check below can turn it red again.
            tbxOrder.BorderBrush = string.IsNullOrEmpty(tbxOrder.Text) ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.LightGray;
            if (string.IsNullOrEmpty(tbxOrder.Text))
            {
                tbxOrder.Focus();
                return;
            }
            // The order number must be exactly 32 characters, spaces included. A 31- or
            // 33-character entry shows a warning and keeps focus, and no request is sent.
            if (tbxOrder.Text.Length != 32)
            {
                MsgHelper.Warn("订单号不正确！");
                tbxOrder.BorderBrush = System.Windows.Media.Brushes.Red;
                tbxOrder.Focus();
                return;
            }
            tbxOrder.BorderBrush = System.Windows.Media.Brushes.LightGray;
            // With the button disabled, a second click cannot start a parallel request while this
            // one runs.
            btnOrderLogin.IsEnabled = false;
            spOrderLogin.Visibility = Visibility.Visible;
            // Copied on the UI thread, because the pool thread cannot read the TextBox.
            var orderNumber = tbxOrder.Text;
            Task.Run(() =>
            {
                try
                {
                    _orderUser = ApiClient.OrderUser(orderNumber);
                    this.Dispatcher.Invoke(() =>
                    {
                        if (_orderUser.Code == 200)
                        {
                            UserName = _orderUser.Data.User;
                            spOrderLogin.Visibility = Visibility.Collapsed;
                            MsgHelper.Info("登录成功");
                            // Setting DialogResult closes the window; it works only when the
                            // window was opened with ShowDialog.
                            this.DialogResult = true;
                        }
                        else
                        {
                            spOrderLogin.Visibility = Visibility.Collapsed;
                            MsgHelper.Warn(string.Format("登录失败！\n{0},{1}", _orderUser.Code, _orderUser.Error));
                        }
                        btnOrderLogin.IsEnabled = true;
                    });
                }
                catch
                {
                    // Exceptions from the request, including those that Dispatcher.Invoke rethrows
                    // from the callback, end up here; the progress element is hidden and the
                    // button re-enabled.
                    this.Dispatcher.Invoke(() =>
                    {
                        spOrderLogin.Visibility = Visibility.Collapsed;
                        btnOrderLogin.IsEnabled = true;
                        MsgHelper.Error("订单号登录发生了错误！请联系网站客服。");
                    });
                }
            });
        }
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
           
            // The user field is checked before the password, so only the first empty field gets
            // focus.
            tbxUser.BorderBrush = string.IsNullOrEmpty(tbxUser.Text) ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.LightGray;
            if (string.IsNullOrEmpty(tbxUser.Text))
            {
                tbxUser.Focus();
                return;
            }
            tbxPassword.BorderBrush = string.IsNullOrEmpty(tbxPassword.Text) ? System.Windows.Media.Brushes.Red : System.Windows.Media.Brushes.LightGray;
            if (string.IsNullOrEmpty(tbxPassword.Text))
            {
                tbxPassword.Focus();
                return;
            }
            // Trimming happens after the emptiness checks, so input made only of spaces passes
            // them and is sent as an empty string.
            var user = tbxUser.Text.Trim();
            var password = tbxPassword.Text.Trim();
            btnLogin.IsEnabled = false;
            lblLogin.Visibility = Visibility.Visible;
            
            Task.Run(() =>
            {
                try
                {
                    _loginUser = ApiClient.Login(user,password);
                    this.Dispatcher.Invoke(() =>
                    {
                        if (_loginUser.Code == 200)
                        {
                            UserName = _loginUser.Data.UserName;
                            lblLogin.Visibility = Visibility.Collapsed;
                            MsgHelper.Info("登录成功");
                            this.DialogResult = true;
                        }
                        else
                        {
                            lblLogin.Visibility = Visibility.Collapsed;
                            MsgHelper.Warn(string.Format("登录失败！\n{0},{1}", _loginUser.Code, _loginUser.Error));
                            // On rejection both fields are marked red.
                            tbxUser.BorderBrush = System.Windows.Media.Brushes.Red;
                            tbxPassword.BorderBrush = System.Windows.Media.Brushes.Red;
                        }
                        btnLogin.IsEnabled = true;
                    });
                }
                catch
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        lblLogin.Visibility = Visibility.Collapsed;
                        btnLogin.IsEnabled = true;
                        MsgHelper.Error("账号登录发生了错误！请联系网站客服。");
                    });
                }
            });
        }
        /// <summary>
        /// Closes with a false result and leaves UserName null.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
