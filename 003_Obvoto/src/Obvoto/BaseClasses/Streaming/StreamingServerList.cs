/*
 * A list of streaming servers that measures each one's connect time in throttled rounds. A timer
 * tick starts a round only when all 30 probe slots are free. The round walks the list, takes one
 * slot per server and runs that server's probe on a BackgroundWorker. The worker reports its
 * result through StreamingServer.GotResponse and then returns its slot. As a result, no more than
 * 30 probes run at once, and a new round waits until every probe of the last round has returned.
 * RequestCancelation stops the timer, asks workers to cancel, and raises pendingCancelation for
 * 100 ms. During that window, running rounds stop and new probes do not start. Clear cancels first
 * and then empties the list under responseLock, which a round also takes when it reads each entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Obvoto.BaseClasses.Streaming
{
    public class StreamingServerList : List<StreamingServer>
    {
        /// <summary>
        /// Used as the number of probe slots, so testConnectionCountdown counts free slots from 30
        /// down to 0.
        /// </summary>
        private static int TEST_CONNECTION_BURST_TIME = 30;
        /// <summary>
        /// A static counter that every constructor increments, giving each list the next id
        /// starting at 1.
        /// </summary>
        private static int TEST_CONNECTION_BURST_ID_CHARCOUNT = 0;

        /// <summary>
        /// These are the workers to cancel in RequestCancelation. Each one removes itself from the
        /// list when it completes.
        /// </summary>
        private List<System.ComponentModel.BackgroundWorker> backgroundWorkers = new List<System.ComponentModel.BackgroundWorker>();

        private object backgroundWorkerLock = new object();
        private object responseLock = new object();

        private int testConnectionCountdown = StreamingServerList.TEST_CONNECTION_BURST_TIME;

        /// <summary>
        /// True while a round walks the list. It stops a second tick from starting an overlapping
        /// round.
        /// </summary>
        private bool timerCallbackRunning = false;

        private object startTestLock = new object();

        private int streamingServerListId;

        /// <summary>
        /// True only during RequestCancelation's 100 ms window. It is read without a lock by the
        /// round loop and by worker startup.
        /// </summary>
        private bool pendingCancelation = false;

        private System.Threading.Timer timer = null;

        public StreamingServerList()
        {
            TEST_CONNECTION_BURST_ID_CHARCOUNT++;
            this.streamingServerListId = TEST_CONNECTION_BURST_ID_CHARCOUNT;
        }

        public StreamingServerList(List<StreamingServer> list)
            : base(list)
        {
            TEST_CONNECTION_BURST_ID_CHARCOUNT++;
            this.streamingServerListId = TEST_CONNECTION_BURST_ID_CHARCOUNT;
        }

        public void StartTestConnectionsPerodicly(long intervalMs)
        {
            // cancel old timer
            this.StopPerodicalTestConnections();

            // The first round starts at once, then one is tried every intervalMs. A tick is
            // skipped while slots are still out.
            this.timer = new System.Threading.Timer(this.TimerCallback, null, 0, intervalMs);
        }

        public void StartTestConnectionsOnce()
        {
            // cancel old timer
            this.StopPerodicalTestConnections();

            // A period of Timeout.Infinite makes the timer fire once only.
            this.timer = new System.Threading.Timer(this.TimerCallback, null, 0, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// This does nothing when no timer exists, so probes from a finished one-shot round are
        /// left alone. It holds startTestLock for the whole cancellation, including the 100 ms
        /// sleep, so probes returning slots during that time wait for it.
        /// </summary>
        public void StopPerodicalTestConnections()
        {
            if (this.timer != null)
            {
                lock (this.startTestLock)
                {
                    this.RequestCancelation();
                }
            }
        }

        /// <summary>
        /// Can be called directly, as Clear does, whether or not a timer exists.
        /// </summary>
        public void RequestCancelation()
        {
            this.pendingCancelation = true;

            if (this.timer != null)
            {
                this.timer.Dispose();
                this.timer = null;
            }

            lock (this.backgroundWorkerLock)
            {
                foreach (System.ComponentModel.BackgroundWorker backgroundWorker in this.backgroundWorkers)
                {
                    if (backgroundWorker.WorkerSupportsCancellation)
                    {
                        backgroundWorker.CancelAsync();
                    }
                }
            }

            // The sleep is longer than the round's 50 ms poll, so a round waiting for a slot sees
            // the flag before it is cleared for later starts.
            Thread.Sleep(100);

            this.pendingCancelation = false;
        }

        private void TimerCallback(Object state)
        {
            bool slotsReturned;
            lock (this.startTestLock)
            {
                // A new round starts only after every probe from the previous round has returned
                // its slot. The round runs outside the lock, so that finished probes can return theirs.
                slotsReturned = this.testConnectionCountdown >= StreamingServerList.TEST_CONNECTION_BURST_TIME;
            }
            if (slotsReturned)
            {
                this.TestConnections();
            }
        }

        private void TestConnections()
        {
            lock (this.startTestLock)
            {
                // A round starts only when no round is running and all 30 slots are back, which
                // covers a direct call that bypasses TimerCallback.
                if (this.timerCallbackRunning || this.testConnectionCountdown != StreamingServerList.TEST_CONNECTION_BURST_TIME)
                {
                    // don't start TestConnection again until last one's completed onece
                    return;
                }

                if (this.pendingCancelation)
                {
                    return;
                }

                this.timerCallbackRunning = true;
            }

            for (int i = 0; i < this.Count; i++)
            {
                // send a probe
                StreamingServer server = null;

                // The entry is read under responseLock with the bounds checked again, because
                // Clear can empty the list while the round runs.
                lock (responseLock)
                {
                    if (i < this.Count)
                    {
                        server = this[i];
                    }
                }

                bool testThisServer = false;

                // Each server gets up to 100 polls, 50 ms apart, to take a slot (about 5 s). If
                // none frees up, that server is skipped this round. For example, with 40 servers,
                // the first 30 take slots 50 ms apart, and server 31 waits until a probe returns
                // one.
                for (int j = 0; j < 100; j++)
                {
                    if (this.pendingCancelation)
                    {
                        this.timerCallbackRunning = false;
                        return;
                    }

                    // The sleep comes before the check, so a round over n servers takes at least n
                    // times 50 ms.
                    Thread.Sleep(50);

                    lock (this.startTestLock)
                    {
                        if (this.testConnectionCountdown > 0 && !this.pendingCancelation)
                        {
                            testConnectionCountdown--;
                            testThisServer = true;
                            break;
                        }
                    }
                }

                // A taken slot is handed on even when a cancellation came meanwhile, as the probe
                // then gives it back.
                if (testThisServer)
                {
                    TestForResponseTimeMs(server);
                }
            }

            lock (this.startTestLock)
            {
                this.timerCallbackRunning = false;
            }
        }

        /// <summary>
        /// Runs the probe on a BackgroundWorker. A worker that runs gives its slot back after the
        /// probe, whether it succeeded or threw; a probe that is not started gives it back at once.
        /// </summary>
        private void TestForResponseTimeMs(StreamingServer server)
        {
            var backgroundWorker = new System.ComponentModel.BackgroundWorker();
            backgroundWorker.DoWork += (sender, e) =>
                {
                    long responseMs = -1;
                    try
                    {
                        // The URL must include a scheme, because new Uri throws on a bare host
                        // name. The exception is logged, GotResponse is not called and the server
                        // keeps its old status.
                        Uri uri = new Uri(server.url_template);
                        IPHostEntry hostEntry = Dns.GetHostEntry(uri.Host);

                        ManualResetEvent resetEvent = new ManualResetEvent(false);

                        TcpClient client = new TcpClient();

                        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
                        stopwatch.Start();
                        IAsyncResult asyncResult = client.BeginConnect(hostEntry.AddressList[0], 1935, null, resetEvent);
                        bool success = false;
                        // If cancellation is already pending, the wait is skipped and -1 is
                        // reported.
                        if (!backgroundWorker.CancellationPending)
                        {
                            success = asyncResult.AsyncWaitHandle.WaitOne(1500);
                        }
                        stopwatch.Stop();
                        if (success)
                        {
                            // A refused connection also completes; only EndConnect tells them apart.
                            try
                            {
                                client.EndConnect(asyncResult);
                            }
                            catch (SocketException)
                            {
                                success = false;
                            }
                        }

                        client.Close();

                        // A cancellation that arrives during the wait also discards the time
                        // measured.
                        if (!backgroundWorker.CancellationPending && success)
                        {
                            responseMs = stopwatch.ElapsedMilliseconds;
                        }

                        // Timeouts and refusals report -1, so the server is rated Unknown.
                        server.GotResponse(responseMs);
                    }

                    catch (Exception ex)
                    {
                        Log.Instance.TraceLine(TraceLevel.Error, "Exception: " + ex.Message);
                    }

                    // The slot is returned after the try/catch, so it comes back even when the
                    // probe threw.
                    lock (this.startTestLock)
                    {
                        this.testConnectionCountdown = this.testConnectionCountdown + 1;
                    }
                };

            backgroundWorker.RunWorkerCompleted += (sender, e) =>
                {
                    lock (this.backgroundWorkerLock)
                    {
                        this.backgroundWorkers.Remove(backgroundWorker);
                    }
                };

            bool started = false;
            lock (this.backgroundWorkerLock)
            {
                // RequestCancelation sets its flag before taking backgroundWorkerLock. A worker is
                // therefore either added before that method's cancel sweep or not started at all.
                if (!this.pendingCancelation)
                {
                    this.backgroundWorkers.Add(backgroundWorker);
                    backgroundWorker.RunWorkerAsync();
                    started = true;
                }
            }

            if (!started)
            {
                lock (this.startTestLock)
                {
                    this.testConnectionCountdown = this.testConnectionCountdown + 1;
                }
            }
        }

        /// <summary>
        /// Because this method is declared with new, it hides List.Clear only for callers that hold
        /// a StreamingServerList reference. A call through List&lt;StreamingServer&gt; bypasses the
        /// cancellation.
        /// </summary>
        new public void Clear()
        {
            this.RequestCancelation();

            while (true)
            {
                lock (this.responseLock)
                {
                    base.Clear();
                    break;
                }
            }
        }
    }
}
