/*
 * Gives one-at-a-time access that callers await instead of blocking a thread; each completed
 * WaitAsync must be matched by one Release.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ControlCenter.Helper
{
    public sealed class AsyncMutex : System.IDisposable
    {
        /// <summary>
        /// Maximum count is 1, so a Release without a matching wait throws.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public Task WaitAsync(CancellationToken token = default)
        {
            return _semaphore.WaitAsync(token);
        }

        public void Release()
        {
            _semaphore.Release();
        }

        public void Dispose()
        {
            _semaphore.Dispose();
        }
    }
}
