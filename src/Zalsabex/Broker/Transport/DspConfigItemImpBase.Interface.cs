/*
 * Declares a DSP config item: compute, enable state and capabilities, float-stream need, MQA
 * compatibility, a network reachability notice, building onto an audio stream while extending the
 * signal path, and a Changed event.
 */
using System;
using System.Collections.Generic;
using Base;
using IMessage = global::Messaging.IMessage;
using MusicDb;
using Zalsabex.Audio;

namespace Zalsabex.Broker.Transport
{
    public interface DspConfigItemImpBase
    {
        void Compute();

        bool IsEnabled { get; }
        bool RequiresFloatStream { get; }
        bool SupportsRemove { get; }
        bool SupportsSetEnabled { get; }
        bool HasMQACompatibleDSP { get; }
        bool HasMQAIncompatibleDSP { get; }
        void SetEnabled(bool enabled);

        void NotifyNetworkReachabilityChanged();
        AudioStream Build(AudioEnv env, AudioStream stream, List<SignalPathElement> signal_path);

        event Action<DspConfigItemImpBase> Changed;
        JDictionary Data { get; }
    }
}
