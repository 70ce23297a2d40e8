/*
 * Runs one upload on a background thread and chains uploads into a parent-child pipeline. A caller
 * passes settings through SetUploadSettings or ProcessFile, which store a deep copy. UploadFile
 * then marks the manager Uploading, arms the watchdog timer and starts UploadThread, which a
 * derived class overrides and which reports through OnSetProgress and OnFinished. OnFinished sets
 * the final status; on success it hands this manager's UploadUrl to the attached child and starts
 * it, and on error it cancels the child. Progress reports and the timer share the isUploading
 * flag, so the watchdog can cancel an upload that stops reporting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Obvoto.BaseClasses.Signature;
using Obvoto.BaseClasses.Localization;
using System.Threading;

namespace Obvoto.BaseClasses.Upload
{
    public class UploadManager
    {
        #region member

        /// <summary>
        /// Cancellation request flag; CancelUpload sets it even while an upload is running, a path
        /// on which CancelUpload itself raises no finished event.
        /// </summary>
        protected bool cancelUpload;
        /// <summary>
        /// Cleared together with cancelUpload each time UploadFile starts a new run.
        /// </summary>
        protected bool finishCalled;

        protected int providerId;

        protected string uploadUrl;
        protected string videoId;

        protected long clipId;
        /// <summary>
        /// A new value for each instance; AttachManager copies it into the child's parentGuid
        /// through the ParentManager setter.
        /// </summary>
        protected Guid uploadGuid;
        protected Guid parentGuid;

        protected UploadStatus uploadStatus = UploadStatus.None;

        protected int progress;
        protected long position;
        protected long completeSize;

        UploadSettings uploadSettings;
        /// <summary>
        /// Becomes true only after SetUploadSettings has stored a deep copy; UploadFile refuses to
        /// start until then.
        /// </summary>
        protected bool hasUploadSettingsCopy = false;

        protected String statusMessage;

        protected LocalizationManager loc = new LocalizationManager(true);

        private UploadManager parentManager;
        /// <summary>
        /// The single downstream manager: it is started after this one succeeds or converts, and
        /// cancelled when this one fails or is cancelled.
        /// </summary>
        private UploadManager childManager;

        bool isSelectedUpload;
        bool isSplitpoint;

        protected bool isSubProcess = false;
        protected bool showProgress = true;
        /// <summary>
        /// Watchdog timer; its Interval is in milliseconds and the constructor sets it to 60000,
        /// which is one minute.
        /// </summary>
        protected System.Timers.Timer timerTimeout;

        /// <summary>
        /// Heartbeat flag: OnSetProgress sets it and each timer tick clears it, so a tick that
        /// finds it false has seen no progress since the previous tick.
        /// </summary>
        protected bool isUploading;
        /// <summary>
        /// The watchdog tick acts only while this is true.
        /// </summary>
        protected bool isPending;
        protected bool watchdogEnabled = true;

        #endregion
        #region Events
        private UploadEventHandler m_UploadProgressHandler;
        /// <summary>
        /// Raised from OnSetProgress with the percentage, on whichever thread reports the progress.
        /// </summary>
        public event UploadEventHandler UploadProgressHandler
        {
            add
            {
                UploadEventHandler eventHandler = this.m_UploadProgressHandler;
                UploadEventHandler a;
                // Lock-free subscribe: the handler is combined against a snapshot, and the loop
                // retries if another thread replaced the delegate before CompareExchange, so no
                // concurrent subscription is lost.
                do
                {
                    a = eventHandler;
                    UploadEventHandler value2 = (UploadEventHandler)System.Delegate.Combine(a, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<UploadEventHandler>(ref this.m_UploadProgressHandler, value2, a);
                }
                while (a != eventHandler);
            }

            remove
            {
                UploadEventHandler eventHandler = this.m_UploadProgressHandler;
                UploadEventHandler a;
                // Same compare-and-swap retry, here removing the handler.
                do
                {
                    a = eventHandler;
                    UploadEventHandler value2 = (UploadEventHandler)System.Delegate.Remove(a, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<UploadEventHandler>(ref this.m_UploadProgressHandler, value2, a);
                }
                while (a != eventHandler);
            }
        }

        private UploadEventHandler m_UploadFinishedHandler;
        /// <summary>
        /// Raised at the end of OnFinished with the result and the caller's original message, not
        /// the localized default that OnFinished writes into StatusMessage.
        /// </summary>
        public event UploadEventHandler UploadFinishedHandler
        {
            add
            {
                UploadEventHandler eventHandler = this.m_UploadFinishedHandler;
                UploadEventHandler a;
                // Same compare-and-swap retry as the progress event.
                do
                {
                    a = eventHandler;
                    UploadEventHandler value2 = (UploadEventHandler)System.Delegate.Combine(a, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<UploadEventHandler>(ref this.m_UploadFinishedHandler, value2, a);
                }
                while (a != eventHandler);
            }

            remove
            {
                UploadEventHandler eventHandler = this.m_UploadFinishedHandler;
                UploadEventHandler a;
                do
                {
                    a = eventHandler;
                    UploadEventHandler value2 = (UploadEventHandler)System.Delegate.Remove(a, value);
                    eventHandler = System.Threading.Interlocked.CompareExchange<UploadEventHandler>(ref this.m_UploadFinishedHandler, value2, a);
                }
                while (a != eventHandler);
            }
        }
        #endregion

        #region Construction

        public UploadManager(int providerId)
        {
            SignatureCheck sc = new SignatureCheck();
            
            this.providerId = providerId;

            // The timer stays off until UploadFile enables it; Elapsed fires on a thread-pool
            // thread, not on the upload thread.
            timerTimeout = new System.Timers.Timer();
            timerTimeout.Enabled = false;
            timerTimeout.Interval = 60000;
            timerTimeout.Elapsed += new System.Timers.ElapsedEventHandler(timerTimeout_Tick);
            uploadGuid = Guid.NewGuid();
        }

        public virtual void Init()
        {
        }

        public virtual void Release()
        {
        }

        #endregion

        #region Properties

        public string UploadUrl
        {
            get { return uploadUrl; }
        }

        public int ProviderId
        {
            get { return providerId; }
        }

        public long ClipId
        {
            get { return clipId; }
            set { clipId = value; }
        }

        public string VideoId
        {
            get { return videoId; }
        }

        public Guid UploadGuid
        {
            get { return uploadGuid; }
            set { uploadGuid = value; }
        }
        
        public int Progress
        {
            get { return progress; }
        }

        public long Position
        {
            get { return position; }
        }

        public long CompleteSize
        {
            get { return completeSize; }
        }

        public UploadSettings UploadSettings
        {
            get { return uploadSettings; }
        }

        public UploadStatus UploadStatus
        {
            get { return uploadStatus; }
            set { uploadStatus = value; }
        }

        public String StatusMessage
        {
            get { return statusMessage; }
            set { statusMessage = value; }
        }

        public UploadManager ParentManager
        {
            get { return parentManager; }
            set
            {
                parentManager = value;
                // Keeps ParentGuid in step with the parent; the assigned value must be non-null
                // because its UploadGuid is read here.
                parentGuid = parentManager.UploadGuid;
            }
        }

        public UploadManager ChildManager
        {
            get { return childManager; }
            set { childManager = value; }
        }
        public Guid ParentGuid
        {
            get { return parentGuid; }
            set { parentGuid = value; }
        }

        public bool IsSubProcess
        {
            get { return isSubProcess; }
            set { isSubProcess = value; }
        }

        public bool ShowProgress
        {
            get { return showProgress; }
            set { showProgress = value; }
        }

        public bool IsCancelled
        {
            get {
                // True after CancelUpload; UploadFile resets it when a new upload starts.
                return cancelUpload;
            }
        }

        public bool IsSelectedUpload
        {
            get {
                return isSelectedUpload;
            }
            set {
                isSelectedUpload = value;
            }
        }

        public bool IsSplitpoint
        {
            get
            {
                return isSplitpoint;
            }
            set{
                isSplitpoint = value;
            }
        }

        /// <summary>
        /// The value is in milliseconds; System.Timers.Timer rejects zero or negative values with
        /// an ArgumentException.
        /// </summary>
        public double TimeOut
        {
                set {
                    timerTimeout.Interval = value;
                }

                get
                {
                    return timerTimeout.Interval;
                }
            }

        public bool WatchdogEnabled
        {
            get { return watchdogEnabled; }
            set { watchdogEnabled = value; }
        }

        #endregion

        #region methodes

        public virtual Boolean UploadFile()
        {
            // Without a stored copy there is nothing to hand to the worker thread, so the call
            // returns false without changing any state.
            if (!hasUploadSettingsCopy)
                return false;
            
            cancelUpload = false;
            finishCalled = false;

            // State is set before the thread starts, so observers and CancelUpload already see
            // Uploading when the worker begins.
            statusMessage = loc.GetString("Starting upload...");
            uploadStatus = UploadStatus.Uploading;
            // The timer runs only when the watchdog is enabled.
            timerTimeout.Enabled = watchdogEnabled;

            isSelectedUpload = true;
            Thread uploadThread = new Thread(UploadThread);
            // The thread receives the private copy, so later edits to the caller's settings object
            // do not reach it; the method returns true at once without waiting for the upload.
            uploadThread.Start(uploadSettings);

            return true;
        }

        public virtual bool ProcessFile(UploadSettings uploadSettings)
        {
            // Null settings return false and leave any previously stored copy in place.
            if (uploadSettings == null)
                return false;

            SetUploadSettings(uploadSettings);
            return UploadFile();
        }

        public virtual void SetUploadSettings(UploadSettings uploadSettings)
        {
            // Execute passes the stored settings back through here, so they are deep-copied again
            // on each run.
            this.uploadSettings = uploadSettings.DeepCopy();
			hasUploadSettingsCopy = true;
        }

        /// <summary>
        /// Runs on the thread started by UploadFile, with the copied settings as its argument; this
        /// base version does nothing, so by itself it reports no progress or result.
        /// </summary>
        protected virtual void UploadThread(object threadUploadSettings)
        {
        }

        protected virtual void OnSetProgress(int progress, long position, long completeSize)
        {
            this.progress = progress;
            this.position = position;
            this.completeSize = completeSize;
            // Marks activity for the watchdog, so the next timer tick does not treat the upload as
            // stalled.
            isUploading = true;

            if (m_UploadProgressHandler != null){
                m_UploadProgressHandler(this, new EventArgs<int>(progress));
            }
        }

        protected virtual void OnFinished(UploadStatus result, String msg)
        {
            // Progress is reset to 0 for every result, so it does not stay at 100 after a success.
            progress = 0;
            uploadStatus = result;
            this.statusMessage = msg;
            timerTimeout.Enabled = false;

            if (result == UploadStatus.Error || result == UploadStatus.ErrorDiskSpace){

                // A null message is replaced by a localized default that depends on the error
                // kind; the event below still receives the original null.
                if (statusMessage == null) {
                    if (result == UploadStatus.ErrorDiskSpace) {
                        statusMessage = loc.GetString("Not enough disk space");
                    } else {
                        statusMessage = loc.GetString("Unknown Error");
                    }
                }

                // A child here is normally Queued, so its CancelUpload calls its own OnFinished
                // with Cancelled, and the cancellation runs down the whole chain.
                if (childManager != null)
                    childManager.CancelUpload(statusMessage);
            }
            else if (result == UploadStatus.Cancelled)
            {
                if (statusMessage == null)
                    statusMessage = loc.GetString("Upload was cancelled");
            }
            else if (result == UploadStatus.Converted || result == UploadStatus.Succeeded)
            {
                // For example, when a converter finishes with Converted, a child attached through
                // AttachManager receives this UploadUrl as its url (when both values are non-null)
                // and is started through Execute. Execute deep-copies the child's settings and
                // launches its thread, all on the thread that called OnFinished and before the
                // finished event below is raised.
                if (statusMessage == null)
                    statusMessage = "";

                if (childManager != null)
                {
                        // Clears the selection on this manager; the child's UploadFile sets its
                        // own.
                        isSelectedUpload = false;
                        if(UploadUrl != null && childManager.UploadSettings != null)
                            childManager.UploadSettings.url = UploadUrl;
                    
                    childManager.Execute();
                }
            }

            if (m_UploadFinishedHandler != null)
            {
                m_UploadFinishedHandler(this, new EventArgs<UploadStatus, String>(result, msg));
            }
        }

        public virtual void CancelUpload(String reason)
        {
            // The flag is set first, before any status change.
            cancelUpload = true;

            // When nothing is uploading, the finished event is raised here straight away; while
            // the status is Uploading, this method raises no finished event and changes only the
            // flags.
            if (uploadStatus != UploadStatus.Uploading)
                OnFinished(UploadStatus.Cancelled, reason);

            // This is applied after OnFinished, so a null reason overwrites the localized default
            // that OnFinished filled in.
            uploadStatus = UploadStatus.Cancelled;
            statusMessage = reason;

            // OnFinished cancels the child only for error results, so the cancel is forwarded here
            // in every case.
            if (childManager != null)
                childManager.CancelUpload(reason);
        }

        public bool SetStatusCleared()
        {
            // Returns false and leaves the status alone while Uploading; any other status,
            // including Queued or Error, becomes Cleared.
            if (uploadStatus == UploadStatus.Uploading)
                return false;

            uploadStatus = UploadStatus.Cleared;
            return true;
        }

        /// <summary>
        /// Replaces any previous child. The child is linked back to this manager, marked Queued and
        /// given the start message, so it shows as waiting until this manager succeeds.
        /// </summary>
        public void AttachManager(UploadManager manager){
            childManager = manager;
            childManager.ParentManager = this;
            childManager.UploadStatus = UploadStatus.Queued;
            childManager.statusMessage = loc.GetString("Starting upload...");
        }

        /// <summary>
        /// Starts again with the settings already stored; it does nothing before SetUploadSettings
        /// has been called.
        /// </summary>
        public void Execute()
        {
            if (uploadSettings != null)
                ProcessFile(uploadSettings); 
        }

        /// <summary>
        /// With TimeOut at 60000, an upload that reported progress at 30 s survives the tick at 60
        /// s, which clears the flag. If no progress arrives by 120 s, that tick cancels with the
        /// localized Timeout message and stops the timer.
        /// </summary>
        private void timerTimeout_Tick(object source, System.Timers.ElapsedEventArgs e)
        {
            if (isPending)
            {
                if (!isUploading)
                {
                    this.CancelUpload(loc.GetString("Timeout"));
                    timerTimeout.Enabled = false;
                }

                isUploading = false;
            }
        }
        #endregion
    }
}
