/*
 * Declares the streaming side of an endpoint and the transmitter that feeds it. A stream is
 * prepared with EndpointStreamingParams, which reports success and a buffer size. It is then
 * started as unicast or multicast. For multicast there is a master/slave split: slaves are started
 * at a given time, and they unpause at a sample and time, which is the pair that UnpauseMaster
 * reports. Feedback arrives as EndpointFeedback callbacks. PullData and ReportDropout are raised
 * per stream id with a sample count. IStreamTransmitter writes frames with gain, peak and a
 * last-frame flag, and reports completion through a callback.
 */
using System;
using System.Net;
using Base;

namespace Zalsabex.Audio.Valbedor;

public delegate void              EndpointPrepareDelegate(Boolean success, Int32 buffersize);
public delegate void              EndpointDataTransmittedDelegate(Int32 streamid, Int32 seq);
public enum                       EndpointFeedbackType { Time, Echo, StartSendingData, StartPlayback, Done };
public enum                       EndpointTransmitMode { Multicast, MulticastUDP, Unicast };
public delegate void              EndpointUnpauseDelegate(Boolean success, Int64 sample, Int64 time);

public enum EndpointStreamingFormat
{
    Pcm
}

public delegate void EndpointStreamingPullDelegate(Int32 streamid, Int32 samples);
public delegate void EndpointStreamingReportDropoutDelegate(Int32 streamid, Int32 samples);

public interface    IEndpointStreaming
{
    void Prepare(EndpointStreamingParams sparams, EndpointPrepareDelegate cb_prepare);
    void SynchronizeClock(IPEndPoint ep, Action<Boolean> cb_success);
    void StartUnicastStreaming(Int32 streamid, IPEndPoint ep, Action<EndpointFeedback> cb_feedback);
    void StartMulticastStreaming(Boolean ismaster, Int32 streamid, IPEndPoint ep, Int32 buffersize, EndpointTransmitMode txmode, Action<EndpointFeedback> cb_feedback);
    void StartMulticastSlaveStream(Int64 time);
    void Pause(Action<Boolean> cb_success);
    void UnpauseMaster(EndpointUnpauseDelegate cb_unpause);
    void UnpauseSlave(Int64 sample, Int64 time, Action<Boolean> cb_success);
    void SendBufferFullness(Int32 size, Int32 max);
    void FlushBuffer(Action<Boolean> cb_success);

    event EndpointStreamingReportDropoutDelegate ReportDropout;
    event EndpointStreamingPullDelegate          PullData;

    void DataWasTransmitted(int p, int p_2);

    void EchoRequested(Int32 sid, Int32 seqq, String echodata);
    void UnmuteIfMuted();
}

public interface IStreamTransmitter
{
    int NextSequenceNumber { get; }
    void Write(long streamframe, float gain, float peak, bool islast, byte[] bytes, int off, int frames, Callback<int> cb_done);
}
