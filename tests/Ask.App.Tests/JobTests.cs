using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Ask.App.Tests
{
    public class ServerFixture : IDisposable
    {
        readonly QuestionBankServer.QuestionBankServer _server = new QuestionBankServer.QuestionBankServer("http://127.0.0.1:5081/");

        public ServerFixture()
        {
            _server.Start();
        }

        public void Dispose()
        {
            _server.Stop();
        }
    }

    /// <summary>
    /// Each job that reaches the service, through the program's own classes, against the stand-in
    /// that App.config points at.
    /// </summary>
    public class JobTests : IClassFixture<ServerFixture>
    {
        [Fact]
        public async Task VersionCheckRaisesOnlyNewerVersionsNewestFirst()
        {
            // AppBLL.Instance is shared and the handler stays attached, so TrySetResult keeps the
            // first list and ignores later raises.
            var raised = new TaskCompletionSource<List<AppVerResult>>();
            AppBLL.Instance.NewAppVer += (sender, e) => raised.TrySetResult(e.Vers);
            AppBLL.Instance.CheckNewVerAsync();
            // The ten-second delay acts as a timeout: if the event never comes, the delay wins and
            // Assert.Same fails instead of the test hanging.
            Assert.Same(raised.Task, await Task.WhenAny(raised.Task, Task.Delay(10000)));
            Assert.Equal(1, AppBLL.Instance.Ver);
            // With Ver at 1, the server keeps only entries with pc_ver above 1, newest first, here
            // 3 then 2.
            Assert.Equal(new[] { 3, 2 }, (await raised.Task).Select(v => v.pc_ver));
        }

        [Fact]
        public void OrderLoginGivesTheOrdersUser()
        {
            var order = ApiClient.OrderUser("20260801123456789012345678901234");
            Assert.Equal(200, order.Code);
            Assert.Equal("王五", order.Data.User);
            Assert.NotEqual(200, ApiClient.OrderUser("00000000000000000000000000000000").Code);
        }

        [Fact]
        public void AccountLoginBecomesTheLoginState()
        {
            Assert.NotEqual(200, ApiClient.Login("zhangsan", "wrong").Code);
            var login = ApiClient.Login("zhangsan", "zs123456");
            Assert.Equal(200, login.Code);
            Assert.Equal("张三", login.Data.UserName);
            string user;
            Assert.True(ApiClient.IsLoginUser(out user));
            Assert.Equal("张三", user);
        }

        [Fact]
        public void AskAnswersARewordedQuestionAndTakesOneAskOff()
        {
            var before = ApiClient.AvailableCount();
            // Shares nine characters with the stored question 中国最长的河流是哪条？ (中国最长的河是哪条), since each
            // Chinese character counts as one word and ？ as none.
            var result = ApiClient.Ask("中国最长的河是哪一条");
            Assert.Equal(200, result.Code);
            Assert.Equal("长江", result.Data.Answer);
            Assert.Equal("中国最长的河流是哪条？", result.Data.References[0].Question);
            Assert.Equal(before - 1, result.Data.AvailableCount);
            Assert.NotEqual(200, ApiClient.Ask("").Code);
        }

        [Fact]
        public void ScreenshotTextIsUploadedAndRecognised()
        {
            using (var bitmap = new Bitmap(640, 100))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.DrawString("Hello question bank", new Font(FontFamily.GenericSansSerif, 28), Brushes.Black, 10, 25);
                var imageUrl = QiniuHelper.UploadImage(bitmap);
                Assert.Contains("Hello question bank", ApiClient.Ocr(imageUrl));
            }
            var error = Assert.Throws<Exception>(() => ApiClient.Ocr("http://127.0.0.1:5081/img/missing.png"));
            Assert.StartsWith("404,", error.Message);
        }
    }
}
