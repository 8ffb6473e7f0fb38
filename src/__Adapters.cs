/*
 * Lets a scripting runtime read and write properties of three broker API types, radio browse
 * criteria, radio categories and channel data, through static getter and setter pairs. Each getter
 * casts the untyped target to its concrete type, reads one property and wraps the result with the
 * binding's MakeDynamic. Each setter first asks the binding to coerce the incoming script Value to
 * the property's CLR type, then casts and assigns it. Method names follow property_get_ or
 * property_set_ plus a snake_case form of the property name.
 */
using Zendazo.Runtime;
using Zalsabex.Broker.Api;

/// <summary>
/// Adapter for RadioBrowseCriteria, with a getter and a setter for each of its nine properties plus
/// a method_copy lookup.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_RadioBrowseCriteria {
    /// <summary>
    /// Every accessor casts target directly, so a target of any other type throws
    /// InvalidCastException before the property is touched.
    /// </summary>
    public static Value property_get_require_languages(Binding instance, object target) {
        return instance.MakeDynamic(((RadioBrowseCriteria) target).RequireLanguages);
    }

    public static Value property_get_require_is_explicit(Binding instance, object target) {
        return instance.MakeDynamic(((RadioBrowseCriteria) target).RequireIsExplicit);
    }

    public static Value property_get_require_has_advertising(Binding instance, object target) {
        return instance.MakeDynamic(((RadioBrowseCriteria) target).RequireHasAdvertising);
    }

    public static Value property_get_ordering(Binding instance, object target) {
        return instance.MakeDynamic(((RadioBrowseCriteria) target).Ordering);
    }

    public static Value property_get_max_distance(Binding instance, object target) {
        return instance.MakeDynamic(((RadioBrowseCriteria) target).MaxDistance);
    }

    public static Value property_get_genre(Binding instance, object target) {
        return instance.MakeDynamic(((RadioBrowseCriteria) target).Genre);
    }

    public static Value property_get_exclude_is_explicit(Binding instance, object target) {
        return instance.MakeDynamic(((RadioBrowseCriteria) target).ExcludeIsExplicit);
    }

    public static Value property_get_exclude_has_advertising(Binding instance, object target) {
        return instance.MakeDynamic(((RadioBrowseCriteria) target).ExcludeHasAdvertising);
    }

    public static Value property_get_category(Binding instance, object target) {
        return instance.MakeDynamic(((RadioBrowseCriteria) target).Category);
    }

    /// <summary>
    /// The coerced object is cast to IList&lt;string&gt;, so the binding must produce something
    /// implementing that interface; a null result assigns null to the property.
    /// </summary>
    public static void property_set_require_languages(Binding instance, object target, Value value) {
        ((RadioBrowseCriteria) target).RequireLanguages = (global::System.Collections.Generic.IList<string>) instance.CoerceValue(value, typeof(global::System.Collections.Generic.IList<string>));
    }

    /// <summary>
    /// Casting the coerced object to bool unboxes it, so if CoerceValue returns null this line
    /// throws NullReferenceException instead of assigning false. The other bool setters below share
    /// this rule.
    /// </summary>
    public static void property_set_require_is_explicit(Binding instance, object target, Value value) {
        ((RadioBrowseCriteria) target).RequireIsExplicit = (bool) instance.CoerceValue(value, typeof(bool));
    }

    public static void property_set_require_has_advertising(Binding instance, object target, Value value) {
        ((RadioBrowseCriteria) target).RequireHasAdvertising = (bool) instance.CoerceValue(value, typeof(bool));
    }

    public static void property_set_ordering(Binding instance, object target, Value value) {
        ((RadioBrowseCriteria) target).Ordering = (RadioBrowseOrdering) instance.CoerceValue(value, typeof(RadioBrowseOrdering));
    }

    /// <summary>
    /// Unlike the bool setters, a null coercion result is allowed here: casting null to int? gives
    /// an empty nullable, so MaxDistance is cleared rather than failing.
    /// </summary>
    public static void property_set_max_distance(Binding instance, object target, Value value) {
        ((RadioBrowseCriteria) target).MaxDistance = (global::System.Nullable<int>) instance.CoerceValue(value, typeof(global::System.Nullable<int>));
    }

    public static void property_set_genre(Binding instance, object target, Value value) {
        ((RadioBrowseCriteria) target).Genre = (string) instance.CoerceValue(value, typeof(string));
    }

    public static void property_set_exclude_is_explicit(Binding instance, object target, Value value) {
        ((RadioBrowseCriteria) target).ExcludeIsExplicit = (bool) instance.CoerceValue(value, typeof(bool));
    }

    public static void property_set_exclude_has_advertising(Binding instance, object target, Value value) {
        ((RadioBrowseCriteria) target).ExcludeHasAdvertising = (bool) instance.CoerceValue(value, typeof(bool));
    }

    /// <summary>
    /// The target type passed to CoerceValue matches the cast, so any Value the binding can turn
    /// into a RadioCategory is accepted, including a RadioCategory already wrapped for scripts.
    /// </summary>
    public static void property_set_category(Binding instance, object target, Value value) {
        ((RadioBrowseCriteria) target).Category = (RadioCategory) instance.CoerceValue(value, typeof(RadioCategory));
    }

    /// <summary>
    /// Returns a one-element array holding the static method_copy from the
    /// brooexposure_BROKERRadioBrowseCriteria model class, matched on both public and non-public
    /// visibility.
    /// </summary>
    public static global::System.Reflection.MethodBase[] method_copy() {
        // The parameter list passed to GetMethod requires exactly one RadioBrowseCriteria
        // parameter; if no static method with that name and signature exists, GetMethod returns
        // null and the array's single entry is null.
        return new global::System.Reflection.MethodBase[] {
            typeof(global::Zalsabex.Client.Models.brooexposure_BROKERRadioBrowseCriteria).GetMethod("method_copy", global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Static, null, new global::System.Type[] { typeof(RadioBrowseCriteria) }, null)
        };
    }
}

/// <summary>
/// Adapter for RadioCategory that has getters only, so through this class scripts can read Name,
/// Image, Description and CategoryId but cannot assign them.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_RadioCategory {
    public static Value property_get_name(Binding instance, object target) {
        return instance.MakeDynamic(((RadioCategory) target).Name);
    }

    public static Value property_get_image(Binding instance, object target) {
        return instance.MakeDynamic(((RadioCategory) target).Image);
    }

    public static Value property_get_description(Binding instance, object target) {
        return instance.MakeDynamic(((RadioCategory) target).Description);
    }

    public static Value property_get_category_id(Binding instance, object target) {
        return instance.MakeDynamic(((RadioCategory) target).CategoryId);
    }

}

/// <summary>
/// Adapter for ChannelData; all properties except languages map straight onto same-named
/// ChannelData properties.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_ChannelData {
    /// <summary>
    /// Languages is not read from ChannelData directly but through a static helper on
    /// brooexposure_ChannelData, and whatever that helper returns is what the script sees.
    /// </summary>
    public static Value property_get_languages(Binding instance, object target) {
        return instance.MakeDynamic(global::Zalsabex.Client.Models.brooexposure_ChannelData.property_get_languages((ChannelData) target));
    }

    public static Value property_get_website(Binding instance, object target) {
        return instance.MakeDynamic(((ChannelData) target).Website);
    }

    public static Value property_get_source_ids(Binding instance, object target) {
        return instance.MakeDynamic(((ChannelData) target).SourceIds);
    }

    public static Value property_get_name(Binding instance, object target) {
        return instance.MakeDynamic(((ChannelData) target).Name);
    }

    public static Value property_get_media_urls(Binding instance, object target) {
        return instance.MakeDynamic(((ChannelData) target).MediaUrls);
    }

    public static Value property_get_location(Binding instance, object target) {
        return instance.MakeDynamic(((ChannelData) target).Location);
    }

    public static Value property_get_image(Binding instance, object target) {
        return instance.MakeDynamic(((ChannelData) target).Image);
    }

    public static Value property_get_frequency(Binding instance, object target) {
        return instance.MakeDynamic(((ChannelData) target).Frequency);
    }

    public static Value property_get_description(Binding instance, object target) {
        return instance.MakeDynamic(((ChannelData) target).Description);
    }

    public static Value property_get_band(Binding instance, object target) {
        return instance.MakeDynamic(((ChannelData) target).Band);
    }

    /// <summary>
    /// The script value is coerced to a single string, not a list, and handed to the
    /// brooexposure_ChannelData helper, which decides how it is stored on the channel.
    /// </summary>
    public static void property_set_languages(Binding instance, object target, Value value) {
        global::Zalsabex.Client.Models.brooexposure_ChannelData.property_set_languages((ChannelData) target, (string) instance.CoerceValue(value, typeof(string)));
    }

    /// <summary>
    /// Website, Name, Location, Frequency, Description and Band are all plain string setters; a
    /// null coercion result is assigned as null.
    /// </summary>
    public static void property_set_website(Binding instance, object target, Value value) {
        ((ChannelData) target).Website = (string) instance.CoerceValue(value, typeof(string));
    }

    /// <summary>
    /// SourceIds must coerce to IList&lt;Sooid&gt;, so each script element has to be convertible to
    /// a Sooid.
    /// </summary>
    public static void property_set_source_ids(Binding instance, object target, Value value) {
        ((ChannelData) target).SourceIds = (global::System.Collections.Generic.IList<global::System.Sooid>) instance.CoerceValue(value, typeof(global::System.Collections.Generic.IList<global::System.Sooid>));
    }

    public static void property_set_name(Binding instance, object target, Value value) {
        ((ChannelData) target).Name = (string) instance.CoerceValue(value, typeof(string));
    }

    /// <summary>
    /// MediaUrls uses the same IList&lt;string&gt; coercion as RequireLanguages on the criteria
    /// type, so the binding must supply a list-compatible object.
    /// </summary>
    public static void property_set_media_urls(Binding instance, object target, Value value) {
        ((ChannelData) target).MediaUrls = (global::System.Collections.Generic.IList<string>) instance.CoerceValue(value, typeof(global::System.Collections.Generic.IList<string>));
    }

    public static void property_set_location(Binding instance, object target, Value value) {
        ((ChannelData) target).Location = (string) instance.CoerceValue(value, typeof(string));
    }

    /// <summary>
    /// Image is coerced to the Image type from the broker API namespace imported above, the same
    /// type whose value the matching getter hands to scripts.
    /// </summary>
    public static void property_set_image(Binding instance, object target, Value value) {
        ((ChannelData) target).Image = (Image) instance.CoerceValue(value, typeof(Image));
    }

    public static void property_set_frequency(Binding instance, object target, Value value) {
        ((ChannelData) target).Frequency = (string) instance.CoerceValue(value, typeof(string));
    }

    public static void property_set_description(Binding instance, object target, Value value) {
        ((ChannelData) target).Description = (string) instance.CoerceValue(value, typeof(string));
    }

    /// <summary>
    /// Last setter in the ChannelData adapter; like the others it performs no validation of its own
    /// and relies entirely on CoerceValue to reject values that cannot become a string.
    /// </summary>
    public static void property_set_band(Binding instance, object target, Value value) {
        ((ChannelData) target).Band = (string) instance.CoerceValue(value, typeof(string));
    }

}
