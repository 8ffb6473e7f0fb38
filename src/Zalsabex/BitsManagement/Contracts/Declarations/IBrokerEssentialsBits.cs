/*
 * Declares the zalsabex.broker.essentials group that gates and tunes Drops on the core. It holds a
 * master switch, limits on how many drops are fetched and how many gap tracks are offered, and the
 * region used to build Qobuz and TIDAL collection ids. It also holds the play count that opens
 * drop creation, plus a QA switch and a timing switch. Each property body is that bit's default,
 * so Drops is off unless the bit is set. Clamp attributes bound the integer values.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.essentials")]
public interface IBrokerEssentialsBits : ITypedBitGroup
{
    [Bit("Turn on Drops. Drops also needs a Qobuz or TIDAL account that is logged in, because each drop resolves to a track in a Qobuz or TIDAL collection. A listener with neither account has nothing to play.")]
    public bool Enable => false;

    /// <summary>
    /// The Clamp keeps the request between 1 and 100 drops, so a setting of 0 becomes 1 and a
    /// setting of 500 becomes 100.
    /// </summary>
    [Bit("The most drops an artist's essentials hold, which is the count the core asks popular-drops for. The strip and the Essentials deck get no more than this. The number does not follow the strip layout, so a window resize does not change what the core fetches.")]
    [Clamp(1, 100)]
    public int PopularCount => 30;

    /// <summary>
    /// Example: with the default "us", the core asks for the collections qobuz-us and tidal-us.
    /// </summary>
    [Bit("The region part of the Drops collection ids, qobuz-<region> and tidal-<region>, that the core asks for. A new region needs no new build.")]
    public string CollectionRegion => "us";

    /// <summary>
    /// The range is 0 to 50, and 0 is an accepted setting that hides the list, not an error.
    /// </summary>
    [Bit("The most gap tracks that the Drops creation surface offers. A value of 0 shows no track list.")]
    [Clamp(0, 50)]
    public int CreateMaxTracks => 5;

    /// <summary>
    /// The Clamp floor of 1 means at least one play is always needed. With the default of 4, a
    /// profile reaches the offer after its fourth drop play.
    /// </summary>
    [Bit("How many drops a profile must play before the core offers drop creation to it. The play count only grows, so the offer stays open after it opens. The count is not synced between devices.")]
    [Clamp(1, int.MaxValue)]
    public int EngagementPlays => 4;

    [Bit("For QA, invent a FOR YOU nudge when the artist has none. It changes the data only and does not open the creation gate. The QA switch in Settings > Drops overrides the bit until the core restarts.")]
    public bool ForceForyou => false;

    // The launcher's -perftimers flag turns this on as well at startup. The service reads the bit
    // each time it needs it, so changing the value does not need a relaunch.
    [Bit("Log how long each step of the artist strip takes, one block for each artist page open. The -perftimers flag also turns on this log. A change to the bit needs no relaunch.")]
    public bool Timing => false;
}
