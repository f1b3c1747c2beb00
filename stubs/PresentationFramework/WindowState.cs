// Stand-in for System.Windows.WindowState of WPF's PresentationFramework (not available under Mono): the same
// values, for the settings of App.Core that store a window state.
namespace System.Windows
{
    /// <summary>
    /// Whether a window is restored, minimized or maximized.
    /// </summary>
    public enum WindowState
    {
        /// <summary>The window is restored.</summary>
        Normal = 0,

        /// <summary>The window is minimized.</summary>
        Minimized = 1,

        /// <summary>The window is maximized.</summary>
        Maximized = 2,
    }
}
