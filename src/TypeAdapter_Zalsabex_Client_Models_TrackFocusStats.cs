/*
 * Gives the Zendazo binding layer access to a TrackFocusStats instance. Property getters cast the
 * untyped instance, read one member and wrap it with Binding.MakeDynamic. A few members are read
 * through FocusStats<TrackQueryInfo> instead, so the instance must cast to both types. Method
 * lookups return single-element MethodBase arrays found by reflection with exact parameter lists.
 * Queries without a callback parameter have matching method_ and constmethod_ entries, while
 * callback-based queries and Load/Unload have a method_ entry only.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

public static class TypeAdapter_Zalsabex_Client_Models_TrackFocusStats
{
    /// <summary>
    /// Public and non-public instance members are searched, so a lookup still finds a member
    /// declared private or internal; static members are never matched.
    /// </summary>
    private const BindingFlags Lookup = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

    /// <summary>
    /// Each getter throws InvalidCastException when instance is of another type. It throws
    /// NullReferenceException when instance is null, because casting null succeeds and the member
    /// read then fails.
    /// </summary>
    public static Value property_get_years(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).Years);
    }
    public static Value property_get_tags(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).Tags);
    }
    /// <summary>
    /// Seq, LoadingFirst, Loading and IsLoaded are read through FocusStats&lt;TrackQueryInfo&gt;
    /// rather than TrackFocusStats, the same type on which Load and Unload are looked up further
    /// down.
    /// </summary>
    public static Value property_get_seq(Binding binding, object instance)
    {
        return binding.MakeDynamic(((FocusStats<TrackQueryInfo>)instance).Seq);
    }
    public static Value property_get_sample_rates(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).SampleRates);
    }
    public static Value property_get_ratings(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).Ratings);
    }
    public static Value property_get_production(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).Production);
    }
    public static Value property_get_picks(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).Picks);
    }
    public static Value property_get_performers(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).Performers);
    }
    /// <summary>
    /// The peak counts and the loading flags get an explicit (object) cast, so overload resolution
    /// for MakeDynamic sees an object argument; the other members are passed with their own static
    /// type.
    /// </summary>
    public static Value property_get_peak_year_count(Binding binding, object instance)
    {
        return binding.MakeDynamic((object)((TrackFocusStats)instance).PeakYearCount);
    }
    public static Value property_get_peak_tag_count(Binding binding, object instance)
    {
        return binding.MakeDynamic((object)((TrackFocusStats)instance).PeakTagCount);
    }
    public static Value property_get_peak_sample_rates_count(Binding binding, object instance)
    {
        return binding.MakeDynamic((object)((TrackFocusStats)instance).PeakSampleRatesCount);
    }
    public static Value property_get_peak_production_count(Binding binding, object instance)
    {
        return binding.MakeDynamic((object)((TrackFocusStats)instance).PeakProductionCount);
    }
    public static Value property_get_peak_performer_count(Binding binding, object instance)
    {
        return binding.MakeDynamic((object)((TrackFocusStats)instance).PeakPerformerCount);
    }
    public static Value property_get_peak_loudness_range_count(Binding binding, object instance)
    {
        return binding.MakeDynamic((object)((TrackFocusStats)instance).PeakLoudnessRangeCount);
    }
    public static Value property_get_peak_label_count(Binding binding, object instance)
    {
        return binding.MakeDynamic((object)((TrackFocusStats)instance).PeakLabelCount);
    }
    public static Value property_get_peak_genre_count(Binding binding, object instance)
    {
        return binding.MakeDynamic((object)((TrackFocusStats)instance).PeakGenreCount);
    }
    public static Value property_get_peak_file_formats_count(Binding binding, object instance)
    {
        return binding.MakeDynamic((object)((TrackFocusStats)instance).PeakFileFormatsCount);
    }
    public static Value property_get_peak_composer_count(Binding binding, object instance)
    {
        return binding.MakeDynamic((object)((TrackFocusStats)instance).PeakComposerCount);
    }
    public static Value property_get_peak_channel_layout_count(Binding binding, object instance)
    {
        return binding.MakeDynamic((object)((TrackFocusStats)instance).PeakChannelLayoutCount);
    }
    public static Value property_get_peak_bits_per_sample_count(Binding binding, object instance)
    {
        return binding.MakeDynamic((object)((TrackFocusStats)instance).PeakBitsPerSampleCount);
    }
    public static Value property_get_peak_bit_rate_count(Binding binding, object instance)
    {
        return binding.MakeDynamic((object)((TrackFocusStats)instance).PeakBitRateCount);
    }
    public static Value property_get_peak_added_library_count(Binding binding, object instance)
    {
        return binding.MakeDynamic((object)((TrackFocusStats)instance).PeakAddedLibraryCount);
    }
    public static Value property_get_peak_added_focus_count(Binding binding, object instance)
    {
        return binding.MakeDynamic((object)((TrackFocusStats)instance).PeakAddedFocusCount);
    }
    public static Value property_get_mqa(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).MQA);
    }
    public static Value property_get_lyrics(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).Lyrics);
    }
    public static Value property_get_loudness_ranges(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).LoudnessRanges);
    }
    public static Value property_get_locations(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).Locations);
    }
    public static Value property_get_loading_first(Binding binding, object instance)
    {
        return binding.MakeDynamic((object)((FocusStats<TrackQueryInfo>)instance).LoadingFirst);
    }
    public static Value property_get_loading(Binding binding, object instance)
    {
        return binding.MakeDynamic((object)((FocusStats<TrackQueryInfo>)instance).Loading);
    }
    public static Value property_get_live(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).Live);
    }
    public static Value property_get_labels(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).Labels);
    }
    /// <summary>
    /// This adapter only reads IsLoaded, Loading and LoadingFirst; none of its methods sets them.
    /// </summary>
    public static Value property_get_is_loaded(Binding binding, object instance)
    {
        return binding.MakeDynamic((object)((FocusStats<TrackQueryInfo>)instance).IsLoaded);
    }
    public static Value property_get_genres(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).Genres);
    }
    public static Value property_get_file_formats(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).FileFormats);
    }
    public static Value property_get_composers(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).Composers);
    }
    public static Value property_get_channel_layout(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).ChannelLayout);
    }
    public static Value property_get_bits_per_sample(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).BitsPerSample);
    }
    public static Value property_get_bit_rates(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).BitRates);
    }
    public static Value property_get_added(Binding binding, object instance)
    {
        return binding.MakeDynamic(((TrackFocusStats)instance).Added);
    }

    /// <summary>
    /// The parameter array picks the HasSubgenres overload taking exactly one string; if none
    /// matches, Type.GetMethod returns null and the array holds that null. Each call repeats the
    /// reflection search and allocates a new array.
    /// </summary>
    public static MethodBase[] method_has_subgenres()
    {
        return new MethodBase[] { typeof(TrackFocusStats).GetMethod("HasSubgenres", Lookup, null, new[] { typeof(string) }, null) };
    }
    /// <summary>
    /// Returns the same lookup as method_has_subgenres, so a caller binding either name reaches the
    /// one HasSubgenres(string) member.
    /// </summary>
    public static MethodBase[] constmethod_has_subgenres()
    {
        return new MethodBase[] { typeof(TrackFocusStats).GetMethod("HasSubgenres", Lookup, null, new[] { typeof(string) }, null) };
    }
    /// <summary>
    /// GetSubgenres is matched by exactly two string parameters, in that order.
    /// </summary>
    public static MethodBase[] method_get_subgenres()
    {
        return new MethodBase[] { typeof(TrackFocusStats).GetMethod("GetSubgenres", Lookup, null, new[] { typeof(string), typeof(string) }, null) };
    }
    public static MethodBase[] constmethod_get_subgenres()
    {
        return new MethodBase[] { typeof(TrackFocusStats).GetMethod("GetSubgenres", Lookup, null, new[] { typeof(string), typeof(string) }, null) };
    }
    public static MethodBase[] method_get_genres()
    {
        return new MethodBase[] { typeof(TrackFocusStats).GetMethod("GetGenres", Lookup, null, new[] { typeof(string) }, null) };
    }
    public static MethodBase[] constmethod_get_genres()
    {
        return new MethodBase[] { typeof(TrackFocusStats).GetMethod("GetGenres", Lookup, null, new[] { typeof(string) }, null) };
    }
    public static MethodBase[] method_get_genre_count()
    {
        return new MethodBase[] { typeof(TrackFocusStats).GetMethod("GetGenreCount", Lookup, null, new[] { typeof(string) }, null) };
    }
    public static MethodBase[] constmethod_get_genre_count()
    {
        return new MethodBase[] { typeof(TrackFocusStats).GetMethod("GetGenreCount", Lookup, null, new[] { typeof(string) }, null) };
    }
    /// <summary>
    /// Unload and Load are looked up on FocusStats&lt;TrackQueryInfo&gt; as parameterless methods
    /// and, unlike the query lookups above, have no constmethod_ twin.
    /// </summary>
    public static MethodBase[] method_unload()
    {
        return new MethodBase[] { typeof(FocusStats<TrackQueryInfo>).GetMethod("Unload", Lookup, null, Type.EmptyTypes, null) };
    }
    public static MethodBase[] method_load()
    {
        return new MethodBase[] { typeof(FocusStats<TrackQueryInfo>).GetMethod("Load", Lookup, null, Type.EmptyTypes, null) };
    }
    /// <summary>
    /// The callback type must match exactly, as Action&lt;string,
    /// IList&lt;HistogramItem&lt;TagLite&gt;&gt;&gt;; a merely compatible delegate type is not
    /// matched. From here to the end, each callback-based lookup has only a method_ entry.
    /// </summary>
    public static MethodBase[] method_get_tags()
    {
        return new MethodBase[] { typeof(TrackFocusStats).GetMethod("GetTags", Lookup, null, new[] { typeof(string), typeof(Action<string, IList<HistogramItem<TagLite>>>) }, null) };
    }
    /// <summary>
    /// GetProduction, GetPerformers and GetComposers all take PerformerLite histogram items in
    /// their callbacks, so their lookups differ only in method name.
    /// </summary>
    public static MethodBase[] method_get_production()
    {
        return new MethodBase[] { typeof(TrackFocusStats).GetMethod("GetProduction", Lookup, null, new[] { typeof(string), typeof(Action<string, IList<HistogramItem<PerformerLite>>>) }, null) };
    }
    public static MethodBase[] method_get_performers()
    {
        return new MethodBase[] { typeof(TrackFocusStats).GetMethod("GetPerformers", Lookup, null, new[] { typeof(string), typeof(Action<string, IList<HistogramItem<PerformerLite>>>) }, null) };
    }
    /// <summary>
    /// GetLabels is the one callback lookup here whose histogram items are plain strings.
    /// </summary>
    public static MethodBase[] method_get_labels()
    {
        return new MethodBase[] { typeof(TrackFocusStats).GetMethod("GetLabels", Lookup, null, new[] { typeof(string), typeof(Action<string, IList<HistogramItem<string>>>) }, null) };
    }
    /// <summary>
    /// Has the same string-plus-callback shape as GetPerformers and GetProduction.
    /// </summary>
    public static MethodBase[] method_get_composers()
    {
        return new MethodBase[] { typeof(TrackFocusStats).GetMethod("GetComposers", Lookup, null, new[] { typeof(string), typeof(Action<string, IList<HistogramItem<PerformerLite>>>) }, null) };
    }
}
