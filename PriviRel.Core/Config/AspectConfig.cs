namespace PriviRel.Core.Config
{
    using VZUtils;

    /// <summary>
    /// 画面比例配置
    /// </summary>
    public class AspectConfig
    {
        /// <summary>
        /// 画面比例
        /// </summary>
        public static int Aspect { get; set; }
    }
}
