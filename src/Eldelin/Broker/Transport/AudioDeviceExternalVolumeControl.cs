/*
 * Wraps an external volume control from the API so it can be used as the broker's own
 * volume-control shape. The display and extension strings come from the wrapped object, the type
 * is fixed to "external", and device type and unique id are always null. Equality, hashing and the
 * diagnostic string all derive from the wrapped control, so separate wrappers around equal
 * controls act as the same key.
 */
using System;
using System.Text;

namespace Eldelin.Broker.Transport
{
    /// <summary>
    /// An audio device volume control that routes all operations to an
    /// <see cref="Eldelin.Broker.Api.ExternalVolumeControl"/>. This allows
    /// extensions to manage device volumes.
    /// </summary>
    public class AudioDeviceExternalVolumeControl : Eldelin.Broker.Api.AudioDeviceVolumeControl
    {
        /// <summary>
        /// Set once and never null-checked, so a null argument only surfaces when a property,
        /// Equals or GetHashCode is first used.
        /// </summary>
        readonly Eldelin.Broker.Api.ExternalVolumeControl _ext;

        public AudioDeviceExternalVolumeControl(Eldelin.Broker.Api.ExternalVolumeControl ext)
        {
            _ext = ext;
        }

        internal Eldelin.Broker.Api.ExternalVolumeControl ExternalControl
        {
            get { return _ext; }
        }

        /// <summary>
        /// The fixed "external" tag separates these wrappers from the built-in controls, whose type
        /// comes from their constructor.
        /// </summary>
        public string Type { get { return "external"; } }
        public string DisplayName { get { return _ext.DisplayName; } }
        public string ExtensionDisplayName { get { return _ext.ExtensionDisplayName; } }
        public string ExtensionPublisher { get { return _ext.ExtensionPublisher; } }

        /// <summary>
        /// Always null for external controls, so ToString never prints DeviceType or
        /// DeviceUniqueId.
        /// </summary>
        public string DeviceType { get { return null; } }
        public string DeviceUniqueId { get { return null; } }

        /// <summary>
        /// Equality delegates to the wrapped control, so two wrappers around equal external
        /// controls compare equal; GetHashCode is the wrapped control's.
        /// </summary>
        public override bool Equals(object other)
        {
            AudioDeviceExternalVolumeControl that = other as AudioDeviceExternalVolumeControl;
            // The `as` cast yields null for any other type, including the built-in volume control,
            // so a wrapper never equals one of those.
            return that != null && that._ext.Equals(this._ext);
        }

        public override int GetHashCode()
        {
            return _ext.GetHashCode();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Each optional field is appended with a leading space only when non-null. For
            // example, "Speakers" with no extension strings gives "VolumeControl[Type=external
            // DisplayName=Speakers]".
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
