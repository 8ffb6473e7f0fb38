/*
 * Declares the states and outcomes of the phase 2 audio-signature census: run decisions, pass
 * states, drive modes, per-track skip reasons, upload outcomes and marker state.
 */
using System;
using System.Text.Json;
using Base;
using IMessage = global::Messaging.IMessage;

namespace Zalsabex.Broker.Music
{
    internal enum Phase2RunDecision { SkipDisabled, SkipCompleted, Resume, StartFresh }
    internal enum Phase2PassState { Idle, WaitingJitter, Starting, Running, WaitingWindow, WaitingBackoff, Completing, Done, Mismatch }
    internal enum Phase2CensusDriveMode { ScheduledWindow, ContinuousTimer }
    internal enum Phase2SkipReason { TrackGone, NoBackend, NoLocalPath, OpenFailed, TagReadFailed, NoFileSignature }
    internal enum Phase2UploadOutcome { Accepted, Duplicate, Unauthorized, Forbidden, Conflict, TooLarge, Throttled, Transient, BadRequest }
    internal enum Phase2CensusMarkerState { Absent, Present, Unreadable }
    internal enum Phase2CensusMarkerStatus { Completed, Mismatch }
    /// <summary>
    /// Carries Status beside the epoch and time, so a pass that ended in Mismatch is recorded the
    /// same way as one that completed.
    /// </summary>
    internal struct Phase2CensusCompletion { public int Epoch; public DateTime CompletedAtUtc; public Phase2CensusMarkerStatus Status; }

    /// <summary>
    /// String keys for an enable switch, an epoch and a target, and 10 as the default epoch; being
    /// consts, all are copied into callers at compile time.
    /// </summary>
    internal static class Phase2CensusBits
    {
        public const string EnabledBit = "zalsabex.broker.music.phase2_audio_signature_census_enabled.prod";
        public const string EpochBit = "zalsabex.broker.music.phase2_audio_signature_census_epoch.prod";
        public const string TargetBit = "zalsabex.broker.music.census_target.prod";
        public const int DefaultEpoch = 10;
    }
}
