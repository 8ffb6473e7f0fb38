/*
 * Sends a single HTTP/1.0 request over a new TCP connection and parses the reply's status line and
 * headers. GetResponse connects, then writes the request line, the fixed headers, any headers
 * queued through AppendRequestHeader and an optional body. It then reads byte by byte up to the
 * blank line that ends the headers. The buffered stream, left positioned at the body, is what
 * GetResponseStream returns afterwards. Headers must be queued before GetResponse, and Dispose
 * closes the client and the network stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Eldelin.Audio.UPnP
{
	// http/1.0 request; gets only one http response; does not reuse sockets.
	// only written enough to handle traffic with upnp devices, does not support a number of features
	// (no chunked encoding support)
	public class UPNPHttpRequest : IDisposable
	{
		public UPNPHttpRequest(string url) : this(new Uri(url))
		{
		}
		public UPNPHttpRequest(Uri uri)
		{
			_uri = uri;
			// -1 stands for no Content-Length, and only a content-length response header replaces
			// it.
			this.ContentLength = -1;
			this.StatusCode = default(HttpStatusCode);
		}

		public string ContentType { get; private set; }
		public string Location { get; private set; }
		public long ContentLength { get; private set; }
		public HttpStatusCode StatusCode { get; private set; }
		public string StatusMessage { get; private set; }

		//
		// using should be used on the response stream to clean up sockets
		//
		public Stream GetResponseStream()
		{
			// Throws until a GetResponse call has parsed the headers, because the stream is
			// assigned only as that method's last step.
			if (_responsestream == null) { throw new InvalidOperationException(); }
			return _responsestream;
		}

		private class UPNPHttpRequestException : Exception {
			public UPNPHttpRequestException() {}
			public UPNPHttpRequestException(string s) : base(s) {}
			public UPNPHttpRequestException(string s, Exception inner) : base(s, inner) {}
		}

		private int _Port
		{
			get
			{
				// Any port of zero or below falls back to 80.
				if (_uri.Port > 0) { return _uri.Port; }
				else { return 80; }
			}
		}

		public void GetResponse(string method)
		{
			GetResponse(method, null);
		}

		public void GetResponse()
		{
			GetResponse("GET", null);
		}

		public void GetResponse(string method, byte[] reqdata)
		{
			try
			{
				_client = new TcpClient(_uri.Host, _Port);
				_stream = _client.GetStream();
			}
			catch (Exception e)
			{
				throw new UPNPHttpRequestException("Error Connecting to " + _uri.Host + ":" + _Port, e);
			}
			try
			{
				// PathAndQuery leaves out any fragment, and Host carries the host name without the
				// port.
				StringBuilder req = new StringBuilder(method + " " + _uri.PathAndQuery + " HTTP/1.0\r\nHost: " + _uri.Host + "\r\nConnection: close\r\nUser-Agent: Eldelin\r\n");
				if (reqdata != null)
				{
					req.Append("Content-Length: " + reqdata.Length + "\r\n");
				}
				foreach (var kv in _request_headers)
				{
					req.Append(kv.Key + ": " + kv.Value + "\r\n");
				}
				req.Append("\r\n");
				_Write(req.ToString());
				if (reqdata != null)
				{
					_Write(reqdata);
				}
			}
			catch (Exception e)
			{
				throw new UPNPHttpRequestException("Error sending http request", e);
			}
			try
			{
				MemoryStream mstream = new MemoryStream();
				_readstream = new BufferedStream(_stream);
				int bytecount = 0;
				// read until \r\n\r\n
				do
				{
					// Each inner pass reads one line through its CR LF and counts its bytes. The
					// outer loop ends on a line of exactly 2 bytes, the empty line. For "HTTP/1.0
					// 200 OK\r\n" bytecount is 17, and the following "\r\n" gives 2.
					bytecount = 0;
					int lastbyte = 0;
					int curbyte = 0;
					do
					{
						lastbyte = curbyte;
						mstream.WriteByte((byte)(curbyte = _readstream.ReadByte()));
						if (curbyte < 0)
						{
							throw new Exception("Premature End Of Stream");
						}
						bytecount++;
					} while (curbyte != 10 || lastbyte != 13);
				} while (bytecount != 2); // 1 \r\n for status code, 1 more for end of headers

				// parse bytes read
				string res = Encoding.UTF8.GetString(mstream.ToArray());

				// RemoveEmptyEntries drops the empty line that ended the headers, so headers[0] is
				// the status line.
				string[] headers = res.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

				// parse status code line
				string[] statuscodeline = headers[0].Trim().Split(new char[] { ' ' }, 3);

				// Splitting into at most 3 parts keeps the spaces in the message, so "HTTP/1.0 404
				// Not Found" gives 404 and "Not Found".
				StatusCode = (HttpStatusCode)Int32.Parse(statuscodeline[1]);
				StatusMessage = statuscodeline[2];

				// parse headers
				for (int i = 1; i < headers.Length; i++)
				{
					// Only the first colon splits, so a Location value such as a URL keeps its own
					// colons. Lines without a colon are skipped.
					string[] header = headers[i].Split(new char[] { ':' }, 2);
					if (header.Length == 2)
					{
						string key = header[0].Trim();
						string val = header[1].Trim();
						_response_headers.Add(new KeyValuePair<string, string>(key, val));

						// Names are compared without regard to case. If a header repeats, the last
						// value wins, while every copy stays in ResponseHeaders.
						if (0 == string.Compare(key, "content-length", true))
						{
							ContentLength = Int64.Parse(val);
						}
						else if (0 == String.Compare(key, "content-type", true))
						{
							ContentType = val;
						}
						else if (0 == String.Compare(key, "location", true))
						{
							Location = val;
						}
					}
				}
				// The body must be read from this same buffered stream, since it may already hold
				// body bytes read past the headers.
				this._responsestream = _readstream;
			}
			catch (Exception e)
			{
				throw new UPNPHttpRequestException("Error reading http response", e);
			}
		}
		private void _Write(string str)
		{
			_Write(Encoding.UTF8.GetBytes(str));
		}
		private void _Write(byte[] bytes)
		{
			_stream.Write(bytes, 0, bytes.Length);
			_stream.Flush();
		}
		public void Dispose()
		{
			// Errors while closing are ignored and the fields are set to null, so a second Dispose
			// does nothing.
			if (_client != null)
			{
				try
				{
					_client.Close();
				}
				catch { }
				_client = null;
			}
			if (_stream != null)
			{
				try
				{
					_stream.Dispose();
				}
				catch { }
				_stream = null;
			}
		}
		#region assorted http things
		List<KeyValuePair<string, string>> _request_headers = new List<KeyValuePair<string, string>>();
		public void AppendRequestHeader(HttpRequestHeader key, string val)
		{
			this._request_headers.Add(new KeyValuePair<string, string>(_HeaderName(key), val));
		}
		/// <summary>
		/// Puts a hyphen before each capital after the first character, so UserAgent becomes
		/// User-Agent and ContentType becomes Content-Type.
		/// </summary>
		private static string _HeaderName(HttpRequestHeader key)
		{
			string name = key.ToString();
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < name.Length; i++)
			{
				if (i > 0 && char.IsUpper(name[i])) { sb.Append('-'); }
				sb.Append(name[i]);
			}
			return sb.ToString();
		}

		List<KeyValuePair<string, string>> _response_headers = new List<KeyValuePair<string, string>>();
		public IList<KeyValuePair<string, string>> ResponseHeaders
		{
			get { return _response_headers; }
		}

		#endregion

		#region fields
		Uri _uri;
		TcpClient _client;
		Stream _stream;
		BufferedStream _readstream;
		Stream _responsestream;
		#endregion
	}
}
