/*
 * The broker core rollout bit for background work scheduling, on by default, with a Generation
 * attribute that moves it to a prod path.
 */
using Zalsabex;

namespace Zalsabex.BitsManagement.Contracts.Declarations
{
    [BitGroup("zalsabex.broker.core")]
    public interface IBackgroundWorkBits : ITypedBitGroup
    {
        [Bit("Allow background work to be scheduled during the user's background update time window. This is the rollout bit, not the user's own setting.")]
        [Generation("prod", Reason = "The code reads the .prod path, so the early-access rules on the original path must not carry over.")]
        bool BackgroundWorkSchedulingEnabled => true;
    }
}
