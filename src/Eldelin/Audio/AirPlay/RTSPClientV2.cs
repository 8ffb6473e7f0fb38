/*
 * Defines the RTSP request and response objects and a client that talks to one endpoint over a
 * persistent TCP connection, optionally encrypting the whole stream through an EncryptionContext.
 * Connect, Request and Dispose each queue their work on a private ThreadPoolSynchronizationContext
 * and post results back to the caller's context, so all socket use is serialized. Request writes
 * the full request as one buffer, then feeds each read to _tryparse. _tryparse keeps ciphertext
 * and plaintext in growing buffers across calls and returns a response once a header and its full
 * body are present. Disconnect only marks the client and raises Disconnected; the socket, buffers
 * and encryption state are torn down at the next Connect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.IO;
using Base;

namespace Eldelin.Audio.AirPlay
{
    /// <summary>
    /// A plain holder that the clients read to build a request; the clients add CSeq and
    /// Content-Length themselves, and Data takes precedence over StringData.
    /// </summary>
    class RTSPRequest
    {
        public RTSPRequest (string method, string path)
        {
            Method = method;
            Path = path;
            Headers = new Dictionary<string, string>();
        }
        public string Method { get; set; }
        public string Path { get; set; }

        public Dictionary<string, string> Headers { get; set; }
        /// <summary>
        /// When true, the clients skip trace logging for both the request and its response.
        /// </summary>
        public bool Quiet { get; set; }
        public string StringData { get; set; }
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// Filled in only by the clients, hence the internal setters.
    /// </summary>
    class RTSPResponse
    {
        public RTSPResponse ()
        {
            _headers = new Dictionary<string, string> ();
        }

        public int Status { get; internal set; }
        public string StatusText { get; internal set; }
        public IPEndPoint LocalEndPoint { get; internal set; }
        public byte[] Data { get; internal set; }

        private Dictionary<string, string> _headers;
        public IDictionary<string, string> Headers { get { return _headers; } }

        private string _stringdata;

        /// <summary>
        /// Decodes Data as UTF-8 on first read and caches the text; when Data is null the decode
        /// throws and nothing is cached.
        /// </summary>
        public string StringData
        {
            get
            {
                if (_stringdata != null)
                    return _stringdata;
                return _stringdata = Encoding.UTF8.GetString (Data);
            }
        }
    }

	class RTSPClientV2 : IDisposable
    {
        private IPEndPoint _endpoint;
        private bool _isdisposed;
		private bool _disconnected;
		private TcpClient _tcp = new TcpClient();
        private NetworkStream _netstream;
        private ThreadPoolSynchronizationContext _cx = new ThreadPoolSynchronizationContext ();
        private int _cseq = 1;
        /// <summary>
        /// Ciphertext received but not yet decrypted, with _ctextcount valid bytes; it starts at 32
        /// KiB and doubles as needed.
        /// </summary>
        private byte[] _ctextbuf = new byte[32 * 1024];
        private int _ctextcount;
        /// <summary>
        /// Plaintext waiting to be parsed, with _parsecount valid bytes; bytes left after one
        /// response stay at the front for the next call.
        /// </summary>
        private byte[] _parsebuf = new byte[32 * 1024];
        private int _parsecount;
        /// <summary>
        /// Null until InitEncryption; once set, every request is encrypted and every read is
        /// decrypted through it.
        /// </summary>
        private EncryptionContext _enc_ctx;

        public RTSPClientV2 (IPEndPoint endpoint)
        {
            _endpoint = endpoint;
            _cx.Start ();
        }

        public void Dispose ()
        {
            _cx.Post (() =>
            {
                if (_isdisposed)
                    return;
                _isdisposed = true;
                try { _tcp.Close (); } catch {}
                try { _netstream.Close (); } catch {}

                if (_enc_ctx != null)
                    _enc_ctx.Dispose ();

                _cx.Stop ();
            });
        }

		/// <summary>
		/// Unlike RTSPClientV1, this closes nothing: it sets the flag and raises the event once,
		/// and the next Connect finds the flag set with a live stream and rebuilds the connection.
		/// </summary>
		public void Disconnect()
		{
			if (_disconnected)
				return;
			_disconnected = true;
			if (Disconnected != null)
				Disconnected(this);
		}

		public event Action<RTSPClientV2> Disconnected;

		public IPEndPoint LocalEndPoint
		{
			get { return (IPEndPoint) _tcp.Client.LocalEndPoint; }
		}
		
        public void Connect (ResultCallback cb_result)
        {
            var source_cx = CallingThread.Current;

            _cx.Post (() =>
            {
                // A stream left over from a connection marked disconnected is closed and replaced,
                // and both buffers and the encryption context are cleared, so the new connection
                // starts empty and unencrypted.
                if (_netstream != null && _disconnected)
                {
                    try { _tcp.Close (); } catch {}
                    try { _netstream.Close (); } catch {}
                    _netstream = null;
                    _tcp = new TcpClient ();
                    _parsecount = 0;
                    _ctextcount = 0;
                    if (_enc_ctx != null)
                        _enc_ctx.Dispose ();
                    _enc_ctx = null;
                }
				_disconnected = false;

                // An open stream that was not marked disconnected is reused and reported as
                // success.
                if (_netstream != null)
                {
                    source_cx.Post (() => cb_result (Status.Success));
                    return;
                }
                try {
                    _tcp.Connect (_endpoint);
                    // Both timeouts come from a setting that defaults to 10 * 1000 = 10000 ms; a
                    // blocking read or write that runs past it raises an IOException, which
                    // Request turns into Disconnect and NetworkError.
                    _tcp.ReceiveTimeout = _tcp.SendTimeout = Bits.Get ("zalsabex.broker.transport.airplay_rtsp_socket_timeout_ms").GetInt (10 * 1000);
                    _netstream = _tcp.GetStream ();
                    source_cx.Post (() => cb_result (Status.Success));
                } catch (SocketException e) {
                    Log.WriteWarning ("[airplay/rtsp] SocketException while connecting to RTSP server: " + e.Message);
                    source_cx.Post (() => cb_result (Status.NetworkError));
                } catch (IOException e) {
                    Log.WriteWarning ("[airplay/rtsp] IOException while connecting to RTSP server: " + e.Message);
                    source_cx.Post (() => cb_result (Status.NetworkError));
                } catch (ObjectDisposedException e) {
                    Log.WriteWarning ("[airplay/rtsp] ObjectDisposedException while connecting to RTSP server: " + e.Message);
                    source_cx.Post (() => cb_result (Status.NetworkTimeout));
                } catch (Exception e) {
                    Log.WriteWarning ("[airplay/rtsp] Exception while connecting to RTSP server: " + e);
                    source_cx.Post (() => cb_result (Status.UnexpectedError));
                }
            });
        }

        public void Request (RTSPRequest request, ResultCallback<RTSPResponse> cb_result)
        {
            var source_cx = CallingThread.Current;

            _cx.Post (() =>
            {
                try 
                {
                    if (_netstream == null)
                    {
                        source_cx.Post (() => cb_result (new Status ("NotConnected")));
                        return;
                    }

                    var req = new StringBuilder ();
                    req.Append (request.Method + " " + request.Path + " RTSP/1.0\r\n");
                    foreach (var kv in request.Headers)
                        req.Append (kv.Key + ": " + kv.Value + "\r\n");
                    req.Append ("CSeq: " + _cseq++ + "\r\n");

                    byte[] content = null;

                    if (request.Data != null)
                        content = request.Data;
                    else if (request.StringData != null)
                        content = Encoding.UTF8.GetBytes (request.StringData);

                    if (content != null)
                        req.Append ("Content-Length: " + content.Length + "\r\n");

                    req.Append ("\r\n");

                    if (!request.Quiet)
                    {
                        if (request.Data != null)
                            Log.WriteTrace ("[airplay/rtsp] REQUEST {0}\n    {1}\n{2}",
                                _endpoint,
                                req.ToString ().Replace ("\r\n", "\n    "),
                                Utils.ToXxd (request.Data, 0, request.Data.Length));
                        else if (request.StringData != null)
                            Log.WriteTrace ("[airplay/rtsp] REQUEST {0}\n    {1}\n{2}", 
                                _endpoint,
                                req.ToString ().Replace ("\r\n", "\n    "),
                                request.StringData);
                        else
                            Log.WriteTrace ("[airplay/rtsp] REQUEST {0}\n    {1}",
                                _endpoint,
                                req.ToString ().Replace ("\r\n", "\n    "));
                    }

                    var reqdata = Encoding.UTF8.GetBytes (req.ToString ());
                    // The header and body are joined into one buffer so that, when encryption is
                    // on, the whole request is framed by a single Encrypt call.
                    var data = new byte[reqdata.Length + (content != null ? content.Length : 0)];
                    Buffer.BlockCopy (reqdata, 0, data, 0, reqdata.Length);

                    if (content != null)
                        Buffer.BlockCopy (content, 0, data, reqdata.Length, content.Length);

                    // Encryption adds 18 bytes per block, so the length written below is that of
                    // the encrypted buffer.
                    if (_enc_ctx != null)
                        data = _enc_ctx.Encrypt (data);

                    _netstream.Write (data, 0, data.Length);
                    _netstream.Flush ();

                    RTSPResponse response;
                    // A fresh buffer for each request; anything not yet parsed lives in _parsebuf
                    // and _ctextbuf instead.
                    var readbuf = new byte[32 * 1024];

                    int count;
                    // Each read goes to _tryparse until it reports a complete response; bytes of a
                    // following response stay buffered for the next Request.
                    do
                    {
                        count = _netstream.Read (readbuf, 0, readbuf.Length);
                        if (count == 0)
                            throw new Exception ("short read"); // unlikely given blocking read impl
                    } while (!_tryparse (readbuf, 0, count, out response));

                    if (!request.Quiet)
                    {
                        Log.WriteTrace ("[airplay/rtsp] RESPONSE Status={0} {1}", response.Status, response.StatusText);
                        Log.WriteTrace ("[airplay/rtsp] Headers:\n    {0}\n", string.Join("\n    ", response.Headers.Select(x => x.Key + ": " + x.Value)));
                        try
                        {
                            // Octet-stream bodies are dumped as hex instead of being decoded as
                            // text.
                            if (response.Headers.TryGetValue ("Content-Type", out var contentType) &&
                                contentType == "application/octet-stream")
                            {
                                Log.WriteTrace("[airplay/rtsp] Data:\n{0}", Utils.ToXxd(response.Data, 0, response.Data.Length));
                            }
                            else
                            {
                                var d = response.StringData;
                                if (d != null && d.Length > 0)
                                    Log.WriteTrace("[airplay/rtsp] Data:\n{0}", d);
                            }
                        }
                        catch
                        {
                            if (response.Data != null && response.Data.Length > 0)
                                Log.WriteTrace("[airplay/rtsp] Data:\n{0}", Utils.ToXxd(response.Data, 0, response.Data.Length));
                        }
                    }

                    response.LocalEndPoint = (IPEndPoint) _tcp.Client.LocalEndPoint;
                    source_cx.Post (() => cb_result (response));
                }
                catch (SocketException e) {
					Disconnect(); 
                    Log.WriteWarning ("[airplay/rtsp] SocketException in RTSP request: " + e.Message);
                    source_cx.Post (() => cb_result (Status.NetworkError));
                } catch (IOException e) {
					Disconnect(); 
                    Log.WriteWarning ("[airplay/rtsp] IOException in RTSP request: " + e.Message);
                    source_cx.Post (() => cb_result (Status.NetworkError));
                } catch (ObjectDisposedException e) {
					Disconnect(); 
					Log.WriteWarning ("[airplay/rtsp] ObjectDisposedException in RTSP request: " + e.Message);
                    source_cx.Post (() => cb_result (Status.NetworkTimeout));
                } catch (Exception e) {
                    Disconnect();
                    Log.WriteWarning ("[airplay/rtsp] Exception in RTSP request: " + e);
                    source_cx.Post (() => cb_result (Status.UnexpectedError));
                }
            });
        }

        /// <summary>
        /// Only changes where the next Connect goes, and refuses while the TcpClient is connected.
        /// </summary>
        public Result ChangeEndpoint (IPEndPoint new_endpoint)
        {
            if (_tcp.Connected)
                return new Status ("AlreadyConnected");
            _endpoint = new_endpoint;
            return Status.Success;
        }

        /// <summary>
        /// Appends count new bytes to the buffered data and tries to cut one response off the
        /// front; it returns false, keeping everything buffered, while the header or the body is
        /// still incomplete.
        /// </summary>
        private bool _tryparse (byte[] readbuf, int offset, int count, out RTSPResponse out_response)
        {
            out_response = null;

            // Ciphertext is accumulated first and decrypted with the running counter; the bytes
            // Decrypt reports as used are removed, any rest is shifted to the front, and readbuf
            // and count then describe the plaintext.
            if (_enc_ctx != null)
            {
                while (_ctextcount + count > _ctextbuf.Length)
                {
                    var tmp = new byte[_ctextbuf.Length * 2];
                    _ctextbuf.CopyTo (tmp, 0);
                    _ctextbuf = tmp;
                }
                Buffer.BlockCopy (readbuf, offset, _ctextbuf, _ctextcount, count);
                _ctextcount += count;
                int total_used_count = _enc_ctx.Decrypt (_ctextbuf, _ctextcount, out readbuf);
                count = readbuf.Length;
                _ctextcount -= total_used_count;
                Buffer.BlockCopy (_ctextbuf, total_used_count, _ctextbuf, 0, _ctextcount);
            }

            // Doubles until the new bytes fit; for example, 30000 buffered bytes plus 5000 new
            // ones grow the 32 KiB buffer once, to 64 KiB.
            while (_parsecount + count > _parsebuf.Length)
            {
                var tmp = new byte[_parsebuf.Length * 2];
                _parsebuf.CopyTo (tmp, 0);
                _parsebuf = tmp;
            }
            Buffer.BlockCopy (readbuf, offset, _parsebuf, _parsecount, count);
            _parsecount += count;

            var response = new RTSPResponse ();

            // i ends as the header length including its CR LF CR LF; if the terminator is not
            // buffered yet, the scan passes _parsecount and returns false with nothing consumed.
            int i = 0;
            do
            {
                ++i;
                if (i > _parsecount)
                    return false; // not enough data
            } 
            while (i <= 4 || _parsebuf[i-1] != 0x0a || _parsebuf[i-2] != 0x0d ||
                   _parsebuf[i-3] != 0x0a || _parsebuf[i-4] != 0x0d);

            // The header bytes are subtracted provisionally, leaving _parsecount as the number of
            // bytes after the header; the incomplete-body branch adds them back.
            _parsecount -= i;
            var lines = Encoding.UTF8.GetString (_parsebuf, 0, i).Split (new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            // Splitting into at most three parts keeps a reason phrase that contains spaces in
            // StatusText.
            var status = lines[0].Split (new[] { " " }, 3, StringSplitOptions.RemoveEmptyEntries);
            var proto = status[0];
            if (proto != "RTSP/1.0")
                throw new FormatException ("invalid protocol: '" + proto + "'");
            response.Status = status[1].ParseInt ();
            if (status.Length > 2)
                response.StatusText = status[2];

            for (int j = 1; j < lines.Length; ++j)
            {
                var line = lines[j];
                var sep = line.IndexOf (":");
                if (sep == -1)
                    throw new FormatException ("invalid header");
                var key = line.Substring (0, sep);
                var val = line.Substring (sep + 1).Trim ();
                response.Headers[key] = val;
            }

            // Worked case: a 100-byte header with Content-Length 50 and 130 bytes buffered leaves
            // 30 < 50, so the count returns to 130 and false is returned. After 40 more bytes
            // arrive, the header is parsed again from the start and 70 >= 50. Data takes bytes 100
            // to 149, i becomes 150 and 20 bytes remain.
            if (response.Headers.ContainsKey ("Content-Length"))
            {
                var contentlen = response.Headers["Content-Length"].ParseInt ();
                if (_parsecount >= contentlen)
                {
                    response.Data = new byte[contentlen];
                    Buffer.BlockCopy (_parsebuf, i, response.Data, 0, contentlen);
                    i += contentlen;
                    _parsecount -= contentlen;
                }
                else
                {
                    _parsecount += i;
                    return false;
                }
            }

            out_response = response;

            // Moves the bytes after this response to the start of the buffer so the next call
            // parses from offset 0.
            Buffer.BlockCopy (_parsebuf, i, _parsebuf, 0, _parsecount);

            return true;
        }

        /// <summary>
        /// Derives control-channel keys from session_key; from here on, requests are encrypted and
        /// responses decrypted, until a Connect after Disconnect drops the context.
        /// </summary>
        public void InitEncryption (AudioPacketEncryptionType enc_type, byte[] session_key)
        {
            _enc_ctx = new EncryptionContext (enc_type, AirPlayChannelType.Control, session_key);
        }
    }
}
