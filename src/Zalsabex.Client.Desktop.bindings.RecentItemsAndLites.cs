/*
 * Exposes members of broker API objects, and of a performer list data source, to the Zendazo
 * binding runtime through static adapter classes, one per source type. Each getter casts the
 * untyped source to its concrete type, reads a CLR property or calls a static helper on a
 * brooexposure_BROKER class, and passes the result to Binding.MakeDynamic. Each setter runs the
 * incoming Value through Binding.CoerceValue with the target type before it assigns. Methods named
 * method_ or constmethod_ only return reflected MethodBase arrays and leave the actual call to the
 * runtime. The subscribe and unsubscribe pairs connect a source's Changed event to the binding's
 * Handler1 method, and an unsubscribe with the same binding and source removes what subscribe
 * added.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using Zendazo;
using Zendazo.Runtime;
using QuameRio;

/// <summary>
/// Adapter for RecentItem, the one class here with property setters as well as getters. Every
/// member takes the source as object and casts it back, so passing any other type throws
/// InvalidCastException at the cast, and a null source throws NullReferenceException on the
/// property access.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_RecentItem {
    /// <summary>
    /// Unlike the other getters in this class, time is not read from a RecentItem property. It is
    /// computed by the static helper on Zalsabex.Client.brooexposure_BROKERRecentItem, which gets
    /// the cast item as its only argument.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_time(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERRecentItem.property_get_time((Zalsabex.Broker.Api.RecentItem)source));
    }
    /// <summary>
    /// Direct getters follow one pattern: cast, read the CLR property, wrap it with MakeDynamic.
    /// The snake_case suffix of the method name matches the PascalCase property read inside it.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_work(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.RecentItem)source).Work);
    }
    public static Zendazo.Runtime.Value property_get_type(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.RecentItem)source).Type);
    }
    public static Zendazo.Runtime.Value property_get_track(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.RecentItem)source).Track);
    }
    public static Zendazo.Runtime.Value property_get_text(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.RecentItem)source).Text);
    }
    public static Zendazo.Runtime.Value property_get_tag(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.RecentItem)source).Tag);
    }
    public static Zendazo.Runtime.Value property_get_playlist(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.RecentItem)source).Playlist);
    }
    public static Zendazo.Runtime.Value property_get_performer(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.RecentItem)source).Performer);
    }
    public static Zendazo.Runtime.Value property_get_genre(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.RecentItem)source).Genre);
    }
    /// <summary>
    /// The suffix-to-property mapping splits words on underscores, so data_type reads DataType.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_data_type(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.RecentItem)source).DataType);
    }
    public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.RecentItem)source).Count);
    }
    public static Zendazo.Runtime.Value property_get_channel(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.RecentItem)source).Channel);
    }
    public static Zendazo.Runtime.Value property_get_album(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.RecentItem)source).Album);
    }
    /// <summary>
    /// Setters mirror the getters with the same suffix. CoerceValue is given the exact property
    /// type so its result can be cast directly, and the cast fails at run time if the coerced
    /// result is not of that type.
    /// </summary>
    public static void property_set_work(Zendazo.Runtime.Binding binding, object source, Zendazo.Runtime.Value value) {
        ((Zalsabex.Broker.Api.RecentItem)source).Work = (Zalsabex.Broker.Api.WorkLite)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.WorkLite));
    }
    /// <summary>
    /// Type, Text and DataType are plain strings, so these setters coerce to typeof(string) rather
    /// than to a broker model type.
    /// </summary>
    public static void property_set_type(Zendazo.Runtime.Binding binding, object source, Zendazo.Runtime.Value value) {
        ((Zalsabex.Broker.Api.RecentItem)source).Type = (string)binding.CoerceValue(value, typeof(string));
    }
    public static void property_set_track(Zendazo.Runtime.Binding binding, object source, Zendazo.Runtime.Value value) {
        ((Zalsabex.Broker.Api.RecentItem)source).Track = (Zalsabex.Broker.Api.TrackLite)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.TrackLite));
    }
    public static void property_set_text(Zendazo.Runtime.Binding binding, object source, Zendazo.Runtime.Value value) {
        ((Zalsabex.Broker.Api.RecentItem)source).Text = (string)binding.CoerceValue(value, typeof(string));
    }
    /// <summary>
    /// Tag is coerced to Zalsabex.Broker.Api.Tag, while the other object-valued setters here use
    /// Lite or browser model types such as WorkLite or BrowserGenre.
    /// </summary>
    public static void property_set_tag(Zendazo.Runtime.Binding binding, object source, Zendazo.Runtime.Value value) {
        ((Zalsabex.Broker.Api.RecentItem)source).Tag = (Zalsabex.Broker.Api.Tag)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.Tag));
    }
    public static void property_set_playlist(Zendazo.Runtime.Binding binding, object source, Zendazo.Runtime.Value value) {
        ((Zalsabex.Broker.Api.RecentItem)source).Playlist = (Zalsabex.Broker.Api.Playlist)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.Playlist));
    }
    public static void property_set_performer(Zendazo.Runtime.Binding binding, object source, Zendazo.Runtime.Value value) {
        ((Zalsabex.Broker.Api.RecentItem)source).Performer = (Zalsabex.Broker.Api.PerformerLite)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.PerformerLite));
    }
    public static void property_set_genre(Zendazo.Runtime.Binding binding, object source, Zendazo.Runtime.Value value) {
        ((Zalsabex.Broker.Api.RecentItem)source).Genre = (Zalsabex.Broker.Api.BrowserGenre)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.BrowserGenre));
    }
    public static void property_set_data_type(Zendazo.Runtime.Binding binding, object source, Zendazo.Runtime.Value value) {
        ((Zalsabex.Broker.Api.RecentItem)source).DataType = (string)binding.CoerceValue(value, typeof(string));
    }
    /// <summary>
    /// Count is the only value-typed setter in this class. The Value is coerced to int, and that
    /// result is then cast to int before assignment.
    /// </summary>
    public static void property_set_count(Zendazo.Runtime.Binding binding, object source, Zendazo.Runtime.Value value) {
        ((Zalsabex.Broker.Api.RecentItem)source).Count = (int)binding.CoerceValue(value, typeof(int));
    }
    public static void property_set_channel(Zendazo.Runtime.Binding binding, object source, Zendazo.Runtime.Value value) {
        ((Zalsabex.Broker.Api.RecentItem)source).Channel = (Zalsabex.Broker.Api.Channel)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.Channel));
    }
    public static void property_set_album(Zendazo.Runtime.Binding binding, object source, Zendazo.Runtime.Value value) {
        ((Zalsabex.Broker.Api.RecentItem)source).Album = (Zalsabex.Broker.Api.AlbumLite)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.AlbumLite));
    }
}

/// <summary>
/// Adapter for TrackLite. Most of the getters delegate to static helpers on
/// Zalsabex.Client.Models.brooexposure_BROKERTrackLite, and the rest read TrackLite properties
/// directly. It has no property setters; the two state changes it offers, banned and favorite, are
/// reached through reflected helper methods.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_TrackLite {
    /// <summary>
    /// Helper-backed getters pass the cast track to a static method named after the same binding
    /// property. Whatever the helper computes, such as an image or a flag, is wrapped unchanged by
    /// MakeDynamic.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_disc_image(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_disc_image((Zalsabex.Broker.Api.TrackLite)source));
    }
    public static Zendazo.Runtime.Value property_get_is_local_and_mixed(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_is_local_and_mixed((Zalsabex.Broker.Api.TrackLite)source));
    }
    public static Zendazo.Runtime.Value property_get_is_local(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_is_local((Zalsabex.Broker.Api.TrackLite)source));
    }
    /// <summary>
    /// The is_* source flags each call their own helper. None of them reads a TrackLite property in
    /// this adapter.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_is_kkbox(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_is_kkbox((Zalsabex.Broker.Api.TrackLite)source));
    }
    public static Zendazo.Runtime.Value property_get_is_qobuz(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_is_qobuz((Zalsabex.Broker.Api.TrackLite)source));
    }
    public static Zendazo.Runtime.Value property_get_is_tidal(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_is_tidal((Zalsabex.Broker.Api.TrackLite)source));
    }
    public static Zendazo.Runtime.Value property_get_track_browser_track_artists(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_track_browser_track_artists((Zalsabex.Broker.Api.TrackLite)source));
    }
    public static Zendazo.Runtime.Value property_get_track_browser_track_composers(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_track_browser_track_composers((Zalsabex.Broker.Api.TrackLite)source));
    }
    public static Zendazo.Runtime.Value property_get_composers(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_composers((Zalsabex.Broker.Api.TrackLite)source));
    }
    public static Zendazo.Runtime.Value property_get_ensembles(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_ensembles((Zalsabex.Broker.Api.TrackLite)source));
    }
    public static Zendazo.Runtime.Value property_get_track_performers_summary(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_track_performers_summary((Zalsabex.Broker.Api.TrackLite)source));
    }
    /// <summary>
    /// last_played_time and play_count come from helpers, not from TrackLite properties.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_last_played_time(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_last_played_time((Zalsabex.Broker.Api.TrackLite)source));
    }
    public static Zendazo.Runtime.Value property_get_play_count(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_play_count((Zalsabex.Broker.Api.TrackLite)source));
    }
    public static Zendazo.Runtime.Value property_get_is_listen_later(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_is_listen_later((Zalsabex.Broker.Api.TrackLite)source));
    }
    public static Zendazo.Runtime.Value property_get_is_banned(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_is_banned((Zalsabex.Broker.Api.TrackLite)source));
    }
    public static Zendazo.Runtime.Value property_get_is_favorite(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_is_favorite((Zalsabex.Broker.Api.TrackLite)source));
    }
    public static Zendazo.Runtime.Value property_get_image(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_image((Zalsabex.Broker.Api.TrackLite)source));
    }
    /// <summary>
    /// import_date goes through the helper, while raw_import_date further down reads the stored
    /// ImportDate property directly. Binding code can therefore choose between the helper's result
    /// and the underlying value.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_import_date(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_import_date((Zalsabex.Broker.Api.TrackLite)source));
    }
    public static Zendazo.Runtime.Value property_get_main_performers(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_main_performers((Zalsabex.Broker.Api.TrackLite)source));
    }
    /// <summary>
    /// date, date1 and date2 are three separate helper calls.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_date2(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_date2((Zalsabex.Broker.Api.TrackLite)source));
    }
    public static Zendazo.Runtime.Value property_get_date1(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_date1((Zalsabex.Broker.Api.TrackLite)source));
    }
    public static Zendazo.Runtime.Value property_get_date(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_date((Zalsabex.Broker.Api.TrackLite)source));
    }
    public static Zendazo.Runtime.Value property_get_is_show(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_BROKERTrackLite.property_get_is_show((Zalsabex.Broker.Api.TrackLite)source));
    }
    /// <summary>
    /// From here to the end of the getters, values come straight from TrackLite properties with no
    /// helper in between.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track_number(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).TrackNumber);
    }
    public static Zendazo.Runtime.Value property_get_title(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).Title);
    }
    public static Zendazo.Runtime.Value property_get_tags(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).Tags);
    }
    public static Zendazo.Runtime.Value property_get_sort_key(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).SortKey);
    }
    public static Zendazo.Runtime.Value property_get_section_name(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).SectionName);
    }
    public static Zendazo.Runtime.Value property_get_sample_rate(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).SampleRate);
    }
    /// <summary>
    /// The binding name raw_import_date does not follow the suffix-to-property mapping: it reads
    /// ImportDate. This keeps import_date free for the helper-backed getter above.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_raw_import_date(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).ImportDate);
    }
    public static Zendazo.Runtime.Value property_get_popularity(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).Popularity);
    }
    public static Zendazo.Runtime.Value property_get_performance_start_date(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).PerformanceStartDate);
    }
    public static Zendazo.Runtime.Value property_get_performance_location(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).PerformanceLocation);
    }
    public static Zendazo.Runtime.Value property_get_performance_end_date(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).PerformanceEndDate);
    }
    public static Zendazo.Runtime.Value property_get_performance(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).Performance);
    }
    public static Zendazo.Runtime.Value property_get_part_name(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).PartName);
    }
    public static Zendazo.Runtime.Value property_get_media_number(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).MediaNumber);
    }
    public static Zendazo.Runtime.Value property_get_loudness_range(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).LoudnessRange);
    }
    public static Zendazo.Runtime.Value property_get_library_track_id(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).LibraryTrackId);
    }
    public static Zendazo.Runtime.Value property_get_length_seconds(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).LengthSeconds);
    }
    public static Zendazo.Runtime.Value property_get_is_playable(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).IsPlayable);
    }
    public static Zendazo.Runtime.Value property_get_is_pick(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).IsPick);
    }
    public static Zendazo.Runtime.Value property_get_is_live(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).IsLive);
    }
    public static Zendazo.Runtime.Value property_get_is_identified(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).IsIdentified);
    }
    public static Zendazo.Runtime.Value property_get_is_hidden(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).IsHidden);
    }
    public static Zendazo.Runtime.Value property_get_is_export_supported(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).IsExportSupported);
    }
    public static Zendazo.Runtime.Value property_get_is_duplicate(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).IsDuplicate);
    }
    public static Zendazo.Runtime.Value property_get_is_corrupt(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).IsCorrupt);
    }
    public static Zendazo.Runtime.Value property_get_is_available(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).IsAvailable);
    }
    public static Zendazo.Runtime.Value property_get_has_lyrics(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).HasLyrics);
    }
    /// <summary>
    /// Acronym properties keep their casing on the CLR side, so has_lrc reads HasLRC.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_has_lrc(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).HasLRC);
    }
    public static Zendazo.Runtime.Value property_get_format(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).Format);
    }
    public static Zendazo.Runtime.Value property_get_file_format(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).FileFormat);
    }
    public static Zendazo.Runtime.Value property_get_debug_type(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).DebugType);
    }
    public static Zendazo.Runtime.Value property_get_credits(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).Credits);
    }
    public static Zendazo.Runtime.Value property_get_content_source(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).ContentSource);
    }
    public static Zendazo.Runtime.Value property_get_contains_explicit_content(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).ContainsExplicitContent);
    }
    public static Zendazo.Runtime.Value property_get_channels(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).Channels);
    }
    public static Zendazo.Runtime.Value property_get_bit_depth(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).BitDepth);
    }
    /// <summary>
    /// album is the last direct getter. It returns the track's Album object for the binding to
    /// navigate further.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_album(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.TrackLite)source).Album);
    }
    /// <summary>
    /// Returns the helper overload rather than calling it: the lookup asks for a static method,
    /// public or not, whose parameters are exactly (TrackLite, bool, Action&lt;string&gt;).
    /// GetMethod returns null when no method matches, and the array would then hold that null.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_is_banned() {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERTrackLite).GetMethod("method_set_is_banned", BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TrackLite), typeof(System.Boolean), typeof(System.Action<System.String>) }, null)
        };
    }
    /// <summary>
    /// Same lookup shape as method_set_is_banned, for the favorite helper with the identical
    /// (TrackLite, bool, Action&lt;string&gt;) signature.
    /// </summary>
    public static System.Reflection.MethodBase[] method_set_is_favorite() {
        return new System.Reflection.MethodBase[] { typeof(Zalsabex.Client.Models.brooexposure_BROKERTrackLite).GetMethod("method_set_is_favorite", BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Static, null, new System.Type[] { typeof(Zalsabex.Broker.Api.TrackLite), typeof(System.Boolean), typeof(System.Action<System.String>) }, null)
        };
    }
    /// <summary>
    /// Builds an Action&lt;TrackLite&gt; bound to this binding instance and its Handler1(object)
    /// method, then adds it to the track's Changed event. Handler1 takes object, so a TrackLite
    /// argument fits its parameter. The reflection lookup is repeated on every call, and calling
    /// subscribe twice adds two handlers.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object source) {
        ((Zalsabex.Broker.Api.TrackLite)source).Changed += (System.Action<Zalsabex.Broker.Api.TrackLite>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.TrackLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// Removal works even though a new delegate is created here, because delegates compare equal
    /// when their target and method match. Each call removes one matching handler, so two
    /// subscribes need two unsubscribes.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object source) {
        ((Zalsabex.Broker.Api.TrackLite)source).Changed -= (System.Action<Zalsabex.Broker.Api.TrackLite>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.TrackLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
}

/// <summary>
/// Adapter for QuameRio.ListDataSource&lt;PerformerLite&gt;. It exposes the element count, index
/// lookup, indexed access and change notification.
/// </summary>
public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_Zalsabex_Broker_Api_PerformerLite_l {
    /// <summary>
    /// Reads the data source's property_count member. The getter is named count, so the binding
    /// name is not derived from the CLR member name here.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_count(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((QuameRio.ListDataSource<Zalsabex.Broker.Api.PerformerLite>)source).property_count);
    }
    /// <summary>
    /// Both index lookups resolve the same instance method, constmethod_index_of(PerformerLite).
    /// Binding code that uses index_of or constmethod_index_of therefore reaches identical
    /// behaviour.
    /// </summary>
    public static System.Reflection.MethodBase[] method_index_of() {
        return new System.Reflection.MethodBase[] { typeof(QuameRio.ListDataSource<Zalsabex.Broker.Api.PerformerLite>).GetMethod("constmethod_index_of", BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null)
        };
    }
    /// <summary>
    /// Identical lookup to method_index_of; the only difference is the name under which the runtime
    /// can reach it.
    /// </summary>
    public static System.Reflection.MethodBase[] constmethod_index_of() {
        return new System.Reflection.MethodBase[] { typeof(QuameRio.ListDataSource<Zalsabex.Broker.Api.PerformerLite>).GetMethod("constmethod_index_of", BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance, null, new System.Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, null)
        };
    }
    /// <summary>
    /// The index arrives as a Value and is coerced to int before the data source's subscript_get
    /// runs. For example, a Value that CoerceValue turns into 3 reads element 3. Any range checking
    /// is left to subscript_get.
    /// </summary>
    public static Zendazo.Runtime.Value subscript_get(Zendazo.Runtime.Binding binding, object source, Zendazo.Runtime.Value index) {
        return binding.MakeDynamic(((QuameRio.ListDataSource<Zalsabex.Broker.Api.PerformerLite>)source).subscript_get((int)binding.CoerceValue(index, typeof(int))));
    }
    /// <summary>
    /// Here the event type is System.DataSourceChangedDelegate rather than Action&lt;T&gt;, but the
    /// target is still Handler1(object). CreateDelegate throws ArgumentException if Handler1 cannot
    /// be bound to that delegate's signature.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object source) {
        ((QuameRio.ListDataSource<Zalsabex.Broker.Api.PerformerLite>)source).Changed += (System.DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// Relies on delegate equality by target and method, the same as the TrackLite unsubscribe, so
    /// a fresh delegate removes one handler added by subscribe.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object source) {
        ((QuameRio.ListDataSource<Zalsabex.Broker.Api.PerformerLite>)source).Changed -= (System.DataSourceChangedDelegate)System.Delegate.CreateDelegate(typeof(System.DataSourceChangedDelegate), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
}

/// <summary>
/// Adapter for PerformanceLite with read-only access. It offers five direct property getters and
/// change notification, and no setters or method lookups.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_PerformanceLite {
    /// <summary>
    /// Each getter reads a PerformanceLite property directly. No brooexposure helper is involved
    /// for this type.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_work(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.PerformanceLite)source).Work);
    }
    public static Zendazo.Runtime.Value property_get_track_count(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.PerformanceLite)source).TrackCount);
    }
    public static Zendazo.Runtime.Value property_get_length_seconds(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.PerformanceLite)source).LengthSeconds);
    }
    public static Zendazo.Runtime.Value property_get_is_pick(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.PerformanceLite)source).IsPick);
    }
    public static Zendazo.Runtime.Value property_get_is_export_supported(Zendazo.Runtime.Binding binding, object source) {
        return binding.MakeDynamic(((Zalsabex.Broker.Api.PerformanceLite)source).IsExportSupported);
    }
    /// <summary>
    /// Same subscription scheme as TrackLite, with Action&lt;PerformanceLite&gt; as the event
    /// delegate type. Handler1's object parameter accepts the PerformanceLite the event passes.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object source) {
        ((Zalsabex.Broker.Api.PerformanceLite)source).Changed += (System.Action<Zalsabex.Broker.Api.PerformanceLite>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.PerformanceLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
    /// <summary>
    /// Removes one handler that matches this binding's Handler1. The event is left unchanged if
    /// none was added.
    /// </summary>
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object source) {
        ((Zalsabex.Broker.Api.PerformanceLite)source).Changed -= (System.Action<Zalsabex.Broker.Api.PerformanceLite>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Broker.Api.PerformanceLite>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance, null, new System.Type[] { typeof(object) }, null));
    }
}
