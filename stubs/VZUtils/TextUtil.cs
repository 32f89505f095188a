// Stands in for VZUtils (string, time, JSON, collection and reflection helpers).
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace VZUtils
{
    public static class StringExtension
    {
        /// <summary>
        /// Lower-case hex MD5 of the UTF-8 text.
        /// </summary>
        public static string GetMD5(this string text)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }

        public static int? ToInt(this string text)
        {
            return int.TryParse(text, out int i) ? i : null;
        }

        public static string DictToString(this Dictionary<string, string> dict)
        {
            return dict == null ? "" : string.Join("&", dict.Select(p => p.Key + "=" + p.Value));
        }

        public static string GetEnumDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }

        /// <summary>
        /// Unix time in seconds.
        /// </summary>
        public static long ToTimeStampSecond(this DateTime time)
        {
            return new DateTimeOffset(time).ToUnixTimeSeconds();
        }

        /// <summary>
        /// Local time of a Unix time in seconds.
        /// </summary>
        public static DateTime ToDateTimeUseSeconds(this long seconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
        }

        public static T JsonToT<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static T ToObject<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string ObjectToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }

    public static class HttpUtil
    {
        /// <summary>
        /// Query text without the leading "?", e.g. {a:"1", b:"x y"} gives a=1&amp;b=x+y.
        /// </summary>
        public static string UrlEncode(Dictionary<string, string> param)
        {
            return string.Join("&", param.Select(p => HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(p.Value)));
        }
    }

    public static class CollectionUtil
    {
        /// <summary>
        /// Items of newList missing from oldList go to add; items of oldList missing from newList go to delete.
        /// </summary>
        public static void ListDiff<T>(List<T> oldList, List<T> newList, ref List<T> add, ref List<T> delete)
        {
            add = newList.Where(i => !oldList.Contains(i)).ToList();
            delete = oldList.Where(i => !newList.Contains(i)).ToList();
        }
    }

    public static class ReflectionUtil
    {
        /// <summary>
        /// "log4net, Version=..." gives "log4net.dll".
        /// </summary>
        public static string GetDllNameFromAssemblyName(string assemblyName)
        {
            return new AssemblyName(assemblyName).Name + ".dll";
        }
    }

    public static class ExceptionUtil
    {
        /// <summary>
        /// Type, message and stack of the exception and of each inner one.
        /// </summary>
        public static string Format(Exception ex)
        {
            var sb = new StringBuilder();
            for (; ex != null; ex = ex.InnerException)
            {
                sb.AppendLine($"{ex.GetType().FullName}: {ex.Message}");
                sb.AppendLine(ex.StackTrace);
            }
            return sb.ToString();
        }
    }
}
