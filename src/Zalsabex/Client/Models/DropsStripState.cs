/*
 * Init-only data holders: a snapshot pairing a list of cards and service names with its UTC fetch
 * time, and a card carrying its identifiers and optional details.
 */
namespace Zalsabex.Client.Models;

public sealed class DropsStripSnapshot
{
    /// <summary>
    /// Unless set, this defaults to an empty array rather than null.
    /// </summary>
    public IReadOnlyList<DropsStripCard> Cards { get; init; } = Array.Empty<DropsStripCard>();

    public IReadOnlyList<string> Services { get; init; } = Array.Empty<string>();

    public DateTime FetchedUtc { get; init; }

    public bool HadForYou { get; init; }
}

public sealed class DropsStripCard
{
    public string DropId { get; init; }

    public string ZalsabexTrackId { get; init; }

    public string? DropTrackId { get; init; }

    public string? Collection { get; init; }

    public bool CollectionStated { get; init; }

    public string? ImageUrl { get; init; }

    public int? ClipLengthMs { get; init; }
}
