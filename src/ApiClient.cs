/*
 * Wraps the question-bank web API behind static calls that block until the reply arrives. Every
 * POST endpoint starts from GetApiPostData, which adds credentials, machine code, local IPv4
 * addresses, a timestamp and a fresh GUID; the endpoint adds its own fields and sends the set
 * through Post. AppVer alone uses Get. Both transports share one static HttpClient and return an
 * empty string on a non-200 status or an exception. AppVer, Token, AvailableCount, Ocr and
 * IsLoginUser throw on a non-200 Code in the JSON, while Ask, OrderUser and Login return the whole
 * ApiResult for the caller to check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Ask.App
{
    internal static class ApiClient
    {
        /// <summary>
        /// One client for the whole process, shared by Get and Post across every call.
        /// </summary>
        static HttpClient _client=new HttpClient();
        /// <summary>
        /// Taken from the HostUrl app setting, falling back to the built-in default when the key is
        /// absent; it is read once in the static initializer, so a changed setting takes effect
        /// only after a restart.
        /// </summary>
        static string _hostUrl = System.Configuration.ConfigurationManager.AppSettings["HostUrl"] ?? "https://api.question-bank.example/v1";
        /// <summary>
        /// Sends the running version as the ver query value and returns the list in Data; a non-200
        /// Code throws with a message of the form "code,error", for example "500,message".
        /// </summary>
        public static List<AppVerResult> AppVer(int app_ver)
        {
            var url = string.Format("{0}/appver?ver={1}", _hostUrl, app_ver);
            var result = JsonConvert.DeserializeObject<ApiResult<List<AppVerResult>>>(Get(url));
            if (result.Code != 200) throw new Exception(string.Format("{0},{1}", result.Code, result.Error));
            return result.Data;
        }

        /// <summary>
        /// Posts Key along with the common fields and returns Data.StringValue.
        /// </summary>
        public static string Token(string key)
        {
            var url = _hostUrl + "/token";
            var postData = GetApiPostData();
            postData.Add("Key", key);
            var result = JsonConvert.DeserializeObject<ApiResult<SimpleResult>>(Post(url, postData));
            if (result.Code != 200) throw new Exception(string.Format("{0},{1}", result.Code, result.Error));
            return result.Data.StringValue;
        }

        /// <summary>
        /// Posts only the common fields and returns Data.IntValue.
        /// </summary>
        public static int AvailableCount()
        {
            var url = _hostUrl + "/availablecount";
            var postData = GetApiPostData();
            var result = JsonConvert.DeserializeObject<ApiResult<SimpleResult>>(Post(url, postData));
            if (result.Code != 200) throw new Exception(string.Format("{0},{1}", result.Code, result.Error));
            return result.Data.IntValue;
        }

        /// <summary>
        /// Joins OcrTextLines with AppendLine, so every line, the last one included, ends in a
        /// newline; the lines "a" and "b" give "a", newline, "b", newline.
        /// </summary>
        public static string Ocr(string imageUrl)
        {
            var url = _hostUrl + "/ocr";
            var postData = GetApiPostData();
            postData.Add("ImageUrl", imageUrl);
            var result = JsonConvert.DeserializeObject<ApiResult<OcrResult>>(Post(url, postData));
            if (result.Code != 200) throw new Exception(string.Format("{0},{1}", result.Code, result.Error));
            var strb = new StringBuilder();
            result.Data.OcrTextLines.ForEach(line =>
            {
                strb.AppendLine(line);
            });
            return strb.ToString();
        }
        /// <summary>
        /// Ask, OrderUser and Login skip the Code check, so the caller must inspect Code on the
        /// returned ApiResult.
        /// </summary>
        public static ApiResult<AskResult> Ask(string question)
        {
            var url = _hostUrl + "/ask";
            var postData = GetApiPostData();
            postData.Add("Question", question);
            return JsonConvert.DeserializeObject<ApiResult<AskResult>>(Post(url, postData));
        }

        public static ApiResult<OrderUserResult> OrderUser(string orderNumber)
        {
            var url = _hostUrl + "/orderuser";
            var postData = GetApiPostData();
            postData.Add("OrderNumber", orderNumber);
            return JsonConvert.DeserializeObject<ApiResult<OrderUserResult>>(Post(url, postData));
        }
        /// <summary>
        /// Account and Password are posted exactly as given.
        /// </summary>
        public static ApiResult<LoginUserResult> Login(string user,string password)
        {
            var url = _hostUrl + "/login";
            var postData = GetApiPostData();
            postData.Add("Account", user);
            postData.Add("Password", password);
            return JsonConvert.DeserializeObject<ApiResult<LoginUserResult>>(Post(url, postData));
        }
        /// <summary>
        /// Puts StringValue in user and returns BoolValue; a non-200 Code throws with only the
        /// Error text and without the code.
        /// </summary>
        public static bool IsLoginUser(out string user)
        {
            var url = _hostUrl + "/isloginuser";
            var postData = GetApiPostData();
            var result= JsonConvert.DeserializeObject<ApiResult<SimpleResult>>(Post(url, postData));
            if(result.Code!=200) throw new Exception(result.Error);
            user = result.Data.StringValue;
            return result.Data.BoolValue;
        }

        /// <summary>
        /// Builds a new dictionary on each call, so every request carries its own RequestTime and
        /// Random, and callers can add endpoint fields to it. RequestTime is local time in 24-hour
        /// year-month-day form with no zone. The AK and SK values are changed later, in Post.
        /// </summary>
        private static Dictionary<string,string> GetApiPostData()
        {
            return new Dictionary<string, string>
            {
                {"AK", "YOUR_ACCESS_KEY"},
                {"SK", "YOUR_SECRET_KEY"},
                {"MachineCode",GetMachineCode() },
                { "ClientIP", GetClientIP()},
                {"RequestTime",DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                {"Random",Guid.NewGuid().ToString()},
                {"From","PC" },
                {"UserInfo","" }
            };
        }

        /// <summary>
        /// Reads ProcessorId from the first processor that WMI returns. Any failure, including a
        /// null ProcessorId whose ToString throws, leaves the empty string.
        /// </summary>
        public static string GetMachineCode()
        {
            var mc = string.Empty;
            try
            {
                using (var sear = new ManagementObjectSearcher("SELECT ProcessorId FROM Win32_Processor"))
                using (var objs = sear.Get())
                foreach (ManagementObject qo in objs)
                {
                    // The using disposes the WMI object after the read, and the break keeps only
                    // the first processor.
                    using (qo) mc = qo["ProcessorId"].ToString();
                    break;
                }
            }
            catch {
            }
            return mc;
        }

        /// <summary>
        /// Resolves the local host name and keeps only its InterNetwork (IPv4) addresses, skipping
        /// IPv6. Two addresses come out as "first,second". The result is empty when there are no
        /// IPv4 addresses or when resolution throws.
        /// </summary>
        public static string GetClientIP()
        {
            var hostip = new StringBuilder();
            try
            {
                var hostname = Dns.GetHostName();
                var me = Dns.GetHostEntry(hostname);
                foreach (var ipa in me.AddressList)
                {
                    if (ipa.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !string.IsNullOrEmpty(ipa.ToString()))
                    {
                        hostip.Append(ipa.ToString() + ",");
                    }
                }
            }
            catch { }
            // TrimEnd removes the comma that follows the last address.
            return hostip.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Blocking on .Result makes the call synchronous on the caller's thread. Any status other
        /// than 200, and any exception, yields "" instead of an error.
        /// </summary>
        private static string Get(string url)
        {
            try {
                var response = _client.GetAsync(url).Result;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return response.Content.ReadAsStringAsync().Result;
                }
                return string.Empty;
            }
            catch { return string.Empty; }
        }

        /// <summary>
        /// Copies the fields into form pairs and changes only the two-letter keys ending in K. It
        /// then posts them URL-encoded and handles failure the same way Get does.
        /// </summary>
        private static string Post(string url,Dictionary<string,string> keyValues)
        {
            var postdata = new List<KeyValuePair<string, string>>();
            foreach(string key in keyValues.Keys)
            {
                // Matches AK and SK among the keys built here. Any other two-letter key ending in
                // K would pass the test but keep its value unchanged.
                if (key.EndsWith("K") && key.Length == 2)
                {
                    // AK gets a leading hyphen and SK a trailing one: the value "abc" goes out as
                    // "-abc" under AK and as "abc-" under SK.
                    postdata.Add(new KeyValuePair<string, string>(key, key.StartsWith("A") ? "-" + keyValues[key] : key.StartsWith("S") ? keyValues[key] + "-" : keyValues[key]));
                }
                else
                {
                    postdata.Add(new KeyValuePair<string, string>(key, keyValues[key]));
                }
            }
            try
            {
                // FormUrlEncodedContent percent-encodes keys and values, so question text
                // containing spaces or & reaches the server intact.
                HttpContent httpContent = new FormUrlEncodedContent(postdata);
                var response = _client.PostAsync(url, httpContent).Result;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return response.Content.ReadAsStringAsync().Result;
                }
                return string.Empty;
            }
            catch { return string.Empty; }
        }
    }
}
