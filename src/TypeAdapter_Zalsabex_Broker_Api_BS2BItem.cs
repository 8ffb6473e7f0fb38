/// <summary>
/// Exposes a BS2BItem to the Zendazo runtime binding. Eleven getters read the item's properties and
/// pass them to MakeDynamic: its supports flags, supported presets, current preset, feed level and
/// cut frequency, and their min and max bounds. Three lookups return reflection handles for static
/// setter methods on a separate brooexposure_BROKERBS2BItem type; each takes the item, a new value
/// and an Action&lt;string&gt;. subscribe and unsubscribe hook the binding's Handler1 to the item's
/// Changed event and remove it.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_BS2BItem
{
    public static Zendazo.Runtime.Value property_get_supports_preset(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.BS2BItem) _object).SupportsPreset);
    }
    public static Zendazo.Runtime.Value property_get_supports_feed_level_db(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.BS2BItem) _object).SupportsFeedLevelDb);
    }
    public static Zendazo.Runtime.Value property_get_supports_cut_frequency(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.BS2BItem) _object).SupportsCutFrequency);
    }
    /// <summary>
    /// SupportedPresets goes to MakeDynamic as is; the adapter does no conversion of the
    /// collection.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_supported_presets(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.BS2BItem) _object).SupportedPresets);
    }
    public static Zendazo.Runtime.Value property_get_preset(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.BS2BItem) _object).Preset);
    }
    /// <summary>
    /// The min and max getters only report the bounds. Nothing in this adapter checks a value
    /// against them before the setter handles below are used.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_min_feed_level_db(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.BS2BItem) _object).MinFeedLevelDb);
    }
    public static Zendazo.Runtime.Value property_get_min_cut_frequency(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.BS2BItem) _object).MinCutFrequency);
    }
    public static Zendazo.Runtime.Value property_get_max_feed_level_db(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.BS2BItem) _object).MaxFeedLevelDb);
    }
    public static Zendazo.Runtime.Value property_get_max_cut_frequency(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.BS2BItem) _object).MaxCutFrequency);
    }
    public static Zendazo.Runtime.Value property_get_feed_level_db(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.BS2BItem) _object).FeedLevelDb);
    }
    public static Zendazo.Runtime.Value property_get_cut_frequency(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.BS2BItem) _object).CutFrequency);
    }
    /// <summary>
    /// Reflection handle for the feed level setter, which takes a double. The array has one element
    /// because only one overload is registered.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_feed_level_db()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        // The setter lives on brooexposure_BROKERBS2BItem rather than on BS2BItem, so it is looked
        // up as a static method whose first parameter is the item. If the exact parameter list
        // does not match, GetMethod returns null.
        _overloads[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERBS2BItem).GetMethod("method_set_feed_level_db", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] {typeof(Zalsabex.Broker.Api.BS2BItem), typeof(double), typeof(System.Action<string>)}, null);
        return _overloads;
    }
    /// <summary>
    /// The signature looked up here takes an int for the value, unlike the feed level setter's
    /// double.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_cut_frequency()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        _overloads[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERBS2BItem).GetMethod("method_set_cut_frequency", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] {typeof(Zalsabex.Broker.Api.BS2BItem), typeof(int), typeof(System.Action<string>)}, null);
        return _overloads;
    }
    /// <summary>
    /// The preset setter takes the preset as a string.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_preset()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        _overloads[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERBS2BItem).GetMethod("method_set_preset", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] {typeof(Zalsabex.Broker.Api.BS2BItem), typeof(string), typeof(System.Action<string>)}, null);
        return _overloads;
    }
    /// <summary>
    /// Handler1 takes object while the event expects Action&lt;BS2BItem&gt;. CreateDelegate binds
    /// the two only when BS2BItem converts to object by reference. The resulting delegate is bound
    /// to this binding instance.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding _binding, object _object)
    {
        ((Zalsabex.Broker.Api.BS2BItem) _object).Changed += (System.Action<Zalsabex.Broker.Api.BS2BItem>) (object) System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.BS2BItem>), _binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof(object)}, null));
    }
    /// <summary>
    /// Removes a newly created delegate. It matches the one added by subscribe because delegate
    /// equality compares target and method, so the same binding must be passed.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding _binding, object _object)
    {
        ((Zalsabex.Broker.Api.BS2BItem) _object).Changed -= (System.Action<Zalsabex.Broker.Api.BS2BItem>) (object) System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.BS2BItem>), _binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof(object)}, null));
    }
}
