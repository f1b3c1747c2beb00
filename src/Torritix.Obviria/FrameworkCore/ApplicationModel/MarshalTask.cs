using System;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// Runs an asynchronous call for a caller in another application domain and completes the caller's
    /// <see cref="TaskBridge"/> with its outcome.
    /// </summary>
    public static class MarshalTask
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(MarshalTask));

        /// <summary>
        /// Starts <paramref name="call"/> with a token canceled through <paramref name="cancellationTokenBridge"/> and
        /// completes <paramref name="taskBridge"/> with its result, exception or cancellation.
        /// </summary>
        public static void CallActualAsync<T>(TaskBridge<T> taskBridge, CancellationTokenBridge cancellationTokenBridge,
            Func<CancellationToken, Task<T>> call)
        {
            Run(cancellationTokenBridge, token => Task.Run(() => call(token)), task =>
            {
                if (task.IsCanceled)
                {
                    taskBridge.SetCanceled();
                }
                else if (task.IsFaulted)
                {
                    taskBridge.SetException(ToSerializable(task.Exception.GetBaseException()));
                }
                else
                {
                    taskBridge.SetResult(task.Result);
                }
            });
        }

        /// <summary>
        /// Starts <paramref name="call"/> with a token canceled through <paramref name="cancellationTokenBridge"/> and
        /// completes <paramref name="taskBridge"/> with its outcome.
        /// </summary>
        public static void CallActualAsync(TaskBridge taskBridge, CancellationTokenBridge cancellationTokenBridge,
            Func<CancellationToken, Task> call)
        {
            Run(cancellationTokenBridge, token => Task.Run(() => call(token)), task =>
            {
                if (task.IsCanceled)
                {
                    taskBridge.SetCanceled();
                }
                else if (task.IsFaulted)
                {
                    taskBridge.SetException(ToSerializable(task.Exception.GetBaseException()));
                }
                else
                {
                    taskBridge.SetCompleted();
                }
            });
        }

        private static void Run<TTask>(CancellationTokenBridge cancellationTokenBridge, Func<CancellationToken, TTask> call,
            Action<TTask> complete)
            where TTask : Task
        {
            var target = new CancellationTarget();
            IDisposable registration = cancellationTokenBridge?.Register(target);

            // The callers start the call through Task.Run, which turns an exception thrown before the first await
            // into a faulted task.
            TTask task = call(target.Token);

            task.ContinueWith(completed =>
            {
                try
                {
                    registration?.Dispose();
                    complete((TTask)completed);
                }
                catch (Exception exception)
                {
                    _Logger.Error("Unable to complete a cross-domain call", exception);
                }
                finally
                {
                    target.ScheduleForRelease();
                }
            }, TaskScheduler.Default);
        }

        private static Exception ToSerializable(Exception exception)
        {
            return exception.GetType().IsSerializable
                ? exception
                : new Exception(exception.GetType().FullName + ": " + exception.Message);
        }
    }
}
