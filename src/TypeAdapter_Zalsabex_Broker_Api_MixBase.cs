/// <summary>
/// Lets the binding layer read a MixBase's mix id and broker; each getter casts the untyped target
/// and wraps the property with MakeDynamic.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_MixBase {
  public static Zendazo.Runtime.Value property_get_mix_id(Zendazo.Runtime.Binding binding, System.Object obj) {
    var tobj = (Zalsabex.Broker.Api.MixBase)obj;
    return binding.MakeDynamic(tobj.MixId);
  }

  public static Zendazo.Runtime.Value property_get_broker(Zendazo.Runtime.Binding binding, System.Object obj) {
    var tobj = (Zalsabex.Broker.Api.MixBase)obj;
    return binding.MakeDynamic(tobj.Broker);
  }
}
