using System;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Extension methods for any value.
    /// </summary>
    public static class System_Object
    {
        /// <summary>
        /// Passes the value to <paramref name="function"/> and returns its result, so that steps can be chained.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="function">The step to apply.</param>
        /// <returns>The result of the step.</returns>
        public static TResult Pipe<T, TResult>(this T value, Func<T, TResult> function)
        {
            return function(value);
        }
    }
}
