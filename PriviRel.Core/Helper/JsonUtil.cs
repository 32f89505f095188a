/*
 * Wraps Newtonsoft.Json with one fixed set of settings: null members are left out when writing and
 * skipped when reading, and output is indented.
 */
using Newtonsoft.Json;

namespace PriviRel.Core.Helper
{
	/// <summary>
	/// json序列化和反序列化
	/// </summary>
    public static class JsonUtil
    {
        /// <summary>
        /// 将对象转换成JSON字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.Indented });
        }

        /// <summary>
        /// 将JSON转换成对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json"></param>
        /// <returns></returns>
        public static T ToObject<T>(string json)
        {
            // Formatting has no effect on reading. A null json argument makes Newtonsoft throw
            // ArgumentNullException.
            return JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.Indented });
        }
    }
}
