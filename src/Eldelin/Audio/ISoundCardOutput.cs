using System;

namespace Eldelin.Audio
{
    /// <summary>
    /// The callback fills frames into buf starting at off; time is the clock value for the first
    /// frame, in TimeUnits.
    /// </summary>
    public delegate void SamplesCallback(Int64 time, Byte[] buf, Int32 off, Int32 frames);

    /// <summary>
    /// Encapulates a HW output.
    /// </summary>
    public interface ISoundCardOutput : IClockSource
    {
        /// <summary>
        /// Information about this output.
        /// </summary>
        OutputInfo Info { get; }

        /// <summary>
        /// Return the audio port for this output.
        /// </summary>
        Int32 AudioPort { get; }

        /// <summary>
        /// Start playing.
        /// Calls cb whenever space is available. config specifies the desired
        /// output format.
        /// </summary>
        void Start(SoundCardOutputParams config, SamplesCallback cb);

        /// <summary>
        /// Stop playing.
        /// </summary>
        void Stop();

        /// <summary>
        /// Query whether stream may be stopped whenever possible.
        /// </summary>
        Boolean StopStreamWheneverPossible { get; }
    }
}
