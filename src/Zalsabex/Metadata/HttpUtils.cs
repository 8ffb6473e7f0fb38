/*
 * Wraps HttpWebRequest in callback-style GET and POST helpers that buffer the whole response body
 * in memory before reporting. Each request is built by _CreateRequest and gets a one-shot timer on
 * the calling thread that aborts it once the timeout elapses. When the response arrives,
 * _CopyAsync drains the network stream into a MemoryStream in 32 KB chunks. The caller's callback
 * then receives a Response holding either the status, headers and rewound body, or the exception.
 * The static ConnectionLimit is shared by both helpers and is read whenever a request is created.
 */
using System;
using System.IO;
using System.Net;
using Base;
using Zalsabex;

namespace Zalsabex.Metadata
{

    internal static class HttpUtils
    {
        static HttpUtils()
        {
            ConnectionLimit = 10;
        }

        /// <summary>
        /// Copied onto the request's ServicePoint in _CreateRequest, so a change affects only
        /// requests created afterwards; it starts at 10 from the static constructor.
        /// </summary>
        public static int ConnectionLimit;

        /// <summary>
        /// Holds the outcome handed to callbacks: on success Error is null and the body is
        /// positioned at 0; on failure Error is set and the body is null.
        /// </summary>
        public class Response
        {
            public Exception Error { get; private set; }
            public HttpStatusCode StatusCode { get; private set; }
            public WebHeaderCollection Headers { get; private set; }
            public MemoryStream ResponseStream { get; private set; }

            public Response(HttpStatusCode status, WebHeaderCollection headers, MemoryStream body)
            {
                StatusCode = status;
                Headers = headers;
                ResponseStream = body;
            }

            /// <summary>
            /// StatusCode and Headers are filled only when the error is a WebException that carries
            /// a response, such as an HTTP error status. For timeouts, aborts or DNS failures
            /// StatusCode keeps its default of 0 and Headers stays null.
            /// </summary>
            public Response(Exception error)
            {
                Error = error;
                if (error is WebException)
                {
                    var we = error as WebException;
                    if (we.Response != null)
                    {
                        if (we.Response is HttpWebResponse)
                            StatusCode = (we.Response as HttpWebResponse).StatusCode;
                        Headers = we.Response.Headers;
                    }
                }
            }
        }

        /// <summary>
        /// The callback is invoked from the asynchronous completion of the request and is not
        /// posted back to the calling thread. timeout is in milliseconds and defaults to 100
        /// seconds.
        /// </summary>
        public static void GetAsync(string url, Action<Response> cb, int timeout = 100000, string useragent = null)
        {
            Log.WriteDebug("[metadata http get req]: {0}", url);

            var req = _CreateRequest(url, "GET", null, useragent);

            // Aborting makes the pending BeginGetResponse or stream read complete with an
            // exception, so a timed-out request reaches cb through the error path. Exceptions
            // thrown by Abort are swallowed.
            CallingThread.Current.AddOneShotTimer(timeout, delegate {
                try
                {
                    if (req != null)
                        req.Abort();
                }
                catch
                {
                }
            });

            try
            {
                req.BeginGetResponse(resp_ar =>
                {
                    try
                    {
                        // Throws for network errors, aborted requests and HTTP error statuses;
                        // those cases are handled by the catch below.
                        var response = req.EndGetResponse(resp_ar);
                        var status = (response as HttpWebResponse).StatusCode;
                        var stream = response.GetResponseStream();
                        var ms = new MemoryStream();
                        _CopyAsync(stream, ms, e =>
                        {
                            try
                            {
                                if (e != null) cb(new Response(e));
                                else
                                {
                                    // Rewinds the buffer after copying so the consumer reads the
                                    // body from its start.
                                    ms.Position = 0;
                                    cb(new Response(status, response.Headers, ms));
                                }
                            }
                            finally
                            {
                                // Runs after cb returns, so the network response is held open
                                // until the callback finishes; the body is already copied into ms
                                // and stays readable.
                                response.Close();
                                stream.Close();
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        // The failure is reported before cb runs. The WebException's own response
                        // is closed only after cb, so cb can still read the headers taken from it.
                        HttpFailure.Notify(url, e);
                        try { cb(new Response(e)); }
                        finally { var we = e as WebException; if (we != null && we.Response != null) we.Response.Close(); }
                    }
                }, null);
            }
            catch (Exception e)
            {
                // Catches synchronous failures when starting the request; these reach cb on the
                // caller's thread without HttpFailure.Notify.
                cb(new Response(e));
            }
        }

        /// <summary>
        /// Follows the same flow as GetAsync, with an extra first stage that opens the request
        /// stream and writes request_data. The Authorization and Date headers are set only when
        /// they are supplied.
        /// </summary>
        public static void PostAsync(string url, byte[] request_data,
                                     Action<Response> cb, string content_type = "application/x-www-form-urlencoded",
                                     int timeout = 100000, string useragent = null,
                                     string authorization = null, DateTime? date = null)
        {
            Log.WriteDebug("[metadata http post req]: {0}", url);

            var req = _CreateRequest(url, "POST", content_type, useragent);
            if (authorization != null)
            {
                req.Headers.Add("Authorization", authorization);
            }
            if(date != null)
                req.Date = date.Value;

            CallingThread.Current.AddOneShotTimer(timeout, delegate {
                try
                {
                    if (req != null)
                        req.Abort();
                }
                catch
                {
                }

            });

            // Content length must be set before the request stream is requested; the whole body is
            // then written in a single Write.
            req.ContentLength = request_data.Length;

            try
            {
                req.BeginGetRequestStream(req_ar =>
                {
                    try
                    {
                        // Disposing the request stream completes the body before the response is
                        // requested.
                        using (var s = req.EndGetRequestStream(req_ar))
                        {
                            s.Write(request_data, 0, request_data.Length);
                        }

                        req.BeginGetResponse(resp_ar =>
                        {
                            try
                            {
                                var response = req.EndGetResponse(resp_ar);
                                var status = (response as HttpWebResponse).StatusCode;
                                var stream = response.GetResponseStream();
                                var ms = new MemoryStream();
                                _CopyAsync(stream, ms, e =>
                                {
                                    try
                                    {
                                        if (e != null) cb(new Response(e));
                                        else
                                        {
                                            ms.Position = 0;
                                            cb(new Response(status, response.Headers, ms));
                                        }
                                    }
                                    finally
                                    {
                                        response.Close();
                                        stream.Close();
                                    }
                                });
                            }
                            catch (Exception e)
                            {
                                HttpFailure.Notify(url, e);
                                try { cb(new Response(e)); }
                                finally { var we = e as WebException; if (we != null && we.Response != null) we.Response.Close(); }
                            }
                        }, null);
                    }
                    catch (Exception e)
                    {
                        // Covers failures while opening or writing the request stream, including a
                        // timeout abort at that stage.
                        cb(new Response(e));
                    }
                }, null);
            }
            catch (Exception e)
            {
                cb(new Response(e));
            }
        }

        /// <summary>
        /// Settings on ServicePoint apply to every request to the same host, so ConnectionLimit
        /// limits concurrent connections per host and not per request.
        /// </summary>
        private static HttpWebRequest _CreateRequest(string url, string method, string content_type, string useragent)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);

            request.ContentType = content_type;
            request.Method = method;
            request.Proxy = null;
            request.Host = new Uri(url).Host;
            request.UserAgent = useragent ?? ClientUserAgent.Instance.External;

            request.ServicePoint.ConnectionLimit = ConnectionLimit;
            request.ServicePoint.MaxIdleTime = 30000; // 30 seconds
            // Without the 100-continue handshake, POST bodies are sent immediately instead of
            // first waiting for a 100 Continue reply.
            request.ServicePoint.Expect100Continue = false;

            //
            // Metadata instances don't do any redirected urls,
            // short circuit everything right here.
            //
            request.AllowAutoRedirect = false;

            // We handle automatic decompression of responses. The python metadata
            // tools can only gzip and not deflate so we may as well only accept
            // gzipped data.
            request.AutomaticDecompression = DecompressionMethods.GZip;

            return request;
        }

        /// <summary>
        /// Chains reads: each completion writes its chunk to `to` and starts the next read with the
        /// same callback, until a read returns 0 bytes. The pooled buffer is released exactly once,
        /// either on the final 0-byte read or on the first exception.
        /// </summary>
        private static void _CopyAsync(Stream from, MemoryStream to, Action<Exception> cb_done)
        {
            var buf = ByteBuffer.Get(32 * 1024);
            AsyncCallback cb = null;
            cb = ar =>
            {
                // -1 is a sentinel that survives only when EndRead throws, and that path returns
                // early. For example, a 70 KB body might arrive as reads of 32K, 32K and 6K,
                // followed by a 0-byte read that calls cb_done(null).
                int cout = -1;
                try
                {
                    cout = from.EndRead(ar);
                    if (cout > 0)
                    {
                        to.Write(buf.Data, 0, cout);
                        from.BeginRead(buf.Data, 0, buf.Length, cb, null);
                    }
                }
                catch (System.Exception ex)
                {
                    buf.Release();
                    cb_done(ex);
                    return;
                }
                if (cout == 0)
                {
                    buf.Release();
                    cb_done(null);
                }
            };
            try
            {
                // Starts the first read; if it fails synchronously, the buffer is released and the
                // error is reported directly.
                from.BeginRead(buf.Data, 0, buf.Length, cb, null);
            }
            catch (System.Exception ex)
            {
                buf.Release();
                cb_done(ex);
            }
        }
    }
}
