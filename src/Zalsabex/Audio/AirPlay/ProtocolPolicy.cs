using System.Text.RegularExpressions;
using Zalsabex.Audio.AirPlay.Legacy;

namespace Zalsabex.Audio.AirPlay
{
    /// <summary>
    /// Which AirPlay protocol to speak with a device, judged from what its own
    /// info document says about itself.
    /// </summary>
    public static class ProtocolPolicy
    {
        /// <summary>
        /// Whether to speak AirPlay 2 to the device first.  The device's own
        /// description says; where it does not, the last pairing type decides.
        /// </summary>
        internal static bool ShouldUseAirPlay2First(AirPlayDeviceData device, string last_pairing_type)
        {
            // A device with protocol version 1 or higher that reports either kind of group ID is
            // taken to be AirPlay 2.
            if (device.ProtocolVersion >= 1 && (device.GroupId != null || device.AirPlay2GroupId != null))
            {
                return true;
            }

            if ((device.StatusFlags & AirPlayStatusFlags.DeviceWasSetupForHKAccessControl) != 0)
            {
                return true;
            }

            if ((device.Features & AirPlayFeatureFlags.SupportsTransientPairing) != 0)
            {
                return true;
            }

            // Only when the device's own data does not decide does the type recorded from the last
            // pairing choose the protocol.
            return last_pairing_type == "transient" || last_pairing_type == "homekit";
        }

        /// <summary>
        /// Whether the device renders AirPlay 1 audio: anything but an Apple TV
        /// or HomePod, one whose OS version is unknown, or one below version 27.
        /// </summary>
        public static bool RendersAirPlay1Audio(AirPlayDeviceData device)
            => !IsAppleTVOrHomePod(device.Model)
                || device.OSVersion == null
                || device.OSVersion.Major < 27;

        /// <summary>
        /// Whether now-playing information is sent to the device: an Apple TV or
        /// HomePod on OS version 26 or later, in an AirPlay 2 session.
        /// </summary>
        internal static bool TakesNowPlayingInfo(AirPlayDeviceData device, bool airplay2Session)
            => airplay2Session
                && IsAppleTVOrHomePod(device.Model)
                && device.OSVersion != null
                && device.OSVersion.Major >= 26;

        /// <summary>
        /// Whether this receiver can ask a person at the machine to confirm a new
        /// pairing: a Mac model shows the confirmation.
        /// </summary>
        internal static bool AsksPersonToAccept(AirPlayDeviceData device)
            => device.Model != null && MacModel.IsMatch(device.Model);

        /// <summary>Whether the pairing is read from the info document before it starts.</summary>
        internal static bool ReadsInfoBeforePairing(AirPlayDeviceData device)
            => IsAppleTVOrHomePod(device.Model) || AsksPersonToAccept(device);

        private static bool IsAppleTVOrHomePod(string model)
            => model != null && (model.StartsWith("AppleTV", System.StringComparison.Ordinal)
                || model.StartsWith("AudioAccessory", System.StringComparison.Ordinal));

        /// <summary>
        /// Which protocol to follow once pairing completes.  Legacy pairing is
        /// AirPlay 1; transient and HomeKit pairing are AirPlay 2.  Everything
        /// else is left as it was.
        /// </summary>
        internal static bool UseAirPlay2AfterPairing(string type, bool current)
        {
            // A null or unknown pairing type keeps the current choice.
            if (type is "legacy")
            {
                return false;
            }
            return type is "transient" or "homekit" ? true : current;
        }

        /// <summary>Mac model names, such as a model family followed by two numbers.</summary>
        private static readonly Regex MacModel = new Regex(@"^i?Mac[A-Za-z]*\d+,\d+$");
    }
}
