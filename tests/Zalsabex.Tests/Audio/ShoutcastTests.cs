/*
 * Runs each streaming client against a throwaway loopback TCP server whose replies are scripted
 * byte by byte. The Shoutcast test asks ShoutcastHttpRequest for metadata, then wraps the response
 * body in ShoutcastStream with the announced icy-metaint, so audio and title blocks come out
 * separately. The HLS test serves a playlist and one segment from a similar accept loop. The MP4
 * test builds nested boxes in memory and asks MP4BoxReader for a path through them. Each server
 * task is awaited once the client is done, so its work has finished before the asserts run.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using Zalsabex.Audio;

namespace Zalsabex.Tests.Audio
{
    // Internet radio as IcyAudioSignal opens it: the request asks for metadata, the server answers
    // "ICY 200 OK", and the body carries a metadata block after every icy-metaint audio bytes.
    public class ShoutcastTests
    {
        [Fact]
        public async Task IcyBody_YieldsTheAudioAlone_AndReportsEachTitle()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Serves exactly one connection: it reads the request header up to the blank line,
            // writes the whole scripted reply, and returns the header text for the asserts.
            var server = Task.Run(async () =>
            {
                using var conn = await listener.AcceptTcpClientAsync();
                var s = conn.GetStream();
                var head = new StringBuilder();
                // Reading one byte at a time stops exactly at the CRLFCRLF that ends the header.
                while (!head.ToString().EndsWith("\r\n\r\n"))
                    head.Append((char)s.ReadByte());
                var body = new MemoryStream();
                // icy-metaint: 4 means four audio bytes come before each metadata length byte.
                body.Write(Encoding.ASCII.GetBytes("ICY 200 OK\r\nicy-name: Loop FM\r\nicy-br: 128\r\ncontent-type: audio/mpeg\r\nicy-metaint: 4\r\n\r\n"));
                body.Write(Encoding.ASCII.GetBytes("abcd"));
                // The length byte counts 16-byte units, so 2 means the next 32 bytes are metadata;
                // the title is padded with NULs to fill them.
                body.WriteByte(2);
                body.Write(Encoding.ASCII.GetBytes("StreamTitle='First song';".PadRight(32, '\0')));
                body.Write(Encoding.ASCII.GetBytes("efgh"));
                // A zero length byte is an empty metadata block, so no title is reported; "ij" is
                // shorter than the interval, so the body ends mid-interval.
                body.WriteByte(0);
                body.Write(Encoding.ASCII.GetBytes("ij"));
                s.Write(body.ToArray());
                return head.ToString();
            });

            using var req = new ShoutcastHttpRequest(new FixedUserAgent("internal", "loop-test"), $"http://127.0.0.1:{port}/stream");
            // Set before GetResponse, which sends the request; the server sees it as the
            // Icy-MetaData header asserted below.
            req.SupportIcyMetadata = true;
            req.GetResponse();
            // Awaiting the server gives the full request header it read.
            string head = await server;
            listener.Stop();

            Assert.Contains("Icy-MetaData: 1\r\n", head);
            Assert.Equal(HttpStatusCode.OK, req.StatusCode);
            Assert.True(req.IsIcyServer);
            Assert.Equal("Loop FM", req.IcyName);
            Assert.Equal(128, req.IcyBitrate);
            // The content-type audio/mpeg maps to Mp3.
            Assert.Equal(ShoutcastMediaType.Mp3, ShoutcastUtil.GetMediaType(req.ContentType));

            var titles = new List<string>();
            // IcyMetadataInterval carries the 4 from icy-metaint, which ShoutcastStream uses to
            // find each length byte and block.
            var audio = new ShoutcastStream(req.GetResponseStream(), req.IcyMetadataInterval);
            audio.IcyMetadataReceived += t => titles.Add(t);
            var got = new MemoryStream();
            audio.CopyTo(got);

            // Trace: abcd, skip the length byte and 32 metadata bytes, efgh, skip the zero byte,
            // then ij.
            Assert.Equal("abcdefghij", Encoding.ASCII.GetString(got.ToArray()));
            // Only the non-empty block yields a title, with the StreamTitle wrapper and padding
            // removed.
            Assert.Equal(new[] { "First song" }, titles);
        }

        // A VOD playlist (#EXT-X-ENDLIST) ends once its segments are read; the reload finds
        // nothing new and the stream reports its end instead of waiting for more.
        [Fact]
        public async Task HlsVodPlaylist_EndsAfterItsLastSegment()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Accepts connections until the listener stops, answering /list.m3u8 with a
            // one-segment VOD playlist and any other path with the ten segment bytes.
            var server = Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        using var conn = await listener.AcceptTcpClientAsync();
                        var s = conn.GetStream();
                        var head = new StringBuilder();
                        // This loop also stops if ReadByte returns -1 at the end of the stream.
                        for (int b; !head.ToString().EndsWith("\r\n\r\n") && (b = s.ReadByte()) >= 0; )
                            head.Append((char)b);
                        bool list = head.ToString().StartsWith("GET /list.m3u8");
                        var body = Encoding.ASCII.GetBytes(list
                            ? "#EXTM3U\n#EXT-X-PLAYLIST-TYPE:VOD\n#EXTINF:1.0,\nseg1.mp3\n#EXT-X-ENDLIST\n"
                            : "abcdefghij");
                        // Content-Length and Connection: close make each reply complete on its own
                        // connection.
                        s.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: {(list ? "application/vnd.apple.mpegurl" : "audio/mpeg")}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n"));
                        s.Write(body);
                    }
                }
                catch (System.Exception) { } // the listener was stopped
            });

            var got = new MemoryStream();
            // The callback throws if it is ever invoked, so CopyTo then fails instead of returning
            // the segment bytes.
            using (var hls = new HLSAudioSignal.HLSStream(new System.Uri($"http://127.0.0.1:{port}/list.m3u8"), _ => throw new IOException("waited for more segments")))
            {
                hls.CopyTo(got);
            }
            // Stopping the listener makes the pending accept throw; the server's catch absorbs it,
            // so the await below completes.
            listener.Stop();
            await server;

            // Only the segment's bytes come out; the playlist text never reaches the output.
            Assert.Equal("abcdefghij", Encoding.ASCII.GetString(got.ToArray()));
        }

        // Init segments often carry moov/udta/meta, and meta is a full box: its version and flags
        // come before the children.
        [Fact]
        public void Mp4InitSegment_MetaFullBox_ParsesItsChildren()
        {
            // Builds a box as a 4-byte big-endian size covering the 8-byte header and every part,
            // then the 4-character type, then the parts in order.
            static byte[] Box(string type, params byte[][] parts)
            {
                var ms = new MemoryStream();
                int len = 8;
                foreach (var p in parts) len += p.Length;
                // For example, hdlr with 25 payload bytes gives len 33, written as 00 00 00 21.
                ms.Write(new[] { (byte)(len >> 24), (byte)(len >> 16), (byte)(len >> 8), (byte)len });
                ms.Write(Encoding.ASCII.GetBytes(type));
                foreach (var p in parts) ms.Write(p);
                return ms.ToArray();
            }
            // meta's first part is four zero bytes of version and flags ahead of its child. Sizes:
            // hdlr 33, meta 8+4+33=45, udta 53, moov 61.
            var init = Box("moov", Box("udta", Box("meta", new byte[4], Box("hdlr", new byte[25]))));

            var boxes = HLSAudioSignal.MP4BoxReader.ReadBoxes(new MemoryStream(init));

            // A non-null result means hdlr was reached along that path, so meta's four leading
            // bytes were skipped before its children were read.
            Assert.NotNull(HLSAudioSignal.MP4BoxReader.FindBoxPath(boxes, "moov", "udta", "meta", "hdlr"));
        }
    }
}
