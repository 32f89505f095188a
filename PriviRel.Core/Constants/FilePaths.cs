namespace PriviRel.Core.Constants
{
    using System;
    using System.IO;
    using VZUtils;

    /// <summary>
    /// 文件路径
    /// </summary>
    public static class FilePaths
    {
        /// <summary>
        /// DB文件夹
        /// </summary>
        public static string DBDirectory
        {
            get
            {
                // The folder sits under the per-user AppData root, so every user has a separate
                // database folder.
                string result = Path.Combine(ThreeDAppDataFoldPath, "db");
                // Runs on every read, so callers can use the path straight away even after the
                // folder has been deleted while the app runs.
                FileUtil.CreateFolderIfNotExist(result);
                // A new string is built on each access; cache it in a local when it is used in a
                // loop.
                return result;
            }
        }

        /// <summary>
        /// 3D程序根路径
        /// </summary>
        public static string ThreeDFoldPath { get; } = Path.Combine(Environment.CurrentDirectory, "3DExe");

        /// <summary>
        /// 3D程序在AppData目录下的文件夹路径
        /// </summary>
        public static string ThreeDAppDataFoldPath { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "peldaro", "PriviRel");

        /// <summary>
        /// zip文件路径
        /// </summary>
        public static string ThreeDZipFilePath { get; } = Path.Combine(ThreeDAppDataFoldPath, "ZipFold");

        /// <summary>
        /// 解压文件保持路径
        /// </summary>
        public static string ThreeDUnpackFilePath { get; } = Path.Combine(ThreeDAppDataFoldPath, "UnpackFile");

        /// <summary>
        /// 3D Project Content 目录
        /// </summary>
        public static string ThreeDContentFoldPath { get; } = Path.Combine(ThreeDFoldPath, "Project", "PriviRel", "Content");

        /// <summary>
        /// 3D Project Content Paks 目录
        /// </summary>
        public static string ThreeDPaksFoldPath { get; } = Path.Combine(ThreeDContentFoldPath, "Paks");

        /// <summary>
        /// 3D Project Content 导入的Paks 目录
        /// </summary>
        public static string ThreeDImportPaksFoldPath { get; } = Path.Combine(ThreeDContentFoldPath, "ImportPaks");

        /// <summary>
        /// 3D Image 文件夹地址
        /// </summary>
        public static string ThreeDImageFoldPath { get; } = Path.Combine(ThreeDFoldPath, "Image");

        /// <summary>
        /// 3D Image 导入的Img文件夹
        /// </summary>
        public static string ThreeDImportImgFoldPath { get; } = Path.Combine(ThreeDFoldPath, "Image", "ImportImg");

        /// <summary>
        /// 旧版为了兼容素材包，因此保存在App数据下。 使用时该保存到执行目录 
        /// </summary>
        public static string OldThreeDInportConfigFilePath { get; } = Path.Combine(ThreeDAppDataFoldPath, "3dImportConfig.json");

        /// <summary>
        /// 3D导入素材和背景的配置文件地址
        /// </summary>
        public static string ThreeDInportConfigFilePath { get; } = Path.Combine(Environment.CurrentDirectory, "3dImportConfig.json");

        /// <summary>
        /// 3D用户信息地址
        /// </summary>
        public static string ThreeDUserInfoConfigFilePath { get; } = Path.Combine(ThreeDAppDataFoldPath, "userInfo.json");

        /// <summary>
        /// 配置文件地址
        /// </summary>
        public static string RemoteConfigFilePath { get; } = Path.Combine(ThreeDAppDataFoldPath, "remoteConfig.json");

        /// <summary>
        /// 窗口信件配置
        /// </summary>
        public static string LetterConfigFilePath { get; } = Path.Combine(ThreeDAppDataFoldPath, "letterConfig.json");

        /// <summary>
        /// 日志文件夹
        /// </summary>
        public static string LogFolderPath { get; } = Path.Combine(ThreeDAppDataFoldPath, "logs");
    }
}
