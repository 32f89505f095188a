/*
 * Exposes settings from the application configuration file as read-only properties. Each getter
 * calls GetValueFromConfigFile with no argument, so CallerMemberName supplies the property name as
 * the key; for example, LoginUrl reads the LoginUrl setting. A missing setting gives null.
 * Alongside these, a lock-guarded string dictionary has get and set helpers, and the set helper
 * raises a change flag.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Runtime.CompilerServices;

namespace PriviRel.Core.ViewModels
{
    public class ConfigViewModel
    {
        private static bool m_DictIsHasChanged = false;
        private static readonly Dictionary<string, string> m_DictConfig = new Dictionary<string, string>();

        private static string GetValueFromConfigFile([CallerMemberName] string key = "")
        {
            return ConfigurationManager.AppSettings[key];
        }

        private static string GetValueFromDictionary([CallerMemberName] string key = "")
        {
            lock (m_DictConfig)
            {
                if (m_DictConfig.TryGetValue(key, out string v))
                {
                    return v;
                }

                // A missing key gives an empty string, unlike the config-file getters, which give
                // null.
                return "";
            }
        }

        private static void SetValueToDictionary(string value, [CallerMemberName] string key = "")
        {
            // Values are trimmed before they are compared, so " a " and "a" count as equal and
            // leave the flag unchanged; null stays null.
            value = value?.Trim();
            lock (m_DictConfig)
            {
                if (!m_DictConfig.TryGetValue(key, out string oldValue))
                {
                    m_DictConfig.Add(key, value);
                    // The flag is raised when a key is added, or when a key gets a different
                    // value.
                    m_DictIsHasChanged = true;
                }
                else
                {
                    if (oldValue != value)
                    {
                        m_DictConfig[key] = value;
                        m_DictIsHasChanged = true;
                    }
                }
            }
        }

        public string LoginUrl
        {
            get
            {
                return GetValueFromConfigFile();
            }
        }

        public string NortaRixAPIUrl
        {
            get
            {
                return GetValueFromConfigFile();
            }
        }

        public string UpgradeAPIUrl
        {
            get
            {
                return GetValueFromConfigFile();
            }
        }

        public string SucaiUrl
        {
            get
            {
                return GetValueFromConfigFile();
            }
        }
    }
}
