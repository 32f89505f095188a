/*
 * Holds remotely fetched configuration as a JObject and exposes typed, cached static properties
 * over it. The static constructor starts Init, which fetches the config through
 * NortaRixAPIHelper.GetConfigAsync. On success Init saves that JSON to a local file; when the
 * fetch gives null it loads the last saved copy instead, ignoring file errors. Each property reads
 * its key through GetValue and falls back to a built-in default when the key is missing or null or
 * no config was loaded, then caches the result in its backing field. Because of that cache, a
 * property read before Initialized completes keeps its default for the rest of the process.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PriviRel.Core.API;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using VZUtils;

namespace PriviRel
{
    public class RemoteConfig
    {
        private static readonly string ConfigSavedPath = Core.Constants.FilePaths.RemoteConfigFilePath;
        private static bool initiliazation = false;
        /// <summary>
        /// Null until Init finishes, and it stays null if neither the fetch nor the saved file
        /// gives an object, in which case every property returns its default.
        /// </summary>
        private static JObject jObject = null;
        /// <summary>
        /// Starts the fetch and returns at once; await Initialized before reading a property that
        /// must see the fetched or saved config.
        /// </summary>
        static RemoteConfig()
        {
            Initialized = Init();
        }
        public static Task Initialized { get; }
        private async static Task Init()
        {
            if (initiliazation)
            {
                return;
            }
            var obj = await NortaRixAPIHelper.GetConfigAsync();
            // The saved copy is read only when the fetch gave no config.
            if (obj == null)
            {
                if (FileUtil.IsFileExist(ConfigSavedPath))
                {
                    try
                    {
                        string json = File.ReadAllText(ConfigSavedPath);
                        // An empty file is skipped. JSON that is not an object, such as an array,
                        // turns into null through the as cast.
                        if (!string.IsNullOrEmpty(json))
                        {
                            obj = JsonConvert.DeserializeObject(json) as JObject;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                try
                {
                    // Keeps a copy for a later start whose fetch gives nothing; if the write
                    // fails, only that copy is lost.
                    File.WriteAllText(ConfigSavedPath, obj.ToString());
                }
                catch
                {
                }
            }
            // Assigned in one step at the end, so readers see either null or the finished object.
            jObject = obj;
            initiliazation=true;
        }

        /// <summary>
        /// The class constraint makes default(T) null. A missing key gives a null token and a JSON
        /// null has type Null; both fall through to defaultValue, or to null when none is given.
        /// ToObject converts the token, for example a JSON array of strings into a
        /// List&lt;string&gt;.
        /// </summary>
        private static T GetValue<T>(string key, Func<T> defaultValue = null) where T : class
        {
            if (jObject != null && jObject[key] != null && jObject[key].Type != JTokenType.Null)
            {
                return jObject[key].ToObject<T>();
            }
            if (defaultValue != null)
            {
                return defaultValue();
            }
            return default(T);
        }

        #region 配置

        private static List<string> _Meta_Human_Model;
        /// <summary>
        /// 数字人模型
        /// </summary>
        public static List<string> Meta_Human_Model
        {
            get
            {
                // This is a null test only, so an empty list from the config is cached and
                // returned as is.
                if (_Meta_Human_Model != null)
                {
                    return _Meta_Human_Model;
                }
                return _Meta_Human_Model = GetValue<List<string>>("meta_human_model", () =>
                {
                    return new List<string>() {
                        "https://cdn.example/file/model_1050serial.zip",
                        "https://cdn.example/file/model_2070serial.zip",
                        "https://cdn.example/file/model_3070serial.zip"
                    };
                });
            }
        }

        private static string _AI_RESOURCE_URL;
        /// <summary>
        /// 资源包路径
        /// </summary>
        public static string AI_RESOURCE_URL
        {
            get
            {
                // An empty string counts as not cached, so an empty config value is looked up
                // again on every read, and each lookup returns that empty string.
                if (!string.IsNullOrEmpty(_AI_RESOURCE_URL))
                {
                    return _AI_RESOURCE_URL;
                }
                return _AI_RESOURCE_URL = GetValue<string>("ai_resource_url", () =>
                {
                    return "https://cdn.example/file/ai_resource7.zip";
                });
            }
        }

        private static string _AI_RESOURCE_MD5_URL;
        /// <summary>
        /// 资源包MD5路径
        /// </summary>
        public static string AI_RESOURCE_MD5_URL
        {
            get
            {
                if (!string.IsNullOrEmpty(_AI_RESOURCE_MD5_URL))
                {
                    return _AI_RESOURCE_MD5_URL;
                }
                return _AI_RESOURCE_MD5_URL = GetValue<string>("ai_resource_md5_url", () =>
                {
                    return "https://cdn.example/file/ai_resource7.txt";
                });
            }
        }

        /// <summary>
        /// Starts as string.Empty rather than null; the IsNullOrEmpty check treats both the same
        /// way.
        /// </summary>
        private static string _DOUYIN_RESOURCE_URL = string.Empty;
        /// <summary>
        /// 资源包路径
        /// </summary>
        public static string DOUYIN_RESOURCE_URL
        {
            get
            {
                if (!string.IsNullOrEmpty(_DOUYIN_RESOURCE_URL))
                {
                    return _DOUYIN_RESOURCE_URL;
                }
                return _DOUYIN_RESOURCE_URL = GetValue<string>("douyin_resource_url", () =>
                {
                    // The default is the same URL as AI_RESOURCE_URL's.
                    return "https://cdn.example/file/ai_resource7.zip";
                });
            }
        }

        private static string _DOUYIN_RESOURCE_MD5_URL = string.Empty;
        /// <summary>
        /// 资源包MD5路径
        /// </summary>
        public static string DOUYIN_RESOURCE_MD5_URL
        {
            get
            {
                if (!string.IsNullOrEmpty(_DOUYIN_RESOURCE_MD5_URL))
                {
                    return _DOUYIN_RESOURCE_MD5_URL;
                }
                return _DOUYIN_RESOURCE_MD5_URL = GetValue<string>("douyin_resource_md5_url", () =>
                {
                    return "https://cdn.example/file/ai_resource7.txt";
                });
            }
        }

        private static bool? _ENABLE_THIRD_STREAM_SETTING;
        /// <summary>
        /// 是否开启“三流输出”
        /// </summary>
        public static bool ENABLE_THIRD_STREAM_SETTING
        {
            get
            {
                if (_ENABLE_THIRD_STREAM_SETTING != null)
                {
                    return _ENABLE_THIRD_STREAM_SETTING.Value;
                }
                // The flag is read as text, so a missing key falls back to the string "false".
                string str =  GetValue<string>("enable_third_stream_setting", () =>
                {
                    return "false";
                });
                // The comparison ignores case, so "True" or "TRUE" enables the flag and any other
                // text, such as "1" or "yes", disables it. The bool? cache means the config is
                // consulted only on the first read.
                _ENABLE_THIRD_STREAM_SETTING = str.ToLower() == "true";
                return _ENABLE_THIRD_STREAM_SETTING.Value;
            }
        }

        private static string _NEW_SOURCE_LABEL;
        /// <summary>
        /// 在线素材新标识关键字 
        /// </summary>
        public static string NEW_SOURCE_LABLE
        {
            get
            {
                // This is a null test only, so an empty label from the config is cached and kept.
                if (_NEW_SOURCE_LABEL != null)
                {
                    return _NEW_SOURCE_LABEL;
                }
                _NEW_SOURCE_LABEL = GetValue<string>("new_source_label", () =>
                {
                    return "在线素材";
                });
                return _NEW_SOURCE_LABEL;
            }
        }

        private static bool? _ENABLE_ADVANCED_LETTER;
        /// <summary>
        /// 是否开启高阶字幕
        /// </summary>
        public static bool ENABLE_ADVANCED_LETTER
        {
            get
            {
                if (_ENABLE_ADVANCED_LETTER != null)
                {
                    return _ENABLE_ADVANCED_LETTER.Value;
                }
                // Parsed the same way as ENABLE_THIRD_STREAM_SETTING: only "true", in any case,
                // turns it on.
                string str = GetValue<string>("enable_advanced_letter", () =>
                {
                    return "false";
                });
                _ENABLE_ADVANCED_LETTER = str.ToLower() == "true";
                return _ENABLE_ADVANCED_LETTER.Value;
            }
        }

        private static string _THIRD_STREAM_EXE_NAME;
        /// <summary>
        /// 三流输出exe名字
        /// </summary>
        public static string THIRD_STREAM_EXE_NAME
        {
            get
            {
                if (_THIRD_STREAM_EXE_NAME != null)
                {
                    return _THIRD_STREAM_EXE_NAME;
                }
                _THIRD_STREAM_EXE_NAME = GetValue<string>("third_stream_exe_name", () =>
                {
                    return "NetworkCatch.exe";
                });
                return _THIRD_STREAM_EXE_NAME;
            }
        }
        #endregion
    }
}
