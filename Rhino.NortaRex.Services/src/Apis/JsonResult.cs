namespace Rhino.NortaRex.Services.Apis
{
    /// <summary>
    /// Because data is dynamic, callers re-serialize it or call ToString on it to get typed lists.
    /// </summary>
    public class JsonResult
    {
        /// <summary>
        /// 成功失败
        /// </summary>
        public bool result { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public dynamic data { get; set; }

        /// <summary>
        /// 错误消息
        /// </summary>
        public string errMsg { get; set; }
    }

    /// <summary>
    /// Json.NET fills data directly as T, so no second parse is needed.
    /// </summary>
    public class JsonResult<T>
    {
        /// <summary>
        /// 成功失败
        /// </summary>
        public bool result { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public T data { get; set; }

        /// <summary>
        /// 错误消息
        /// </summary>
        public string errMsg { get; set; }
    }
}
