/*
 * Exposes members of broker API objects and client model items to the Zendazo binding layer
 * through static adapter classes, each tied to one concrete or closed generic type. Each getter
 * casts the untyped instance to that type, reads one member and wraps it with Binding.MakeDynamic.
 * Each setter converts the incoming Value with Binding.CoerceValue to the member's declared type,
 * casts the result and assigns it. Types that raise a Changed event also get subscribe and
 * unsubscribe methods, which attach or detach the binding's Handler1 method so the binding is told
 * when the object changes. The adapters keep no state of their own, so every call works only
 * through the Binding and instance passed in.
 */
using System;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

/// <summary>
/// Gives read and write access to Value and Count on HistogramItem&lt;BrowserGenre&gt;. The next
/// five adapters have the same shape for other element types, and differ only in the type used in
/// the casts and as the coercion target.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_HistogramItem_bt_1l_Zalsabex_Broker_Api_BrowserGenre_l
{
  /// <summary>
  /// The cast throws InvalidCastException when thisvalue is any other type, including another
  /// closed HistogramItem such as HistogramItem&lt;AlbumLite&gt;. A null thisvalue ends in
  /// NullReferenceException, because the member is read straight after the cast.
  /// </summary>
  public static Value property_get_value(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.BrowserGenre>)thisvalue).Value);
  }

  /// <summary>
  /// Count is passed to MakeDynamic exactly as stored, with no range check, so zero or a negative
  /// count reaches the binding unchanged.
  /// </summary>
  public static Value property_get_count(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.BrowserGenre>)thisvalue).Count);
  }

  /// <summary>
  /// The typeof given to CoerceValue and the cast that follows name the same type. If one is
  /// changed without the other, the cast fails at runtime instead of at compile time.
  /// </summary>
  public static void property_set_value(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.BrowserGenre>)thisvalue).Value = (global::Zalsabex.Broker.Api.BrowserGenre)thisbinding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.BrowserGenre));
    return;
  }

  /// <summary>
  /// The coerced object is unboxed to int. A null result throws NullReferenceException rather than
  /// storing 0, and a boxed long such as 5L throws InvalidCastException, because unboxing needs the
  /// exact type. CoerceValue must therefore return a boxed int.
  /// </summary>
  public static void property_set_count(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.BrowserGenre>)thisvalue).Count = (int)thisbinding.CoerceValue(value, typeof(int));
    return;
  }
}

/// <summary>
/// Same four accessors for HistogramItem&lt;AlbumLite&gt;. Value is coerced to AlbumLite before it
/// is assigned, and Count follows the int unboxing rule described for the BrowserGenre adapter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_HistogramItem_bt_1l_Zalsabex_Broker_Api_AlbumLite_l
{
  public static Value property_get_value(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.AlbumLite>)thisvalue).Value);
  }

  public static Value property_get_count(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.AlbumLite>)thisvalue).Count);
  }

  /// <summary>
  /// Assigns the coerced object straight to Value after the cast. Nothing here checks that it
  /// matches or differs from the current value.
  /// </summary>
  public static void property_set_value(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.AlbumLite>)thisvalue).Value = (global::Zalsabex.Broker.Api.AlbumLite)thisbinding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.AlbumLite));
    return;
  }

  public static void property_set_count(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.AlbumLite>)thisvalue).Count = (int)thisbinding.CoerceValue(value, typeof(int));
    return;
  }
}

/// <summary>
/// Same four accessors for HistogramItem&lt;GenreLite&gt;, with GenreLite as both the cast type and
/// the coercion target for Value.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_HistogramItem_bt_1l_Zalsabex_Broker_Api_GenreLite_l
{
  public static Value property_get_value(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.GenreLite>)thisvalue).Value);
  }

  public static Value property_get_count(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.GenreLite>)thisvalue).Count);
  }

  public static void property_set_value(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.GenreLite>)thisvalue).Value = (global::Zalsabex.Broker.Api.GenreLite)thisbinding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.GenreLite));
    return;
  }

  public static void property_set_count(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.GenreLite>)thisvalue).Count = (int)thisbinding.CoerceValue(value, typeof(int));
    return;
  }
}

/// <summary>
/// Same four accessors for HistogramItem&lt;string&gt;, where Value is plain text rather than a
/// broker entity.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_HistogramItem_bt_1l_System_String_l
{
  public static Value property_get_value(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.HistogramItem<global::System.String>)thisvalue).Value);
  }

  public static Value property_get_count(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.HistogramItem<global::System.String>)thisvalue).Count);
  }

  /// <summary>
  /// The cast to string is a reference cast, so a null result from CoerceValue is stored as a null
  /// Value instead of throwing. In the Count setter of the same adapter, a null result does throw.
  /// </summary>
  public static void property_set_value(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.HistogramItem<global::System.String>)thisvalue).Value = (global::System.String)thisbinding.CoerceValue(value, typeof(global::System.String));
    return;
  }

  public static void property_set_count(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.HistogramItem<global::System.String>)thisvalue).Count = (int)thisbinding.CoerceValue(value, typeof(int));
    return;
  }
}

/// <summary>
/// Same four accessors for HistogramItem&lt;Location&gt;, with Location as the cast type and the
/// coercion target for Value.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_HistogramItem_bt_1l_Zalsabex_Broker_Api_Location_l
{
  public static Value property_get_value(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.Location>)thisvalue).Value);
  }

  public static Value property_get_count(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.Location>)thisvalue).Count);
  }

  public static void property_set_value(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.Location>)thisvalue).Value = (global::Zalsabex.Broker.Api.Location)thisbinding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.Location));
    return;
  }

  public static void property_set_count(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.Location>)thisvalue).Count = (int)thisbinding.CoerceValue(value, typeof(int));
    return;
  }
}

/// <summary>
/// Same four accessors for HistogramItem&lt;TagLite&gt;, the last of the HistogramItem adapters.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_HistogramItem_bt_1l_Zalsabex_Broker_Api_TagLite_l
{
  public static Value property_get_value(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.TagLite>)thisvalue).Value);
  }

  public static Value property_get_count(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.TagLite>)thisvalue).Count);
  }

  public static void property_set_value(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.TagLite>)thisvalue).Value = (global::Zalsabex.Broker.Api.TagLite)thisbinding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.TagLite));
    return;
  }

  public static void property_set_count(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.TagLite>)thisvalue).Count = (int)thisbinding.CoerceValue(value, typeof(int));
    return;
  }
}

/// <summary>
/// Read-only access to the selection flag and payload of VirtualQueryElement&lt;HistoryPlay&gt;,
/// plus change notification. It has no setters, so the binding cannot write selected or data
/// through this adapter.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_VirtualQueryElement_bt_1l_Zalsabex_Broker_Api_HistoryPlay_l
{
  /// <summary>
  /// The binding name selected maps to the IsSelected member, not to a member called Selected.
  /// </summary>
  public static Value property_get_selected(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.HistoryPlay>)thisvalue).IsSelected);
  }

  public static Value property_get_data(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.HistoryPlay>)thisvalue).Data);
  }

  /// <summary>
  /// Finds Binding's instance method Handler1 that takes one object parameter, whether public or
  /// not, and binds it to thisbinding as an Action for this element type, so the changed element is
  /// passed to Handler1 as its object argument. If no such method exists, GetMethod returns null
  /// and CreateDelegate throws.
  /// </summary>
  public static void subscribe(Binding thisbinding, object thisvalue)
  {
    ((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.HistoryPlay>)thisvalue).Changed += (Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.HistoryPlay>>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.HistoryPlay>>), thisbinding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    return;
  }

  /// <summary>
  /// Builds a new delegate from the same target and method instead of reusing the one from
  /// subscribe. This still works because .NET delegate equality compares target and method, so -=
  /// removes a matching handler. If nothing matches, -= does nothing. Two subscribe calls add two
  /// handlers, and each needs its own unsubscribe.
  /// </summary>
  public static void unsubscribe(Binding thisbinding, object thisvalue)
  {
    ((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.HistoryPlay>)thisvalue).Changed -= (Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.HistoryPlay>>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.HistoryPlay>>), thisbinding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    return;
  }
}

/// <summary>
/// Adapter for HistoryPlay itself. It exposes time, track and seconds_played as read-only and
/// supports Changed subscription in the same way as the element adapters.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_HistoryPlay
{
  public static Value property_get_time(Binding thisbinding, object thisvalue)
  {
    // time is not read from a member of HistoryPlay. It comes from the static property_get_time
    // helper in Zalsabex.Client.Models, which receives the cast HistoryPlay, and the helper's
    // return value is what the binding sees.
    return thisbinding.MakeDynamic(global::Zalsabex.Client.Models.brooexposure_BROKERHistoryPlay.property_get_time((global::Zalsabex.Broker.Api.HistoryPlay)thisvalue));
  }

  public static Value property_get_track(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.HistoryPlay)thisvalue).Track);
  }

  /// <summary>
  /// seconds_played maps to SecondsPlayed and is wrapped exactly as stored, with no unit conversion
  /// here.
  /// </summary>
  public static Value property_get_seconds_played(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.HistoryPlay)thisvalue).SecondsPlayed);
  }

  /// <summary>
  /// The delegate type here is Action&lt;HistoryPlay&gt;, not the VirtualQueryElement form. It must
  /// match the event's declared type exactly or the += does not compile.
  /// </summary>
  public static void subscribe(Binding thisbinding, object thisvalue)
  {
    ((global::Zalsabex.Broker.Api.HistoryPlay)thisvalue).Changed += (Action<global::Zalsabex.Broker.Api.HistoryPlay>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.HistoryPlay>), thisbinding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    return;
  }

  /// <summary>
  /// Removal again relies on target and method equality, so it must name the same Handler1 and the
  /// same thisbinding that subscribe used.
  /// </summary>
  public static void unsubscribe(Binding thisbinding, object thisvalue)
  {
    ((global::Zalsabex.Broker.Api.HistoryPlay)thisvalue).Changed -= (Action<global::Zalsabex.Broker.Api.HistoryPlay>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.HistoryPlay>), thisbinding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    return;
  }
}

/// <summary>
/// HistoryPlayBase gets only one read-only member, track_base, which reads TrackBase. It has no
/// setters and no subscription methods.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_HistoryPlayBase
{
  public static Value property_get_track_base(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.HistoryPlayBase)thisvalue).TrackBase);
  }
}

/// <summary>
/// Same selected, data and subscription pattern for VirtualQueryElement&lt;TrackLite&gt;. When this
/// block is copied for a new element type, every generic argument in the casts and delegate types
/// must change together.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_VirtualQueryElement_bt_1l_Zalsabex_Broker_Api_TrackLite_l
{
  public static Value property_get_selected(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>)thisvalue).IsSelected);
  }

  public static Value property_get_data(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>)thisvalue).Data);
  }

  /// <summary>
  /// Subscribes Handler1 to this element's Changed event. The lookup flags and the single object
  /// parameter type must stay in step with the unsubscribe call below, or removal will not find the
  /// handler.
  /// </summary>
  public static void subscribe(Binding thisbinding, object thisvalue)
  {
    ((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>)thisvalue).Changed += (Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>>), thisbinding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    return;
  }

  public static void unsubscribe(Binding thisbinding, object thisvalue)
  {
    ((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>)thisvalue).Changed -= (Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.TrackLite>>), thisbinding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    return;
  }
}

/// <summary>
/// Same selected, data and subscription pattern for VirtualQueryElement&lt;AlbumLite&gt;.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_VirtualQueryElement_bt_1l_Zalsabex_Broker_Api_AlbumLite_l
{
  public static Value property_get_selected(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.AlbumLite>)thisvalue).IsSelected);
  }

  public static Value property_get_data(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.AlbumLite>)thisvalue).Data);
  }

  public static void subscribe(Binding thisbinding, object thisvalue)
  {
    ((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.AlbumLite>)thisvalue).Changed += (Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.AlbumLite>>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.AlbumLite>>), thisbinding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    return;
  }

  public static void unsubscribe(Binding thisbinding, object thisvalue)
  {
    ((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.AlbumLite>)thisvalue).Changed -= (Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.AlbumLite>>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.AlbumLite>>), thisbinding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    return;
  }
}

/// <summary>
/// Same selected, data and subscription pattern for VirtualQueryElement&lt;PerformerLite&gt;.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_VirtualQueryElement_bt_1l_Zalsabex_Broker_Api_PerformerLite_l
{
  public static Value property_get_selected(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.PerformerLite>)thisvalue).IsSelected);
  }

  public static Value property_get_data(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.PerformerLite>)thisvalue).Data);
  }

  public static void subscribe(Binding thisbinding, object thisvalue)
  {
    ((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.PerformerLite>)thisvalue).Changed += (Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.PerformerLite>>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.PerformerLite>>), thisbinding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    return;
  }

  public static void unsubscribe(Binding thisbinding, object thisvalue)
  {
    ((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.PerformerLite>)thisvalue).Changed -= (Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.PerformerLite>>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.PerformerLite>>), thisbinding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    return;
  }
}

/// <summary>
/// Same selected, data and subscription pattern for VirtualQueryElement&lt;WorkLite&gt;.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_VirtualQueryElement_bt_1l_Zalsabex_Broker_Api_WorkLite_l
{
  public static Value property_get_selected(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.WorkLite>)thisvalue).IsSelected);
  }

  public static Value property_get_data(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.WorkLite>)thisvalue).Data);
  }

  public static void subscribe(Binding thisbinding, object thisvalue)
  {
    ((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.WorkLite>)thisvalue).Changed += (Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.WorkLite>>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.WorkLite>>), thisbinding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    return;
  }

  public static void unsubscribe(Binding thisbinding, object thisvalue)
  {
    ((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.WorkLite>)thisvalue).Changed -= (Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.WorkLite>>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.WorkLite>>), thisbinding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    return;
  }
}

/// <summary>
/// Same selected, data and subscription pattern for VirtualQueryElement&lt;PlaylistItem&gt;, the
/// last of the element adapters.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_VirtualQueryElement_bt_1l_Zalsabex_Broker_Api_PlaylistItem_l
{
  public static Value property_get_selected(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.PlaylistItem>)thisvalue).IsSelected);
  }

  public static Value property_get_data(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.PlaylistItem>)thisvalue).Data);
  }

  public static void subscribe(Binding thisbinding, object thisvalue)
  {
    ((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.PlaylistItem>)thisvalue).Changed += (Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.PlaylistItem>>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.PlaylistItem>>), thisbinding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    return;
  }

  public static void unsubscribe(Binding thisbinding, object thisvalue)
  {
    ((global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.PlaylistItem>)thisvalue).Changed -= (Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.PlaylistItem>>)Delegate.CreateDelegate(typeof(Action<global::Zalsabex.Broker.Api.VirtualQueryElement<global::Zalsabex.Broker.Api.PlaylistItem>>), thisbinding, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
    return;
  }
}

/// <summary>
/// Read and write access to DeleteResult's status and preview. The preview value is a
/// DeletePreview, whose own adapter follows, so the binding can go from a result to its preview's
/// track, album and action.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_DeleteResult
{
  public static Value property_get_status(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.DeleteResult)thisvalue).Status);
  }

  public static Value property_get_preview(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.DeleteResult)thisvalue).Preview);
  }

  /// <summary>
  /// Status is coerced to DeleteStatus and then cast, so CoerceValue must return an object of
  /// exactly that type or the cast throws.
  /// </summary>
  public static void property_set_status(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.DeleteResult)thisvalue).Status = (global::Zalsabex.Broker.Api.DeleteStatus)thisbinding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DeleteStatus));
    return;
  }

  /// <summary>
  /// Assigns a whole DeletePreview object rather than changing fields of the current one. A null
  /// coerced result sets Preview to null.
  /// </summary>
  public static void property_set_preview(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.DeleteResult)thisvalue).Preview = (global::Zalsabex.Broker.Api.DeletePreview)thisbinding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DeletePreview));
    return;
  }
}

/// <summary>
/// Read and write access to a DeletePreview's track, album and action. They are coerced to
/// TrackLite, AlbumLite and DeleteAction respectively.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_DeletePreview
{
  public static Value property_get_track(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.DeletePreview)thisvalue).Track);
  }

  public static Value property_get_album(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.DeletePreview)thisvalue).Album);
  }

  public static Value property_get_action(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.DeletePreview)thisvalue).Action);
  }

  public static void property_set_track(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.DeletePreview)thisvalue).Track = (global::Zalsabex.Broker.Api.TrackLite)thisbinding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.TrackLite));
    return;
  }

  public static void property_set_album(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.DeletePreview)thisvalue).Album = (global::Zalsabex.Broker.Api.AlbumLite)thisbinding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.AlbumLite));
    return;
  }

  /// <summary>
  /// Action is coerced to DeleteAction, a different type from the DeleteStatus used on
  /// DeleteResult. The two setters are not interchangeable.
  /// </summary>
  public static void property_set_action(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.DeletePreview)thisvalue).Action = (global::Zalsabex.Broker.Api.DeleteAction)thisbinding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.DeleteAction));
    return;
  }
}

/// <summary>
/// Adapter for EditListUnitItem&lt;Credit&gt;. Value is read-only and Selected is read-write, so
/// the binding can toggle selection but cannot replace the wrapped item.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_EditListUnitItem_bt_1l_Zalsabex_Broker_Api_Credit_l
{
  public static Value property_get_value(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Client.Models.EditListUnitItem<global::Zalsabex.Broker.Api.Credit>)thisvalue).Value);
  }

  public static Value property_get_selected(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Client.Models.EditListUnitItem<global::Zalsabex.Broker.Api.Credit>)thisvalue).Selected);
  }

  /// <summary>
  /// The coerced object is unboxed to bool. A null result throws NullReferenceException, and a
  /// boxed non-bool such as an int 1 throws InvalidCastException, so CoerceValue must return a real
  /// boolean.
  /// </summary>
  public static void property_set_selected(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Client.Models.EditListUnitItem<global::Zalsabex.Broker.Api.Credit>)thisvalue).Selected = (bool)thisbinding.CoerceValue(value, typeof(bool));
    return;
  }
}

/// <summary>
/// Same Value and Selected accessors for EditListUnitItem&lt;PerformerLite&gt;, with the same bool
/// rule in the setter.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_EditListUnitItem_bt_1l_Zalsabex_Broker_Api_PerformerLite_l
{
  public static Value property_get_value(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Client.Models.EditListUnitItem<global::Zalsabex.Broker.Api.PerformerLite>)thisvalue).Value);
  }

  public static Value property_get_selected(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Client.Models.EditListUnitItem<global::Zalsabex.Broker.Api.PerformerLite>)thisvalue).Selected);
  }

  public static void property_set_selected(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Client.Models.EditListUnitItem<global::Zalsabex.Broker.Api.PerformerLite>)thisvalue).Selected = (bool)thisbinding.CoerceValue(value, typeof(bool));
    return;
  }
}

/// <summary>
/// Same Value and Selected accessors for EditListUnitItem&lt;string&gt;.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_EditListUnitItem_bt_1l_System_String_l
{
  public static Value property_get_value(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Client.Models.EditListUnitItem<global::System.String>)thisvalue).Value);
  }

  public static Value property_get_selected(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Client.Models.EditListUnitItem<global::System.String>)thisvalue).Selected);
  }

  public static void property_set_selected(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Client.Models.EditListUnitItem<global::System.String>)thisvalue).Selected = (bool)thisbinding.CoerceValue(value, typeof(bool));
    return;
  }
}

/// <summary>
/// Read and write access to the six members of FileSearchResult: path, directory, track,
/// modification time, import date and file metadata. Each setter coerces to the member's own type
/// before it assigns.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_FileSearchResult
{
  /// <summary>
  /// user_visible_path maps to UserVisiblePath, and user_visible_directory below maps to
  /// UserVisibleDirectory.
  /// </summary>
  public static Value property_get_user_visible_path(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.FileSearchResult)thisvalue).UserVisiblePath);
  }

  public static Value property_get_user_visible_directory(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.FileSearchResult)thisvalue).UserVisibleDirectory);
  }

  public static Value property_get_track(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.FileSearchResult)thisvalue).Track);
  }

  public static Value property_get_modification_time(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.FileSearchResult)thisvalue).ModificationTime);
  }

  public static Value property_get_import_date(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.FileSearchResult)thisvalue).ImportDate);
  }

  public static Value property_get_file_metadata(Binding thisbinding, object thisvalue)
  {
    return thisbinding.MakeDynamic(((global::Zalsabex.Broker.Api.FileSearchResult)thisvalue).FileMetadata);
  }

  /// <summary>
  /// Coerces to string. A null result is accepted and stored as a null path, because the cast is a
  /// reference cast.
  /// </summary>
  public static void property_set_user_visible_path(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.FileSearchResult)thisvalue).UserVisiblePath = (string)thisbinding.CoerceValue(value, typeof(string));
    return;
  }

  public static void property_set_user_visible_directory(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.FileSearchResult)thisvalue).UserVisibleDirectory = (string)thisbinding.CoerceValue(value, typeof(string));
    return;
  }

  public static void property_set_track(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.FileSearchResult)thisvalue).Track = (global::Zalsabex.Broker.Api.TrackLite)thisbinding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.TrackLite));
    return;
  }

  /// <summary>
  /// ModificationTime is a nullable DateTime, so a null coerced result passes the cast and clears
  /// the time instead of throwing.
  /// </summary>
  public static void property_set_modification_time(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.FileSearchResult)thisvalue).ModificationTime = (DateTime?)thisbinding.CoerceValue(value, typeof(DateTime?));
    return;
  }

  /// <summary>
  /// ImportDate is a non-nullable DateTime, so a null coerced result throws NullReferenceException
  /// on unboxing. The two date setters differ in how an empty value is handled.
  /// </summary>
  public static void property_set_import_date(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.FileSearchResult)thisvalue).ImportDate = (DateTime)thisbinding.CoerceValue(value, typeof(DateTime));
    return;
  }

  /// <summary>
  /// Replaces the whole FileMetadata object with the coerced result.
  /// </summary>
  public static void property_set_file_metadata(Binding thisbinding, object thisvalue, Value value)
  {
    ((global::Zalsabex.Broker.Api.FileSearchResult)thisvalue).FileMetadata = (global::Zalsabex.Broker.Api.FileMetadata)thisbinding.CoerceValue(value, typeof(global::Zalsabex.Broker.Api.FileMetadata));
    return;
  }
}
