/*
 * Exposes the state and item properties of a FilterableItem<WorkLite> to the Zendazo runtime by
 * casting the untyped receiver and wrapping each value through binding.MakeDynamic.
 */
using Zendazo.Runtime;

using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Client_Models_FilterableItem_bt_1l_Zalsabex_Broker_Api_WorkLite_l
{
    public static Zendazo.Runtime.Value property_get_state(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.WorkLite>)this_).property_state);
    }
    public static Zendazo.Runtime.Value property_get_item(Zendazo.Runtime.Binding binding, object this_) {
        return binding.MakeDynamic(((Zalsabex.Client.Models.FilterableItem<Zalsabex.Broker.Api.WorkLite>)this_).property_item);
    }
}
