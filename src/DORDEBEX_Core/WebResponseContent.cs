/*
 * Result envelope returned by services and controllers, plus SaveModel, the dictionary-shaped
 * request body.
 */
namespace DORDEBEX_Core
{
    /// <summary>
    /// 接口返回结果; success and msg are the AGV platform's reply fields.
    /// </summary>
    public class WebResponseContent
    {
        /// <summary>
        /// A new object on each read, so OK and Error never touch a shared instance.
        /// </summary>
        public static WebResponseContent Instance => new WebResponseContent();

        public bool Status { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
        /// <summary>
        /// Neither OK nor Error sets these; callers fill them separately.
        /// </summary>
        public bool success { get; set; }
        public string msg { get; set; }

        public WebResponseContent OK(string message = null, object data = null)
        {
            Status = true;
            Message = message;
            Data = data;
            return this;
        }

        /// <summary>
        /// Leaves Data as it was.
        /// </summary>
        public WebResponseContent Error(string message = null)
        {
            Status = false;
            Message = message;
            return this;
        }
    }

    public class SaveModel
    {
        public Dictionary<string, object> MainData { get; set; }
    }
}
