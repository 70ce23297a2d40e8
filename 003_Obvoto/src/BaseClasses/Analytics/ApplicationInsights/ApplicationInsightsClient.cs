/*
 * Wraps one Application Insights TelemetryClient: Init gathers a user id, mainboard and OS details
 * and builds the client with them in its context, the Track and custom-property methods send or
 * tag data through it, and Release flushes and drops it. mLock guards the client and the last page
 * view. mIsTrackingEnabled and the process-wide TelemetryConfiguration.Active switch are written
 * by both Init and UpdateIsTrackingEnabled. Sending and tagging do nothing until Init completes
 * and after Release.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

using Obvoto.BaseClasses;
using static Obvoto.BaseClasses.SystemInfo;

namespace BaseClasses.Analytics.ApplicationInsights
{
    public class ApplicationInsightsClient
    {
        private readonly string mInstrumentationKey;

        #region TelemetryClient helpers

        /// <summary>
        /// Null until Init gets past its OS lookups, and null again after Release; every tracking
        /// method tests it under mLock.
        /// </summary>
        private TelemetryClient mAppInsightTelemetry = null;
        /// <summary>
        /// Kept so that the next page view can be skipped when its name repeats, and can take its
        /// Duration from this Timestamp.
        /// </summary>
        private PageViewTelemetry mLastAppInsightForPageViewTime = null;

        private readonly object mLock = new object();

        public bool IsInitialized => mAppInsightTelemetry != null;
        #endregion

        public ApplicationInsightsClient(string inInstrumentationKey)
        {
            mInstrumentationKey = inInstrumentationKey;
        }
        /// <summary>
        /// A second call builds a fresh client with a new session id, and custom properties added
        /// to the old client are not carried over.
        /// </summary>
        public void Init(string clientName, SystemDescription inSystemDesc, bool isTrackingEnabled, string roleName = "4K Capture Utility")
        {
            // Evaluated before the call that passes true; a null result here is what marks the
            // session as the first.
            bool firstLaunch = GetUniqueId(clientName, false) == null;
            string uniqueID = GetUniqueId(clientName, true);
            DateTime creationDate = GetUniqueIdCreationTime(clientName);

            string deviceModel = Utils.itemValueNotSet,
                deviceType = Utils.itemValueNotSet;

            if (inSystemDesc != null)
            {
                // Only the first word of the manufacturer is kept: "Foo Bar Inc." with model "Z1"
                // gives the device model "Foo-Z1" and the device type "<PCSystemType>-Foo".
                var mainboardManufacturer = inSystemDesc.MainboardManufacturer.Split(' ')[0];
                deviceModel = mainboardManufacturer + "-" + inSystemDesc.MainboardModel;

                deviceType = inSystemDesc.PCSystemType + "-" + mainboardManufacturer;
            }


            string osName = Utils.itemValueNotSet;
            string osFamily = Utils.itemValueNotSet;
            try
            {
                // "Microsoft Windows 10 Pro" becomes "Microsoft Windows 10", which GetOSFamily
                // maps to "Windows 10".
                string truncatedName = GetOSVersion(false).Replace(" Pro", "");

                osName = Utils.GetOS(truncatedName);
                osFamily = Utils.GetOSFamily(truncatedName);

                // These lookups are inside the try, so a throw from them also ends Init through
                // the catch.
                var resultVersion = GetOSVersionNumber();
                var resultArch = GetOSArchitecture();
            }
            catch
            {
                // Leaves the client null and leaves the tracking flag and global settings
                // untouched, so IsInitialized stays false and later tracking calls do nothing.
                return;
            }

            mIsTrackingEnabled = isTrackingEnabled;
            // TelemetryConfiguration.Active is process-wide, and the parameterless TelemetryClient
            // below binds to it, so these settings reach every client that uses the default
            // configuration.
            TelemetryConfiguration.Active.InstrumentationKey = mInstrumentationKey;
            TelemetryConfiguration.Active.DisableTelemetry = !isTrackingEnabled;

            lock (mLock)
            {
                mAppInsightTelemetry = new TelemetryClient();
                mAppInsightTelemetry.InstrumentationKey = mInstrumentationKey;

                mAppInsightTelemetry.Context.User.Id = uniqueID;
                mAppInsightTelemetry.Context.Component.Version = Common.FileVersion?.ProductVersion;

                mAppInsightTelemetry.Context.Device.Id = "Device-Id" + uniqueID;
                mAppInsightTelemetry.Context.Device.Type = deviceType;
                mAppInsightTelemetry.Context.Device.Model = deviceModel;
                mAppInsightTelemetry.Context.Device.OemName = "None";

                mAppInsightTelemetry.Context.Device.OemName = clientName;
                mAppInsightTelemetry.Context.Device.OperatingSystem = osFamily;

                mAppInsightTelemetry.Context.User.Id = uniqueID;
                mAppInsightTelemetry.Context.User.UserAgent = clientName;
                // The file-time suffix gives each Init a distinct session id for the same user.
                mAppInsightTelemetry.Context.Session.Id = "Session-Id" + uniqueID + "-" + DateTime.Now.ToFileTime().ToString();
                mAppInsightTelemetry.Context.Session.IsFirst = firstLaunch;

                mAppInsightTelemetry.Context.Cloud.RoleName = roleName;
            }
        }
        public void Release()
        {
            lock (mLock)
            {
                var telemetry = mAppInsightTelemetry;
                if (telemetry != null)
                {
                    // When telemetry is disabled globally, Release skips both the flush and the
                    // wait.
                    if (!TelemetryConfiguration.Active.DisableTelemetry)
                    {
                        mAppInsightTelemetry.Flush();
                        // Flush hands queued items to the channel. The one-second pause, taken
                        // while mLock is held, gives the send time to finish before the client is
                        // dropped.
                        System.Threading.Thread.Sleep(1000);
                    }
                    mAppInsightTelemetry = null;
                }
            }
        }

        #region Utils
        /// <summary>
        /// Returns the downloaded text with newlines removed, or an empty string on any failure,
        /// including a timeout.
        /// </summary>
        public static string GetPublicIp(int timeoutMsec)
        {
            try
            {
                var n = new WebClientTimeOut() { TimeOut = timeoutMsec };
                string result = n.DownloadString("http://ipinfo.io/ip");
                string currIPAddress = result.Replace("\n", "");

                return currIPAddress;
            }
            catch { };
            return "";
        }
        #endregion


        #region interface implementation
        /// <summary>
        /// Add throws when the key already exists, so a repeated key needs SetCustomProperty.
        /// Context properties go out with every item this client sends.
        /// </summary>
        public void AddCustomProperty(string inKey, string inValue)
        {
            lock (mLock)
            {
                if (mAppInsightTelemetry != null)
                {
                    mAppInsightTelemetry.Context.Properties.Add(inKey, inValue);
                }
            }
        }

        public void SetCustomProperty(string inKey, string inValue)
        {
            lock (mLock)
            {
                if (mAppInsightTelemetry != null)
                {
                    if (mAppInsightTelemetry.Context.Properties.ContainsKey(inKey))
                    {
                        mAppInsightTelemetry.Context.Properties[inKey] = inValue;
                    }
                    else
                    {
                        mAppInsightTelemetry.Context.Properties.Add(inKey, inValue);
                    }
                }
            }
        }

        /// <summary>
        /// Duration is the gap since the previous sent view: "A" at t=0s followed by "B" at t=5s
        /// gives B a Duration of 5 seconds. The first view has no Duration, and a repeat of the
        /// last name is not sent.
        /// </summary>
        public void TrackPageView(string page)
        {
            if (!mIsTrackingEnabled)
            {
                return;
            }

            PageViewTelemetry lastPageView = mLastAppInsightForPageViewTime;
            // The body always exits on its first pass, so the loop acts as a single check.
            while (lastPageView != null)
            {
                // Not interested into consecutive TrackPageView() calls with the same arguments
                if (mLastAppInsightForPageViewTime.Name == page)
                {
                    return;
                }
                break;
            }
            lock (mLock)
            {
                if (mAppInsightTelemetry != null)
                {
                    PageViewTelemetry newPageView = new PageViewTelemetry(page);
                    newPageView.Timestamp = DateTimeOffset.Now;
                    if (mLastAppInsightForPageViewTime != null)
                    {
                        newPageView.Duration = newPageView.Timestamp - mLastAppInsightForPageViewTime.Timestamp;
                    }
                    mLastAppInsightForPageViewTime = newPageView;
                    mAppInsightTelemetry.TrackPageView(newPageView);
                }
            }
        }

        public void TrackEvent(string eventName, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null)
        {

            if (!mIsTrackingEnabled)
            {
                return;
            }

            lock (mLock)
            {
                if (mAppInsightTelemetry != null)
                {
                    mAppInsightTelemetry.TrackEvent(eventName, properties, metrics);
                }
            }
        }

        public void TrackException(Exception ex)
        {
            if (!mIsTrackingEnabled)
            {
                return;
            }

            lock (mLock)
            {
                if (mAppInsightTelemetry != null)
                {
                    mAppInsightTelemetry.TrackException(ex);
                }
            }
        }
        #endregion

        /// <summary>
        /// Starts true, so before Init the tracking methods pass this check and stop only at the
        /// null client.
        /// </summary>
        private bool mIsTrackingEnabled = true;

        /// <summary>
        /// Changes only the flag and the global switch, outside mLock; it neither creates nor
        /// releases the client.
        /// </summary>
        public void UpdateIsTrackingEnabled(bool isTrackingEnabled)
        {
            mIsTrackingEnabled = isTrackingEnabled;
            TelemetryConfiguration.Active.DisableTelemetry = !isTrackingEnabled;
        }
    }
}
