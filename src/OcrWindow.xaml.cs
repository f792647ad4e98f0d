/*
 * Dialog that uploads a screenshot and runs OCR on it, showing the image and progress while it
 * works. Once loaded, a pool thread uploads the bitmap and passes the returned URL to
 * ApiClient.Ocr. The recognized text goes into OcrText and the dialog closes with true; an empty
 * URL from the upload closes it with false. The upload and the OCR call are timed separately and
 * the times shown in lblStatus.
 */
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;

namespace Ask.App
{
    /// <summary>
    /// OcrWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OcrWindow : Window
    {
        /// <summary>
        /// Source bitmap, uploaded once the window has loaded.
        /// </summary>
        Bitmap _image;

        public string OcrText { get; private set; }

        public OcrWindow(Bitmap image)
        {
            _image = image;
            InitializeComponent();
            img.Source = BitmapToBitmapImage(image);
        }
        /// <summary>
        /// Encodes the GDI+ bitmap as PNG in memory and decodes it as a WPF image. CacheOption
        /// OnLoad makes EndInit read the whole stream, which matters because the using block
        /// disposes the stream on return; Freeze makes the image read-only and usable from other
        /// threads.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage BitmapToBitmapImage(Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);

                // 将内存流转换为BitmapImage
                System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = stream;
                bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                bitmapImage.Freeze();
                return bitmapImage;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            lblStatus.Content = "开始上传图片...";
            System.Threading.Tasks.Task.Run(() =>
            {
                // Times the upload; Restart below reuses the same stopwatch for the OCR call.
                var sw = Stopwatch.StartNew();
                var imageUrl = QiniuHelper.UploadImage(_image);
                if (!string.IsNullOrEmpty(imageUrl))
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        lblStatus.Content = string.Format("图片已上传，用时：{0}ms，开始识别...", sw.ElapsedMilliseconds);
                    });
                }
                else
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        lblStatus.Content = "上传图片失败！";
                        // Closes the window with false; the return below skips the OCR step.
                        DialogResult = false;
                    });
                    return;
                }
                sw.Restart();
                // Set on the pool thread before the dispatched close, so the caller can read it
                // after ShowDialog returns true.
                OcrText = ApiClient.Ocr(imageUrl);
                this.Dispatcher.Invoke(() =>
                {
                    lblStatus.Content = string.Format("识别已完成，用时：{0}ms",sw.ElapsedMilliseconds);
                    DialogResult = true;
                });
            });
        }
    }
}
