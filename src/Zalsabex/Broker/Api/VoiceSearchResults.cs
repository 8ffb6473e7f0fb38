/*
 * Voice search output as a list of AutocompleteResult items; unlike its siblings, it is not marked
 * [ByVal].
 */
#region Using directives

using Base;
using Zalsabex.Broker.Remoting;

#endregion

namespace Zalsabex.Broker.Api;

public sealed class VoiceSearchResults
{
    public DataList<AutocompleteResult> Items { get; set; }
}
