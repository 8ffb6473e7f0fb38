/*
 * Exposes AlbumBrowser's stats member to Zendazo bindings through Binding.MakeDynamic.
 */
using Zendazo.Runtime;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Client_Models_AlbumBrowser
{
    public static Value property_get_stats(Binding binding, object instance)
    {
        return binding.MakeDynamic(((AlbumBrowser)instance).property_stats);
    }
}
