/*
 * Adds folder specific selection summaries to the paged VirtualQuery over folder items: content
 * and support flags, per-condition counts, a tag histogram, whether tracks, folders, skipped or
 * auxiliary files are selected, and file and folder totals. It also offers recursive track
 * retrieval, since a selected folder may stand for many tracks beneath it.
 */
using System.Collections.Generic;

using System.Runtime.CompilerServices;

using System.Collections.Concurrent;

namespace Zalsabex.Broker.Api {
[Remoting.ByRef]
public interface VirtualFolderItemQuery : VirtualQuery<FolderItem, FolderItem>, System.IDisposable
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
    int SelectionIsPlayableCount { get; }
    int SelectionIsIdentifiedCount { get; }
    DataList<HistogramItem<TagLite>> SelectionTags { get; }

    bool SelectionContainsTracks { get; }
    bool SelectionContainsFolders { get; }
    bool SelectionContainsSkippedFiles { get; }
    bool SelectionContainsAuxFiles { get; }
    int FileCount { get; }
    int FolderCount { get; }

    int SelectedTrackCountRecursive { get; }
    /// <summary>
    /// Delivers the tracks as TrackBase through the callback; GetTracksRecursive below has the same
    /// shape but is not tied to the selection by name.
    /// </summary>
    void GetSelectedTracksRecursive(Base.ResultCallback<IList<TrackBase>> cb_result);
    void GetTracksRecursive(Base.ResultCallback<IList<TrackBase>> cb_result);
}

}
