/*
 * Wraps an IUpdatePluginContext so a plugin receives a marshal-by-reference view of it.
 * DownloadPath is forwarded as is, and StateChanged events are re-raised with the proxy as the
 * sender.
 */
using Torritix.Obviria.FrameworkCore.ApplicationModel;


namespace Torritix.Obviria.Update.Custom.Loader
{
    public sealed class UpdatePluginContextProxy : CustomLifetimeMarshalByRefObject, IUpdatePluginContext
    {
        readonly IUpdatePluginContext _UpdatePluginContext;

        readonly object _StateChangeAccessSync = new object();
        event StateChangedEventHandler _StateChanged;

        /// <summary>
        /// The proxy subscribes to the wrapped context only when its first handler is added and
        /// unsubscribes after the last one is removed. The lock makes each null check and its
        /// subscribe or unsubscribe a single step.
        /// </summary>
        public event StateChangedEventHandler StateChanged
        {
            add
            {
                lock (_StateChangeAccessSync)
                {
                    if (_StateChanged == null)
                    {
                        _UpdatePluginContext.StateChanged += UpdatePluginContext_StateChanged;
                    }

                    _StateChanged += value;
                }
            }
            remove
            {
                lock (_StateChangeAccessSync)
                {
                    _StateChanged -= value;

                    if (_StateChanged == null)
                    {
                        _UpdatePluginContext.StateChanged -= UpdatePluginContext_StateChanged;
                    }
                }
            }
        }

        public string DownloadPath { get { return (_UpdatePluginContext.DownloadPath); } }


        /// <summary>
        /// The cast to CustomLifetimeMarshalByRefObject throws if the given context does not derive
        /// from that type.
        /// </summary>
        public UpdatePluginContextProxy(IUpdatePluginContext updatePluginContext)
            : base((CustomLifetimeMarshalByRefObject)updatePluginContext)
        {
            _UpdatePluginContext = updatePluginContext;
        }

        void OnStateChanged(StateChangedEventArgs e)
        {
            _StateChanged?.Invoke(this, e);
        }

        void UpdatePluginContext_StateChanged(object sender, StateChangedEventArgs e)
        {
            OnStateChanged(e);
        }
    }
}
