using System;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// A progress reporter that can be handed to code in another application domain (a plugin): its reports come
    /// back by remoting and are raised as <see cref="ProgressChanged"/> in the domain that created it.
    /// </summary>
    /// <typeparam name="T">The progress value.</typeparam>
    public class MarshalProgress<T> : CustomLifetimeMarshalByRefObject, IProgress<T>
    {
        /// <summary>Raised for each report.</summary>
        public event EventHandler<T> ProgressChanged;

        /// <summary>Gets the last value reported; default until the first report.</summary>
        public T Value { get; private set; }

        /// <inheritdoc/>
        public void Report(T value)
        {
            Value = value;
            ProgressChanged?.Invoke(this, value);
        }
    }
}
