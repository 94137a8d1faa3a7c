/*
 * Shared state of the library's background work (ProgramMonitor's watch loops): one cancellation
 * source they all observe. Dispose, called by the host on close, cancels that work; a later use
 * starts with a fresh source.
 */
using System.Threading;

namespace ZenreVex.Core
{
    public static class AsynchUtils
    {
        private static readonly object lockobj = new object();
        private static CancellationTokenSource cancellation;

        internal static CancellationToken Token
        {
            get
            {
                lock (lockobj)
                {
                    cancellation ??= new CancellationTokenSource();
                    return cancellation.Token;
                }
            }
        }

        public static void Dispose()
        {
            lock (lockobj)
            {
                if (cancellation != null)
                {
                    cancellation.Cancel();
                    cancellation.Dispose();
                    cancellation = null;
                }
            }
        }
    }
}
