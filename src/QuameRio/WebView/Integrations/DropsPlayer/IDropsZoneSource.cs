using System;
using System.Collections.Generic;

namespace QuameRio.WebView.Integrations.DropsPlayer
{
    /// <summary>
    /// The engine's only view of Zalsabex state.
    /// </summary>
    public interface IDropsZoneSource
    {
        /// <summary>
        /// Which machine this Zalsabex instance is.
        /// </summary>
        Guid LocalMachineId { get; }

        /// <summary>
        /// Host-side transport state.
        /// </summary>
        IEnumerable<DropsZoneReading> Read();

        /// <summary>
        /// Starts or pauses playback in the given zone.
        /// </summary>
        void SetPlaying(string zoneId, bool play);

        /// <summary>
        /// Raised when the transport state may have changed.
        /// </summary>
        event Action Changed;
    }
}
