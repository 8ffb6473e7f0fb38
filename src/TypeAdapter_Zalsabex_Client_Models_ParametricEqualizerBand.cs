/*
 * Exposes a parametric equalizer band model to a script runtime through a Binding object. Getters
 * read a band property and wrap it with MakeDynamic, and setters convert an incoming script Value
 * with CoerceValue before assigning it. method_plot_fr finds the band's plotting method by
 * reflection. subscribe and unsubscribe attach and detach the Binding's Handler1 on the band's
 * Changed event, so they must be called in matching pairs with the same Binding instance.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_Models_ParametricEqualizerBand
{
  /// <summary>
  /// Each accessor casts _rcvr straight to ParametricEqualizerBand, so passing any other object
  /// throws InvalidCastException instead of returning a script value.
  /// </summary>
  public static Value property_get_order(Binding interp, object _rcvr)
  {
    return interp.MakeDynamic(((Zalsabex.Client.Models.ParametricEqualizerBand)_rcvr).property_order);
  }

  public static Value property_get_supports_order(Binding interp, object _rcvr)
  {
    return interp.MakeDynamic(((Zalsabex.Client.Models.ParametricEqualizerBand)_rcvr).property_supports_order);
  }

  public static Value property_get_frequency(Binding interp, object _rcvr)
  {
    return interp.MakeDynamic(((Zalsabex.Client.Models.ParametricEqualizerBand)_rcvr).property_frequency);
  }

  public static Value property_get_supports_frequency(Binding interp, object _rcvr)
  {
    return interp.MakeDynamic(((Zalsabex.Client.Models.ParametricEqualizerBand)_rcvr).property_supports_frequency);
  }

  public static Value property_get_gain_db(Binding interp, object _rcvr)
  {
    return interp.MakeDynamic(((Zalsabex.Client.Models.ParametricEqualizerBand)_rcvr).property_gain_db);
  }

  public static Value property_get_supports_gain_db(Binding interp, object _rcvr)
  {
    return interp.MakeDynamic(((Zalsabex.Client.Models.ParametricEqualizerBand)_rcvr).property_supports_gain_db);
  }

  public static Value property_get_q(Binding interp, object _rcvr)
  {
    return interp.MakeDynamic(((Zalsabex.Client.Models.ParametricEqualizerBand)_rcvr).property_q);
  }

  public static Value property_get_supports_q(Binding interp, object _rcvr)
  {
    return interp.MakeDynamic(((Zalsabex.Client.Models.ParametricEqualizerBand)_rcvr).property_supports_q);
  }

  public static Value property_get_is_enabled(Binding interp, object _rcvr)
  {
    return interp.MakeDynamic(((Zalsabex.Client.Models.ParametricEqualizerBand)_rcvr).property_is_enabled);
  }

  public static Value property_get_type(Binding interp, object _rcvr)
  {
    return interp.MakeDynamic(((Zalsabex.Client.Models.ParametricEqualizerBand)_rcvr).property_type);
  }

  /// <summary>
  /// The supports_* flags and supported_types have getters but no setters in this adapter, so
  /// scripts can only read them.
  /// </summary>
  public static Value property_get_supported_types(Binding interp, object _rcvr)
  {
    return interp.MakeDynamic(((Zalsabex.Client.Models.ParametricEqualizerBand)_rcvr).property_supported_types);
  }

  /// <summary>
  /// CoerceValue must return a boxed int or null for this cast to succeed; a script null reaches
  /// property_order as null rather than 0.
  /// </summary>
  public static void property_set_order(Binding interp, object _rcvr, Value _value)
  {
    var value = (Nullable<System.Int32>)interp.CoerceValue(_value, typeof(Nullable<System.Int32>));
    ((Zalsabex.Client.Models.ParametricEqualizerBand)_rcvr).property_order = value;
  }

  public static void property_set_frequency(Binding interp, object _rcvr, Value _value)
  {
    var value = (Nullable<System.Double>)interp.CoerceValue(_value, typeof(Nullable<System.Double>));
    ((Zalsabex.Client.Models.ParametricEqualizerBand)_rcvr).property_frequency = value;
  }

  public static void property_set_gain_db(Binding interp, object _rcvr, Value _value)
  {
    var value = (Nullable<System.Double>)interp.CoerceValue(_value, typeof(Nullable<System.Double>));
    ((Zalsabex.Client.Models.ParametricEqualizerBand)_rcvr).property_gain_db = value;
  }

  public static void property_set_q(Binding interp, object _rcvr, Value _value)
  {
    var value = (Nullable<System.Double>)interp.CoerceValue(_value, typeof(Nullable<System.Double>));
    ((Zalsabex.Client.Models.ParametricEqualizerBand)_rcvr).property_q = value;
  }

  public static void property_set_is_enabled(Binding interp, object _rcvr, Value _value)
  {
    // is_enabled is a plain bool, not nullable, so unboxing a null result from CoerceValue throws
    // instead of storing false.
    var value = (System.Boolean)interp.CoerceValue(_value, typeof(System.Boolean));
    ((Zalsabex.Client.Models.ParametricEqualizerBand)_rcvr).property_is_enabled = value;
  }

  public static void property_set_type(Binding interp, object _rcvr, Value _value)
  {
    var value = (System.String)interp.CoerceValue(_value, typeof(System.String));
    ((Zalsabex.Client.Models.ParametricEqualizerBand)_rcvr).property_type = value;
  }

  public static MethodBase[] method_plot_fr()
  {
    MethodBase[] assoc = new MethodBase[1];
    // The lookup matches the exact parameter list: one DrooSurface followed by four doubles. If no
    // method has that signature, GetMethod returns null and the single array slot holds null.
    assoc[0] = typeof(Zalsabex.Client.Models.ParametricEqualizerBand).GetMethod("method_plot_fr", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(QuameRio.DrooSurface), typeof(Double), typeof(Double), typeof(Double), typeof(Double) }, null);
    return assoc;
  }

  public static void subscribe(Binding interp, object _rcvr)
  {
    var multi = ((Zalsabex.Client.Models.ParametricEqualizerBand)_rcvr);
    // Handler1 takes object, and CreateDelegate binds it to the Action over the band type because
    // the band is a reference type; if Binding lacks an instance Handler1(object), GetMethod
    // returns null and this call throws.
    multi.Changed += (Action<Zalsabex.Client.Models.ParametricEqualizerBand>)typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null).CreateDelegate(typeof(Action<Zalsabex.Client.Models.ParametricEqualizerBand>), interp);
  }

  public static void unsubscribe(Binding interp, object _rcvr)
  {
    var multi = ((Zalsabex.Client.Models.ParametricEqualizerBand)_rcvr);
    // A freshly created delegate removes the earlier one because delegates with the same target
    // and method compare equal, so this detaches only when interp is the Binding used in
    // subscribe.
    multi.Changed -= (Action<Zalsabex.Client.Models.ParametricEqualizerBand>)typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null).CreateDelegate(typeof(Action<Zalsabex.Client.Models.ParametricEqualizerBand>), interp);
  }
}
