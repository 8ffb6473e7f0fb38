/*
 * Exposes the properties and several methods of an album statistics model to a binding runtime
 * through static entry points keyed by name. Each property_get_* method casts the untyped target,
 * reads one property and passes it to Binding.MakeDynamic, returning whatever Value that call
 * produces. Each method_* or constmethod_* method does a reflection lookup by method name and
 * exact parameter types and returns the MethodBase inside an array, leaving invocation to the
 * caller. There are no fields or shared state, so every call reads the live property or repeats
 * the lookup, and the entry points can be called in any order.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Zendazo.Runtime;

/// <summary>
/// Static adapter that exposes AlbumFocusStats members to the binding runtime by name. Each getter
/// casts the untyped target, so passing an object of another type throws InvalidCastException
/// rather than returning an empty value.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_AlbumFocusStats
{
    /// <summary>
    /// The getter keeps no copy of the data and reads Years on every call, so two calls on either
    /// side of a model update can return different Values.
    /// </summary>
    public static Value property_get_years(Binding state, object e)
    {
        // A null target passes the reference cast and then throws NullReferenceException at the
        // property read, so a null target and a wrong-type target fail with different exceptions.
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).Years);
    }
    public static Value property_get_track_counts(Binding state, object e)
    {
        // Binding names follow the property word by word in lower case with underscores, so
        // TrackCounts becomes track_counts; a new getter should keep that mapping.
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).TrackCounts);
    }
    public static Value property_get_tags(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).Tags);
    }
    /// <summary>
    /// Seq, LoadingFirst, Loading and IsLoaded are read through the
    /// FocusStats&lt;AlbumQueryInfo&gt; base type, so these getters also accept any other
    /// FocusStats&lt;AlbumQueryInfo&gt; subclass, not only AlbumFocusStats.
    /// </summary>
    public static Value property_get_seq(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.AlbumQueryInfo>)e).Seq);
    }
    /// <summary>
    /// Getters are ordered by binding name in reverse alphabetical order. Base-class getters such
    /// as seq sit among the others by name rather than in a group of their own.
    /// </summary>
    public static Value property_get_sample_rates(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).SampleRates);
    }
    public static Value property_get_ratings(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).Ratings);
    }
    public static Value property_get_production(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).Production);
    }
    public static Value property_get_picks(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).Picks);
    }
    public static Value property_get_performers(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).Performers);
    }
    /// <summary>
    /// Each peak_*_count getter reads its own property directly. No peak value is computed here
    /// from the matching collection, so peak_year_count reads PeakYearCount and never looks at
    /// Years.
    /// </summary>
    public static Value property_get_peak_year_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).PeakYearCount);
    }
    public static Value property_get_peak_track_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).PeakTrackCount);
    }
    public static Value property_get_peak_tag_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).PeakTagCount);
    }
    /// <summary>
    /// Singular and plural forms are kept exactly as the model spells them: peak_sample_rates_count
    /// and peak_file_formats_count keep the plural, while peak_year_count and peak_tag_count use
    /// the singular.
    /// </summary>
    public static Value property_get_peak_sample_rates_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).PeakSampleRatesCount);
    }
    public static Value property_get_peak_production_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).PeakProductionCount);
    }
    public static Value property_get_peak_performer_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).PeakPerformerCount);
    }
    public static Value property_get_peak_media_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).PeakMediaCount);
    }
    public static Value property_get_peak_loudness_range_count(Binding state, object e)
    {
        // The peak name uses the singular loudness_range while the collection getter further down
        // is loudness_ranges. Each name follows its own property.
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).PeakLoudnessRangeCount);
    }
    public static Value property_get_peak_label_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).PeakLabelCount);
    }
    public static Value property_get_peak_genre_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).PeakGenreCount);
    }
    public static Value property_get_peak_file_formats_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).PeakFileFormatsCount);
    }
    public static Value property_get_peak_composer_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).PeakComposerCount);
    }
    public static Value property_get_peak_channel_layout_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).PeakChannelLayoutCount);
    }
    public static Value property_get_peak_bits_per_sample_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).PeakBitsPerSampleCount);
    }
    public static Value property_get_peak_bit_rate_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).PeakBitRateCount);
    }
    public static Value property_get_peak_album_type_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).PeakAlbumTypeCount);
    }
    public static Value property_get_peak_album_main_image_size_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).PeakAlbumMainImageSizeCount);
    }
    /// <summary>
    /// The two added peaks, library and focus, read separate properties. The added getter further
    /// down reads Added, and this adapter computes no link between the three.
    /// </summary>
    public static Value property_get_peak_added_library_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).PeakAddedLibraryCount);
    }
    public static Value property_get_peak_added_focus_count(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).PeakAddedFocusCount);
    }
    /// <summary>
    /// MQA is written entirely in capitals, so its binding name is the whole property in lower case
    /// as one word, not split at each capital.
    /// </summary>
    public static Value property_get_mqa(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).MQA);
    }
    public static Value property_get_media_counts(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).MediaCounts);
    }
    public static Value property_get_loudness_ranges(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).LoudnessRanges);
    }
    public static Value property_get_locations(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).Locations);
    }
    /// <summary>
    /// Seq, these three load-related getters and the load and unload lookups are the only members
    /// here tied to FocusStats&lt;AlbumQueryInfo&gt;. A change to that base type's generic argument
    /// must be made in all six together.
    /// </summary>
    public static Value property_get_loading_first(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.AlbumQueryInfo>)e).LoadingFirst);
    }
    public static Value property_get_loading(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.AlbumQueryInfo>)e).Loading);
    }
    public static Value property_get_live(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).Live);
    }
    public static Value property_get_labels(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).Labels);
    }
    public static Value property_get_is_loaded(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.AlbumQueryInfo>)e).IsLoaded);
    }
    public static Value property_get_genres(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).Genres);
    }
    public static Value property_get_file_formats(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).FileFormats);
    }
    public static Value property_get_composers(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).Composers);
    }
    public static Value property_get_compilation(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).Compilation);
    }
    /// <summary>
    /// channel_layout is singular, matching ChannelLayout, while most other collection getters such
    /// as bit_rates and album_types are plural. The name follows whatever the model property is
    /// called.
    /// </summary>
    public static Value property_get_channel_layout(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).ChannelLayout);
    }
    public static Value property_get_bootleg(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).Bootleg);
    }
    public static Value property_get_bits_per_sample(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).BitsPerSample);
    }
    public static Value property_get_bit_rates(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).BitRates);
    }
    public static Value property_get_album_types(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).AlbumTypes);
    }
    public static Value property_get_album_main_image_sizes(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).AlbumMainImageSizes);
    }
    /// <summary>
    /// added reads Added directly. It is independent of the peak_added_* getters above, which read
    /// their own properties.
    /// </summary>
    public static Value property_get_added(Binding state, object e)
    {
        return state.MakeDynamic(((Zalsabex.Client.Models.AlbumFocusStats)e).Added);
    }
    /// <summary>
    /// Method lookups return a one-element array resolved by exact parameter types. If the
    /// signature changes, GetMethod returns null and the array holds a single null entry instead of
    /// being empty, so callers see a null MethodBase rather than no overloads.
    /// </summary>
    public static MethodBase[] method_has_subgenres() { return new MethodBase[] { typeof(Zalsabex.Client.Models.AlbumFocusStats).GetMethod("HasSubgenres", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(string) }, null), }; }
    /// <summary>
    /// The const variant resolves the same method as the non-const one. The binding layer may ask
    /// for either name, so both entries must stay in step when the signature changes.
    /// </summary>
    public static MethodBase[] constmethod_has_subgenres() { return new MethodBase[] { typeof(Zalsabex.Client.Models.AlbumFocusStats).GetMethod("HasSubgenres", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(string) }, null), }; }
    /// <summary>
    /// GetSubgenres is matched on two string parameters. Adding or reordering parameters on the
    /// model breaks this lookup.
    /// </summary>
    public static MethodBase[] method_get_subgenres() { return new MethodBase[] { typeof(Zalsabex.Client.Models.AlbumFocusStats).GetMethod("GetSubgenres", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(string), typeof(string), }, null), }; }
    /// <summary>
    /// Runs the same lookup as method_get_subgenres but through a separate GetMethod call, so each
    /// call of either method returns a new array and a freshly resolved MethodBase.
    /// </summary>
    public static MethodBase[] constmethod_get_subgenres() { return new MethodBase[] { typeof(Zalsabex.Client.Models.AlbumFocusStats).GetMethod("GetSubgenres", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(string), typeof(string), }, null), }; }
    /// <summary>
    /// GetGenres is matched on a single string parameter, unlike GetSubgenres, so the MethodBase
    /// returned here takes exactly one string argument.
    /// </summary>
    public static MethodBase[] method_get_genres() { return new MethodBase[] { typeof(Zalsabex.Client.Models.AlbumFocusStats).GetMethod("GetGenres", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(string), }, null), }; }
    /// <summary>
    /// The const twin of get_genres repeats the identical single-string lookup. Both must change
    /// together if the model's parameter list changes.
    /// </summary>
    public static MethodBase[] constmethod_get_genres() { return new MethodBase[] { typeof(Zalsabex.Client.Models.AlbumFocusStats).GetMethod("GetGenres", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(string), }, null), }; }
    /// <summary>
    /// The BindingFlags leave out Static, so only an instance GetGenreCount can match. A static
    /// method of that name would leave the array's single entry null.
    /// </summary>
    public static MethodBase[] method_get_genre_count() { return new MethodBase[] { typeof(Zalsabex.Client.Models.AlbumFocusStats).GetMethod("GetGenreCount", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(string), }, null), }; }
    public static MethodBase[] constmethod_get_genre_count() { return new MethodBase[] { typeof(Zalsabex.Client.Models.AlbumFocusStats).GetMethod("GetGenreCount", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(string), }, null), }; }
    /// <summary>
    /// Unload and Load are resolved on the generic base with an empty parameter list. Only the
    /// parameterless overloads are found.
    /// </summary>
    public static MethodBase[] method_unload() { return new MethodBase[] { typeof(Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.AlbumQueryInfo>).GetMethod("Unload", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { }, null), }; }
    /// <summary>
    /// Load and Unload have no constmethod_ entries, unlike the lookups above, so only the method_
    /// names resolve them here.
    /// </summary>
    public static MethodBase[] method_load() { return new MethodBase[] { typeof(Zalsabex.Client.Models.FocusStats<Zalsabex.Broker.Api.AlbumQueryInfo>).GetMethod("Load", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { }, null), }; }
    /// <summary>
    /// These lookups take a callback Action&lt;string, IList&lt;HistogramItem&lt;T&gt;&gt;&gt;, so
    /// results are delivered asynchronously through the delegate instead of being returned. The
    /// element type in the delegate must match the model exactly, for example PerformerLite for
    /// performers, production and composers, or string for labels.
    /// </summary>
    public static MethodBase[] method_get_tags() { return new MethodBase[] { typeof(Zalsabex.Client.Models.AlbumFocusStats).GetMethod("GetTags", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(string), typeof(Action<string, IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.TagLite>>>), }, null), }; }
    /// <summary>
    /// Production is resolved with PerformerLite elements, the same delegate type as performers and
    /// composers. These three lookups differ only in the method name they search for.
    /// </summary>
    public static MethodBase[] method_get_production() { return new MethodBase[] { typeof(Zalsabex.Client.Models.AlbumFocusStats).GetMethod("GetProduction", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(string), typeof(Action<string, IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>>>), }, null), }; }
    public static MethodBase[] method_get_performers() { return new MethodBase[] { typeof(Zalsabex.Client.Models.AlbumFocusStats).GetMethod("GetPerformers", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(string), typeof(Action<string, IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>>>), }, null), }; }
    /// <summary>
    /// Labels use HistogramItem&lt;string&gt;, not a Lite type. If the model changes its label
    /// element type, the delegate type no longer matches and the returned entry is null.
    /// </summary>
    public static MethodBase[] method_get_labels() { return new MethodBase[] { typeof(Zalsabex.Client.Models.AlbumFocusStats).GetMethod("GetLabels", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(string), typeof(Action<string, IList<Zalsabex.Broker.Api.HistogramItem<string>>>), }, null), }; }
    /// <summary>
    /// None of the callback-based lookups, for tags, production, performers, labels or composers,
    /// has a constmethod_ variant; each is reachable only under its method_ name.
    /// </summary>
    public static MethodBase[] method_get_composers() { return new MethodBase[] { typeof(Zalsabex.Client.Models.AlbumFocusStats).GetMethod("GetComposers", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(string), typeof(Action<string, IList<Zalsabex.Broker.Api.HistogramItem<Zalsabex.Broker.Api.PerformerLite>>>), }, null), }; }
}
