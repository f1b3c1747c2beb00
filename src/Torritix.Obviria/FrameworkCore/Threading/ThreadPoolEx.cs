using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    /// <summary>
    /// Helpers for the thread pool.
    /// </summary>
    public static class ThreadPoolEx
    {
        /// <summary>
        /// Returns an awaitable that continues the awaiting method on a thread-pool thread.
        /// </summary>
        /// <returns>The awaitable.</returns>
        public static ThreadPoolAwaitable Yield()
        {
            return default(ThreadPoolAwaitable);
        }

        /// <summary>
        /// An awaitable that always continues on the thread pool.
        /// </summary>
        public struct ThreadPoolAwaitable : ICriticalNotifyCompletion
        {
            /// <summary>Gets the awaiter.</summary>
            /// <returns>The awaiter.</returns>
            public ThreadPoolAwaitable GetAwaiter() => this;

            /// <summary>Gets false: the continuation always goes to the thread pool.</summary>
            public bool IsCompleted => false;

            /// <summary>Ends the await.</summary>
            public void GetResult()
            {
            }

            /// <inheritdoc />
            public void OnCompleted(Action continuation)
            {
                ThreadPool.QueueUserWorkItem(state => ((Action)state)(), continuation);
            }

            /// <inheritdoc />
            public void UnsafeOnCompleted(Action continuation)
            {
                ThreadPool.UnsafeQueueUserWorkItem(state => ((Action)state)(), continuation);
            }
        }
    }
}
