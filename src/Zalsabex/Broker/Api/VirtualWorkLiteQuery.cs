/*
 * Adds work selection summaries to the paged VirtualQuery: library and export flags, edit, export,
 * favorite and ban counts, and a tag histogram.
 */
using System.Runtime.CompilerServices;

using System.Collections.Concurrent;

namespace Zalsabex.Broker.Api {
[Remoting.ByRef]
public interface VirtualWorkLiteQuery : VirtualQuery<WorkLite, WorkBase>, System.IDisposable
{
    bool SelectionContainsLibraryItems { get; }
    bool SelectionSupportsExport { get; }
    int SelectionEditableCount { get; }
    int SelectionExportableCount { get; }
    int SelectionIsFavoriteCount { get; }
    int SelectionIsBannedCount { get; }
    DataList<HistogramItem<TagLite>> SelectionTags { get; }

}

}
