using System;
using System.Threading.Tasks;
using Base;

namespace Zalsabex.Broker.Streaming
{
    internal static class BoundedWait
    {
        /// <summary>
        /// Awaits the task until the supplied timeout elapses. On
        /// timeout the task is abandoned (never awaited) and an
        /// <see cref="Status.NetworkTimeout"/> result is returned.
        ///
        /// The abandoned task is left running; callers must not rely on
        /// it having no remaining side effects after timeout.
        /// </summary>
        internal static async Task<Result<T>> OrNetworkTimeout<T>(this Task<Result<T>> task, TimeSpan timeout)
        {
            try
            {
                return await task.WaitAsync(timeout);
            }
            catch (TimeoutException)
            {
                return new Result<T>(Status.NetworkTimeout, $"no answer within {timeout}");
            }
        }
    }
}
