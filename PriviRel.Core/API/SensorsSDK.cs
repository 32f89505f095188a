/*
 * Routes every analytics SDK call through SensorsSDK, which writes an entry line to a local call
 * log, forwards the call to SensorsSDKDecorator and then writes a matching "-Done" line. SDKRecord
 * keeps that log in sdkRecord.json under the app-data folder, with the newest entries first.
 * SensorsInitInfo carries the start-up settings for StartSensors and renders them into the log
 * through ToString. The int key returned by CreateSensorsEvent is what the property setters,
 * TrackSensorsEvent, RegisterSuperProperties and DestoryEvent take.
 */
namespace PriviRel.Core.API
{
    using PriviRel.Core.Constants;
    using System;
    using System.IO;
    using System.Runtime.Serialization.Json;
    using System.Runtime.InteropServices;
    using System.Net.Http;
    using VZUtils;
    using System.Text;

    /// <summary>
    /// sdk初始化信息
    /// </summary>
    public struct SensorsInitInfo
    {
        /// <summary>
        /// 数据文件的本地路径
        /// </summary>
        public string strStagingFilePath;

        /// <summary>
        /// 数据接收的服务器地址
        /// </summary>
        public string strServerUrl;

        /// <summary>
        ///当前用户匿名ID
        /// </summary>
        public string strDistinctId;

        /// <summary>
        /// 是否已登录
        /// </summary>
        public int bLoginId;

        /// <summary>
        /// 事先缓存事件在磁盘上的大小(B)
        /// </summary>
        public int iMaxStagingRecordSize;
        
        /// <summary>
        /// 是否是第一次安装
        /// </summary>
        public int bFistInstall;

        /// <summary>
        /// ToString
        /// </summary>
        public override string ToString()
        {
            // Builds the text logged by StartSensors; every field, including the int flags, is
            // printed as name:value followed by a comma.
            return $"strStagingFilePath:{strStagingFilePath}, strServerUrl:{strServerUrl}, strDistinctId:{strDistinctId}, bLoginId:{bLoginId}, iMaxStagingRecordSize:{iMaxStagingRecordSize}, bFistInstall:{bFistInstall}, ";
        }
    }

    /// <summary>
    /// sdk调用日志
    /// </summary>
    public class SDKRecord
    {
       
        /// <summary>
        /// The path is fixed once at type load; File.Open below fails if the app-data folder does
        /// not exist, and that failure is swallowed like any other.
        /// </summary>
        public static string _sdkRecordFileName = Path.Combine(FilePaths.ThreeDAppDataFoldPath, "sdkRecord.json");
        /// <summary>
        /// 记录方法调用
        /// </summary>
        /// <param name="methodName">方法名</param>
        /// <param name="args">方法传入参数</param>
        public static void SdkActionRecord(string methodName, string args = null)
        {
            FileStream fs = null;
            Encoding encoding = Encoding.UTF8;

            // Entry format is local time, method name and args separated by ", " and ended by "
            // \n"; a null args leaves the last field empty.
            string record = string.Format("{0}, {1}, {2} \n", DateTime.Now.ToString(), methodName, args);
            try
            {
                string oldContent = string.Empty;
                // The whole existing log is read into memory first, because the new entry is
                // written in front of it.
                if (File.Exists(_sdkRecordFileName))
                {
                    oldContent = File.ReadAllText(_sdkRecordFileName);
                }

                // OpenOrCreate does not truncate, so writing from position 0 overwrites the old
                // bytes; no stale tail is left because the new text is the old text plus a prefix
                // and is never shorter.
                fs = File.Open(_sdkRecordFileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Delete);
                fs.Position = 0;
                string newCtx = $"{record}{oldContent}";

                byte[] bytes = encoding.GetBytes(newCtx);
                // GetBytes writes no byte-order mark, so the file stays plain UTF-8 text that
                // ReadAllText reads back on the next call.
                fs.Write(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
                // Any I/O or access error drops only this log entry; logging never throws into the
                // SDK wrapper.
                return;
            }
            finally
            {
                // The stream is closed on both paths; fs is still null if File.Open itself failed.
                fs?.Close();
            }
        }
    }

    /// <summary>
    /// sdk封装
    /// </summary>
    public class SensorsSDK
    {
        #region public

        /// <summary>
        /// 创建神策事件
        /// </summary>
        /// <returns>事件唯一key值</returns>
        public static int CreateSensorsEvent()
        {
            // Every wrapper follows this order: log the call, forward it, then log "-Done"; if the
            // forwarded call throws, no "-Done" line is written and the exception reaches the
            // caller.
            SDKRecord.SdkActionRecord("SensorsSDK.CreateSensorsEvent", string.Empty);
            int res = SensorsSDKDecorator.CreateSensorsEvent();
            SDKRecord.SdkActionRecord("SensorsSDK.CreateSensorsEvent-Done");
            return res;
        }

        /// <summary>
        /// 设置事件属性(String)
        /// </summary>
        /// <param name="key">事件唯一key</param>
        /// <param name="_event">属性名称, 规范:字母开头，只能由英文字母、数字、下划线（'  _  '）组成</param>
        /// <param name="proties">属性(String)</param>
        public static void SetProtiesNodeString(int key, [MarshalAs(UnmanagedType.LPWStr)] string _event, [MarshalAs(UnmanagedType.LPWStr)] string proties)
        {
            // The property name and value are written to the log in full before the call is
            // forwarded.
            SDKRecord.SdkActionRecord("SensorsSDK.SetProtiesNodeString", $"key:{key}, _event:{_event}, proties:{proties}");
            SensorsSDKDecorator.SetProtiesNodeString(key, _event, proties);
            SDKRecord.SdkActionRecord("SensorsSDK.SetProtiesNodeString-Done");
        }

        /// <summary>
        /// 设置事件属性(Number)
        /// </summary>
        /// <param name="key">事件唯一key</param>
        /// <param name="_event">属性名称, 规范:字母开头，只能由英文字母、数字、下划线（'  _  '）组成</param>
        /// <param name="proties">属性(Number)</param>
        public static void SetProtiesNodeNumber(int key, [MarshalAs(UnmanagedType.LPWStr)] string _event, int proties)
        {
            SDKRecord.SdkActionRecord("SensorsSDK.SetProtiesNodeNumber", $"key:{key}, _event:{_event}, proties:{proties}");
            SensorsSDKDecorator.SetProtiesNodeNumber(key, _event, proties);
            SDKRecord.SdkActionRecord("SensorsSDK.SetProtiesNodeNumber-Done");
        }

        /// <summary>
        /// 设置事件属性(Bool)
        /// </summary>
        /// <param name="key">事件唯一key</param>
        /// <param name="_event">属性名称, 规范:字母开头，只能由英文字母、数字、下划线（'  _  '）组成</param>
        /// <param name="proties">属性(Bool)</param>
        public static void SetProtiesNodeBool(int key, [MarshalAs(UnmanagedType.LPWStr)] string _event, bool proties)
        {
            SDKRecord.SdkActionRecord("SensorsSDK.SetProtiesNodeBool", $"key:{key}, _event:{_event}, proties:{proties}");
            SensorsSDKDecorator.SetProtiesNodeBool(key, _event, proties);
            SDKRecord.SdkActionRecord("SensorsSDK.SetProtiesNodeBool-Done");
        }

        /// <summary>
        /// 设置事件属性(DateTime)
        /// </summary>
        /// <param name="key">事件唯一key</param>
        /// <param name="_event">属性名称, 规范:字母开头，只能由英文字母、数字、下划线（'  _  '）组成</param>
        /// <param name="proties">属性(String)</param>
        public static void SetProtiesNodeDateTime(int key, [MarshalAs(UnmanagedType.LPWStr)] string _event, [MarshalAs(UnmanagedType.LPWStr)] string proties)
        {
            SDKRecord.SdkActionRecord("SensorsSDK.SetProtiesNodeDateTime", $"key:{key}, _event:{_event}, proties:{proties}");
            // The date-time value is passed as a string in whatever format the caller supplies;
            // nothing here checks it.
            SensorsSDKDecorator.SetProtiesNodeDateTime(key, _event, proties);
            SDKRecord.SdkActionRecord("SensorsSDK.SetProtiesNodeDateTime-Done");
        }

        /// <summary>
        /// 销毁实例
        /// </summary>
        /// <param name="key">实例唯一key</param>
        public static void DestoryEvent(int key)
        {
            SDKRecord.SdkActionRecord("SensorsSDK.DestoryEvent", $"key:{key}");
            // Only the key is forwarded; the wrapper keeps no record of which keys are still live.
            SensorsSDKDecorator.DestoryEvent(key);
            SDKRecord.SdkActionRecord("SensorsSDK.DestoryEvent-Done");
        }

        /// <summary>
        /// 触发一个事件
        /// </summary>
        /// <param name="key">实例实例唯一key</param>
        /// <param name="event_name">事件名称,规范：1)以字母开头 2)只能包含数字字母下划线"_" 3)大小写敏感 4）最大字符长度50</param>
        public static void TrackSensorsEvent(int key, [MarshalAs(UnmanagedType.LPWStr)] string event_name)
        {
            SDKRecord.SdkActionRecord("SensorsSDK.TrackSensorsEvent", $"key:{key}, event_name:{event_name}");
            SensorsSDKDecorator.TrackSensorsEvent(key, event_name);
            SDKRecord.SdkActionRecord("SensorsSDK.TrackSensorsEvent-Done");
        }

        /// <summary>
        /// 启动sdk
        /// </summary>
        /// <param name="info">sdk初始化信息</param>
        public static bool StartSensors(SensorsInitInfo info)
        {
            // The whole init info, including the distinct id and server address, goes into the log
            // through SensorsInitInfo.ToString.
            SDKRecord.SdkActionRecord("SensorsSDK.StartSensors", $"info:{info.ToString()}");
            // The decorator's bool result is returned unchanged to the caller.
            bool res = SensorsSDKDecorator.StartSensors(info);
            SDKRecord.SdkActionRecord("SensorsSDK.StartSensors-Done");
            return res;
        }

        /// <summary>
        /// 注册信息到所有事件
        /// </summary>
        /// <param name="key">实例实例唯一key</param>
        public static void RegisterSuperProperties(int key)
        {
            SDKRecord.SdkActionRecord("SensorsSDK.RegisterSuperProperties", $"key:{key}");
            SensorsSDKDecorator.RegisterSuperProperties(key);
            SDKRecord.SdkActionRecord("SensorsSDK.RegisterSuperProperties-Done");
        }

        /// <summary>
        /// 清除所有信息
        /// </summary>
        public static void ClearSuperProperties()
        {
            SDKRecord.SdkActionRecord("SensorsSDK.ClearSuperProperties", string.Empty);
            // Takes no key, unlike RegisterSuperProperties.
            SensorsSDKDecorator.ClearSuperProperties();
            SDKRecord.SdkActionRecord("SensorsSDK.ClearSuperProperties-Done");
        }

        /// <summary>
        /// 神策登录
        /// </summary>
        /// <param name="login_id">登录id</param>
        public static void SensorsLogin([MarshalAs(UnmanagedType.LPWStr)] string login_id)
        {
            SDKRecord.SdkActionRecord("SensorsSDK.SensorsLogin", $"login_id:{login_id}");

            SensorsSDKDecorator.SensorsLogin(login_id);
            SDKRecord.SdkActionRecord("SensorsSDK.SensorsLogin-Done");
        }

        /// <summary>
        /// 打印sdk日志
        /// </summary>
        /// <param name="enable">true为打开sdk日志,false反之</param>
        public static void EnableLog(bool enable)
        {
            SDKRecord.SdkActionRecord("SensorsSDK.EnableLog", $"enable:{enable}");

            SensorsSDKDecorator.EnableLog(enable);
            SDKRecord.SdkActionRecord("SensorsSDK.EnableLog-Done");
        }

        /// <summary>
        /// 关闭sdk
        /// </summary>
        public static void Shutdown()
        {
            SDKRecord.SdkActionRecord("SensorsSDK.Shutdown", string.Empty);

            // Logging through SDKRecord does not depend on the SDK, so entries are still written
            // around Shutdown.
            SensorsSDKDecorator.Shutdown();
            SDKRecord.SdkActionRecord("SensorsSDK.Shutdown-Done");
        }
        #endregion
    }
}
