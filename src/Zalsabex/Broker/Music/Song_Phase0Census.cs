/*
 * Declares value types for the phase 0 census: whether a run starts, how it is driven, marker
 * state, a completion record of epoch and time, and format buckets ending in Unknown, plus a Qobuz
 * store holding a full-resync failure count and last attempt time.
 */
using System;
using System.Text.Json;
using Base;
using IMessage = global::Messaging.IMessage;
using System;

namespace Zalsabex.Broker.Music
{
    internal enum Phase0CensusRunDecision { Run, SchedulingDisabled, OutsideWindow, LibraryLoading, Disabled, AlreadyCompleted, AlreadyInFlight }
    internal enum Phase0CensusDriveMode { ScheduledWindow, ContinuousTimer }
    internal enum Phase0CensusMarkerState { Absent, Present, Unreadable }
    internal struct Phase0CensusCompletion { public int Epoch; public DateTime CompletedUtc; }
    internal enum Phase0FormatBucket { Flac, Mp3, Alac, Aac, Dsf, Dff, Wav, Aiff, Ogg, Wma, Unknown }
}

namespace Zalsabex.Broker.Qobuz
{
    internal interface IFullResyncRetryStore
    {
        int Failures { get; set; }
        DateTime? LastAttempt { get; set; }
    }
}
