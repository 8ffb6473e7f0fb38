/*
 * Sends RTSP/1.0 requests to one fixed endpoint over a single TCP connection and parses each
 * reply. Connect, Request and Dispose queue their socket work on a private
 * ThreadPoolSynchronizationContext. Each result is posted back to the CallingThread context
 * captured when the method was called. Any request failure calls Disconnect, which raises
 * Disconnected once; the next Connect then closes the stale stream and opens with a fresh
 * TcpClient. Each request writes the headers and then the body, reads the reply headers up to the
 * blank line, and then reads a Content-Length body.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;

using Eldelin;

using Zalsabex.Http;

using Base;

namespace Zalsabex.Audio.AirPlay
{
	class RTSPClientV1 : IDisposable
	{
		public event Action<RTSPClientV1> Disconnected;

		private TcpClient _tcp = new TcpClient();

		private readonly IPEndPoint _endpoint;

		private bool _isdisposed;
        private bool _disconnected;

		private NetworkStream _netstream;

		/// <summary>
		/// Each request takes the next number, starting at 1, and the number stays used even when
		/// the send later fails.
		/// </summary>
		private int _cseq = 1;
		private ThreadPoolSynchronizationContext _cx = new ThreadPoolSynchronizationContext();

		public RTSPClientV1(IPEndPoint endpoint)
		{
			_endpoint = endpoint;
			_cx.Start();
		}

        public void Dispose()
        {
            // Cleanup is posted to the worker context like every other operation, and _isdisposed
            // makes a second Dispose do nothing there. Stopping the context is the last step.
            _cx.Post(() =>
            {
                if (_isdisposed)
                    return;

                _isdisposed = true;

                try { _tcp.Close(); } catch { }
                try { _netstream.Close(); } catch { }

                _cx.Stop();
            });
        }

        public void Disconnect()
        {
            // Disconnected is raised once per connection, and Connect clears the flag again.
            if (_disconnected)
                return;
            _disconnected = true;
            if (Disconnected != null)
                Disconnected(this);
        }

        public IPEndPoint LocalEndPoint { get { return (IPEndPoint)_tcp.Client.LocalEndPoint; } }

        public void Connect(ResultCallback cb_result)
        {
            // Captured here so cb_result runs on the caller's context rather than on the worker.
            var cx = CallingThread.Current;
			_cx.Post(() =>
			{
                // A closed TcpClient cannot connect again, so after a disconnect both the stream
                // and the client are replaced before connecting.
                if (_disconnected && _netstream != null)
                {
                    try { _netstream.Close(); } catch { }
                    try { _tcp.Close(); } catch { }
                    _netstream = null;
                    _tcp = new TcpClient();
                }
                _disconnected = false;

				// Already connected: success is reported without reconnecting.
				if (_netstream != null)
				{
					cx.Post(() => cb_result(Status.Success));
					return;
				}

				try
				{
					_tcp.Connect(_endpoint);
					_netstream = _tcp.GetStream();

					cx.Post(() => cb_result(Status.Success));
				}
				catch (SocketException x)
				{
					Log.WriteWarning("[airplay/rtsp] SocketException while connecting to RTSP server: " + x.Message);
					cx.Post(() => cb_result(Status.NetworkError));
				}
				catch (IOException x)
				{
					Log.WriteWarning("[airplay/rtsp] IOException while connecting to RTSP server: " + x.Message);
					cx.Post(() => cb_result(Status.NetworkError));
				}
				catch (ObjectDisposedException x)
				{
					Log.WriteWarning("[airplay/rtsp] ObjectDisposedException while connecting to RTSP server: " + x.Message);
					// A socket disposed during the connect is reported as a timeout, not as a
					// network error.
					cx.Post(() => cb_result(Status.NetworkTimeout));
				}
				catch (Exception x)
				{
					Log.WriteWarning("[airplay/rtsp] Exception while connecting to RTSP server: " + x);
					cx.Post(() => cb_result(Status.UnexpectedError));
				}
			});
		}
		
		public void Request(RTSPRequest request, ResultCallback<RTSPResponse> cb_result)
		{
            var cx = CallingThread.Current;
			_cx.Post(() =>
			{
				try
				{
					// With no stream, nothing is sent and no CSeq number is used.
					if (_netstream == null)
					{
						cx.Post(() => cb_result(new Status("NotConnected")));
						return;
					}
	
					var response = new RTSPResponse();
	
					var req = new StringBuilder();
					req.Append(request.Method + " " + request.Path + " RTSP/1.0\r\n");
					foreach (var h in request.Headers)
						req.Append(h.Key + ": " + h.Value + "\r\n");
					req.Append("CSeq: " + _cseq++ + "\r\n");
					byte[] dataBytes = null;
					// Data wins over StringData when both are set. With neither set, no body and
					// no Content-Length are sent.
					if (request.Data != null)
						dataBytes = request.Data;
					else if (request.StringData != null)
						dataBytes = Encoding.UTF8.GetBytes(request.StringData);
					if (dataBytes != null)
						req.Append("Content-Length: " + dataBytes.Length + "\r\n");
					req.Append("\r\n");
	
					if (!request.Quiet)
					{
						if (request.Data != null)
						{
							Log.WriteTrace("[airplay/rtsp] REQUEST {0}\n    {1}\n{2}", _endpoint, req.ToString().Replace("\r\n", "\n    "), Eldelin.Utils.ToXxd(request.Data, 0, request.Data.Length));
						}
						else if (request.StringData != null)
						{
							Log.WriteTrace("[airplay/rtsp] REQUEST {0}\n    {1}\n{2}", _endpoint, req.ToString().Replace("\r\n", "\n    "), request.StringData);
						}
						else
						{
							Log.WriteTrace("[airplay/rtsp] REQUEST {0}\n    {1}", _endpoint, req.ToString().Replace("\r\n", "\n    "));
						}
					}

					var reqBytes = Encoding.UTF8.GetBytes(req.ToString());
					_netstream.Write(reqBytes, 0, reqBytes.Length);
					if (dataBytes != null)
						_netstream.Write(dataBytes, 0, dataBytes.Length);
					_netstream.Flush();
	
					// The headers are read one byte at a time so no body bytes are pulled past the
					// blank line. A full buffer doubles, for example 32768 to 65536.
					var buffer = new byte[32768];
	
					var bytesInBuffer = 0;
					// The loop stops only when more than four bytes are buffered and the last four
					// are CR LF CR LF.
					do
					{
						if (bytesInBuffer == buffer.Length)
						{
							var newBuffer = new byte[buffer.Length * 2];
							buffer.CopyTo(newBuffer, 0);
							buffer = newBuffer;
						}

						var newByte = _netstream.ReadByte();
						if (newByte < 0)
						{
							throw new Exception("short read");
						}
						buffer[bytesInBuffer++] = (byte)newByte;
					} while (bytesInBuffer <= 4 || buffer[bytesInBuffer - 1] != '\n' || buffer[bytesInBuffer - 2] != '\r' || buffer[bytesInBuffer - 3] != '\n' || buffer[bytesInBuffer - 4] != '\r');
	
					var responseHeaders = Encoding.UTF8.GetString(buffer, 0, bytesInBuffer).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
	
					// Splitting into at most 3 parts keeps spaces in the status text, e.g.
					// "RTSP/1.0 453 Not Enough Bandwidth".
					var status = responseHeaders[0].Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
					var protocol = status[0];

					if (protocol != "RTSP/1.0")
						throw new FormatException("invalid protocol: '" + protocol + "'");
					response.Status = Base.Utils.ParseInt(status[1]);
					if (status.Length > 2)
						response.StatusText = status[2];
	
					for (var header_idx = 1; header_idx < responseHeaders.Length; ++header_idx)
					{
						var h = responseHeaders[header_idx];
						var colon = h.IndexOf(':');
						if (colon == -1)
							throw new FormatException("invalid header");
						var key = h.Substring(0, colon);
						// Only the value is trimmed. A repeated header keeps its last value.
						var value = h.Substring(colon + 1).Trim();
						response.Headers[key] = value;
					}
	
					if (response.Headers.ContainsKey("Content-Length"))
					{
						// A Content-Length of 0 makes a zero-length chunk, so the loop is skipped
						// and Data is an empty array. Larger bodies are read in chunks of at most
						// 32768 bytes, and a read of zero bytes throws.
						var bytesLeft = Base.Utils.ParseInt(response.Headers["Content-Length"]);
						if (bytesLeft < 0)
							throw new FormatException("invalid content length");
						using (var body = new MemoryStream())
						{
							var chunk = new byte[Math.Min(bytesLeft, 32768)];
							while (bytesLeft > 0)
							{
								var n = _netstream.Read(chunk, 0, Math.Min(bytesLeft, chunk.Length));
								if (n <= 0)
									throw new Exception("Short read");
								body.Write(chunk, 0, n);
								bytesLeft -= n;
							}
							response.Data = body.ToArray();
						}
					}
	
					if (!request.Quiet)
					{
						Log.WriteTrace("[airplay/rtsp] RESPONSE Status={0} {1}", response.Status, response.StatusText);
						Log.WriteTrace("[airplay/rtsp] Headers:\n    {0}\n", string.Join("\n    ", response.Headers.Select(x => x.Key + ": " + x.Value)));
						try
						{
							// If reading StringData throws, the catch falls back to a hex dump, so
							// logging never fails the request.
							var s = response.StringData;
							if (s != null && s.Length > 0)
								Log.WriteTrace("[airplay/rtsp] Data:\n{0}", s);
						}
						catch
						{
							if (response.Data != null && response.Data.Length > 0)
								Log.WriteTrace("[airplay/rtsp] Data:\n{0}", Eldelin.Utils.ToXxd(response.Data, 0, response.Data.Length));
						}
					}
	
					// Set before posting so the callback sees the socket's local address.
					response.LocalEndPoint = (IPEndPoint)_tcp.Client.LocalEndPoint;
					cx.Post(() => cb_result(response));
				}
				catch (SocketException x)
				{
					// Every failure marks the connection as disconnected, so the next Connect
					// rebuilds it instead of reusing a stream in an unknown state.
					Disconnect();
					Log.WriteWarning("[airplay/rtsp] SocketException in RTSP request: " + x.Message);
					cx.Post(() => cb_result(Status.NetworkError));
				}
				catch (IOException x)
				{
					Disconnect();
					Log.WriteWarning("[airplay/rtsp] IOException in RTSP request: " + x.Message);
					cx.Post(() => cb_result(Status.NetworkError));
				}
				catch (ObjectDisposedException x)
				{
					Disconnect();
					Log.WriteWarning("[airplay/rtsp] ObjectDisposedException in RTSP request: " + x.Message);
					cx.Post(() => cb_result(Status.NetworkTimeout));
				}
				catch (Exception x)
				{
					Disconnect();
					Log.WriteWarning("[airplay/rtsp] Exception in RTSP request: " + x);
					cx.Post(() => cb_result(Status.UnexpectedError));
				}
			});
		}
	}
}
