/*
 * Describes an AirPlay output as an AudioDevice with network identity, model and version details,
 * password and verification requirements, and an enabled state. Enable, Disable and StartPin
 * report asynchronously through ResultCallback. SetDisableVolume sets its value directly, and
 * DisableVolume reads it back. Changed signals updates.
 */
using Base;
using Base;
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
    [ByRef]
    public interface AirPlayAudioDevice : AudioDevice
    {
        string AirPlayDeviceId { get; }

        string IPAddress { get; }

        string Model { get; }

        string Version { get; }

        string AirPlayVersion { get; }

        bool RequiresPassword { get; }

        bool RequiresVerification { get; }

        bool IsEnabled { get; }

        Endpoint Endpoint { get; }

        AudioDeviceCommonConfig CommonConfig { get; }

        void Enable(string password, ResultCallback<Endpoint> cb_result);

        void Disable(ResultCallback cb_result);

        bool SupportsDisableVolume { get; }

        bool DisableVolume { get; }

        void SetDisableVolume(bool enabled);

        void StartPin(ResultCallback<bool> cb_result);

        event Action<AirPlayAudioDevice> Changed;
    }
}
