/*
 * Gives response classes shared body readers. Subclasses supply the status, headers and GetStream,
 * and the async helpers here read that stream into bytes, a string or decoded JSON, wrapping
 * failures in IOException or FormatException.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Base {
	public abstract class HttpResultBase : IHttpResult {
		#region IHttpResult
		public abstract int StatusCode {get;}
		public abstract Uri ResponseUri {get;}
		public abstract WebHeaderCollection Headers {get;}
		public abstract long ContentLength {get;}
		public abstract string ContentType {get;}

		public abstract Stream GetStream();
		public abstract void Dispose();

		public async Task<ByteBuffer> GetByteBufferAsync( CancellationToken ct = default) {
            try {
				// Stream reading runs on a pool thread via Task.Run. Any failure, including one
				// thrown by GetStream, is rethrown as IOException.
				return await Task.Run( () => ByteBuffer.FromStream( GetStream()));
            } catch (Exception e) {
                throw new IOException("Failed while reading web response stream", e);
            }
		}

		public async Task<string> GetStringAsync() {
            try {
                // Disposing the reader also closes the stream that GetStream returned.
                using (StreamReader reader = new StreamReader(GetStream())) {
                    return await reader.ReadToEndAsync();
                }
            } catch (Exception e) {
                throw new IOException("Failed while reading web response stream", e);
            }
		}

		public async Task<JDictionary> GetJDictionaryAsync() {
			var json = await GetStringAsync();
			// Only decoding and the cast sit in this try. Invalid JSON or a JSON array gives
			// FormatException, while read errors keep the IOException thrown by GetStringAsync.
			try {
				return (JDictionary)JSON.JsonDecode(json);
			} catch (Exception e) {
				throw new FormatException("Failed while parsing JDictionary from web response stream", e);
			}
		}

		public async Task<JList> GetJListAsync() {
			var json = await GetStringAsync();
			try {
				return (JList)JSON.JsonDecode(json);
			} catch (Exception e) {
				throw new FormatException("Failed while parsing JList from web response stream", e);
			}

		}
		#endregion
	}
}
