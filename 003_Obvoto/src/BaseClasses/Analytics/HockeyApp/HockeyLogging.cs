/*
 * Declares a callback that turns a module file name and a fault offset into HockeyStackFrame
 * entries, and a marshalable stack-frame struct with an inline 256-character Unicode module name.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BaseClasses.Analytics.HockeyApp
{
    #region logging for hockey

    public delegate List<HockeyStackFrame> CallStackCallback(string logModuleFilename, string logFaultOffset);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ES_MEMORY_DUMP_STACK_FRAME
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string moduleFileName;
        public ulong offsetAddress;
    }

    #endregion
}
