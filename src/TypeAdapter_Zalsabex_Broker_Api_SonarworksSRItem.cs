/// <summary>
/// Exposes a SonarworksSRItem to the Zendazo runtime binding. Getters pass the item's properties to
/// MakeDynamic: capability flags; current settings such as tilt, bass boost, personalized
/// correction amount, age, gender and profile; their min, max and default values; per-channel
/// response and target curves; and loading state. Setter lookups return reflection handles for
/// static methods on brooexposure_BROKERSonarworksSRItem whose first parameter is the item. These
/// include _tmp and _end variants for the three double-valued settings and a retry_load that takes
/// no value. subscribe and unsubscribe attach and detach the binding's Handler1 on the item's
/// Changed event.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_SonarworksSRItem
{
    public static Zendazo.Runtime.Value property_get_target_curve(Zendazo.Runtime.Binding _binding, object _object)
    {
        // Unlike the other getters, the target curve goes through the static helper
        // property_get_target_curve on brooexposure_BROKERSonarworksSRItem, which is passed the
        // cast item. Whatever that helper returns is what reaches the script, not a plain property
        // read.
        return _binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERSonarworksSRItem.property_get_target_curve((Zalsabex.Broker.Api.SonarworksSRItem) _object));
    }
    public static Zendazo.Runtime.Value property_get_tilt(Zendazo.Runtime.Binding _binding, object _object)
    {
        // Tilt is reported as stored. MinTilt, MaxTilt and DefaultTilt are separate getters
        // further down, and nothing here clamps Tilt to them.
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).Tilt);
    }
    public static Zendazo.Runtime.Value property_get_supports_tilt(Zendazo.Runtime.Binding _binding, object _object)
    {
        // The Supports* getters only report flags. The setter handles below are returned whatever
        // these flags say, because no lookup checks them.
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).SupportsTilt);
    }
    public static Zendazo.Runtime.Value property_get_supports_profile(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).SupportsProfile);
    }
    public static Zendazo.Runtime.Value property_get_supports_personalized_correction_amount(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).SupportsPersonalizedCorrectionAmount);
    }
    public static Zendazo.Runtime.Value property_get_supports_gender(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).SupportsGender);
    }
    public static Zendazo.Runtime.Value property_get_supports_enable_tilt(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).SupportsEnableTilt);
    }
    public static Zendazo.Runtime.Value property_get_supports_enable_personalized_correction(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).SupportsEnablePersonalizedCorrection);
    }
    public static Zendazo.Runtime.Value property_get_supports_enable_bass_boost(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).SupportsEnableBassBoost);
    }
    public static Zendazo.Runtime.Value property_get_supports_bass_boost(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).SupportsBassBoost);
    }
    public static Zendazo.Runtime.Value property_get_supports_age(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).SupportsAge);
    }
    public static Zendazo.Runtime.Value property_get_supported_profiles(Zendazo.Runtime.Binding _binding, object _object)
    {
        // SupportedProfiles goes to MakeDynamic without conversion. The profile setter below takes
        // a SonarworksSRProfile object rather than a name string.
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).SupportedProfiles);
    }
    public static Zendazo.Runtime.Value property_get_right_target_curve(Zendazo.Runtime.Binding _binding, object _object)
    {
        // The left and right channels each have a target curve and a response curve getter. These
        // four read properties directly, whereas the combined target curve above uses the helper.
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).RightTargetCurve);
    }
    public static Zendazo.Runtime.Value property_get_right_response_curve(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).RightResponseCurve);
    }
    public static Zendazo.Runtime.Value property_get_profile(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).Profile);
    }
    public static Zendazo.Runtime.Value property_get_personalized_correction_amount(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).PersonalizedCorrectionAmount);
    }
    /// <summary>
    /// The min, max and default getters for tilt, personalized correction amount, bass boost and
    /// age only expose the ranges to scripts. The setters receive raw values, and this adapter does
    /// not compare them against these bounds.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_min_tilt(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).MinTilt);
    }
    public static Zendazo.Runtime.Value property_get_min_personalized_correction_amount(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).MinPersonalizedCorrectionAmount);
    }
    public static Zendazo.Runtime.Value property_get_min_bass_boost(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).MinBassBoost);
    }
    /// <summary>
    /// Age has min and max getters but no default getter, unlike tilt, bass boost and personalized
    /// correction amount.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_min_age(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).MinAge);
    }
    public static Zendazo.Runtime.Value property_get_max_tilt(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).MaxTilt);
    }
    public static Zendazo.Runtime.Value property_get_max_personalized_correction_amount(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).MaxPersonalizedCorrectionAmount);
    }
    public static Zendazo.Runtime.Value property_get_max_bass_boost(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).MaxBassBoost);
    }
    public static Zendazo.Runtime.Value property_get_max_age(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).MaxAge);
    }
    public static Zendazo.Runtime.Value property_get_left_target_curve(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).LeftTargetCurve);
    }
    public static Zendazo.Runtime.Value property_get_left_response_curve(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).LeftResponseCurve);
    }
    /// <summary>
    /// IsLoading and LoadingFailed report the load state. method_retry_load further down takes only
    /// the item and no value.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_is_loading(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).IsLoading);
    }
    /// <summary>
    /// The script-facing name is is_load_failed, while the property read is LoadingFailed.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_is_load_failed(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).LoadingFailed);
    }
    /// <summary>
    /// Gender is returned as whatever type the property has, while its setter below takes a string.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_gender(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).Gender);
    }
    /// <summary>
    /// Tilt, personalized correction and bass boost each pair a value with an Enable* flag, and
    /// each flag has its own bool setter below.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_enable_tilt(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).EnableTilt);
    }
    public static Zendazo.Runtime.Value property_get_enable_personalized_correction(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).EnablePersonalizedCorrection);
    }
    public static Zendazo.Runtime.Value property_get_enable_bass_boost(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).EnableBassBoost);
    }
    /// <summary>
    /// Default values are only read here; no setter handle is returned for any of them.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_default_tilt(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).DefaultTilt);
    }
    public static Zendazo.Runtime.Value property_get_default_personalized_correction_amount(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).DefaultPersonalizedCorrectionAmount);
    }
    public static Zendazo.Runtime.Value property_get_default_bass_boost(Zendazo.Runtime.Binding _binding, object _object)
    {
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).DefaultBassBoost);
    }
    public static Zendazo.Runtime.Value property_get_bass_boost(Zendazo.Runtime.Binding _binding, object _object)
    {
        // BassBoost is the current value. Its bounds and default come from the MinBassBoost,
        // MaxBassBoost and DefaultBassBoost getters above.
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).BassBoost);
    }
    public static Zendazo.Runtime.Value property_get_age(Zendazo.Runtime.Binding _binding, object _object)
    {
        // Like the other getters, this casts _object first, so an object of a different type
        // throws InvalidCastException before any property is read.
        return _binding.MakeDynamic(((Zalsabex.Broker.Api.SonarworksSRItem) _object).Age);
    }
    /// <summary>
    /// The _tmp lookup takes the item and a double but no Action&lt;string&gt;, whereas the
    /// matching _end and plain setters also take the Action&lt;string&gt;. A caller choosing by
    /// name must supply the argument list that matches.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_personalized_correction_amount_tmp()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        _overloads[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERSonarworksSRItem).GetMethod("method_set_personalized_correction_amount_tmp", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] {typeof(Zalsabex.Broker.Api.SonarworksSRItem), typeof(double)}, null);
        return _overloads;
    }
    /// <summary>
    /// The _end variant has the same parameter list as method_set_personalized_correction_amount
    /// further down, so the two are told apart only by name.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_personalized_correction_amount_end()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        _overloads[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERSonarworksSRItem).GetMethod("method_set_personalized_correction_amount_end", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] {typeof(Zalsabex.Broker.Api.SonarworksSRItem), typeof(double), typeof(System.Action<string>)}, null);
        return _overloads;
    }
    /// <summary>
    /// Tilt uses the same _tmp/_end split as personalized correction amount, with a double value.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_tilt_tmp()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        _overloads[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERSonarworksSRItem).GetMethod("method_set_tilt_tmp", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] {typeof(Zalsabex.Broker.Api.SonarworksSRItem), typeof(double)}, null);
        return _overloads;
    }
    public static System.Reflection.MethodBase[] method_set_tilt_end()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        _overloads[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERSonarworksSRItem).GetMethod("method_set_tilt_end", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] {typeof(Zalsabex.Broker.Api.SonarworksSRItem), typeof(double), typeof(System.Action<string>)}, null);
        return _overloads;
    }
    /// <summary>
    /// Bass boost follows the same _tmp/_end pattern. Each lookup still returns a one-element
    /// array, since only one overload is registered.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_bass_boost_tmp()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        _overloads[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERSonarworksSRItem).GetMethod("method_set_bass_boost_tmp", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] {typeof(Zalsabex.Broker.Api.SonarworksSRItem), typeof(double)}, null);
        return _overloads;
    }
    public static System.Reflection.MethodBase[] method_set_bass_boost_end()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        _overloads[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERSonarworksSRItem).GetMethod("method_set_bass_boost_end", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] {typeof(Zalsabex.Broker.Api.SonarworksSRItem), typeof(double), typeof(System.Action<string>)}, null);
        return _overloads;
    }
    /// <summary>
    /// retry_load takes the item alone, so its handle is resolved with a single-parameter list.
    /// </summary>
    public static System.Reflection.MethodBase[] method_retry_load()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        _overloads[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERSonarworksSRItem).GetMethod("method_retry_load", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] {typeof(Zalsabex.Broker.Api.SonarworksSRItem)}, null);
        return _overloads;
    }
    /// <summary>
    /// The plain setters from here on take the item, the new value and an Action&lt;string&gt;. The
    /// value is a double for the correction amount, tilt and bass boost, a bool for the enable
    /// flags, a string for gender, an int for age and a SonarworksSRProfile for profile.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_personalized_correction_amount()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        _overloads[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERSonarworksSRItem).GetMethod("method_set_personalized_correction_amount", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] {typeof(Zalsabex.Broker.Api.SonarworksSRItem), typeof(double), typeof(System.Action<string>)}, null);
        return _overloads;
    }
    public static System.Reflection.MethodBase[] method_set_enable_personalized_correction()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        // If the static method's parameter list differs from the Type array given here, GetMethod
        // returns null and the array holds a null entry.
        _overloads[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERSonarworksSRItem).GetMethod("method_set_enable_personalized_correction", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] {typeof(Zalsabex.Broker.Api.SonarworksSRItem), typeof(bool), typeof(System.Action<string>)}, null);
        return _overloads;
    }
    public static System.Reflection.MethodBase[] method_set_bass_boost()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        _overloads[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERSonarworksSRItem).GetMethod("method_set_bass_boost", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] {typeof(Zalsabex.Broker.Api.SonarworksSRItem), typeof(double), typeof(System.Action<string>)}, null);
        return _overloads;
    }
    public static System.Reflection.MethodBase[] method_set_enable_bass_boost()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        _overloads[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERSonarworksSRItem).GetMethod("method_set_enable_bass_boost", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] {typeof(Zalsabex.Broker.Api.SonarworksSRItem), typeof(bool), typeof(System.Action<string>)}, null);
        return _overloads;
    }
    public static System.Reflection.MethodBase[] method_set_tilt()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        _overloads[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERSonarworksSRItem).GetMethod("method_set_tilt", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] {typeof(Zalsabex.Broker.Api.SonarworksSRItem), typeof(double), typeof(System.Action<string>)}, null);
        return _overloads;
    }
    public static System.Reflection.MethodBase[] method_set_enable_tilt()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        _overloads[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERSonarworksSRItem).GetMethod("method_set_enable_tilt", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] {typeof(Zalsabex.Broker.Api.SonarworksSRItem), typeof(bool), typeof(System.Action<string>)}, null);
        return _overloads;
    }
    public static System.Reflection.MethodBase[] method_set_gender()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        _overloads[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERSonarworksSRItem).GetMethod("method_set_gender", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] {typeof(Zalsabex.Broker.Api.SonarworksSRItem), typeof(string), typeof(System.Action<string>)}, null);
        return _overloads;
    }
    public static System.Reflection.MethodBase[] method_set_age()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        // Age is looked up with an int value, unlike the double used by the other numeric
        // settings.
        _overloads[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERSonarworksSRItem).GetMethod("method_set_age", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] {typeof(Zalsabex.Broker.Api.SonarworksSRItem), typeof(int), typeof(System.Action<string>)}, null);
        return _overloads;
    }
    public static System.Reflection.MethodBase[] method_set_profile()
    {
        System.Reflection.MethodBase[] _overloads = new System.Reflection.MethodBase[1];
        // The profile setter is resolved with a SonarworksSRProfile parameter, so it needs the
        // profile object, not its Name.
        _overloads[0] = typeof(Zalsabex.Client.Models.brooexposure_BROKERSonarworksSRItem).GetMethod("method_set_profile", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new System.Type[] {typeof(Zalsabex.Broker.Api.SonarworksSRItem), typeof(Zalsabex.Broker.Api.SonarworksSRProfile), typeof(System.Action<string>)}, null);
        return _overloads;
    }
    /// <summary>
    /// The event type is Action&lt;SonarworksSRItem&gt; while Handler1 takes object. CreateDelegate
    /// binds them only if SonarworksSRItem converts to object by reference. The delegate's target
    /// is the binding, so Handler1 runs on that instance.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding _binding, object _object)
    {
        ((Zalsabex.Broker.Api.SonarworksSRItem) _object).Changed += (System.Action<Zalsabex.Broker.Api.SonarworksSRItem>) (object) System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.SonarworksSRItem>), _binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof(object)}, null));
    }
    /// <summary>
    /// A fresh delegate with the same target and method compares equal to the subscribed one, so
    /// passing the same binding removes it. A different binding leaves the first handler attached.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding _binding, object _object)
    {
        ((Zalsabex.Broker.Api.SonarworksSRItem) _object).Changed -= (System.Action<Zalsabex.Broker.Api.SonarworksSRItem>) (object) System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.SonarworksSRItem>), _binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof(object)}, null));
    }
}
