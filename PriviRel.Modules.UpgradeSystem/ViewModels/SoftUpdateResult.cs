using PriviRel.Core.Mvvm;
using Newtonsoft.Json;

namespace PriviRel.Modules.UpgradeSystem.ViewModels
{
    public class SoftUpdateResult:ViewModelBase
    {
        [JsonProperty("upgradeStatus")]
        public int upgradeStatus
        {
            get { return m_upgradeStatus; }
            set
            {
                Set(ref m_upgradeStatus, value);
            }
        }

        private int m_upgradeStatus = 0;

        [JsonProperty("detail")]
        public SoftUpdateDetail detail
        {
            get { return m_detail; }
            set
            {
                Set(ref m_detail, value);
            }
        }
        private SoftUpdateDetail m_detail;

        /// <summary>
        /// Returns false when detail is null or when the update is mandatory, so a mandatory update
        /// is never also treated as a gray one; a gray release has stable 2.
        /// </summary>
        public bool IsGrayUpdate()
        {
            if (IsConstraint()) return false;
            return detail?.stable == 2;
        }
        /// <summary>
        /// True only when detail is present and isForce is 1; a null detail yields false.
        /// </summary>
        public bool IsConstraint()
        {
            return detail?.isForce == 1;
        }

        public void SetValue(SoftUpdateResult ret)
        {
            // A null reply leaves the current state untouched; detail is assigned before
            // upgradeStatus.
            if (ret == null) return;
            detail = ret.detail;
            upgradeStatus = ret.upgradeStatus;
        }
    }
}
