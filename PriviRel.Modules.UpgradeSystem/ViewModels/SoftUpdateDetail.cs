/*
 * Holds one update record from the server's data.detail object. Json.NET fills each property by
 * its JSON name, and each setter goes through Set so bound views see the change. UpgradeViewModel
 * uses version to decide whether an update exists, renewAddress and md5 to download and verify the
 * setup file, isForce for the force flag, and renewTitle with version for the install prompt
 * caption.
 */
using Newtonsoft.Json;
using PriviRel.Core.Mvvm;

namespace PriviRel.Modules.UpgradeSystem.ViewModels
{
    /// <summary>
    /// 首选项下载详细信息
    /// </summary>
    public class SoftUpdateDetail : ViewModelBase
    {
        #region 服务器返回的基本属性
        /// <summary>
        /// id
        /// </summary>
        private int m_id;

        [JsonProperty("id")]
        public int id
        {
            get { return m_id; }
            set { Set(ref m_id, value); }
        }
        /// <summary>
        /// 更新类型 1/全量更新 2/增量更新
        /// </summary>
        private int m_renewType;

        [JsonProperty("renewType")]
        public int renewType
        {
            get { return m_renewType; }
            set { Set(ref m_renewType, value); }
        }
        /// <summary>
        /// 版本
        /// </summary>
        private string m_version;

        [JsonProperty("version")]
        public string version
        {
            get { return m_version; }
            set { Set(ref m_version, value); }
        }
        /// <summary>
        /// 标题
        /// </summary>
        private string m_renewTitle;

        /// <summary>
        /// Shown, followed by " - v" and the version, as the caption of the install confirmation
        /// box.
        /// </summary>
        [JsonProperty("renewTitle")]
        public string renewTitle
        {
            get { return m_renewTitle; }
            set { Set(ref m_renewTitle, value); }
        }
        /// <summary>
        /// 内容
        /// </summary>
        private string m_renewContent;

        [JsonProperty("renewContent")]
        public string renewContent
        {
            get { return m_renewContent; }
            set { Set(ref m_renewContent, value); }
        }
        /// <summary>
        /// 升级地址
        /// </summary>
        private string m_renewAddress;

        /// <summary>
        /// Used as the download URI, and its extension becomes the extension of the randomly named
        /// setup file in the temp folder.
        /// </summary>
        [JsonProperty("renewAddress")]
        public string renewAddress
        {
            get { return m_renewAddress; }
            set { Set(ref m_renewAddress, value); }
        }
        /// <summary>
        /// 发布
        /// </summary>
        private int m_renewTerm;

        [JsonProperty("renewTerm")]
        public int renewTerm
        {
            get { return m_renewTerm; }
            set { Set(ref m_renewTerm, value); }
        }
        /// <summary>
        /// 升级环境
        /// </summary>
        private int m_renewEnviron;

        [JsonProperty("renewEnviron")]
        public int renewEnviron
        {
            get { return m_renewEnviron; }
            set { Set(ref m_renewEnviron, value); }
        }
        /// <summary>
        /// 是否是强制升级 0/否 1/是
        /// </summary>
        private int m_isForce;

        /// <summary>
        /// Copied into UpgradeViewModel.forceUpdate when a result with a detail is assigned and
        /// after each successful check.
        /// </summary>
        [JsonProperty("isForce")]
        public int isForce
        {
            get { return m_isForce; }
            set { Set(ref m_isForce, value); }
        }
        /// <summary>
        /// 服务器时间
        /// </summary>
        private string m_nowTime;

        [JsonProperty("nowTime")]
        public string nowTime
        {
            get { return m_nowTime; }
            set { Set(ref m_nowTime, value); }
        }
        /// <summary>
        /// md5
        /// </summary>
        private string m_md5;

        /// <summary>
        /// Compared, trimmed and ignoring case, with the hex digest of the downloaded file. A blank
        /// value makes the file count as invalid, and a mismatch deletes the file.
        /// </summary>
        [JsonProperty("md5")]
        public string md5
        {
            get { return m_md5; }
            set { Set(ref m_md5, value); }
        }
        /// <summary>
        /// 强制历史版本
        /// </summary>
        private string m_forceHistoryVer;

        [JsonProperty("forceHistoryVer")]
        public string forceHistoryVer
        {
            get { return m_forceHistoryVer; }
            set { Set(ref m_forceHistoryVer, value); }
        }
        /// <summary>
        /// 按钮样式
        /// </summary>
        private string m_updateBtn;

        [JsonProperty("updateBtn")]
        public string updateBtn
        {
            get { return m_updateBtn; }
            set { Set(ref m_updateBtn, value); }
        }

        /// <summary>
        /// stable为1表示为最新更新(稳定版)，stable为2表示为灰度更新(最新版)
        /// </summary>
        private int m_stable;

        [JsonProperty("stable")]
        public int stable
        {
            get { return m_stable; }
            set { Set(ref m_stable, value); }
        }
        #endregion
    }
}
