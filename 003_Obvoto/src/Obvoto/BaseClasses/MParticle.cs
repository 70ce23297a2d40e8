using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Obvoto.BaseClasses
{
    /// <summary>
    /// mParticle analytics API provider.
    /// </summary>
    public class MParticle : IDisposable
    {
        #region Constants

        /// <summary>
        /// Event names for builtin events (i.e. session_start).
        /// </summary>
        private class BuiltinEventNames
        {
            // Session
            public static readonly string SessionStart = "session_start";
            public static readonly string SessionEnd = "session_end";

            // Custom and misc. events
            public static readonly string ScreenView = "screen_view";
            public static readonly string Custom = "event";
        }

        #endregion

        #region Member variables

        private HttpClient httpClient; // Main client used to upload events
        /// <summary>
        /// Also re-armed with the Retry-After delay when the server rate-limits.
        /// </summary>
        private Timer eventsTimer; // Timer used to try sending events when the thiredhold isn't reached
        private string appName = ""; // Name of application (i.e. "Stream Controller", "Stream Deck")
        private string appPackage = ""; // Name of plugin (i.e. "com.obvoto.streamcontroller")
        /// <summary>
        /// This key must match the one used to encrypt the credentials passed to the constructor;
        /// otherwise decryption fails in the constructor.
        /// </summary>
        private readonly string encryptionKey = "ENCRYPTION_KEY_PLACEHOLDER"; // Key used to decrypt API key and secret
        private string mParticleCredentials = ""; // API key and secret
        private string mParticleApiEndpoint = "analytics.example"; // URI to which the data is sent to
        /// <summary>
        /// Also quoted as the retry delay in the warning logged when an upload throws.
        /// </summary>
        private TimeSpan eventTimeout = TimeSpan.FromSeconds(5); // Events are uploaded as HTTP POST requests; this describes the HTTP timeout
        private Guid sessionKey = Guid.Empty; // Every session gets stored as Guid
        private DateTime sessionStartTime = DateTime.MinValue; // Time the session was started at
        /// <summary>
        /// Thread-safe, because public callers and the timer callback enqueue and drain it at the
        /// same time.
        /// </summary>
        private ConcurrentQueue<MParticleEvent> eventQueue = new ConcurrentQueue<MParticleEvent>(); // Main queue of events waiting to be uploaded.
        /// <summary>
        /// At 20 queued events the batch is sent straight away; below that, the timer sends it.
        /// </summary>
        private int eventCountThreshold = 20; // If the event queue has fewer items, events will be stored to be sent at a later stage
        /// <summary>
        /// The timer starts at once (due time zero) and then fires at this interval.
        /// </summary>
        private TimeSpan eventTimeInterval = TimeSpan.FromSeconds(30); // Event timer will be executed every n seconds to upload potential deferred events

        #endregion

        #region Initialization and termination

        /// <summary>
        /// Creates an instance of the mParticle class.
        /// </summary>
        /// <param name="applicationName">Name of the application (i.e. "Stream Controller", "Stream Deck")</param>
        /// <param name="package">Name of the plugin (i.e. "com.obvoto.streamcontroller")</param>
        /// <param name="credentialsEncrypted">mParticle credentials (API key and secret), encrypted</param>
        public MParticle(string applicationName, string package, string credentialsEncrypted)
        {
            // Store the application and package names
            appName = applicationName;
            // Both names are passed into every request's application info.
            appPackage = package;

            // Decrypt and store credentials
            mParticleCredentials = Encryption.DecryptString(credentialsEncrypted, encryptionKey);

            // Create the HttpClient instance used to upload events, and set the timeout
            httpClient = new HttpClient();
            // With a 5 s timeout, a slow upload ends as a cancellation exception, which is handled
            // as a warning.
            httpClient.Timeout = eventTimeout;

            // Create the timer used to try sending events when the threshold isn't reached
            eventsTimer = new Timer(EventsTimer, null, TimeSpan.Zero, eventTimeInterval);
        }

        /// <summary>
        /// Releases the resources listed below.
        /// </summary>
        public void Dispose()
        {
            // End (ignore callbacks from!) the events timer, if it's still active.
            if (eventsTimer != null)
            {
                // After Dispose, a tick that is already running can still call into a null
                // httpClient; that ends up in the catch block as a warning.
                eventsTimer.Dispose();
                eventsTimer = null;
            }

            // Dispose the http client, if present.
            if (httpClient != null)
            {
                // Cancelling first makes in-flight uploads stop before the client is released.
                httpClient.CancelPendingRequests();
                httpClient.Dispose();
                httpClient = null;
            }

            // Clear credentials
            mParticleCredentials = "";

            // Clear session/event timer data
            sessionKey = Guid.Empty;
            sessionStartTime = DateTime.MinValue;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Async: Send an session_start event to mParticle.
        /// </summary>
        /// <param name="customAttributes">Additional event attributes.</param>
        /// <returns></returns>
        public async Task SendEventSessionStartAsync(Dictionary<string, object> customAttributes = null)
        {
            // Generate a new session key
            sessionKey = Guid.NewGuid();
            // Local time is stored, so a clock or daylight-saving change during a session changes
            // the length that is reported.
            sessionStartTime = DateTime.Now;

            // Create event data and add to queue
            MParticleEventSessionStart sessionStart = new MParticleEventSessionStart(sessionKey, customAttributes);
            // session_start always goes through the queue, so on its own it is only sent on the
            // next timer tick or once the threshold is reached.
            await CacheEventAsync(new MParticleEvent(BuiltinEventNames.SessionStart, sessionStart));
        }

        /// <summary>
        /// Async: Send an session_end event to mParticle.
        /// </summary>
        /// <returns></returns>
        public async Task SendEventSessionEndAsync()
        {
            // Verify session state
            if (sessionKey != Guid.Empty && sessionStartTime != DateTime.MaxValue)
            {
                // Calculate session length in ms and create event data
                TimeSpan sessionLength = DateTime.Now - sessionStartTime;
                // Session length in ms, e.g. 90 seconds gives 90000. The cast to ulong assumes the
                // clock has not moved backwards since the session started.
                ulong ms = (ulong)sessionLength.TotalMilliseconds;
                MParticleEventSessionEnd sessionEnd = new MParticleEventSessionEnd(sessionKey, ms);
                // session_end skips the threshold and flushes the whole queue at once, so events
                // from this session are not left waiting for the timer.
                await CacheEventAsync(new MParticleEvent(BuiltinEventNames.SessionEnd, sessionEnd), true);

                // Reset state
                sessionKey = Guid.Empty;
                // After this, screen views and custom events are dropped until a new session
                // starts.
                sessionStartTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Async: Send an screen_view event to mParticle.
        /// </summary>
        /// <param name="screenName">Name of the screen.</param>
        /// <returns></returns>
        public async Task SendEventScreenViewAsync(string screenName)
        {
            // Verify session state
            if (sessionKey != Guid.Empty)
            {
                // Create event data and add to queue
                MParticleEventScreenView screenView = new MParticleEventScreenView(sessionKey, screenName);
                await CacheEventAsync(new MParticleEvent(BuiltinEventNames.ScreenView, screenView));
            }
        }

        /// <summary>
        /// Async: Send an custom_event event to mParticle.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="customAttributes">Additional event data.</param>
        /// <returns></returns>
        public async Task SendEventCustomEventAsync(string eventName, MParticleCustomEventType eventType, Dictionary<string, object> customAttributes = null)
        {
            // Verify session state
            if (sessionKey != Guid.Empty)
            {
                // Create event data and add to queue
                MParticleEventCustomEvent customEvent = new MParticleEventCustomEvent(sessionKey, eventName, eventType, customAttributes);
                await CacheEventAsync(new MParticleEvent(BuiltinEventNames.Custom, customEvent));
            }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Stores the event using the internal cache. Depending on the number of cached events and the delay between
        /// events. the event will be sent immediately or deferred.
        /// </summary>
        /// <returns>True if the event was successfully cached/sent, false if otherwise.</returns>
        protected async Task<bool> CacheEventAsync(MParticleEvent data, bool sendImmediately = false)
        {
            // Ignore empty events
            if (data != null)
            {
                // Add the event to the main queue
                eventQueue.Enqueue(data);

                // If immediate uploads are enforced, or the event queue is big enough upload the entire queue now, while we're at it,
                // otherwise handled it by the events timer.
                if (sendImmediately || eventQueue.Count >= eventCountThreshold)
                {
                    // The count check and the send are not atomic, so callers on other threads or
                    // the timer can flush at the same moment; each send drains only what it
                    // dequeues.
                    return await SendCachedEventsAsync();
                }
                else
                {
                    // Success
                    return true;
                }
            }

            // Empty event
            return false;
        }

        /// <summary>
        /// Attempts to deliver all cached events to mParticle.
        /// </summary>
        /// <returns>Returns true if the mParticle server acknowledged the events, false if otherwise.</returns>
        protected async Task<bool> SendCachedEventsAsync()
        {
            // Verify queue
            if (eventQueue.Count > 0)
            {
                // Clear status
                bool success = false;
                // The request is declared outside the try so the finally block can dispose it even
                // when building it throws.
                HttpRequestMessage request = null;

                try
                {
                    // All events are sent as HTTP POST requests.
                    string serverUri = string.Format("https://{0}/events", mParticleApiEndpoint);
                    // The service point is shared by every request to this host in the process, so
                    // these settings also apply to other code calling the same endpoint.
                    ServicePoint servicePointX = ServicePointManager.FindServicePoint(new Uri(serverUri));
                    // Turning off Expect: 100-continue and Nagle avoids an extra round trip and
                    // send delays on each small POST.
                    servicePointX.Expect100Continue = false;
                    servicePointX.UseNagleAlgorithm = false;
                    HttpMethod method = HttpMethod.Post;
                    request = new HttpRequestMessage(method, serverUri);

                    // The API key and secret are sent as basic auth credentials
                    request.Headers.Add("ConsumerKey", "application/json");
                    // The credentials string is used as-is in the Basic header, so it must already
                    // be in the encoded form the header expects.
                    request.Headers.Add("Authorization", "Basic " + mParticleCredentials);

                    // Check if a session start event is contained in this batch
                    bool isSessionStart = false;

                    // Create the request(s)
                    List<MParticleEvent> events = new List<MParticleEvent>();
                    MParticleEvent evt;

                    // Every queued event, including ones queued while this batch is being built,
                    // goes into this one request; on a failure other than 429, or on an exception,
                    // the drained events are not queued again and are lost.
                    while (eventQueue.TryDequeue(out evt))
                    {
                        events.Add(evt);
                        // The request is flagged as a session start if any event in the batch is
                        // session_start, whatever its position in the batch.
                        isSessionStart |= evt.EventType == BuiltinEventNames.SessionStart;
                    }

                    // Serialize the sample as JSON and add it to the request
                    MParticleRequest data = new MParticleRequest(isSessionStart, appName, appPackage);
                    data.Events = events.ToArray();
                    string json = Json.Serialize(data);
                    request.Content = new StringContent(json, Encoding.UTF8, "application/json");

                    // Perform the request
                    using (var response = await httpClient.SendAsync(request))
                    {
                        success = response.IsSuccessStatusCode;

                        // Rate-Limiting: Check for 429 "Too Many Requests"
                        if(!success && response.StatusCode == (HttpStatusCode)429)
                        {
                            // Re-add events
                            foreach(var e in events)
                            {
                                // Only a 429 puts the batch back; the events go behind anything
                                // queued meanwhile, so their order in the queue is no longer the
                                // order they were raised in.
                                eventQueue.Enqueue(e);
                            }

                            // If the server specified a delay, extend the timer interval
                            if(response.Headers.RetryAfter != null && response.Headers.RetryAfter.Delta.HasValue)
                            {
                                TimeSpan retryDelay = response.Headers.RetryAfter.Delta.Value;
                                // The first retry is pushed back by the server's delay, then the
                                // timer runs every eventTimeInterval again. Only a relative
                                // Retry-After delay is honoured; an absolute date leaves the timer
                                // unchanged.
                                eventsTimer.Change(retryDelay, eventTimeInterval);
                            }
                        }
                        else if (!success)
                        {
                            // Read response body in case it contains details
                            string responseBody = await response.Content.ReadAsStringAsync();
                            ExceptionHandler.Instance.HandleWarning(new HttpRequestException(string.Format("Status {0}: {1}", (int)response.StatusCode, responseBody)), "The server rejected the usage analytics data upload. This is not a critical issue as the plugin functioned correctly.", false);
                        }
                    }

                    // Success
                    return success;
                }
                catch (Exception e)
                {
                    // Log the exception and return false, as this is not a critical issue as such
                    ExceptionHandler.Instance.HandleWarning(e, string.Format("An exception was raised while uploading usage analytics data; events will be sent again after ({0}ms). This is not a critical exception as the plugin functioned correctly.", eventTimeout.TotalMilliseconds), false);
                    // The batch was already taken off the queue, so after an exception these
                    // events are not retried.
                    return false;
                }
                finally
                {
                    // Dispose the request
                    request?.Dispose();
                }
            }

            // Nothing to do
            return true;
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Executed by a timer, checks for cached events in the background
        /// </summary>
        /// <param name="state"></param>
        private async void EventsTimer(object state)
        {
            // Because this is async void, anything thrown here is not observed by the timer;
            // SendCachedEventsAsync catches its own exceptions. Ticks can overlap when an upload
            // takes longer than the interval.
            await this.SendCachedEventsAsync();
        }

        #endregion
    }
}
