using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.ServiceProxies.BrowseService
{
    public enum AlbumGrouping { Auto, None }
    public enum AlbumOrdering { Popularity, ReleaseDate, OriginalReleaseDate, Title }
    public enum TrackGrouping { Performance, Album, None }
    public enum TrackOrdering { Popularity, ReleaseDate, OriginalReleaseDate, Date, AlbumTitle, Title }
    public enum WorkGrouping { None }
    public enum WorkOrdering { Popularity, CompositionDate, Title, CatalogNumber }

    [MessagePack.MessagePackObject(true)] public class LibraryInfo
    {
        public LibraryItem[] libraryItems;
    }

    [MessagePack.MessagePackObject(true)] public class LibraryItem
    {
        public static readonly LibraryItem[] EmptyArray = new LibraryItem[0];

        public string[] libraryIds;
        public string libraryId;
        public string source;
        public string[] sources;
        public string quality;
        public string groupKey;
        public bool? isCompletePerformance;
        public bool isCountable;
    }

    [MessagePack.MessagePackObject(true)] public class WorkCountableTracksRequest
    {
        public string[] workIds;
        public string[] libraryTrackIds;
    }

    [MessagePack.MessagePackObject(true)] public class CountableTracksBrowser
    {
        public WorkCountableTracks[] counts;
    }

    [MessagePack.MessagePackObject(true)] public class WorkCountableTracks
    {
        public string workId;
        public int trackCount;
        public int performanceCount;
        public int completePerformanceCount;
    }

    public interface BrowserGroup
    {
        string type { get; }
        object data { get; }
        object[] items { get; }
    }

    public interface GroupedBrowser
    {
        BrowserGroup[] groups { get; }
    }

    // The browsers the service returns: groups of items of one kind, and the filter counts over
    // all of them (name -> count; isLive / isCompletePerformance by flag).
    [MessagePack.MessagePackObject(true)] public class AlbumBrowserItem
    {
        public string albumId;
        public string sortKey;
        public string[] sources;
        public string[] qualities;
    }

    [MessagePack.MessagePackObject(true)] public class TrackBrowserItem
    {
        public string trackId;
        public string sortKey;
        public string[] sources;
    }

    [MessagePack.MessagePackObject(true)] public class WorkBrowserItem
    {
        public string workId;
        public string sortKey;
    }

    [MessagePack.MessagePackObject(true)] public class AlbumFilterInfo
    {
        public Dictionary<bool, int> isLive = new Dictionary<bool, int>();
        public Dictionary<string, int> qualities = new Dictionary<string, int>();
        public Dictionary<string, int> sources = new Dictionary<string, int>();
        public Dictionary<string, int> genres = new Dictionary<string, int>();
        public Dictionary<string, int> roles = new Dictionary<string, int>();
        public Dictionary<string, int> labels = new Dictionary<string, int>();
        public Dictionary<string, int> groups = new Dictionary<string, int>();
        public Dictionary<string, int> composerIds = new Dictionary<string, int>();
        public Dictionary<string, int> conductorIds = new Dictionary<string, int>();
        public Dictionary<string, int> producerIds = new Dictionary<string, int>();
        public Dictionary<string, int> ensembleIds = new Dictionary<string, int>();
        public Dictionary<string, int> performerIds = new Dictionary<string, int>();
    }

    [MessagePack.MessagePackObject(true)] public class TrackFilterInfo
    {
        public Dictionary<bool, int> isLive = new Dictionary<bool, int>();
        public Dictionary<bool, int> isCompletePerformance = new Dictionary<bool, int>();
        public Dictionary<string, int> qualities = new Dictionary<string, int>();
        public Dictionary<string, int> sources = new Dictionary<string, int>();
        public Dictionary<string, int> genres = new Dictionary<string, int>();
        public Dictionary<string, int> roles = new Dictionary<string, int>();
        public Dictionary<string, int> labels = new Dictionary<string, int>();
        public Dictionary<string, int> composerIds = new Dictionary<string, int>();
        public Dictionary<string, int> conductorIds = new Dictionary<string, int>();
        public Dictionary<string, int> producerIds = new Dictionary<string, int>();
        public Dictionary<string, int> ensembleIds = new Dictionary<string, int>();
        public Dictionary<string, int> performerIds = new Dictionary<string, int>();
        public Dictionary<string, int> workIds = new Dictionary<string, int>();
        public Dictionary<string, int> periods = new Dictionary<string, int>();
        public Dictionary<string, int> forms = new Dictionary<string, int>();
        public Dictionary<string, int> instrumentations = new Dictionary<string, int>();
    }

    [MessagePack.MessagePackObject(true)] public class WorkFilterInfo
    {
        public Dictionary<string, int> periods = new Dictionary<string, int>();
        public Dictionary<string, int> forms = new Dictionary<string, int>();
        public Dictionary<string, int> instrumentations = new Dictionary<string, int>();
        public Dictionary<string, int> catalogNumberingSystems;
    }

    [MessagePack.MessagePackObject(true)] public class AlbumBrowserGroup : BrowserGroup
    {
        public string type;
        public object data;
        public AlbumBrowserItem[] items;
        string BrowserGroup.type => type;
        object BrowserGroup.data => data;
        object[] BrowserGroup.items => items;
    }

    [MessagePack.MessagePackObject(true)] public class TrackBrowserGroup : BrowserGroup
    {
        public string type;
        public object data;
        public TrackBrowserItem[] items;
        string BrowserGroup.type => type;
        object BrowserGroup.data => data;
        object[] BrowserGroup.items => items;
    }

    [MessagePack.MessagePackObject(true)] public class WorkBrowserGroup : BrowserGroup
    {
        public string type;
        public object data;
        public WorkBrowserItem[] items;
        string BrowserGroup.type => type;
        object BrowserGroup.data => data;
        object[] BrowserGroup.items => items;
    }

    [MessagePack.MessagePackObject(true)] public class AlbumsBrowser : GroupedBrowser
    {
        public AlbumBrowserGroup[] groups = new AlbumBrowserGroup[0];
        public AlbumFilterInfo filterInfo;
        BrowserGroup[] GroupedBrowser.groups => groups;
    }

    [MessagePack.MessagePackObject(true)] public class TracksBrowser : GroupedBrowser
    {
        public TrackBrowserGroup[] groups = new TrackBrowserGroup[0];
        public TrackFilterInfo filterInfo;
        BrowserGroup[] GroupedBrowser.groups => groups;
    }

    [MessagePack.MessagePackObject(true)] public class WorksBrowser : GroupedBrowser
    {
        public WorkBrowserGroup[] groups = new WorkBrowserGroup[0];
        public WorkFilterInfo filterInfo;
        BrowserGroup[] GroupedBrowser.groups => groups;
    }

    // What a browser asks for: grouping, ordering and the filter, sent as query parameters.
    public class AlbumBrowserSpec
    {
        public AlbumGrouping Grouping;
        public AlbumOrdering Ordering;
        public bool OrderingIsAscending;
        public AlbumFilterSpec Filter = new AlbumFilterSpec();

        public void AddParams(IList<string> qparams)
        {
            qparams.Add("grouping=" + Grouping.ToString().ToLowerInvariant());
            qparams.Add("ordering=" + Ordering.ToString().ToLowerInvariant());
            qparams.Add("orderingIsAscending=" + (OrderingIsAscending ? "true" : "false"));
            Filter?.AddParams(qparams);
        }
    }

    public class WorkBrowserSpec
    {
        public WorkGrouping Grouping;
        public WorkOrdering Ordering;
        public bool OrderingIsAscending;
        public string CatalogNumberingSystem;
        public WorkFilterSpec Filter = new WorkFilterSpec();

        public void AddParams(IList<string> qparams)
        {
            qparams.Add("grouping=" + Grouping.ToString().ToLowerInvariant());
            qparams.Add("ordering=" + Ordering.ToString().ToLowerInvariant());
            qparams.Add("orderingIsAscending=" + (OrderingIsAscending ? "true" : "false"));
            if (CatalogNumberingSystem != null)
            {
                qparams.Add("catalogNumberingSystem=" + Uri.EscapeDataString(CatalogNumberingSystem));
            }
            Filter?.AddParams(qparams);
        }
    }

    public class TrackBrowserSpec
    {
        public TrackGrouping Grouping;
        public TrackOrdering Ordering;
        public bool OrderingIsAscending;
        public TrackFilterSpec Filter = new TrackFilterSpec();

        public void AddParams(IList<string> qparams)
        {
            qparams.Add("grouping=" + Grouping.ToString().ToLowerInvariant());
            qparams.Add("ordering=" + Ordering.ToString().ToLowerInvariant());
            qparams.Add("orderingIsAscending=" + (OrderingIsAscending ? "true" : "false"));
            Filter?.AddParams(qparams);
        }
    }

    public class AlbumFilterSpec : FilterBase
    {
        public string TextFilter;
        public bool RequireIsLive, ExcludeIsLive;
        public string[] RequireQualities = new string[0], ExcludeQualities = new string[0];
        public string[] RequireSources = new string[0], ExcludeSources = new string[0];
        public string[] RequireGroups = new string[0], ExcludeGroups = new string[0];
        public string GenresMode;
        public string[] RequireGenres = new string[0], ExcludeGenres = new string[0];
        public string RolesMode;
        public string[] RequireRoles = new string[0], ExcludeRoles = new string[0];
        public string ComposersMode;
        public string[] RequireComposerIds = new string[0], ExcludeComposerIds = new string[0];
        public string ConductorsMode;
        public string[] RequireConductorIds = new string[0], ExcludeConductorIds = new string[0];
        public string ProducersMode;
        public string[] RequireProducerIds = new string[0], ExcludeProducerIds = new string[0];
        public string EnsemblesMode;
        public string[] RequireEnsembleIds = new string[0], ExcludeEnsembleIds = new string[0];
        public string PerformersMode;
        public string[] RequirePerformerIds = new string[0], ExcludePerformerIds = new string[0];
        public string LabelsMode;
        public string[] RequireLabels = new string[0], ExcludeLabels = new string[0];

        public void AddParams(IList<string> qparams)
        {
            RawParam(qparams, "textFilter", TextFilter);
            ExcludeRequireSimple(qparams, "isLive", RequireIsLive, ExcludeIsLive);
            ExcludeRequireList(qparams, "qualities", RequireQualities, ExcludeQualities);
            ExcludeRequireList(qparams, "sources", RequireSources, ExcludeSources);
            ExcludeRequireList(qparams, "groups", RequireGroups, ExcludeGroups);
            ExcludeRequireList(qparams, "genres", RequireGenres, ExcludeGenres, GenresMode);
            ExcludeRequireList(qparams, "roles", RequireRoles, ExcludeRoles, RolesMode);
            ExcludeRequireList(qparams, "composerIds", RequireComposerIds, ExcludeComposerIds, ComposersMode);
            ExcludeRequireList(qparams, "conductorIds", RequireConductorIds, ExcludeConductorIds, ConductorsMode);
            ExcludeRequireList(qparams, "producerIds", RequireProducerIds, ExcludeProducerIds, ProducersMode);
            ExcludeRequireList(qparams, "ensembleIds", RequireEnsembleIds, ExcludeEnsembleIds, EnsemblesMode);
            ExcludeRequireList(qparams, "performerIds", RequirePerformerIds, ExcludePerformerIds, PerformersMode);
            ExcludeRequireList(qparams, "labels", RequireLabels, ExcludeLabels, LabelsMode);
        }
    }

    public class WorkFilterSpec : FilterBase
    {
        public string TextFilter;
        public string PeriodsMode;
        public string[] RequirePeriods = new string[0], ExcludePeriods = new string[0];
        public string FormsMode;
        public string[] RequireForms = new string[0], ExcludeForms = new string[0];
        public string InstrumentationsMode;
        public string[] RequireInstrumentations = new string[0], ExcludeInstrumentations = new string[0];

        public void AddParams(IList<string> qparams)
        {
            RawParam(qparams, "textFilter", TextFilter);
            ExcludeRequireList(qparams, "periods", RequirePeriods, ExcludePeriods, PeriodsMode);
            ExcludeRequireList(qparams, "forms", RequireForms, ExcludeForms, FormsMode);
            ExcludeRequireList(qparams, "instrumentations", RequireInstrumentations, ExcludeInstrumentations, InstrumentationsMode);
        }
    }

    public class TrackFilterSpec : FilterBase
    {
        public string TextFilter;
        public bool RequireIsLive, ExcludeIsLive;
        public bool RequireIsCompletePerformance, ExcludeIsCompletePerformance;
        public string[] RequireQualities = new string[0], ExcludeQualities = new string[0];
        public string[] RequireSources = new string[0], ExcludeSources = new string[0];
        public string GenresMode;
        public string[] RequireGenres = new string[0], ExcludeGenres = new string[0];
        public string RolesMode;
        public string[] RequireRoles = new string[0], ExcludeRoles = new string[0];
        public string ComposersMode;
        public string[] RequireComposerIds = new string[0], ExcludeComposerIds = new string[0];
        public string ConductorsMode;
        public string[] RequireConductorIds = new string[0], ExcludeConductorIds = new string[0];
        public string ProducersMode;
        public string[] RequireProducerIds = new string[0], ExcludeProducerIds = new string[0];
        public string EnsemblesMode;
        public string[] RequireEnsembleIds = new string[0], ExcludeEnsembleIds = new string[0];
        public string PerformersMode;
        public string[] RequirePerformerIds = new string[0], ExcludePerformerIds = new string[0];
        public string WorksMode;
        public string[] RequireWorkIds = new string[0], ExcludeWorkIds = new string[0];
        public string LabelsMode;
        public string[] RequireLabels = new string[0], ExcludeLabels = new string[0];
        public string PeriodsMode;
        public string[] RequirePeriods = new string[0], ExcludePeriods = new string[0];
        public string FormsMode;
        public string[] RequireForms = new string[0], ExcludeForms = new string[0];
        public string InstrumentationsMode;
        public string[] RequireInstrumentations = new string[0], ExcludeInstrumentations = new string[0];

        public void AddParams(IList<string> qparams)
        {
            RawParam(qparams, "textFilter", TextFilter);
            ExcludeRequireSimple(qparams, "isLive", RequireIsLive, ExcludeIsLive);
            ExcludeRequireSimple(qparams, "isCompletePerformance", RequireIsCompletePerformance, ExcludeIsCompletePerformance);
            ExcludeRequireList(qparams, "qualities", RequireQualities, ExcludeQualities);
            ExcludeRequireList(qparams, "sources", RequireSources, ExcludeSources);
            ExcludeRequireList(qparams, "genres", RequireGenres, ExcludeGenres, GenresMode);
            ExcludeRequireList(qparams, "roles", RequireRoles, ExcludeRoles, RolesMode);
            ExcludeRequireList(qparams, "composerIds", RequireComposerIds, ExcludeComposerIds, ComposersMode);
            ExcludeRequireList(qparams, "conductorIds", RequireConductorIds, ExcludeConductorIds, ConductorsMode);
            ExcludeRequireList(qparams, "producerIds", RequireProducerIds, ExcludeProducerIds, ProducersMode);
            ExcludeRequireList(qparams, "ensembleIds", RequireEnsembleIds, ExcludeEnsembleIds, EnsemblesMode);
            ExcludeRequireList(qparams, "performerIds", RequirePerformerIds, ExcludePerformerIds, PerformersMode);
            ExcludeRequireList(qparams, "workIds", RequireWorkIds, ExcludeWorkIds, WorksMode);
            ExcludeRequireList(qparams, "labels", RequireLabels, ExcludeLabels, LabelsMode);
            ExcludeRequireList(qparams, "periods", RequirePeriods, ExcludePeriods, PeriodsMode);
            ExcludeRequireList(qparams, "forms", RequireForms, ExcludeForms, FormsMode);
            ExcludeRequireList(qparams, "instrumentations", RequireInstrumentations, ExcludeInstrumentations, InstrumentationsMode);
        }
    }

    public abstract class FilterBase
    {
        private static string Escape(string value) => Uri.EscapeDataString(value);

        protected void ExcludeRequireList(IList<string> qparams, string name, IList<string> requires, IList<string> excludes, string mode = null)
        {
            if (requires.Count + excludes.Count > 0)
            {
                qparams.Add(name + "=" + string.Join(",", requires.Concat(excludes.Select(x => "-" + x)).Select(x => Escape(x.Replace(",", ",,")))));
            }
            if (mode != null)
            {
                qparams.Add(name + "Mode=" + mode);
            }
        }

        protected void ExcludeRequireSimple(IList<string> qparams, string name, bool require, bool exclude)
        {
            if (require)
            {
                qparams.Add(name + "=require");
            }
            else if (exclude)
            {
                qparams.Add(name + "=exclude");
            }
        }

        protected void RawParam(IList<string> qparams, string name, string value)
        {
            if (value != null)
            {
                qparams.Add(name + "=" + Escape(value));
            }
        }
    }
}
