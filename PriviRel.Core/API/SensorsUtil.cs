/*
 * Wraps the native analytics calls so callers can pass plain dictionaries. Start deletes any old
 * staging file, starts the SDK with the device's unique id, and stores the result in a static
 * flag. UploadEvent and the single-pair AddSuperProperty return without doing anything until that
 * flag is true. SetProtiesNode writes each property to a new node key, choosing the native setter
 * from the value's runtime type.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PriviRel.Core.API
{
    public class SensorsUtil : SensorsSDK
    {
        /// <summary>
        /// Only Start sets this, so a failed Start keeps uploads disabled and a later successful
        /// Start turns them on.
        /// </summary>
        private static bool isStarted = false;
        public static bool Start(string serverUrl,bool isFirstStart = false)
        {
            var path = Path.Combine(PriviRel.Core.Constants.FilePaths.ThreeDAppDataFoldPath, "StagingFile");
            if (File.Exists(path))
                File.Delete(path);
            var info = new SensorsInitInfo()
            {
                strStagingFilePath = path,
                strServerUrl = serverUrl,
                strDistinctId = PriviRel.Core.Root.Instance.UniqueId,
                bLoginId = 1,
                iMaxStagingRecordSize = 256,
                bFistInstall = isFirstStart ? 1 : 0
            };
            bool started = SensorsSDK.StartSensors(info);
            isStarted = started;
            return started;

        }

        public static void UploadEvent(string eventName,Dictionary<string,object> properties)
        {
            if (!isStarted)
                return;
            int key = SensorsSDK.CreateSensorsEvent();
            foreach (var item in properties)
            {
                SetProtiesNode(key, item);
            }
            SensorsSDK.TrackSensorsEvent(key, eventName);
        }
        public static void AddSuperProperty(KeyValuePair<string,object> property)
        {
            if (!isStarted)
                return;
            int key = SensorsSDK.CreateSensorsEvent();
            SetProtiesNode(key, property);
            SensorsSDK.RegisterSuperProperties(key);
            SensorsSDK.DestoryEvent(key);
        }
        public static void AddSuperProperty(Dictionary<string, object> properties)
        {
            foreach (var pair in properties)
            {
                AddSuperProperty(pair);
            }
        }
        private static void SetProtiesNode(int key, KeyValuePair<string, object> property)
        {
            
            // Only string, DateTime, int, long and bool are sent; null or any other type, such as
            // double, matches no branch and the property is silently dropped.
            if (property.Value is string stringValue)
            {
                SensorsSDK.SetProtiesNodeString(key, property.Key, stringValue);
            }
            else if(property.Value is DateTime dateTime)
            {
                // DateTime.ToString() uses the current culture's general format, so the text sent
                // depends on the machine's locale.
                SensorsSDK.SetProtiesNodeDateTime(key, property.Key, dateTime.ToString());
            }
            else if(property.Value is int intValue)
            {
                SensorsSDK.SetProtiesNodeNumber(key, property.Key,intValue);
            }
            else if(property.Value is long longValue)
            {
                // The cast is unchecked by default, so values outside int range wrap; for example,
                // 4294967297 becomes 1.
                SensorsSDK.SetProtiesNodeNumber(key, property.Key, (int)longValue);
            }
            else if(property.Value is bool boolValue)
            {
                SensorsSDK.SetProtiesNodeBool(key, property.Key, boolValue);
            }
        }

    }
}
