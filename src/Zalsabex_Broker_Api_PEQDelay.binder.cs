/*
 * Adapts PEQDelay to the binding runtime. Rules is exposed through a getter only, and the object's
 * Changed is tied to the binding's Handler1, so each change reaches the binding.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

public static class TypeAdapter_Zalsabex_Broker_Api_PEQDelay {

  public static Zendazo.Runtime.Value property_get_rules(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQDelay obj = (Zalsabex.Broker.Api.PEQDelay)obj_raw;
    return binding.MakeDynamic(obj.Rules);
  }

  public static void subscribe(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQDelay obj = (Zalsabex.Broker.Api.PEQDelay)obj_raw;
    // GetMethod picks the instance Handler1 overload taking one object, and the delegate binds it
    // to this binding; an Action<PEQDelay> can target it because its argument is passed as object.
    obj.Changed += (System.Action<Zalsabex.Broker.Api.PEQDelay>)(object)Delegate.CreateDelegate(typeof (System.Action<Zalsabex.Broker.Api.PEQDelay>), binding, typeof (Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof (System.Object) }, null));
  }

  public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj_raw) {
    Zalsabex.Broker.Api.PEQDelay obj = (Zalsabex.Broker.Api.PEQDelay)obj_raw;
    // A freshly built delegate removes the one added in subscribe, because delegates with the same
    // target and method compare equal; removing when nothing was added does nothing.
    obj.Changed -= (System.Action<Zalsabex.Broker.Api.PEQDelay>)(object)Delegate.CreateDelegate(typeof (System.Action<Zalsabex.Broker.Api.PEQDelay>), binding, typeof (Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof (System.Object) }, null));
  }

}
