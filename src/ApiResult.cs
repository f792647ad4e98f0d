/*
 * Defines the shapes that Newtonsoft fills from API replies: the ApiResult envelope, which holds a
 * status Code, Error text and a typed Data payload, plus one payload class for each kind of
 * endpoint reply.
 */
using System;
using System.Collections.Generic;

namespace Ask.App
{
    /// <summary>
    /// The class,new() constraint lets Data start as an empty instance. Properties missing from the
    /// JSON keep the defaults below, so a reply without Code counts as 200 and a reply without Data
    /// still yields a non-null object.
    /// </summary>
    class ApiResult<T> where T:class,new()
    {
        public int ElapsedMilliseconds { get; set; }
        public int Code { get; set; } = 200;
        public string Error { get; set; } = string.Empty;
        public T Data { get; set; } = new T();
    }

    /// <summary>
    /// Shared payload for endpoints that return one scalar; each caller reads only the member it
    /// expects, such as StringValue for Token and IntValue for AvailableCount.
    /// </summary>
    class SimpleResult
    {
        public string StringValue { get; set; }
        public int IntValue { get; set; }
        public float FloatValue { get; set; }
        public double DoubleValue { get; set; }
        public bool BoolValue { get; set; }
    }
    /// <summary>
    /// One published version; NewVerWindow treats the first entry in the list as the newest.
    /// </summary>
    class AppVerResult
    {
        public int id { get; set; }

        public int pc_ver { get; set; }

        public string pc_ver_desc { get; set; }

        public string pc_ver_download_url { get; set; }

        public DateTime pc_ver_publish_time { get; set; }
    }

    class AskResult {
        public int AvailableCount { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
        public List<ReferenceQuestionResult> References { get; set; }
    }

    class ReferenceQuestionResult
    {
        public int Qid { get; set; }
        public string Question { get; set; }
        public string HighLightQuestion { get; set; }
        public string Answer { get; set; }
        public string Url { get; set; }
    }

    class OcrResult
    {
        public string ImageUrl { get; set; }
        public List<string> OcrTextLines { get; set; }
    }

    class OrderUserResult
    {
        public string OrderNumber { get; set; }
        public int Id { get; set; }
        public string User { get; set; }
        public string AutoPassword { get; set; }
    }
    class LoginUserResult
    {
        public int UserId { get; set; }
        public string UserName { get; set; }
        public DateTime LoginTime { get; set; }
    }
}
