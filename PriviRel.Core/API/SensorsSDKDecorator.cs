/*
 * Declares P/Invoke bindings into a native analytics library loaded from wbsdk\SensorsSDK.dll,
 * passing every string as a UTF-16 pointer. CreateSensorsEvent returns an integer key naming a
 * native property node. The setProtiesNode* entry points add typed properties to that node, and
 * TrackSensorsEvent, RegisterSuperProperties and DestoryEvent all take the same key. Date-time
 * values cross the boundary as strings.
 */
using System.Runtime.InteropServices;

namespace PriviRel.Core.API
{
    public class SensorsSDKDecorator
    {
        /// <summary>
        /// The path is relative, so the loader searches the process's DLL search path on the first
        /// call to any binding, and that call throws DllNotFoundException if the file is not found.
        /// </summary>
        private const string SDK_PATH = @"wbsdk\SensorsSDK.dll";
        [DllImport(SDK_PATH,EntryPoint = "CreateSensorsEvent")]
        public static extern int CreateSensorsEvent();
        [DllImport(SDK_PATH, EntryPoint = "setProtiesNodeString")]
        public static extern void SetProtiesNodeString(int key,[MarshalAs(UnmanagedType.LPWStr)]string _event, [MarshalAs(UnmanagedType.LPWStr)]string proties);
        [DllImport(SDK_PATH, EntryPoint = "setProtiesNodeNumber")]
        public static extern void SetProtiesNodeNumber(int key, [MarshalAs(UnmanagedType.LPWStr)]string _event, int proties);
        [DllImport(SDK_PATH, EntryPoint = "setProtiesNodeBool")]
        public static extern void SetProtiesNodeBool(int key, [MarshalAs(UnmanagedType.LPWStr)]string _event, bool proties);
        [DllImport(SDK_PATH, EntryPoint =  "setProtiesNodeDateTime")]
        public static extern void SetProtiesNodeDateTime(int key, [MarshalAs(UnmanagedType.LPWStr)]string _event, [MarshalAs(UnmanagedType.LPWStr)]string proties);
        [DllImport(SDK_PATH, EntryPoint = "DestoryEvent")]
        public static extern void DestoryEvent(int key);
        [DllImport(SDK_PATH, EntryPoint = "TrackSensorsEvent")]
        public static extern void TrackSensorsEvent(int key, [MarshalAs(UnmanagedType.LPWStr)]string event_name);
        /// <summary>
        /// The bool return is marshalled by default as a 4-byte Win32 BOOL, so any nonzero native
        /// result reads as true.
        /// </summary>
        [DllImport(SDK_PATH, EntryPoint = "StartSensors")]
        public static extern bool StartSensors(SensorsInitInfo info);
        [DllImport(SDK_PATH, EntryPoint = "RegisterSuperProperties")]
        public static extern void RegisterSuperProperties(int key);
        [DllImport(SDK_PATH, EntryPoint = "ClearSuperProperties")]
        public static extern void ClearSuperProperties();
        [DllImport(SDK_PATH, EntryPoint = "SensorsLogin")]
        public static extern void SensorsLogin([MarshalAs(UnmanagedType.LPWStr)]string login_id);
        [DllImport(SDK_PATH, EntryPoint = "EnableLog")]
        public static extern void EnableLog(bool enable);
        [DllImport(SDK_PATH, EntryPoint = "Shutdown")]
        public static extern void Shutdown();

    }
}
