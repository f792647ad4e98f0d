/*
 * Each upload gets a new random name, fetches a token for exactly that name, and posts the PNG
 * bytes as a multipart form with token, key and file fields; the address returned is the
 * configured domain, a slash and the name.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Http;

namespace Ask.App
{
    /// <summary>
    /// Uploads an image to the image store with a token from ApiClient.Token, and returns the
    /// image's address, or an empty string on any failure.
    /// </summary>
    static class QiniuHelper
    {
        static HttpClient _client = new HttpClient();
        static string _uploadUrl = ConfigurationManager.AppSettings["QiniuUploadUrl"];
        static string _domain = ConfigurationManager.AppSettings["QiniuDomain"];

        public static string UploadImage(Bitmap image)
        {
            try
            {
                // The N format gives 32 hex digits with no hyphens, so each key is those digits
                // plus .png.
                var key = Guid.NewGuid().ToString("N") + ".png";
                var token = ApiClient.Token(key);
                using (var stream = new MemoryStream())
                {
                    image.Save(stream, ImageFormat.Png);
                    var content = new MultipartFormDataContent();
                    content.Add(new StringContent(token), "token");
                    content.Add(new StringContent(key), "key");
                    content.Add(new ByteArrayContent(stream.ToArray()), "file", key);
                    // .Result blocks until the response arrives; a failure surfaces as an
                    // AggregateException and ends in the empty catch.
                    var response = _client.PostAsync(_uploadUrl, content).Result;
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return _domain + "/" + key;
                    }
                }
            }
            catch { }
            return string.Empty;
        }
    }
}
