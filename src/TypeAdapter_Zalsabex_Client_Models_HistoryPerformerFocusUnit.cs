/*
 * Lets the Zendazo runtime index HistoryPerformerFocusUnit by performer. The index Value is
 * coerced to PerformerLite and passed to subscript_get, and the returned value is wrapped by
 * binding.MakeDynamic.
 */
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Client_Models_HistoryPerformerFocusUnit {
    public static Value subscript_get(Binding binding, object instance, Value index0) {
        return binding.MakeDynamic(((global::Zalsabex.Client.Models.HistoryPerformerFocusUnit)instance).subscript_get((global::Zalsabex.Broker.Api.PerformerLite)binding.CoerceValue(index0, typeof(global::Zalsabex.Broker.Api.PerformerLite))));
    }
}
