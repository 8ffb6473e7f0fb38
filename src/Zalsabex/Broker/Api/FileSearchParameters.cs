/*
 * Filters for a file search: a text filter with flags for which fields it matches, and tracks
 * whose directories or import date results should share, within SameImportDateRangeSeconds. The
 * constructor starts both track lists empty.
 */
#region Using directives

using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

#endregion

namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class FileSearchParameters
{
    public FileSearchParameters()
    {
        SameImportDateAsTracks = new List<TrackBase>();
        SameDirectoriesAsTracks = new List<TrackBase>();
    }

    public string TextFilter { get; set; }
    public bool TextFilterMatchesTags { get; set; }
    public bool TextFilterMatchesMetadata { get; set; }
    public bool TextFilterMatchesUserVisiblePath { get; set; }
    public IList<TrackBase> SameDirectoriesAsTracks { get; set; }
    public IList<TrackBase> SameImportDateAsTracks { get; set; }
    public int SameImportDateRangeSeconds { get; set; }
}
