using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Base;

namespace Eldelin.Audio.Valbedor
{
	public class LineBasedProtocol : IDisposable
	{
		public delegate void ClosedDelegate();
		private bool _isdisposed;
		private Dictionary<string, ResponseReceivedDelegate> _pending = new Dictionary<string, ResponseReceivedDelegate>();
		private long _rid;
		private object _lock = new object();
		protected CallingThread _cx = new CallingThread();
		private Socket _sock;
		private IPEndPoint _remoteep;
		private MemoryStream _linebuf = new MemoryStream();
		private bool _ownssocket;
		private bool _writepending;
		private object _writelock = new object();
		private Queue<object> _writequeue = new Queue<object>();
		public IPEndPoint RemoteEndPoint { get { return _remoteep; } }

		public event ClosedDelegate Closed;

		public LineBasedProtocol(Socket sock, bool ownssocket)
		{
			_sock = sock;
			try {
				_sock.NoDelay = true;
			} catch( Exception e ) {
				Debug.WriteWarning("[linebasedprotocol] failed to set nodelay: " + e.Message);
			}
			_ownssocket = ownssocket;
			_remoteep = (IPEndPoint)_sock.RemoteEndPoint;
		}

		protected virtual void OnStart()
		{
			// Starting is now a separate step so the derived class can
			// set its state up. What can happen is the BeginReceive
			// comes back and we call a virtual. While that probably
			// works in all cases, it's very hard to get right in the
			// derived so we should call before the BeginReceive.
		}

		public void Start()
		{
			OnStart();
			_BeginReceive();
		}

		protected virtual bool RequestSilenceTrace(string line) { return false; }
		protected virtual void OnRequestRecieved(string line, SendResponseDelegate responder)
		{
			Debug.WriteWarning("Unhandled request: " + line);
		}
		protected virtual bool UnsolicitedSilenceTrace(string line) { return false; }
		protected virtual void OnUnsolicitedData(string line) { }

		protected bool IsDisposed
		{
			get {
				return _isdisposed;
			}
		}

		public void Close()
		{
			_Closed();
			Dispose();
		}

		private void _BeginReceive()
		{
			byte[] buf = new byte[1024];

			try {
				_sock.BeginReceive(buf, 0, buf.Length, SocketFlags.None, delegate(IAsyncResult ar){
					try {
						int got = _sock.EndReceive(ar);
						if( got > 0 ) {
							_linebuf.Write(buf, 0, got);

							// Scan for lines - just look for newlines in the
							// buffer and decode them into lines. Anything remaining
							// at the end gets saved in the buffer.
							byte[] data = _linebuf.ToArray();
							int idx = 0;
							for( int i = 0 ; i < data.Length ; ++i ) {
								if( data[i] == 10 ) {
									string line = Encoding.UTF8.GetString(data, idx, i - idx);
									_HandleIncomingLine(line);
									idx = i+1;
								}
							}
							
							_linebuf = new MemoryStream();
							_linebuf.Write(data, idx, data.Length-idx);
						
							_BeginReceive();

						} else {
							_Closed();
						}
					} catch( IOException ) {
						_Closed();
					} catch( SocketException ) {
						_Closed();
					} catch( Exception e ) {
						// Ignore exceptions after disposal, since the socket is often null.
						if( !_isdisposed ) {
							Debug.WriteError("Error during linebasedprotocol read: " + e);
							_Closed();
						}
					}
				}, null);
			} catch( IOException ) {
				_Closed();
			} catch( SocketException ) {
				_Closed();
			} catch( Exception e ) {
				// Ignore exceptions after disposal, since the socket is often null.
				if( !_isdisposed ) {
					Debug.WriteError("Error during linebasedprotocol read: " + e);
					_Closed();
				}
			}
		}

		void _HandleIncomingLine(string line)
		{
			if( line.Length == 0 ) {
				return;
			}

			List<Thunk> toinvoke = new List<Thunk>();

			lock( _lock ) {
				string cmd;
				string rid;

				switch( line[0] )
				{
				case '!': // final response
					if( _ParseLinePrefix(line, out cmd, out rid) ) {
						_ResponseReceived(rid, cmd, true, toinvoke);
						_Remove(rid);
					}
					break;
				case '+': // interim response
					if( _ParseLinePrefix(line, out cmd, out rid) ) {
						_ResponseReceived(rid, cmd, false, toinvoke);
					}
					break;
				case ':': // request
					if( _ParseLinePrefix(line, out cmd, out rid) ) {
						_DispatchRequest(rid, cmd, toinvoke);
					}
					break;
				case '*': // unsolicited data
					cmd = line.Substring(1);
					_DispatchUnsolicited(cmd, toinvoke);
					break;
				default:
					Debug.WriteTrace("[valbedor] ["+RemoteEndPoint?.ToString()+"] GOT INVALID "+line);
					break;
				}
			}

			foreach( Thunk thunk in toinvoke ) {
				thunk();
			}
		}

		private void _DispatchUnsolicited(string cmd, ICollection<Thunk> toinvoke)
		{
			if( cmd.Length == 0 ) {
				return;
			}
			toinvoke.Add(delegate() {
				// Unsolicited data may be interleaved with responses, so it is queued in
				// order from within the parser and then posted to the calling thread.
				_cx.Post(delegate() {
					// Exception wrapper
					try {
						if( !UnsolicitedSilenceTrace(cmd.Trim()) ) {
							Debug.WriteTrace("[valbedor] ["+RemoteEndPoint?.ToString()+"] GOT UNSOLICITED "+cmd);
						}
						OnUnsolicitedData(cmd.Trim());
					} catch (LineParseException e) {
						Debug.WriteWarning("Failed to parse unsolicited ["+cmd+"]:"+e);
					} catch (Exception e) {
						Debug.WriteWarning("Failure while processing unsolicited ["+cmd+"]:"+e);
					}
				});
			});
		}

		private void _ResponseReceived(string rid, string cmd, bool isfinal, ICollection<Thunk> toinvoke)
		{
			ResponseReceivedDelegate del;
			if( _pending.TryGetValue(rid, out del) ) {
				toinvoke.Add(delegate() {
					del(cmd, isfinal);
				});
			}
		}

		private void _Remove(string rid)
		{
			lock( _lock ) {
				_pending.Remove(rid);
			}
		}

		protected void PreDispatchRespond(string rid, bool isf, string res)
		{
			char c = isf ? '!' : '+';
			_QueueWrite(c + rid + c + res);
		}

		protected virtual bool OnPreDispatchRequest(string rid, string cmd) { return false; }

		private void _DispatchRequest(string rid, string cmd, ICollection<Thunk> toinvoke)
		{
			// A pre-dispatch allows the derived class to respond without being totally
			// async. Things must be reentrant-friendly as this occurs on the socket thread
			// and it will block socket livelihood until processing is complete.
			toinvoke.Add(delegate() {
				if( OnPreDispatchRequest(rid, cmd) ) {
					return;
				}

				// Most requests are handled on the main thread for proper serialization
				// and ease of development.
				_cx.Post(delegate() {

					// Exception wrapper
					try {
						bool silent = RequestSilenceTrace(cmd);
						if( !silent ) {
							Debug.WriteTrace("[valbedor] ["+RemoteEndPoint?.ToString()+"] GOT REQUEST "+cmd);
						}

						OnRequestRecieved(cmd.Trim(), delegate(string res, bool isf, bool st) {
							char c = isf ? '!' : '+';
							_QueueWrite(c + rid + c + res);

							if( !silent && !st ) {
								// Pack the command into 24 chars for header.
								Debug.WriteTrace("[valbedor] ["+RemoteEndPoint?.ToString()+"] SENT RESPONSE TO "
									+"["+_Pack(cmd, 24)+"] "+res);
							}
						});
					} catch (LineParseException e) {
						Debug.WriteWarning("Failed to parse request ["+cmd+"]:"+e);
					} catch (Exception e) {
						Debug.WriteWarning("Failure while processing request ["+cmd+"]:"+e);
					}
				});
			});
		}

		string _Pack(string cmd, int p)
		{
			if( cmd.Length > p ) {
				cmd = cmd.Substring(0,p-2)+"..";
			}
			return cmd;
		}

		// Parses ID from :reqid:line.
		private bool _ParseLinePrefix(string line, out string cmd, out string rid)
		{
			int prefixlen = 0;
			cmd = null;
			rid = "";

			prefixlen = line.IndexOf(line[0], 1);
			if( prefixlen == -1 ) {
				_ReportInvalidLine(line);
				return false;
			}

			rid = line.Substring(1, prefixlen-1);
			cmd = line.Substring(prefixlen+1);
			return true;
		}

		private void _ReportInvalidLine(string line)
		{
			Debug.WriteWarning("Invalid line: " + line);
		}

		private void _Closed()
		{
			bool doit;
			lock( _lock ) {
				doit = _isdisposed;
			}

			// We're supposed to dispose server side, but I was nervous that there may be users of this class that don't.
			Dispose();

			// _isdisposed switches once and is never directly consumed outside a lock.
			if( !doit ) {
				_cx.Post(delegate() {
					if( Closed != null ) {
						Closed();
					}
				});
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
			CallingThread cx = new CallingThread();

			long rid;
			lock( _lock ) {
				rid = _rid++;
			}

			if( !silencetrace ) {
				Debug.WriteTrace("[valbedor] ["+RemoteEndPoint?.ToString()+"] SENT REQUEST "+line);
			}

			if( del == null ) {
				// No response processing.
				_QueueWrite("::"+line);
				return;
			}

			lock( _lock ) {
				_pending[rid.ToString()] = delegate(string l, bool isf) {
					// Response processing must park back on the calling thread.
					cx.Post(delegate() { 
						if( !silencetrace ) {
							Debug.WriteTrace("[valbedor] ["+RemoteEndPoint?.ToString()+"] GOT RESPONSE "+l);
						}
						del(l, isf);
					});
				};
			}

			_QueueWrite(":"+rid.ToString()+":"+line);
		}

		public void SendUnsolicited(string line)
		{
			SendUnsolicited(line, false);
		}

		public void SendUnsolicited(string line, bool silencetrace)
		{
			if( !silencetrace ) {
				Debug.WriteTrace("[valbedor] ["+RemoteEndPoint?.ToString()+"] SENT UNSOLICITED "+line);
			}

			if( line.Length == 0 ) {
				return;
			}

			if( line[0] == '+' || line[0] == '!' || line[0] == ':' ) {
				throw new ArgumentException("line");
			}
			_QueueWrite("*"+line);
		}

		protected virtual void OnDispose() { 
		}

		protected void WaitForWritesToFlush()
		{
			if( _isdisposed ) {
				return;
			}
			using( ManualResetEvent mre = new ManualResetEvent(false) ) {
				_QueueWrite(new Thunk(() => {
					mre.Set();
				}));
				mre.WaitOne(1000, false);
			}
		}

		private void _QueueWrite(object line_or_thunk)
		{
			if( _isdisposed ) {
				return;
			}
			lock( _writelock ) {
				_writequeue.Enqueue(line_or_thunk);
				_BeginSend();
			}
		}

		private void _BeginSend()
		{
			if( _isdisposed ) {
				return;
			}
			lock( _writelock ) {
				if( _writepending ) {
					return;
				}

				if( _writequeue.Count == 0 ) {
					return;
				}

				object top = _writequeue.Dequeue();

				string sendline = "";
				if( top is string ) {
					// send line
					sendline = (string)top;
				} else if( top is Thunk ) {
					// process thunk
					try {
						((Thunk)top)();
					} catch( Exception e ) {
						Debug.WriteError("LineBasedProtocol thunk failed: "+e);
					}
					// no wait on data transfer, just issue back immediately.
					_BeginSend(); 
					return;
				}

				if( !sendline.EndsWith("\n") ) {
					sendline = sendline + "\n";
				}
				byte[] buf = Encoding.UTF8.GetBytes(sendline);

				_writepending = true;
				try {
					_sock.BeginSend(buf, 0, buf.Length, SocketFlags.None, delegate(IAsyncResult ar) {
						try {
							lock( _writelock ) {
								_writepending = false;
								_sock.EndSend(ar);
								_BeginSend();
							}
						} catch( IOException ){
							_Closed();
						} catch( SocketException ) {
							_Closed();
						} catch( Exception e ) {
							if( !_isdisposed ) {
								Debug.WriteError("Exception in write: " + e);
								_Closed();
							}
						}
					}, null);
				} catch( IOException ){
					_Closed();
				} catch( SocketException ) {
					_Closed();
				} catch( Exception e ) {
					if( !_isdisposed ) {
						Debug.WriteError("Error during linebasedprotocol read: " + e);
						_Closed();
					}
				}
			}
		}

		public delegate void ResponseReceivedDelegate(string s, bool isfinal);
		public delegate void SendResponseDelegate(string s, bool isfinal, bool silencetrace);

		public void Dispose()
		{
			lock( _lock ) {
				if( _isdisposed ) {
					return;
				}
				_isdisposed = true;
				OnDispose();
				if( _ownssocket ) {
					_sock.Close();
				}
				Debug.WriteTrace("["+GetType().FullName+" disposed]");
			}
		}

	}
}
