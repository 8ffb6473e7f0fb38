using System;
using System.Net;
using System.Threading.Tasks;
using Base;
using Zalsabex.Audio.AirPlay.Legacy;

namespace Zalsabex.Audio.AirPlay
{
    /// <summary>
    /// One AirPlay session with a receiver, as the transport drives it; AirPlayClientV1 and
    /// AirPlayClientV2 implement it.
    /// </summary>
    public interface IAirPlayClient : IDisposable
    {
        bool IsPrepared { get; }

        bool IsRecording { get; }

        string DACPId { get; set; }

        string ActiveRemote { get; set; }

        string SessionGroupId { get; set; }

        bool ClosedByReceiver { get; }

        TimeSpan KeepAliveInterval { get; }

        void Connect(ResultCallback cb_result);

        void Disconnect();

        /// <summary>
        /// Fixes the stream format at 44100 Hz, 16-bit, 2 channels; run it before WriteFrames.
        /// </summary>
        void Prepare_44100_16_2(ResultCallback cb_result);

        void WriteFrames(byte[] buf);

        void Flush(ResultCallback cb_result);

        void SetFirstSync();

        void Feedback(ResultCallback cb_result);

        void SetVolume(double db, ResultCallback cb_result);

        bool UpdateMetadata(string title, string artist, string album);

        void UpdateImage(ByteBuffer imagebytes);

        bool UpdatePosition(int? length, int? seek);

        event Action<IAirPlayClient> Disconnected;

        void Teardown(ResultCallback cb_result);

        event Action<string> Paired;

        event Action<string> RemoteControl;
    }

    // https://tools.ietf.org/html/rfc2326
    internal interface IRTSPClient : IDisposable
    {
        event Action<IRTSPClient> Disconnected;

        IPEndPoint LocalEndPoint { get; }

        bool PeerClosed { get; }

        void Connect(ResultCallback cb_result);

        void Disconnect();

        void Request(RTSPRequest request, ResultCallback<RTSPResponse> cb_result);

        Result ChangeEndpoint(IPEndPoint new_endpoint);

        /// <summary>
        /// The session key here comes from the pairing, e.g. the pair-verify shared secret.
        /// </summary>
        void InitEncryption(AudioPacketEncryptionType enc_type, byte[] session_key);
    }

    /// <summary>Sends one RTSP request and hands its response to the callback.</summary>
    internal interface IRtspRequester
    {
        void Request(RTSPRequest request, ResultCallback<RTSPResponse> cb_result);
    }

    /// <summary>One way of pairing with a receiver (legacy PIN, transient, HomeKit).</summary>
    internal interface IAirPlayPairing
    {
        Task<Result> PairAsync();
    }

    /// <summary>Reads the feature bits the AirPlay code consults.</summary>
    public interface IAirPlayBitReader
    {
        bool GetBool(string key, bool defaultValue);
    }

    /// <summary>Keeps the DACP servers that answer the receivers' remote-control requests.</summary>
    public interface IDacpRegistry
    {
        void AddDACPServer(DACPServer server);

        void RemoveDACPServer(DACPServer server);
    }
}
