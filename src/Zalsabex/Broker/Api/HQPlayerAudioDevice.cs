/*
 * Describes an AudioDevice known by its host name, with its endpoint, common configuration, a
 * change event and removal that reports through a callback.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api {
    [ByRef]
    public interface HQPlayerAudioDevice : AudioDevice
    {
        string             Hostname                 { get; }

        Endpoint           Endpoint                 { get; }

        void               Remove(Base.ResultCallback cb_result);

        AudioDeviceCommonConfig         CommonConfig          { get; }

        event Action<HQPlayerAudioDevice> Changed;
    }
}
