/*
 * Streams a multipart/related HTTP response whose parts arrive over time, and offers a variant
 * that gzips and encrypts JSON parts before passing them on. Bytes go from Send and Close through
 * Write into a queue guarded by _datalock. The response's pull callback takes one queued buffer
 * per call and blocks on that lock while the queue is empty. The constructor sets the boundary
 * header, queues the opening boundary and starts the response before any Send. Close sets _isdone,
 * which lets the callback send a final empty buffer once the queue has drained.
 */
using System;
using Zalsabex.Http;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.IO.Compression;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
    public class MultipartRelatedSink : IMultipartRelatedSink
    {
        /// <summary>
        /// Format "n" gives 32 hex digits with no hyphens, so each response gets a fresh boundary;
        /// it is used both in the Content-Type header and between parts.
        /// </summary>
        readonly string _boundary = Guid.NewGuid().ToString("n");

        /// <summary>
        /// Buffers waiting for the response callback, in write order; each entry is the value
        /// returned by Retain in Write.
        /// </summary>
        readonly Queue<Base.ByteBuffer> _data = new Queue<Base.ByteBuffer>();
        readonly object _datalock = new object();

        readonly HttpTransaction _tx;
        /// <summary>
        /// _isdone is set only under _datalock and tells the callback to end the response once the
        /// queue is empty; _isclosed makes Send throw and Close return early.
        /// </summary>
        bool _isdone;
        bool _isclosed;

        public MultipartRelatedSink(HttpTransaction tx) {
            _tx = tx;

            _tx.Response.Headers.ContentType = "Multipart/Related; boundary=" + _boundary;

            // Cancelling the transaction closes the stream, so a callback blocked in Monitor.Wait
            // wakes up and finishes the response.
            _tx.Canceled += ev_http_tx_canceled;

            // Opening delimiter: each Send adds CRLF, headers, a blank line, the body and CRLF
            // plus the delimiter, and Close appends "--". With boundary b and one part the stream
            // is --b CRLF headers CRLF CRLF body CRLF --b--.
            Write(Encoding.UTF8.GetBytes("--" + _boundary));

            _tx.Response.BeginResponse(
                HttpStatusCode.OK,
                (responsebuf) => {
                    lock (_datalock) {

                        // The loop hands over exactly one buffer per callback or waits. The end
                        // case requires an empty queue, so data queued before Close is still sent
                        // before the final empty buffer.
                        for (;;) {
                            if (_data.Count == 0 && _isdone) {
                                responsebuf.Buffer = Array.Empty<byte>();
                                responsebuf.Offset = 0;
                                responsebuf.Count = 0;
                                responsebuf.IsLastBuffer = true;
                                responsebuf.Complete();
                                break;

                            } else if (_data.Count > 0) {
                                var buffer = _data.Dequeue();
                                responsebuf.Buffer = buffer.Data;
                                responsebuf.Offset = 0;
                                responsebuf.Count = buffer.Length;
                                responsebuf.Complete();
                                break;

                            } else {
                                // Wait releases _datalock while blocked, so Write and Close can
                                // enqueue and Pulse; after waking, the loop checks both conditions
                                // again.
                                System.Threading.Monitor.Wait(_datalock);
                            }
                        }
                    }
                },
                () => {
                    // onclose
                }
            );
        }

        void Write(byte[] bs) {
            Write(Base.ByteBuffer.Get(bs));
        }

        void Write(Base.ByteBuffer bb) {
            // Empty buffers are dropped, so the only zero-length buffer handed to the response is
            // the final one.
            if (bb.Length == 0) {
                return;
            }

            lock (_datalock) {
                _data.Enqueue(bb.Retain());

                System.Threading.Monitor.Pulse(_datalock);
            }
        }

        public void Send(IDictionary<string, string> headers, object data, Base.JDictionary logInfo = null) {
            if (_isclosed) {
                throw new InvalidOperationException("stream is already closed");
            }

            // Holding the lock for the whole part keeps parts from concurrent Send calls from
            // interleaving; the nested lock in Write is allowed because Monitor locks are
            // reentrant.
            lock (_datalock) {
                // There should be a "\r\n" before the first --boundary, but in the interests of not disturbing other
                // places where we do multipart/related responses: putting this in the Send instead of in the constructor
                var nl = Encoding.UTF8.GetBytes("\r\n");
                Write(nl);

                // Write out the headers
                var header = new System.Text.StringBuilder();
                // Each header becomes one "Key: Value" line, written as given without escaping;
                // the extra CRLF after the loop ends the header block.
                foreach (var kv in headers) {
                    header.Append($"{kv.Key}: {kv.Value}\r\n");
                }
                header.Append("\r\n");
                Write(Encoding.UTF8.GetBytes(header.ToString()));

                // Write out the data
                if (data is byte[] bytes) {
                    Write(bytes);
                    // sizeBytes counts only the body, not headers or boundaries; TryAdd leaves an
                    // existing sizeBytes value unchanged.
                    if (logInfo is not null) {
                        logInfo.TryAdd("sizeBytes", bytes.Length);
                    }

                } else if (data is Base.ByteBuffer bb) {
                    Write(bb);
                    if (logInfo is not null) {
                        logInfo.TryAdd("sizeBytes", bb.Length);
                    }

                } else if (data is string ds) {
                    // Assumes UTF-8
                    var theBytes = Encoding.UTF8.GetBytes(ds);

                    Write(theBytes);
                    if (logInfo is not null) {
                        logInfo.TryAdd("sizeBytes", theBytes.Length);
                    }

                } else if (data is Stream ds2) {
                    // Dump the entire stream into memory and send that.  
                    var buffer = Base.ByteBuffer.FromStream(ds2);

                    Write(buffer);
                    if (logInfo is not null) {
                        logInfo.TryAdd("sizeBytes", buffer.Length);
                    }

                } else {
                    throw new ArgumentException("invalid type for data: " + data.GetType().FullName);
                }

                // Delimiter after the part; the next Send or Close continues from here.
                Write(Encoding.UTF8.GetBytes("\r\n--" + _boundary));
            }        
        }

        public void Close() {
            if (_isclosed) {
                return;
            }

            // Turns the last delimiter into the closing one, --boundary--.
            Write(Encoding.UTF8.GetBytes("--"));

            _isclosed = true;

            lock (_datalock) {
                _isdone = true;
                System.Threading.Monitor.Pulse(_datalock);
            }
        }

        void ev_http_tx_canceled(HttpTransaction tx) {
            try {
                // Exceptions are logged as warnings and not rethrown into the transaction's event.
                Close();
            }
            catch (Exception ex) {
                Base.Log.WriteWarning("[MultipartRelatedSink] ev_http_tx_canceled failed to close due to exception: " + ex.Message);
            }
        }

    }

    /// <summary>
    /// Wraps a MultipartRelatedSink. Parts whose Content-Type is exactly application/json get their
    /// body replaced by its encrypted gzip; all other parts are sent unchanged.
    /// </summary>
    public class EncryptedMultipartRelatedSink : IMultipartRelatedSink
    {
        readonly ServiceProxies.MelveTro.KeypairResponse _keypair;
        readonly MultipartRelatedSink _sink;

        public EncryptedMultipartRelatedSink(ServiceProxies.MelveTro.KeypairResponse keypair, HttpTransaction tx) {
            _keypair = keypair;
            _sink = new MultipartRelatedSink(tx);
        }

        Base.ByteBuffer Compress(byte[] bs, int off, int length) {
            using var ms = new Base.ByteBufferStream();
            // leaveOpen is true, so disposing gz writes the gzip trailer into ms without closing
            // it; the buffer is retained before ms is disposed at the end of the method.
            using (var gz = new GZipStream(ms, CompressionMode.Compress, true)) {
                gz.Write(bs, off, length);
            }

            return ms.Buffer.Retain();
        }

        public void Send(IDictionary<string, string> headers, object data, Base.JDictionary logInfo = null) {
            // The comparison is ordinal and exact, so a value such as "application/json;
            // charset=utf-8" passes through uncompressed and unencrypted.
            if (headers.TryGetValue("Content-Type", out var type)
            &&  type == "application/json")
            {
                // The caller's headers dictionary is changed in place, adding the keypair id and
                // the gzip encoding.
                headers["X-ZalsabexMobile-Keypair-Id"] = _keypair.keypairId;
                headers["Content-Encoding"] = "gzip";

                if (data is byte[] db) {
                    data = _keypair.Encrypt(Compress(db, 0, db.Length));
                } else if (data is Base.ByteBuffer db2) {
                    data = _keypair.Encrypt(Compress(db2.Data, 0, db2.Length));
                } else if (data is string ds) {
                    // Assumes UTF-8
                    var theBytes = Encoding.UTF8.GetBytes(ds);
                    data = _keypair.Encrypt(Compress(theBytes, 0, theBytes.Length));
                } else if (data is Stream ds2) {
                    // Dump the entire stream into memory and send that.
                    // Copying is inefficient but encrypting should be a fairly unrestrictive operation
                    var streamBuffer = Base.ByteBuffer.FromStream(ds2);

                    data = _keypair.Encrypt(Compress(streamBuffer.Data, 0, streamBuffer.Length));

                    streamBuffer.Release();
                } else {
                    throw new ArgumentException("invalid type for data: " + data.GetType().FullName);
                }
            }

            // For JSON parts, logInfo's sizeBytes is therefore the encrypted size.
            _sink.Send(headers, data, logInfo);
        }

        public void Close() {
            _sink.Close();
        }
    }
}
