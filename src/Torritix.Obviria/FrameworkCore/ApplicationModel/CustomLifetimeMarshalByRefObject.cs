using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Threading.Tasks;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// A marshal-by-reference object that lives, across application domains, until it is released with
    /// <see cref="ScheduleForRelease"/> (no lease expires it). An object created with an owner is released with
    /// its owner.
    /// </summary>
    public abstract class CustomLifetimeMarshalByRefObject : MarshalByRefObject
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(CustomLifetimeMarshalByRefObject));

        private readonly object _Sync = new object();
        private readonly List<CustomLifetimeMarshalByRefObject> _Owned = new List<CustomLifetimeMarshalByRefObject>();
        private bool _Released;

        /// <summary>Creates an object without owner.</summary>
        protected CustomLifetimeMarshalByRefObject()
        {
        }

        /// <summary>Creates an object that is released together with <paramref name="owner"/>.</summary>
        /// <param name="owner">The owner, possibly in another application domain; null for none.</param>
        protected CustomLifetimeMarshalByRefObject(CustomLifetimeMarshalByRefObject owner)
        {
            // A callvirt, not the plain call that "owner?.AddOwned(this)" compiles to: Mono routes only a callvirt on a
            // transparent proxy into the owner's domain; a plain call runs AddOwned on the proxy itself and blocks in its lock.
            if (owner != null)
            {
                owner.AddOwned(this);
            }
        }

        /// <summary>No lease: the object lives until it is released.</summary>
        public sealed override object InitializeLifetimeService() => null;

        /// <summary>
        /// Releases the object and the objects it owns: after the current call returns, they are disconnected from
        /// remoting and calls through their proxies fail.
        /// </summary>
        public void ScheduleForRelease()
        {
            CustomLifetimeMarshalByRefObject[] owned;
            lock (this._Sync)
            {
                if (this._Released)
                {
                    return;
                }

                this._Released = true;
                owned = this._Owned.ToArray();
                this._Owned.Clear();
            }

            foreach (CustomLifetimeMarshalByRefObject item in owned)
            {
                try
                {
                    item.ScheduleForRelease();
                }
                catch (Exception exception)
                {
                    // The owned object's domain may be gone already.
                    _Logger.Debug("Owned object already released", exception);
                }
            }

            // Let the current remote call return before the object is disconnected.
            Task.Run(() => RemotingServices.Disconnect(this));
        }

        internal void AddOwned(CustomLifetimeMarshalByRefObject owned)
        {
            lock (this._Sync)
            {
                if (!this._Released)
                {
                    this._Owned.Add(owned);
                    return;
                }
            }

            owned.ScheduleForRelease();
        }
    }
}
