/*
 * Holds a fixed description of a device volume control: a type plus an optional display name,
 * device type and unique id. Both extension fields are always null. Equality and hashing look only
 * at type and display name, so two records with the same type and name but different device ids
 * count as the same control. The file also defines two immutable carriers: a key paired with a
 * persisted flag, and the state gathered when device ids are rebuilt.
 */
#nullable enable

/* AudioDeviceVolumeControl.cs */
using Zalsabex.Broker.Api;
using System;
using System.Linq;
using System.Text;

namespace Zalsabex.Broker.Transport
{
    public class AudioDeviceVolumeControl : Zalsabex.Broker.Api.AudioDeviceVolumeControl
    {
        private readonly string _type;
        private readonly string _displayname;
        private readonly string _devicetype;
        private readonly string _deviceuniqueid;

        /// <summary>
        /// Only type is required and it is not checked; a null type is accepted and contributes 0
        /// to the hash. All four fields are readonly, so a record never changes after construction.
        /// </summary>
        public AudioDeviceVolumeControl(string type, string? displayname=null, string? devicetype=null, string? deviceuniqueid=null)
        {
            _type = type;
            _displayname = displayname;
            _devicetype = devicetype;
            _deviceuniqueid = deviceuniqueid;
        }

        public string                                   Type                    { get { return _type; } }
        public string                                   DisplayName             { get { return _displayname; } }
        public string                                   DeviceType              { get { return _devicetype; } }
        public string                                   DeviceUniqueId          { get { return _deviceuniqueid; } }
        public string                                   ExtensionDisplayName    { get { return null; } }
        public string                                   ExtensionPublisher      { get { return null; } }

        /// <summary>
        /// Uses string ==, which is ordinal and treats two nulls as equal. Device type and unique
        /// id are ignored, and an external wrapper is never equal because the cast fails.
        /// </summary>
        public override bool Equals(object other)
        {
            var o = other as AudioDeviceVolumeControl;
            return o != null && o._type == _type && o._displayname == _displayname;
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply and add wrap on overflow instead of throwing, even if
            // overflow checking is enabled. A null field counts as 0, so null type and null name
            // hash to 0. Only the two fields Equals compares are used, so equal objects get equal
            // hashes.
            unchecked
            {
                return ((_type?.GetHashCode() ?? 0) * 31) + (_displayname?.GetHashCode() ?? 0);
            }
        }

        /// <summary>
        /// Same layout as the external wrapper; with only type t and display name d set, the result
        /// is VolumeControl[Type=t DisplayName=d].
        /// </summary>
        public override string ToString()
        {
            var sb  = new StringBuilder();
            sb.Append("VolumeControl[");
            sb.Append($"Type={Type}");
            if (DisplayName              != null)   sb.Append($" DisplayName={DisplayName}");
            if (ExtensionDisplayName     != null)   sb.Append($" ExtensionDisplayName={ExtensionDisplayName}");
            if (ExtensionPublisher       != null)   sb.Append($" ExtensionPublisher={ExtensionPublisher}");
            if (DeviceType               != null)   sb.Append($" DeviceType={DeviceType}");
            if (DeviceUniqueId           != null)   sb.Append($" DeviceUniqueId={DeviceUniqueId}");
            sb.Append(']');

            return sb.ToString();
        }
    }

    /// <summary>
    /// Immutable pair of a key and a Persisted flag, both fixed at construction.
    /// </summary>
    internal readonly struct DisplayKeyResult
    {
        public readonly string Key;
        public readonly bool Persisted;
        public DisplayKeyResult(string key, bool persisted)
        {
            Key = key;
            Persisted = persisted;
        }
    }

    /// <summary>
    /// Immutable bundle of the four values described below. The zones and settings may be null, so
    /// a state carrying nothing but a flag is valid.
    /// </summary>
    internal readonly struct RebuildState
    {
        /* the zone associated with the rebuilt device ids, if any */
        public readonly Sooid? Zone;

        /* any ZoneCaps settings to be loaded from volume control records */
        public readonly Base.JDictionary? Settings;

        /* true if any new anon controls result in generated keys not being known */
        public readonly bool DeactivateUndelivered;

        /* a zone whose settle timer should advance */
        public readonly Sooid? UnsettledActivateZone;

        public RebuildState(Sooid? zone, Base.JDictionary? settings, bool deactivateUndelivered, Sooid? unsettledActivateZone)
        {
            this.Zone = zone;
            this.Settings = settings;
            this.DeactivateUndelivered = deactivateUndelivered;
            this.UnsettledActivateZone = unsettledActivateZone;
        }
    }
}
