/// <summary>
/// Exposes a Zalsabex.Broker.Api.Queue to the Zendazo.Runtime binding layer, taking the queue as an
/// untyped object that each member casts back to Queue. Property getters read one value and wrap it
/// through the binding's MakeDynamic, while the method_ members hand back reflected MethodBase
/// entries rather than calling anything. subscribe and unsubscribe attach and detach the binding's
/// Handler1 on the queue's Changed event, so each subscribe should be matched by one unsubscribe
/// with the same binding and queue.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Queue {
    /// <summary>
    /// Unlike the direct property reads below, this value comes from a static helper on
    /// brooexposure_BROKERQueue that receives the cast queue.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_current_item_index(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERQueue.property_get_current_item_index((Zalsabex.Broker.Api.Queue)arg1)); }
    /// <summary>
    /// The cast throws InvalidCastException when arg1 is not a Queue, and a null arg1 passes the
    /// cast but fails at the property access.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_count_remaining(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Broker.Api.Queue)arg1).TrackCountRemaining); }
    public static Zendazo.Runtime.Value property_get_length_seconds_remaining(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Broker.Api.Queue)arg1).LengthSecondsRemaining); }
    public static Zendazo.Runtime.Value property_get_length_seconds(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Broker.Api.Queue)arg1).LengthSeconds); }
    public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding arg0, object arg1) { return arg0.MakeDynamic(((Zalsabex.Broker.Api.Queue)arg1).Count); }
    /// <summary>
    /// GetMethod matches on the name and the exact parameter list: Queue, QueueItemBrowser, three
    /// ints, a bool and an Action&lt;string&gt;. If no public or non-public static method fits, the
    /// single array slot holds null instead of throwing.
    /// </summary>
    public static System.Reflection.MethodBase[] method_move_items() { System.Reflection.MethodBase[] array = new System.Reflection.MethodBase[1]; array[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERQueue).GetMethod("method_move_items", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Queue),typeof(Zalsabex.Client.Models.QueueItemBrowser),typeof(int),typeof(int),typeof(int),typeof(bool),typeof(System.Action<string>)},null); return array;  }
    /// <summary>
    /// Matches the same helper shape as method_move_items, but with only two int parameters and no
    /// bool.
    /// </summary>
    public static System.Reflection.MethodBase[] method_move_item() { System.Reflection.MethodBase[] array = new System.Reflection.MethodBase[1]; array[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERQueue).GetMethod("method_move_item", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Queue),typeof(Zalsabex.Client.Models.QueueItemBrowser),typeof(int),typeof(int),typeof(System.Action<string>)},null); return array;  }
    /// <summary>
    /// The callback parameter is Action&lt;string, QueueItemBrowser&gt;, so the browser is
    /// delivered through that delegate rather than as a return value.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_item_browser() { System.Reflection.MethodBase[] array = new System.Reflection.MethodBase[1]; array[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERQueue).GetMethod("method_get_item_browser", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Queue),typeof(System.Action<string,Zalsabex.Client.Models.QueueItemBrowser>)},null); return array;  }
    /// <summary>
    /// The second parameter is typed object, so the reflected helper gets the argument untyped.
    /// </summary>
    public static System.Reflection.MethodBase[] method_play_now() { System.Reflection.MethodBase[] array = new System.Reflection.MethodBase[1]; array[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERQueue).GetMethod("method_play_now", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Queue),typeof(object)},null); return array;  }
    public static System.Reflection.MethodBase[] method_skip_to() { System.Reflection.MethodBase[] array = new System.Reflection.MethodBase[1]; array[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERQueue).GetMethod("method_skip_to", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Queue),typeof(object)},null); return array;  }
    /// <summary>
    /// This looks up an instance method on Queue itself rather than a static helper, so whoever
    /// uses the MethodBase must supply a queue as the target.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_items() { System.Reflection.MethodBase[] array = new System.Reflection.MethodBase[1]; array[0] = typeof(Zalsabex.Broker.Api.Queue).GetMethod("RemoveItems", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new System.Type[]{typeof(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.TransportItem>)},null); return array;  }
    /// <summary>
    /// The empty Type array matches only a parameterless RemoveAll overload.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_all() { System.Reflection.MethodBase[] array = new System.Reflection.MethodBase[1]; array[0] = typeof(Zalsabex.Broker.Api.Queue).GetMethod("RemoveAll", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new System.Type[]{},null); return array;  }
    /// <summary>
    /// Binding Handler1(object) to Action&lt;Queue&gt; works because a Queue argument can be passed
    /// where an object parameter is expected. Each call adds another handler, so subscribing twice
    /// makes Handler1 run twice per Changed event.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding arg0, object arg1) { ((Zalsabex.Broker.Api.Queue)arg1).Changed += (System.Action<Zalsabex.Broker.Api.Queue>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.Queue>), (object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new System.Type[]{typeof(object)},null)); }
    /// <summary>
    /// A fresh delegate is built here, but delegate equality compares target and method, so this
    /// removes one handler that subscribe added for the same binding.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding arg0, object arg1) { ((Zalsabex.Broker.Api.Queue)arg1).Changed -= (System.Action<Zalsabex.Broker.Api.Queue>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.Queue>), (object)arg0, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new System.Type[]{typeof(object)},null)); }
}
