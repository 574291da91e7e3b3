using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Brarovo.Front.Api.MivoZo.Extensions
{
    /// <summary>
    /// Provides extensions for Exception and Task
    /// </summary>
    internal static class ExceptionExtension
    {
        /// <summary>
        /// Rethrows exception to main thread
        /// </summary>
        /// <param name="aggregateException"></param>
        private static void RethrowExceptionToMainThread(AggregateException aggregateException)
        {
            // Nothing is posted when the task carries no exception.
            if (aggregateException is null)
                return;

            // Unwraps the AggregateException to the innermost exception, so the main thread sees
            // the real error, not the wrapper.
            var baseException = aggregateException.GetBaseException();
            var exceptionInfo = ExceptionDispatchInfo.Capture(baseException);
            // Throw runs inside the posted callback on the main synchronization context and keeps
            // the captured original stack trace.
            MivoZoPlugin.MainSynchronizationContext.Post(ex => ((ExceptionDispatchInfo)ex).Throw(), exceptionInfo);
        }

        /// <summary>
        /// Rethrows the faulted Task's exception to the main thread
        /// </summary>
        /// <param name="task"></param>
        internal static void RethrowExceptionToMainThread(this Task task)
        {
            // The continuation runs only when the task faults; a completed or cancelled task posts
            // nothing.
            task.ContinueWith(failedTask => RethrowExceptionToMainThread(failedTask.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
