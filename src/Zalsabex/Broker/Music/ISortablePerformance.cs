/*
 * Declares sort inputs for a performance: its id, album and popularity, plus its date and its
 * location, ensemble, conductor, main-performer and label keys resolved through a SortEnv.
 */
using Eldelin.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Zalsabex.Broker.Music {
    public interface ISortablePerformance
    {
        long PerformanceId { get; }

        NullDateValue GetDate(SortEnv env);
        ISortableAlbum Album { get; }

        double? Popularity { get; }

        string GetLocationSortKey(SortEnv env);
        string GetEnsemblesSortKey(SortEnv env);
        string GetConductorsSortKey(SortEnv env);
        string GetMainPerformersSortKey(SortEnv env);
        string GetLabelsSortKey(SortEnv env);
    }
}
