/*
 * Permission data for one user, with raw numeric timestamps and an ID. It derives DateTime values
 * from them, a countdown clamped to at least five seconds, and a check that the ID matches and the
 * expiry still lies ahead.
 */
using System;
using Newtonsoft.Json;
using VZUtils;

namespace PriviRel.Core.Models
{
    /// <summary>
    /// 用户的权限
    /// </summary>
    public sealed class UserFeature
    {
        /// <summary>
        /// 服务器日期
        /// </summary>
        public long currentTime { get; set; }
        /// <summary>
        /// 快车过期时间
        /// </summary>
        public long expireTime { get; set; }
        /// <summary>
        /// 用户ID，与机器码一致
        /// </summary>
        public string uid { get; set; }
        //版本类型,1=正式版,2=试用版
        public int versionType { get; set; }
        public string versionExpireTime { get; set; }
        /// <summary>
        /// Null when versionExpireTime is null or cannot be parsed as a date; otherwise the parsed
        /// value.
        /// </summary>
        public DateTime? VersionExpireTimeDT { get => DateTime.TryParse(versionExpireTime, out DateTime dt)?dt:(DateTime?)null; }

        /// <summary>
        /// 快车过期时间
        /// </summary>
        [JsonIgnore]
        public DateTime ExpireDT
        {
            get
            {
                // A zero timestamp maps to a fixed 1970 sentinel. For ExpireDT this lies in the
                // past, so Valid fails for it.
                if (expireTime == 0)
                {
                    return new DateTime(1970, 1, 1, 1, 1, 1);
                }
                return expireTime.ToDateTimeUseSeconds();
            }
        }
        /// <summary>
        /// 服务器日期
        /// </summary>
        [JsonIgnore]
        public DateTime CurrentDT
        {
            get
            {
                if (currentTime == 0)
                {
                    return new DateTime(1970, 1, 1, 1, 1, 1);
                }
                return currentTime.ToDateTimeUseSeconds();
            }
        }

        [JsonIgnore]
        public TimeSpan CountdownTS
        {
            get
            {
                // Negative once the expiry has passed; when both timestamps are zero the result is
                // zero, since the two sentinels are equal.
                return ExpireDT - CurrentDT;
            }
        }

        [JsonIgnore]
        public long Countdown
        {
            get
            {
                var ts = CountdownTS;
                var ms = ts.TotalMilliseconds;
                // Anything under 5000 ms becomes 5000, negative values included: 3 seconds left
                // gives 5000, and 2 minutes gives 120000.
                if (ms < 5000)   //最小值为5s
                {
                    return 5000;
                }
                return (long)ms;
            }
        }
        /// <summary>
        /// 判断当前用户是否可以使用
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool Valid(string id, bool throwException)
        {
            // The ID check comes first, so a mismatched ID is reported even when the feature has
            // also expired.
            if (id != uid)
            {
                if (throwException)
                {
                    throw new Exception("ID不匹配");
                }
                return false;
            }

            // The expiry is compared with the local clock, DateTime.Now, not with the server time
            // in CurrentDT.
            if (ExpireDT < DateTime.Now)
            {
                if (throwException)
                {
                    throw new Exception("ID已过期");
                }
                return false;
            }

            return true;
        }
    }

}
