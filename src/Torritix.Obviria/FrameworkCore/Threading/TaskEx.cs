using System.Threading.Tasks;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    /// <summary>
    /// Helpers for tasks.
    /// </summary>
    public static class TaskEx
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(TaskEx));

        /// <summary>
        /// Lets <paramref name="task"/> run on without waiting for it; a failure is logged, so that it is observed.
        /// </summary>
        /// <param name="task">The task.</param>
        public static void GoOn(Task task)
        {
            task?.ContinueWith(
                faulted => _Logger.Error("A background task failed", faulted.Exception?.GetBaseException()),
                TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
