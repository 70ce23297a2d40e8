using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ControlCenter.Helper.Discovery;

namespace ControlCenter.Helper.Communication
{
    /// <summary>
    /// Stands in for push notifications on transports that have none: runs every registered poll,
    /// one after the other, then waits for the interval of the current Frequency. Full uses the
    /// setting Application_DevicePollingMs, Reduced three times and Background fifteen times that.
    /// A change of the Frequency takes effect at once.
    /// </summary>
    public sealed class PollingNotificationManager : IDisposable
    {
        private readonly ICommunicationConfig _config;
        private readonly string _name;
        private readonly ConcurrentDictionary<RegistrationToken, Func<Task>> _polls = new ConcurrentDictionary<RegistrationToken, Func<Task>>();
        private readonly CancellationTokenSource _disposed = new CancellationTokenSource();
        private CancellationTokenSource _wait = new CancellationTokenSource();
        private Task _loop;

        public PollingNotificationManager(ICommunicationConfig config, string name)
        {
            _config = config;
            _name = name;
            _config.FrequencyChanged += OnFrequencyChanged;
        }

        public TimeSpan Interval
        {
            get
            {
                int fullMs = App.AppSettings?.Settings != null ? App.AppSettings.Application_DevicePollingMs : 1000;
                return TimeSpan.FromMilliseconds(_config.Frequency switch
                {
                    Frequency.Reduced => 3 * fullMs,
                    Frequency.Background => 15 * fullMs,
                    _ => fullMs,
                });
            }
        }

        public RegistrationToken Register(Func<Task> poll)
        {
            var token = new RegistrationToken();
            _polls[token] = poll;
            lock (_polls)
            {
                _loop ??= Task.Run(RunAsync);
            }
            return token;
        }

        public void Unregister(RegistrationToken token)
        {
            if (token != null)
            {
                _polls.TryRemove(token, out _);
            }
        }

        private async Task RunAsync()
        {
            while (!_disposed.IsCancellationRequested)
            {
                foreach (var entry in _polls.OrderBy(p => p.Key.Id).ToList())
                {
                    if (_disposed.IsCancellationRequested || !_polls.ContainsKey(entry.Key))
                    {
                        continue;
                    }

                    try
                    {
                        await entry.Value();
                    }
                    catch (Exception e)
                    {
                        App.TraceLine(TraceLevel.Warning, $"[{_name} polling] {e.Message}");
                    }
                }

                try
                {
                    await Task.Delay(Interval, _wait.Token);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private void OnFrequencyChanged(object sender, Frequency frequency)
        {
            // Ends the current wait, so that the next round follows the new interval.
            var wait = Interlocked.Exchange(ref _wait, new CancellationTokenSource());
            wait.Cancel();
        }

        public void Dispose()
        {
            _config.FrequencyChanged -= OnFrequencyChanged;
            _polls.Clear();
            _disposed.Cancel();
            _wait.Cancel();
        }
    }
}
