/*
 * Carries requests and responses as length-prefixed frames over a socket, reading and writing
 * asynchronously with all state guarded by _lock. Received bytes pass through ev_readdone, which
 * fills a header byte by byte until _ParseHeader succeeds, then collects the body and dispatches
 * it to the abstract handlers, matching responses to pending callbacks by request id. Outgoing
 * frames pile up in _pending_writes and ev_writedone hands them to the socket as one batch
 * whenever no send is in flight. Any read or write failure, or a protocol violation, raises
 * ConnectionFailed and disposes the object, and every later callback sees _isdisposed and returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using Base;
using Eldelin.Broker;

using ConnectionId=System.Int32;

namespace Zalsabex.Broker.Remoting
{
	public abstract class RemotingBaseProtocol : IDisposable
	{
		enum State
		{
			ReadingHeader,
			ReadingBody,
		}

		/// <summary>
		/// Receives null with isfinal true when the connection is disposed before the final
		/// response arrives.
		/// </summary>
		protected delegate void ResponseCallback(byte[] response, bool isfinal);
		private readonly System.Net.Sockets.Socket _socket;
		readonly Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("remoting/remotingprotocolv1", "remotingdebug", Zalsabex.BitsManagement.Bits.Gate(new string[] { "zalsabex.broker.remoting_debug" }), null, null, false);
		internal readonly object _lock = new object();
		internal bool _isdisposed = false;
		/// <summary>
		/// Maps a request id to its callback until a final response for that id arrives.
		/// </summary>
		private Dictionary<int, ResponseCallback> _pending = new Dictionary<int, ResponseCallback>();
		private int _ridgen = 0;
		/// <summary>
		/// Ids freed by final responses are reused before _ridgen hands out new ones.
		/// </summary>
		private Queue<int> _freerids = new Queue<int>();
		private long _last_received_seq = 0;
		/// <summary>
		/// Counts frames, not bytes: each non-empty _Write adds one, and each fully read frame adds
		/// one to _last_received_seq.
		/// </summary>
		private long _last_sent_seq = 0;
		private int _readoff;
		/// <summary>
		/// _readoff is the next unparsed byte in _readbuf and _readcount is how many unparsed bytes
		/// remain from the last receive.
		/// </summary>
		private int _readcount;
		private byte[] _readbuf = new byte[32 * 1024];
		/// <summary>
		/// Frames not yet handed to the socket; _writebuf is the batch currently being sent, with
		/// _writeoff and _writecount tracking how much of it is left.
		/// </summary>
		private ByteBufferStream _pending_writes;
		private int _writeoff;
		private int _writecount;
		private ByteBuffer _writebuf;
		private State _state = State.ReadingHeader;
		private int _headerfill;
		/// <summary>
		/// One command byte plus two variable-length integers of at most 5 bytes each (request id
		/// and body length).
		/// </summary>
		const int MAX_FRAME_HEADER_LENGTH = 1 + 5 + 5; /* higher probably indicates packet attack */
		private byte[] _headerbuf = new byte[MAX_FRAME_HEADER_LENGTH];
		private bool _header_is_request;
		private bool _header_is_response;
		private int _header_request_cmd;
		private int _header_body_nbytes;
		private int? _header_request_rid;
		private int _header_response_rid;
		private bool _header_response_isfinal;
		private byte[] _bodybuf;
		private int _bodyfill;

		protected abstract void OnRequestReceived(int cmd, int? rid, byte[] body);
		protected abstract void OnResponseReceived(ResponseCallback callback, byte[] body, bool isfinal);

		protected System.Net.Sockets.Socket Socket { get { return _socket; } }

		public RemotingBaseProtocol(System.Net.Sockets.Socket socket)
		{
			_socket = socket;
			_socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, 1);
		}

		/// <summary>
		/// Reading starts only here, not in the constructor.
		/// </summary>
		protected virtual void Initialize()
		{
			_BeginRead();
		}

		public long LastReceivedSeq { get { return this._last_received_seq; } }
		public long LastSentSeq { get { return this._last_sent_seq; } }

		/// <summary>
		/// An empty frame is dropped without advancing _last_sent_seq. When nothing is in flight,
		/// ev_writedone decides at once whether to start sending.
		/// </summary>
		void _Write(byte[] buf, int len)
		{
			if (len == 0)
				return;

			lock (_lock)
			{
				if (this._isdisposed)
					return;

				if (this._pending_writes == null)
					this._pending_writes = new ByteBufferStream();
				this._pending_writes.Write(buf, 0, len);
				if (this._writebuf == null)
					ev_writedone();
				this._last_sent_seq++;
			}
		}

		/// <summary>
		/// When true, ev_writedone holds frames until more than 32 KiB are pending or
		/// FlushDeferredWrites forces them out.
		/// </summary>
		public virtual bool DeferWrites { get { return false; } }

		public void FlushDeferredWrites()
		{
			// Without deferral every write already started a send, so there is nothing to force.
			if (!DeferWrites) return;

			lock (_lock)
			{
				if (_writebuf == null &&
					_pending_writes != null)
				{
					ev_writedone(true);
				}
			}
		}

		/// <summary>
		/// Example: the first three requests get ids 1, 2 and 3; if id 2 then receives its final
		/// response, the next request gets 2 again.
		/// </summary>
		int _GetRequestId()
		{
			lock (_lock)
			{
				if (_freerids.Count != 0)
					return _freerids.Dequeue();

				return ++_ridgen;
			}
		}

		/// <summary>
		/// Frame layout: command byte (the receiver keeps only its low 6 bits), then a request id
		/// if bit 0x40 is set, then the body length, then the body. The array is sized for the
		/// largest header, and only pos plus the body length is written.
		/// </summary>
		protected void SendRequest(int cmd, byte[] body, ResponseCallback callback = null)
		{
			lock (_lock)
			{
				if (_isdisposed)
					return;

				var ocmd = (byte)cmd;
				var pos = 0;

				var framebody = new byte[body.Length + 1 + 2 * 5];

				// Only requests with a callback carry an id and expect responses; the others are
				// fire-and-forget.
				if (callback != null)
				{
					var rid = _GetRequestId();
					framebody[pos++] = (byte)(ocmd | 0x40);
					RemotingUtils.WriteFlexInt(rid, framebody, ref pos);
					_pending[rid] = callback;
				}
				else
					framebody[pos++] = ocmd;

				RemotingUtils.WriteFlexInt(body.Length, framebody, ref pos);
				body.CopyTo(framebody, pos);
				_Write(framebody, pos + body.Length);
			}
		}

		protected void SendResponse(int rid, byte[] body, bool isfinal = true)
		{
			lock (_lock)
			{
				if (_isdisposed)
					return;

				// Bit 0x80 marks a response and bit 0x40 marks the last response for that id; a
				// response always carries its id.
				byte cmd = (byte)(0x80 | (isfinal ? 0x40 : 0));
				var pos = 0;
				var framebody = new byte[body.Length + 1 + 2 * 5];
				framebody[pos++] = cmd;
				RemotingUtils.WriteFlexInt(rid, framebody, ref pos);
				RemotingUtils.WriteFlexInt(body.Length, framebody, ref pos);
				body.CopyTo(framebody, pos);
				_Write(framebody, pos + body.Length);
			}
		}

		void _BeginRead()
		{
			lock (_lock)
			{
				if (this._isdisposed)
					return;

				// Bytes left over in _readbuf are parsed before asking the socket for more.
				if (this._readcount > 0)
				{
					ev_readdone();
					return;
				}

				try
				{
					this._socket.BeginReceive(this._readbuf, 0, this._readbuf.Length, SocketFlags.None, delegate(IAsyncResult ar)
					{
						lock (_lock)
						{
							if (this._isdisposed)
								return;
							try
							{
								_readoff = 0;
								_readcount = this._socket.EndReceive(ar);
								// A receive of zero bytes means the peer closed the connection.
								if (_readcount == 0) /* indication that it closed */
								{
									ev_connectionfailed();
									return;
								}
								ev_readdone();
							}
							catch (System.IO.IOException)
							{
								/* disconnected */
								ev_connectionfailed();
							}
							catch (System.Net.Sockets.SocketException)
							{
								/* disconnected */
								ev_connectionfailed();
							}
							catch (ObjectDisposedException)
							{
								ev_connectionfailed();
							}
							catch (Exception e)
							{
								Log.WriteWarning("error reading connection: {0}", e);
								ev_connectionfailed();
							}
						}
					}, null);
				}
				catch (System.IO.IOException)
				{
					/* disconnected */
					ev_connectionfailed();
				}
				catch (System.Net.Sockets.SocketException)
				{
					/* disconnected */
					ev_connectionfailed();
				}
				catch (ObjectDisposedException)
				{
					ev_connectionfailed();
				}
				catch (Exception e)
				{
					this.Log.WriteWarning("error reading from connection: {0}", e);
					ev_connectionfailed();
				}
			}
		}
		void _BeginWrite()
		{
			lock (_lock)
			{
				if (this._isdisposed)
					return;

				// Nothing left in the current batch, so release it and pick up the next.
				if (_writecount == 0)
				{
					ev_writedone();
					return;
				}
				try
				{
					this._socket.BeginSend(_writebuf.Data, _writeoff, _writecount, SocketFlags.None, delegate(IAsyncResult ar)
					{
						lock (_lock)
						{
							if (this._isdisposed)
								return;
							try
							{
								var r = this._socket.EndSend(ar);
								// A send may accept only part of the batch; the rest is resent
								// from the new offset until _writecount reaches zero.
								_writeoff += r;
								_writecount -= r;
								if (_writecount != 0)
									_BeginWrite();
								else
									ev_writedone();
							}
							catch (System.IO.IOException)
							{
								/* disconnected */
								ev_connectionfailed();
							}
							catch (System.Net.Sockets.SocketException)
							{
								/* disconnected */
								ev_connectionfailed();
							}
							catch (ObjectDisposedException)
							{
								ev_connectionfailed();
							}
							catch (Exception e)
							{
								Log.WriteWarning("error writing to connection", e);
								ev_connectionfailed();
							}
						}
					}, null);
				}
				catch (System.IO.IOException)
				{
					/* disconnected */
					ev_connectionfailed();
				}
				catch (System.Net.Sockets.SocketException)
				{
					/* disconnected */
					ev_connectionfailed();
				}
				catch (ObjectDisposedException)
				{
					ev_connectionfailed();
				}
				catch (Exception e)
				{
					Log.WriteWarning("error writing to connection", e);
					ev_connectionfailed();
				}
			}
		}

		public event Action<RemotingBaseProtocol> ConnectionFailed;

		/// <summary>
		/// Handler exceptions are logged, not thrown. Dispose takes _lock again, which works
		/// because C# locks are reentrant for the thread already holding them.
		/// </summary>
		private void ev_connectionfailed()
		{
			try
			{
				OnConnectionFailed();
				Dispose();
			}
			catch (Exception e)
			{
				Log.WriteException("ev_connectionfailed", e);
			}
		}

		protected virtual void OnConnectionFailed()
		{
			var f = ConnectionFailed;
			if (f != null)
			{
				f(this);
			}
		}

		protected void OnProtocolViolation(Exception e = null)
		{
			Log.WriteWarning("protocol violation: {0}", e == null ? "unknown" : e.ToString());
			OnConnectionFailed();
			Dispose();
		}

		void ev_writedone(bool force = false)
		{
			lock (_lock)
			{
				if (this._isdisposed)
					return;

				if (this._writebuf != null)
				{
					this._writebuf.Release();
					this._writebuf = null;
				}
				// Example with deferral on: 10 KiB pending stays queued, while 40 KiB is sent at
				// once.
				var flush_pending_writes_to_socket = force || !DeferWrites || (_pending_writes != null && _pending_writes.Length > 32 * 1024);
				if ((this._pending_writes != null) && flush_pending_writes_to_socket)
				{
					// The buffer is retained before the stream is disposed, so it outlives the
					// stream; the matching Release happens when the send completes.
					this._writebuf = _pending_writes.Buffer.Retain();
					_pending_writes.Dispose();
					_pending_writes = null;
					_writeoff = 0;
					_writecount = _writebuf.Length;
					_BeginWrite();
				}
			}
		}

		/// <summary>
		/// Runs after every header byte and parses from the start each time, returning false until
		/// the command byte, optional id and length are all complete. Example: a first byte of 0x45
		/// is request command 5 with an id following.
		/// </summary>
		bool _ParseHeader()
		{
			if (_headerfill < 2)
				return false;

			var first = _headerbuf[0];
			_header_is_response = 0 != (first & 0x80);
			_header_is_request = !_header_is_response;
			int pos = 1;
			if (_header_is_request)
			{
				_header_request_cmd = (first & 0x3f);
				if ((first & 0x40) != 0)
				{
					if (!RemotingUtils.TryReadFlexInt(_headerbuf, ref pos, _headerfill, out var value))
						return false;
					_header_request_rid = value;
				}
				else
				{
					_header_request_rid = null;
				}
			}
			else
			{
				_header_response_isfinal = (first & 0x40) != 0;
				if (!RemotingUtils.TryReadFlexInt(_headerbuf, ref pos, _headerfill, out _header_response_rid))
					return false;
			}
			if (!RemotingUtils.TryReadFlexInt(_headerbuf, ref pos, _headerfill, out _header_body_nbytes))
				return false;
			return true;
		}

		protected virtual void OnReadSomething() { }

		/// <summary>
		/// If this throws while running from the receive callback, that callback's handler logs it
		/// and fails the connection.
		/// </summary>
		void ev_readdone()
		{
			while (this._readcount > 0)
			{
				OnReadSomething();

				if (_state == State.ReadingHeader)
				{
					/* If we ever receive this many bytes while
					 * decoding the header, the client is either
					 * badly broken (e.g. too many properties
					 * per instance) or an attacker trying to crash us.
					 */
					if (_headerfill == MAX_FRAME_HEADER_LENGTH)
						throw new InvalidOperationException("protocol violated");
					_headerbuf[_headerfill++] = _readbuf[_readoff++];
					_readcount--;

					if (_ParseHeader())
					{
						if (_header_body_nbytes < 0)
							throw new InvalidOperationException("protocol violated");
						/* the body buffer grows as bytes arrive, up to the announced length */
						_bodybuf = new byte[Math.Min(_header_body_nbytes, _readbuf.Length)];
						_bodyfill = 0;
						_state = State.ReadingBody;
					}
				}

				if (_state == State.ReadingBody)
				{
					var wanted = _header_body_nbytes - _bodyfill;
					var grab = Math.Min(_readcount, wanted);

					if (grab > 0)
					{
						if (_bodyfill + grab > _bodybuf.Length)
						{
							// Doubles, capped at the announced length. Example: for 100000 bytes
							// the buffer goes 32768, then 65536, then 100000.
							var newsize = Math.Min((long)_header_body_nbytes, Math.Max((long)_bodybuf.Length * 2, (long)_bodyfill + grab));
							Array.Resize(ref _bodybuf, (int)newsize);
						}
						System.Buffer.BlockCopy(_readbuf, _readoff, _bodybuf, _bodyfill, grab);
						_bodyfill += grab;
						_readcount -= grab;
						_readoff += grab;
					}

					if (_bodyfill == _header_body_nbytes)
					{
						// Counted even when a response matches no pending request.
						_last_received_seq++;
						if (_header_is_request)
						{
							OnRequestReceived(_header_request_cmd, _header_request_rid, _bodybuf);
						}
						else if (_header_is_response)
						{
							ResponseCallback callback;

							if (_pending.TryGetValue(_header_response_rid, out callback))
							{
								if (_header_response_isfinal)
								{
									// A final response frees the id before the callback runs; a
									// non-final one keeps the callback for further responses.
									_pending.Remove(_header_response_rid);
									_freerids.Enqueue(_header_response_rid);
								}
								OnResponseReceived(callback, _bodybuf, _header_response_isfinal);
							}
							else
							{
								Log.WriteWarning("got response that doesn't match up with a request rid={0}", _header_response_rid);
							}
						}

						_headerfill = 0;
						_state = State.ReadingHeader;
					}
				}
			}

			_BeginRead();
		}

		/// <summary>
		/// Closes the socket and tells every outstanding request it was abandoned.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			this._socket.Dispose();

			foreach (var entry in _pending)
			{
				entry.Value(null, true); /* null means abandoned */
			}
		}

		public void Dispose()
		{
			lock (_lock)
			{
				// Makes Dispose run only once. Async completions that arrive later see the flag
				// and do nothing.
				if (this._isdisposed)
					return;
				this._isdisposed = true;
				Dispose(true);
			}
		}
	}
}
