/*
 * Small static helpers: a configuration holder, a lenient integer conversion and a synchronous
 * HTTP POST. The typed Post serializes the payload with Newtonsoft.Json, sends it through the raw
 * Post, logs the reply under HttpHelper and then deserializes it.
 */
using System.Text;
using DORDEBEX_Core.Log;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace DORDEBEX_Core.Helper
{
    public static class AppSettings
    {
        /// <summary>
        /// Assigned at startup; null until then.
        /// </summary>
        public static IConfiguration Configuration { get; set; }
    }

    public static class UtilConvert
    {
        /// <summary>
        /// 转换为整数; an enum gives its number, and what does not parse gives 0.
        /// </summary>
        public static int ObjToInt(this object thisValue)
        {
            if (thisValue is Enum)
            {
                return Convert.ToInt32(thisValue);
            }
            // Parses the text form, so "12" gives 12, but "1.5" or a decimal 12.0m (text "12.0")
            // gives 0.
            return thisValue != null && int.TryParse(thisValue.ToString(), out int result) ? result : 0;
        }
    }

    public static class HttpHelper
    {
        /// <summary>
        /// One client for the whole process, so connections are reused across calls.
        /// </summary>
        static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// 发送POST请求, returning the reply text.
        /// </summary>
        public static string Post(string serviceAddress, string requestJson, string contentType = "application/json", Dictionary<string, string> headers = null)
        {
            using HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, serviceAddress)
            {
                Content = new StringContent(requestJson ?? "", Encoding.UTF8, contentType)
            };
            foreach (var header in headers ?? new Dictionary<string, string>())
            {
                // Content headers such as Content-Type cannot be added here;
                // HttpRequestHeaders.Add throws for them.
                request.Headers.Add(header.Key, header.Value);
            }
            using HttpResponseMessage response = Client.Send(request);
            return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// 以JSON发送POST请求并读取结果; the call and its reply are logged under the description.
        /// </summary>
        public static T Post<T>(string serviceAddress, object data, string describe)
        {
            string reply = Post(serviceAddress, JsonConvert.SerializeObject(data));
            // Logged before parsing, so a reply that fails to deserialize still appears in the
            // log.
            WriteLog.GetLog("HttpHelper").Write($"{describe} {serviceAddress}{Environment.NewLine}{reply}", "HttpHelper");
            return JsonConvert.DeserializeObject<T>(reply);
        }
    }
}
