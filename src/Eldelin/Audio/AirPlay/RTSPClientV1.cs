/*
 * Sends RTSP/1.0 requests to one fixed endpoint over a single TcpClient and parses each response,
 * doing all socket work on a private ThreadPoolSynchronizationContext. Connect must succeed before
 * Request; otherwise Request reports a NotConnected status, while a second Connect on an open
 * stream succeeds at once. Any exception during a request calls Disconnect, which closes the
 * socket, swaps in a fresh TcpClient and raises Disconnected, so the next Connect opens a new
 * connection. Dispose is also queued on the private context, so it runs after any work already
 * posted.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;

using Base;

using Result = Base.Result;

namespace Eldelin.Audio.AirPlay
{
	// async/async-ish RTSP client.  the connection terminates at the end of each request
	// (which is necessary for the AirPlay communication).
	//
	// all async calls must return on their source thread.  this is why the code is
	// a bit verbose.
    internal class RTSPClientV1 : IDisposable
	{
		private readonly IPEndPoint _endpoint;
		private bool _isdisposed;
		private bool _disconnected;
		private NetworkStream _netstream;
		/// <summary>
		/// Sent as CSeq, starting at 1 and incremented once per request, even for a request that
		/// later fails.
		/// </summary>
		private int _cseq = 1;
		private TcpClient _tcp = new TcpClient();
		private ThreadPoolSynchronizationContext _cx;

        public RTSPClientV1(IPEndPoint endpoint)
		{
			_endpoint = endpoint;

			// The private context is started here and stopped by Dispose, and every socket
			// operation below runs on it.
			_cx = new ThreadPoolSynchronizationContext();
			_cx.Start();
		}

        public void Dispose()
        {
            _cx.Post(() =>
            {
                // The flag makes repeated Dispose calls do nothing after the first queued one has
                // run.
                if (_isdisposed)
                    return;
                _isdisposed = true;

                try { _tcp.Close(); }
                catch { }
                try { _netstream.Close(); }
                catch { }
                _cx.Stop();
            });
        }

        /// <summary>
        /// Runs on whatever thread calls it, which inside Request is the private context. The flag
        /// makes it act once until Connect clears it, so one failing request raises Disconnected
        /// only once.
        /// </summary>
        public void Disconnect()
        {
            if (_disconnected)
                return;
            _disconnected = true;
            try { _netstream?.Close(); }
            catch { }
            try { _tcp.Close(); }
            catch { }
            _netstream = null;
            // A closed TcpClient cannot connect again, so a new one is created for the next
            // Connect.
            _tcp = new TcpClient();
            if (Disconnected != null)
                Disconnected(this);
        }
        public event Action<RTSPClientV1> Disconnected;
		public IPEndPoint LocalEndPoint { get => (IPEndPoint)_tcp.Client.LocalEndPoint; }

		public void Connect(ResultCallback cb_result)
		{
		   // Captured before posting so the result can be sent back to the caller's context.
		   var cx = CallingThread.Current;
			_cx.Post(() =>
			{
				// Clearing the flag here lets a later failure call Disconnect again.
				_disconnected = false;

				// if we already have a socket, don't try to open it again
				if (_netstream != null)
				{
					cx.Post(() => cb_result(Status.Success));
					return;
				}

				try
				{
					_tcp.Connect(_endpoint);
					_netstream = _tcp.GetStream();
					cx.Post(() =>
					{
						cb_result(Status.Success);
					});
				}
				catch (SocketException s)
				{
					Log.WriteWarning("[airplay/rtsp] SocketException while connecting to RTSP server: " + s.Message);
					cx.Post(() =>
					{
						cb_result(Status.NetworkError);
					});
				}
				catch (IOException i)
				{
					Log.WriteWarning("[airplay/rtsp] IOException while connecting to RTSP server: " + i.Message);
					cx.Post(() =>
					{
						cb_result(Status.NetworkError);
					});
				}
				catch (ObjectDisposedException o)
				{
					Log.WriteWarning("[airplay/rtsp] ObjectDisposedException while connecting to RTSP server: " + o.Message);
					cx.Post(() =>
					{
						// An ObjectDisposedException is reported as NetworkTimeout rather than
						// NetworkError.
						cb_result(Status.NetworkTimeout);
					});
				}
				catch (Exception e)
				{
					Log.WriteWarning("[airplay/rtsp] Exception while connecting to RTSP server: " + e);
					cx.Post(() =>
					{
						cb_result(Status.UnexpectedError);
					});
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
					if (_netstream == null)
					{
						cx.Post(() =>
						{
							cb_result(new Status("NotConnected"));
						});
						return;
					}

					RTSPResponse response = new RTSPResponse();

					StringBuilder r = new StringBuilder();
					r.Append(request.Method + " " + request.Path + " RTSP/1.0\r\n");
					foreach (var pair in request.Headers)
						r.Append(pair.Key + ": " + pair.Value + "\r\n");
					// Content-Length is added after the caller's headers and CSeq, and only when
					// there is a body; Data wins over StringData if both are set.
					r.Append("CSeq: " + _cseq++ + "\r\n");

					byte[] req_data = null;
					if (request.Data != null)
						req_data = request.Data;
					else if (request.StringData != null)
						req_data = System.Text.Encoding.UTF8.GetBytes(request.StringData);

					if (req_data != null)
						r.Append("Content-Length: " + req_data.Length + "\r\n");

					r.Append("\r\n");

					if (!request.Quiet)
					{
						if (request.Data != null)
							Log.WriteTrace("[airplay/rtsp] REQUEST {0}\n    {1}\n{2}", _endpoint, r.ToString().Replace("\r\n", "\n    "), Utils.ToXxd(request.Data, 0, request.Data.Length));
						else if (request.StringData != null)
							Log.WriteTrace("[airplay/rtsp] REQUEST {0}\n    {1}\n{2}", _endpoint, r.ToString().Replace("\r\n", "\n    "), request.StringData);
						else
							Log.WriteTrace("[airplay/rtsp] REQUEST {0}\n    {1}", _endpoint, r.ToString().Replace("\r\n", "\n    "));
					}

					byte[] hb = Encoding.UTF8.GetBytes(r.ToString());
					// The header and the body go out as two writes and are then flushed together.
					_netstream.Write(hb, 0, hb.Length);

					if (req_data != null)
						_netstream.Write(req_data, 0, req_data.Length);

					_netstream.Flush();

					// read header
					byte[] rb = new byte[32768];
					// The header is read one byte at a time so that no body byte is consumed here;
					// the buffer starts at 32768 bytes and doubles whenever it fills.
					int rb_pos = 0;
					// The loop stops once more than four bytes have been read and the last four
					// are CR LF CR LF, the blank line that ends the header.
					do
					{
						if (rb_pos == rb.Length)
						{
							byte[] tmp = new byte[rb.Length * 2];
							rb.CopyTo(tmp, 0);
							rb = tmp;
						}

						int x = _netstream.ReadByte();
						if (x < 0)
							throw new Exception("short read");
						rb[rb_pos++] = (byte)x;
					} while (rb_pos <= 4 || rb[rb_pos - 1] != '\n' || rb[rb_pos - 2] != '\r' || rb[rb_pos - 3] != '\n' || rb[rb_pos - 4] != '\r');

					// Splitting on CRLF with empty entries removed drops the terminating blank
					// line, leaving the status line first and one header per element.
					var headers = Encoding.UTF8.GetString(rb, 0, rb_pos).Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
					// Splitting into at most three parts keeps a reason phrase that contains
					// spaces whole in StatusText.
					var firstline = headers[0].Split(new char[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);

					string proto = firstline[0];
					if (proto != "RTSP/1.0")
						throw new FormatException("invalid protocol: '" + proto + "'");
					response.Status = Utils.ParseInt(firstline[1]);
					if (firstline.Length > 2)
						response.StatusText = firstline[2];

					for (int i = 1; i < headers.Length; i++)
					{
						var h = headers[i];
						int sep = h.IndexOf(':');
						if (sep == -1)
							throw new FormatException("invalid header");
						string key = h.Substring(0, sep);
						string value = h.Substring(sep + 1).Trim();
						// If a header name repeats, only its last value is kept.
						response.Headers[key] = value;
					}

					if (response.Headers.ContainsKey("Content-Length"))
					{
						int len = Utils.ParseInt(response.Headers["Content-Length"]);
						if (len < 0)
							throw new FormatException("invalid content length");

						// read the body in chunks so that memory only grows with the data actually received
						using (var body = new MemoryStream())
						{
							// A Content-Length of 0 gives a zero-size chunk and skips the loop,
							// leaving Data as an empty array; without the header Data stays null.
							byte[] chunk = new byte[Math.Min(len, 32768)];
							while (len > 0)
							{
								// Read may return fewer bytes than asked, so the loop runs until
								// len reaches zero, and a zero return ends the request as a short
								// read.
								int x = _netstream.Read(chunk, 0, Math.Min(len, chunk.Length));
								if (x <= 0)
									throw new Exception("Short read");
								body.Write(chunk, 0, x);
								len -= x;
							}
							response.Data = body.ToArray();
						}
					}

					if (!request.Quiet)
					{
						Log.WriteTrace("[airplay/rtsp] RESPONSE Status={0} {1}", response.Status, response.StatusText);
						Log.WriteTrace("[airplay/rtsp] Headers:\n    {0}\n", String.Join("\n    ", response.Headers.Select(x => x.Key + ": " + x.Value)));

						try
						{
							// StringData decodes Data, so when there is no body the getter throws
							// on the null array and the catch finds nothing to dump either.
							if (response.StringData != null && response.StringData.Length > 0)
								Log.WriteTrace("[airplay/rtsp] Data:\n{0}", response.StringData);
						}
						catch
						{
							if (response.Data != null && response.Data.Length > 0)
								Log.WriteTrace("[airplay/rtsp] Data:\n{0}", Utils.ToXxd(response.Data, 0, response.Data.Length));
						}
					}

					// Read from the live socket so callers see the local address and port this
					// request used.
					response.LocalEndPoint = (IPEndPoint)_tcp.Client.LocalEndPoint;
					cx.Post(() =>
					{
						cb_result(response);
					});
				}
				catch (SocketException s)
				{
					// Each failure path disconnects before posting the result, so Disconnected has
					// already been raised when the callback runs.
					Disconnect();
					Log.WriteWarning("[airplay/rtsp] SocketException in RTSP request: " + s.Message);
					cx.Post(() =>
					{
						cb_result(Status.NetworkError);

					});
				}
				catch (IOException i)
				{
					Disconnect();
					Log.WriteWarning("[airplay/rtsp] IOException in RTSP request: " + i.Message);
					cx.Post(() =>
					{
						cb_result(Status.NetworkError);
					});
				}
				catch (ObjectDisposedException o)
				{
					Disconnect();
					Log.WriteWarning("[airplay/rtsp] ObjectDisposedException in RTSP request: " + o.Message);
					cx.Post(() =>
					{
						cb_result(Status.NetworkTimeout);
					});
				}
				catch (Exception e)
				{
					Disconnect();
					Log.WriteWarning("[airplay/rtsp] Exception in RTSP request: " + e);
					cx.Post(() =>
					{
						cb_result(Status.UnexpectedError);
					});
				}
			});
		}
	}
}
