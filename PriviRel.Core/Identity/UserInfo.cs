/*
 * Holds the signed-in user's profile as a config object kept in one fixed file. Each property
 * stores its value in a private field and assigns through BaseConfig's Set. The static Load and
 * the Save override both use the FilePaths.ThreeDUserInfoConfigFilePath path, so every instance
 * reads and writes the same file.
 */
using PriviRel.Core.Config;
using PriviRel.Core.Constants;

namespace PriviRel.Core.Identity
{
    public class UserInfo : BaseConfig
    {
        /// <summary>
        /// Static and read once, when the type is first used. Changing it would redirect both Load
        /// and Save for every instance.
        /// </summary>
        private static string FilePath=FilePaths.ThreeDUserInfoConfigFilePath;
        private string m_Uid;
        private long m_Id;
        private string m_NickName;
        private string m_Vznickname;
        private string m_LoginId;
        private string m_Headimgurl;
        private string m_Openid;
        private string m_Phone;
        private int m_State;
        private int m_Sex;
        private string m_Unionid;
        private int m_Vzuid;
        private string m_Vzunionid;
        private int m_Zbid;
        private string m_DomainUrl;
        private string m_ServerUrl;
        private string m_Pwdcode;
        private string m_Sign;
        private string m_Apisign;
        private int m_Pwdstate;
        private bool m_IsNortaRixBind;
        #region 用户信息
        /// <summary>
        /// Setters go through Set(ref field, value) rather than writing the field, so whatever
        /// BaseConfig does on assignment applies to each of these properties. A new property should
        /// follow the same pattern.
        /// </summary>
        public string uid { get => m_Uid; set => Set(ref m_Uid, value); }
        public long Id { get => m_Id; set => Set(ref m_Id, value); }
        public string nickname { get => m_NickName; set => Set(ref m_NickName, value); }
        public string vznickname { get => m_Vznickname; set => Set(ref m_Vznickname, value); }
        public string loginId { get => m_LoginId; set => Set(ref m_LoginId, value); }
        public string headimgurl { get => m_Headimgurl; set => Set(ref m_Headimgurl, value); }
        public string openid { get => m_Openid; set => Set(ref m_Openid, value); }
        public string phone { get => m_Phone; set => Set(ref m_Phone, value); }
        public int state { get => m_State; set => Set(ref m_State, value); }
        public int sex { get => m_Sex; set => Set(ref m_Sex, value); }
        public string unionid { get => m_Unionid; set => Set(ref m_Unionid, value); }
        public int vzuid { get => m_Vzuid; set => Set(ref m_Vzuid, value); }
        public string vzunionid { get => m_Vzunionid; set => Set(ref m_Vzunionid, value); }
        public int zbid { get => m_Zbid; set => Set(ref m_Zbid, value); }
        public string DomainUrl { get => m_DomainUrl; set => Set(ref m_DomainUrl, value); }
        public string ServerUrl { get => m_ServerUrl; set => Set(ref m_ServerUrl, value); }
        public string pwdcode { get => m_Pwdcode; set => Set(ref m_Pwdcode, value); }
        public string sign { get => m_Sign; set => Set(ref m_Sign, value); }
        public string apisign { get => m_Apisign; set => Set(ref m_Apisign, value); }
        public int pwdstate { get => m_Pwdstate; set => Set(ref m_Pwdstate, value); }

        public bool IsNortaRixBind { get => m_IsNortaRixBind; set => Set(ref m_IsNortaRixBind, value); }
        #endregion 用户信息 

        /// <summary>
        /// Reads the profile from the fixed path through the generic BaseConfig.Load, typed as
        /// UserInfo.
        /// </summary>
        public static UserInfo Load()
        {
            return BaseConfig.Load<UserInfo>(FilePath);
        }

        /// <summary>
        /// Writes to the same path Load reads and returns the result of BaseConfig's Save.
        /// </summary>
        public override bool Save()
        {
            return base.Save(FilePath);
        }
    }
}
