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
