// Stands in for VZUtils (machine id, processes, background loop and Win32 calls).
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace VZUtils
{
    public static class ComputeUtil
    {
        /// <summary>
        /// The Windows MachineGuid, /etc/machine-id elsewhere; null when there is none.
        /// </summary>
        public static string GetMachineGuid()
        {
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                        return key?.GetValue("MachineGuid") as string;
                }
                return File.ReadAllText("/etc/machine-id").Trim();
            }
            catch
            {
                return null;
            }
        }
    }

    public static class ProcessUtil
    {
        /// <summary>
        /// Opens a file, program or URL as the shell does.
        /// </summary>
        public static void Run(string fileName)
        {
            Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
        }
    }

    public static class TaskExt
    {
        /// <summary>
        /// Runs the action on its own background thread.
        /// </summary>
        public static CancellationTask RealTimeRun(Action action)
        {
            var task = new CancellationTask(action);
            task.Thread.Start();
            return task;
        }
    }

    public class CancellationTask
    {
        internal Thread Thread { get; }

        internal CancellationTask(Action action)
        {
            Thread = new Thread(() =>
            {
                try { action(); }
                catch (ThreadInterruptedException) { }
            }) { IsBackground = true };
        }

        /// <summary>
        /// Ends the loop at its next sleep or wait and waits up to ms for its thread to finish.
        /// </summary>
        public bool Stop(int ms)
        {
            Thread.Interrupt();
            return Thread.Join(ms);
        }
    }

    public static class WindowsApi
    {
        public enum SW
        {
            SW_NORAMAL = 1,
            SW_SHOW = 5,
        }

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ParentProcessUtilities
    {
        // PROCESS_BASIC_INFORMATION
        internal IntPtr Reserved1;
        internal IntPtr PebBaseAddress;
        internal IntPtr Reserved2_0;
        internal IntPtr Reserved2_1;
        internal IntPtr UniqueProcessId;
        internal IntPtr InheritedFromUniqueProcessId;

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref ParentProcessUtilities processInformation, int processInformationLength, out int returnLength);

        /// <summary>
        /// The parent of the process with this id, or null.
        /// </summary>
        public static Process GetParentProcess(int id)
        {
            try
            {
                var pbi = new ParentProcessUtilities();
                using (var p = Process.GetProcessById(id))
                {
                    if (NtQueryInformationProcess(p.Handle, 0, ref pbi, Marshal.SizeOf(pbi), out _) != 0)
                        return null;
                }
                return Process.GetProcessById(pbi.InheritedFromUniqueProcessId.ToInt32());
            }
            catch
            {
                return null;
            }
        }
    }

    public static class UsbNotification
    {
        private static readonly Guid GuidDevinterfaceUSBDevice = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        [StructLayout(LayoutKind.Sequential)]
        private struct DevBroadcastDeviceinterface
        {
            internal int Size;
            internal int DeviceType;
            internal int Reserved;
            internal Guid ClassGuid;
            internal short Name;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);

        /// <summary>
        /// Makes the window receive WM_DEVICECHANGE when a USB device arrives or leaves.
        /// </summary>
        public static void RegisterUsbDeviceNotification(IntPtr windowHandle)
        {
            var dbi = new DevBroadcastDeviceinterface
            {
                DeviceType = 5, // DBT_DEVTYP_DEVICEINTERFACE
                ClassGuid = GuidDevinterfaceUSBDevice
            };
            dbi.Size = Marshal.SizeOf(dbi);
            IntPtr buffer = Marshal.AllocHGlobal(dbi.Size);
            Marshal.StructureToPtr(dbi, buffer, false);
            RegisterDeviceNotification(windowHandle, buffer, 0);
            Marshal.FreeHGlobal(buffer);
        }
    }
}
