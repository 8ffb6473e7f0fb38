/*
 * Declares the RAAT audio source that sends sample frames to an endpoint, plus client readiness
 * and response codes for start, stop, stream, setup and source requests.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using Base;
using Zalsabex.Core;
using Zalsabex.Moo;
using MusicDb;
using IMessage = global::Messaging.IMessage;
using System;
using Eldelin;
using Zalsabex.ServiceProxies;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.ZalsabexApi;
using Zalsabex.Audio;

namespace Zalsabex.Broker.Transport
{
    public interface RaatAudioSource : IDisposable
    {
        /// <summary>
        /// Each call carries the destination, stream id, position in samples, buffer size, format,
        /// gain, peak, and a buffer holding nsamples samples.
        /// </summary>
        void SendFrames(IPEndPoint ep, int stream_id, long streamsample, double buffersize, Zalsabex.Audio.StreamFormat format, double gain, double peak, byte[] buf, int nsamples);
        void SetStreamBitrate(int br);
        void Flush();
        int LocalPort { get; }
        int BlockSize { get; }
        int NextSequenceNumber { get; }
    }

    public enum RaatClientReadiness
    {
        Ready,

        Reconnecting,

        Gone
    }

    /// <summary>
    /// RaatStartResponse and RaatStopResponse have the same members in the same order, Success 0 to
    /// UnexpectedError 3.
    /// </summary>
    public enum RaatStartResponse
    {
        Success,
        InvalidState,
        InvalidArgument,
        UnexpectedError
    }

    public enum RaatStopResponse
    {
        Success,
        InvalidState,
        InvalidArgument,
        UnexpectedError
    }

    /// <summary>
    /// Stream states and errors share one enum: Buffering 0, Ready 1 and Playing 2 come first, and
    /// Dropout is last at 8.
    /// </summary>
    public enum RaatStreamResponse
    {
        Buffering,
        Ready,
        Playing,
        Stopped,
        Ended,
        InvalidState,
        InvalidArgument,
        UnexpectedError,
        Dropout
    }

    /// <summary>
    /// Success is 0; every other value, from Lost onward, is a non-success outcome.
    /// </summary>
    public enum RaatSetupResponse
    {
        Success,
        Lost,
        Teardown,
        OutputMessage,
        NotSupported,
        InvalidState,
        InvalidArgument,
        UnexpectedError,
        DeviceOpenFailed,
        DeviceInitFailed,
        DeviceInUse,
    }

    public enum RaatRequestSourceResponse
    {
        Success,
        UnexpectedError
    }
}
