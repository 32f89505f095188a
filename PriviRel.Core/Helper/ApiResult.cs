/*
 * Typed envelope for a JSON API response: the msg, code, data and requestId keys map to Message,
 * Code, Result and RequestId, with data bound to the type argument T.
 */
using Newtonsoft.Json;

namespace PriviRel.Core.Helper
{
    /// <summary>
    ///     接口请求结果
    /// </summary>
    public class ApiResult<T>
    {
        /// <summary>
        ///     描述
        /// </summary>
        [JsonProperty("msg")]
        public string Message { get; set; }

        /// <summary>
        ///     状态码
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("data")]
        public T Result { get; set; }

        [JsonProperty("requestId")]
        public string RequestId { get; set; }
    }
}
