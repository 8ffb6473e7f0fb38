/*
 * Adds, on top of the paged VirtualQuery over albums, summaries of the current selection: flags
 * for what it contains or supports, counts of selected items meeting each condition, and a
 * histogram of their tags. The selection itself is changed through the Select methods inherited
 * from VirtualQuery, and these values describe its result.
 */
using System.Runtime.CompilerServices;

using System.Collections.Concurrent;

namespace Zalsabex.Broker.Api {
[Remoting.ByRef]

public interface VirtualAlbumLiteQuery : VirtualQuery<AlbumLite, AlbumBase>, System.IDisposable
{
    bool SelectionContainsLibraryItems { get; }
    bool SelectionContainsLocalItems { get; }
    bool SelectionSupportsExport { get; }
    bool SelectionSupportsAddToLibrary { get; }
    int SelectionAddableListenLaterItemsCount { get; }
    int SelectionRemovableListenLaterItemsCount { get; }
    int SelectionEditableCount { get; }
    int SelectionExportableCount { get; }
    int SelectionIsFavoriteCount { get; }
    int SelectionIsBannedCount { get; }
    int SelectionIsHiddenCount { get; }
    int SelectionNotIsHiddenCount { get; }
    int SelectionIsIdentifiedCount { get; }
    DataList<HistogramItem<TagLite>> SelectionTags { get; }
}

}
