/*
 * Keeps the single AppBLL instance, the built-in version number and the update check, and opens
 * two site pages in the default browser. CheckNewVerAsync calls the API on a pool thread and
 * raises NewAppVer only when the reply lists at least one version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;

namespace Ask.App
{
    class AppBLL
    {
        /// <summary>
        /// Sent to the server as the current version during the update check.
        /// </summary>
        const int _appVer = 1;
        private static AppBLL _instance = new AppBLL();
        public static AppBLL Instance { get { return _instance; } }
        private AppBLL()
        {
        }

        public int Ver { get { return _appVer; } }
        public event EventHandler<NewAppVerEventArgs> NewAppVer;
        protected virtual void OnNewAppVer(List<AppVerResult> vers)
        {
            NewAppVer?.Invoke(this, new NewAppVerEventArgs(vers));
        }
        /// <summary>
        /// NewAppVer is raised on the pool thread, so handlers that touch the UI must go through a
        /// Dispatcher.
        /// </summary>
        public void CheckNewVerAsync()
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                var res = ApiClient.AppVer(_appVer);
                if (res != null && res.Count > 0)
                {
                    OnNewAppVer(res);
                }
            });
        }
        /// <summary>
        /// Process.Start on a URL opens it through the shell; any failure is ignored, here and in
        /// OpenGetVIP.
        /// </summary>
        public void OpenKefu()
        {
            try
            {
                Process.Start("https://www.question-bank.example/page/kefu.html");
            }
            catch { }
        }

        public void OpenGetVIP()
        {
            try
            {
                Process.Start("https://www.question-bank.example/question/pcpay");
            }
            catch { }
        }
    }

    class NewAppVerEventArgs:EventArgs
    {
        public List<AppVerResult> Vers { get; private set; }
        public NewAppVerEventArgs(List<AppVerResult> vers)
        {
            // Copies the list, so handlers receive their own List instance, separate from the
            // caller's.
            Vers = new List<AppVerResult>(vers);
        }
    }
}
