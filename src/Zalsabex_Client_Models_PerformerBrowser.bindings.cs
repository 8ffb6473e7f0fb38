/*
 * Exposes a PerformerBrowser's stats to the binding runtime through a single getter wrapped by
 * MakeDynamic.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_Models_PerformerBrowser
{
    public static Value property_get_stats(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.PerformerBrowser)e).property_stats);
    }
}
