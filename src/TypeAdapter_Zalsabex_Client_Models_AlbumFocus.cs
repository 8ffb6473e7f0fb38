/*
 * Lets the Zendazo script runtime read, write and call members of an AlbumFocus model through
 * static entry points that keep no fields of their own. Each getter casts the untyped instance to
 * AlbumFocus, reads one property_* member and returns it wrapped by Binding.MakeDynamic. Each
 * setter casts the instance, passes the incoming Value through Binding.CoerceValue with the
 * property's declared type, casts that result and assigns it. The method lookups take no
 * arguments, search AlbumFocus by reflection for one member by name and parameter types, and
 * return it in a new one-element MethodBase array for the caller to invoke. Nothing is stored
 * between calls, so the entry points can run in any order, and each depends only on its own
 * arguments.
 */
using System;

/// <summary>
/// Static adapter that exposes AlbumFocus to the Broo runtime. Every accessor takes the target as a
/// plain object and casts it to AlbumFocus. Passing any other type throws InvalidCastException
/// before the model is touched. A null instance gets past the cast and then fails on the member
/// access with NullReferenceException.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AlbumFocus
{
    /// <summary>
    /// Read-only from the runtime side. No property_set_jump_type exists in this adapter, so script
    /// writes to jump_type have no path through here.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_jump_type(Zendazo.Runtime.Binding binding, object instance)
    {
        // The getters return whatever the model property yields, wrapped by MakeDynamic. No copy
        // or conversion happens in this adapter, so any further conversion depends on MakeDynamic.
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_jump_type);
    }

    /// <summary>
    /// production_mode, composer_mode, performer_mode, genre_mode and label_mode can each be read
    /// here, and each also has a setter further down that coerces to CriteriaMode. jump_type above
    /// has no such setter.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_production_mode(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_production_mode);
    }

    /// <summary>
    /// Each mode getter reads exactly one model property. Reading composer_mode does not touch
    /// production_mode, performer_mode or any other mode value.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_composer_mode(Zendazo.Runtime.Binding binding, object instance)
    {
        // If binding is null, the model property is still read first. C# evaluates the argument
        // before MakeDynamic is invoked on the null receiver, so the NullReferenceException comes
        // only after the read.
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_composer_mode);
    }

    public static Zendazo.Runtime.Value property_get_performer_mode(Zendazo.Runtime.Binding binding, object instance)
    {
        // The cast also succeeds for an instance of any class derived from AlbumFocus, so this
        // getter and every other one here serve subclasses without separate adapters.
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_performer_mode);
    }

    public static Zendazo.Runtime.Value property_get_genre_mode(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_genre_mode);
    }

    /// <summary>
    /// label_mode is the last of the five properties read here whose setter coerces to
    /// CriteriaMode.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_label_mode(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_label_mode);
    }

    /// <summary>
    /// Genres, locations, labels and tags are exposed only as getters. The runtime changes these
    /// collections through the add, remove and clear lookups further down, not through property
    /// assignment.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_genres(Zendazo.Runtime.Binding binding, object instance)
    {
        // property_genres is read at call time with nothing cached, so two reads can differ if the
        // model changed in between, for example after a genre add, remove or clear call made
        // through the lookups below.
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_genres);
    }

    /// <summary>
    /// The location lookups further down take Zalsabex.Broker.Api.Location rather than a Lite type.
    /// Any script value meant for them has to match Location.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_locations(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_locations);
    }

    /// <summary>
    /// The label add, remove and get lookups all use string parameters. Labels have no object-typed
    /// variant, unlike genres, which also have the GenreLite-based genreobject family.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_labels(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_labels);
    }

    /// <summary>
    /// The tag add, remove and get lookups all take TagLite, so one TagLite value fits every tag
    /// call in this adapter.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_tags(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_tags);
    }

    /// <summary>
    /// All the count properties are getters only. They report what the model holds, and the runtime
    /// cannot overwrite them here.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_similar_album_count(Zendazo.Runtime.Binding binding, object instance)
    {
        // No getter here returns the similar albums themselves. similar_album_count is the only
        // property read for that group, next to its add, remove, get and clear lookups.
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_similar_album_count);
    }

    public static Zendazo.Runtime.Value property_get_composer_count(Zendazo.Runtime.Binding binding, object instance)
    {
        // Composers, productions and performers have no collection getter here either. Each
        // exposes only a count and a mode as properties, with the collection itself reachable only
        // through the add, remove, get and clear lookups.
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_composer_count);
    }

    public static Zendazo.Runtime.Value property_get_production_count(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_production_count);
    }

    public static Zendazo.Runtime.Value property_get_performer_count(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_performer_count);
    }

    /// <summary>
    /// genreobject_count and genre_count are separate properties. The first pairs with the
    /// GenreLite-based genreobject methods, the second with the string-based genre methods. Keep
    /// the two families in step when changing either.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_genreobject_count(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_genreobject_count);
    }

    public static Zendazo.Runtime.Value property_get_genre_count(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_genre_count);
    }

    /// <summary>
    /// location_count and label_count are read separately from the locations and labels
    /// collections. This adapter never compares a count with the size of its collection.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_location_count(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_location_count);
    }

    public static Zendazo.Runtime.Value property_get_label_count(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_label_count);
    }

    public static Zendazo.Runtime.Value property_get_tag_count(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_tag_count);
    }

    /// <summary>
    /// From date_order_mode down to sort_various_artists_by, every property has both this kind of
    /// getter and a setter further down, which makes this the one fully writable group in the
    /// adapter.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_date_order_mode(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_date_order_mode);
    }

    /// <summary>
    /// order_composers_by_last_name and order_by_last_name are two separate bool properties.
    /// Writing one through its setter leaves the other untouched as far as this adapter is
    /// concerned.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_order_composers_by_last_name(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_order_composers_by_last_name);
    }

    public static Zendazo.Runtime.Value property_get_order_by_last_name(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_order_by_last_name);
    }

    public static Zendazo.Runtime.Value property_get_direction(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_direction);
    }

    public static Zendazo.Runtime.Value property_get_order(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_order);
    }

    /// <summary>
    /// text_filter is one of the two string properties in this adapter. The other is
    /// sort_various_artists_by.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_text_filter(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_text_filter);
    }

    public static Zendazo.Runtime.Value property_get_sort_various_artists_by_album_title(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_sort_various_artists_by_album_title);
    }

    public static Zendazo.Runtime.Value property_get_sort_various_artists_by(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_sort_various_artists_by);
    }

    /// <summary>
    /// From the file format filters down through favorites, only favorites has a setter in this
    /// adapter. The rest are readable but not assignable from the runtime.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_file_formats(Zendazo.Runtime.Binding binding, object instance)
    {
        // file_formats, sample_rates, album_main_image_sizes and album_types have plural names,
        // yet unlike genres, locations, labels and tags they have no add, remove or clear lookup
        // here. A script can read them through this file but cannot change them through it.
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_file_formats);
    }

    public static Zendazo.Runtime.Value property_get_channel_layout(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_channel_layout);
    }

    public static Zendazo.Runtime.Value property_get_bits_per_sample(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_bits_per_sample);
    }

    public static Zendazo.Runtime.Value property_get_sample_rates(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_sample_rates);
    }

    public static Zendazo.Runtime.Value property_get_album_main_image_sizes(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_album_main_image_sizes);
    }

    public static Zendazo.Runtime.Value property_get_album_types(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_album_types);
    }

    /// <summary>
    /// media_count, track_count and image_count sit among the filter properties rather than with
    /// the count getters above, but they are read in exactly the same way.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_media_count(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_media_count);
    }

    public static Zendazo.Runtime.Value property_get_bit_rate(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_bit_rate);
    }

    public static Zendazo.Runtime.Value property_get_track_count(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_track_count);
    }

    public static Zendazo.Runtime.Value property_get_image_count(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_image_count);
    }

    public static Zendazo.Runtime.Value property_get_most_played(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_most_played);
    }

    public static Zendazo.Runtime.Value property_get_contiguous_tracks(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_contiguous_tracks);
    }

    public static Zendazo.Runtime.Value property_get_multiple_formats(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_multiple_formats);
    }

    /// <summary>
    /// also_hidden and only_hidden are read independently. This adapter applies no rule that ties
    /// one value to the other.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_also_hidden(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_also_hidden);
    }

    public static Zendazo.Runtime.Value property_get_only_hidden(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_only_hidden);
    }

    public static Zendazo.Runtime.Value property_get_duplicates(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_duplicates);
    }

    public static Zendazo.Runtime.Value property_get_bans(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_bans);
    }

    public static Zendazo.Runtime.Value property_get_corrupt(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_corrupt);
    }

    /// <summary>
    /// Each of the has_* getters from has_main_image down to has_back_cover reads a single model
    /// property, with no combining logic in this adapter.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_has_main_image(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_has_main_image);
    }

    public static Zendazo.Runtime.Value property_get_has_date(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_has_date);
    }

    public static Zendazo.Runtime.Value property_get_is_identified(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_is_identified);
    }

    public static Zendazo.Runtime.Value property_get_picks(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_picks);
    }

    public static Zendazo.Runtime.Value property_get_has_genres(Zendazo.Runtime.Binding binding, object instance)
    {
        // has_genres is read directly from the model. This adapter does not derive it from genres,
        // genre_count or genreobject_count.
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_has_genres);
    }

    public static Zendazo.Runtime.Value property_get_has_pdf(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_has_pdf);
    }

    public static Zendazo.Runtime.Value property_get_has_liner_notes(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_has_liner_notes);
    }

    public static Zendazo.Runtime.Value property_get_has_additional_images(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_has_additional_images);
    }

    public static Zendazo.Runtime.Value property_get_has_back_cover(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_has_back_cover);
    }

    public static Zendazo.Runtime.Value property_get_compilation(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_compilation);
    }

    public static Zendazo.Runtime.Value property_get_bootleg(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_bootleg);
    }

    public static Zendazo.Runtime.Value property_get_mqa(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_mqa);
    }

    public static Zendazo.Runtime.Value property_get_live(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_live);
    }

    public static Zendazo.Runtime.Value property_get_is_available(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_is_available);
    }

    public static Zendazo.Runtime.Value property_get_is_exportable(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_is_exportable);
    }

    /// <summary>
    /// min_rating, played_in_the_last_days, added_in_the_last_days, import_date and year are
    /// returned as the model holds them. This adapter applies no range check or conversion to them.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_min_rating(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_min_rating);
    }

    public static Zendazo.Runtime.Value property_get_played_in_the_last_days(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_played_in_the_last_days);
    }

    public static Zendazo.Runtime.Value property_get_added_in_the_last_days(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_added_in_the_last_days);
    }

    public static Zendazo.Runtime.Value property_get_import_date(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_import_date);
    }

    public static Zendazo.Runtime.Value property_get_year(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_year);
    }

    /// <summary>
    /// favorites is the only flag in this group with a matching setter below.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_favorites(Zendazo.Runtime.Binding binding, object instance)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.AlbumFocus)instance).property_favorites);
    }

    /// <summary>
    /// Every setter first asks the binding to coerce the runtime value to the target type, then
    /// casts the result. If CoerceValue hands back an object of an incompatible type, the cast
    /// throws InvalidCastException and the property keeps its previous value.
    /// </summary>
    public static void property_set_production_mode(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.AlbumFocus)instance).property_production_mode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }

    /// <summary>
    /// The instance cast on the left runs before CoerceValue, because C# evaluates the target
    /// object of a property assignment before the right-hand side. A wrong instance type therefore
    /// throws InvalidCastException without CoerceValue ever being called.
    /// </summary>
    public static void property_set_composer_mode(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.AlbumFocus)instance).property_composer_mode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }

    /// <summary>
    /// A null instance, by contrast, passes the cast, so CoerceValue still runs. The
    /// NullReferenceException comes only when the property setter is invoked on null, and by then
    /// the coercion work is already done.
    /// </summary>
    public static void property_set_performer_mode(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.AlbumFocus)instance).property_performer_mode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }

    /// <summary>
    /// All five mode setters call CoerceValue with the same target, typeof(CriteriaMode), followed
    /// by the same cast. The only difference between them is which model property they assign.
    /// </summary>
    public static void property_set_genre_mode(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.AlbumFocus)instance).property_genre_mode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }

    /// <summary>
    /// With a null binding the instance cast still runs first, then the call to CoerceValue throws
    /// NullReferenceException, so the model property is never assigned.
    /// </summary>
    public static void property_set_label_mode(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.AlbumFocus)instance).property_label_mode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }

    /// <summary>
    /// date_order_mode uses AlbumDatePreference, not CriteriaMode. The coercion target must match
    /// the property type exactly, or the cast fails.
    /// </summary>
    public static void property_set_date_order_mode(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.AlbumFocus)instance).property_date_order_mode = (Zalsabex.Broker.Api.AlbumDatePreference)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.AlbumDatePreference));
    }

    /// <summary>
    /// Bool setters unbox the coerced object. If CoerceValue returns null for a bool target, the
    /// unboxing cast throws NullReferenceException rather than storing false.
    /// </summary>
    public static void property_set_order_composers_by_last_name(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.AlbumFocus)instance).property_order_composers_by_last_name = (bool)binding.CoerceValue(value, typeof(bool));
    }

    /// <summary>
    /// order_by_last_name is coerced to bool exactly like order_composers_by_last_name. The two
    /// setters differ only in the property they write.
    /// </summary>
    public static void property_set_order_by_last_name(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.AlbumFocus)instance).property_order_by_last_name = (bool)binding.CoerceValue(value, typeof(bool));
    }

    /// <summary>
    /// direction and order are separate settings. direction takes OrderingDirection and order takes
    /// AlbumOrdering, so one cannot be written through the other's setter.
    /// </summary>
    public static void property_set_direction(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.AlbumFocus)instance).property_direction = (Zalsabex.Broker.Api.OrderingDirection)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.OrderingDirection));
    }

    /// <summary>
    /// Trace: CoerceValue(value, typeof(AlbumOrdering)) yields an object, the cast turns it into an
    /// AlbumOrdering, and only then is property_order assigned on the cast instance. The assignment
    /// is the last step, so nothing reaches the model unless every earlier step succeeds.
    /// </summary>
    public static void property_set_order(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.AlbumFocus)instance).property_order = (Zalsabex.Broker.Api.AlbumOrdering)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.AlbumOrdering));
    }

    /// <summary>
    /// String setters accept a null result from CoerceValue, because casting null to string
    /// succeeds. Whether null or an empty string is a valid text filter is up to the model.
    /// </summary>
    public static void property_set_text_filter(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.AlbumFocus)instance).property_text_filter = (string)binding.CoerceValue(value, typeof(string));
    }

    /// <summary>
    /// The unboxing cast needs a boxed bool exactly. If CoerceValue returns a boxed true, the
    /// property is set to true. A boxed int such as 1 throws InvalidCastException instead of
    /// becoming true, and a string result fails the same way.
    /// </summary>
    public static void property_set_sort_various_artists_by_album_title(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.AlbumFocus)instance).property_sort_various_artists_by_album_title = (bool)binding.CoerceValue(value, typeof(bool));
    }

    /// <summary>
    /// sort_various_artists_by is a string, while sort_various_artists_by_album_title above is a
    /// bool. They are two independent settings with different coercion targets.
    /// </summary>
    public static void property_set_sort_various_artists_by(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.AlbumFocus)instance).property_sort_various_artists_by = (string)binding.CoerceValue(value, typeof(string));
    }

    /// <summary>
    /// favorites is the only writable property in the filter group. Like the other three bool
    /// setters here, it depends on CoerceValue returning a boxed bool.
    /// </summary>
    public static void property_set_favorites(Zendazo.Runtime.Binding binding, object instance, Zendazo.Runtime.Value value)
    {
        ((Zalsabex.Client.Models.AlbumFocus)instance).property_favorites = (bool)binding.CoerceValue(value, typeof(bool));
    }

    /// <summary>
    /// Method lookups return a one-element array so the runtime can treat every member as an
    /// overload set. Each call repeats the reflection search, because nothing here caches the
    /// result.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_similar_album()
    {
        // A new array is allocated on every call, so a caller can keep or overwrite the returned
        // array without affecting later lookups.
        var result = new System.Reflection.MethodBase[1];
        // GetMethod matches the name and the exact parameter type list. If no member matches, it
        // returns null and result[0] is null instead of an exception being thrown. Renaming a
        // model method or changing its parameter type breaks this string silently until the
        // runtime invokes it.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_remove_similar_album", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.AlbumLite) }, null);
        // When the lookup fails, the array still has length 1 and holds a single null entry. A
        // caller that checks only the length sees one candidate, not none.
        return result;
    }

    /// <summary>
    /// The search is made on AlbumFocus itself, not on the runtime type of any instance. A method
    /// declared only in a subclass of AlbumFocus is therefore never returned by this or any other
    /// lookup here.
    /// </summary>
    public static System.Reflection.MethodBase[] method_remove_composer()
    {
        var result = new System.Reflection.MethodBase[1];
        // remove_composer, remove_production and remove_performer all take PerformerLite. The
        // method name alone decides which list is changed, so a typo in the name string would bind
        // to the wrong list with no type error.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_remove_composer", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_remove_production()
    {
        var result = new System.Reflection.MethodBase[1];
        // BindingFlags.Instance is given without Static, so a static model method with this name
        // is never returned, whatever its parameters.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_remove_production", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_remove_performer()
    {
        var result = new System.Reflection.MethodBase[1];
        // NonPublic is included, so a private or internal model method with this name and
        // parameter type is found just as a public one would be.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_remove_performer", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_remove_tag()
    {
        var result = new System.Reflection.MethodBase[1];
        // Passing null for both binder and modifiers leaves the choice among candidates to the
        // default binder, guided only by the name and the Type array.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_remove_tag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.TagLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_remove_location()
    {
        var result = new System.Reflection.MethodBase[1];
        // Location is the parameter type for the remove, add and get lookups alike. A change to
        // the model's location parameter type has to be applied to all three.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_remove_location", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.Location) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_remove_label()
    {
        var result = new System.Reflection.MethodBase[1];
        // remove_label takes a plain string, while remove_location takes a Location object. The
        // Type array must follow each model signature individually.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_remove_label", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_remove_genreobject()
    {
        var result = new System.Reflection.MethodBase[1];
        // remove_genreobject takes GenreLite and remove_genre takes string. These are two
        // different model methods, not overloads of one name.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_remove_genreobject", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.GenreLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_remove_genre()
    {
        var result = new System.Reflection.MethodBase[1];
        // The Type array holds only string, so this lookup cannot return a GenreLite-typed
        // method_remove_genre even if the model declared one.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_remove_genre", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_add_similar_album()
    {
        var result = new System.Reflection.MethodBase[1];
        // The add lookups mirror the remove lookups one for one, with the same parameter types. A
        // signature change on one side should be applied to its partner as well.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_add_similar_album", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.AlbumLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_add_composer()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_add_composer", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_add_production()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_add_production", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_add_performer()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_add_performer", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_add_tag()
    {
        var result = new System.Reflection.MethodBase[1];
        // add_tag, remove_tag and constmethod_get_tag all take TagLite, so the same TagLite
        // argument fits every tag call.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_add_tag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.TagLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_add_location()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_add_location", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.Location) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_add_label()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_add_label", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_add_genreobject()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_add_genreobject", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.GenreLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_add_genre()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_add_genre", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_get_similar_album()
    {
        var result = new System.Reflection.MethodBase[1];
        // method_get_similar_album resolves the model member named constmethod_get_similar_album.
        // It returns the same MethodBase as the constmethod_ lookup below, so both runtime names
        // invoke one model method.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("constmethod_get_similar_album", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.AlbumLite) }, null);
        // The array returned here and the one from constmethod_get_similar_album are separate
        // arrays, even though both hold a lookup of the same model member.
        return result;
    }

    /// <summary>
    /// Second runtime name for the same model method as method_get_similar_album. Renaming
    /// constmethod_get_similar_album on the model breaks both lookups at once.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_get_similar_album()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("constmethod_get_similar_album", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.AlbumLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_get_composer()
    {
        var result = new System.Reflection.MethodBase[1];
        // Every method_get_* lookup in this block binds to the constmethod_get_* member of the
        // same suffix. Only the constmethod_ form has to exist on AlbumFocus.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("constmethod_get_composer", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
        return result;
    }

    /// <summary>
    /// constmethod_get_composer is looked up with PerformerLite, the same type add_composer and
    /// remove_composer use, so one PerformerLite argument fits all three composer calls.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_get_composer()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("constmethod_get_composer", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_get_production()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("constmethod_get_production", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] constmethod_get_production()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("constmethod_get_production", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_get_performer()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("constmethod_get_performer", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] constmethod_get_performer()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("constmethod_get_performer", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_get_genreobject()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("constmethod_get_genreobject", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.GenreLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] constmethod_get_genreobject()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("constmethod_get_genreobject", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.GenreLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_get_genre()
    {
        var result = new System.Reflection.MethodBase[1];
        // get_genre takes a string, while get_genreobject above takes GenreLite. Keep this
        // distinction when adding further genre accessors.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("constmethod_get_genre", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] constmethod_get_genre()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("constmethod_get_genre", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_get_location()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("constmethod_get_location", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.Location) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] constmethod_get_location()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("constmethod_get_location", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.Location) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_get_label()
    {
        var result = new System.Reflection.MethodBase[1];
        // get_label takes a string, matching add_label and remove_label.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("constmethod_get_label", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] constmethod_get_label()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("constmethod_get_label", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_get_tag()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("constmethod_get_tag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.TagLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] constmethod_get_tag()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("constmethod_get_tag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Zalsabex.Broker.Api.TagLite) }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_clear_similar_albums()
    {
        var result = new System.Reflection.MethodBase[1];
        // An empty Type array matches only a parameterless overload. If the model later adds
        // parameters to a clear method, this lookup returns null.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_clear_similar_albums", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_clear_composers()
    {
        var result = new System.Reflection.MethodBase[1];
        // The names are not uniform: clear_composers and clear_performers are plural, while
        // clear_production is singular. The string must match the model member exactly.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_clear_composers", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_clear_production()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_clear_production", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_clear_performers()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_clear_performers", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_clear_genres()
    {
        var result = new System.Reflection.MethodBase[1];
        // No clear lookup exists under the genreobject name. method_clear_genres is the only genre
        // clear call this adapter exposes.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_clear_genres", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_clear_locations()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_clear_locations", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_clear_labels()
    {
        var result = new System.Reflection.MethodBase[1];
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_clear_labels", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_clear_tags()
    {
        var result = new System.Reflection.MethodBase[1];
        // There are eight clear lookups, from clear_similar_albums to clear_tags, and each
        // searches with an empty Type array.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_clear_tags", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_update_random_seed()
    {
        var result = new System.Reflection.MethodBase[1];
        // update_random_seed takes no arguments, so any seed is produced inside the model and
        // never supplied from the runtime.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_update_random_seed", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_to_query_criteria()
    {
        var result = new System.Reflection.MethodBase[1];
        // to_query_criteria is looked up with no parameters. Its return value goes back to the
        // runtime unchanged by this adapter.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_to_query_criteria", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { }, null);
        return result;
    }

    public static System.Reflection.MethodBase[] method_save_for_bookmark()
    {
        var result = new System.Reflection.MethodBase[1];
        // save_for_bookmark expects a callback of type Action<ZendazoMap>. A delegate of any other
        // type, even one with the same shape, does not match this lookup.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_save_for_bookmark", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(Action<Zendazo.Runtime.ZendazoMap>) }, null);
        // Action<ZendazoMap> comes from System through the using directive at the top. The lookup
        // therefore needs the model method's parameter to be a callback that takes the runtime's
        // ZendazoMap type.
        return result;
    }

    public static System.Reflection.MethodBase[] method_clone()
    {
        var result = new System.Reflection.MethodBase[1];
        // clone is parameterless. The object it produces is whatever the model's method_clone
        // returns, and this adapter does no copying of its own.
        result[0] = typeof(Zalsabex.Client.Models.AlbumFocus).GetMethod("method_clone", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { }, null);
        return result;
    }
}
