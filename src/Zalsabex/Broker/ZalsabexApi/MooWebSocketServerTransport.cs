/*
 * Adapts a server-side WebSocket connection, obtained by upgrading an HTTP transaction, into a moo
 * message transport. The connection drives three callbacks: one for received messages, one for
 * empty outgoing message slots, and one for close. Reading and writing are each a one-slot handoff
 * under _lock. A callback either resolves a waiting TaskCompletionSource or parks the message in
 * _read or _write, and SendMessageAsync or ReceiveMessageAsync either takes the parked message or
 * installs a waiter. Close and Dispose both set _isclosed and resolve waiters with null, which a
 * send turns into an exception and a receive into a null result.
 */
using Zalsabex.Http;
using Zalsabex.Moo;
using System;
using System.IO;
using System.Numerics;
using System.Threading.Tasks;

namespace Zalsabex.Broker.ZalsabexApi
{
    internal class MooWebSocketServerTransport : MooTransport, IDisposable
    {
        private readonly MooMessageParser _parser = new MooMessageParser();
        private readonly MooMessageFormatter _formatter = new MooMessageFormatter();

        private readonly WebSocketConnection _conn;
        /// <summary>
        /// Set by SendMessageAsync when no slot is parked in _write; whichever of cb_write,
        /// cb_close or Dispose resolves it also clears it.
        /// </summary>
        private TaskCompletionSource<WebSocketMessage> _write_tcs;
        private WebSocketMessage _write;
        private TaskCompletionSource<WebSocketMessage> _read_tcs;
        private WebSocketMessage _read;
        private bool _isclosed;
        private object _lock = new object();

        /// <summary>
        /// Refreshed only when cb_read accepts an incoming message; sending does not update it.
        /// </summary>
        private DateTime _last_active = DateTime.UtcNow;
        public MooWebSocketServerTransport(HttpTransaction tx)
        {
            _conn = tx.Response.WebSocketUpgrade(cb_read, cb_write, cb_close,
                null, null, int.MaxValue);
        }

        private void cb_read(WebSocketMessage msg)
        {
            lock (_lock)
            {
                if (_isclosed) return;
                _last_active = DateTime.UtcNow;

                // A receiver is already waiting, so the field is cleared before resolving and the
                // receiver's next call starts a fresh handoff.
                if (_read_tcs != null)
                {
                    var tcs = _read_tcs;
                    _read_tcs = null;
                    tcs.TrySetResult(msg);
                }
                else
                    _read = msg;
            }
        }

        private void cb_write(WebSocketMessage msg)
        {
            lock (_lock)
            {
                if (_isclosed) return;
                if (_write_tcs != null)
                {
                    _write_tcs.TrySetResult(msg);
                    _write_tcs = null;
                } else
                    _write = msg;
            }
        }

        /// <summary>
        /// Resolves waiters with null rather than an exception; parked _read and _write messages
        /// are left in place until Dispose completes them.
        /// </summary>
        private void cb_close(WebSocketClose msg)
        {
            lock (_lock)
            {
                _isclosed = true;
                if (_write_tcs != null) { _write_tcs.SetResult(null); _write_tcs = null; } // leave other thread to call Complete()
                if (_read_tcs != null) { _read_tcs.SetResult(null); _read_tcs = null; }
            }
        }

        /// <summary>
        /// Reading returns the parser's limit; setting applies the same limit to both parsing
        /// incoming and formatting outgoing messages.
        /// </summary>
        public int MaxMessageSize { get { return _parser.MaxMessageSize; } set { _parser.MaxMessageSize = _formatter.MaxMessageSize = value; } }

        public async Task SendMessageAsync(MooMessage msg)
        {
            TaskCompletionSource<WebSocketMessage> tcs = null;
            WebSocketMessage wsm;
            bool closed;

            lock (_lock)
            {
                wsm = _write;
                _write = null;
                closed = _isclosed;

                if (wsm == null) tcs = _write_tcs = new TaskCompletionSource<WebSocketMessage>();
            }
            // Both checks happen after the lock is released; a null from the waiter means cb_close
            // or Dispose fired while this send was waiting.
            if (closed) throw new Exception("closed");
            if (tcs != null)
                wsm = await tcs.Task;
            if (wsm == null) throw new Exception("closed");

            // The message is serialised into a new array and placed in the slot's Buffer, Offset
            // and Count; Complete is called only after all three are set.
            var ms = new MemoryStream();
            _formatter.FormatMessage(msg, ms);
            wsm.Buffer = ms.ToArray();
            wsm.Offset = 0;
            wsm.Count = (int)ms.Length;
            wsm.Complete();
        }

        public async Task<MooMessage> ReceiveMessageAsync()
        {
            TaskCompletionSource<WebSocketMessage> tcs = null;
            WebSocketMessage wsm;
            bool closed;

            lock (_lock)
            {
                wsm = _read;
                _read = null;
                closed = _isclosed;

                if (wsm == null) tcs = _read_tcs = new TaskCompletionSource<WebSocketMessage>();
            }
            // Unlike sending, a closed transport is reported by returning null, not by throwing.
            if (closed) return null;
            if (tcs != null)
                wsm = await tcs.Task;
            if (wsm == null) return null;

            if (wsm.Type != WebSocketMessageType.Binary)
                throw new InvalidOperationException("moo only uses binary messages");
            MooMessage msg = null;
            // Complete runs before the parse result is checked, so it is called even for a frame
            // that fails to parse.
            if (!_parser.TryParse(wsm.Buffer, wsm.Offset, wsm.Count, out msg)) msg = null;
            wsm.Complete();
            if (msg == null) throw new InvalidOperationException("failed to parse moo message from websocket message");
            return msg;
        }

        public DateTime LastActive { get { lock (_lock) { return _last_active; } } }

        /// <summary>
        /// Besides what cb_close does, completes any parked read or write message, then disposes
        /// the connection outside the lock.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                _isclosed = true;
                if (_write_tcs != null) { _write_tcs.SetResult(null); _write_tcs = null; }
                if (_read_tcs != null) { _read_tcs.SetResult(null); _read_tcs = null; }
                if (_read != null) { _read.Complete(); _read = null; }
                if (_write != null) { _write.Complete(); _write = null; }
            }
            _conn.Dispose();
        }
    }
}
