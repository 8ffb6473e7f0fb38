/*
 * task helpers for the distributed broker: Cancelify lets a caller stop waiting on a task once a
 * token fires, and SendAsync/ReceiveAsync wrap the socket Begin/End pairs as tasks so they can be
 * awaited and passed to Cancelify.
 */
using System;
using System.Threading;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Eldelin.Broker.Distributed
{
    internal static class Extensions
    {
        /// <summary>
        /// does not cancel the underlying task. be careful!
        /// </summary>
        public static async Task<T> Cancelify<T>(this Task<T> task, CancellationToken ct)
        {
            // ccs never gets a result; it only ever completes as canceled, so it is the side of
            // the race that wins only when the token fires first.
            var ccs = new TaskCompletionSource<T>();
            IDisposable reg = null;
            try
            {
                if (ct.IsCancellationRequested)
                    ccs.SetCanceled();
                else
                    reg = ct.Register(() => ccs.SetCanceled(), useSynchronizationContext: false);

                // WhenAny yields whichever task finished first, and the second await unwraps it,
                // so the caller gets task's result or exception, or a TaskCanceledException if ccs
                // won.
                return await (await Task.WhenAny(task, ccs.Task).ConfigureAwait(continueOnCapturedContext: false));
            }
            finally
            {
                // disposing the registration keeps the token from touching ccs after this method
                // has returned.
                reg?.Dispose();
            }
        }

        /// <summary>
        /// does not cancel the underlying task. be careful!
        /// </summary>
        public static async Task Cancelify(this Task task, CancellationToken ct)
        {
            var ccs = new TaskCompletionSource<object>();
            IDisposable reg = null;
            try
            {
                if (ct.IsCancellationRequested)
                    ccs.SetCanceled();
                else
                    reg = ct.Register(() => ccs.SetCanceled(), useSynchronizationContext: false);

                await await Task.WhenAny(task, ccs.Task).ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                reg?.Dispose();
            }
        }

        public static Task<int> SendAsync(this Socket socket, byte[] buffer, int offset, int count, SocketFlags flags)
        {
            // BeginSend is called right here, so errors it raises are thrown synchronously instead
            // of through the returned task; the task's value is the byte count from EndSend.
            return Task.Factory.FromAsync(socket.BeginSend(buffer, offset, count, flags, null, socket), socket.EndSend);
        }

        public static Task<int> ReceiveAsync(this Socket socket, byte[] buffer, int offset, int count, SocketFlags flags)
        {
            return Task.Factory.FromAsync(socket.BeginReceive(buffer, offset, count, flags, null, socket), socket.EndReceive);
        }
    }
}
