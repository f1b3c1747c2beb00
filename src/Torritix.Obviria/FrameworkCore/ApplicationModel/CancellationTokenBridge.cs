using System;
using System.Threading;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// Hands the cancellation of a caller's <see cref="CancellationToken"/> to another application domain.
    /// </summary>
    public class CancellationTokenBridge : CustomLifetimeMarshalByRefObject
    {
        private readonly CancellationToken _CancellationToken;

        /// <summary>Creates the bridge of the caller's token.</summary>
        public CancellationTokenBridge(CancellationToken cancellationToken)
        {
            this._CancellationToken = cancellationToken;
        }

        /// <summary>
        /// Calls <paramref name="target"/>.<see cref="CancellationTarget.Cancel"/> when the caller's token is canceled
        /// (at once if it already is).
        /// </summary>
        /// <returns>Disposes the registration.</returns>
        public IDisposable Register(CancellationTarget target)
        {
            return new Registration(this._CancellationToken.Register(target.Cancel));
        }

        private sealed class Registration : CustomLifetimeMarshalByRefObject, IDisposable
        {
            private CancellationTokenRegistration _Registration;

            public Registration(CancellationTokenRegistration registration)
            {
                this._Registration = registration;
            }

            public void Dispose()
            {
                this._Registration.Dispose();
                this.ScheduleForRelease();
            }
        }
    }

    /// <summary>
    /// The callee's side of a <see cref="CancellationTokenBridge"/>: a local token canceled from the caller's domain.
    /// </summary>
    public sealed class CancellationTarget : CustomLifetimeMarshalByRefObject
    {
        private readonly CancellationTokenSource _Source = new CancellationTokenSource();

        /// <summary>The local token.</summary>
        public CancellationToken Token => this._Source.Token;

        /// <summary>Cancels the local token.</summary>
        public void Cancel()
        {
            this._Source.Cancel();
        }
    }
}
