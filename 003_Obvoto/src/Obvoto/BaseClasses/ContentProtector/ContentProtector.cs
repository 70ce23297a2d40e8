using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Threading;

namespace Obvoto.BaseClasses.ContentProtector
{
    /// <summary>
    /// Coordinates turning output protection on and off through caller-supplied delegates and
    /// tracks whether it is still in effect. Derived classes override the virtual hooks below for
    /// logging, UI and stopping capture.
    /// </summary>
    public class ContentProtector
    {
        // Invoked when Protection was Stopped
        public delegate void ProtectionStoppedDelegate(ShouldStopMessage reason);
        public event ProtectionStoppedDelegate ProtectionStoppedEvent;

        // Invoked when Protection was Started successfully
        public delegate void ProtectionStartedDelegate();
        public event ProtectionStartedDelegate ProtectionStartedEvent;

        /// <summary>
        /// Status codes passed to StatusChanged. Only STARTED_MONITOR_CHANGED marks the monitor as
        /// changed; both STOPPED codes clear currentlyProtected.
        /// </summary>
        public static int PROTECTION_STOPPED = 1;
        public static int PROTECTION_STOPPED_MONITOR_CHANGED = 2;
        public static int PROTECTION_STARTED_MONITOR_CHANGED = 3;

        /// <summary>
        /// intern guards the enable state and the check timer. statusLock guards currentlyProtected
        /// and monitorHasChanged. ProtectionActivatedAnswer takes statusLock before intern, so any
        /// other code that holds both must take them in the same order.
        /// </summary>
        object intern;
        object statusLock;

        // The flag to set when Protection is running
        bool protectionEnabled;
        bool currentlyProtected;
        bool monitorHasChanged;

        // Define delegate signature
        public delegate void StartStopProtectionDelegate(bool protect);
        // This delegate may only be invoked by the ProtectXXX Functions.
        public StartStopProtectionDelegate StartStopProtection;

        public delegate bool GetProtectionStatusDelegate();
        public GetProtectionStatusDelegate GetProtectionStatus;

        private System.Threading.Timer protectionTimer;
        private System.Threading.Timer reactivationTimer;

        protected Screen screen;
        protected Screen oldScreen;
        protected int lastReportedMonitor;

        /// <summary>
        /// Private so every public constructor chains here and both lock objects exist before
        /// anything uses them. ProtectionFailed is subscribed first, so it runs before handlers
        /// added later.
        /// </summary>
        ContentProtector()
        {
            intern = new Object();
            statusLock = new Object();

            ProtectionStoppedEvent += new ProtectionStoppedDelegate(ProtectionFailed);
        }

        public ContentProtector(StartStopProtectionDelegate startStopDelegate, GetProtectionStatusDelegate getStatusDelegate)
            : this()
        {
            this.GetProtectionStatus = getStatusDelegate;
            this.StartStopProtection = startStopDelegate;
            
        }

        public ContentProtector(StartStopProtectionDelegate startStopDelegate,
                                GetProtectionStatusDelegate getStatusDelegate,
                                ProtectionStartedDelegate protectionStarted,
                                ProtectionStoppedDelegate protectionStopped)
            : this(startStopDelegate, getStatusDelegate)
        {
            if(protectionStarted != null)
            {
                // Null callbacks are skipped, so the event stays null unless the internal handler
                // or a caller subscribes.
                this.ProtectionStartedEvent += protectionStarted.Invoke;
            }
            if(protectionStopped != null)
            {
                this.ProtectionStoppedEvent += protectionStopped.Invoke;
            }
        }

        /// <summary>
        /// The finalizer runs on the finalizer thread and can call the StartStopProtection delegate
        /// there.
        /// </summary>
        ~ContentProtector()
        {
            this.StopProtection();
        }
        
		public bool StartProtection()
		{
            bool accquireLock = false;
            // use lock here to make everything thread safe as our members may be accessed by different threads
            try
            {
                // The ref overload sets accquireLock only once the lock is really held, so the
                // finally block never exits a lock it does not own.
                System.Threading.Monitor.Enter(this.intern, ref accquireLock);
                if(this.protectionEnabled == true)
                {
                    return true; // already protected => everything alright
                }
                if (this.StartStopProtection != null)
                {
                    // The flag is cleared before the start request, so a monitor change reported
                    // earlier cannot count against this new session. protectionEnabled is not set
                    // here; ProtectionActivatedAnswer sets it once the start is confirmed.
                    this.monitorHasChanged = false; // in case there was a change and the protection start failed => we don't want to set this to true
                    this.StartStopProtection(true);
                    // True means the start was requested, not that it succeeded. Success arrives
                    // later through ProtectionActivatedAnswer.
                    return true;
                }

                return false; // there is no delegate that starts the protection => we can't
            }
            finally
            {
                if(accquireLock == true)
                {
                    System.Threading.Monitor.Exit(this.intern);
                }
            }
        }

		public bool StopProtection()
        {
            bool accquireLock = false;
            // use lock here to make everything thread safe as our members may be accessed by different threads
            try
            {
                System.Threading.Monitor.Enter(this.intern, ref accquireLock);

                if (protectionEnabled == false)
                {
                    return true; // already off => everything alright
                }

                if (this.StartStopProtection != null)
                {
                    this.StartStopProtection(false);
                    // The flag is cleared before the event is raised, so ProtectionFailed sees it
                    // false and does not call StopProtection again.
                    this.protectionEnabled = false; // we assume that the protection will be stopped successfully
                    if (this.protectionTimer != null)
                    {
                        this.protectionTimer.Dispose(); // Stop checking protection periodically
                    }

                    if (ProtectionStoppedEvent != null)
                    {
                        // trigger Event
                        ProtectionStoppedEvent(ShouldStopMessage.Stop_Unknown); // no reason known
                    }
                    return true;
                }
                return false; // there is not delegate that stops the protection => we can't
            }
            finally
            {
                if (accquireLock == true)
                {
                    System.Threading.Monitor.Exit(this.intern);
                }
            }
        }
                        
        // Checks Protection periodically if running
        public bool CheckProtectionTimerCallback()
        {
            lock (this.intern)
            {
                // The timer is one-shot and a new one is created each round, so the old one is
                // disposed here on every path. When the result is not DontStop, no new timer is
                // scheduled and the periodic checks end.
                this.protectionTimer.Dispose();

                ShouldStopMessage res = IsSave();
                // While everything checks out, the StopContentCapturingStreaming hook is called on
                // every round, so capture is stopped again every second.
                if (res == ShouldStopMessage.DontStop && this.protectionEnabled == true)
                {
                    this.StopContentCapturingStreaming();

                    // schedule next check
                    this.protectionTimer = new System.Threading.Timer((o) => { this.CheckProtectionTimerCallback(); }, null, 1000, Timeout.Infinite);
                }  
                else
                {
                    // On HDCP or process failures, a single delayed reacquire attempt is queued
                    // before the stop is reported.
                    if (res == ShouldStopMessage.Stop_HDCPFailed || res == ShouldStopMessage.Stop_ScreenCapDetected)
                    {
                        // HDCP and checking for forbidden Processes is causing problems with monitorChange
                        // => check if we can still reacquire even though we are not save
                        this.TryReaquireProtection();
                    }

                    if (ProtectionStoppedEvent != null)
                    {
                        // trigger Event
                        ProtectionStoppedEvent(res);
						// After receiving Event this.protectionTimer is disposed, so that we will not receive another ProtectionStoppedEvent.

					}

                }
                
                // The return value is always false.
                return false;
            }
        }

        // ProtectionStopped Event was triggered
        void ProtectionFailed(ShouldStopMessage reason)
        {
            lock (this.intern)
            {
                // The check only acts while protection is enabled. StopProtection clears the flag
                // before it raises this event, so that path never shows a message.
                if(this.protectionEnabled == true)
                {
                    // Try to stop Protection if not already done
                    this.StopProtection();

                    // Show Message
                    if (reason == ShouldStopMessage.Stop_ScreenCapDetected ||
                        reason == ShouldStopMessage.Stop_HDCPFailed ||
                        reason == ShouldStopMessage.Stop_RunningInVM) {
                        ShowProblemProtectionFailed(reason);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// The default reacquire delay is 5000 ms.
        /// </summary>
        private void TryReaquireProtection()
        {
            this.TryReaquireProtection(5000);
        }

        private void TryReaquireProtection(int timeMS)
        {
            // At most one reactivation is pending at a time; further requests are dropped until
            // the callback clears the field.
            if (this.reactivationTimer == null)
            {
                // then try again later
                this.reactivationTimer = new System.Threading.Timer((o) => { this.timerReactivationCallback(); }, null, timeMS, Timeout.Infinite);
            }
        }

        private void timerReactivationCallback()
        {
            // The field is cleared before the query runs, so the query itself can schedule another
            // attempt.
            this.reactivationTimer = null;
            QueryContentNeedsProtection();
        }


        // Checks if it is save to continue Content Protection
        // or if something has to be changed
        public ShouldStopMessage IsSave()
        {
            // A monitor change does not return early. Later failures override it, so the
            // precedence is HDCP, then processes, then VM, then monitor change.
            ShouldStopMessage result = ShouldStopMessage.DontStop;
            if (MonitorChanged())
            {
                result = ShouldStopMessage.Stop_MonitorChanged;
            }
            // Check if device is hdcp
            if (!DeviceIsSave())
            {
                return ShouldStopMessage.Stop_HDCPFailed;
            }

            // Check if there are forbidden running Processes
            if (!ProcessesAreSafe())
            {
                return ShouldStopMessage.Stop_ScreenCapDetected;
            }
            
            if (!NoVirtualMachine())
            {
                return ShouldStopMessage.Stop_RunningInVM;
            }
            return result;
        }

        /// <summary>
        /// This always reports that no VM is present, so Stop_RunningInVM is never returned from
        /// IsSave.
        /// </summary>
        private bool NoVirtualMachine()
        {
            return true;
        }
        // returns false if processes are running that may capture content
        private bool ProcessesAreSafe()
        {
            return CheckNoForbiddenProcessIsRunning();


        }

        // if AVManager detected that current monitor does not capture HDCP protected content
        // this function returns true
        private bool DeviceIsSave()
        {
            return this.currentlyProtected;
        }

        // if the monitor has changed
        // this function returns true
        private bool MonitorChanged()
        {
            return this.monitorHasChanged;
        }

        public bool CheckNoForbiddenProcessIsRunning()
        {
            // Each call enumerates every process once per forbidden name. With the three names
            // below, that is three full scans.
            return !AtleastOnProcessIsRunning(ContentProtector.ContentProtectorConstants.getForbiddenProcessNames());
        }

        public bool AtleastOnProcessIsRunning(List<String> processNames)
        {
            foreach (string pName in processNames)
            {
                if (ProcessIsRunning(pName))
                {
                    sendToLog(string.Format("Protected running process detected: {0}", pName));
                    return true;
                }
            }

            return false;
        }

        // Check if process with given name is running
        public bool ProcessIsRunning(string processName)
        {
            Process[] processList = Process.GetProcesses();

            foreach (var process in processList)
            {
				// The name comparison is exact and case-sensitive against Process.ProcessName,
				// which has no ".exe" suffix.
				if (process.ProcessName.Equals(processName))
				{
					return true;
				}
            }

            return false;
        }

        // Called from AVManager if the status of the current Monitor changed with a function call from an outside thread
        public void StatusChanged(int status)
        {
            lock (this.statusLock)
            {
                if (status == PROTECTION_STARTED_MONITOR_CHANGED)
                {
                    // memorize that the monitor has changed
                    this.monitorHasChanged = true;

                    // After a monitor change, if protection is not currently confirmed, a retry is
                    // scheduled almost at once (5 ms) rather than after the usual 5 s.
                    if(this.currentlyProtected == false)
                    {
                        // try to activate protection for the new monitor again
                        this.TryReaquireProtection(5);
                    }
                }

                // check if still monitor has changed
                if (this.currentlyProtected == true && (
                    (status == PROTECTION_STOPPED)            ||
                    (status == PROTECTION_STOPPED_MONITOR_CHANGED)))
                {
                    this.currentlyProtected = false;
                }

            }
        }

        // Called from AVManger if the Protection has been activated
        public void ProtectionActivatedAnswer(bool success, int hMonitor)
        {
            // Only the first successful answer while disabled starts a session. Answers arriving
            // while already enabled fall through and are left for the periodic check.
            if (!this.protectionEnabled && success)
            {
                // WMP can start playing, because:
                lock (statusLock)
                {
                    // change this backgroundVariable to true
                    this.currentlyProtected = true;

                    lock (this.intern)
                    {
                        if(this.ProtectionStartedEvent != null)
                        {
                            // trigger Event
                            this.ProtectionStartedEvent();
                        }
                        // start checking, that everything is still ok
                        this.protectionTimer = new System.Threading.Timer((o) => { this.CheckProtectionTimerCallback(); }, null, 1000, Timeout.Infinite);

                        this.protectionEnabled = true; // should be save to write this flag (only resource where it is not accessed twice at the same time

                        // if we already know the monitor we can use it
                        if (this.lastReportedMonitor == hMonitor)
                        {
                            this.screen = this.oldScreen;
                        }
                        else
                        {
                            // update monitor to last reported one
                            this.lastReportedMonitor = hMonitor;
                        }
                    }
                }
            }

            // A failure while protection is not enabled is reported to the user as the display not
            // being HDCP capable.
            if (!this.protectionEnabled && !success)
            {
                this.ShowProblemProtectionFailed(ShouldStopMessage.Stop_NotHDCPCapable);
            }
            // else:
            // We have a running Protection and a successfull now (somewhere else), this means that Copyrighted Content is now able to play.
            // But this should be checked by the CheckProtectionThread
        }

        // Called from AVManger if the Protection has been deactivated
        public void ProtectionDeactivatedAnswer(bool success, int hMonitor)
        {
            // A deactivation is handled only while the enabled flag is already false; otherwise it
            // is ignored.
            if (!this.protectionEnabled && success)
            {
                lock (statusLock)
                {
                    // change this background variable to false
                    this.currentlyProtected = false;

                    lock (this.intern)
                    {
                        this.protectionEnabled = false;
                        this.TryReaquireProtection();
                    }
                }
            }
            // else it should have been someone else who stopped the protection => ignore this
        }
        
        // Overwrite functions as needed:

        // ------------------------ sendToLog -------------
        // send a text to a log file
		public virtual void sendToLog(string text)
		{
		}

       // ---------------------- StopContentCapturingStreaming -----
       public virtual void StopContentCapturingStreaming()
		{
		}

       // ---------------------- QueryContentNeedsProtection-----------
       public virtual void QueryContentNeedsProtection()
       {
       }


        // ---------------------- ShowProblemProtectionFailed ----------
        public virtual void ShowProblemProtectionFailed(ShouldStopMessage problem)
        {
        }

        /// <summary>
        /// DontStop must stay 0, because IsSave starts from it and treats it as the "keep going"
        /// result.
        /// </summary>
        public enum ShouldStopMessage
        {
            DontStop = 0,
            Stop_UserRequest = 1,
            Stop_RunningInVM = 2,
            Stop_ScreenCapDetected = 3,
            Stop_HDCPFailed = 4,
            Stop_NotHDCPCapable = 5,
            Stop_MonitorChanged = 6,
            Stop_Unknown = 7
        }

        public virtual void RegisterForMonitorChange()
        {
            // overwrite in child functions to call appropriate register/unregister functions
        }

        public virtual void UnRegisterForMonitorChange()
        {
            // overwrite in child functions to call appropriate register/unregister functions
        }

        ////// INNER CLASSES  ///////////
        public class ContentProtectorConstants
        {
            // Forbidden Applications
            private static string SNIPPINGTOOL_PROCESSNAME = "SnippingTool";
            private static string CYBERLink_PROCESSNAME = "cyberlink.powerdirector12";
            private static string SOFTWARE3D_PROCESSNAME = "3dsmax";
            public static List<String> getForbiddenProcessNames()
            {
                // A new list is built on every call, so callers may change it freely.
                return new List<string> { SNIPPINGTOOL_PROCESSNAME, CYBERLink_PROCESSNAME, SOFTWARE3D_PROCESSNAME };
            }
        }

        /// <summary>
        /// Capturing is allowed exactly when the protection session is not enabled.
        /// </summary>
        public bool CapturingAllowed {
			get {
				return protectionEnabled != true;
				// when protection is active ("enabled") return false (capturing is NOT allowed)
			}
		}
	}
}
