/*
 * Lightweight work data shared by browsing and search: identity, composers, titles and sort and
 * filter keys, composition dates, description, images, metadata flags, per-profile favorite,
 * banned and listen-later states, catalog numbers, tags, length and popularity, with a
 * self-passing Changed event.
 */
using System.Runtime.CompilerServices;

namespace Zalsabex.Broker.Api {
[Remoting.ByRef]
public interface WorkLite : WorkBase, FavoriteLite
{
    long? ZalsabexWorkId { get; }
    DataList<PerformerLite> Composers { get; }
    string Title { get; }
    string SortKey { get; }
    string FilterKey { get; }
    string Period { get; }
    NullDate CompositionStartDate { get; }
    NullDate CompositionEndDate { get; }
    Description Description { get; }
    DataList<Image> Images { get; }
    Instrumentation Instrumentation { get; }
    string Form { get; }
    /// <summary>
    /// Both counts are nullable, so a caller must handle works without a known performance count.
    /// </summary>
    int? PerformanceCount { get; }
    int? PerformanceCountIncludingHidden { get; }
    bool HasWorkLevelMetadata { get; }
    bool IsWorkInteresting { get; }
    /// <summary>
    /// Per-profile values: one work can be a favorite for one profile and not another.
    /// </summary>
    ProfileData<bool> IsFavorite { get; }
    ProfileData<bool> IsBanned { get; }
    ProfileData<bool> IsListenLater { get; }
    bool IsExportSupported { get; }
    DataList<CatalogNumber> CatalogNumbers { get; }
    DataList<TagLite> Tags { get; }
    int? LengthSeconds { get; }
    bool IsHidden { get; }

    double? Popularity { get; }

    event System.Action<WorkLite> Changed;
}

}
