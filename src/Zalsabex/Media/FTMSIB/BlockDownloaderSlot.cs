/*
 * Downloads byte ranges of one HTTP resource on a dedicated worker thread and hands each
 * fixed-size block to a callback. The thread first sends HEAD requests to learn the length, type
 * and ETag, then loops: Request stores offset, count and parameters in shared fields, signals
 * _requestEv and blocks until the thread signals _doneEv. For each request the thread sends a
 * ranged GET (one retry on HTTP 403), validates status, Content-Range and ETag in _HandleResponse,
 * streams blocks through _HandleStream, reports timings, then sleeps to respect the bandwidth cap
 * before signalling completion. The volatile _exitRequested flag ends every loop.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Net;
using System.Net.Cache;
using System.IO;

namespace Zalsabex.Media.FTMSIB
{
public class BlockDownloaderSlot
{
	/// <summary>
	/// Settings copied into _requestParams by Request; maxBandwidth is in kilobits per second as
	/// the throttle computes it, and 0 disables throttling, while requestTimeoutMs and
	/// readTimeoutMs feed the HttpWebRequest timeouts.
	/// </summary>
	public struct Parameters
	{
		public uint maxBandwidth;
		public uint minBandwidth;
		public Int32 requestTimeoutMs;
		public Int32 readTimeoutMs;
	}

	/// <summary>
	/// Receives each complete block with its absolute file offset; returning true stops reading the
	/// current response, and lastBlockInRequest is true for the block that ends the range the
	/// server actually returned.
	/// </summary>
	public delegate bool BytesReceivedCallBack(long reqOffset, long reqCount, long offset, byte[] buf, bool lastBlockInRequest);
	/// <summary>
	/// offset and count are -1 when the failure happened before the server's range was known,
	/// otherwise they carry the range parsed from Content-Range.
	/// </summary>
	public delegate void DownloadErrorCallBack(long reqOffset, long reqCount, long offset, long count, HttpRequestError error);
	public delegate void FileInfoCallBack(long fileSize, string mimeType);
	public delegate void ConnectionStatsCallBack(long offset, long count, Parameters p, long respTimeMs, long readTimeMs, long bytesReceived, HttpRequestError errCode);

	/// <summary>
	/// Milliseconds taken by the HEAD request that returned a Content-Length; reset to 0 when the
	/// HEAD phase starts and left at 0 if none succeeds, written by the worker and read from other
	/// threads.
	/// </summary>
	public volatile int headRespTimeMs;

	private Thread _downloadThread;
	private BytesReceivedCallBack _bytesCb;
	private DownloadErrorCallBack _errorCb;
	private FileInfoCallBack _fileInfoCb;
	private ConnectionStatsCallBack _connStatsCb;
	private Uri _uri;
	private string _shortID;
	private uint _blockSize;
	private Int32 _headTimeoutMs;
	private Int32 _fetchHeadRetryCount;
	private volatile bool _exitRequested;
	private volatile bool _interruptThrottling;
	/// <summary>
	/// Set once file info has been delivered, by HEAD or by the total length of a Content-Range, so
	/// the file info callback fires at most once.
	/// </summary>
	private bool _fileInfoReported;
	private ContentRangeParser _contentRangeParser = new ContentRangeParser();
	/// <summary>
	/// Counts ETag mismatches across requests since the last successful HEAD; at 10 a 206 response
	/// becomes UnrecoverableError.
	/// </summary>
	private int _eTagErrorCount;

	private Parameters _requestParams;
	/// <summary>
	/// Handshake pair: Request sets _requestEv to wake the worker, and the worker sets _doneEv
	/// after handling and throttling so Request can return.
	/// </summary>
	private AutoResetEvent _requestEv = new AutoResetEvent(false);
	private AutoResetEvent _doneEv = new AutoResetEvent(false);
	/// <summary>
	/// Written by Request before _requestEv is set and read by the worker only after it wakes, so
	/// each request is handled with the values of that call.
	/// </summary>
	private long _requestOffset;
	private long _requestCount;
	/// <summary>
	/// ETag from the HEAD response, "" when the server sent none; every 206 response is compared
	/// against it.
	/// </summary>
	private string _eTag = "";

	/// <summary>
	/// Only creates the worker thread; nothing is sent until Start runs the HEAD phase.
	/// </summary>
	public BlockDownloaderSlot(Uri uri, string shortID, uint blockSize, Int32 headTimeoutMs, int fetchHeadRetryCount, BytesReceivedCallBack bytesCb, DownloadErrorCallBack errorCb, FileInfoCallBack fileInfoCb, ConnectionStatsCallBack connStatsCb)
	{
		_uri = uri;
		_shortID = shortID;
		_blockSize = blockSize;
		_bytesCb = bytesCb;
		_errorCb = errorCb;
		_fileInfoCb = fileInfoCb;
		_connStatsCb = connStatsCb;
		_headTimeoutMs = headTimeoutMs;
		_fetchHeadRetryCount = fetchHeadRetryCount;
		_exitRequested = false;
		_downloadThread = new Thread(_DownloadThreadProc);
	}

	public void Dispose()
	{
		// Sets the exit flag and wakes the worker so its wait on _requestEv returns, then joins
		// before dropping the callbacks so none run afterwards.
		if(_downloadThread.IsAlive) {
			_exitRequested = true;
			_requestEv.Set();
			_downloadThread.Join();
		}
		_bytesCb = null;
		_errorCb = null;
		_fileInfoCb = null;
		_connStatsCb = null;
	}

	public void Start()
	{
		// After SignalExitThread or Dispose the thread is never started.
		if(_exitRequested) {
			return;
		}
		_downloadThread.Start();
	}

	// not thread safe, can be called from a separate thread asynchronously when it's in progress the download
	public void SignalExitThread()
	{
		_exitRequested = true;
	}

	// not thread safe
	public void Request(long offset, long count, Parameters p)
	{
		if(_exitRequested) {
			return;
		}
		// Blocks the caller until the worker has finished this range, including any throttling
		// sleep.
		_requestParams = p;
		_requestOffset = offset;
		_requestCount = count;
		_requestEv.Set();
		// Waits in 100 ms slices so a blocked caller returns once _exitRequested is set, even if
		// _doneEv is never signalled.
		do {} while(!_exitRequested && !_doneEv.WaitOne(100));
	}

	// not thread safe, doesn't guarantee that throttling interruption is immediate
	public void InterruptThrottling()
	{
		_interruptThrottling = true;
	}

	private HttpWebRequest _GetRequest(long off1, long off2)
	{
		HttpWebRequest req = (HttpWebRequest) WebRequest.Create(_uri);
		HttpRequestCachePolicy noCachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
		req.CachePolicy = noCachePolicy;
		// Read timeout gets 25% headroom over the configured value, e.g. readTimeoutMs 4000 gives
		// 5000 ms between reads.
		req.ReadWriteTimeout = (int) (1.25 * _requestParams.readTimeoutMs);
		req.Timeout = _requestParams.requestTimeoutMs;
		req.KeepAlive = true;
		// When the static flag is set, keep-alive is switched off for IDs beginning with "ti" and
		// kept for the rest.
		if(StaticFlags.disableKeepAliveForTidal) {
			req.KeepAlive = !_shortID.StartsWith("ti", StringComparison.Ordinal);
		}
		req.Pipelined = false;
		// AddRange takes inclusive bounds, so off2 is the last byte wanted.
		req.AddRange(off1, off2);
		req.UserAgent = "zalsabex-ftmsi-b";
		return req;
	}

	/// <summary>
	/// Tries up to _fetchHeadRetryCount times to obtain a Content-Length; a response without one
	/// counts as a used attempt.
	/// </summary>
	private bool _DoHeadRequest(Stopwatch sw)
	{
		// Each loop pass is one attempt; a response without Content-Length and any exception both
		// use up an attempt, and the loop stops early on exit or once info is reported. With a
		// retry count of 0 or less no request is made and false is returned.
		int retryCount = _fetchHeadRetryCount;
		headRespTimeMs = 0;
		while(!_exitRequested && retryCount > 0 && !_fileInfoReported) {
			sw.Reset();
			sw.Start();
			HttpWebRequest req = (HttpWebRequest) WebRequest.Create(_uri);
			req.ReadWriteTimeout = _headTimeoutMs;
			req.Timeout = _headTimeoutMs;
			req.Method = "HEAD";
			req.KeepAlive = true;
			if(StaticFlags.disableKeepAliveForTidal && _shortID.StartsWith("ti", StringComparison.Ordinal)) {
				Base.Log.WriteDebug("FTMSI-B " + _shortID + " disabled keep alive");
				req.KeepAlive = false;
			}
			try {
				using(HttpWebResponse resp = (HttpWebResponse) req.GetResponse()) {
					// The ETag is stored for later comparison with each 206 response, and a
					// successful HEAD clears the mismatch count.
					var etag = resp.Headers.GetValues("ETag");
					if(etag != null && etag.Length > 0) {
						_eTag = etag[0];
					} else {
						_eTag = "";
					}
					_eTagErrorCount = 0;
					Base.Log.WriteDebug("FTMSI-B " + _shortID + " etag: " + _eTag);
					if(StaticFlags.extraLoggingEnabled) {
						Base.Log.WriteDebug("FTMSI-B " + _shortID + " head req response headers:");
						foreach(string key in resp.Headers.Keys) {
							Base.Log.WriteDebug($"FTMSI-B {_shortID} >>> {key}: {Base.LogRedaction.HeaderValueForLog(key, resp.Headers.Get(key))}");
						}
					}
					// HttpWebResponse.ContentLength is -1 when the header is absent, which counts
					// as a failed attempt.
					if(resp.ContentLength >= 0) {
						sw.Stop();
						this.headRespTimeMs = (int) sw.ElapsedMilliseconds;
						_fileInfoCb(resp.ContentLength, resp.ContentType);
						_fileInfoReported = true;
					} else {
						retryCount--;
					}

					resp.Close();
				}
			} catch(Exception e) {
				HttpRequestError err = HttpRequestError.None;
				if(e is System.Net.WebException) {
					err = _TranslateError((System.Net.WebException) e);
				} else {
					Base.Log.WriteError("FTMSI-B exception loc004\n" + e.ToString());
					err = HttpRequestError.Timeout;
				}
				// The HEAD error is logged only on the last attempt, and that log is rate-limited
				// per URI.
				retryCount--;
				if(retryCount == 0) {
					Logger.LogHeadRequestError(_uri, _shortID, e.Message);
				}
				// A ServerError (HTTP error status, trust failure, protocol violation and similar)
				// ends retrying at once: size 0 is reported and the worker exits; returning true
				// keeps _DownloadThreadProc from reporting size 0 a second time.
				if(err == HttpRequestError.ServerError) {
					_fileInfoReported = true; //abort retry and feed OE with expected error
					_exitRequested = true;
					_fileInfoCb(0, "");
				}
			}
		}
		
		return _fileInfoReported;
	}

	private void _DownloadThreadProc()
	{
		Stopwatch sw = new Stopwatch();
		
		// If no HEAD attempt yields a length, the consumer still receives file info (size 0) and
		// the thread ends without serving any range.
		if(!_DoHeadRequest(sw)) {
			_fileInfoCb(0, "");
			_exitRequested = true;
		}
		
		while(!_exitRequested) {
			// Waits indefinitely; only Request or Dispose wakes it.
			_requestEv.WaitOne(-1);
			if(_exitRequested) {
				break;
			}
			long off1 = _requestOffset;
			// Inclusive end of the range, e.g. offset 1000 and count 500 ask for bytes 1000-1499.
			long off2 = _requestOffset + _requestCount - 1;
			if(StaticFlags.extraLoggingEnabled) {
				Base.Log.WriteDebug($"FTMSI-B {_shortID} httpreq {off1}-{off2} (count:{_requestCount})");
			}
			// Stays ConnectionError only for a null response; _HandleResponse overwrites it
			// otherwise.
			HttpRequestError reqErrorCode = HttpRequestError.ConnectionError;
			long bytesRead = 0;
			long reqRespTimeMs = 0;
			long reqReadTimeMs = 0;
			sw.Reset();
			sw.Start();

			HttpWebRequest req = _GetRequest(off1, off2);
			HttpWebResponse resp = null;
			try {
				using(resp = _GetResponseWith403Retry(req, off1, off2)) {
					reqRespTimeMs = sw.ElapsedMilliseconds;
					// A null response is reported without offsets; C# using skips disposal of a
					// null resource.
					if(!_exitRequested && resp == null) {
						_errorCb(_requestOffset, _requestCount, -1, -1, reqErrorCode);
					} else if(!_exitRequested) {
						reqErrorCode = HttpRequestError.None;
						_HandleResponse(resp, out reqErrorCode, out bytesRead);
						resp.Close();
					}
					sw.Stop();
					// Read time is the total elapsed minus time to the response, and is 0 when
					// there was no response, which the throttle treats as a failed transfer.
					reqReadTimeMs = resp == null ? 0 : sw.ElapsedMilliseconds - reqRespTimeMs;
					if(!_exitRequested) {
						// Stats are reported only when no exception escaped; the catch below
						// reports the error instead.
						_connStatsCb(_requestOffset, _requestCount, _requestParams, reqRespTimeMs, reqReadTimeMs, bytesRead, reqErrorCode);
					}
				}
			} catch(Exception e) {
				// IOException covers read failures and the IOException thrown for a missing
				// response stream; both count as Timeout, like any unexpected exception.
				if(e is WebException) {
					reqErrorCode = _TranslateError((System.Net.WebException) e);
				} else if(e is IOException) {
					reqErrorCode = HttpRequestError.Timeout;
				} else {
					Base.Log.WriteError("FTMSI-B exception loc001\n" + e.ToString());
					reqErrorCode = HttpRequestError.Timeout;
				}
				_errorCb(_requestOffset, _requestCount, -1, -1, reqErrorCode);
				Console.WriteLine($"httpreq {Base.LogRedaction.UrlForLog(_uri.AbsoluteUri)} {off1}-{off2} --> resp excp {e.Message}");
			}

			// throttling
			double kb = bytesRead * 8 / 1024.0;
			double sec = reqReadTimeMs / 1000.0;
			// Default pause of 0.1 s, which also applies, when a cap is set, to ConnectionError or
			// UnrecoverableError results that took measurable read time.
			double throttleSec = 0.1;
			// Zero read time means no data was transferred, so a short pause is taken even with
			// throttling disabled.
			if(sec == 0 && !_exitRequested) {
				throttleSec = 0.1; // probably an error since no data was transferred
			} else if(_requestParams.maxBandwidth == 0 || _exitRequested) {
				throttleSec = 0;
			} else if(reqErrorCode == HttpRequestError.None || reqErrorCode == HttpRequestError.Timeout) {
				// Pads the transfer to the time maxBandwidth allows: 1,280,000 bytes is 10000 kb,
				// which at 2000 kbps needs 5 s, so a 3 s read adds a 2 s sleep; a faster cap or
				// slower read gives a negative value and no sleep.
				throttleSec = (kb - sec * _requestParams.maxBandwidth) / _requestParams.maxBandwidth;
			} else if(reqErrorCode == HttpRequestError.ServerError) {
				throttleSec = 0.3;
			}
			if(throttleSec > 0) {
				if(StaticFlags.extraLoggingEnabled) {
					Base.Log.WriteDebug($"throttling {(int) (throttleSec * 1000)}ms to achieve bw {kb / (sec + throttleSec)} kbps");
				}
				// The flag is cleared before sleeping, so only an InterruptThrottling call made
				// during this sleep shortens it.
				_interruptThrottling = false;
				sw.Reset();				
				sw.Start();
				// Sleeps in slices of at most 100 ms so exit and interrupt requests are noticed
				// within one slice.
				while(!_exitRequested && !_interruptThrottling && throttleSec > sw.ElapsedMilliseconds / 1000.0) {
					Thread.Sleep(Math.Min(100, (int) (throttleSec * 1000 - sw.ElapsedMilliseconds)));
				}
				sw.Stop();
			}

			// Releases the Request caller only after the response and throttling are done, so the
			// next range starts after the pause.
			_doneEv.Set();
		}
		// Final signal releases a caller still waiting when the loop ends on exit.
		_doneEv.Set();
	}

	/// <summary>
	/// Only an HTTP 403 is retried, once, with a freshly built request after 200 ms; any other
	/// WebException, or a failure of the retry itself, propagates to the caller.
	/// </summary>
	private HttpWebResponse _GetResponseWith403Retry(HttpWebRequest req, long off1, long off2)
	{
		try {
			return (HttpWebResponse) req.GetResponse();
		} catch(WebException ex) {
			HttpWebResponse canceledResponse = ex.Response as HttpWebResponse;
			if(canceledResponse == null || canceledResponse.StatusCode != HttpStatusCode.Forbidden) {
				throw;
			}
			try {
				// The 403 response is closed before retrying so its connection is released, and
				// any failure while closing is ignored.
				canceledResponse.Close();
			} catch {
			}
			// No retry once exit is requested; the original exception is rethrown.
			if(_exitRequested) {
				throw;
			}
			Base.Log.WriteWarning($"FTMSI-B {_shortID} HTTP 403 on range {off1}-{off2}, single retry after 200ms");
			Thread.Sleep(200);
			HttpWebRequest retryReq = _GetRequest(off1, off2);
			return (HttpWebResponse) retryReq.GetResponse();
		}
	}

	/// <summary>
	/// Maps WebException status to the codes the throttle and callbacks use: Timeout stays Timeout,
	/// server-side failures such as HTTP error statuses or trust failures become ServerError, and
	/// anything else is ConnectionError.
	/// </summary>
	private HttpRequestError _TranslateError(WebException e)
	{
		HttpRequestError reqErrorCode = HttpRequestError.ConnectionError;
		switch(e.Status) {
			case WebExceptionStatus.Timeout:
				reqErrorCode = HttpRequestError.Timeout;
				break;
			default:
				reqErrorCode = HttpRequestError.ConnectionError;
				break;
			case WebExceptionStatus.ProtocolError:
			case WebExceptionStatus.TrustFailure:
			case WebExceptionStatus.ServerProtocolViolation:
			case WebExceptionStatus.UnknownError:
			case WebExceptionStatus.MessageLengthLimitExceeded:
				reqErrorCode = HttpRequestError.ServerError;
				break;
		}
		return reqErrorCode;
	}

	/// <summary>
	/// offset and count describe the range the server actually sent, requestOffset and requestCount
	/// the range asked for; blocks are delivered with absolute offsets computed from the server's
	/// offset.
	/// </summary>
	private void _HandleStream(Stream reader, long requestOffset, long requestCount, long offset, long count, out HttpRequestError errorCode, out long bytesRead)
	{
		errorCode = HttpRequestError.None;
		bytesRead = 0;
		if(reader == null) {
			errorCode = HttpRequestError.Timeout;
			_errorCb(requestOffset, requestCount, -1, -1, errorCode);
		}

		bool eos = false; // end of stream
		// Byte position inside the response body, counted from the server's offset and including
		// skipped bytes.
		long offsetFromStart = 0;

		// some servers (well, twonky...) just ignore the request for a range with not on a block boundary
		if(offset < requestOffset) {
			Base.Log.WriteInfo($"FTMSI-B {_shortID} skipping {requestOffset - offset} bytes from stream to match requested offset");
			// A response starting before the requested offset is read and discarded up to it, in
			// reads that never cross a block boundary: with blockSize 4096, offset 4000 and
			// requestOffset 10000 the reads are 96, 4096 and 1808 bytes, 6000 in all.
			byte[] skipBuf = new byte[_blockSize];
			while(!_exitRequested && !eos && offsetFromStart < requestOffset - offset) {
				long skippedBlock = (offset + offsetFromStart) / _blockSize;
				int skippingBlockOffset = (int) ((offset + offsetFromStart) % _blockSize);
				int skippingBlockCount = (int) Math.Min(_blockSize - (offset + offsetFromStart) % _blockSize, requestOffset - offset - offsetFromStart);
				int ret = reader.Read(skipBuf, skippingBlockOffset, skippingBlockCount);

				eos = ret == 0;
				// A checksum is logged only for a skipped block that starts at or after the
				// server's offset and was read up to its end; a block that started before it holds
				// only part of its bytes.
				if(StaticFlags.extraLoggingEnabled && skippingBlockOffset + ret == _blockSize) {
					if(skippedBlock * _blockSize < offset) {
						Base.Log.WriteWarning($"FTMSI-B {_shortID} skipped uncomplete block {skippedBlock}");
					} else {
						string crc = Logger.MD5Sum(skipBuf);
						Base.Log.WriteWarning($"FTMSI-B {_shortID} skipped block {skippedBlock} checksum:{crc}");
					}
				}
				offsetFromStart += ret;
			}
		}

		bool lastBlockSent = false;
		// Runs until the end of the server's range, which can be shorter or longer than the
		// requested one.
		while(!_exitRequested && !eos && offsetFromStart < count) {
			int toRead = (int) (count - offsetFromStart);
			// Blocks are _blockSize bytes except a shorter final block, e.g. 10000 bytes with
			// blockSize 4096 gives 4096, 4096 and 1808.
			int blockReadSz = (_blockSize < toRead) ? (int) _blockSize : toRead;
			byte[] blockBuf = new byte[blockReadSz];
			int blockReadBytes = 0;

			while(!_exitRequested && (!eos && blockReadBytes < blockReadSz)) {
				int r = reader.Read(blockBuf, blockReadBytes, blockReadSz - blockReadBytes);
				blockReadBytes += r;
				eos = r == 0;
			}

			// A block cut short by end of stream is not delivered.
			if(blockReadBytes == blockReadSz && !_exitRequested) {
				eos = _bytesCb(requestOffset, requestCount, offset + offsetFromStart, blockBuf, toRead == blockReadSz);
				// A true return from the callback is treated like end of stream and also counts as
				// a final block, so no ServerError is raised below.
				lastBlockSent = eos || (toRead == blockReadSz); // 'eos' indicates a failure in fwd the buf to the upper layer
				offsetFromStart += blockReadSz;
				bytesRead += blockReadSz;
			}

			// The stream ended before the requested range was covered, which is reported as
			// Timeout with the server's range.
			if(eos && !_exitRequested && offset + offsetFromStart < requestOffset + requestCount) {
				errorCode = HttpRequestError.Timeout;
				_errorCb(requestOffset, requestCount, offset, count, errorCode);
				lastBlockSent = true;
			}
		}

		// handling a corner-case in which the server doesn't signal error to us properly
		if(bytesRead == 0 && !lastBlockSent) {
			// The server sent no usable data and no final block went out, so the range is reported
			// as a server failure.
			_errorCb(requestOffset, requestCount, offset, count, HttpRequestError.ServerError);
		}
	}

	private bool _ParseContentRange(string header, out long offset, out long count, out long length, out bool error)
	{
		return _contentRangeParser.Parse(header, out offset, out count, out length, out error);
	}

	/// <summary>
	/// Validates a ranged GET response and, for a usable 206, streams it; every failure path sets
	/// errorCode and reports through _errorCb unless exit was requested.
	/// </summary>
	private void _HandleResponse(HttpWebResponse resp, out HttpRequestError errorCode, out long bytesRead)
	{
		// Default to the requested range; a Content-Range header replaces these with the server's
		// values.
		long offset = _requestOffset;
		long count = _requestCount;
		bytesRead = 0;

		long fileSize = -1; // fileSize can/must(?) NOT be inferred from Content-Lenght header
		bool contentRangePresent = false;
		foreach(string key in resp.Headers.Keys) {
			// Header names are compared case-insensitively.
			string keyLower = key.ToLower();
			if(keyLower != "content-range") {
				continue;
			}
			string value = resp.Headers.Get(key);
			// Rebuilt as "content-range: value" because the parser's patterns expect that prefix.
			string header = keyLower + ": " + value;
			bool parseError = false;
			// A header that does not match the patterns and one that matches but is semantically
			// invalid both end the request as UnrecoverableError.
			if(_ParseContentRange(header, out offset, out count, out fileSize, out parseError)) {
				// 'parseError' indicates a semantically-wrong Content-Range header (actually this should be done
				// at downloader level, not here..)
				contentRangePresent = true;
				if(StaticFlags.extraLoggingEnabled | parseError) {
					string pe = $"FTMSI-B {_shortID} request: off:{_requestOffset} bytes:{_requestCount} parsed content range:{contentRangePresent} (off:{offset} bytes:{count} total len:{fileSize} parse error:{parseError})";
					if(parseError) {
						Base.Log.WriteError(pe);
					} else {
						Base.Log.WriteDebug(pe);
					}
				}

				if(parseError) {
					errorCode = HttpRequestError.UnrecoverableError;
					if(!_exitRequested) {
						_errorCb(_requestOffset, _requestCount, -1, -1, errorCode);
					}
					return;
				}

				// A total length in Content-Range supplies file info if HEAD did not.
				if(fileSize > 0 && !_fileInfoReported && !_exitRequested) {
					_fileInfoCb(fileSize, resp.ContentType);
					_fileInfoReported = true;
				}
				// Only the first Content-Range header is used.
				break;
			} else {
				Base.Log.WriteError("FTMSI-B Content-Range Header error: " + header);
				errorCode = HttpRequestError.UnrecoverableError;
				if(!_exitRequested) {
					_errorCb(_requestOffset, _requestCount, -1, -1, errorCode);
				}
				return;
			}
		}
		if(StaticFlags.extraLoggingEnabled) {
			Base.Log.WriteDebug($"FTMSI-B {_shortID} response status: {resp.StatusCode}");
		}
		switch(resp.StatusCode) {
			// 1. see OpenHomeX-FileStreamer
			// 2. NOTE: the 'Ok' answer to a range request, because servers do send it back
			//    (maybe Content-Range, maybe not?)
			case HttpStatusCode.RequestedRangeNotSatisfiable:
			// 200 means the server ignored the range and 416 that it refused it; neither can serve
			// a block, so both are unrecoverable.
			case HttpStatusCode.OK:
				Base.Log.WriteError($"FTMSI-B httpreq {Base.LogRedaction.UrlForLog(_uri.AbsoluteUri)} {_requestOffset}-{(_requestOffset + _requestCount - 1)} --> error UnrecoverableError (status code: {resp.StatusCode})");
				errorCode = HttpRequestError.UnrecoverableError;
				if(!_exitRequested) {
					_errorCb(_requestOffset, _requestCount, -1, -1, errorCode);
				}
				break;
			case HttpStatusCode.PartialContent:
				errorCode = HttpRequestError.None;
				// A 206 without ETag fails only when HEAD supplied one; any ETag differing from
				// the HEAD one fails, including when HEAD had none.
				var etag = resp.Headers.GetValues("ETag");
				if(etag == null || etag.Length == 0) {
					if(_eTag != "") {
						errorCode = HttpRequestError.ServerError;
						_eTagErrorCount++;
						Base.Log.WriteWarning($"FTMSI-B {_shortID}: missing eTag in response to request for {_requestCount} bytes at off {_requestOffset}; discarding data; eTag error count: {_eTagErrorCount}");
					}
				} else if(etag != null && etag.Length > 0 && _eTag != etag[0]) {
					errorCode = HttpRequestError.ServerError;
					_eTagErrorCount++;
					Base.Log.WriteError($"FTMSI-B {_shortID}: different eTag in response to request for {_requestCount} bytes at off {_requestOffset}; discarding data; eTag:{_eTag} new: {etag[0]} error count: {_eTagErrorCount}");
				}
				// Repeated mismatches since the last HEAD make the error unrecoverable.
				if(_eTagErrorCount >= 10) {
					errorCode = HttpRequestError.UnrecoverableError;
				}

				// server normally sends back the requested range, but sometimes it sends back a different number of bytes
				long maxActualCount = offset - _requestOffset + count;
				// maxActualCount is the bytes the response covers from the requested offset to its
				// end, e.g. a request for 500 @ 1000 answered with 400 @ 900 covers 300; with
				// blockSize 256 that meets the minimum of one block (or the whole request if
				// smaller), so data is streamed after a warning, while 200 @ 1100 fails because it
				// starts late.
				long minRequiredCount = _requestCount < _blockSize ? _requestCount : _blockSize;
				if(!contentRangePresent) {
					Base.Log.WriteWarning($"FTMSI-B Content-Range header not found in response for {_shortID} req for {_requestCount} bytes at off {_requestOffset}");
					errorCode = HttpRequestError.ServerError;
				} else if(_requestOffset < offset || maxActualCount < minRequiredCount) {
					// Starting after the requested offset, or covering less than the minimum,
					// rejects the response.
					errorCode = HttpRequestError.ServerError;
					Base.Log.WriteError($"FTMSI-B server returned less bytes than requested; req: {_requestCount} bytes @ {_requestOffset} resp: {count} bytes @ {offset}");
				} else if(_requestCount > maxActualCount) {
					Base.Log.WriteWarning($"FTMSI-B server returned less bytes than requested; req: {_requestCount} bytes @ {_requestOffset} resp: {count} bytes @ {offset}");
				}

				if(errorCode != HttpRequestError.None) {
					_errorCb(_requestOffset, _requestCount, offset, count, errorCode);
					// Outside extra logging, the error is logged only for non-timeout errors while
					// fewer than 3 ETag mismatches have been counted.
					if(StaticFlags.extraLoggingEnabled || (errorCode != HttpRequestError.Timeout && _eTagErrorCount < 3)) {
						Base.Log.WriteDebug($"FTMSI-B {_shortID} error: {errorCode}");
					}
				} else {
					// Any range difference that passed the checks above is only logged;
					// _HandleStream handles the skipping and early end.
					if(_requestOffset != offset || _requestCount != count) {
						string msg = $"server range mismatch; req: {_requestCount} bytes @ {_requestOffset} resp: {count} bytes @ {offset}";
						if(StaticFlags.extraLoggingEnabled) {
							Base.Log.WriteWarning(msg);
						} else {
							Base.Log.WriteDebug(msg);
						}
					}
					using(Stream reader = resp.GetResponseStream()) {
						if(reader == null) {
							// Raised as IOException so the worker's handler reports it as Timeout.
							throw new IOException();
						}
						_HandleStream(reader, _requestOffset, _requestCount, offset, count, out errorCode, out bytesRead);
					}
				}
				// Response headers are dumped on any error, or always with extra logging.
				if(errorCode != HttpRequestError.None || StaticFlags.extraLoggingEnabled) {
					Base.Log.WriteDebug("FTMSI-B " + _shortID + " response headers:");
					foreach(string key in resp.Headers.Keys) {
						Base.Log.WriteDebug($"FTMSI-B {_shortID} >>> {key}: {Base.LogRedaction.HeaderValueForLog(key, resp.Headers.Get(key))}");
					}
				}
				break;
			default:
				// Any other status is a ServerError with no range known.
				errorCode = HttpRequestError.ServerError;
				if(!_exitRequested) {
					_errorCb(_requestOffset, _requestCount, -1, -1, errorCode);
				}
				break;
		}
	}
}
}
