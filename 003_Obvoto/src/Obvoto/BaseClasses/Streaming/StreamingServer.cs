/*
 * Represents one streaming ingest server as an entry in an image combo box. It tracks the TCP
 * connect time to port 1935 on the server's host and rates that time as Unknown, Good, Medium or
 * Bad. A reading comes either from this class's own timer, which probes in UpdateResponseStatus,
 * or from outside through GotResponse. Both paths apply the same rule: the very first reading is
 * used as is and is not recorded. Each later successful reading joins a window of the last five,
 * and ResponseMs becomes their integer mean. StatusChanged is raised after every reading on the
 * thread that produced it, which for the timer is a thread-pool thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Obvoto.BaseClasses.UI;
using Obvoto.BaseClasses.Localization;

namespace Obvoto.BaseClasses.Streaming
{
    public class StreamingServer : IDisposable, ImageComboBoxItem
    {
        public ResponseStatus Status { get { return this.responseStatus; } }
        public long ResponseMs { get { return this.responseMs; } }

        public event EventHandler StatusChanged;

        public string Text { get { return this.name + Loc.LRM; } }

        /// <summary>
        /// With a reading, a name of 25 or more characters is cut to 25 and "…" is appended. For
        /// example, a name of exactly 25 characters gains only the ellipsis. Numbers are formatted
        /// with en-US, so "Example" at 42 ms gives "Example (42ms)" followed by Loc.LRM. Without a
        /// reading, the plain name is returned without Loc.LRM.
        /// </summary>
        public string DropDownText { 
            get 
            {
                if (responseMs >= 0)
                {
                    // Trim to 25 chars, add ellipsis if required
                    var cutName = name;
                    if (cutName.Length >= 25)
                    {
                        cutName = cutName.Substring(0, 25);
                        cutName += "…";
                    }
                    return string.Format(new CultureInfo("en-US"), "{0} ({1}ms)" + Loc.LRM, cutName, responseMs);
                }

                return name;
            }
        }

        private ResponseStatus responseStatus;
        private System.Threading.Timer responseTimer;

        public string name = "";
        public string url_template = "";

        /// <summary>
        /// -1 means no successful reading. It is also the value a failed probe leaves here.
        /// </summary>
        private long responseMs = -1;
        private bool firstConnect = true;

        /// <summary>
        /// Holds at most five readings. It is shared between the timer thread and GotResponse
        /// callers, so it is guarded by responseHistoryLock.
        /// </summary>
        private List<long> responseHistory = new List<long>();
        private object responseHistoryLock = new object();

        /// <summary>
        /// This is how many probes each timer tick runs in sequence. StopResponseTimer resets it to
        /// 1.
        /// </summary>
        private int timerRepeatCount = 1;

        public StreamingServer()
        {

        }

        public void Dispose()
        {
            this.StopResponseTimer();
        }

        public void StartResponseTimer(int intervalMs)
        {
            this.StopResponseTimer();
            
            // A dueTime of 0 fires the first probe at once, then every intervalMs.
            // StopResponseTimer has just reset the repeat count, so this overload probes once per
            // tick.
            this.responseTimer = new System.Threading.Timer(this.TimerCallback, null, 0, intervalMs);
        }

        public void StartResponseTimer(int intervalMs, int repeatCount)
        {
            this.StopResponseTimer();

            // Values outside 1 to 10 are ignored, and the count stays at the 1 set by
            // StopResponseTimer. For example, 20 gives one probe per tick.
            if (repeatCount >= 1 && repeatCount <= 10)
            {
                this.timerRepeatCount = repeatCount;
            }
            
            this.responseTimer = new System.Threading.Timer(this.TimerCallback, null, 0, intervalMs);
        }

        public void StopResponseTimer()
        {
            this.timerRepeatCount = 1;

            if (this.responseTimer != null)
            {
                // Timer.Dispose does not wait for a callback that is already running, so one last
                // UpdateResponseStatus may still finish after this call.
                this.responseTimer.Dispose();
                this.responseTimer = null;
            }
        }

        private void TimerCallback(Object state)
        {
            this.UpdateResponseStatus();
        }

        /// <summary>
        /// Each repetition runs a blocking probe of up to 1.5 s, then updates the status and raises
        /// StatusChanged.
        /// </summary>
        public void UpdateResponseStatus()
        {
            for (int i = 0; i < this.timerRepeatCount; i++)
            {
                this.responseMs = StreamingServer.GetResponseTimeMs(this.url_template);

                if (!this.firstConnect)
                {
                    // A failed probe (-1) is kept out of the history, so ResponseMs stays -1 and
                    // the status becomes Unknown even if earlier readings exist.
                    if (this.responseMs >= 0)
                    {
                        lock (this.responseHistoryLock)
                        {
                            if (this.responseHistory.Count >= 5)
                            {
                                responseHistory.RemoveAt(0);
                            }

                            responseHistory.Add(this.responseMs);

                            long totalMs = 0;
                            foreach (long ms in this.responseHistory)
                            {
                                totalMs += ms;
                            }
                            // The result is the integer mean of the window. For example, a history
                            // of 100, 120 and 140 plus a new 90 gives 450 / 4 = 112, which is
                            // rated Medium.
                            this.responseMs = totalMs / this.responseHistory.Count;
                        }
                    }
                }
                else
                {
                    this.firstConnect = false;
                }

                this.responseStatus = this.GetResponseStatus(this.responseMs);
                if (this.StatusChanged != null)
                {
                    this.StatusChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// A value containing "://" is parsed as a URI for its host; otherwise the whole string is
        /// used as the host name. The probe connects to the first resolved address on port 1935 and
        /// waits up to 1500 ms. It returns -1 for an empty value, a DNS or URI error, a timeout, or
        /// a refused connection.
        /// </summary>
        private static long GetResponseTimeMs(string url)
        {
            long responseMs = -1;

            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    string host = url;
                    if (url.Contains("://"))
                    {
                        Uri uri = new Uri(url);
                        host = uri.Host;
                    }

                    IPHostEntry hostEntry = Dns.GetHostEntry(host);

                    if (hostEntry != null && hostEntry.AddressList != null && hostEntry.AddressList.Length > 0)
                    {
                        TcpClient client = new TcpClient();
                        if (client != null)
                        {
                            Stopwatch stopwatch = new Stopwatch();
                            IAsyncResult asyncResult = client.BeginConnect(hostEntry.AddressList[0], 1935, null, null);
                            // The stopwatch starts after BeginConnect returns, so the call itself
                            // is not included in the time measured.
                            stopwatch.Start();
                            bool success = asyncResult.AsyncWaitHandle.WaitOne(1500);
                            stopwatch.Stop();
                            if (success == true)
                            {
                                try
                                {
                                    // A refused connection also signals the wait handle.
                                    // EndConnect then throws, and the -1 is kept.
                                    client.EndConnect(asyncResult);
                                    responseMs = stopwatch.ElapsedMilliseconds;
                                }
                                catch (SocketException)
                                {
                                }
                            }
                            client.Close();
                        }
                    }
                }
                catch
                {
                    
                }
            }

            return responseMs;
        }

        /// <summary>
        /// Takes a time measured elsewhere, such as by StreamingServerList, and applies the same
        /// first-reading, five-value averaging and rating as UpdateResponseStatus.
        /// </summary>
        public void GotResponse(long responseTimeMS)
        {
            this.responseMs = responseTimeMS;

            if (!this.firstConnect)
            {
                if (this.responseMs >= 0)
                {
                    lock (this.responseHistoryLock)
                    {
                        if (this.responseHistory.Count >= 5)
                        {
                            responseHistory.RemoveAt(0);
                        }

                        responseHistory.Add(this.responseMs);

                        long totalMs = 0;
                        foreach (long ms in this.responseHistory)
                        {
                            totalMs += ms;
                        }
                        this.responseMs = totalMs / this.responseHistory.Count;
                    }
                }
            }
            else
            {
                this.firstConnect = false;
            }

            this.responseStatus = this.GetResponseStatus(this.responseMs);
            if (this.StatusChanged != null)
            {
                this.StatusChanged(this, new EventArgs());
            }
        }

        public override string ToString()
        {
            // The separator entry is returned unchanged, without Loc.LRM, so it still matches
            // ImageComboBox.SEPARATOR.
            if (this.name == ImageComboBox.SEPARATOR)
                return this.name;

            return this.name + Loc.LRM;
        }

        /// <summary>
        /// The ranges are: -1 or less is Unknown, 0 to 100 is Good, 101 to 200 is Medium, and
        /// anything higher is Bad. For example, 150 ms is Medium.
        /// </summary>
        private ResponseStatus GetResponseStatus(long responseMs)
        {
            if (responseMs <= -1)
            {
                return ResponseStatus.Unknown;
            }
            else if (responseMs <= 100)
            {
                return ResponseStatus.Good;
            }
            else if (responseMs <= 200)
            {
                return ResponseStatus.Medium;
            }
            else
            {
                return ResponseStatus.Bad;
            }
        }
    }
}
