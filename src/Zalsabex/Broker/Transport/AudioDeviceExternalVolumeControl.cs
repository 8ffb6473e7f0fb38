/*
 * Wraps an ExternalVolumeControl so it can be passed around as an AudioDeviceVolumeControl. The
 * type is fixed as "external", and the name and publisher values are read from the wrapped control
 * on every access. Both device fields are always null. Equality and hashing defer to the wrapped
 * control, so two wrappers around equal controls behave as the same key.
 */
#nullable enable

/* AudioDeviceExternalVolumeControl.cs */
using Zalsabex.Broker.Api;
using System;
using System.Linq;
using System.Text;

namespace Zalsabex.Broker.Transport
{
    public class AudioDeviceExternalVolumeControl : Zalsabex.Broker.Api.AudioDeviceVolumeControl
    {
        Zalsabex.Broker.Api.ExternalVolumeControl _ext;

        public AudioDeviceExternalVolumeControl(Zalsabex.Broker.Api.ExternalVolumeControl ext)
        {
            _ext = ext;
        }

        /// <summary>
        /// Exposes the wrapped instance only inside the assembly; public callers reach it only
        /// through the read-through properties below.
        /// </summary>
        internal Zalsabex.Broker.Api.ExternalVolumeControl         ExternalControl         { get { return _ext;  } }

        public string                                   Type                    { get { return "external"; } }
        public string                                   DisplayName             { get { return _ext.DisplayName; } }
        public string                                   ExtensionDisplayName    { get { return _ext.ExtensionDisplayName; } }
        public string                                   ExtensionPublisher      { get { return _ext.ExtensionPublisher; } }
        public string                                   DeviceType              { get { return null; } }
        public string                                   DeviceUniqueId          { get { return null; } }

        /// <summary>
        /// Only another wrapper whose wrapped control is equal matches. A
        /// Transport.AudioDeviceVolumeControl or any other type yields false, even with the same
        /// display name.
        /// </summary>
        public override bool Equals(object other)
        {
            var o = other as AudioDeviceExternalVolumeControl;
            return
                o != null                            &&
                o._ext.Equals(_ext);
        }

        /// <summary>
        /// Uses the wrapped control's hash, which keeps it consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return _ext.GetHashCode();
        }

        /// <summary>
        /// Null members are skipped. DeviceType and DeviceUniqueId are always null here, so output
        /// looks like VolumeControl[Type=external DisplayName=X ExtensionDisplayName=Y
        /// ExtensionPublisher=Z].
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
}
