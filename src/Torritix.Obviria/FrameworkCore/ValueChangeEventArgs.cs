using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Handles the change of a value from <see cref="ValueChangeEventArgs{T}.Previous"/> to <see cref="ValueChangeEventArgs{T}.Next"/>.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    /// <param name="sender">The object whose value changes.</param>
    /// <param name="e">The previous and the next value.</param>
    public delegate void ValueChangeEventHandler<T>(object sender, ValueChangeEventArgs<T> e);

    /// <summary>
    /// The previous and the next value of a change. Serializable, because the events cross application domains.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    [Serializable]
    public class ValueChangeEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Creates the event arguments of a change from <paramref name="previous"/> to <paramref name="next"/>.
        /// </summary>
        public ValueChangeEventArgs(T previous, T next)
        {
            this.Previous = previous;
            this.Next = next;
        }

        /// <summary>The value before the change.</summary>
        public T Previous { get; }

        /// <summary>The value after the change.</summary>
        public T Next { get; }
    }
}
