using System;

namespace Eldelin.Audio
{
    /// <summary>
    /// Abstraction of a clock.
    /// </summary>
    public interface IClockSource
    {
        /// <summary>
        /// Return the current clock sample, in TimeUnits from start.
        /// </summary>
        Int64 CurrentTime { get; }

        /// <summary>
        /// The time units of CurrentTime.
        /// </summary>
        Int32 TimeUnits { get; }
    }
}
