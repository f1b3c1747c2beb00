using System;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// Carries the completion of an asynchronous call made in another application domain: the caller creates it and
    /// awaits <see cref="Task"/>, the callee completes it.
    /// </summary>
    public class TaskBridge : CustomLifetimeMarshalByRefObject
    {
        private readonly TaskCompletionSource<bool> _Source =
            new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>The task that completes when the callee completes the bridge.</summary>
        public Task Task => this._Source.Task;

        /// <summary>Completes the call successfully.</summary>
        public void SetCompleted()
        {
            this._Source.TrySetResult(true);
            this.ScheduleForRelease();
        }

        /// <summary>Completes the call with an exception (it must be serializable).</summary>
        public void SetException(Exception exception)
        {
            this._Source.TrySetException(exception);
            this.ScheduleForRelease();
        }

        /// <summary>Completes the call as canceled.</summary>
        public void SetCanceled()
        {
            this._Source.TrySetCanceled();
            this.ScheduleForRelease();
        }
    }

    /// <summary>
    /// Carries the completion and the result of an asynchronous call made in another application domain.
    /// </summary>
    /// <typeparam name="T">The result type (serializable or marshal-by-reference).</typeparam>
    public class TaskBridge<T> : CustomLifetimeMarshalByRefObject
    {
        private readonly TaskCompletionSource<T> _Source =
            new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>The task that completes when the callee completes the bridge.</summary>
        public Task<T> Task => this._Source.Task;

        /// <summary>Completes the call with its result.</summary>
        public void SetResult(T result)
        {
            this._Source.TrySetResult(result);
            this.ScheduleForRelease();
        }

        /// <summary>Completes the call with an exception (it must be serializable).</summary>
        public void SetException(Exception exception)
        {
            this._Source.TrySetException(exception);
            this.ScheduleForRelease();
        }

        /// <summary>Completes the call as canceled.</summary>
        public void SetCanceled()
        {
            this._Source.TrySetCanceled();
            this.ScheduleForRelease();
        }
    }
}
