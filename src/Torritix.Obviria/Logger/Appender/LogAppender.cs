using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Logger.Filter;
using Torritix.Obviria.Logger.Layout;

namespace Torritix.Obviria.Logger.Appender
{
    /// <summary>
    /// Writes the events that pass its filters, formatted by its layout.
    /// </summary>
    public abstract class LogAppender
    {
        private readonly object _Lock = new object();

        /// <summary>The layout of the written text; <see cref="SimpleLayout"/> when none is set.</summary>
        public LogLayout Layout { get; set; } = new SimpleLayout();

        /// <summary>The filters; an event is written only when every filter accepts it.</summary>
        public List<LogFilter> FilterList { get; } = new List<LogFilter>();

        /// <summary>Filters, formats and writes one event.</summary>
        public void DoAppend(LoggingEvent loggingEvent)
        {
            if (!FilterList.All(filter => filter.Accepts(loggingEvent)))
            {
                return;
            }

            var text = Layout.Format(loggingEvent);
            if (Layout.IgnoresException && loggingEvent.ExceptionObject != null)
            {
                text += System.Environment.NewLine + loggingEvent.ExceptionObject;
            }

            lock (_Lock)
            {
                Append(text);
            }
        }

        /// <summary>Releases what the appender holds.</summary>
        public virtual void Close()
        {
        }

        /// <summary>Writes one formatted line.</summary>
        protected abstract void Append(string text);
    }

    /// <summary>Writes to the attached debugger's output.</summary>
    public class DebugAppender : LogAppender
    {
        /// <inheritdoc />
        protected override void Append(string text) => System.Diagnostics.Debug.WriteLine(text);
    }
}
