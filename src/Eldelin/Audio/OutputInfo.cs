using System;

namespace Eldelin.Audio
{
    /// <summary>
    /// Summarizes capabilities for a sound card output.
    /// </summary>
    public class OutputInfo
    {
        /// <summary>
        /// Each flag is fixed at construction, so a capability change needs a new OutputInfo
        /// instance.
        /// </summary>
        public readonly Boolean SupportsDts;
        public readonly Boolean IsAnalog;
        public readonly Boolean IsDigital;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="supportsdts">true if HW accepts DTS</param>
        /// <param name="isanalog">true if this is an analog output</param>
        /// <param name="isdigital">true if this is a digital output</param>
        public OutputInfo(Boolean supportsdts, Boolean isanalog, Boolean isdigital)
        {
            // Flags are stored as given; nothing here stops an output being both analog and
            // digital, or neither.
            SupportsDts = supportsdts;
            IsAnalog = isanalog;
            IsDigital = isdigital;
        }
    }
}
