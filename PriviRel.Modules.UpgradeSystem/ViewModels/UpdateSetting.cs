/*
 * Holds update-check settings as one cached instance, stored as UTF-8 JSON in the application data
 * folder. Load returns the cached instance when there is one. Otherwise it reads the file, falling
 * back to defaults when the file is missing or unreadable. Save writes this object and makes it
 * the cached one, and both methods take the same lock.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Text;
using PriviRel.Core.Constants;
using VZUtils;

namespace PriviRel.Modules.UpgradeSystem.ViewModels
{
    public sealed class UpdateSetting
    {
        public bool AutoCheckUpdate { get; set; } = true;
        public DateTime ShowTime { get; set; }
        public string SetupPath { get; set; } = string.Empty;

        public bool OnlyCheckStable { get; set; } = true;


        static object locker = new object();

        public static UpdateSetting Load()
        {
            lock (locker)
            {
                if (us != null)
                {
                    return us;
                }
                var filename = Path.Combine(FilePaths.ThreeDAppDataFoldPath, "UpdateSetting.config");
                try
                {
                    if (!FileUtil.IsFileExist(filename))
                    {
                        return us = new UpdateSetting();
                    }
                    else
                    {
                        // Fields absent from the JSON keep their initializer defaults, such as
                        // AutoCheckUpdate being true.
                        return us = JsonConvert.DeserializeObject<UpdateSetting>(File.ReadAllText(filename, Encoding.UTF8));
                    }
                }
                catch
                {
                    // The fallback defaults are cached too, so later Load calls never retry the
                    // file.
                    return us = new UpdateSetting();
                }
            }
        }

        static UpdateSetting us = null;

        public bool Save()
        {
            lock (locker)
            {
                var filename = Path.Combine(FilePaths.ThreeDAppDataFoldPath, "UpdateSetting.config");
                try
                {
                    var result = JsonConvert.SerializeObject(this);
                    File.WriteAllText(filename, result, Encoding.UTF8);
                    // The cache is replaced only after the write succeeds, so a failed save keeps
                    // the earlier instance.
                    us = this;
                    return true;

                }
                catch
                {
                    return false;
                }
            }
           
        }
    }
}
