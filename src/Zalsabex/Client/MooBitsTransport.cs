/*
 * Keeps one Moo connection to the core and multiplexes bits requests over it. Request either sends
 * at once or appends a send action to _pending and starts the single background task in
 * _ConnectLocked. That task connects and then runs the queued actions in order. Each sent request
 * is recorded in _inflight together with its connection and a FrameSink, so that _Drop can fail
 * exactly the requests carried by a lost connection. The mutable fields are read and written under
 * _lock, and caller callbacks are invoked outside it.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zalsabex.BitsManagement.Editor;
using Zalsabex.Moo;

namespace Zalsabex.Client;

/// <summary>
/// Carries a bits editor request to the core over the Moo surface.
///
/// Opens a WebSocket `/api` connection to the core and sends each request to
/// the core's bits service on it. Requests made while the connection is being
/// opened, or while earlier queued requests are still going out, wait in a
/// queue and are sent in order once it is up.
///
/// When the connection closes, every request still waiting on it is answered
/// with "disconnected".
/// </summary>
public sealed class MooBitsTransport : IBitsRemoteTransport, IDisposable
{
    /// <summary>
    /// WebSocket endpoint derived from the base URL in the constructor; every connection attempt
    /// uses it.
    /// </summary>
    private readonly string _url;
    private readonly object _lock = new();
    /// <summary>
    /// Cancelled by Dispose, which aborts a pending reconnect delay or an open attempt.
    /// </summary>
    private readonly CancellationTokenSource _cancel = new();
    /// <summary>
    /// Connection requests are sent on; null while connecting, after a drop and after disposal.
    /// </summary>
    private MooConnection? _moo;
    /// <summary>
    /// True from the start of a connect task until its drain loop finds the queue empty, so at most
    /// one such task runs at a time.
    /// </summary>
    private bool _connecting;
    /// <summary>
    /// True after a connect succeeds until the queue is flushed; while set, new requests queue
    /// behind older ones to keep their order.
    /// </summary>
    private bool _draining;
    /// <summary>
    /// Counts delayed reconnects made while draining; reset only when the queue empties, so a
    /// fourth loss during a drain fails the remaining requests.
    /// </summary>
    private int _drainRetries;
    private const int DrainRetryLimit = 3;
    /// <summary>
    /// Send actions waiting for a usable connection, in arrival order.
    /// </summary>
    private List<Action> _pending = new();
    /// <summary>
    /// Requests already sent and still waiting for a final frame, paired with the connection that
    /// carries them.
    /// </summary>
    private readonly List<(MooConnection Connection, FrameSink Sink)> _inflight = new();
    private bool _disposed;
    /// <summary>
    /// Makes only the first failed connect in a row log a warning; later ones log at debug level
    /// until a connect succeeds.
    /// </summary>
    private bool _unreachable;

    /// <summary>
    /// Wraps a caller's callback so it receives at most one final frame and nothing after it.
    /// </summary>
    private sealed class FrameSink
    {
        private readonly Action<BitsRemoteFrame> _onFrame;
        private int _ended;

        public FrameSink(Action<BitsRemoteFrame> onFrame) => _onFrame = onFrame;
        public bool Ended => Volatile.Read(ref _ended) != 0;

        /// <summary>Deliver one frame, discarding a second final one.</summary>
        public void Deliver(BitsRemoteFrame frame)
        {
            if (Ended)
            {
                return;
            }
            // Exchange lets exactly one final frame through even when two threads deliver at once,
            // for example a response racing a disconnect.
            if (frame.IsFinal && Interlocked.Exchange(ref _ended, 1) != 0)
            {
                return;
            }
            _onFrame(frame);
        }
    }

    public MooBitsTransport( string baseUrl )
    {
        if ( string.IsNullOrEmpty( baseUrl ) )
        {
            throw new ArgumentNullException( nameof( baseUrl ) );
        }

        Uri parsed = new( baseUrl );
        _url = new UriBuilder( parsed )
        {
            Scheme = parsed.Scheme == "https" ? "wss" : "ws",
            Path = "/api",
            Query = ""
        }.Uri.ToString();
    }

    /// <summary>
    /// The decision is taken under the lock, but the failure callback and Send run after it is
    /// released.
    /// </summary>
    public void Request( string verb, Base.JDictionary? body, Action<BitsRemoteFrame> onFrame )
    {
        if ( verb == null )
        {
            throw new ArgumentNullException( nameof( verb ) );
        }
        if ( onFrame == null )
        {
            throw new ArgumentNullException( nameof( onFrame ) );
        }

        MooConnection? start;
        bool disposed;
        lock ( _lock )
        {
            disposed = _disposed;
            start = _moo;
            // While queued requests are still going out, a new one joins the queue
            // so that requests reach the core in order.
            if (!disposed && (start == null || _draining))
            {
                // Queue until the connection can carry the request.
                _pending.Add( () => Send( verb, body, onFrame ) );
                // Has no effect when a connect task is already running; that task's drain loop
                // will pick this entry up.
                _ConnectLocked();
                return;
            }
        }
        if (disposed)
        {
            onFrame(Failed("disposed"));
            return;
        }

        Send( verb, body, onFrame );
    }

    /// <summary>
    /// Registers the request in _inflight before sending, so a disconnect from this point on fails
    /// it. A request that finds the transport disposed or unconnected is answered at once with
    /// "disposed" or "not connected".
    /// </summary>
    private void Send( string verb, Base.JDictionary? body, Action<BitsRemoteFrame> onFrame )
    {
        MooConnection? moo;
        FrameSink sink = new( onFrame );
        bool disposed;
        lock ( _lock )
        {
            moo = _moo;
            disposed = _disposed;
            if ( !disposed && moo != null )
            {
                _inflight.Add( ( moo, sink ) );
            }
        }
        if ( disposed)
        {
            sink.Deliver( Failed( "disposed" ) );
            return;
        }
        if ( moo == null )
        {
            sink.Deliver( Failed( "not connected" ) );
            return;
        }

        MooMessage request = new();
        // The verb is appended to the versioned bits service name to form the message name.
        request.Name = "com.torvolix.bits:1/" + verb;
        if ( body != null )
        {
            request.ContentType = "application/json";
            // A body is sent as one-line JSON in UTF-8; without a body the message has no content
            // type.
            request.Content.Set( System.Text.Encoding.UTF8.GetBytes( body.ToOneLine() ), true );
        }

        try
        {
            moo.Request( request, response =>
            {
                // A null response means the connection ended before answering.
                if ( response == null )
                {
                    _End( moo, sink, Failed( "disconnected" ) );
                    return;
                }

                Base.JDictionary? content = null;
                try
                {
                    string? text = response.Content?.AsString();
                    if ( !string.IsNullOrEmpty( text ) )
                    {
                        // Content that is not a JSON object decodes to null, and a decode error is
                        // only logged, so the frame is still delivered with null content.
                        content = Base.JSON.JsonDecode( text! ) as Base.JDictionary;
                    }
                }
                catch ( Exception ex )
                {
                    Base.Log.WriteWarning( "[bits] could not read a {0} response from the core: {1}", verb, ex.Message );
                }

                // CONTINUE marks an intermediate streamed frame; any other verb ends the request
                // and removes it from _inflight.
                bool final = response.Verb != "CONTINUE";
                BitsRemoteFrame frame = new( response.Name ?? "", content, final );
                if ( final)
                {
                    _End( moo, sink, frame );
                }
                else
                {
                    sink.Deliver( frame );
                }
            } );
        }
        catch ( Exception ex )
        {
            Base.Log.WriteWarning( "[bits] could not send {0} to the core: {1}", verb, ex.Message );
            // A failure while sending ends the request with "send failed".
            _End( moo, sink, Failed( "send failed" ) );
        }
    }

    /// <summary>
    /// Removes the request from _inflight before delivering, so a later _Drop cannot fail it a
    /// second time.
    /// </summary>
    private void _End( MooConnection moo, FrameSink sink, BitsRemoteFrame frame )
    {
        lock ( _lock )
        {
            _inflight.Remove( ( moo, sink ) );
        }
        sink.Deliver( frame );
    }

    /// <summary>
    /// A final frame whose name carries the failure reason and which has no content.
    /// </summary>
    private static BitsRemoteFrame Failed( string why ) => new(why, null, true);

    /// <summary>
    /// Must be called with _lock held. The task connects, publishes the connection, then drains
    /// _pending, and it keeps _connecting set until the queue is empty.
    /// </summary>
    private void _ConnectLocked( int delayMs = 0 )
    {
        if ( _connecting)
        {
            return;
        }
        _connecting = true;

        // Reconnects after a connection was lost while draining pass in a non-zero delay.
        Task.Run( async () =>
        {
            bool dropped = false;
            MooConnection? moo = null;
            System.Net.WebSockets.ClientWebSocket? ws = null;
            MooConnection? connection = null;
            try
            {
                if (delayMs > 0)
                {
                    await Task.Delay(delayMs, _cancel.Token);
                }
                ws = new System.Net.WebSockets.ClientWebSocket();
                using ( CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource( _cancel.Token ) )
                {
                    // The open attempt is abandoned after 5 seconds or on Dispose, whichever comes
                    // first.
                    timeout.CancelAfter( 5000 );
                    await ws.ConnectAsync( new Uri( _url ), timeout.Token );
                }

                connection = new MooConnection( new MooClientWebSocketTransport( ws ) );
                dropped = false;
                // The handler can fire before the connection is published, and dropped tells the
                // publishing step below not to publish a connection that is already dead.
                connection.Disconnected += _ =>
                {
                    lock ( _lock )
                    {
                        dropped = true;
                    }
                    // A dead connection fails the requests still waiting on it.
                    _Drop( connection );
                };
                connection.Start();

                // Publishing sets _draining so that requests arriving now queue behind the ones
                // already pending.
                lock ( _lock )
                {
                    if (!_disposed && !dropped)
                    {
                        _moo = connection;
                        moo = connection;
                        _draining = true;
                        _unreachable = false;
                    }
                }
                // A connection that dropped or arrived after Dispose is never used and is disposed
                // here.
                if ( moo == null)
                {
                    connection.Dispose();
                }
            }
            catch ( Exception ex )
            {
                if ( connection != null )
                {
                    _Drop( connection );
                    try { connection.Dispose(); } catch { }
                    moo = null;
                }
                else
                {
                    try { ws?.Dispose(); } catch { }
                }
                // Cancellation caused by Dispose is not logged; timeouts and other errors are.
                if ( ex is not OperationCanceledException || !_cancel.IsCancellationRequested )
                {
                    bool wasUnreachable;
                    lock ( _lock )
                    {
                        wasUnreachable = _unreachable;
                        _unreachable = true;
                    }
                    string detail = string.Format( "[bits] could not reach the core's bits service at {0}: {1}", _url, ex.Message );
                    if ( wasUnreachable )
                    {
                        Base.Log.WriteDebug( detail );
                    }
                    else
                    {
                        Base.Log.WriteWarning( detail );
                    }
                }
            }

            while ( true)
            {
                Action[] drain;
                lock ( _lock )
                {
                    // The connection was lost during a drain. If requests are still waiting and
                    // retries remain, this task ends and a new one reconnects after 500 ms.
                    if ( _draining && _moo == null && !_disposed )
                    {
                        _draining = false;
                        if ( _pending.Count > 0 && _drainRetries < DrainRetryLimit )
                        {
                            _drainRetries++;
                            // The queue still has waiters, so hand it to a delayed reconnect.
                            _connecting = false;
                            _ConnectLocked( 500 );
                            return;
                        }
                    }
                    // Requests added while the previous batch ran are taken in the next pass,
                    // keeping arrival order.
                    drain = _pending.ToArray();
                    _pending.Clear();
                    // An empty queue ends the task and resets the connect state, so the next
                    // queued request starts a new task.
                    if ( drain.Length == 0)
                    {
                        _connecting = false;
                        _draining = false;
                        _drainRetries = 0;
                        break;
                    }
                }
                // Re-queue the entries we didn't get to try and bail out so the outer
                // loop's drain gate and reconnect budget can re-trigger together.
                for (int i = 0; i < drain.Length; i++)
                {
                    // When the connection is lost mid-batch, the untried actions go back to the
                    // front of the queue, so the outer check can schedule a reconnect.
                    lock ( _lock )
                    {
                        if ( _draining && _moo == null && !_disposed )
                        {
                            _pending.InsertRange( 0, drain.Skip( i ) );
                            break;
                        }
                    }
                    // Queued actions run outside the lock; without a connection they end in "not
                    // connected", and after disposal in "disposed".
                    try { drain[i](); }
                    catch ( Exception ex )
                    {
                        Base.Log.WriteWarning( "[bits] a queued request to the core failed: {0}", ex.Message );
                    }
                }
            }
        } );
    }

    /// <summary>
    /// Forget a closed connection and fail everything still waiting on it.
    /// </summary>
    private void _Drop( MooConnection moo )
    {
        List<FrameSink> sinks = new();
        lock ( _lock )
        {
            // Only clears _moo when it is this connection, so a newer connection is left alone.
            if (ReferenceEquals( _moo, moo ))
            {
                _moo = null;
            }
            // Walks backwards so RemoveAt does not skip entries.
            for (int i = _inflight.Count - 1; i >= 0; i--)
            {
                if (ReferenceEquals( _inflight[i].Connection, moo ))
                {
                    sinks.Add( _inflight[i].Sink );
                    _inflight.RemoveAt( i );
                }
            }
        }
        foreach (FrameSink sink in sinks)
        {
            sink.Deliver( Failed( "disconnected" ) );
        }
    }

    /// <summary>
    /// A second call does nothing. Requests still queued are answered "disposed" when the connect
    /// task drains them, and errors from disposing the connection are ignored.
    /// </summary>
    public void Dispose()
    {
        MooConnection? moo;
        lock ( _lock )
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            moo = _moo;
            _moo = null;
        }

        _cancel.Cancel();
        try
        {
            moo?.Dispose();
        }
        catch
        {
        }
    }
}
