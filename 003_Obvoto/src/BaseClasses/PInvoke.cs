/*
 * Declares the native types and kernel32 entry points used to lower how the current process is
 * scheduled. A caller gets its own process handle from GetCurrentProcess, then either passes a
 * priority class to SetPriorityClass, or passes a throttling state by reference to
 * SetProcessInformation with ProcessPowerThrottling and the struct's marshalled size.
 */
using System;
using System.Runtime.InteropServices;

namespace BaseClasses
{
    /// <summary>
    /// The kernel32 process calls behind EfficiencyModeUtilities (process priority class and
    /// power throttling, i.e. EcoQoS).
    /// </summary>
    public static class PInvoke
    {
        public enum ProcessPriorityClass : uint
        {
            NORMAL_PRIORITY_CLASS = 0x00000020,
            IDLE_PRIORITY_CLASS = 0x00000040,
            HIGH_PRIORITY_CLASS = 0x00000080,
            REALTIME_PRIORITY_CLASS = 0x00000100,
            BELOW_NORMAL_PRIORITY_CLASS = 0x00004000,
            ABOVE_NORMAL_PRIORITY_CLASS = 0x00008000
        }

        public enum PROCESS_INFORMATION_CLASS
        {
            ProcessMemoryPriority = 0,
            ProcessMemoryExhaustionInfo = 1,
            ProcessAppMemoryInfo = 2,
            ProcessInPrivateInfo = 3,
            ProcessPowerThrottling = 4
        }

        [Flags]
        public enum ProcessorPowerThrottlingFlags : uint
        {
            None = 0,
            PROCESS_POWER_THROTTLING_EXECUTION_SPEED = 0x1
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_POWER_THROTTLING_STATE
        {
            public uint Version;
            /// <summary>
            /// ControlMask picks the flags the call governs and StateMask gives their value, so the
            /// execution-speed bit in both turns throttling on, and in ControlMask alone turns it
            /// off.
            /// </summary>
            public ProcessorPowerThrottlingFlags ControlMask;
            public ProcessorPowerThrottlingFlags StateMask;
        }

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetCurrentProcess();

        /// <summary>
        /// With SetLastError, a false result can be explained through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetPriorityClass(IntPtr handle, ProcessPriorityClass priorityClass);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetProcessInformation(IntPtr hProcess, PROCESS_INFORMATION_CLASS processInformationClass,
            ref PROCESS_POWER_THROTTLING_STATE processInformation, uint processInformationSize);
    }
}
