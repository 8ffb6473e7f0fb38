/*
 * Adds play history selection summaries to the paged VirtualQuery: content and support flags,
 * per-condition counts, a tag histogram, and flags telling whether every selected entry comes from
 * one streaming service.
 */
using System.Runtime.CompilerServices;

using System.Collections.Concurrent;

namespace Zalsabex.Broker.Api {
[Remoting.ByRef]
public interface VirtualHistoryPlayQuery : VirtualQuery<HistoryPlay, HistoryPlayBase>, System.IDisposable
{
    bool SelectionContainsLibraryItems { get; }
    bool SelectionContainsLocalItems { get; }
    bool SelectionSupportsExport { get; }
    bool SelectionSupportsAddToLibrary { get; }
    int SelectionEditableCount { get; }
    int SelectionExportableCount { get; }
    int SelectionIsFavoriteCount { get; }
    int SelectionIsBannedCount { get; }
    int SelectionIsHiddenCount { get; }
    int SelectionNotIsHiddenCount { get; }
    /// <summary>
    /// These three flags are all-or-nothing, so a mixed selection leaves each one false.
    /// </summary>
    bool SelectionIsAllTidal { get; }
    bool SelectionIsAllQobuz { get; }
    bool SelectionIsAllKKBox { get; }
    DataList<HistogramItem<TagLite>> SelectionTags { get; }
}

}
