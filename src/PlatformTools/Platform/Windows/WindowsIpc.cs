using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex;
using static Zalsabex.IPC;

namespace PlatformTools.Platform.Windows
{
    /// <summary>
    /// IPC runs over a named pipe per ipc_id (a Unix domain socket where .NET runs on Unix). A
    /// client connects, writes the message as UTF-8 and closes; the server reads to the end and
    /// hands the text to its handler.
    /// </summary>
    public sealed class WindowsIpc : IIpc
    {
        /// <summary>
        /// How long a sender waits for the server to accept; no server in that time means the
        /// message was not delivered.
        /// </summary>
        const int ConnectTimeoutMs = 1000;

        public bool SendMessage(string ipc_id, string message)
        {
            try
            {
                using var pipe = new NamedPipeClientStream(".", ipc_id, PipeDirection.Out);
                pipe.Connect(ConnectTimeoutMs);
                byte[] buf = Encoding.UTF8.GetBytes(message);
                pipe.Write(buf, 0, buf.Length);
                pipe.Flush();
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Disposing the returned server stops listening.
        /// </summary>
        public IDisposable CreateServer(string ipc_id, MessageHandler cb)
        {
            return new Server(ipc_id, cb);
        }

        private sealed class Server : IDisposable
        {
            private readonly string _ipc_id;
            private readonly MessageHandler _cb;
            // Handlers run on the creating thread's context when it has one, as the window
            // procedure of the creating thread would.
            private readonly SynchronizationContext _cx = SynchronizationContext.Current;
            private readonly CancellationTokenSource _cts = new CancellationTokenSource();

            public Server(string ipc_id, MessageHandler cb)
            {
                _ipc_id = ipc_id;
                _cb = cb;
                // The first pipe is made here so that a message sent right after CreateServer
                // returns finds the server.
                var first = NewPipe();
                Task.Run(() => Listen(first));
            }

            private NamedPipeServerStream NewPipe()
            {
                return new NamedPipeServerStream(_ipc_id, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            }

            private async Task Listen(NamedPipeServerStream pipe)
            {
                while (!_cts.IsCancellationRequested)
                {
                    string message;
                    try
                    {
                        await pipe.WaitForConnectionAsync(_cts.Token);
                        using var reader = new StreamReader(pipe, Encoding.UTF8);
                        message = await reader.ReadToEndAsync(_cts.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    catch (IOException ex)
                    {
                        Log.WriteWarning("[ipc] " + _ipc_id + ": " + ex.Message);
                        message = null;
                    }
                    finally
                    {
                        pipe.Dispose();
                    }

                    if (message != null)
                    {
                        if (_cx == null)
                            _cb(message);
                        else
                            _cx.Post(_ => _cb(message), null);
                    }

                    if (_cts.IsCancellationRequested)
                        break;
                    pipe = NewPipe();
                }
            }

            public void Dispose()
            {
                _cts.Cancel();
            }
        }
    }
}
