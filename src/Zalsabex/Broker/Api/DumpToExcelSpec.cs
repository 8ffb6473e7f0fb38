/*
 * Describes what an Excel dump covers: explicit item lists, the DumpAll flags, ordering options
 * and language preferences. The constructor sets the four item lists to empty lists, so callers
 * can add items without null checks.
 */
#region Using directives

using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

#endregion

namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class DumpToExcelSpec
{
    public DumpToExcelSpec()
    {
        Tracks = new List<TrackBase>();
        Albums = new List<AlbumBase>();
        Performers = new List<PerformerBase>();
        Works = new List<WorkBase>();
    }

    public IList<TrackBase> Tracks { get; set; }
    public IList<AlbumBase> Albums { get; set; }
    public IList<PerformerBase> Performers { get; set; }
    public IList<WorkBase> Works { get; set; }

    public bool DumpAllTracks { get; set; }
    public bool DumpAllAlbums { get; set; }
    public bool DumpAllPerformers { get; set; }
    public bool DumpAllWorks { get; set; }
    public bool DumpAll { get; set; }

    public bool DumpAssociatedItems { get; set; }

    public bool OrderByLastFirstName { get; set; }
    public bool OrderComposersByLastFirstName { get; set; }

    /// <summary>
    /// The only list the constructor leaves unset, so it stays null unless assigned.
    /// </summary>
    public IList<string> LanguagePreferences { get; set; }

    public bool PreserveOrder { get; set; }
}
