// Stand-in for the question-bank service and its image store, which cannot be had here: a small
// HttpListener program that speaks the protocol ApiClient and QiniuHelper use, with its data in
// data.json beside it and text recognition handed on to Debian's tesseract.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuestionBankServer
{
    public class QuestionBankServer
    {
        // An English word or number, or a single Chinese character.
        static readonly Regex Word = new Regex(@"[A-Za-z0-9]+|\p{Lo}");
        readonly HttpListener _listener = new HttpListener();
        readonly JObject _data;
        readonly ConcurrentDictionary<string, int> _counts = new ConcurrentDictionary<string, int>();
        readonly ConcurrentDictionary<string, string> _logins = new ConcurrentDictionary<string, string>();
        readonly ConcurrentDictionary<string, string> _tokens = new ConcurrentDictionary<string, string>();
        readonly ConcurrentDictionary<string, byte[]> _images = new ConcurrentDictionary<string, byte[]>();

        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/";
            new QuestionBankServer(prefix).Start();
            Console.WriteLine("QuestionBankServer listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        public QuestionBankServer(string prefix)
        {
            _listener.Prefixes.Add(prefix);
            _data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json")));
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = _listener.GetContext();
                        // Each request on its own thread: /ocr fetches its image from this server.
                        new Thread(() => Serve(context)).Start();
                    }
                }
                catch { } // the listener was stopped
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        void Serve(HttpListenerContext context)
        {
            byte[] body;
            try
            {
                body = Route(context.Request, context.Response);
            }
            catch (Exception ex)
            {
                body = Json(Fail(500, ex.Message));
            }
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        byte[] Route(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath;
            byte[] image;
            if (path.StartsWith("/img/"))
            {
                if (_images.TryGetValue(path.Substring(5), out image)) return image;
                response.StatusCode = 404;
                return new byte[0];
            }
            if (path == "/upload")
            {
                var fields = ReadMultipart(request);
                var key = fields.ContainsKey("key") ? Encoding.UTF8.GetString(fields["key"]) : null;
                var token = fields.ContainsKey("token") ? Encoding.UTF8.GetString(fields["token"]) : "";
                string tokenKey;
                if (!fields.ContainsKey("file") || !_tokens.TryGetValue(token, out tokenKey) || tokenKey != key)
                {
                    response.StatusCode = 401;
                    return Json(new { error = "bad token" });
                }
                _images[key] = fields["file"];
                using (var sha1 = SHA1.Create())
                {
                    return Json(new { key = key, hash = BitConverter.ToString(sha1.ComputeHash(fields["file"])).Replace("-", "") });
                }
            }
            response.ContentType = "application/json; charset=utf-8";
            var form = request.HttpMethod == "POST" ? HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd()) : request.QueryString;
            return Json(Call(path, form, form["MachineCode"] ?? ""));
        }

        object Call(string path, System.Collections.Specialized.NameValueCollection form, string machine)
        {
            switch (path)
            {
                case "/appver":
                    var ver = int.Parse(form["ver"]);
                    return Ok(_data["Versions"].Where(v => (int)v["pc_ver"] > ver).OrderByDescending(v => (int)v["pc_ver"]));
                case "/token":
                    var token = Guid.NewGuid().ToString("N");
                    _tokens[token] = form["Key"];
                    return Ok(new { StringValue = token });
                case "/availablecount":
                    return Ok(new { IntValue = Count(machine) });
                case "/ask":
                    return Ask(form["Question"], machine);
                case "/ocr":
                    return Ocr(form["ImageUrl"]);
                case "/orderuser":
                    var order = _data["Orders"].FirstOrDefault(o => (string)o["OrderNumber"] == form["OrderNumber"]);
                    if (order == null) return Fail(404, "订单不存在");
                    _logins[machine] = (string)order["User"];
                    return Ok(order);
                case "/login":
                    var user = _data["Users"].FirstOrDefault(u => (string)u["Account"] == form["Account"] && (string)u["Password"] == form["Password"]);
                    if (user == null) return Fail(401, "账号或密码错误");
                    _logins[machine] = (string)user["UserName"];
                    return Ok(new { UserId = (int)user["UserId"], UserName = (string)user["UserName"], LoginTime = DateTime.Now });
                case "/isloginuser":
                    string name;
                    return Ok(new { BoolValue = _logins.TryGetValue(machine, out name), StringValue = name });
                default:
                    return Fail(404, "接口不存在");
            }
        }

        int Count(string machine)
        {
            return _counts.GetOrAdd(machine, (int)_data["FreeCount"]);
        }

        object Ask(string question, string machine)
        {
            if (string.IsNullOrWhiteSpace(question)) return Fail(400, "问题不能为空");
            var asked = Words(question);
            var matches = _data["Questions"]
                .Select(q => new { q, shared = Words((string)q["Question"]).Count(asked.Contains) })
                .Where(m => m.shared > 0).OrderByDescending(m => m.shared).Take(3).ToList();
            if (matches.Count == 0) return Fail(404, "没有找到相关题目");
            int left;
            lock (_counts)
            {
                left = Count(machine);
                if (left <= 0) return Fail(403, "可用次数已用完");
                _counts[machine] = --left;
            }
            var best = matches[0].q;
            return Ok(new
            {
                AvailableCount = left,
                Question = best["Question"],
                Answer = best["Answer"],
                References = matches.Select(m => new
                {
                    Qid = m.q["Qid"],
                    Question = m.q["Question"],
                    HighLightQuestion = Word.Replace((string)m.q["Question"], w => asked.Contains(w.Value.ToLowerInvariant()) ? "<em>" + w.Value + "</em>" : w.Value).Replace("</em><em>", ""),
                    Answer = m.q["Answer"],
                    Url = m.q["Url"]
                })
            });
        }

        object Ocr(string imageUrl)
        {
            byte[] image;
            try
            {
                using (var client = new WebClient())
                {
                    image = client.DownloadData(imageUrl);
                }
            }
            catch
            {
                return Fail(404, "图片获取失败");
            }
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, image);
                var start = new ProcessStartInfo("tesseract", "\"" + file + "\" stdout -l chi_sim+eng")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    StandardOutputEncoding = Encoding.UTF8
                };
                using (var tesseract = Process.Start(start))
                {
                    var text = tesseract.StandardOutput.ReadToEnd();
                    var error = tesseract.StandardError.ReadToEnd();
                    tesseract.WaitForExit();
                    if (tesseract.ExitCode != 0) return Fail(500, "文字识别失败：" + error.Trim());
                    return Ok(new { ImageUrl = imageUrl, OcrTextLines = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0) });
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        static HashSet<string> Words(string text)
        {
            return new HashSet<string>(Word.Matches(text).Cast<Match>().Select(m => m.Value.ToLowerInvariant()));
        }

        /// <summary>
        /// The named parts of a multipart/form-data body, each as its raw bytes.
        /// </summary>
        static Dictionary<string, byte[]> ReadMultipart(HttpListenerRequest request)
        {
            // Latin-1 maps each byte to one char and back, so the file's bytes survive the split.
            var latin1 = Encoding.GetEncoding(28591);
            var boundary = "--" + Regex.Match(request.ContentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            var fields = new Dictionary<string, byte[]>();
            foreach (var part in latin1.GetString(body.ToArray()).Split(new[] { boundary }, StringSplitOptions.None))
            {
                var headerEnd = part.IndexOf("\r\n\r\n");
                if (headerEnd < 0) continue;
                var name = Regex.Match(part.Substring(0, headerEnd), "\\bname=\"?([^\";\r\n]+)");
                // The part ends with the line break before the next boundary.
                fields[name.Groups[1].Value] = latin1.GetBytes(part.Substring(headerEnd + 4, part.Length - headerEnd - 6));
            }
            return fields;
        }

        static object Ok(object data)
        {
            return new { Code = 200, Error = "", Data = data };
        }

        static object Fail(int code, string error)
        {
            return new { Code = code, Error = error, Data = (object)null };
        }

        static byte[] Json(object value)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
        }
    }
}
