/*
 * Shows the versions found by the update check. The first entry supplies the headline version and
 * the download URL, and every entry is listed in a text block with its number, publish time, notes
 * and download address. The download button opens that URL through the shell.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Ask.App
{
    /// <summary>
    /// NewVerWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NewVerWindow : Window
    {
        List<AppVerResult> _vers = null;
        string _downloadUrl;
        internal NewVerWindow(List<AppVerResult> vers)
        {
            _vers = vers;
            InitializeComponent();
            // With an empty list, the headline keeps its XAML content and _downloadUrl stays null.
            if (vers != null&&vers.Count>0)
            {
                lblNewVer.Content = string.Format("发现新版本：{0}", vers[0].pc_ver);
                _downloadUrl = vers[0].pc_ver_download_url;
                // Enabled only when the first entry has a non-empty download URL.
                btnDownload.IsEnabled = !string.IsNullOrEmpty(_downloadUrl);
            }
            var strb = new StringBuilder();
            foreach(var v in vers)
            {
                strb.AppendLine(string.Format("版本：{0}", v.pc_ver));
                strb.AppendLine(string.Format("发布时间：{0}", v.pc_ver_publish_time));
                strb.AppendLine("更新内容：");
                strb.AppendLine(v.pc_ver_desc);
                strb.AppendLine("下载地址："+v.pc_ver_download_url);
                // A blank line separates one entry from the next.
                strb.AppendLine("");
            }
            tbxVers.Text = strb.ToString();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Failures are ignored, including a null URL, which makes Process.Start throw.
                Process.Start(_downloadUrl);
            }
            catch
            {
            }
        }
    }
}
