/*
 * Gives the Zendazo runtime indexed reads on HistoryAlbumFocusUnit. The index Value is coerced to
 * an AlbumLite and passed to the model's subscript_get, and the result is wrapped by
 * binding.MakeDynamic.
 */
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Client_Models_HistoryAlbumFocusUnit {
    public static Value subscript_get(Binding binding, object instance, Value index0) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.HistoryAlbumFocusUnit)instance).subscript_get((global::Zalsabex.Broker.Api.AlbumLite)binding.CoerceValue(index0, typeof(global::Zalsabex.Broker.Api.AlbumLite))));
    }
}
