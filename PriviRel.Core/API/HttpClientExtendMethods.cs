/*
 * Passes a successful HTTP response through unchanged and turns a failed one into an exception,
 * handling 401 separately from the other error codes.
 */
namespace PriviRel.Core.API
{
    using System.Net;
    using System.Net.Http;

    /// <summary>
    /// HttpClient扩展方法
    /// </summary>
    public static class HttpClientExtendMethods
    {
        /// <summary>
        /// 处理Http Response
        /// </summary>
        /// <param name="response"></param>
        /// <returns>处理后的</returns>
        public static HttpResponseMessage EnsureResponse(this HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                return response;
            }
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                response.Dispose();
                throw new System.Exception("Token已经失效，请重新登录");
            }
            // Any other non-success status reaches here, and EnsureSuccessStatusCode throws
            // HttpRequestException, so a failed response is never returned to the caller.
            response.EnsureSuccessStatusCode();
            return response;
        }
    }
}
