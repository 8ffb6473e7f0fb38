/*
 * Serves a track to a mobile client as a stream of framed packets: one metadata packet, then data
 * packets supplied by a subclass, then an end packet. Each packet is a 4-byte ASCII type, a 4-byte
 * big-endian payload length and then the payload. GetPacket drives a state machine kept in the
 * volatile state field, so callers poll it and use DownloadComplete or ErrorSignalled to tell a
 * finished or failed download from an empty result. ETDPDownloadOriginal supplies the data packets
 * by reading the file in blocks of up to 1 MiB and moves state to End once the stream reaches its
 * length.
 */
using Base;
using Base.IO;
using Zalsabex.Http;
using System;
using System.IO;
using System.Text;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile
{
    abstract class ETDPDownloadManager
    {
        /// <summary>
        /// Packet order: Metadata and End each yield one packet and advance, TrackData repeats
        /// until a subclass sets End, and Done and Error yield nothing.
        /// </summary>
        protected enum State {
            Metadata,
            TrackData,
            End,
            Done,
            Error
        };
        /// <summary>
        /// Written by GetPacket, SignalError and subclasses; volatile makes reads from other
        /// threads see the latest value.
        /// </summary>
        protected volatile State state;
        // errorCode: Defines the HTTP return code we will use of error happens
        // during packet processing
        protected HttpStatusCode errorCode = HttpStatusCode.OK;
        // File path to the track
        protected string filePath;
        // Meta data dictionary
        protected JDictionary metadata;
        // Quality of the track
        protected Quality quality;
        // cancelRequested: Signalled from another object in the system to indicate
        // a cancel is requested.
        protected volatile bool cancelRequested;
        /// <summary>
        /// After this every GetPacket call returns null, and GetErrorCode reports the given code
        /// instead of the default OK.
        /// </summary>
        protected void SignalError(HttpStatusCode errorCode_, string msg)
        {
            Log.WriteError(msg);
            state = State.Error;
            errorCode = errorCode_;
        }
        protected abstract byte[] GetDataPacket();
        /// <summary>
        /// Only the first four characters of type are used, each cut to its low byte, so type needs
        /// at least four characters ("end " is padded with a space). The size is reversed on
        /// little-endian hosts so it is always written big-endian: 300 becomes 00 00 01 2C.
        /// </summary>
        private static void WritePacketHeader(MemoryStream memoryStream, string type, uint size)
        {
            // type field
            var byteArray = new byte[]
            {
                (byte)type[0],
                (byte)type[1],
                (byte)type[2],
                (byte)type[3]
            };
            memoryStream.Write(byteArray, 0, byteArray.Length);
            // data size
            byteArray = BitConverter.GetBytes(size);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(byteArray);
            memoryStream.Write(byteArray, 0, byteArray.Length);
        }
        /// <summary>
        /// The payload is the UTF-8 bytes of the dictionary's string form, so the header length
        /// counts bytes, not characters.
        /// </summary>
        private static byte[] GenerateMetadataPacket(JDictionary dictionary)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // payload
                var byteArray = Encoding.UTF8.GetBytes(dictionary.ToString());
                // packet header
                WritePacketHeader(memoryStream, "meta", (uint)byteArray.Length);
                // payload
                memoryStream.Write(byteArray, 0, byteArray.Length);
                // flush
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
        protected static byte[] GenerateDataPacket(byte[] payload)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // packet header
                WritePacketHeader(memoryStream, "data", (uint)payload.Length);
                // payload
                memoryStream.Write(payload, 0, payload.Length);
                // flush
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Frames an 8-byte big-endian offset plus an optional payload under the "data" type, and
        /// the header length includes the offset bytes. A null payload gives length 8, and an
        /// offset of 5 is written as seven zero bytes then 05.
        /// </summary>
        protected static byte[] GenerateSeekPacket(ulong offset, byte[] payload)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // packet header
                WritePacketHeader(memoryStream, "data", (uint)(8 + (payload == null ? 0 : payload.Length)));
                // seek offset
                var byteArray = BitConverter.GetBytes(offset);
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(byteArray);
                memoryStream.Write(byteArray, 0, byteArray.Length);
                // payload
                if (payload != null)
                {
                    memoryStream.Write(payload, 0, payload.Length);
                }
                // flush
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// The end marker is a header with length 0 and no payload, eight bytes in all.
        /// </summary>
        private static byte[] GenerateEndPacket() {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // packet header
                WritePacketHeader(memoryStream, "end ", 0);
                // flush
                memoryStream.Flush();
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// Builds the metadata for the first packet and sets the response Content-Type. Subclass
        /// constructors run after this and may move state to Error. mime_type is null for
        /// extensions GetMimeFromPath does not list.
        /// </summary>
        public ETDPDownloadManager(long trackId, string filePath_, JDictionary formatDetails, Quality quality_, HttpTransaction tx)
        {
            filePath = filePath_;
            quality = quality_;
            String mimeType = GetMimeFromPath(filePath);
            metadata = new JDictionary {
                {"track_id", trackId},
                {"quality", quality.ToString()},
                {"mime_type", mimeType},
                {"file_extension", LongPath.GetExtension(filePath)?.ToLowerInvariant()},
                {"track_format", formatDetails},
                {"track_format_original", formatDetails} // Contains a copy of the original track format.
            };
            state = State.Metadata;
            tx.Response.SetHeader("Content-Type", "zalsabex/etdp");
        }
        /// <summary>
        /// In TrackData, a null from GetDataPacket together with a move to End means the data ran
        /// out. The method then recurses once, so the same call returns the end packet instead of
        /// null.
        /// </summary>
        public byte[] GetPacket()
        {
            byte [] data = null;
            switch (state)
            {
                case State.Metadata:
                    data = GenerateMetadataPacket(metadata);
                    state = State.TrackData;
                    break;
                case State.TrackData:
                    data = GetDataPacket();
                    if (data == null && state == State.End)
                    {
                        data = GetPacket();
                    }
                    break;
                case State.End:
                    data = GenerateEndPacket();
                    state = State.Done;
                    break;
                case State.Done:
                    break; // Nothing to do
                case State.Error:
                    break; // Nothing to do
            }
            return data;
        }

        /// <summary>
        /// The extension is lower-cased before matching, and some extensions share a type (.alac
        /// gives audio/m4a, .w64 audio/wav, .aif audio/aiff). An unlisted or missing extension
        /// gives null.
        /// </summary>
        public static string GetMimeFromPath(string filePath)
        {
            string mimeType = null;
            switch (LongPath.GetExtension(filePath)?.ToLowerInvariant())
            {
                case ".mp3":
                    mimeType = "audio/mp3";
                    break;
                case ".dsf":
                    mimeType = "audio/dsf";
                    break;
                case ".dff":
                    mimeType = "audio/dff";
                    break;
                case ".m4a":
                    mimeType = "audio/m4a";
                    break;
                case ".alac":
                    mimeType = "audio/m4a";
                    break;
                case ".flac":
                    mimeType = "audio/flac";
                    break;
                case ".wav":
                    mimeType = "audio/wav";
                    break;
                case ".w64":
                    mimeType = "audio/wav";
                    break;
                case ".aiff":
                    mimeType = "audio/aiff";
                    break;
                case ".aif":
                    mimeType = "audio/aiff";
                    break;
            }
            return mimeType;
        }
        /// <summary>
        /// Only sets the flag; GetPacket does not check it, so the code pumping packets must poll
        /// CancelRequested.
        /// </summary>
        public void RequestCancel()
        {
            cancelRequested = true;
        }
        public bool CancelRequested() { return cancelRequested; }
        public bool DownloadComplete()
        {
            return state == State.Done;
        }
        public bool ErrorSignalled()
        {
            return state == State.Error;
        }
        public HttpStatusCode GetErrorCode()
        {
            return errorCode;
        }
    }
    class ETDPDownloadOriginal : ETDPDownloadManager
    {
        // fileStream: The original file is streamed
        private FileStream fileStream;
        public ETDPDownloadOriginal(long trackId, string filePath_, JDictionary formatDetails, HttpTransaction tx)
            : base(trackId, filePath_, formatDetails, Quality.Original, tx)
        {
            try
            {
                // Other handles may read, write or delete the file while it streams. A missing
                // file maps to 404 and any other open failure to 500, and both leave fileStream
                // null.
                fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
            }
            catch (System.IO.FileNotFoundException)
            {
                SignalError(HttpStatusCode.NotFound, "file not found: " + filePath);
            }
            catch (Exception)
            {
                SignalError(HttpStatusCode.InternalServerError, "exception opening " + filePath);
            }
        }
        /// <summary>
        /// Reads up to maxBlockSize bytes from the current position and frames them; a short read
        /// or any exception gives null. With 2,621,440 bytes left and a 1,048,576 cap, successive
        /// calls read 1 MiB, 1 MiB, then 524,288 bytes. An empty file yields one zero-length data
        /// packet.
        /// </summary>
        private static byte[] GenerateDataPacket(FileStream fs, int maxBlockSize)
        {
            // generate a data packet from a portion of a file, if the file
            // contains more data than the maximum packet size
            try
            {
                long numUnreadBytes = fs.Length - fs.Position;
                int numBytesToRead = (numUnreadBytes > maxBlockSize) ? maxBlockSize : (int)numUnreadBytes;
                byte[] byteArray = new byte[numBytesToRead];
                if (fs.Read(byteArray, 0, numBytesToRead) != numBytesToRead)
                {
                    return null;
                }
                return GenerateDataPacket(byteArray);
            }
            catch (ArgumentNullException)
            {
                return null;
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
            catch (IOException)
            {
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// The stream is closed and state set to End as soon as the position reaches the length, so
        /// the block that finishes the file is still returned and the next GetPacket call emits the
        /// end packet.
        /// </summary>
        protected override byte[] GetDataPacket()
        {
            byte[] data = GenerateDataPacket(fileStream, 1048576);
            try
            {
                if (fileStream.Position == fileStream.Length)
                {
                    fileStream.Close();
                    state = State.End;
                }
            }
            catch (Exception)
            {
                return null;
            }
            return data;
        }
    }
}
