/*
 * Enums for audio input: target slot, track or channel, previous and next, playback feedback,
 * track disposal and session end reasons, plus AirPlay disconnect kinds.
 */
using Base;
using IMessage = global::Messaging.IMessage;
using Newtonsoft.Json.Linq;
using Zalsabex.Audio;
using Zalsabex.FileSystem;
using Zalsabex.Moo;
using System;
using Zalsabex.ServiceProxies;
using Eldelin;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.ZalsabexApi;
using System.Collections.Generic;
using MusicDb;
using System.IO.Compression;

namespace Zalsabex.Broker.Transport
{
    public enum AudioInputSlot
    {
        Play,
        Queue
    }

    public enum AudioInputTrackType
    {
        Track,
        Channel
    }

    public enum AudioInputTransportControl
    {
        Previous,
        Next
    }

    /// <summary>
    /// Shares six names with AudioInputTrackDisposeReason but not their values: StoppedUser is 5
    /// here and 0 there, so converting needs a map by name, not a cast.
    /// </summary>
    public enum AudioInputPlayFeedbackType
    {
        Playing,
        Paused,
        Unpaused,
        Time,
        PausedHard,
        StoppedUser,
        EndedNaturally,
        OnToNext,
        ZoneLost,
        MediaError,
        Cleared
    }

    public enum AudioInputTrackDisposeReason
    {
        StoppedUser,
        EndedNaturally,
        OnToNext,
        ZoneLost,
        MediaError,
        Cleared
    }

    public enum AudioInputSessionEndReason
    {
        ZoneLost,
        Disconnected,
        ClientEnded,
        Other
    }
}

namespace Zalsabex.Broker.Transport
{
    internal enum AirPlayDisconnect { Lost, Closed, Ended }
}
