/*
 * Holds a device's volume, mute, source-selection and standby settings as plain settable
 * properties, with no checks or logic tying them together.
 */
namespace Eldelin.Broker.Transport
{
    public class RaatControls
    {
        // Volume
        public RaatVolumeType VolumeType           { get; set; }

        /// <summary>
        /// No setter keeps Volume between MinVolume and MaxVolume.
        /// </summary>
        public double MinVolume                    { get; set; }
        public double MaxVolume                    { get; set; }
        public double Volume                       { get; set; }
        public double? VolumeStep                  { get; set; }

        public double? MinVolumeDb                 { get; set; }
        public double? MaxVolumeDb                 { get; set; }

        public bool IsMuted                        { get; set; }

        // Source switching
        public bool SupportsSourceSelection        { get; set; }
        /// <summary>
        /// Nullable, so the state can stay unset, apart from false; nothing ties it to
        /// SupportsSourceSelection.
        /// </summary>
        public bool? IsSourceSelected              { get; set; }

        // Standby
        public bool SupportsStandby                { get; set; }
        public bool? IsStandby                     { get; set; }

        // Persistence
        public bool VolumeRequiresExternalPersistence { get; set; }
    }
}
