/*
 * Obtains a licence (UserFeature) either from NortaRixAPIHelper for a user or from a USB dongle,
 * and caches valid online results in a LiteDB collection. FeatureWrapper owns a timer whose ticks
 * are re-raised as TimerElapsed, can take its interval from the feature's Countdown, and has
 * RunAsync call the subclass's InnerRun up to two times until one succeeds. UserFeatureWrapper
 * asks the API and falls back to FeatureModel's cached record. USBDogFeatureWrapper scans dongles
 * one at a time under a static semaphore and builds a 30-day feature from the first dongle that
 * holds a positive feature value. FeatureModel keeps one record per uid under a lock.
 */
using NortaRix;
using PriviRel.Core.Models;
using System;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using PriviRel.Core.API;
using VZUtils;

namespace PriviRel.Core.Helper
{
    public abstract class FeatureWrapper:IDisposable
    {
        public UserFeature Feature { get; protected set; }

        public UserFeatureType FeatureType { get; protected set; }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so handlers run off the UI
        /// thread. The sender is the wrapper, not the timer.
        /// </summary>
        public event EventHandler TimerElapsed;
        public Timer timer { get; private set; }
        protected FeatureWrapper(UserFeatureType type,int interval)
        {
            FeatureType = type;
            // The timer starts stopped and repeats every interval milliseconds once Start is
            // called. For example, 5000 ticks every 5 seconds.
            timer = new Timer(interval);
            timer.Elapsed += (sender, e) =>
            {
                TimerElapsed?.Invoke(this, e);
            };
        }
        /// <summary>
        /// 倒计时更新方法
        /// </summary>
        /// <param name="interval"></param>
        public void UpdateInterval(int interval)
        {
            // Zero or negative values are ignored, because Timer.Interval throws for values of 0
            // or below.
            if (interval <= 0)
            {
                return;
            }
            if (timer==null)
            {
                return;
            }
            if (timer!=null)
            {

                // Stopping before setting the interval restarts the countdown at the new length;
                // this also starts a timer that was stopped.
                timer?.Stop();
                timer.Interval = interval;
                timer?.Start();
            }
        }

        public void Stop()
        {
            // timer is null after Dispose, so Stop, Start and UpdateInterval do nothing then.
            if (timer==null)
            {
                return;
            }
            timer.Stop();
        }

        public void Start()
        {
            if (timer==null)
            {
                return;
            }
            // Stopping first restarts the countdown from the full interval instead of continuing
            // the current one.
            timer.Stop();
            timer.Start();
        }

        public void UpdateInterval()
        {
            if (Feature==null)
            {
                return;
            }
            // Countdown is cast to int and used directly as the timer interval in milliseconds.
            var interval = (int)Feature.Countdown;
            UpdateInterval(interval);
        }

        public async Task<bool> RunAsync()
        {
            // There are at most two attempts with no pause between them, and false means both
            // failed. An exception thrown by InnerRun passes straight out.
            int count = 0;
            while (count < 2)
            {
                var process =await InnerRun();

                if (process.success)
                {
                    return true;
                }
                count++;
            }
            return false;
        }

        protected abstract Task<(bool success, UserFeature feature)> InnerRun();

        /// <summary>
        /// Any storage error is treated like a missing record and gives null.
        /// </summary>
        protected UserFeature GetFeatureFromLocal(string id)
        {
            try
            {
                var fm = FeatureModel.Find(id);
                // A cached feature is used only if it still passes Valid for the requested id.
                if (fm != null && fm.Feature.Valid(id, false))
                {
                    return fm.Feature;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        protected void SaveOrUpdateFeature(UserFeature feature)
        {
            if (feature == null)
            {
                return;
            }

            // Only versionType 1 or 3 is cached; any other value is left out of the store.
            if(feature.versionType != 1 && feature.versionType!=3)
            {
                return;
            }

            if (!feature.Valid(feature.uid, false))
            {
                return;
            }

            try
            {
                // Storage errors are ignored, so a failed save does not fail the run that produced
                // the feature.
                FeatureModel.SaveOrUpdate(FeatureType, feature);
            }
            catch { }
        }

        /// <summary>
        /// After Dispose the timer is null, so later timer calls have no effect.
        /// </summary>
        public void Dispose()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    public sealed class UserFeatureWrapper : FeatureWrapper
    {
        public string uid { get; set; }
        /// <summary>
        /// This first runs the parameterless constructor, which sets up the 5-second timer, and
        /// then stores uid.
        /// </summary>
        public UserFeatureWrapper(string uid) : this()
        {
            this.uid = uid;
        }
        public UserFeatureWrapper():base(UserFeatureType.User, 5000)
        {
            uid = uid;
        }

        /// <summary>
        /// Tries the online service first; a success returns true and updates the cache. If the
        /// call fails, a valid cached licence for the same uid is used instead. An empty uid fails
        /// at once.
        /// </summary>
        protected async override Task<(bool success, UserFeature feature)> InnerRun()
        {
            UserFeature feature = null;
            if (string.IsNullOrEmpty(uid))
            {
                return (false, feature);
            }
            try
            {
                // A null API result is turned into an exception, so it takes the same cached
                // fallback path as a failed call.
                feature = await NortaRixAPIHelper.GetUserFeatureAsync(uid) ?? throw new Exception("获取用户权限失败");
                Feature = feature;
                SaveOrUpdateFeature(feature);
                return (true, feature);
            }
            catch
            {
                if (string.IsNullOrEmpty(uid))
                {
                    return (false, feature);
                }
                // The fallback succeeds only with a valid cached record for this uid.
                var data = GetFeatureFromLocal(uid);
                if (data != null)
                {
                    feature = data;
                    Feature = feature;
                    return (true, feature);
                }
                return (false, feature);
            }
        }
    }

    public sealed class USBDogFeatureWrapper : FeatureWrapper
    {
        /// <summary>
        /// With a count of 1, only one dongle scan runs at a time across all instances. A caller
        /// that waits more than 3 seconds gets a failure.
        /// </summary>
        static readonly System.Threading.Semaphore semp = new System.Threading.Semaphore(1, 1);

        /// <summary>
        /// This is set on the first successful dongle read, and later calls return at once.
        /// </summary>
        private static bool isUpload = false;
        

        public USBDogFeatureWrapper() : base(UserFeatureType.USBDog, 10000)
        {
           
        }
        private static void UploadDogInfo(DONGLE_INFO pDongleInfo)
        {
            if (isUpload)
                return;
            isUpload = true;
            var hd = pDongleInfo.HIDString();
            var pd = pDongleInfo.PIDString();
        }

        /// <summary>
        /// The work runs synchronously on the caller's thread, including the semaphore wait, and is
        /// wrapped with Task.FromResult.
        /// </summary>
        protected override Task<(bool success, UserFeature feature)> InnerRun()
        {
            UserFeature feature = null;
            if (!semp.WaitOne(3000))
            {
                return Task.FromResult((false, feature));
            }
            try
            {
                long cnt = 0;
                // cnt receives the number of dongles found, and the loop opens each one by index.
                var pDongleInfo =  Dongle.EnumDog(ref cnt);
                if (cnt > 0)
                {
                    for (int i = 0; i < cnt; i++)
                    {
                        using (var dog = new Dongle(i))
                        {
                            dog.Open();
                            // If RSAPriDecode gives a null or empty result, this dongle is skipped
                            // and the next one is tried.
                            var data = dog.ReadFile(5768, 0);
                            data = dog.RSAPriDecode(data, 5769, 0);
                            if (data?.Length > 0)
                            {
                                // The decoded bytes must be a UTF-8 JSON object with a "feature"
                                // field. For example, {"feature":"3"} gives version 3. A missing
                                // field gives null, which fails the check below.
                                var jo = Newtonsoft.Json.JsonConvert.DeserializeObject(Encoding.UTF8.GetString(data)) as Newtonsoft.Json.Linq.JObject;

                                var version = jo["feature"]?.ToString()?.ToInt();
                                if (version > 0)
                                {
                                    // expireTime is set to 30 days after now, and uid is the
                                    // dongle's HID string, not a user id.
                                    feature = new UserFeature
                                    {
                                        currentTime = DateTime.Now.ToTimeStampSecond(),
                                        expireTime = DateTime.Now.AddDays(30).ToTimeStampSecond(),
                                        uid = pDongleInfo.HIDString(),
                                        versionType = version.Value
                                    };
                                    Feature = feature;
                                    UploadDogInfo(pDongleInfo);
                                    // The return inside try still runs the finally block, so the
                                    // semaphore is released.
                                    return Task.FromResult((true, feature));
                                }
                            }
                        }
                    }
                }
            }
            catch
            {

            }
            finally
            {
                semp.Release();
            }
            return Task.FromResult((false, feature));
        }
    }

    public sealed class FeatureModel : NortaRix.IModel
    {
        static readonly object lockObject;
        static FeatureModel()
        {
            lockObject = new object();
            // The mapper stores UserFeatureType as its integer value and reads it back from an
            // Int32.
            LiteDB.BsonMapper.Global.RegisterType<UserFeatureType>(a => (int)a, a => (UserFeatureType)a.AsInt32);
        }
        /// <summary>
        /// With autoId on, LiteDB assigns an ObjectId when a record is saved without one.
        /// </summary>
        [LiteDB.BsonId(true)]
        public LiteDB.ObjectId Id { get; set; }
        [LiteDB.BsonField("user_feature_type")]
        public UserFeatureType UserFeatureType { get; set; }
        [LiteDB.BsonField("uid")]
        public string Uid { get; set; }
        [LiteDB.BsonField("feature")]
        public UserFeature Feature { get; set; }

        public static LiteDB.BsonExpression CreateQuery(string uid)
        {
            return LiteDB.Query.EQ("uid", uid);
        }

        public static FeatureModel Find(string uid)
        {
            // C# locks are re-entrant, so SaveOrUpdate can call Find while it already holds this
            // lock.
            lock (lockObject)
            {
                var fm = NortaRix.DBHelper.Get<FeatureModel>("UserFeature", CreateQuery(uid));
                if (fm != null)
                {
                    return fm;
                }
                return null;
            }
        }

        public static void SaveOrUpdate(UserFeatureType type, UserFeature feature)
        {
            lock (lockObject)
            {
                // Reusing the stored Id makes the save target the existing record for this uid.
                // Without it, the new model's Id would be left for LiteDB to assign.
                var exist = Find(feature.uid);
                var fm = new FeatureModel();
                if (exist != null)
                {
                    fm.Id = exist.Id;
                }
                fm.UserFeatureType = type;
                fm.Feature = feature;
                fm.Uid = feature.uid;
                NortaRix.DBHelper.SaveOrUpdate("UserFeature", fm);
            }
        }
    }
}
