/*
 * Declares sort inputs for a work: id, filter and sort keys, composition date and popularity.
 * Period, form and instrumentation keys come both stored and localized by language. Composer keys
 * and an optional performance count are resolved through a SortEnv.
 */
using Eldelin.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Zalsabex.Broker.Music {
    public interface ISortableWork
    {
        long WorkId { get; }

        string FilterKey { get; }
        string SortKey { get; }

        NullDateValue CompositionDate { get; }

        string PeriodSortKey { get; }
        string FormSortKey { get; }
        string InstrumentationSortKey { get; }

        double? Popularity { get; }

        string GetLocalizedPeriodSortKey(string language);
        string GetLocalizedFormSortKey(string language);
        string GetLocalizedInstrumentationSortKey(string language);
        string GetComposersFilterKey(SortEnv env);
        string GetComposersSortKey(SortEnv env);

        int? GetPerformanceCount(SortEnv env);
    }
}
