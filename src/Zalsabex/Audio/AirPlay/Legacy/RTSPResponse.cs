/*
 * Carries an RTSP response. Status, status text, local endpoint and body bytes can be set only
 * from inside the assembly, and headers are exposed as a mutable dictionary backed by a private
 * field.
 */
using Zalsabex.Http;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace Zalsabex.Audio.AirPlay.Legacy
{
    internal class RTSPResponse
    {
        Dictionary<string, string> _headers = new Dictionary<string, string>();
        string _stringdata;

        public RTSPResponse()
        {

        }

        public int Status
        {
            get;
            internal set;
        }
        
        public string StatusText
        {
            get;
            internal set;
        }

        public IPEndPoint LocalEndPoint
        {
            get;
            internal set;
        }

        public byte[] Data
        {
            get;
            internal set;
        }

        public System.Collections.Generic.IDictionary<string, string> Headers
        {
            get
            {
                return _headers;
            }
        }

        public string StringData
        {
            get
            {
                if (_stringdata != null)
                {
                    return _stringdata;
                }

                // Decodes Data as UTF-8 on first read and caches the result, so later changes to
                // Data aren't reflected. If Data is null, GetString throws ArgumentNullException.
                return _stringdata = Encoding.UTF8.GetString(Data);
            }           
        }
    }
}
