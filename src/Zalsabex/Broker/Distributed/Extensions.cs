/*
 * Adds cancellation to tasks that take no token, and wraps the Socket Begin/End send and receive
 * pairs as tasks. Each Cancelify overload races the task against a TaskCompletionSource that the
 * token cancels. Whichever finishes first is awaited, so cancellation throws while the original
 * task keeps running unobserved. The token registration is disposed in finally whichever way the
 * race ends.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex.Broker.Distributed {
	internal static class Extensions {
        public static async Task<T> Cancelify<T>(this Task<T> task, CancellationToken ct) {
            var tcs = new TaskCompletionSource<T>();
            // Default registration, so the Dispose in finally does nothing when the token was
            // already cancelled and Register never ran.
            CancellationTokenRegistration reg = new CancellationTokenRegistration();

            try {
                if (ct.IsCancellationRequested) {
                    tcs.SetCanceled();
                }
                else {
                    reg = ct.Register(() => tcs.SetCanceled());
                }
                // WhenAny yields the winning task; the second await unwraps it, returning its
                // result or rethrowing its exception or cancellation.
                return await await Task.WhenAny(task, tcs.Task).ConfigureAwait(false);
            } finally {
                reg.Dispose();
            }
        }

        public static async Task Cancelify(this Task task, CancellationToken ct) {
            var tcs = new TaskCompletionSource<object>();
            CancellationTokenRegistration reg = new CancellationTokenRegistration();

            try
            {
                if (ct.IsCancellationRequested)
                {
                    tcs.SetCanceled();
                }
                else
                {
                    reg = ct.Register(() => tcs.SetCanceled());
                }
                // Same unwrapping as the generic overload, with no result to return.
                await await Task.WhenAny(task, tcs.Task).ConfigureAwait(false);
            }
            finally
            {
                reg.Dispose();
            }
        }

        public static Task<int> SendAsync(this Socket socket, byte[] buffer, int offset, int count,
                                            SocketFlags flags) {
            // The socket is passed as the async state; the task's result is the byte count EndSend
            // reports.
            return Task.Factory.FromAsync(
                (cb, arg) => socket.BeginSend(buffer, offset, count, flags, cb, arg),
                ar => socket.EndSend(ar),
                socket);
        }


        public static Task<int> ReceiveAsync(this Socket socket, byte[] buffer, int offset, int count,
                                             SocketFlags flags) {
            // The result is the byte count EndReceive reports.
            return Task.Factory.FromAsync(
                (cb, arg) => socket.BeginReceive(buffer, offset, count, flags, cb, arg),
                ar => socket.EndReceive(ar),
                socket);
        }
    }
}
