using System;
using System.Threading;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// An object whose lifetime ends with the release of its last reference.
    /// </summary>
    public interface IReferenceCountable
    {
        /// <summary>Adds a reference.</summary>
        /// <returns>The reference count after the call.</returns>
        int AddRef();

        /// <summary>Releases a reference; the last release ends the object's lifetime.</summary>
        /// <param name="state">What the last release hands to the owner (for example the unload reason).</param>
        /// <returns>The reference count after the call.</returns>
        int Release(object state);
    }

    /// <summary>
    /// Counts the references of <typeparamref name="T"/>: it starts with one reference and calls its action when
    /// the last one is released.
    /// </summary>
    /// <typeparam name="T">The type whose references are counted.</typeparam>
    public sealed class ReferenceCountable<T> : IReferenceCountable
    {
        private readonly Action<object> _OnLastRelease;

        private int _Count = 1;

        /// <summary>
        /// Creates the counter with one reference.
        /// </summary>
        /// <param name="onLastRelease">Called with the state of the last <see cref="Release"/>.</param>
        public ReferenceCountable(Action<object> onLastRelease)
        {
            this._OnLastRelease = onLastRelease ?? throw new ArgumentNullException(nameof(onLastRelease));
        }

        /// <inheritdoc />
        public int AddRef()
        {
            int count;
            do
            {
                count = Volatile.Read(ref this._Count);
                if (count == 0)
                {
                    throw new ObjectDisposedException(typeof(T).Name, "The last reference has been released");
                }
            }
            while (Interlocked.CompareExchange(ref this._Count, count + 1, count) != count);

            return count + 1;
        }

        /// <inheritdoc />
        public int Release(object state)
        {
            int count;
            do
            {
                count = Volatile.Read(ref this._Count);
                if (count == 0)
                {
                    return 0;
                }
            }
            while (Interlocked.CompareExchange(ref this._Count, count - 1, count) != count);

            if (count == 1)
            {
                this._OnLastRelease(state);
            }

            return count - 1;
        }
    }
}
