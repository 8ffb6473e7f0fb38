/*
 * Sort orders for works.
 */
namespace Zalsabex.Broker.Api {

public enum WorkOrdering {
    Title,
    Composer,
    Instrumentation,
    CompositionDate,
    Period,
    PerformanceCount,
    /// <summary>
    /// Pinned to 7, leaving 6 unused; Form and MostPopular become 8 and 9.
    /// </summary>
    CatalogNumber = 7,
    Form,
    MostPopular,
}

}
