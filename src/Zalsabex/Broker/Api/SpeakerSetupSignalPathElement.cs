using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Summary flags shown in the signal path. All are false when no speaker has a rule of that
    /// kind.
    /// </summary>
    [ByRef]
    public interface SpeakerSetupSignalPathElement
    {
        // true if one or more speakers have distance rules
        bool HasDistanceAdjustment { get; }

        // true if one or more speakers have gain rules
        bool HasGainAdjustment { get; }

        // true if one or more speakers have phase rules
        bool HasPhaseAdjustment { get; }
    }
}
