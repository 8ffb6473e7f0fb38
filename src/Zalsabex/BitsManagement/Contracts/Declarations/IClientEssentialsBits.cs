/*
 * Declares the zalsabex.client.essentials group that tunes the Essentials strip on artist pages.
 * It sets whether the FOR YOU nudge shows, the minimum card count and the length of the reveal
 * animation. It also sets how the page polls the FOR YOU gap list after the listener taps the
 * share button.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.client.essentials")]
public interface IClientEssentialsBits : ITypedBitGroup
{
    [Bit("Show the FOR YOU nudge on the artist strip. FOR YOU is not in the first release, so it is off.")]
    public bool StripForyou => false;

    [Bit("The fewest drop cards an artist page needs before it shows the Essentials strip. A card whose art failed is not counted; one whose art is still loading is. The FOR YOU nudge does not need this minimum.")]
    [Clamp(1, int.MaxValue)]
    public int MinStripCards => 7;

    [Bit("How long the artist strip takes to grow in. A value of 0 turns off the animation.")]
    [Unit("ms")]
    [Clamp(0, int.MaxValue)]
    public int RevealMs => 750;

    /// <summary>
    /// The Clamp floor is 15_000 ms, which is 15 s, and the default of 300_000 ms is 5 minutes.
    /// </summary>
    [Bit("How often an artist page asks again for the FOR YOU gap list after the listener taps Share your favorite parts. The listener must leave Zalsabex and record a drop, so a short interval only adds round trips before the first possible change.")]
    [Unit("ms")]
    [Clamp(15_000, int.MaxValue)]
    public int CountPollMs => 300_000;

    /// <summary>
    /// Example with the defaults: 1_800_000 / 300_000 gives 6 polls over 30 minutes. The Clamp
    /// keeps the window at 60_000 ms, one minute, or longer.
    /// </summary>
    [Bit("[INFERRED] How long an artist page continues to ask again for the FOR YOU gap list after the listener taps Share your favorite parts. The page divides this window by the poll interval to get the number of polls, and it always polls at least one time.")]
    [Unit("ms")]
    [Clamp(60_000, int.MaxValue)]
    public int CountPollWindowMs => 1_800_000;
}
