/*
 * Sends program-start and room submit and enter events to an analytics endpoint through
 * SensorsUtil, whose URL comes from the SensorsUrl app setting. Instance must be assigned by setup
 * code before it is read, because nothing here creates it. Each event method runs CheckIsStart
 * first, so the first upload also starts SensorsUtil, once. Room events sent before any
 * PriviRelStartProgram call carry an empty version unless the caller passes one.
 */
using PriviRel.Core.API;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Sockets;

namespace MitaLin.Core.Helper
{
    public class SensorsHelper
    {
        /// <summary>
        /// Last version passed to PriviRelStartProgram; the room events fall back to it when their
        /// caller passes null or empty.
        /// </summary>
        public static string Version="";
        Dictionary<string, object> commonProperties;
        private static SensorsHelper instance = null;
        private bool isStart=false;
        public static SensorsHelper Instance
        {
            get
            {
                // Reading before assignment throws instead of creating an instance.
                if(instance == null)
                {
                    throw new System.Exception("未初始化埋点, SensorsHelper::Instance");
                }
                return instance;
            }
            set
            {
                instance = value;
            }
        }

        public void Start() {
            if (isStart)
            {
                return;
            }
            // A missing SensorsUrl setting makes AppSettings return null, which is passed on as
            // is.
            SensorsUtil.Start(ConfigurationManager.AppSettings["SensorsUrl"], false);
            isStart = true;
        }
        public void PriviRelStartProgram(string versionNum, bool isSuccess, string reason)
        {
            CheckIsStart();
            // Stored before the upload, so the room events can use it as their fallback.
            Version = versionNum;
            SensorsUtil.UploadEvent("privirel_start_program", new Dictionary<string, object>
            {
                { "privirel_version_number", versionNum }, //投屏APP版本号
                { "is_success", isSuccess},
                { "fail_reason", reason }//启动投屏APP失败原因
            });
            
        }

        public void PriviRelSubmitRoom(string versionNum, bool isSuccess, string sceneName) {
            // The fallback runs before anything is sent. For example, versionNum "" with Version
            // "1.2.0" uploads "1.2.0".
            if (string.IsNullOrEmpty(versionNum))
            {
                versionNum = Version;
            }
            CheckIsStart();
            SensorsUtil.UploadEvent("privirel_submit_room", new Dictionary<string, object>
            {
                { "privirel_version_number", versionNum }, //投屏APP版本号
                { "is_success", isSuccess},
                { "privirel_scene_name", sceneName}//场景名称
            });
        }

        public void PriviRelInputRoom(string versionNum, bool isSuccess, string reason) {
            if (string.IsNullOrEmpty(versionNum))
            {
                versionNum = Version;
            }
            CheckIsStart();
            SensorsUtil.UploadEvent("privirel_input_room", new Dictionary<string, object>
            {
                { "privirel_version_number", versionNum }, //投屏APP版本号
                { "is_success", isSuccess},
                { "fail_reason", reason } //进入失败原因
            });
        }

        /// <summary>
        /// Every event method calls this, so callers never have to call Start themselves.
        /// </summary>
        private void CheckIsStart() {
            if (!isStart) {
                Start();
            }
        }
    }
}
