using System;
using System.IO;
using System.Net;
using System.Text;
using Base;

namespace Zalsabex.Tests.Foundation
{
    /// <summary>
    /// An HTTP result whose body is fixed bytes, so the reading helpers of HttpResultBase run as
    /// they do on a response from the network.
    /// </summary>
    sealed class BodyResult : HttpResultBase
    {
        readonly byte[] _body;

        public BodyResult(string body) : this(Encoding.UTF8.GetBytes(body)) { }
        public BodyResult(byte[] body) { _body = body; }

        public override int StatusCode => 200;
        public override Uri ResponseUri => new Uri("http://127.0.0.1/");
        public override WebHeaderCollection Headers => new WebHeaderCollection();
        public override long ContentLength => _body.Length;
        public override string ContentType => "application/json";
        public override Stream GetStream() => new MemoryStream(_body);
        public override void Dispose() { }
    }
}
