using Zalsabex.Broker.Remoting;
using System;
using Base;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Controls the power and input switching of the physical source device behind an output.
    /// </summary>
    [ByRef]
    public interface SourceControl
    {
        // The display name of the source control, e.g. "Simaudio 750RS"
        string DisplayName { get; }

        // The status of the source device, e.g. "On", "Standby"
        string Status { get; }

        // Whether you can put the the device into standby.
        bool SupportsStandby { get; }

        // Put the source device into standby (sleep mode).
        void Standby();

        // Toggle the standby of the source device.
        void ToggleStandby();

        // Make Zalsabex switch to the source device as much as possible. This
        // might being the source device on or do nothing.
        void ConvenienceSwitch(ResultCallback cb_result);

        /// <summary>
        /// Raised when Status or DisplayName changes.
        /// </summary>
        event Action<SourceControl> Changed;

        /// <summary>
        /// Key that identifies this source control.
        /// </summary>
        string ControlKey { get; }
    }
}
