/*
 * Request inputs for autocomplete, passed by value; RequestTimeoutInMs defaults to 8 * 1000 = 8000
 * ms when left unset.
 */
#region Using directives

using Zalsabex.Broker.Remoting;

#endregion

namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class AutocompleteParameters
{
    public Sooid ProfileId { get; set; }
    public string Terms { get; set; }
    public int MaxCount { get; set; }
    public int RequestTimeoutInMs { get; set; } = 8 * 1000;
    public bool IncludeHidden { get; set; }
    public string CancelKey { get; set; }
}
