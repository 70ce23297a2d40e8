/*
 * Starts the App Center SDK with its crash and analytics services for the given app secret, first
 * setting verbose SDK logging and the country code from the current region.
 */
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Diagnostics;
using System.Globalization;

namespace Obvoto.BaseClasses
{
    // This class provides helper methods to setup and configure the App Center SDK for plugins.
    public class AppCenterHelper
    {
        public static void Start(string appSecret)
        {
            // Initialize AppCenter

            LogLevel logLevel;
            logLevel = LogLevel.Verbose;
            AppCenter.LogLevel = logLevel;
            Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Info, "AppCenter setting Log Level to: Verbose");

            try
            {
                // Because this is inside the try, a failure here skips Start and is logged rather
                // than thrown.
                AppCenter.SetCountryCode(RegionInfo.CurrentRegion.TwoLetterISORegionName);
                AppCenter.Start(appSecret,
                                 typeof(Crashes), typeof(Analytics));
            }
            catch (Exception ex)
            {
                Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Error, ex.Message);
                // Only the outer exception and one inner level are traced.
                if (ex.InnerException != null)
                {
                    Log.Instance.TraceLine(System.Diagnostics.TraceLevel.Error, ex.InnerException.Message);
                }
            }
        }
    }
}
