/*
 * Extension helpers for the distributed broker. Cancelify lets a caller stop awaiting a task once
 * a CancellationToken fires. SendAsync and ReceiveAsync turn the Socket Begin/End call pairs into
 * Tasks that yield the byte count.
 */
using System;
using System.IO.Compression;
using System.Net.Sockets;
using System.Threading.Tasks;
using Zalsabex.Concurrency;
using Zalsabex.FileSystem;

namespace Zalsabex.Broker.Distributed
{
    static class Extensions
    {
        /// <summary>
        /// Races the task against a TaskCompletionSource that only the token can complete. The
        /// caller gets the task's result or exception, or a TaskCanceledException if the token
        /// wins. The underlying task is not stopped and keeps running after a cancelled await.
        /// </summary>
        public static async Task<T> Cancelify<T>(this Task<T> task, System.Threading.CancellationToken ct)
        {
            var tcs = new TaskCompletionSource<T>();

            System.Threading.CancellationTokenRegistration registration = default;

            // An already-cancelled token completes the TaskCompletionSource at once, so WhenAny
            // finishes without waiting on the task. The registration then stays default, and
            // disposing a default registration does nothing.
            if( ct.IsCancellationRequested == true )
                tcs.SetCanceled();
            else
                registration = ct.Register(delegate() { tcs.SetCanceled(); });

            // WhenAny returns the winning task without throwing, so the inner await is needed to
            // surface its result, fault or cancellation. Disposing the registration afterwards
            // detaches the callback from the token.
            using (registration)
                return await (await Task.WhenAny(task, tcs.Task).ConfigureAwait( false ));
        }

        /// <summary>
        /// Same race as the generic overload for a Task with no result; the object type argument is
        /// never used as a value.
        /// </summary>
        public static async Task Cancelify(this Task task, System.Threading.CancellationToken ct)
        {
            var tcs = new TaskCompletionSource<object>();

            System.Threading.CancellationTokenRegistration registration = default;

            if( ct.IsCancellationRequested == true )
                tcs.SetCanceled();
            else
                registration = ct.Register(delegate() { tcs.SetCanceled(); });

            using( registration )
                await (await Task.WhenAny(task, tcs.Task).ConfigureAwait( false ));
        }

        /// <summary>
        /// BeginSend starts immediately, and FromAsync completes the Task through EndSend, which
        /// yields the number of bytes sent. The socket is passed as the async state object.
        /// </summary>
        public static Task<int> SendAsync(this Socket socket, byte[] buffer, int offset, int count, SocketFlags flags)
        {
            return Task.Factory.FromAsync
            (   socket.BeginSend(buffer, offset, count, flags, null, socket)
            ,   socket.EndSend
            );
        }

        /// <summary>
        /// Works like SendAsync; EndReceive yields the number of bytes read, which is 0 when the
        /// peer has closed its side.
        /// </summary>
        public static Task<int> ReceiveAsync(this Socket socket, byte[] buffer, int offset, int count, SocketFlags flags)
        {
            return Task.Factory.FromAsync
            (   socket.BeginReceive(buffer, offset, count, flags, null, socket)
            ,   socket.EndReceive
            );
        }
    }
}
