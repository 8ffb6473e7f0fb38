/*
 * Full search request inputs: like AutocompleteParameters, but with a 10 * 1000 = 10000 ms default
 * timeout, an instant-search flag and a cap on top results.
 */
#region Using directives

using Zalsabex.Broker.Remoting;

#endregion

namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class SearchParameters
{
    public Sooid ProfileId { get; set; }
    public string Terms { get; set; }
    public int MaxCount { get; set; }
    public int RequestTimeoutInMs { get; set; } = 10 * 1000;
    public bool IncludeHidden { get; set; }
    public string CancelKey { get; set; }
    public bool IsInstantSearch { get; set; }
    public int MaxTopResultCount { get; set; }
}
