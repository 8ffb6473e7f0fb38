using System;
using System.Collections.Generic;

namespace Messaging
{
    /// <summary>
    /// The answering end of a message connection: DispatchRequests reads request after request
    /// from the decoder and hands each to DispatchRequest with a context whose responses the
    /// encoder writes back. Dispose tells the contexts still open that the connection died.
    /// </summary>
    public class MessageServer : IDisposable
    {
        readonly PELRAVIAMessageDecoder _decoder;
        readonly PELRAVIAMessageEncoder _encoder;
        readonly object _lock = new object();
        readonly List<RequestContext> _open = new List<RequestContext>();
        bool _disposed;

        public MessageServer(PELRAVIAMessageDecoder decoder, PELRAVIAMessageEncoder encoder)
        {
            _decoder = decoder;
            _encoder = encoder;
        }

        public event MessageDispatchCallback DispatchRequest;

        /// <summary>
        /// Returns at the end of the stream; read errors propagate to the caller.
        /// </summary>
        public void DispatchRequests()
        {
            IMessage m;
            while (!_disposed && (m = _decoder.DecodeMessage()) != null)
            {
                var cx = new RequestContext(this);
                lock (_lock)
                    _open.Add(cx);
                DispatchRequest?.Invoke(cx, m);
            }
        }

        public void Dispose()
        {
            List<RequestContext> open;
            lock (_lock)
            {
                if (_disposed)
                    return;
                _disposed = true;
                open = new List<RequestContext>(_open);
                _open.Clear();
            }
            foreach (var cx in open)
                cx.OnDied();
        }

        void _Send(RequestContext cx, IMessage m, bool isfinal)
        {
            lock (_lock)
            {
                if (_disposed)
                    return;
                _encoder.EncodeMessage(m);
                if (isfinal)
                    _open.Remove(cx);
            }
        }

        sealed class RequestContext : IRequestContext
        {
            readonly MessageServer _server;

            public RequestContext(MessageServer server)
            {
                _server = server;
            }

            public event RequestContextDiedDelegate Died;

            public void SendResponse(IMessage m, bool isfinal)
            {
                _server._Send(this, m, isfinal);
            }

            public void SendResponse(IMessage m)
            {
                SendResponse(m, true);
            }

            internal void OnDied()
            {
                Died?.Invoke(this);
            }
        }
    }
}
