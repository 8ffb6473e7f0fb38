/*
 * Adapts DspChannel to the Zendazo binding runtime. Getters wrap Name and Channel with
 * binding.MakeDynamic, and setters pass the incoming Value through binding.CoerceValue before
 * assigning it. Unlike the other adapters, it has no Changed subscription.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Broker_Api_DspChannel {

  public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.DspChannel obj = (Zalsabex.Broker.Api.DspChannel)obj_raw;
    return binding.MakeDynamic(obj.Name);
  }

  public static Zendazo.Runtime.Value property_get_channel(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.DspChannel obj = (Zalsabex.Broker.Api.DspChannel)obj_raw;
    return binding.MakeDynamic(obj.Channel);
  }

  public static void property_set_name(Zendazo.Runtime.Binding binding, object obj_raw, Zendazo.Runtime.Value value){
    Zalsabex.Broker.Api.DspChannel obj = (Zalsabex.Broker.Api.DspChannel)obj_raw;
    obj.Name = (System.String)binding.CoerceValue(value, typeof (System.String));
  }
  public static void property_set_channel(Zendazo.Runtime.Binding binding, object obj_raw, Zendazo.Runtime.Value value){
    Zalsabex.Broker.Api.DspChannel obj = (Zalsabex.Broker.Api.DspChannel)obj_raw;
    // Casting object to Int32 unboxes, so CoerceValue must return a boxed Int32 exactly; a boxed
    // Int64 or Double would throw InvalidCastException here.
    obj.Channel = (System.Int32)binding.CoerceValue(value, typeof (System.Int32));
  }
}
