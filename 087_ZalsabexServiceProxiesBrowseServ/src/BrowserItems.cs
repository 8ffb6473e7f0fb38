using System;
using System.Collections.Generic;

namespace Zalsabex.ServiceProxies.BrowseService
{
    // The items and filter counts of the browse service's answers, keyed by member name as the
    // other messages here are; the fields are the ones the broker's browsers read.

    [MessagePack.MessagePackObject(true)] public class TrackBrowserItem
    {
        public string trackId;
        public string sortKey;
        public string[] sources;
    }

    [MessagePack.MessagePackObject(true)] public class AlbumBrowserItem
    {
        public string albumId;
        public string sortKey;
        public string[] sources;
        public string[] qualities;
    }

    [MessagePack.MessagePackObject(true)] public class WorkBrowserItem
    {
        public string workId;
        public string sortKey;
    }

    /// <summary>
    /// Counts per facet value; the broker adds its library counts on top of them.
    /// </summary>
    [MessagePack.MessagePackObject(true)] public class TrackFilterInfo
    {
        public Dictionary<bool, int> isLive;
        public Dictionary<bool, int> isCompletePerformance;
        public Dictionary<string, int> qualities;
        public Dictionary<string, int> genres;
        public Dictionary<string, int> roles;
        public Dictionary<string, int> labels;
        public Dictionary<string, int> sources;
        public Dictionary<string, int> composerIds;
        public Dictionary<string, int> conductorIds;
        public Dictionary<string, int> producerIds;
        public Dictionary<string, int> ensembleIds;
        public Dictionary<string, int> performerIds;
        public Dictionary<string, int> workIds;
        public Dictionary<string, int> periods;
        public Dictionary<string, int> forms;
        public Dictionary<string, int> instrumentations;
    }

    [MessagePack.MessagePackObject(true)] public class AlbumFilterInfo
    {
        public Dictionary<bool, int> isLive;
        public Dictionary<string, int> qualities;
        public Dictionary<string, int> sources;
        public Dictionary<string, int> genres;
        public Dictionary<string, int> roles;
        public Dictionary<string, int> labels;
        public Dictionary<string, int> groups;
        public Dictionary<string, int> composerIds;
        public Dictionary<string, int> conductorIds;
        public Dictionary<string, int> producerIds;
        public Dictionary<string, int> ensembleIds;
        public Dictionary<string, int> performerIds;
    }

    [MessagePack.MessagePackObject(true)] public class WorkFilterInfo
    {
        public Dictionary<string, int> periods;
        public Dictionary<string, int> forms;
        public Dictionary<string, int> instrumentations;
        public Dictionary<string, int> catalogNumberingSystems;
    }
}
