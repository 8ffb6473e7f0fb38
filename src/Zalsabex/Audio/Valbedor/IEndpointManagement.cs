/*
 * Declares the control surface of an audio endpoint: commands that rename it, store or delete
 * key/value pairs, mute, put it in standby, set absolute or relative volume, identify a broker,
 * and toggle transport controls. Most commands have a matching event that reports the resulting
 * change, and the delegates above the interface fix the arguments those events carry. Ready
 * delivers an EndpointState.
 */
using System;
using System.Net;

namespace Zalsabex.Audio.Valbedor;

public delegate void EndpointReadyDelegate(EndpointState info);
public delegate void EndpointKeyDeletedDelegate(string key);
public delegate void EndpointKeyValueStoredDelegate(string key, string value);
public delegate void EndpointNameChangedDelegate(string newname);
public delegate void EndpointVolumeChangedDelegate(int volume);
/// <summary>
/// Carries the volume type together with a start value, an end value and the current volume.
/// </summary>
public delegate void EndpointVolumeTypeChangedDelegate(VolumeType type, int start, int end, int volume);
public delegate void EndpointIsMutedChangedDelegate(bool ismuted);
public delegate void EndpointTransportControlDelegate(string control);

public interface IEndpointManagement
{
    // Events
    event         EndpointReadyDelegate         Ready;

    void          SetName(string name);
    void          StoreKeyValue(string key, string value);
    void          DeleteKey(string key);
    event         EndpointKeyDeletedDelegate    KeyDeleted;
    event         EndpointKeyValueStoredDelegate KeyValueStored;

    event         EndpointNameChangedDelegate    NameChanged;

    void          Mute(MuteMode mode);
    void          Standby();

    void          SetVolume(int vol);
    void          SetVolumeRelative(int increment);

    void          BrokerSelfIdentification(IPAddress brokerip, System.Sooid zoneid, Guid zoneguid);

    event         EndpointVolumeChangedDelegate  VolumeChanged;
    event         EndpointVolumeTypeChangedDelegate VolumeTypeChanged;
    event         EndpointIsMutedChangedDelegate IsMutedChanged;

    void          EnableTransportControls(bool enable);

    event         EndpointTransportControlDelegate TransportControl;
}
/// <summary>
/// The action passed to Mute.
/// </summary>
public enum MuteMode
{
    Mute,
    Unmute,
    ToggleMute
}
public enum VolumeType
{
    Valbedor,
    Fixed,
    DigitalDb,
    Other
}
