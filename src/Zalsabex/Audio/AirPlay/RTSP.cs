/*
 * Models one RTSP exchange. RTSPRequest carries the method, path, headers, an optional body and
 * logging and timeout hints for the client to serialize. RTSPResponse is filled in by the client's
 * parser with the status line, headers, the raw body and the local endpoint.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Base;

namespace Zalsabex.Audio.AirPlay
{
    internal class RTSPRequest
    {
        public RTSPRequest(string method, string path)
        {
            Method = method;
            Path = path;
            // Header lookups ignore case, so a caller's "content-type" and the client's
            // "Content-Type" check refer to the same entry.
            Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public string Method { get; set; }
        public string Path { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        public bool Quiet { get; set; }

        // True when the request waits on a person at the receiver; it gets the longer timeout.
        public bool WaitsOnPerson { get; set; }

        public string StringData { get; set; }
        /// <summary>
        /// When both bodies are set, the client sends Data and ignores StringData.
        /// </summary>
        public byte[] Data { get; set; }
    }

    internal class RTSPResponse
    {
        private string _stringdata;
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public RTSPResponse()
        {
        }

        public int Status { get; internal set; }
        public string StatusText { get; internal set; }
        public IPEndPoint LocalEndPoint { get; internal set; }
        public byte[] Data { get; internal set; }

        public IDictionary<string, string> Headers => _headers;

        /// <summary>
        /// Decodes Data as UTF-8 once and caches the result. If the response had no body, Data is
        /// null and GetString throws.
        /// </summary>
        public string StringData => _stringdata ?? (_stringdata = Encoding.UTF8.GetString(Data));
    }
}
