/*
 * Moves the current process into or out of a low-power mode on Windows builds 22000 and later. It
 * does this by setting execution-speed power throttling and the priority class through native
 * calls.
 */
using System;
using System.Runtime.InteropServices;

using static BaseClasses.PInvoke;

namespace BaseClasses
{
	public static class EfficiencyModeUtilities
	{
		public static void SetEfficiencyMode(bool isEnabled)
		{
			Version OS = Environment.OSVersion.Version;

			// On older builds neither throttling nor priority is touched.
			if(OS.Major >= 10 && OS.Build >= 22000) {
                SetProcessQualityOfServiceLevel(isEnabled);

                // Disabling restores normal priority, not whatever class the process had before
                // enabling.
                ProcessPriorityClass priorityClass = isEnabled ? ProcessPriorityClass.IDLE_PRIORITY_CLASS : ProcessPriorityClass.NORMAL_PRIORITY_CLASS;
                SetProcessPriorityClass(priorityClass);
            }
		}

        public static void SetProcessQualityOfServiceLevel(bool isEnabled)
        {
            PROCESS_POWER_THROTTLING_STATE PowerThrottling = new PROCESS_POWER_THROTTLING_STATE();
            PowerThrottling.Version = 1; // PROCESS_POWER_THROTTLING_CURRENT_VERSION

            // Both masks set to the execution-speed flag switch throttling on, while both at zero
            // leave the choice to the system.
            if(isEnabled) {
                PowerThrottling.ControlMask = ProcessorPowerThrottlingFlags.PROCESS_POWER_THROTTLING_EXECUTION_SPEED;
                PowerThrottling.StateMask = ProcessorPowerThrottlingFlags.PROCESS_POWER_THROTTLING_EXECUTION_SPEED; // Turning ON EcoQoS
            }
            else {            
                PowerThrottling.ControlMask = 0;
                PowerThrottling.StateMask = 0; // Turning OFF EcoQoS (Default behavior)
            }
            
            // The structure goes by reference along with its marshalled size, so the native side
            // can check what it receives.
            SetProcessInformation
            (
                GetCurrentProcess(),
                PROCESS_INFORMATION_CLASS.ProcessPowerThrottling,
                ref PowerThrottling,
                (uint)Marshal.SizeOf(PowerThrottling)
            );
        }

        public static void SetProcessPriorityClass(ProcessPriorityClass priorityClass)
        {
            SetPriorityClass(GetCurrentProcess(), priorityClass);
        }
    }
}
