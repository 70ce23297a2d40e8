/*
 * Wraps an AsyncMutex hold in a disposable scope: LockAsync awaits the mutex, then returns a guard
 * whose Dispose releases it, for use in a using block.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ControlCenter.Helper
{
    public sealed class LockGuard : System.IDisposable
    {
        private readonly AsyncMutex _asyncMutex;

        public static async Task<LockGuard> LockAsync(AsyncMutex asyncMutex, CancellationToken cancellationToken = default)
        {
            // If the token cancels the wait, it throws and no guard is built, so nothing is
            // released.
            await asyncMutex.WaitAsync(cancellationToken);

            return new LockGuard(asyncMutex);
        }

        private LockGuard(AsyncMutex asyncMutex)
        {
            _asyncMutex = asyncMutex;
        }

        public void Dispose()
        {
            _asyncMutex.Release();
        }
    }
}
