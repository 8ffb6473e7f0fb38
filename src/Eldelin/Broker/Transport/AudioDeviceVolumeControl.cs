using System;
using System.Text;

namespace Eldelin.Broker.Transport
{
    /// <summary>
    /// A built-in volume control described by a type string plus optional display name, device type
    /// and unique id.
    /// </summary>
    public class AudioDeviceVolumeControl : Eldelin.Broker.Api.AudioDeviceVolumeControl
    {
        readonly string _type;
        readonly string _displayname;
        readonly string _devicetype;
        readonly string _deviceuniqueid;

        public AudioDeviceVolumeControl(string type, string displayname = null, string devicetype = null, string deviceuniqueid = null)
        {
            _type = type;
            _displayname = displayname;
            _devicetype = devicetype;
            _deviceuniqueid = deviceuniqueid;
        }

        public string Type { get { return _type; } }
        public string DisplayName { get { return _displayname; } }

        public string DeviceType { get { return _devicetype; } }
        public string DeviceUniqueId { get { return _deviceuniqueid; } }

        /// <summary>Null for built-in types.</summary>
        public string ExtensionDisplayName { get { return null; } }
        /// <summary>Null for built-in types.</summary>
        public string ExtensionPublisher { get { return null; } }

        /// <summary>
        /// Only type and display name take part in equality; two controls differing just in device
        /// type or unique id compare equal. GetHashCode uses the same two fields.
        /// </summary>
        public override bool Equals(object other)
        {
            AudioDeviceVolumeControl that = other as AudioDeviceVolumeControl;
            return that != null && that._type == this._type && that._displayname == this._displayname;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((_type?.GetHashCode() ?? 0) * 31) + (_displayname?.GetHashCode() ?? 0);
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Null fields are skipped, and the extension fields are always null here, so output is
            // e.g. "VolumeControl[Type=x DisplayName=y]".
            StringBuilder sb = new StringBuilder();
            sb.Append("VolumeControl[");
            sb.Append($"Type={Type}");
            if (DisplayName != null)
            {
                sb.Append($" DisplayName={DisplayName}");
            }
            if (ExtensionDisplayName != null)
            {
                sb.Append($" ExtensionDisplayName={ExtensionDisplayName}");
            }
            if (ExtensionPublisher != null)
            {
                sb.Append($" ExtensionPublisher={ExtensionPublisher}");
            }
            if (DeviceType != null)
            {
                sb.Append($" DeviceType={DeviceType}");
            }
            if (DeviceUniqueId != null)
            {
                sb.Append($" DeviceUniqueId={DeviceUniqueId}");
            }
            sb.Append(']');
            return sb.ToString();
        }
    }
}
