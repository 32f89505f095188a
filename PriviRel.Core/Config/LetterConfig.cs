namespace PriviRel.Core.Config
{
    using PriviRel.Core.Constants;

    /// <summary>
    /// 窗口信件配置
    /// </summary>
    public class LetterConfig : BaseConfig
    {
        /// <summary>
        /// Static path, so every LetterConfig instance reads and writes the same file under
        /// AppData.
        /// </summary>
        private static string FilePath = FilePaths.LetterConfigFilePath;

        /// <summary>
        /// close 禁用高级专递
        /// </summary>
        public bool DisableAdvancedLetter { get; set; }

        /// <summary>
        /// 加载配置文件
        /// </summary>
        /// <returns></returns>
        public static LetterConfig Load()
        {
            // Returns a default instance, with DisableAdvancedLetter false, when the file is
            // missing or unreadable.
            return Load<LetterConfig>(LetterConfig.FilePath);
        }

        /// <summary>
        /// 保存配置文件
        /// </summary>
        /// <returns></returns>
        public override bool Save()
        {
            return Save(LetterConfig.FilePath);
        }
    }
}
