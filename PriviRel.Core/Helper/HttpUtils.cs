/*
 * Sends synchronous HTTP requests through HttpWebRequest and returns the body either as a
 * MemoryStream or as a string. Every public overload ends in the DoRequestStream overload that
 * takes headers. That method sets certificate validation, adds three default client headers,
 * encodes the parameters as a form or JSON body, and copies the whole response into memory before
 * the connection is disposed. Failures are swallowed and give null unless catchException is true,
 * in which case a wrapped exception naming the URI and parameters is thrown. The static Version
 * must be set before any request, because every request writes it into a header.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using VZUtils;

namespace PriviRel.Core.Helper
{
    /// <summary>
    /// http请求协议，支持get,post请求
    /// </summary>
    public static class HttpUtils
    {
        /// <summary>
        /// json模式的参数的key必须是该字段，value直接传字段即可
        /// </summary>
        public const string JSONKEY = "[nortarix.json_key]";

        /// <summary>
        /// This is sent in the ClientVersion header. If it is null, Version.ToString throws inside
        /// the try, so the request returns null or throws according to catchException.
        /// </summary>
        public static Version Version { get; set; }

        private const string CLIENT_VERSION_HEAD_KEY = "ClientVersion";
        private const string CLIENT_VERSION_TYPE_HEAD_KEY = "ClientType";
        private const string CLIENT_ASPECT_KEY = "ClientAspect";

        /// <summary>
        /// This runs once, on first use of the class, so the check is registered before any
        /// request.
        /// </summary>
        static HttpUtils()
        {
            SetCertificatePolicy();
        }

        /// <summary>
        /// Adds the check to the process-wide callback list. Each DoRequestStream call later
        /// replaces the whole list with ValidateServerCertificate, which applies the same rule.
        /// </summary>
        public static void SetCertificatePolicy()
        {
            ServicePointManager.ServerCertificateValidationCallback += RemoteCertificateValidate;
        }

        private static bool RemoteCertificateValidate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            return error == SslPolicyErrors.None;
        }
        #region reqeust

        /// <summary>
        /// 发送请求
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="param"></param>
        /// <param name="method"></param>
        /// <param name="catchException">是否捕获异常</param>
        /// <param name="timeout">超时时间</param>
        /// <returns></returns>
        public static string DoRequest(string uri, Dictionary<string, string> param, string method = "POST", bool catchException = false, int timeout = 30000, bool jsonMode = false)
        {
            // A null headers argument is passed on, so the core method builds the default headers.
            return DoRequest(uri, null, param, method, catchException, timeout, jsonMode);
        }

        public static string DoRequest(string uri, Dictionary<string, string> headers, Dictionary<string, string> param, string method = "POST", bool catchException = false, int timeout = 30000, bool jsonMode = false)
		{
            // This is null when the request failed and catchException was false.
            var stream = HttpUtils.DoRequestStream(uri, headers, param, method, catchException, timeout, jsonMode);

            if (stream != null)
            {
                // StreamReader decodes as UTF-8 by default and switches encoding if the body
                // starts with a byte order mark.
                using (var reader = new StreamReader(stream))
                {
                    var content = reader.ReadToEnd();
                    stream.Close();
                    return content;
                }
            }
            return null;
        }

        /// <summary>
        /// 异步方式发送请求
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="param"></param>
        /// <param name="method"></param>
        /// <param name="catchException">是否捕获异常</param>
        /// <param name="timeout">超时时间</param>
        /// <returns></returns>
        public static Task<Stream> DoRequestStreamAsync(string uri, Dictionary<string, string> param, string method = "POST", bool catchException = false, int timeout = 30000, bool jsonMode = false)
        {
            // LongRunning gives the blocking call its own thread instead of holding a pool thread
            // for up to the timeout.
            return Task.Factory.StartNew(() =>
            {
                return DoRequestStream(uri, param, method, catchException, timeout, jsonMode);
            }, TaskCreationOptions.LongRunning);
        }

        public static Stream DoRequestStream(string uri, Dictionary<string, string> param, string method = "POST", bool catchException = false, int timeout = 30000, bool jsonMode = false)
        {
            return DoRequestStream(uri, null, param, method, catchException, timeout, jsonMode);
        }

        /// <summary>
        /// 同步方式发送请求
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="param"></param>
        /// <param name="method"></param>
        /// <param name="catchException">是否捕获异常</param>
        /// <param name="timeout">超时时间</param>
        /// <returns></returns>
        public static Stream DoRequestStream(string uri, Dictionary<string, string> headers, Dictionary<string, string> param, string method = "POST", bool catchException = false, int timeout = 30000, bool jsonMode = false)
        {
            try
            {
                // Assigning the callback replaces the whole process-wide callback list, including
                // what SetCertificatePolicy added.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                var httpRequest = (HttpWebRequest)WebRequest.Create(uri);
                // With KeepAlive off, each request closes its connection when it finishes.
                httpRequest.KeepAlive = false;
                httpRequest.Method = method;
                httpRequest.ContentType = jsonMode ? "application/json;charset=UTF-8" : "application/x-www-form-urlencoded";
                // One value in milliseconds limits both the wait for a response and each read or
                // write; the default 30000 is 30 seconds.
                httpRequest.ReadWriteTimeout = timeout;
                httpRequest.Timeout = timeout;

                // A caller's non-empty dictionary is changed in place, and a default is added only
                // when the caller left that key out. A null or empty dictionary is replaced by a
                // new one.
                if (headers?.Count > 0)
                {
                    if (!headers.ContainsKey(CLIENT_VERSION_HEAD_KEY))
                    {
                        headers.Add(CLIENT_VERSION_HEAD_KEY, Version.ToString());
                    }
                }
                else
                {
                    headers = new Dictionary<string, string>();
                    headers.Add(CLIENT_VERSION_HEAD_KEY, Version.ToString());
                }
                // The caller's own ClientType value, when given, is kept instead of this default.
                string clientType = "professional";

                if (headers?.Count > 0)
                {
                    if (!headers.ContainsKey(CLIENT_VERSION_TYPE_HEAD_KEY))
                    {
                        headers.Add(CLIENT_VERSION_TYPE_HEAD_KEY, clientType);
                    }

                }
                else
                {
                    headers = new Dictionary<string, string>();
                    headers.Add(CLIENT_VERSION_TYPE_HEAD_KEY, clientType);
                }
                string clientAspect = "0";
                if (headers?.Count > 0)
                {
                    if (!headers.ContainsKey(CLIENT_ASPECT_KEY))
                    {
                        headers.Add(CLIENT_ASPECT_KEY, clientAspect);
                    }
                }
                else
                {
                    headers = new Dictionary<string, string>();
                    headers.Add(CLIENT_ASPECT_KEY, clientAspect);
                }

                // Custom headers are attached only for GET and POST, compared case-insensitively;
                // other methods send none of them.
                if (method.ToLower() == "get" || method.ToLower() == "post")
                {
                   
                    if (headers?.Count > 0)
                    {
                        foreach (var item in headers)
                        {
                            // HttpWebRequest rejects restricted names such as Content-Type here.
                            // The exception ends the request like any other failure.
                            httpRequest.Headers.Add(item.Key, item.Value);
                        }
                    }
                }
                // Parameters always go into the request body, never into the query string.
                if (param != null && param.Count > 0)
				{
                    string paramContent = null;
                    byte[] data = null;

					if (!jsonMode)
					{
						// count holds the pairs still to write, so "&" goes only between pairs.
						// For example, {a:"1", b:"x y"} gives "a=1&b=x+y", because UrlEncode turns
						// a space into "+".
						var count = param.Count;
						foreach (var item in param)
						{
							paramContent += string.Format("{0}={1}", System.Web.HttpUtility.UrlEncode(item.Key), System.Web.HttpUtility.UrlEncode(item.Value));
							count--;
							if (count > 0)
							{
								paramContent += "&";
							}
						}
					}
                    //只对json模式生效
					else if (param?.Count == 1 && param.ContainsKey(JSONKEY))
					{
						// When JSONKEY is the only key, its value is sent unchanged as a JSON body
						// that the caller has already serialized.
						paramContent = param[JSONKEY];
					}
                    else
                    {
						// Otherwise the dictionary becomes a flat JSON object of strings, for
						// example {"a":"1"}.
						paramContent = JsonConvert.SerializeObject(param);
					}
                    
					// Empty content sends no body and leaves ContentLength unset.
					if (!string.IsNullOrEmpty(paramContent))
					{
						data = Encoding.UTF8.GetBytes(paramContent);
						// ContentLength is the UTF-8 byte count, not the character count; "é", for
						// example, counts as 2 bytes.
						httpRequest.ContentLength = data.Length;
						using (var request = httpRequest.GetRequestStream())
						{
							request.Write(data, 0, data.Length);
						}
					}
				}
               
                // GetResponse throws WebException for error status codes such as 404 or 500, so
                // those also give null or the wrapped exception.
                using (HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                {
                    using (Stream stream = httpResponse.GetResponseStream())
                    {
                        // The body is buffered so the response and connection can be disposed
                        // here. The caller owns the returned stream, which is positioned at 0.
                        var memoryStream = new MemoryStream();
                        stream.CopyTo(memoryStream);
                        memoryStream.Position = 0;
                        return memoryStream;
                    }
                }
                
            }
            catch (Exception ex)
            {
                // When catchException is false, any failure, including a timeout, ends in the null
                // returned below.
                if (catchException)
                {
                    // The outer message is fixed. The inner exception carries the URI and
                    // parameters, and the original error is the innermost exception.
                    throw new Exception("请求失败", new Exception($"地址={uri},参数={param.DictToString()}", ex));
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// This applies the same rule as RemoteCertificateValidate: only a certificate with no
        /// policy errors is accepted.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
	
}
