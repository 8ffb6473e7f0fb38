/*
 * Describes an HTTP response as a disposable object that exposes its status, final URI, headers
 * and content metadata, and lets the body be read as a stream, byte buffer, string or JSON
 * collections.
 */
using System;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Base
{
    public interface IHttpResult : IDisposable
    {
        int StatusCode { get; }
        Uri ResponseUri { get; }
        WebHeaderCollection Headers { get; }
        long ContentLength { get; }
        string ContentType { get; }
        Stream GetStream();
        Task<ByteBuffer> GetByteBufferAsync(CancellationToken ct = default);
        Task<string> GetStringAsync();
        Task<JDictionary> GetJDictionaryAsync();
        Task<JList> GetJListAsync();
    }
}
