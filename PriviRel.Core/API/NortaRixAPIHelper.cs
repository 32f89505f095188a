/*
 * Builds endpoint URLs from the configured API base address and fetches material lists, album
 * lists, user features and client configuration as JSON. Each reply is unwrapped from a common
 * envelope whose "code" must be "0" before "data" is read. Each public ...Async method runs its
 * private synchronous twin on a long-running task and turns any exception into an empty list or
 * null, so callers see failure only as missing data. Most fetchers build a parameter dictionary,
 * URL-encode it, join it to the path with GetRequestUrlofJava and send it through
 * HttpUtils.DoRequest. MaterialVersion and the cached m_VersionCode are static state shared by
 * AddVersionCode and CreateHttpClient.
 */
namespace PriviRel.Core.API
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using PriviRel.Core.Constants;
    using PriviRel.Core.Helper;
    using PriviRel.Core.Models;
    using PriviRel.Core.ViewModels;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Reflection;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using VZUtils;

    /// <summary>
    /// 萨姆API操作类
    /// </summary>
    public class NortaRixAPIHelper
    {
        /// <summary>
        /// 版本号
        /// </summary>
        private static string m_VersionCode;

        /// <summary>
        /// Runs once before the class is first used, so the certificate callback is in place before
        /// any request made through these helpers.
        /// </summary>
        static NortaRixAPIHelper()
        {
            SetCertificatePolicy();
        }

        #region 公共属性

        /// <summary>
        /// 素材版本号
        /// </summary>
        public static Version MaterialVersion;

        #endregion 公共属性

        #region 证书信任

        /// <summary>
        /// 设置证书校验策略
        /// </summary>
        public static void SetCertificatePolicy()
        {
            // ServerCertificateValidationCallback is a static ServicePointManager setting, so the
            // handler takes part in every connection validated through ServicePointManager in the
            // process, not only these API calls.
            ServicePointManager.ServerCertificateValidationCallback += RemoteCertificateValidate;
        }

        private static bool RemoteCertificateValidate(object sender, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors error)
        {
            // A server certificate is accepted only when SslPolicyErrors is None, meaning the
            // chain, name-match and availability checks all passed; any flag that is set rejects
            // the connection.
            return error == System.Net.Security.SslPolicyErrors.None;
        }

        #endregion 证书信任

        #region 公开方法

        /// <summary>
        /// 获取当前程序集版本号
        /// </summary>
        /// <param name="assembly">程序及方式</param>
        /// <param name="shortVersion">是否生成短号</param>
        /// <returns></returns>
        public static string GetAssemblyVersion(Assembly assembly, bool shortVersion = false)
        {
            //444.1.1.2018   
            if (!shortVersion)
            {
                // The long form pads every part to at least two digits: 4.1.1.2018 splits into 4,
                // 1, 1 and 2018 and folds to 04.01.01.2018, while parts longer than two digits are
                // kept whole.
                return assembly.GetName().Version.ToString().Split('.').Aggregate((a, b) => a.PadLeft(2, '0') + "." + b.PadLeft(2, '0'));
            }
            // The short form keeps the last two digits of the major part plus the next two parts,
            // padded: 444.1.1.2018 gives 44.01.01, while 4.1.1.2018 gives 4.01.01 because a one-
            // or two-digit major part is used as is.
            string[] temp = assembly.GetName().Version.ToString().Split('.');
            return (temp[0].Length > 2 ? temp[0].Substring(temp[0].Length - 2, 2) : temp[0]) + "." + temp.Skip(1).Take(2).Aggregate((a, b) => a.PadLeft(2, '0') + "." + b.PadLeft(2, '0'));
        }

        /// <summary>
        /// 创建HttpClient
        /// </summary>
        private static HttpClient CreateHttpClient(TimeSpan? timeout = null, bool IsUseCookies = true)
        {
            HttpClient httpClient;
            // With cookies off, the client gets its own HttpClientHandler with UseCookies false,
            // so cookies are neither stored nor sent automatically.
            if (IsUseCookies)
            {
                httpClient = new HttpClient();
            }
            else
            {
                httpClient = new HttpClient(new HttpClientHandler { UseCookies = false });
            }

            // Every client carries the same fixed deviceType and RunMode headers, plus a
            // User-Agent built from the process name and the long-form assembly version.
            httpClient.DefaultRequestHeaders.Add("deviceType", "101");
            // The long-form version is computed once and cached in the static m_VersionCode for
            // all later clients.
            if (string.IsNullOrEmpty(m_VersionCode))
            {
                m_VersionCode = NortaRixAPIHelper.GetAssemblyVersion(typeof(NortaRixAPIHelper).Assembly);
            }
            string systemName = Process.GetCurrentProcess().ProcessName;

            // Headers.Add parses the value and throws FormatException on one it cannot read; the
            // catch returns the client without a User-Agent instead of failing.
            try
            {
                httpClient.DefaultRequestHeaders.Add("User-Agent", string.Format("{0} Version/{1}", "Windows " + systemName, m_VersionCode));
            }
            catch (Exception)
            {
            }
            httpClient.DefaultRequestHeaders.Add("RunMode", "release");
            // Without a timeout the client keeps HttpClient's default; the caller owns the
            // returned client and must dispose of it.
            if (timeout.HasValue)
            {
                httpClient.Timeout = timeout.Value;
            }
            return httpClient;
        }

        /// <summary>
        /// 塞版本号
        /// </summary>
        /// <param name="param"></param>
        public static void AddVersionCode(Dictionary<string, string> param)
        {
            // Nothing is added when the dictionary or MaterialVersion is null, and an existing
            // versionCode entry is never overwritten.
            if (param != null && MaterialVersion != null)
            {
                if (!param.ContainsKey("versionCode"))
                {
                    var ver = MaterialVersion;
                    DateTime cDate = new DateTime(2000 + ver.Major, ver.Minor, ver.Build, ver.Revision, 0, 0);
                    param.Add("versionCode", cDate.ToString("yyyy-MM-dd"));
                }
            }
        }

        /// <summary>
        /// 反序列化Java接口 Json
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json">json 字符串</param>
        ///  <param name="code">返回code</param>
        /// <returns></returns>
        public static ApiResult<T> DeserializeJavaResult<T>(string json, out string code, bool isThrowError = true, object obj = null)
        {
            // code is set first so it has a value even when the method returns null early;
            // JObject.Parse throws on text that is not a JSON object.
            code = "";
            JObject jsonObject = JObject.Parse(json);
            // An empty object {} has no values, so it yields null instead of an ApiResult.
            if (jsonObject == null || !jsonObject.HasValues)
            {
                return null;
            }
            JToken token = null;

            ApiResult<T> apiResult = new ApiResult<T>();
            if (jsonObject.TryGetValue("code", out token))
            {
                apiResult.Code = token.Value<string>();
                // Result is filled only for code "0"; for any other code the ApiResult carries
                // just the code, and without a "code" property Code keeps its initial value and
                // Result is left unset.
                if (apiResult.Code == "0")
                {
                    apiResult.Result = jsonObject["data"].ToObject<T>();
                }
            }
            code = apiResult.Code;
            return apiResult;
        }

        #endregion 公开方法

        #region 素材库

        /// <summary>
        /// 获取素材列表 异步方法
        /// </summary>
        /// <param name="curPage">页码</param>
        /// <param name="sortField">排序方式</param>
        public static Task<DataObj<Material>> GetMaterialListAsync(int curPage, string sortField)
        {
            // The synchronous fetch runs on a LongRunning task, and any exception, including the
            // "请求失败" thrown for a bad envelope, becomes a DataObj with an empty List, so an empty
            // page and a failed request look the same to callers.
            return Task.Factory.StartNew(() =>
            {
                try { return GetMaterialList(curPage, sortField); }
                catch { return new DataObj<Material> { List = new ObservableCollection<Material>() }; }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// 获取素材列表
        /// </summary>
        /// <param name="curPage">页码</param>
        /// <param name="sortField">排序方式</param>
        private static DataObj<Material> GetMaterialList(int curPage, string sortField)
        {
            // priceType, nortarixTypeId and state are fixed filters; only the sort field and page
            // number come from the caller, and the order is always descending.
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("priceType", "1");
            param.Add("nortarixTypeId", "12");
            param.Add("orderType", "DESC");
            param.Add("orderBy", sortField);
            param.Add("currentPage", string.Format("{0}", curPage));
            param.Add("state", "1");
            string urlParam = "?" + UrlEncode(param);

            // The list and config fetchers all call DoRequest with these same trailing arguments,
            // and a null or empty reply counts as failure.
            string result = HttpUtils.DoRequest(GetRequestUrlofJava("/nortarix_library/list" + urlParam), null, "GET", true, 8000, false);

            // A reply is accepted only when it is a JSON object whose "code" is the string "0" and
            // whose "data" deserializes to a non-null DataObj; any other shape falls through to
            // the exception below.
            if (!string.IsNullOrEmpty(result))
            {
                JObject jsonObject = JsonConvert.DeserializeObject(result) as JObject;
                if (jsonObject != null)
                {
                    if (jsonObject["code"]?.ToString() == "0")
                    {
                        if (jsonObject["data"] != null)
                        {
                            DataObj<Material> dataObj = JsonConvert.DeserializeObject<DataObj<Material>>(jsonObject["data"].ToString());
                            if (dataObj != null)
                            {
                                return dataObj;
                            }
                        }
                    }
                }
            }
            throw new Exception("请求失败");
        }

        /// <summary>
        /// 获取素材专辑列表 异步方法
        /// </summary>
        /// <param name="sortField">排序方式</param>
        public static Task<DataObj<MaterialAlbum>> GetMaterialAlbumListAsync(string sortField = "CREATETIME", bool asc = true)
        {
            // Same wrapper pattern as GetMaterialListAsync: failures become an empty album list.
            return Task.Factory.StartNew(() =>
            {
                try { return GetMaterialAlbumList(sortField, asc); }
                catch { return new DataObj<MaterialAlbum> { List = new ObservableCollection<MaterialAlbum>() }; }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// 获取素材专辑列表
        /// </summary>
        /// <param name="sortField">排序方式</param>
        ///  <param name="asc">true 升序</param>
        private static DataObj<MaterialAlbum> GetMaterialAlbumList(string sortField = "CREATETIME", bool asc = true)
        {
            var param = new Dictionary<string, string>();
            param.Add("nortarixTypeId", "12");
            param.Add("state", "1"); //1, 上架状态
            param.Add("currentPage", "1");
            // A single page of size 99999 is requested, so the whole album list is expected in one
            // reply.
            param.Add("pageSize", "99999");
            param.Add("customerType", "2"); //表示为advance的设置值
            param.Add("orderBy", sortField);
            // asc selects ASC and otherwise DESC; sortField is sent unchanged as orderBy.
            param.Add("orderType", asc ? "ASC" : "DESC");
            string urlParam = "?" + UrlEncode(param);

            string result = HttpUtils.DoRequest(GetRequestUrlofJava("/nortarix_album/list" + urlParam), null, "GET", true, 8000, false);

            if (!string.IsNullOrEmpty(result))
            {
                JObject jsonObject = JsonConvert.DeserializeObject(result) as JObject;
                if (jsonObject != null)
                {
                    if (jsonObject["code"]?.ToString() == "0")
                    {
                        if (jsonObject["data"] != null)
                        {
                            DataObj<MaterialAlbum> dataObj = JsonConvert.DeserializeObject<DataObj<MaterialAlbum>>(jsonObject["data"].ToString());
                            if (dataObj != null)
                            {
                                return dataObj;
                            }
                        }
                    }
                }
            }
            throw new Exception("请求失败");
        }

        /// <summary>
        /// 获取素材列表 异步方法
        /// </summary>
        /// <param name="albumId">专辑Id</param>
        /// <param name="libraryType">素材类型 1背景2立绘3角色4特效5UI</param>
        /// <param name="currentPage">多少页</param>
        /// <param name="pageSize">每页多少条数据</param>
        /// <param name="orderType">按最新0  或按热度（下载量）1排序</param>
        public static Task<DataObj<Material>> GetMaterialItemListAsync(string albumId, int libraryType, int currentPage = 1, int pageSize = 9999, int orderType = 1, int? priceType = null)
        {
            // Failures again become an empty material list rather than an exception.
            return Task.Factory.StartNew(() =>
            {
                try { return GetMaterialItemList(albumId, libraryType, currentPage, pageSize, orderType, priceType); }
                catch { return new DataObj<Material> { List = new ObservableCollection<Material>() }; }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// 获取物料列表
        /// </summary>
        /// <param name="albumId">专辑Id</param>
        /// <param name="currentPage">多少页</param>
        /// <param name="pageSize">每页多少条数据</param>
        /// <param name="orderType">按最新0  或按热度（下载量）1排序</param>
        /// <param name="priceType">-1 支持免费和非免费素材；0 支持免费素材；1 支持非免费</param>
        /// <param name="libraryType">自动，客户端写死需要素材类型</param>
        private static DataObj<Material> GetMaterialItemList(string albumId, int libraryType, int currentPage = 1, int pageSize = 9999, int orderType = 1, int? priceType = null)
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("albumId", albumId);
            param.Add("orderType", orderType.ToString());
            param.Add("currentPage", currentPage.ToString());
            param.Add("pageSize", pageSize.ToString());
            param.Add("libraryType", libraryType.ToString());
            // A null priceType is sent as -1; any other value is sent unchanged.
            int tmpPriceType = -1;
            if (priceType != null)
            {
                tmpPriceType = priceType.Value;
            }
            param.Add("priceType", tmpPriceType.ToString());
            // Adds versionCode from MaterialVersion when it is set; this is the only fetcher here
            // that does so, and it runs after all other parameters are in place.
            AddVersionCode(param);
            string urlParam = "?" + HttpUtil.UrlEncode(param);

            string result = HttpUtils.DoRequest(GetRequestUrlofJava("/nortarix_album/library/list" + urlParam), null, "GET", true, 8000, false);

            if (!string.IsNullOrEmpty(result))
            {
                JObject jsonObject = JsonConvert.DeserializeObject(result) as JObject;
                if (jsonObject != null)
                {
                    if (jsonObject["code"]?.ToString() == "0")
                    {
                        if (jsonObject["data"] != null)
                        {
                            DataObj<Material> dataObj = JsonConvert.DeserializeObject<DataObj<Material>>(jsonObject["data"].ToString());
                            if (dataObj != null)
                            {
                                return dataObj;
                            }
                        }
                    }
                }
            }
            throw new Exception("请求失败");
        }

        #endregion 素材库

        #region 用户权限

        /// <summary>
        /// Key text passed to RSAUtil.DecryptByPublicKey to decrypt the "data" field of the
        /// user-feature reply.
        /// </summary>
        private const string PUBLIC_KEY = @"MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAx3YzHq1Z+BkZeOPQGdL2bnlCkESj8ZMf6QsJYAHT8fUpvW193JhB2WWEuEI1HtipGMeGgiTEgG5U23jnHDX/I9vihvis++DvWqIp4pNTDlzHi/i3o0jB/yNrZaBA5glc9mDkQ1tmjfqrwwHdvJ4Hk782lROIfN5gPMSMB4ststsfW5NBhJmgjmMTFPtIjMHfc92feHKZ9rzyw/ItSdlFBqMH9Q4ZXbiA844CJcDJwt9FC7SbuP57ndgLj/dkz6SLqyEKsoQRwOQ4UfABJievkd9kJj08PP+YSDvgM+ow+9LL9w160kncJu95hSiJDX939iuzGfzGEFgL6ZbbNJUQ+QIDAQAB";

        /// <summary>
        /// 获取用户权限 异步方法
        /// </summary>
        /// <param name="uid"></param>
        public static Task<UserFeature> GetUserFeatureAsync(string uid)
        {
            // Unlike the list wrappers, any failure here, including a uid mismatch, yields null.
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    return GetUserFeature(uid);
                }
                catch
                {
                    return null;
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// 获取用户权限
        /// </summary>
        /// <param name="uid"></param>
        private static UserFeature GetUserFeature(string uid)
        {
            var param = new Dictionary<string, string>();
            param.Add("uid", uid);

            // uid travels in the parameter dictionary handed to DoRequest rather than in the URL
            // string.
            string result = HttpUtils.DoRequest(GetRequestUrlofJava("/nortarix_user_info/feature"), param, null, "GET", true, 8000, false);

            if (!string.IsNullOrEmpty(result))
            {
                JObject jsonObject = JsonConvert.DeserializeObject(result) as JObject;
                if (jsonObject != null)
                {
                    if (jsonObject["code"]?.ToString() == "0")
                    {
                        if (jsonObject["data"] != null)
                        {
                            //先解密 RDS公钥
                            byte[] decrypt = RSAUtil.DecryptByPublicKey(jsonObject["data"].ToString(), PUBLIC_KEY);
                            // The decrypted bytes are read as UTF-8 JSON and mapped onto
                            // UserFeature.
                            jsonObject = JsonConvert.DeserializeObject(Encoding.UTF8.GetString(decrypt)) as JObject;
                            UserFeature userFeature = jsonObject.ToObject<UserFeature>();
                            // The decrypted record must name the same uid that was requested; a
                            // null result or a different uid is rejected, and the async wrapper
                            // then returns null.
                            if (userFeature?.uid != uid)
                            {
                                throw new Exception("uid错误");
                            }
                            return userFeature;
                        }
                    }
                }
                // Reached when code is not "0" or data is missing: a non-empty "msg" from the
                // server becomes the exception message, and otherwise the generic failure below is
                // thrown.
                string msg = "";
                if (jsonObject != null && jsonObject["msg"] != null)
                {
                    if (!string.IsNullOrEmpty(msg = jsonObject["msg"].ToString()))
                    {
                        //明确是Msg错误的地方
                        throw new Exception(msg);
                    }
                }
            }
            throw new Exception("请求失败");
        }

        #endregion 用户权限

        #region 配置

        /// <summary>
        /// 获取配置 异步方法
        /// </summary>
        public static Task<JObject> GetConfigAsync()
        {
            // Failures yield null, as for user features.
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    return GetConfig();
                }
                catch
                {
                    return null;
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// 获取配置
        /// </summary>
        private static JObject GetConfig()
        {
            string url = HttpUtil.UrlEncode(new Dictionary<string, string>() { { "versionCode", Assembly.GetExecutingAssembly().GetName().Version.ToString() } });
            string result = HttpUtils.DoRequest(GetRequestUrlofJava("/nortarix_client_allot/content?" + url), null, "GET", true, 8000, false);

            if (!string.IsNullOrEmpty(result))
            {
                JObject jsonObject = JsonConvert.DeserializeObject(result) as JObject;
                if (jsonObject != null)
                {
                    if (jsonObject["code"]?.ToString() == "0")
                    {
                        if (jsonObject["data"] != null)
                        {
                            // The "data" value is parsed again and returned as the configuration
                            // object; if it is not a JSON object, the as-cast yields null and null
                            // is returned.
                            jsonObject = JsonConvert.DeserializeObject(jsonObject["data"].ToString()) as JObject;
                            return jsonObject;
                        }
                    }
                }
                string msg = "";
                if (jsonObject != null && jsonObject["msg"] != null)
                {
                    if (!string.IsNullOrEmpty(msg = jsonObject["msg"].ToString()))
                    {
                        //明确是Msg错误的地方
                        throw new Exception(msg);
                    }
                }
            }
            throw new Exception("请求失败");
        }

        #endregion 配置

        #region 物料点击量

        /// <summary>
        /// 物料点击量
        /// </summary>
        /// <param name="id"></param>
        public static void MaterialItemDataInc(string id, bool download)
        {
            // Fire and forget: the task is not returned and every exception is swallowed, so a
            // failed count never reaches the caller.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // download true sends type 1 and false sends type 2, as the last path segment
                    // after the id.
                    string type = download ? "1" : "2";
                    HttpUtils.DoRequest(GetRequestUrlofJava($"nortarix_library/inc/{id}/{type}"), null, "POST", true, 8000, false);
                }
                catch
                {
                    //swallow exception. 点击量不是关键业务
                }
            });
        }

        #endregion 物料点击量

        #region 拼接地址

        /// <summary>
        /// UrlEncode
        /// </summary>
        public static string UrlEncode(Dictionary<string, string> param)
        {
            // Public pass-through to VZUtils.HttpUtil.UrlEncode; the fetchers add the leading "?"
            // themselves.
            return VZUtils.HttpUtil.UrlEncode(param);
        }

        /// <summary>
        /// 获取Java请求地址
        /// </summary>
        /// <param name="apiName"></param>
        /// <returns></returns>
        internal static string GetRequestUrlofJava(string apiName)
        {
            // The base address is read from the shared ConfigViewModel on every call, so a change
            // there applies to the next URL built.
            string url = VMLocator.ConfigViewModel.NortaRixAPIUrl;
            StringBuilder sbUrl = new StringBuilder(url);
            // Exactly one slash joins base and name: base B or B/ with name /x or x all give B/x.
            if (!url.EndsWith("/"))
            {
                sbUrl.Append("/");
            }

            // The slash above stands alone, so one leading the API name is dropped.
            sbUrl.Append(apiName.TrimStart('/'));
            return sbUrl.ToString();
        }

        #endregion 拼接地址
    }
}
