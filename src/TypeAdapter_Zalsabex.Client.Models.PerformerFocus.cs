/*
 * Exposes a PerformerFocus model to the Zendazo script runtime through three kinds of static
 * entries. Property getters read a model property and wrap it with Binding.MakeDynamic. Property
 * setters pass the script Value through Binding.CoerceValue with the property's declared type and
 * cast the result. Method entries return MethodBase arrays found by reflection. Getters and
 * setters receive the model as an untyped object and cast it on each call, so the adapter holds no
 * state and always works on the live model. Method entries invoke nothing themselves, and each
 * method_get_ entry and its constmethod_get_ twin look up the same constmethod_ member.
 */
using System;
using Zendazo.Runtime;

/// <summary>
/// Binds PerformerFocus to the script runtime. Getters wrap model properties with MakeDynamic,
/// setters coerce script values to the model's types, and method entries resolve model methods by
/// reflection so the runtime can call them. Every entry casts the object argument to
/// PerformerFocus, so passing any other type throws InvalidCastException.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_PerformerFocus
{
    /// <summary>
    /// Counts, exportability flags, bans, performer types, album count, has_genres and the active
    /// and alive years have getters only. Scripts can read them but never assign them through this
    /// adapter.
    /// </summary>
    public static Value property_get_jump_type(Binding binding, object value)
    {
        // MakeDynamic wraps whatever the property returns. The adapter does no conversion on the
        // way out.
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_jump_type);
    }

    /// <summary>
    /// Returns the country criteria mode as the model holds it. The matching setter further down
    /// coerces script input back to CriteriaMode, so reads go out through MakeDynamic and writes
    /// come in through CoerceValue.
    /// </summary>
    public static Value property_get_country_mode(Binding binding, object value)
    {
        // The cast and the property read run on every call and nothing is cached here, so a change
        // made by a setter or by a resolved model method shows on the next read. A null value
        // argument fails with NullReferenceException at the property access.
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_country_mode);
    }

    /// <summary>
    /// Death place mode has a paired setter below. Birth place, period and genre modes follow the
    /// same read and write pattern.
    /// </summary>
    public static Value property_get_death_place_mode(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_death_place_mode);
    }

    /// <summary>
    /// Birth place mode is a separate property from death place mode, with its own setter, so the
    /// two can hold different CriteriaMode values.
    /// </summary>
    public static Value property_get_birth_place_mode(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_birth_place_mode);
    }

    /// <summary>
    /// Period mode, like the other criteria modes, is a CriteriaMode read straight off the model
    /// with no conversion in the adapter.
    /// </summary>
    public static Value property_get_period_mode(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_period_mode);
    }

    /// <summary>
    /// Modes are exposed only for country, death place, birth place, period and genre. Tags, genre
    /// objects and locations have counts and methods here but no mode entry.
    /// </summary>
    public static Value property_get_genre_mode(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_genre_mode);
    }

    /// <summary>
    /// Period, place, tag, genre and location counts are exposed read-only. Scripts change them
    /// only through the add, remove and clear methods below.
    /// </summary>
    public static Value property_get_period_count(Binding binding, object value)
    {
        // The count is read from the model at call time. For example, if the count is 0 and a
        // script then calls the period add entry once, this getter reports whatever the model's
        // property holds afterwards. The adapter neither tracks nor adjusts the number.
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_period_count);
    }

    public static Value property_get_death_place_count(Binding binding, object value)
    {
        // Death place count pairs with the death place add, remove, get and clear entries further
        // down, all of which except clear take a single string.
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_death_place_count);
    }

    public static Value property_get_birth_place_count(Binding binding, object value)
    {
        // Birth place count pairs with the string-keyed birth place entries, which are separate
        // from the death place ones.
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_birth_place_count);
    }

    public static Value property_get_country_count(Binding binding, object value)
    {
        // Country count pairs with the string-keyed country entries. Their clear entry is spelled
        // method_clear_countries, in the plural.
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_country_count);
    }

    public static Value property_get_composer_tag_count(Binding binding, object value)
    {
        // Composer tag count pairs with entries keyed on TagLite rather than on string.
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_composer_tag_count);
    }

    public static Value property_get_performer_tag_count(Binding binding, object value)
    {
        // Performer tag count is kept apart from composer tag count. Each has its own
        // TagLite-keyed add, remove, get and clear entries.
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_performer_tag_count);
    }

    public static Value property_get_genreobject_count(Binding binding, object value)
    {
        // Counts the GenreLite-based genre objects, which are tracked apart from the string genres
        // counted by property_get_genre_count.
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_genreobject_count);
    }

    public static Value property_get_genre_count(Binding binding, object value)
    {
        // Counts the string genres. property_get_has_genres reads a separate model property, and
        // this adapter does not derive one from the other.
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_genre_count);
    }

    public static Value property_get_location_count(Binding binding, object value)
    {
        // Location count pairs with the entries keyed on the Location type.
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_location_count);
    }

    /// <summary>
    /// Returns an AlbumDatePreference rather than a CriteriaMode, which is the same type its setter
    /// coerces to.
    /// </summary>
    public static Value property_get_date_order_mode(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_date_order_mode);
    }

    /// <summary>
    /// Composer last-name ordering and performer last-name ordering are two independent bool
    /// properties, each with its own setter.
    /// </summary>
    public static Value property_get_order_composers_by_last_name(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_order_composers_by_last_name);
    }

    /// <summary>
    /// Read as a bool from the model. The setter below unboxes a coerced bool into the same
    /// property.
    /// </summary>
    public static Value property_get_order_by_last_name(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_order_by_last_name);
    }

    /// <summary>
    /// Direction and order are separate properties. Direction is an OrderingDirection and order is
    /// a PerformerOrdering, and each is read and written on its own.
    /// </summary>
    public static Value property_get_direction(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_direction);
    }

    /// <summary>
    /// Returns the PerformerOrdering value that the order setter writes.
    /// </summary>
    public static Value property_get_order(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_order);
    }

    /// <summary>
    /// The filter string goes to MakeDynamic exactly as the model holds it, with no trimming or
    /// defaulting in the adapter.
    /// </summary>
    public static Value property_get_text_filter(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_text_filter);
    }

    /// <summary>
    /// The adapter passes the model's performer types straight to MakeDynamic. No add, remove or
    /// clear entries exist for them here.
    /// </summary>
    public static Value property_get_performer_types(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_performer_types);
    }

    /// <summary>
    /// Bans are read the same way as performer types and likewise have no setter or method entries
    /// in this adapter.
    /// </summary>
    public static Value property_get_bans(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_bans);
    }

    /// <summary>
    /// Composer exportability and general exportability are two separate flags, each read directly
    /// from the model.
    /// </summary>
    public static Value property_get_is_composer_exportable(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_is_composer_exportable);
    }

    /// <summary>
    /// General exportability flag. No entry in this adapter writes it.
    /// </summary>
    public static Value property_get_is_exportable(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_is_exportable);
    }

    /// <summary>
    /// Album count is read-only and has no add, remove or clear entries in this adapter.
    /// </summary>
    public static Value property_get_album_count(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_album_count);
    }

    /// <summary>
    /// The has_genres flag is read as its own property, not computed here from the genre or genre
    /// object counts.
    /// </summary>
    public static Value property_get_has_genres(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_has_genres);
    }

    /// <summary>
    /// Unlike the read-only flags above it, classical can be read here and written through
    /// property_set_classical.
    /// </summary>
    public static Value property_get_classical(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_classical);
    }

    /// <summary>
    /// Favorites can be read here and written through property_set_favorites, which unboxes a
    /// coerced bool.
    /// </summary>
    public static Value property_get_favorites(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_favorites);
    }

    /// <summary>
    /// Active year is read-only, with no setter in this adapter.
    /// </summary>
    public static Value property_get_active_year(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_active_year);
    }

    /// <summary>
    /// Alive year is read the same way as active year and likewise has no setter.
    /// </summary>
    public static Value property_get_alive_year(Binding binding, object value)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.PerformerFocus)value).property_alive_year);
    }

    /// <summary>
    /// The value is coerced to CriteriaMode before the enum cast. If CoerceValue returns an object
    /// of another type, the unboxing cast throws InvalidCastException.
    /// </summary>
    public static void property_set_country_mode(Binding binding, object value, Value propertyValue)
    {
        ((Zalsabex.Client.Models.PerformerFocus)value).property_country_mode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(propertyValue, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }

    /// <summary>
    /// C# evaluates the instance expression of a property assignment before the right-hand side. So
    /// the cast of value runs first, and a target of the wrong type throws InvalidCastException
    /// before CoerceValue is ever called.
    /// </summary>
    public static void property_set_death_place_mode(Binding binding, object value, Value propertyValue)
    {
        ((Zalsabex.Client.Models.PerformerFocus)value).property_death_place_mode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(propertyValue, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }

    /// <summary>
    /// Same CriteriaMode coercion as the death place setter. The two place modes are set
    /// independently.
    /// </summary>
    public static void property_set_birth_place_mode(Binding binding, object value, Value propertyValue)
    {
        ((Zalsabex.Client.Models.PerformerFocus)value).property_birth_place_mode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(propertyValue, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }

    /// <summary>
    /// Example: a script value that CoerceValue returns as a boxed CriteriaMode is unboxed and
    /// stored. If CoerceValue returns null, the unboxing throws NullReferenceException and the
    /// model's setter is never reached.
    /// </summary>
    public static void property_set_period_mode(Binding binding, object value, Value propertyValue)
    {
        ((Zalsabex.Client.Models.PerformerFocus)value).property_period_mode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(propertyValue, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }

    /// <summary>
    /// Genre mode setter, with the same coercion and failure behaviour as the other four mode
    /// setters.
    /// </summary>
    public static void property_set_genre_mode(Binding binding, object value, Value propertyValue)
    {
        ((Zalsabex.Client.Models.PerformerFocus)value).property_genre_mode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(propertyValue, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }

    /// <summary>
    /// The date order mode is stored as AlbumDatePreference, not CriteriaMode, so it has to be
    /// coerced to that type.
    /// </summary>
    public static void property_set_date_order_mode(Binding binding, object value, Value propertyValue)
    {
        ((Zalsabex.Client.Models.PerformerFocus)value).property_date_order_mode = (Zalsabex.Broker.Api.AlbumDatePreference)binding.CoerceValue(propertyValue, typeof(Zalsabex.Broker.Api.AlbumDatePreference));
    }

    /// <summary>
    /// The result is unboxed to bool, so a null from CoerceValue would throw NullReferenceException
    /// instead of defaulting to false.
    /// </summary>
    public static void property_set_order_composers_by_last_name(Binding binding, object value, Value propertyValue)
    {
        ((Zalsabex.Client.Models.PerformerFocus)value).property_order_composers_by_last_name = (bool)binding.CoerceValue(propertyValue, typeof(bool));
    }

    /// <summary>
    /// Performer last-name ordering. It is independent of the composer flag set just above.
    /// </summary>
    public static void property_set_order_by_last_name(Binding binding, object value, Value propertyValue)
    {
        ((Zalsabex.Client.Models.PerformerFocus)value).property_order_by_last_name = (bool)binding.CoerceValue(propertyValue, typeof(bool));
    }

    /// <summary>
    /// The direction is coerced to OrderingDirection. The separate order field below uses
    /// PerformerOrdering.
    /// </summary>
    public static void property_set_direction(Binding binding, object value, Value propertyValue)
    {
        ((Zalsabex.Client.Models.PerformerFocus)value).property_direction = (Zalsabex.Broker.Api.OrderingDirection)binding.CoerceValue(propertyValue, typeof(Zalsabex.Broker.Api.OrderingDirection));
    }

    /// <summary>
    /// Order is coerced to PerformerOrdering, a different enum from the OrderingDirection used by
    /// the direction setter, so the two take separately typed input.
    /// </summary>
    public static void property_set_order(Binding binding, object value, Value propertyValue)
    {
        ((Zalsabex.Client.Models.PerformerFocus)value).property_order = (Zalsabex.Broker.Api.PerformerOrdering)binding.CoerceValue(propertyValue, typeof(Zalsabex.Broker.Api.PerformerOrdering));
    }

    /// <summary>
    /// A string cast passes null through, so the text filter can be set to null, unlike the bool
    /// and enum setters.
    /// </summary>
    public static void property_set_text_filter(Binding binding, object value, Value propertyValue)
    {
        ((Zalsabex.Client.Models.PerformerFocus)value).property_text_filter = (string)binding.CoerceValue(propertyValue, typeof(string));
    }

    /// <summary>
    /// The classical flag is unboxed from a bool. Null coerced input throws here.
    /// </summary>
    public static void property_set_classical(Binding binding, object value, Value propertyValue)
    {
        ((Zalsabex.Client.Models.PerformerFocus)value).property_classical = (bool)binding.CoerceValue(propertyValue, typeof(bool));
    }

    /// <summary>
    /// Uses the same bool coercion as classical. A null coerced value throws during unboxing,
    /// before the model's property is assigned.
    /// </summary>
    public static void property_set_favorites(Binding binding, object value, Value propertyValue)
    {
        ((Zalsabex.Client.Models.PerformerFocus)value).property_favorites = (bool)binding.CoerceValue(propertyValue, typeof(bool));
    }

    /// <summary>
    /// Each method lookup returns a one-element array of MethodBase, one entry per overload exposed
    /// under this name. The exact Type[] picks a single overload, so if the model's parameter type
    /// changes (say from string to another type), GetMethod returns null and the array's only slot
    /// holds null rather than throwing here.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_period()
    {
        // A new array is allocated on every call, so nothing is cached between lookups and the
        // reflection search runs again each time.
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        // The flags include NonPublic, so a non-public model method with this name and signature
        // is still bound. Instance is set and Static is not, so a static method is never matched.
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_remove_period", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        // Returned whether or not the lookup succeeded, so the caller always gets an array of
        // length 1.
        return ms;
    }

    /// <summary>
    /// Death place removal is keyed on a string, the same type used by the death place add and get
    /// entries.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_death_place()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        // Only instance members are searched, so invoking the resolved method needs a
        // PerformerFocus target.
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_remove_death_place", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        return ms;
    }

    /// <summary>
    /// Birth place removal, keyed on string like its add and get entries.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_birth_place()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_remove_birth_place", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        return ms;
    }

    /// <summary>
    /// Country removal takes a string. Lookups by name string are not checked at compile time, so
    /// this literal must match the model member's spelling exactly.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_country()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_remove_country", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        return ms;
    }

    /// <summary>
    /// Composer tag removal. The tag must be supplied as a TagLite.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_composer_tag()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        // Composer and performer tag removal match on TagLite. Period, place, country and genre
        // removal match on string.
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_remove_composer_tag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.TagLite)}, null);
        return ms;
    }

    /// <summary>
    /// Mirrors composer tag removal but resolves the separate performer tag member.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_performer_tag()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_remove_performer_tag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.TagLite)}, null);
        return ms;
    }

    /// <summary>
    /// Keyed on GenreLite. The matching add, get and clear entries for genre objects make up the
    /// same set.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_genreobject()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        // Genre object removal takes GenreLite, which is separate from the string-based
        // method_remove_genre.
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_remove_genreobject", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.GenreLite)}, null);
        return ms;
    }

    /// <summary>
    /// String genre removal. It pairs with method_add_genre, method_get_genre and
    /// method_clear_genres.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_genre()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_remove_genre", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        return ms;
    }

    /// <summary>
    /// Location removal, keyed on the Location type.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_location()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        // Location add, remove and get all key on the Location type. Keep the three in step if
        // that type changes.
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_remove_location", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.Location)}, null);
        return ms;
    }

    /// <summary>
    /// Example: a script call that adds one period resolves through this lookup to the model's
    /// instance method named method_add_period that takes a single string.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_period()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        // Add lookups mirror the remove lookups with the same parameter types, so a signature
        // change on the model has to be made on both sides.
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_add_period", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        return ms;
    }

    /// <summary>
    /// Death place add, resolved with the same flags and string parameter as its removal entry.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_death_place()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_add_death_place", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        return ms;
    }

    /// <summary>
    /// Birth place add, with a single string parameter.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_birth_place()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_add_birth_place", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        return ms;
    }

    /// <summary>
    /// Country add, with a single string parameter.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_country()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_add_country", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        return ms;
    }

    /// <summary>
    /// Composer tag add, with a TagLite parameter.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_composer_tag()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_add_composer_tag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.TagLite)}, null);
        return ms;
    }

    /// <summary>
    /// Performer tag add, with a TagLite parameter, resolving a separate member from the composer
    /// tag add.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_performer_tag()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_add_performer_tag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.TagLite)}, null);
        return ms;
    }

    /// <summary>
    /// Genre object add, with a GenreLite parameter.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_genreobject()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_add_genreobject", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.GenreLite)}, null);
        return ms;
    }

    /// <summary>
    /// String genre add. It is a separate model member from the GenreLite add above.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_genre()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_add_genre", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        return ms;
    }

    /// <summary>
    /// Location add, with a Location parameter.
    /// </summary>
    public static System.Reflection.MethodBase[] method_add_location()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_add_location", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.Location)}, null);
        return ms;
    }

    /// <summary>
    /// Both method_get_period and constmethod_get_period resolve the same member,
    /// "constmethod_get_period", so either script-side name reaches the one model method. Renaming
    /// the model member means changing both lookups.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_period()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("constmethod_get_period", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        return ms;
    }

    /// <summary>
    /// Same name, flags and parameter types as method_get_period, so both entries end at the one
    /// constmethod_get_period member.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_get_period()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("constmethod_get_period", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        return ms;
    }

    /// <summary>
    /// Resolves the "constmethod_" member, not a "method_" one, so this and
    /// constmethod_get_death_place return the same MethodInfo.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_death_place()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("constmethod_get_death_place", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        return ms;
    }

    /// <summary>
    /// Twin of method_get_death_place, with identical name, flags and parameter types.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_get_death_place()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("constmethod_get_death_place", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        return ms;
    }

    /// <summary>
    /// Like the other getters, this looks up "constmethod_get_birth_place" and matches its sibling
    /// below exactly.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_birth_place()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("constmethod_get_birth_place", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        return ms;
    }

    /// <summary>
    /// Twin of method_get_birth_place, resolving the same string-keyed member.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_get_birth_place()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("constmethod_get_birth_place", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        return ms;
    }

    /// <summary>
    /// Looks up "constmethod_get_country" with a single string parameter, the same target as
    /// constmethod_get_country.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_country()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("constmethod_get_country", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        return ms;
    }

    /// <summary>
    /// Twin of method_get_country, resolving the same string-keyed member.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_get_country()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("constmethod_get_country", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        return ms;
    }

    /// <summary>
    /// The composer tag getter is matched on TagLite, not string, so a lookup by text would find
    /// nothing.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_composer_tag()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("constmethod_get_composer_tag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.TagLite)}, null);
        return ms;
    }

    /// <summary>
    /// Constmethod twin of method_get_composer_tag. Both require TagLite.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_get_composer_tag()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("constmethod_get_composer_tag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.TagLite)}, null);
        return ms;
    }

    /// <summary>
    /// Resolves constmethod_get_performer_tag with a TagLite parameter, the same member its
    /// constmethod_ twin resolves.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_performer_tag()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("constmethod_get_performer_tag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.TagLite)}, null);
        return ms;
    }

    /// <summary>
    /// Twin of method_get_performer_tag.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_get_performer_tag()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("constmethod_get_performer_tag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.TagLite)}, null);
        return ms;
    }

    /// <summary>
    /// The genre object getter takes GenreLite, while method_get_genre below takes a string. The
    /// two are separate overload families on the model.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_genreobject()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("constmethod_get_genreobject", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.GenreLite)}, null);
        return ms;
    }

    /// <summary>
    /// Twin of method_get_genreobject, keyed on GenreLite.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_get_genreobject()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("constmethod_get_genreobject", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.GenreLite)}, null);
        return ms;
    }

    /// <summary>
    /// String genre getter. It resolves constmethod_get_genre with a string, separately from the
    /// GenreLite getter above.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_genre()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("constmethod_get_genre", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        return ms;
    }

    /// <summary>
    /// Twin of method_get_genre.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_get_genre()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("constmethod_get_genre", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(string)}, null);
        return ms;
    }

    /// <summary>
    /// Location lookups match on the Location type. Both this name and the constmethod_ name reach
    /// the same member.
    /// </summary>
    public static System.Reflection.MethodBase[] method_get_location()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("constmethod_get_location", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.Location)}, null);
        return ms;
    }

    /// <summary>
    /// Twin of method_get_location, keyed on Location.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_get_location()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("constmethod_get_location", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Zalsabex.Broker.Api.Location)}, null);
        return ms;
    }

    /// <summary>
    /// An empty Type[] selects only the parameterless overload. A clear overload that takes
    /// arguments would not be matched.
    /// </summary>
    public static System.Reflection.MethodBase[] method_clear_periods()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_clear_periods", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {}, null);
        return ms;
    }

    /// <summary>
    /// The clear entries use plural names, while the add, remove and get entries use singular ones,
    /// so each string must match the model's spelling exactly.
    /// </summary>
    public static System.Reflection.MethodBase[] method_clear_death_places()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_clear_death_places", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {}, null);
        return ms;
    }

    /// <summary>
    /// Clears birth places. The lookup takes no parameter types.
    /// </summary>
    public static System.Reflection.MethodBase[] method_clear_birth_places()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_clear_birth_places", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {}, null);
        return ms;
    }

    /// <summary>
    /// Clears countries. The lookup takes no parameter types.
    /// </summary>
    public static System.Reflection.MethodBase[] method_clear_countries()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_clear_countries", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {}, null);
        return ms;
    }

    /// <summary>
    /// Clears composer tags only. Performer tags have their own clear entry below.
    /// </summary>
    public static System.Reflection.MethodBase[] method_clear_composer_tags()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_clear_composer_tags", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {}, null);
        return ms;
    }

    /// <summary>
    /// Clears performer tags only, leaving composer tags untouched as far as this lookup goes.
    /// </summary>
    public static System.Reflection.MethodBase[] method_clear_performer_tags()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_clear_performer_tags", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {}, null);
        return ms;
    }

    /// <summary>
    /// Clears GenreLite genre objects, resolving a different member from method_clear_genres.
    /// </summary>
    public static System.Reflection.MethodBase[] method_clear_genreobjects()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_clear_genreobjects", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {}, null);
        return ms;
    }

    /// <summary>
    /// Clears string genres, resolving a different member from method_clear_genreobjects.
    /// </summary>
    public static System.Reflection.MethodBase[] method_clear_genres()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_clear_genres", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {}, null);
        return ms;
    }

    /// <summary>
    /// Clears locations. The lookup takes no parameter types.
    /// </summary>
    public static System.Reflection.MethodBase[] method_clear_locations()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_clear_locations", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {}, null);
        return ms;
    }

    /// <summary>
    /// Matches only an overload whose single parameter is exactly Action&lt;ZendazoMap&gt;. A delegate
    /// of any other type, even one with the same shape, is not found.
    /// </summary>
    public static System.Reflection.MethodBase[] method_save_for_bookmark()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        // Whoever calls the resolved method has to supply an Action of ZendazoMap. What the model
        // passes to that callback is up to the model.
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_save_for_bookmark", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {typeof(Action<ZendazoMap>)}, null);
        return ms;
    }

    /// <summary>
    /// Clone is matched with no parameters. Whether it copies deeply or shallowly is decided by the
    /// model, not here.
    /// </summary>
    public static System.Reflection.MethodBase[] method_clone()
    {
        System.Reflection.MethodBase[] ms = new System.Reflection.MethodBase[1];
        // Resolved the same way as the clear entries, with an empty Type[]. What the resolved
        // method returns depends on the model.
        ms[0] = typeof(Zalsabex.Client.Models.PerformerFocus).GetMethod("method_clone", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] {}, null);
        return ms;
    }
}
