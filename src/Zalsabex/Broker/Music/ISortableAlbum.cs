/*
 * Declares what album sorting needs. This covers an id, stored filter and sort keys, import date
 * and popularity. It also covers date, localized and performer keys, and play count resolved
 * against a SortEnv, plus every sort key in list form.
 */
using System;
using System.Collections.Generic;
using LevelDb;

using Eldelin.Broker.Api;
using Zalsabex;

using M=Eldelin.Broker.Music;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Zalsabex.Broker.Music {
    public interface ISortableAlbum
    {
        long AlbumId { get; }

        string FilterKey { get; }
        string PerformedByFilterKey { get; }
        string SortKey { get; }
        DateTime? ImportDate { get; }
        double? Popularity { get; }

        NullDateValue GetDate(SortEnv env);
        string GetLocalizedSortKey(SortEnv env);
        string GetFilterKey(SortEnv env);
        string GetPerformedByFilterKey(SortEnv env);
        string GetPerformedBySortKey(SortEnv env);
        int GetPlayCount(SortEnv env);

        IList<string> GetAllSortKeys();
        IList<string> GetAllPerformedBySortKeys();
    }
}
