using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

using Base;

namespace Zalsabex {
	/// <summary>A concrete HttpClient instance using a legacy .NET Framework transport API</summary>
	public static class WebRequestClient {

		/// <summary>The maximum number of requests to have in flight at once</summary>
		public static int ConnectionLimit = 10;

		/// <summary>
		/// Every request built here shares the service point settings below, so changing them
		/// affects all hosts reached through it.
		/// </summary>
		static HttpWebRequest _CreateRequest( string url, string method, string useragent, string content_type=null, int? timeout=null, string etag=null)
		{
			var req = (HttpWebRequest)WebRequest.Create(url);
			req.ContentType = content_type;
			req.Method = method;
			req.UserAgent = useragent;
			req.ServicePoint.ConnectionLimit = ConnectionLimit;
			// The maximum amount of time in milliseconds that the system maintains HTTP-connection keep-alive states
			req.ServicePoint.MaxIdleTime = 30000;
			// Disable 100-expect
			req.ServicePoint.Expect100Continue = false;

			// Only gzip is decoded automatically; deflate-encoded replies reach the caller still
			// compressed.
			req.AutomaticDecompression = DecompressionMethods.GZip;

			if( etag!=null ) {
				req.Headers["If-None-Match"] = etag;
			}

			if( timeout!=null ) {
				// The timer aborts the request after the timeout even if it already finished;
				// abort errors are swallowed because the request may be closed by then.
				CallingThread.Current.AddOneShotTimer(
					timeout.Value,
					() => {
						try {
							if( req!=null ) req.Abort();
						}
						catch {}
					}
				);
			}

			return req;
		}

        public static void HandleException<T>( Exception ex, string url, ResultCallback<T> cb_result )
        {
            HandleException( null, ex, url, cb_result );
        }

		/// <summary>
		/// With a calling thread given, the result callback is wrapped so it runs on that thread
		/// rather than on the thread-pool thread that failed.
		/// </summary>
		public static void HandleException<T>( CallingThread cx, Exception ex, string url, ResultCallback<T> cb_result )
		{
			HttpFailure.Notify( url, ex );

			if( cx!=null ) {
				var orig = cb_result;
				cb_result = res => cx.Post( () => orig(res) );
			}

			// Ordering matters: FormatException is a malformed reply, IOException a broken
			// transfer, and only WebException carries an HTTP status to inspect.
			if( ex is FormatException ) {
				Log.WriteWarning( "Error in web request {0}: InvalidRemoteData", url );
				cb_result( new Result<T>( Status.InvalidRemoteData, ex.Message ) );
			}
			else if( ex is IOException ) {
				Log.WriteWarning( "Error in web request {0}: NetworkError ({1})", url, ex.Message );
				cb_result( new Result<T>( Status.NetworkError, ex.Message ) );
			}
			else if( ex is WebException ) {
                var wex = (WebException)ex;
				// A 304 reaches here only when a request had no cache to fall back on, so the
				// caller gets NotModified without content.
				if( wex.Response!=null && ((HttpWebResponse)wex.Response).StatusCode==HttpStatusCode.NotModified ) {
					cb_result( new Result<T>( Status.NotModified ) );
				}
				else if( wex.Response!=null && ((HttpWebResponse)wex.Response).StatusCode==HttpStatusCode.NotFound ) {
					cb_result( new Result<T>( Status.NotFound ) );
				}
				else if( wex.Response!=null && ((HttpWebResponse)wex.Response).StatusCode==HttpStatusCode.Unauthorized ) {
					cb_result( new Result<T>( Status.Unauthorized ) );
				}
				else {
					Log.WriteWarning( "Error in web request {0}: NetworkError ({1})", url, ex.Message );
					cb_result( new Result<T>( Status.NetworkError, ex.Message ) );
				}
				if( wex.Response!=null ) wex.Response.Close();
			}
			else {
				Log.WriteWarning( "Error in web request {0}: UnexpectedError ({1})", url, ex );
				cb_result( new Result<T>( Status.UnexpectedError, ex.Message ) );
			}
		}

		/// <summary>
		/// Failed results pass through with their status unchanged; conv runs only on success, and
		/// anything it throws becomes InvalidRemoteData.
		/// </summary>
		public static ResultCallback<F> _MakeConversionCallback<F,T>( Func<F,Result<T>> conv, ResultCallback<T> cb_result )
		{
			return result => {
				if( !result.IsSuccess ) {
					cb_result( new Result<T>( result ) );
					return;
				}
				Result<T> value;
				try {
					value = conv( result.Value );
				}
				catch( Exception ex ) {
					Log.WriteWarning( "While processing HTTP response: "+ex );
					cb_result( new Result<T>( Status.InvalidRemoteData, ex.Message ) );
					return;
				}

				cb_result( value );
			};
		}

		public static void GET<T>( string url, Func<ByteBuffer,Result<T>> conv, ResultCallback<T> cb_result,
								   string useragent, int? timeout=null, IHttpCache cache=null,
								   string authorization=null, DateTime? date=null )
		{
			GET( url, _MakeConversionCallback( conv, cb_result ), useragent, timeout, cache, authorization, date );
		}

		public static void GETMULTIPART<T>( string url, Func<IList<ByteBuffer>,Result<T>> conv, ResultCallback<T> cb_result,
								   string useragent, int? timeout=null, string authorization=null, DateTime? date=null )
		{
			GETMULTIPART( url, _MakeConversionCallback( conv, cb_result ), useragent, timeout, authorization, date );
		}

        static readonly char[] _querydelimiter = new char[] { '&' };

		/// <summary>
		/// On return, index points just past the last "Content-" header and any CR or LF bytes
		/// after it; headers with other names are not skipped.
		/// </summary>
		static void _AdvancePastHeaders( ByteBuffer bytes, ref int index)
		{
			var contenttype = Encoding.UTF8.GetBytes( "Content-" );
			int bidx, contentlen = contenttype.Length;
			var data_len = bytes.Length;
			var start_index = index;
			var match = true;
			// Scan through all occurances of headers beginning with "Content-"
			while( match ) {
				match = start_index >= 0 && start_index + contentlen <= data_len;
				for( bidx = 0; bidx < contentlen && match; bidx++)
					match = bytes.Data[bidx + start_index] == contenttype[bidx];

				if( match ) {
					// Each header ends once a CR and an LF have both been seen, in either order,
					// so a header ending in a bare LF runs into the next line.
					index += contentlen;
					bool fnd_LF = false, fnd_CR = false;
					// Search for the end by looking for a blank line, delimited by CRLF & CRLF
					while(!(fnd_LF && fnd_CR) && index < data_len) {
						if( bytes.Data[index] == '\n' )
							fnd_LF = true;
						else if( bytes.Data[index] == '\r' )
							fnd_CR = true;
						index++;
					}
				}

				start_index = index;
			}

			// As a convience, advance up to the beginning of the next section
			while( index < data_len && (bytes.Data[index] == '\n' || bytes.Data[index] == '\r') )
				index++;
		}

		public static void GET( string url, ResultCallback<ByteBuffer> cb_result,
								string useragent, int? timeout=null, IHttpCache cache=null,
								string authorization=null, DateTime? date=null )
		{
			CallingThread.Current.DoThreadPoolWork( (CallingThread cx) => {
				ByteBuffer cached_content = null;
				string etag = null;

				// A cached entry without an etag is returned at once without a request; with an
				// etag it is revalidated through If-None-Match.
				if( cache!=null && cache.TryGetCachedRequest( url, out etag, out cached_content ) ) {
					if( etag==null ) {
						cx.Post( () => cb_result( cached_content ) );
						return;
					}
				}
				var req = _CreateRequest( url, "GET", useragent, timeout:timeout, etag:etag );

				if( authorization!=null ) {
					req.Headers.Add( "Authorization", authorization );
				}

				if( date!=null ) {
					req.Date = date.Value;
				}

				try {
					req.BeginGetResponse( (IAsyncResult resp_ar) => {
						try {
							var response = req.EndGetResponse( resp_ar );
							var stream = response.GetResponseStream();

							// The out parameter overwrites the request etag, so the cache stores
							// the reply's etag, or null if there is none.
							HttpUtils.GetETag( response, out etag );

							TimeSpan? max_age;
							HttpUtils.GetCacheControlExpiration( response, out max_age );

							CopyAsync( stream, (ex, to) => {
								try {
									if( ex!=null ) {
										HandleException( cx, ex, url, cb_result );
										return;
									}

									if( cache!=null ) {
										// Replies with neither an etag nor a cache lifetime are
										// not stored, because they could never be revalidated or
										// expire.
										if( (etag!=null) || (max_age!=null) ) {
											cache.PutCachedRequest( url, etag, max_age, to );
										}
									}

									cx.Post( () => cb_result( to ) );
								}
								finally {
									// Response and stream are closed only after the whole body is
									// copied, even if the cache or the callback throws.
									response.Close();
									stream.Close();
								}
							});
						}
						catch( WebException wex ) {
							// A 304 means the cached copy is still current, so it is returned in
							// place of an empty body.
							if( cache!=null && wex.Response!=null && ((HttpWebResponse)wex.Response).StatusCode==HttpStatusCode.NotModified ) {
								// Return cached record
								wex.Response.Close();
								cx.Post( () => cb_result( cached_content ) );
							}
							else {						
								HandleException<ByteBuffer>( cx, wex, url, cb_result );
							}
						}
						catch( Exception ex ) {
							HandleException<ByteBuffer>( cx, ex, url, cb_result );
						}
					}, null);
				}
				catch( Exception ex ) {
					HandleException<ByteBuffer>( cx, ex, url, cb_result );
				}
			});
		}

		/// <summary>Make an HTTP request retrieving the multiple resource</summary>
		/// <remarks>Calling this on a non-multipart resource results in failure.</remarks> 
		/// <param name="url"></param>
		/// <param name="cb_result"></param>
		/// <param name="useragent"></param>
		/// <param name="timeout"></param>
		/// <param name="authorization"></param>
		/// <param name="date"></param>
		public static void GETMULTIPART( string url, ResultCallback<IList<ByteBuffer>> cb_result,
								string useragent, int? timeout=null, string authorization=null, DateTime? date=null )
		{
			// Look like, no grand support for multipart responses in .NET, hence need to do this manually.
			CallingThread.Current.DoThreadPoolWork( (CallingThread cx) => {
				var req = _CreateRequest( url, "GET", useragent, timeout:timeout );

				if( authorization!=null ) {
					req.Headers.Add( "Authorization", authorization );
				}

				if( date!=null ) {
					req.Date = date.Value;
				}

				try {
					req.BeginGetResponse( (IAsyncResult resp_ar) => {
						try {
							var response = req.EndGetResponse( resp_ar );
							var stream = response.GetResponseStream();

							CopyAsync( stream, (ex, to) => {
								try {
									if( ex!=null ) {
										HandleException<IList<ByteBuffer>>( cx, ex, url, cb_result );
										return;
									}

									// The check is a plain substring test, so any content type
									// containing "multipart" is split on its boundary.
									if( response.ContentType.Contains( "multipart" ) ) {
										var index = response.ContentType.IndexOf( "boundary=", StringComparison.Ordinal );
										if( index == -1 ) {
											HandleException<IList<ByteBuffer>>( cx, new FormatException(), url, cb_result );
											return;
										}

										// Nine is the length of "boundary="; the text after it up to
										// any later parameter, without surrounding quotes, becomes the
										// boundary.
										var boundary = response.ContentType.Substring( index + 9 );
										var semi = boundary.IndexOf( ';' );
										if( semi != -1 ) boundary = boundary.Substring( 0, semi );
										boundary = boundary.Trim().Trim( '"' );
										HandleMultipartResponses( cx, to, boundary, cb_result );
									}
									else {
										// We asked for multipart support, but we got back a single response.
										// Not an error, just fake it.
										cx.Post( () => cb_result( new List<ByteBuffer> { to } ) );
									}
								}
								finally {
									response.Close();
									stream.Close();
								}
							});
						}
						catch( Exception ex ) {
							HandleException<IList<ByteBuffer>>( cx, ex, url, cb_result );
						}
					}, null);
				}
				catch( Exception ex ) {
					HandleException<IList<ByteBuffer>>( cx, ex, url, cb_result );
				}
			});
		}

		public static void POST<T>( string url, ByteBuffer request_data, Func<ByteBuffer,Result<T>> conv, ResultCallback<T> cb_result,
									string useragent, int? timeout=null, string content_type=null, string authorization=null, DateTime? date=null )
		{
			POST( url, request_data, _MakeConversionCallback( conv, cb_result ), useragent, timeout, content_type, authorization, date );
		}

		public static void POST( string url, ByteBuffer request_data, ResultCallback<ByteBuffer> cb_result,
								 string useragent, int? timeout=null, string content_type=null, string authorization=null, DateTime? date=null )
		{
			// The buffer is retained here because the caller may release it before the thread-pool
			// work writes it out; it is released after the write.
			request_data.Retain();

			CallingThread.Current.DoThreadPoolWork( (CallingThread cx) => {
				var req = _CreateRequest( url, "POST", useragent, content_type, timeout );

				if( authorization!=null ) {
					req.Headers.Add( "Authorization", authorization );
				}

				if( date!=null ) {
					req.Date = date.Value;
				}

				try {
					req.BeginGetRequestStream( (IAsyncResult req_ar) => {
						try {
							using( var req_stream = req.EndGetRequestStream( req_ar ) ) {
								req_stream.Write( request_data.Data, 0, request_data.Length );
								request_data.Release();
							}

							req.BeginGetResponse( (IAsyncResult resp_ar) => {
								try {
									var response = req.EndGetResponse( resp_ar );
									var stream = response.GetResponseStream();

									CopyAsync( stream, (ex, to) => {
										try {
											if( ex!=null ) {
												HandleException<ByteBuffer>( cx, ex, url, cb_result );
												return;
											}

											Log.WriteTrace( "Successful POST response from {0}", url );

											cx.Post( () => cb_result( to ) );
										}
										finally {
											response.Close();
											stream.Close();
										}
									});
								}
								catch( Exception ex ) {
									HandleException<ByteBuffer>( cx, ex, url, cb_result );
								}
							}, null);
						}
						catch( Exception ex ) {
							HandleException<ByteBuffer>( cx, ex, url, cb_result );
						}
					}, null);
				}
				catch( Exception ex ) {
					HandleException<ByteBuffer>( cx, ex, url, cb_result );
				}
			});
		}

		public static void HandleMultipartResponses( CallingThread cx, ByteBuffer data, string boundary, ResultCallback<IList<ByteBuffer>> cb_result )
		{
			var parts = new List<ByteBuffer>();

			// Parts are separated by the boundary with "--" in front; for boundary "xyz" the
			// marker is the five bytes "--xyz".
			var boundarySequence = Encoding.UTF8.GetBytes( "--"+boundary );
			int bidx,boundarylen = boundarySequence.Length;

			var last_start = -1;

			var data_len = data.Length;
			var end_index = 0;
			// Keep searching for the boundary String until entire String or file is scanned.  
			while( end_index < data_len ) {
				var cur_index = end_index;
				var match_start = end_index;
				// do a string match on the boundary string
				for( bidx = 0; bidx < boundarylen 
							&& end_index < data_len 
							&& data.Data[end_index] == boundarySequence[bidx];
							bidx++, end_index++ );

				// Bytes between two markers become one part; nothing before the first marker is
				// kept, since last_start stays -1 until a marker moves it.
				if( bidx == boundarylen ) {
					// We have a match, make a new part of the string from last_start to current.
					// Unless we haven't yet found a start.
					if( last_start >= 0 && last_start != match_start ) {
						// We have a match!
						var count = match_start - last_start;
						var match = ByteBuffer.Get(count);
						Buffer.BlockCopy( data.Data, last_start, match.Data, 0, count );
						parts.Add( match );
					}
					// If this is the last character, break out now and don't try to parse past it.
					if( end_index + 1 < data_len && data.Data[end_index] == '-' && data.Data[end_index + 1]=='-' )
						break;
					// Advance the index past the new lines, they are not part of the multipart section.
					// Start searching here as this becomes our new section.
					end_index += 2;

					// Skip all the header fields we put in.  Here, it will skip everything from the beginning of the multi-part
					// section to the beginning of the content, which begins after two CRLFs.
					_AdvancePastHeaders( data, ref end_index );
					// Save the start of the contents
					last_start = end_index;
				}
				else {
					// The boundary string did not match, advance one byte and continue searching
					end_index = cur_index + 1;
				}

				// Start at the beginning of the boundary string on the next search
				bidx = 0;
			}

			cx.Post( () => cb_result( parts ) );
		}

		public static void CopyAsync( Stream from, 
									  Action<Exception,ByteBuffer> 	cb_done )
		{
			// The buffer starts at 4096 bytes and doubles whenever less than one 4096-byte block
			// is free, so each read always has room.
			var to = ByteBuffer.Get(4096);
			var pos = 0;
			AsyncCallback cb = null;
			cb = (IAsyncResult ar) => {
				var count = -1;
				try {
					count = from.EndRead( ar );
					if( count>0 ) {
						pos += count;
						if( to.Length - pos < 4096 /* block size*/ ) {
							var to_new = ByteBuffer.Get(to.Length * 2);
							// The whole old array is copied, not just pos bytes, so data already
							// read keeps its offset.
							to.Data.CopyTo( to_new.Data, 0 );
							to.Release();
							to = to_new;
						}
						from.BeginRead( to.Data, pos, 4096, cb, null );
					}
				}
				catch( Exception ex ) {
					cb_done( ex, null );
					return;
				}

				// A zero-byte read means end of stream; only then is the length trimmed to the
				// bytes read and cb_done called.
				if( count==0 ) {
					to.Length = pos;
					cb_done( null, to );
				}
			};

			try {
				from.BeginRead( to.Data, pos, 4096, cb, null );
			}
			catch( Exception ex ) {
				cb_done( ex, null );
			}
		}

		public static Dictionary<string,string> ParseQueryString( string query )
		{
			var ret = new Dictionary<string, string>();

			// A leading '?' is dropped so both "?a=1" and "a=1" give the key "a".
			if( query.StartsWith( '?' ) ) query = query.Substring( 1 );
			var items = query.Split( _querydelimiter );
			foreach( var item in items ) {
				var ofs = item.IndexOf( '=' );
				// A later duplicate key overwrites an earlier one; an item without '=' is
				// skipped.
				if( ofs < 0 ) continue;
				ret[item.Substring(0,ofs)] = item.Substring( ofs+1 );
			}

			return ret;
		}
	}
}
