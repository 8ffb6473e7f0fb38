/*
 * Holds one RTSP request: method, path, a header map that starts empty, a Quiet flag, and an
 * optional body as either text or bytes.
 */
using System.Collections.Generic;
using System.IO;

namespace Zalsabex.Audio.AirPlay.Legacy
{
    internal class RTSPRequest
    {
        public RTSPRequest(string method, string path)
        {
            Method = method;
            Path = path;
            Headers = new Dictionary<string, string>();
        }

        public string Method { get; set; }
        public string Path { get; set; }
        public Dictionary<string, string> Headers { get; set; }

        public bool Quiet { get; set; }

        public string StringData { get; set; }

        public byte[] Data { get; set; }
    }
}
