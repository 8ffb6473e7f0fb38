/*
 * Declares contracts for audio device thread exit, parametric EQ filters and externally provided
 * source and volume controls. A filter computes its state, builds itself onto an audio stream
 * while adding to the signal path list, reports data, channel use and MQA compatibility, and
 * raises Changed with itself as argument.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Xml;
using Base;
using IMessage = global::Messaging.IMessage;
using Zalsabex.Core;
using Zalsabex.FileSystem;
using Zalsabex.Moo;
using System;
using Eldelin;
using Zalsabex.Broker.ZalsabexApi;
using Zalsabex.Broker.MediaPlayback;
using MusicDb;
using Zalsabex.Broker.Music;
using Zalsabex.Broker.Transport;
using PribeNia;
using Zalsabex.Logging;
using Zalsabex.Audio;

namespace Zalsabex.Broker.Transport
{
    public interface AudioDeviceSetupBase
    {
        void ev_threadexit();
    }

    public interface PEQFilterImpBase
    {
        AudioStream Build(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path);
        /// <summary>
        /// apply is an optional nullable bool, so a call with no argument passes null.
        /// </summary>
        void Update(bool? apply = default(bool?));
        JDictionary Data { get; }
        void Compute();
        int ChannelsUsed { get; }
        bool HasMQACompatibleDSP { get; }
        bool HasMQAIncompatibleDSP { get; }
        event Action<PEQFilterImpBase> Changed;
    }

    /// <summary>
    /// Both external controls add extension naming and a unique id to their base control contracts.
    /// </summary>
    public interface IExternalSourceControl : ISourceControl
    {
        string ExtensionDisplayName { get; }
        string ExtensionPublisher { get; }
        string UniqueId { get; }
    }

    public interface IExternalVolumeControl : IVolumeControl
    {
        string DisplayName { get; }
        string ExtensionDisplayName { get; }
        string ExtensionPublisher { get; }
        string UniqueId { get; }
    }
}
