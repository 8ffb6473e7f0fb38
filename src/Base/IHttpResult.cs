/*
 * Describes a disposable HTTP response: status, headers, final URI and content metadata, plus a
 * raw stream and async readers that return bytes, text or JSON.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Base {
	public interface IHttpResult : IDisposable {
		int StatusCode {get;}
		Uri ResponseUri {get;}
		WebHeaderCollection Headers {get;}
		long ContentLength {get;}
		string ContentType {get;}

		Stream GetStream();

		Task<ByteBuffer> GetByteBufferAsync( CancellationToken ct = default);
		Task<string> GetStringAsync();
		Task<JDictionary> GetJDictionaryAsync();
		Task<JList> GetJListAsync();
	}
}
