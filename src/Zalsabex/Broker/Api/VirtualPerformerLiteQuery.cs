/*
 * Adds performer selection summaries to the paged VirtualQuery: library and export flags,
 * per-condition counts, and separate export counts and tag histograms for the performer and
 * composer roles. Keeping the two roles apart lets one performer selection drive both kinds of
 * action.
 */
using System.Runtime.CompilerServices;

using System.Collections.Concurrent;

namespace Zalsabex.Broker.Api {
[Remoting.ByRef]
public interface VirtualPerformerLiteQuery : VirtualQuery<PerformerLite, PerformerBase>, System.IDisposable
{
    bool SelectionContainsLibraryItems { get; }
    bool SelectionSupportsExport { get; }
    bool SelectionSupportsComposerExport { get; }
    int SelectionAddableListenLaterItemsCount { get; }
    int SelectionRemovableListenLaterItemsCount { get; }
    int SelectionEditableCount { get; }
    int SelectionExportableCount { get; }
    int SelectionComposerExportableCount { get; }
    int SelectionIsFavoriteCount { get; }
    int SelectionIsBannedCount { get; }
    int SelectionIsIdentifiedCount { get; }
    DataList<HistogramItem<TagLite>> SelectionPerformerTags { get; }
    DataList<HistogramItem<TagLite>> SelectionComposerTags { get; }
}

}
