using System;
using Base;
using Zalsabex.Logging;

namespace Zalsabex.Audio.AirPlay
{
    /// <summary>
    /// Sends a session's now-playing metadata (DMAP text, artwork, progress) as SET_PARAMETER
    /// requests stamped with the RTP time the receiver is playing.
    /// </summary>
    internal sealed class SessionMetadata
    {
        /// <summary>Sends title, artist and album as a DMAP item; true once it is sent.</summary>
        public bool SendText(IRTSPClient client, Func<RTSPRequest> request, uint rtptime, string title, string artist, string album, Logger log)
        {
            var req = request();
            req.Headers["Content-Type"] = "application/x-dmap-tagged";
            req.Headers["RTP-Info"] = "rtptime=" + rtptime;

            var dmap = new DMAPEncoder();
            dmap.Begin("mlit");
            dmap.WriteByte("mikd", 2);
            dmap.WriteString("asal", album ?? "");
            dmap.WriteString("asar", artist ?? "");
            dmap.WriteString("asaa", artist ?? "");
            dmap.WriteString("minm", title ?? "");
            dmap.End("mlit");
            req.Data = dmap.ToArray();

            Send(client, req, "text metadata", log);
            return true;
        }

        /// <summary>Sends the artwork as a JPEG, or clears it when there is none.</summary>
        public void SendArtwork(IRTSPClient client, Func<RTSPRequest> request, uint rtptime, ByteBuffer imagebytes, Logger log)
        {
            var req = request();
            req.Headers["RTP-Info"] = "rtptime=" + rtptime;
            if (imagebytes != null)
            {
                req.Headers["Content-Type"] = "image/jpeg";
                req.Data = imagebytes.ToArray();
            }
            else
            {
                req.Headers["Content-Type"] = "image/none";
                req.Data = Array.Empty<byte>();
            }

            Send(client, req, "artwork", log);
        }

        /// <summary>
        /// Sends "progress: start/current/end" in RTP time, where current is the stamped time and
        /// start and end lie seek and length seconds around it; true once it is sent.
        /// </summary>
        public bool SendProgress(IRTSPClient client, Func<RTSPRequest> request, uint rtptime, int? length, int? seek, Logger log)
        {
            var req = request();
            req.Headers["Content-Type"] = "text/parameters";
            req.Headers["RTP-Info"] = "rtptime=" + rtptime;

            uint rtp_start = rtptime - (uint)((seek ?? 0) * 44100);
            uint rtp_cur = rtptime;
            uint rtp_end = rtp_start + (uint)((length ?? 0) * 44100);
            req.StringData = string.Format("progress: {0}/{1}/{2}\r\n", rtp_start, rtp_cur, rtp_end);

            Send(client, req, "progress", log);
            return true;
        }

        static void Send(IRTSPClient client, RTSPRequest req, string what, Logger log)
        {
            client.Request(req, result =>
            {
                if (result.IsFailure || result.Value.Status != 200)
                    log.WriteDebug("{0} was not accepted: {1}", what, result.IsFailure ? result.ToString() : result.Value.Status + " " + result.Value.StatusText);
            });
        }
    }
}
