/*
 * Declares sort inputs for a performer who may also be a composer. Each role has its own
 * popularity, sort key and seconds played. There are also birth and death dates, a filter key,
 * optional album and work counts, and all sort keys.
 */
using System.Collections.Generic;
using LevelDb;
using Eldelin.Broker.Api;
using Zalsabex;

using M=Eldelin.Broker.Music;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Zalsabex.Broker.Music {
    public interface ISortablePerformer
    {
        long PerformerId { get; }

        NullDateValue BirthDate { get; }
        NullDateValue DeathDate { get; }

        double? PerformerPopularity { get; }
        double? ComposerPopularity { get; }

        string GetPerformerSortKey(SortEnv env);
        string GetComposerSortKey(SortEnv env);

        string GetFilterKey(SortEnv env);

        int? GetMainPerformerAlbumCount(SortEnv env);
        int? GetWorkCount(SortEnv env);

        int GetSecondsPlayed(SortEnv env);
        int GetComposerSecondsPlayed(SortEnv env);

        IList<string> GetAllSortKeys();
    }
}
