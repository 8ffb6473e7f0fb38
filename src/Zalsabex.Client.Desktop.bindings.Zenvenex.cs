/*
 * Exposes a Zenvenex object to the Zendazo scripting runtime through a static table of entry
 * points. The property getters cast the untyped object to Zenvenex, read one value (two of them
 * through brooexposure_BROKERZenvenex helpers) and hand it to the Binding's MakeDynamic. Every
 * method_* entry runs a fresh reflection lookup on each call and returns a new one-element
 * MethodBase array, and nothing is cached or shared between calls. All lookups except
 * method_clear_login target static helpers whose first parameter is the Zenvenex instance,
 * followed by arguments and at least one callback. subscribe and unsubscribe attach and detach the
 * same Binding method on Changed, so they must be given the same Binding for a removal to match an
 * earlier addition.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Versioning;
using Zendazo.Runtime;
/// <summary>
/// Adapter for Zalsabex.Broker.Api.Zenvenex. The getters wrap values with Binding.MakeDynamic, the
/// method_* entries return reflected MethodBase targets, and subscribe/unsubscribe forward Changed
/// events.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Zenvenex
{
    /// <summary>
    /// The error and login flags are read through brooexposure_BROKERZenvenex helpers, while the other
    /// properties read Zenvenex members directly. The cast throws InvalidCastException if o is not a
    /// Zenvenex.
    /// </summary>
    public static Value property_get_has_error(Binding b, object o)
    {
        // The cast result goes straight to the helper without a null check, so how a null o is
        // handled depends on the cast and on that helper.
        return b.MakeDynamic(Zalsabex.Client.brooexposure_BROKERZenvenex.property_get_has_error((Zalsabex.Broker.Api.Zenvenex)o));
    }
    /// <summary>
    /// Like has_error, this flag comes from the helper rather than from a Zenvenex member, so its
    /// logic lives outside this adapter.
    /// </summary>
    public static Value property_get_is_logged_in(Binding b, object o)
    {
        // Only the cast happens here; the helper computes the boolean.
        return b.MakeDynamic(Zalsabex.Client.brooexposure_BROKERZenvenex.property_get_is_logged_in((Zalsabex.Broker.Api.Zenvenex)o));
    }
    /// <summary>
    /// Unlike the two flags above, this and the remaining getters read a Zenvenex member directly,
    /// with no helper in between.
    /// </summary>
    public static Value property_get_username(Binding b, object o)
    {
        // The member is accessed on the cast result, so a null o fails here with
        // NullReferenceException instead of producing an empty value.
        return b.MakeDynamic(((Zalsabex.Broker.Api.Zenvenex)o).Username);
    }
    /// <summary>
    /// Reports whether the desired-format setting applies; read alongside desired_stream_format and
    /// available_desired_stream_format when scripts change the format.
    /// </summary>
    public static Value property_get_supports_desired_stream_format(Binding b, object o)
    {
        // The boolean is handed to MakeDynamic exactly as the member returns it, with no
        // conversion in this adapter.
        return b.MakeDynamic(((Zalsabex.Broker.Api.Zenvenex)o).SupportsDesiredStreamFormat);
    }
    /// <summary>
    /// Read from LoginStatus directly, while is_logged_in goes through the helper, so this adapter
    /// computes the two separately and does not reconcile them.
    /// </summary>
    public static Value property_get_login_status(Binding b, object o)
    {
        // Whatever type LoginStatus has is passed unchanged to MakeDynamic, which decides how the
        // runtime sees it.
        return b.MakeDynamic(((Zalsabex.Broker.Api.Zenvenex)o).LoginStatus);
    }
    /// <summary>
    /// This getter has a write counterpart only through method_set_desired_stream_format; no
    /// property setter is defined in this adapter.
    /// </summary>
    public static Value property_get_desired_stream_format(Binding b, object o)
    {
        // The value is read at call time, so a script sees a change only on its next read or
        // through a Changed notification forwarded by subscribe.
        return b.MakeDynamic(((Zalsabex.Broker.Api.Zenvenex)o).DesiredStreamFormat);
    }
    /// <summary>
    /// Read-only list of choices, fetched from the member on every call with no copy or caching in
    /// this adapter.
    /// </summary>
    public static Value property_get_available_desired_stream_format(Binding b, object o)
    {
        // Same unchecked cast as the other getters, so passing a non-Zenvenex object throws before
        // the member is reached.
        return b.MakeDynamic(((Zalsabex.Broker.Api.Zenvenex)o).AvailableDesiredStreamFormat);
    }
    /// <summary>
    /// Each method_* lookup matches name and parameter types exactly. If the target signature
    /// changes, GetMethod returns null and the returned array holds a single null element instead
    /// of throwing. Keep these type lists in step with brooexposure_BROKERZenvenex.
    /// </summary>
    public static MethodBase[] method_get_artist_shows_by_year_onebox()
    {
        // A new array and a new GetMethod call are produced on every invocation, so calling this
        // repeatedly repeats the reflection work each time.
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_artist_shows_by_year_onebox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(Zalsabex.Broker.Api.PerformerLite), typeof(System.String), typeof(System.Int32), typeof(System.Int32), typeof(System.Action)}, null)
        };
    }
    /// <summary>
    /// Takes a single Int32 after the instance, unlike the paged onebox lookups that take two Int32
    /// values.
    /// </summary>
    public static MethodBase[] method_get_artists_by_year_onebox()
    {
        // The type list holds three entries: the instance, the one Int32 and the plain Action
        // callback.
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_artists_by_year_onebox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Action)}, null)
        };
    }
    /// <summary>
    /// The onebox variants end in a plain System.Action, while method_get_featured_artists ends in
    /// Action&lt;String, PartialList&lt;ZenvenexArtist&gt;&gt;; the two delegate types are not
    /// interchangeable, so each lookup must name its own.
    /// </summary>
    public static MethodBase[] method_get_featured_artists_onebox()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_featured_artists_onebox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Int32), typeof(System.Action)}, null)
        };
    }
    /// <summary>
    /// Same shape as the featured onebox: instance, two Int32 values, then a plain Action.
    /// </summary>
    public static MethodBase[] method_get_favorite_artists_onebox()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_favorite_artists_onebox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Int32), typeof(System.Action)}, null)
        };
    }
    /// <summary>
    /// The artist-scoped onebox lookups add a PerformerLite right after the instance, before the
    /// two Int32 values.
    /// </summary>
    public static MethodBase[] method_get_artist_popular_releases_onebox()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_artist_popular_releases_onebox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(Zalsabex.Broker.Api.PerformerLite), typeof(System.Int32), typeof(System.Int32), typeof(System.Action)}, null)
        };
    }
    /// <summary>
    /// Identical type list to the popular-releases artist onebox; only the method name tells them
    /// apart.
    /// </summary>
    public static MethodBase[] method_get_artist_releases_onebox()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_artist_releases_onebox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(Zalsabex.Broker.Api.PerformerLite), typeof(System.Int32), typeof(System.Int32), typeof(System.Action)}, null)
        };
    }
    /// <summary>
    /// Also PerformerLite, Int32, Int32, Action after the instance; renaming the helper breaks only
    /// this lookup, since the name string is matched separately from the types.
    /// </summary>
    public static MethodBase[] method_get_artist_recent_releases_onebox()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_artist_recent_releases_onebox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(Zalsabex.Broker.Api.PerformerLite), typeof(System.Int32), typeof(System.Int32), typeof(System.Action)}, null)
        };
    }
    /// <summary>
    /// No PerformerLite here: instance, two Int32 values, then the plain Action.
    /// </summary>
    public static MethodBase[] method_get_recommended_releases_onebox()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_recommended_releases_onebox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Int32), typeof(System.Action)}, null)
        };
    }
    /// <summary>
    /// Same type list as the recommended-releases onebox, differing only in the name string.
    /// </summary>
    public static MethodBase[] method_get_recommended_artists_onebox()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_recommended_artists_onebox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Int32), typeof(System.Action)}, null)
        };
    }
    /// <summary>
    /// Instance, two Int32 values and a plain Action, matching the other unscoped onebox lookups.
    /// </summary>
    public static MethodBase[] method_get_popular_releases_onebox()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_popular_releases_onebox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Int32), typeof(System.Action)}, null)
        };
    }
    /// <summary>
    /// Same parameter shape as the popular-releases onebox; keep the name string in step with the
    /// helper.
    /// </summary>
    public static MethodBase[] method_get_recent_releases_onebox()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_recent_releases_onebox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Int32), typeof(System.Action)}, null)
        };
    }
    /// <summary>
    /// Another unscoped onebox: instance, two Int32 values, plain Action.
    /// </summary>
    public static MethodBase[] method_get_recently_played_releases_onebox()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_recently_played_releases_onebox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Int32), typeof(System.Action)}, null)
        };
    }
    /// <summary>
    /// Takes a String after the instance instead of a PerformerLite, then the usual two Int32
    /// values and a plain Action.
    /// </summary>
    public static MethodBase[] method_get_song_releases_onebox()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_song_releases_onebox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.String), typeof(System.Int32), typeof(System.Int32), typeof(System.Action)}, null)
        };
    }
    /// <summary>
    /// Unscoped onebox with the common instance, Int32, Int32, Action shape.
    /// </summary>
    public static MethodBase[] method_get_featured_releases_onebox()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_featured_releases_onebox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Int32), typeof(System.Action)}, null)
        };
    }
    /// <summary>
    /// Scoped by an AlbumLite rather than a PerformerLite, which makes it the one onebox lookup
    /// keyed on a release.
    /// </summary>
    public static MethodBase[] method_get_similar_releases_onebox()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_similar_releases_onebox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(Zalsabex.Broker.Api.AlbumLite), typeof(System.Int32), typeof(System.Int32), typeof(System.Action)}, null)
        };
    }
    /// <summary>
    /// The non-onebox form of the shows lookup: the same PerformerLite, String and two Int32
    /// values, but the callback receives a String and a PartialList&lt;AlbumLite&gt;.
    /// </summary>
    public static MethodBase[] method_get_artist_shows_by_year()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_artist_shows_by_year", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(Zalsabex.Broker.Api.PerformerLite), typeof(System.String), typeof(System.Int32), typeof(System.Int32), typeof(System.Action<System.String, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>)}, null)
        };
    }
    /// <summary>
    /// AlbumLite-scoped like its onebox twin, but the callback here is Action&lt;String,
    /// PartialList&lt;AlbumLite&gt;&gt;.
    /// </summary>
    public static MethodBase[] method_get_similar_releases()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_similar_releases", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(Zalsabex.Broker.Api.AlbumLite), typeof(System.Int32), typeof(System.Int32), typeof(System.Action<System.String, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>)}, null)
        };
    }
    /// <summary>
    /// The callback list holds ZenvenexArtist items, not AlbumLite, which separates artist lookups
    /// from release lookups of the same shape.
    /// </summary>
    public static MethodBase[] method_get_featured_artists()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_featured_artists", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Int32), typeof(System.Action<System.String, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>>)}, null)
        };
    }
    /// <summary>
    /// Artist-list callback with two Int32 values and no scoping argument; there is no onebox
    /// lookup of this name.
    /// </summary>
    public static MethodBase[] method_get_all_artists()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_all_artists", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Int32), typeof(System.Action<System.String, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>>)}, null)
        };
    }
    /// <summary>
    /// The helper's venue parameter must accept IList&lt;Int32&gt;; narrowing it to a concrete list
    /// type would make this lookup return null.
    /// </summary>
    public static MethodBase[] method_get_releases_by_venues()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_releases_by_venues", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Collections.Generic.IList<System.Int32>), typeof(System.Int32), typeof(System.Int32), typeof(System.Action<System.String, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>)}, null)
        };
    }
    /// <summary>
    /// Takes a String after the instance, mirroring method_get_song_releases_onebox but with the
    /// typed release callback.
    /// </summary>
    public static MethodBase[] method_get_song_releases()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_song_releases", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.String), typeof(System.Int32), typeof(System.Int32), typeof(System.Action<System.String, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>)}, null)
        };
    }
    /// <summary>
    /// Release-list callback with two Int32 values; this file has no onebox variant of this lookup.
    /// </summary>
    public static MethodBase[] method_get_favorite_releases()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_favorite_releases", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Int32), typeof(System.Action<System.String, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>)}, null)
        };
    }
    /// <summary>
    /// Artist-list callback, paired with method_get_favorite_artists_onebox, which ends in a plain
    /// Action instead.
    /// </summary>
    public static MethodBase[] method_get_favorite_artists()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_favorite_artists", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Int32), typeof(System.Action<System.String, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>>)}, null)
        };
    }
    /// <summary>
    /// Like its onebox twin, this takes a single Int32 rather than two, then an artist-list
    /// callback.
    /// </summary>
    public static MethodBase[] method_get_artists_by_year()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_artists_by_year", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Action<System.String, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>>)}, null)
        };
    }
    /// <summary>
    /// Results arrive grouped as ZenvenexDecade items and take no artist argument. Compare
    /// method_get_artist_performance_years, whose callback receives plain strings.
    /// </summary>
    public static MethodBase[] method_get_all_performance_years()
    {
        // The type list has just two entries, the instance and the callback, so nothing besides
        // those is passed to the helper.
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_all_performance_years", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Action<System.String, System.Collections.Generic.IList<Zalsabex.Broker.Api.ZenvenexDecade>>)}, null)
        };
    }
    /// <summary>
    /// PerformerLite-scoped with two Int32 values and a release-list callback, the typed
    /// counterpart of method_get_artist_releases_onebox.
    /// </summary>
    public static MethodBase[] method_get_artist_releases()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_artist_releases", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(Zalsabex.Broker.Api.PerformerLite), typeof(System.Int32), typeof(System.Int32), typeof(System.Action<System.String, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>)}, null)
        };
    }
    /// <summary>
    /// Same type list as method_get_artist_releases; only the name string distinguishes the two
    /// targets.
    /// </summary>
    public static MethodBase[] method_get_artist_popular_releases()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_artist_popular_releases", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(Zalsabex.Broker.Api.PerformerLite), typeof(System.Int32), typeof(System.Int32), typeof(System.Action<System.String, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>)}, null)
        };
    }
    /// <summary>
    /// The callback's list is IList&lt;String&gt;, not a PartialList, and there are no Int32
    /// values, so this lookup does not share the paged shape.
    /// </summary>
    public static MethodBase[] method_get_artist_performance_years()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_artist_performance_years", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(Zalsabex.Broker.Api.PerformerLite), typeof(System.Action<System.String, System.Collections.Generic.IList<System.String>>)}, null)
        };
    }
    /// <summary>
    /// Same PerformerLite, Int32, Int32, release-callback shape as the other artist release
    /// lookups.
    /// </summary>
    public static MethodBase[] method_get_artist_recent_releases()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_artist_recent_releases", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(Zalsabex.Broker.Api.PerformerLite), typeof(System.Int32), typeof(System.Int32), typeof(System.Action<System.String, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>)}, null)
        };
    }
    /// <summary>
    /// Unscoped release lookup: instance, two Int32 values, release-list callback.
    /// </summary>
    public static MethodBase[] method_get_recommended_releases()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_recommended_releases", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Int32), typeof(System.Action<System.String, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>)}, null)
        };
    }
    /// <summary>
    /// Artist-list callback instead of a release-list one, even though the parameters before it
    /// match method_get_recommended_releases.
    /// </summary>
    public static MethodBase[] method_get_recommended_artists()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_recommended_artists", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Int32), typeof(System.Action<System.String, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>>)}, null)
        };
    }
    /// <summary>
    /// Instance, two Int32 values and a release-list callback, typed counterpart of the popular
    /// onebox.
    /// </summary>
    public static MethodBase[] method_get_popular_releases()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_popular_releases", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Int32), typeof(System.Action<System.String, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>)}, null)
        };
    }
    /// <summary>
    /// Same type list as method_get_popular_releases; keep the name string exact, because the types
    /// alone cannot tell them apart.
    /// </summary>
    public static MethodBase[] method_get_recent_releases()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_recent_releases", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Int32), typeof(System.Action<System.String, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>)}, null)
        };
    }
    /// <summary>
    /// Release-list callback, paired with the recently-played onebox that ends in a plain Action.
    /// </summary>
    public static MethodBase[] method_get_recently_played_releases()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_recently_played_releases", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Int32), typeof(System.Action<System.String, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>)}, null)
        };
    }
    /// <summary>
    /// Instance, two Int32 values and a release-list callback, like the other unscoped release
    /// lookups.
    /// </summary>
    public static MethodBase[] method_get_featured_releases()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_get_featured_releases", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Int32), typeof(System.Int32), typeof(System.Action<System.String, Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>)}, null)
        };
    }
    /// <summary>
    /// The setter lookups take the new value and a single Action&lt;String&gt; callback, and no
    /// Int32 values; here the value is a ZenvenexStreamFormat.
    /// </summary>
    public static MethodBase[] method_set_desired_stream_format()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_set_desired_stream_format", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(Zalsabex.Broker.Api.ZenvenexStreamFormat), typeof(System.Action<System.String>)}, null)
        };
    }
    /// <summary>
    /// The value here is a Boolean, followed by the same single-String callback shape used by the
    /// other setters.
    /// </summary>
    public static MethodBase[] method_set_disabled()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_set_disabled", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Boolean), typeof(System.Action<System.String>)}, null)
        };
    }
    /// <summary>
    /// Only the instance and an Action&lt;String&gt; callback; no other argument is passed through.
    /// </summary>
    public static MethodBase[] method_retry_oauth()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_retry_oauth", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.Action<System.String>)}, null)
        };
    }
    /// <summary>
    /// The only lookup with two callback parameters; their order, Action&lt;String, String&gt; then
    /// Action&lt;String&gt;, is part of the match, so swapping them in the helper makes this return
    /// null.
    /// </summary>
    public static MethodBase[] method_start_oauth()
    {
        return new MethodBase[]
        {
            typeof(Zalsabex.Client.brooexposure_BROKERZenvenex).GetMethod("method_start_oauth", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static, null, new System.Type[]{typeof(Zalsabex.Broker.Api.Zenvenex), typeof(System.String), typeof(System.Action<System.String, System.String>), typeof(System.Action<System.String>)}, null)
        };
    }
    /// <summary>
    /// Unlike the other lookups, this binds straight to an instance method on Zenvenex rather than a
    /// static helper. The empty type array selects only the parameterless ClearLogin overload.
    /// </summary>
    public static MethodBase[] method_clear_login()
    {
        // Instance replaces Static in the flags, so whoever invokes this MethodBase must supply
        // the Zenvenex as the target object rather than as the first argument, as the helper
        // lookups expect.
        return new MethodBase[]
        {
            typeof(Zalsabex.Broker.Api.Zenvenex).GetMethod("ClearLogin", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null)
        };
    }
    /// <summary>
    /// Attaches the binding's Handler1 to the Changed event so that changes on the Zenvenex instance
    /// reach the scripting runtime. Each call adds one more handler, so calling it twice gives
    /// duplicate notifications until unsubscribe is called the same number of times.
    /// </summary>
    public static void subscribe(Binding b, object o)
    {
        Action<Zalsabex.Broker.Api.Zenvenex> h;
        // CreateDelegate binds Handler1 to b as its target; the delegate's Zenvenex argument is
        // passed where Handler1 expects object, which binding allows as long as Zenvenex is a
        // reference type. If Handler1(object) cannot be found, GetMethod returns null and
        // CreateDelegate throws ArgumentNullException before the event is touched.
        h = (Action<Zalsabex.Broker.Api.Zenvenex>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.Zenvenex>), b, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Object)}, null));
        ((Zalsabex.Broker.Api.Zenvenex)o).Changed += h;
    }
    /// <summary>
    /// Builds a new delegate instead of keeping the one made by subscribe; delegate equality
    /// compares target and method, so a delegate built from the same Binding and Handler1 matches
    /// and removes one earlier subscription, while one built from a different Binding does not.
    /// </summary>
    public static void unsubscribe(Binding b, object o)
    {
        Action<Zalsabex.Broker.Api.Zenvenex> h;
        // Must stay identical to the lookup in subscribe; if the method name, flags or parameter
        // types diverge, the delegate built here no longer equals the one that was added.
        h = (Action<Zalsabex.Broker.Api.Zenvenex>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.Zenvenex>), b, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Object)}, null));
        ((Zalsabex.Broker.Api.Zenvenex)o).Changed -= h;
    }
}
