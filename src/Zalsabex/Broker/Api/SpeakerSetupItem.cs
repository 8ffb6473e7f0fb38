using Zalsabex.Broker.Remoting;
using System;
using Base;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Per-channel speaker trims plus an overall phase switch. The list holds one rule per channel.
    /// </summary>
    [ByRef]
    public interface SpeakerSetupItem
    {
        // The current list of speakers and rules.
        DataList<SpeakerSetupRule> Speakers { get; }

        // Infrequently changed controls
        bool SupportsInvertPhase { get; }
        /// <summary>
        /// Has meaning only when SupportsInvertPhase is true.
        /// </summary>
        bool InvertPhase { get; }
        /// <summary>
        /// Inverts phase for the whole output, separately from per-speaker InvertPhase.
        /// </summary>
        void SetInvertPhase(bool enable, ResultCallback cb_result);

        /// <summary>
        /// Raised when the rule list or the overall phase changes. Each rule also raises its own
        /// Changed.
        /// </summary>
        event Action<SpeakerSetupItem> Changed;
    }


    /// <summary>
    /// Gain, distance and phase settings for one DSP channel.
    /// </summary>
    [ByRef]
    public interface SpeakerSetupRule
    {
        // Which speaker channel these rules apply to.
        DspChannel Channel { get; }

        // gain
        double GainDb { get; }
        /// <summary>
        /// gain_db is in decibels.
        /// </summary>
        void SetGainDb(double gain_db, ResultCallback cb_result);

        // distance
        double DistanceCm { get; }
        /// <summary>
        /// Value is in centimetres. Changing it alters ComputedDelayMs for the aligned speakers.
        /// </summary>
        void SetDistanceCm(double distnace, ResultCallback cb_result);


        // Computed delay in milliseconds needed to time-align all speakers
        double ComputedDelayMs { get; }

        // Invert the speaker's phase
        bool InvertPhase { get; }
        /// <summary>
        /// Inverts this channel only.
        /// </summary>
        void SetInvertPhase(bool enable, ResultCallback cb_result);

        /// <summary>
        /// Raised when gain, distance, delay or phase changes.
        /// </summary>
        event Action<SpeakerSetupRule> Changed;
    }
}
