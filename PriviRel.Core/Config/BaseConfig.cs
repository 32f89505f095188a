/*
 * Gives configuration classes encrypted JSON persistence: Load<T> reads a file, AES-decrypts it
 * with EncryptionUtil and deserializes it, falling back to a fresh instance, while Save serializes
 * the instance, encrypts it and writes it to the given path. Subclasses such as LetterConfig
 * supply their own path through the static Load and the abstract Save.
 */
namespace PriviRel.Core.Config
{
    using PriviRel.Core.Helper;
    using PriviRel.Core.Mvvm;
    using System;
    using System.IO;
    using System.Text;
    using System.Xml.Serialization;
    using VZUtils;

    /// <summary>
    /// 配置类的 基类
    /// </summary>
    public abstract class BaseConfig : ViewModelBase
    {
        /// <summary>
        /// 【静态构造】加载静态属性
        /// </summary>
        static BaseConfig()
        {
            // Sets the shared EncryptionUtil key once, before any Load or Save in a subclass, so
            // both directions use the same key.
            VZUtils.EncryptionUtil.Key = "REPLACE_WITH_KEY";
        }
        /// <summary>
        /// 加载子类配置方法
        /// </summary>
        /// <typeparam name="T">子类</typeparam>
        /// <param name="filePath">文件目录</param>
        protected static T Load<T>(string filePath)
        {
            T obj = default(T);
            try
            {
                string text = "";
                // A missing file, empty decrypted text and any exception from reading, decrypting
                // or JSON parsing all leave obj at default, so execution falls through to a new
                // instance.
                if (FileUtil.IsFileExist(filePath))
                {
                    using (var readStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            readStream.CopyTo(memoryStream);
                            var bytes = EncryptionUtil.DecryptBytesFromBytes_Aes(memoryStream.ToArray());
                            text = System.Text.Encoding.UTF8.GetString(bytes);
                            if (!string.IsNullOrEmpty(text))
                            {
                                obj = PriviRel.Core.Helper.JsonUtil.ToObject<T>(text);
                            }
                        }
                    }
                }
            }
            catch { }
            if (obj == null)
            {
                // Activator.CreateInstance<T> needs a public parameterless constructor; without
                // one this line throws, because it is outside the try.
                obj = Activator.CreateInstance<T>();
            }
            return obj;
        }

        /// <summary>
        /// 更新配置到磁盘
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        protected bool Save(string filePath)
        {
            try
            {
                // The target folder is created first so that a first save on a clean machine
                // succeeds.
                FileUtil.CreateFolderIfNotExist(Path.GetDirectoryName(filePath));
                //序列化
                string json = PriviRel.Core.Helper.JsonUtil.ToJson(this);
                var bytes = EncryptionUtil.EncryptBytesToBytes_Aes(System.Text.Encoding.UTF8.GetBytes(json));
                using (var memoryStream = new MemoryStream(bytes))
                {
                    // FileMode.Create truncates an existing file, so the old contents are replaced
                    // rather than merged.
                    using (var filestream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                    {
                        memoryStream.CopyTo(filestream);
                    }
                }
                //保存到文件
                FileUtil.WriteBytesToFile(filePath, bytes);
                return true;
            }
            catch
            {
                // Any failure, from serialization to disk access, is reported only as false.
                return false;
            }
        }

        /// <summary>
        /// 保存配置文件到磁盘
        /// </summary>
        /// <returns></returns>
        public abstract bool Save();
    }
}
