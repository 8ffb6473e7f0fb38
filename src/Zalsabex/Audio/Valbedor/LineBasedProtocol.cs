/*
 * Sends and receives newline-terminated UTF-8 lines over a socket, each tagged by its first
 * character: ':' for a request, '+' for an interim response, '!' for a final response and '*' for
 * unsolicited data, with requests and responses carrying an id between two copies of that
 * character. Incoming bytes are split into lines in the receive callback and sorted under _lock;
 * the resulting callbacks run only after the lock is released, and handler work is posted through
 * _cx. Outgoing lines and thunks share one FIFO queue that sends one line at a time. Start must be
 * called to begin receiving, and any socket error or a zero-byte read closes the connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Eldelin;
using System.Threading;
using Base;

namespace Zalsabex.Audio.Valbedor;
public class LineBasedProtocol : IDisposable
{
    public delegate void ClosedDelegate();
    /// <summary>
    /// Called with isfinal false for each interim response and true for the final one, after which
    /// the id is dropped from _pending.
    /// </summary>
    public delegate void ResponseReceivedDelegate(string s, bool isfinal);
    /// <summary>
    /// Each call writes one response line; isfinal picks '!' over '+', and silencetrace suppresses
    /// only the sent-response trace.
    /// </summary>
    public delegate void SendResponseDelegate(string s, bool isfinal, bool silencetrace);

    bool          _isdisposed;
    /// <summary>
    /// Request id counter, read and incremented under _lock; the first request gets id 0.
    /// </summary>
    long          _rid;
    Socket        _sock;
    IPEndPoint    _remoteep;
    /// <summary>
    /// Only when true does Dispose close the socket.
    /// </summary>
    bool          _ownssocket;
    /// <summary>
    /// True while a BeginSend is outstanding, so at most one send is in flight and lines go out in
    /// queue order.
    /// </summary>
    bool          _writepending;

    /// <summary>
    /// Captured once in the constructor, so it stays readable after the socket is closed.
    /// </summary>
    public IPEndPoint RemoteEndPoint { get { return _remoteep; } }

    /// <summary>
    /// Guards _pending, _rid and _isdisposed; line parsing also holds it.
    /// </summary>
    object                               _lock    = new object();
    /// <summary>
    /// Maps a request id, as text, to the callback for its responses; entries exist only for
    /// requests sent with a callback.
    /// </summary>
    Dictionary<string, ResponseReceivedDelegate> _pending = new Dictionary<string,ResponseReceivedDelegate>();
    protected CallingThread              _cx      = new CallingThread();

    /// <summary>
    /// Holds the bytes of a partial line left over from earlier receives.
    /// </summary>
    MemoryStream _linebuf = new MemoryStream();

    object        _writelock = new object();
    /// <summary>
    /// Holds strings to send and Thunks to run once every earlier item has been handled.
    /// </summary>
    Queue<object> _writequeue = new Queue<object>();

    public LineBasedProtocol(Socket sock, bool ownssocket)
    {
        _sock = sock;
        try
        {
            // A failure here is only logged; the connection still works.
            _sock.NoDelay = true;
        }
        catch (Exception e)
        {
            Debug.WriteWarning("[linebasedprotocol] failed to set nodelay: "+e.Message);
        }
        _ownssocket    = ownssocket;
        // The cast throws if the socket's remote end point is not an IPEndPoint.
        _remoteep      = (IPEndPoint)_sock.RemoteEndPoint;
    }

    protected virtual void OnStart()
    {
    }
    /// <summary>
    /// OnStart runs before the first receive is posted, so a subclass is set up before any line can
    /// arrive.
    /// </summary>
    public void Start()
    {
        OnStart();

        _BeginReceive();
    }

    public event ClosedDelegate Closed;

    protected virtual bool RequestSilenceTrace(string line)
    {
        return false;
    }
    /// <summary>
    /// Requests the subclass doesn't handle get no response at all.
    /// </summary>
    protected virtual void OnRequestRecieved(string line, SendResponseDelegate responder)
    {
        Debug.WriteWarning("Unhandled request: "+line);
    }

    protected virtual bool UnsolicitedSilenceTrace(string line)
    {
        return false;
    }
    protected virtual void OnUnsolicitedData(string line)
    {
    }

    protected bool IsDisposed { get { return _isdisposed; } }

    /// <summary>
    /// Raises Closed through _Closed first; the Dispose after it is then a no-op because _Closed
    /// already disposed.
    /// </summary>
    public void Close()
    {
        _Closed();

        Dispose();
    }

    void _BeginReceive()
    {
        // A fresh buffer per receive, since the callback below reads the one it captured.
        byte[] buf = new byte[1024];
        try
        {
            _sock.BeginReceive(buf, 0, buf.Length, SocketFlags.None,
                               ar => {
                                   try
                                   {
                                       int r = _sock.EndReceive(ar);
                                       // A zero-byte read means the peer closed the connection.
                                       if (r > 0)
                                       {
                                           // Add the bytes we've received to the buffer
                                           _linebuf.Write(buf, 0, r);

                                           // Go through as many newlines as we can
                                           var data = _linebuf.ToArray();
                                           int linestart = 0;
                                           // Example: leftover "ab" plus received "c\nde" gives
                                           // data "abc\nde"; the line "abc" is handled and "de" is
                                           // kept for the next receive.
                                           for ( int i = 0 ; i < data.Length ; i++ )
                                           {
                                               if ( data[i]=='\n' )
                                               {
                                                   string line = System.Text.Encoding.UTF8.GetString(
                                                       data,
                                                       linestart,
                                                       i - linestart );
                                                   _HandleIncomingLine(line);
                                                   linestart = i+1;
                                               }
                                           }

                                           // Put any remaining partial line in a new MemoryStream
                                           _linebuf = new MemoryStream();
                                           // Bytes after the last newline carry over, so a line
                                           // split across receives is rebuilt whole.
                                           _linebuf.Write( data, linestart, data.Length - linestart );

                                           // Fire off another BeginReceive
                                           _BeginReceive();
                                       }
                                       else
                                       {
                                           _Closed();
                                       }
                                   }
                                   catch ( System.IO.IOException )
                                   {
                                       _Closed();
                                   }
                                   catch ( SocketException )
                                   {
                                       _Closed();
                                   }
                                   catch (Exception e)
                                   {
                                       // Once disposed, errors from the closed socket are ignored
                                       // instead of logged.
                                       if ( !_isdisposed )
                                       {
                                           Debug.WriteError("Error during linebasedprotocol read: "+e);
                                           _Closed();
                                       }
                                   }
                               },
                               null);
        }
        catch (System.IO.IOException)
        {
            _Closed();
        }
        catch (SocketException)
        {
            _Closed();
        }
        catch (Exception e)
        {
            if ( !_isdisposed )
            {
                Debug.WriteError("Error during linebasedprotocol read: "+e);
                _Closed();
            }
        }
    }

    void _HandleIncomingLine(string line)
    {
        // Skip empty lines
        if ( line.Length == 0 )
            return;

        // Toinvoke is a list of calls to make after we release the lock
        List<Thunk> toinvoke = new List<Thunk>();

        // Parse out the line
        lock (_lock)
        {
            string cmd, rid;
            // Lines are checked in receive order, so the callbacks they queue keep that order.
            switch ( line[0] )
            {
                case '!': // Final Response (remove from pending)
                    if ( _ParseLinePrefix(line, out cmd, out rid) )
                    {
                        _ResponseReceived(rid, cmd, true, toinvoke);
                        // Removed only after a final response; interim responses leave the
                        // callback registered for more.
                        _Remove(rid);
                    }
                    break;
                case '+': // Interim Response
                    if ( _ParseLinePrefix(line, out cmd, out rid) )
                    {
                        _ResponseReceived(rid, cmd, false, toinvoke);
                    }
                    break;
                case ':': // Incoming Request
                    if ( _ParseLinePrefix(line, out cmd, out rid) )
                    {
                        _DispatchRequest(rid, cmd, toinvoke);
                    }
                    break;
                case '*': // Unsolicited Response
                    // Unsolicited lines have no id; everything after the '*' is the payload.
                    cmd = line.Substring(1);
                    _DispatchUnsolicited(cmd, toinvoke);
                    break;
                default:
                    Debug.WriteTrace("[valbedor] [" + RemoteEndPoint + "] GOT INVALID " + line);
                    break;
            }
        }

        // Do the callbacks after we release the lock
        foreach (Thunk t in toinvoke)
        {
            // Runs outside _lock, so a callback may send requests or take the lock without
            // blocking parsing.
            t();
        }
    }

    void _DispatchUnsolicited(string cmd, List<Thunk> toinvoke)
    {
        if ( cmd.Length == 0 )
            return;

        // The handler and its trace check see the payload trimmed, while the log lines show it
        // untrimmed.
        toinvoke.Add(() => _cx.Post(() => {
            try
            {
                if ( !UnsolicitedSilenceTrace(cmd.Trim()) )
                {
                    Debug.WriteTrace("[valbedor] [" + RemoteEndPoint + "] GOT UNSOLICITED " + cmd);
                }
                OnUnsolicitedData(cmd.Trim());
            }
            catch (LineParseException ee)
            {
                Debug.WriteWarning("Failed to parse unsolicited ["+cmd+"]:"+ee);
            }
            catch (Exception e)
            {
                Debug.WriteWarning("Failure while processing unsolicited ["+cmd+"]:"+e);
            }
        }));
    }
    void _ResponseReceived(string rid, string cmd, bool isfinal, List<Thunk> toinvoke)
    {
        ResponseReceivedDelegate del;
        if ( _pending.TryGetValue(rid, out del) )
        {
            // A response whose id has no pending entry is dropped without a log.
            toinvoke.Add(() => del(cmd, isfinal));
        }
    }
    void _Remove(string rid)
    {
        lock (_lock)
        {
            _pending.Remove(rid);
        }
    }

    /// <summary>
    /// Lets a subclass answer a request directly by id; for rid "7", isf true and res "ok" it
    /// writes "!7!ok".
    /// </summary>
    protected void PreDispatchRespond(string rid, bool isf, string res)
    {
        char type = (isf) ? '!' : '+';
        _QueueWrite(type+rid+type+res);
    }

    /// <summary>
    /// Returning true marks the request as handled, and it is then not posted to OnRequestRecieved.
    /// </summary>
    protected virtual bool OnPreDispatchRequest(string rid, string cmd)
    {
        return false;
    }
    void _DispatchRequest(string rid, string cmd, List<Thunk> toinvoke)
    {
        toinvoke.Add(() => {
            // Runs on the receive thread after _lock is released, before anything is posted
            // through _cx.
            if ( OnPreDispatchRequest(rid, cmd) )
            {
                return;
            }
            _cx.Post(() => {
                try
                {
                    bool silent = RequestSilenceTrace(cmd);
                    if ( !silent )
                    {
                        Debug.WriteTrace("[valbedor] [" + RemoteEndPoint + "] GOT REQUEST " + cmd);
                    }
                    // The responder reuses the request's id, so each response is matched to its
                    // request by the peer.
                    OnRequestRecieved( cmd.Trim(), (res, isf, st) => {
                        char type = (isf) ? '!' : '+';
                        _QueueWrite(type+rid+type+res);
                        if ( !silent && ! st )
                        {
                            Debug.WriteTrace("[valbedor] [" + RemoteEndPoint + "] SENT RESPONSE TO [" + _Pack(cmd, 24) + "] " + res);
                        }
                    });
                }
                catch (LineParseException ee)
                {
                    Debug.WriteWarning("Failed to parse request ["+cmd+"]:"+ee);
                }
                catch (Exception e)
                {
                    Debug.WriteWarning("Failure while processing request ["+cmd+"]:"+e);
                }
            });
        });
    }

    string _Pack(string cmd, int p)
    {
        if ( cmd.Length <= p )
            return cmd;
        // For p 24, a 30-character command keeps its first 22 characters plus "..", 24 in all.
        return cmd[0..(p-2)] + "..";
    }

    bool _ParseLinePrefix(string line, out string cmd, out string rid )
    {
        int r = 0;
        cmd = null;
        rid = "";

        // Find the end of the request id
        r = line.IndexOf(line[0], 1);
        // The id ends at the next copy of the first character: "!12!done" gives rid "12" and cmd
        // "done", and "::hello" gives an empty rid and cmd "hello". With no second copy the line
        // is rejected.
        if ( r == -1 )
        {
            _ReportInvalidLine(line);
            return false;
        }

        // Parse out the request id
        rid = line.Substring(1, r-1);

        // Parse out the command
        cmd = line.Substring(r+1);

        return true;
    }

    void _ReportInvalidLine(string line)
    {
        Debug.WriteWarning("Invalid line: "+line);
    }

    void _Closed()
    {
        bool isalreadydisposed;
        lock ( _lock )
        {
            isalreadydisposed = _isdisposed;
        }
        Dispose();
        // Closed is posted only if this call found the object not yet disposed.
        if ( !isalreadydisposed )
        {
            _cx.Post(() => { if ( Closed != null ) Closed(); });
        }
    }

    public void SendRequest(string line)
    {
        SendRequest(line, false, null);
    }
    public void SendRequest(string line, ResponseReceivedDelegate del)
    {
        SendRequest(line, false, del);
    }
    public void SendRequest(string line, bool silencetrace, ResponseReceivedDelegate del)
    {
        // Captured on the caller's side, so the response callback is posted through the context of
        // the call to SendRequest.
        CallingThread cx = new CallingThread();

        // Get an id that'll be unique for this connection
        long rid;
        lock ( _lock )
        {
            rid = _rid ++;
        }

        if ( !silencetrace )
        {
            Debug.WriteTrace("[valbedor] [" + RemoteEndPoint + "] SENT REQUEST " + line);
        }

        // Only put in the callback if one was asked for
        if ( del == null )
        {
            // Without a callback the id is left empty and nothing is added to _pending, so any
            // responses are dropped.
            _QueueWrite("::" + line);
        }
        else
        {
            lock ( _lock )
            {
                // Registered before the line is queued, so even a fast response finds its
                // callback.
                _pending[rid.ToString()] = (l, isf) => 
                    cx.Post(() => {
                        if ( !silencetrace )
                        {
                            Debug.WriteTrace("[valbedor] [" + RemoteEndPoint + "] GOT RESPONSE " + l);
                        }
                        del(l, isf);
                    });
            }
            _QueueWrite(":" + rid + ":" + line);
        }
    }

    public void SendUnsolicited(string line)
    {
        SendUnsolicited(line, false);
    }
    public void SendUnsolicited(string line, bool silencetrace)
    {
        if ( !silencetrace )
        {
            Debug.WriteTrace("[valbedor] [" + RemoteEndPoint + "] SENT UNSOLICITED " + line);
        }

        // Verify the line is OK
        if ( line.Length == 0 )
            return;
        // A line starting with '+', '!' or ':' throws; an empty line is dropped after the trace
        // above.
        if ( line[0]=='+' || line[0]=='!' || line[0]==':' )
            throw new ArgumentException("line");

        _QueueWrite("*" + line);
    }

    protected virtual void OnDispose()
    {
    }

    protected void WaitForWritesToFlush()
    {
        if ( _isdisposed )
            return;

        using ( var mre = new ManualResetEvent(false) )
        {
            // The thunk runs only after every line queued before it has finished sending, so
            // setting the event marks the flush.
            _QueueWrite(new Thunk(() => mre.Set()));
            // Gives up after one second and returns even if the queue hasn't drained.
            mre.WaitOne(1000, false);
        }
    }

    void _QueueWrite(object line_or_thunk)
    {
        // Writes queued after disposal are dropped without error.
        if ( _isdisposed )
            return;

        lock ( _writelock )
        {
            _writequeue.Enqueue(line_or_thunk);
            _BeginSend();
        }
    }

    void _BeginSend()
    {
        if ( _isdisposed )
            return;

        lock ( _writelock )
        {
            // A send in flight picks up the next item from its own callback, so nothing is started
            // here.
            if ( _writepending || _writequeue.Count == 0 )
            {
                // We have nothing to do
                return;
            }

            // Get the line to send
            string s = "";
            var v = _writequeue.Dequeue();
            if ( v is string )
            {
                s = (string)v;
            }
            else if ( v is Thunk )
            {
                // Thunks run inline under _writelock, and a failing thunk is logged without
                // stopping the queue.
                try
                {
                    ((Thunk)v)();
                }
                catch (Exception e)
                {
                    Debug.WriteError("LineBasedProtocol thunk failed: "+e);
                }
                _BeginSend();
                return;
            }

            // Make sure we end with a newline
            if ( !s.EndsWith('\n') )
                s = s + "\n";

            // Serialize the line
            var dat = System.Text.Encoding.UTF8.GetBytes(s);

            // Write the line
            _writepending = true;
            try
            {
                _sock.BeginSend(dat, 0, dat.Length, SocketFlags.None,
                                ar => {
                                    try
                                    {
                                        lock ( _writelock )
                                        {
                                            // Cleared before EndSend so that the _BeginSend call
                                            // that follows can start the next item.
                                            _writepending = false;
                                            _sock.EndSend(ar);
                                            _BeginSend();
                                        }
                                    }
                                    catch ( System.IO.IOException )
                                    {
                                        _Closed();
                                    }
                                    catch ( SocketException )
                                    {
                                        _Closed();
                                    }
                                    catch (Exception e)
                                    {
                                        if ( !_isdisposed )
                                        {
                                            Debug.WriteError("Exception in write: "+e);
                                            _Closed();
                                        }
                                    }
                                },
                                null);
            }
            catch (System.IO.IOException)
            {
                _Closed();
            }
            catch (SocketException)
            {
                _Closed();
            }
            catch (Exception e)
            {
                if ( !_isdisposed )
                {
                    Debug.WriteError("Error during linebasedprotocol read: "+e);
                    _Closed();
                }
            }
        }
    }

    public void Dispose()
    {
        lock ( _lock )
        {
            // Repeat calls return here, so OnDispose and the socket close happen at most once.
            if ( _isdisposed )
                return;
            _isdisposed = true;
            
            // Called while _lock is held.
            OnDispose();

            if ( _ownssocket )
                _sock.Close();

            Debug.WriteTrace("[" + this.GetType().FullName + " disposed]");
        }
    }
}
