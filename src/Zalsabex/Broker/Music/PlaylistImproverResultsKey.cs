using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    /// <summary>Key for the computed playlist improver results cache.</summary>
    internal readonly record struct PlaylistImproverResultsKey(
        long ItemsVersion,
        string StreamingCollections,
        string GenericCollections,
        string ContentPreferences);
}
