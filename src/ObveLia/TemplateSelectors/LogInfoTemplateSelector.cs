/*
 * Picks the data template for a LogEntry from its "Type" data value. Entries of type "Log" or
 * "Error" get TypeLogOrErrorTemplate. Entries of any other type, or with no Type key, get
 * TypeKeyValueTemplate. Items that are not LogEntry objects, or containers that are not
 * FrameworkElements, fall back to the base selector.
 */
namespace Torritix.RALTARIO.TemplateSelectors
{
    using GUI.Core.Extensions;
    using System.Windows;
    using System.Windows.Controls;

    public class LogInfoTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            LogEntry logEntry = item as LogEntry;

            if (logEntry != null
                && element != null)
            {
                if (logEntry.Data.ContainsKey("Type"))
                {
                    // Matching is exact and case-sensitive, so "log" falls to the key/value
                    // template.
                    switch (logEntry.Data["Type"])
                    {
                        case "Log":
                        case "Error":
                            // FindResource searches up from the container through its ancestors to
                            // the application, and throws if none of them defines the key.
                            return element.FindResource("TypeLogOrErrorTemplate") as DataTemplate;
                        default:
                            return element.FindResource("TypeKeyValueTemplate") as DataTemplate;
                    }
                }
                else
                {
                    return element.FindResource("TypeKeyValueTemplate") as DataTemplate;
                }
            }

            // WPF's base DataTemplateSelector returns null here.
            return base.SelectTemplate(item, container);
        }
    }
}
