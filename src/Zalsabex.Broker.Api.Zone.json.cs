/*
 * Connects a scripting runtime to a playback zone in three ways: reading values, writing coerced
 * values, and returning reflection handles that the runtime invokes later. Reads and writes go
 * either through static helpers on the type aliased as fn, which take the zone as their first
 * argument, or straight to the zone's own properties. Method handles likewise point either at
 * static fn helpers or at zone instance methods. Nothing is cached, so each call repeats the cast
 * and, for handles, the reflection lookup. subscribe and unsubscribe must be called with the same
 * Binding for the removal to find the delegate that was added.
 */
using System;
using System.Collections.Generic;
using System.Reflection; // For MethodBase
using Zendazo.Runtime;    // For Value

using fn = Zalsabex.Client.Models.brooexposure_BROKERZone;

/// <summary>
/// Adapter that exposes a playback zone to the scripted interface. Each getter turns a zone value
/// into a script Value, each setter coerces a script Value into the zone's own type, and each
/// method_ member returns the reflected targets that script calls dispatch to. Every member casts
/// self to Zalsabex.Broker.Api.Zone, so passing any other object throws InvalidCastException before
/// anything is read or written.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Zone
{
	/// <summary>
	/// Computed values are read through an fn helper that takes the zone as an argument, and the
	/// result is passed to MakeDynamic whatever its CLR type. The getters from here down to
	/// is_private all follow this shape.
	/// </summary>
	public static Value property_get_seekbar_sensitivity(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_seekbar_sensitivity((Zalsabex.Broker.Api.Zone)self));

	/// <summary>
	/// Sensitivity and visibility for each transport control are separate fn reads, so nothing here
	/// ties one to the other.
	/// </summary>
	public static Value property_get_seekbar_visibility(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_seekbar_visibility((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_previous_sensitivity(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_previous_sensitivity((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_previous_visibility(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_previous_visibility((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_next_sensitivity(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_next_sensitivity((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_next_visibility(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_next_visibility((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_skip_sensitivity(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_skip_sensitivity((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_skip_visibility(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_skip_visibility((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_stop_sensitivity(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_stop_sensitivity((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_stop_visibility(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_stop_visibility((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_play_sensitivity(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_play_sensitivity((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_play_visibility(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_play_visibility((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_pause_sensitivity(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_pause_sensitivity((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_pause_visibility(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_pause_visibility((Zalsabex.Broker.Api.Zone)self));

	/// <summary>
	/// stopped, loading, paused and playing are each a separate fn call, and the adapter takes no
	/// single snapshot across them.
	/// </summary>
	public static Value property_get_stopped(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_stopped((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_loading(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_loading((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_paused(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_paused((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_playing(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_playing((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_current_song_time_remaining(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_current_song_time_remaining((Zalsabex.Broker.Api.Zone)self));

	/// <summary>
	/// seek_position and seek_position_raw are two independent fn reads, and the adapter converts
	/// nothing between them.
	/// </summary>
	public static Value property_get_seek_position(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_seek_position((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_seek_position_raw(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_seek_position_raw((Zalsabex.Broker.Api.Zone)self));

	/// <summary>
	/// leveling_target is read without first consulting supports_leveling_target, and
	/// leveling_default is handled the same way.
	/// </summary>
	public static Value property_get_leveling_target(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_leveling_target((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_supports_leveling_target(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_supports_leveling_target((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_leveling_default(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_leveling_default((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_supports_leveling_default(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_supports_leveling_default((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_leveling(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_leveling((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_crossfade_time(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_crossfade_time((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_name(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_name((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_auto_swim(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_auto_swim((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_shuffle(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_shuffle((Zalsabex.Broker.Api.Zone)self));

	public static Value property_get_loop(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_loop((Zalsabex.Broker.Api.Zone)self));

	/// <summary>
	/// is_private comes through fn, while private_to_machine_id further down is read directly from
	/// the zone, and the adapter does not relate the two.
	/// </summary>
	public static Value property_get_is_private(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(fn.property_get_is_private((Zalsabex.Broker.Api.Zone)self));

	/// <summary>
	/// From here to audio_input the getters bypass fn and read the zone's own CLR properties, so
	/// any change to these reads belongs on Zone rather than on fn.
	/// </summary>
	public static Value property_get_zone_id(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(((Zalsabex.Broker.Api.Zone)self).ZoneId);

	/// <summary>
	/// The script name waveform maps to WaveformData. Script names and CLR property names are
	/// linked only by this code, so renaming one side does not rename the other.
	/// </summary>
	public static Value property_get_waveform(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(((Zalsabex.Broker.Api.Zone)self).WaveformData);

	public static Value property_get_swim(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(((Zalsabex.Broker.Api.Zone)self).Swim);

	public static Value property_get_state(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(((Zalsabex.Broker.Api.Zone)self).State);

	public static Value property_get_sleep_timer_pending_at_track_end(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(((Zalsabex.Broker.Api.Zone)self).SleepTimerPendingAtTrackEnd);

	/// <summary>
	/// None of the sleep-timer reads checks IsSleepTimerEnabled before returning its value.
	/// </summary>
	public static Value property_get_sleep_timer_expiration(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(((Zalsabex.Broker.Api.Zone)self).SleepTimerExpiration);

	public static Value property_get_sleep_timer_duration_minutes(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(((Zalsabex.Broker.Api.Zone)self).SleepTimerDurationMinutes);

	public static Value property_get_signal_path(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(((Zalsabex.Broker.Api.Zone)self).SignalPath);

	public static Value property_get_queue(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(((Zalsabex.Broker.Api.Zone)self).Queue);

	public static Value property_get_private_to_machine_id(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(((Zalsabex.Broker.Api.Zone)self).PrivateToMachineId);

	public static Value property_get_now_playing(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(((Zalsabex.Broker.Api.Zone)self).NowPlaying);

	public static Value property_get_mode(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(((Zalsabex.Broker.Api.Zone)self).Mode);

	public static Value property_get_is_sleep_timer_enabled(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(((Zalsabex.Broker.Api.Zone)self).IsSleepTimerEnabled);

	public static Value property_get_icon_key(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(((Zalsabex.Broker.Api.Zone)self).IconKey);

	public static Value property_get_endpoints(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(((Zalsabex.Broker.Api.Zone)self).Endpoints);

	public static Value property_get_channel(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(((Zalsabex.Broker.Api.Zone)self).Channel);

	public static Value property_get_can_undo(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(((Zalsabex.Broker.Api.Zone)self).CanUndo);

	/// <summary>
	/// can_auto_swim_now is exposed only as a read, and the AutoSwimNow handle further down does
	/// not consult it.
	/// </summary>
	public static Value property_get_can_auto_swim_now(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(((Zalsabex.Broker.Api.Zone)self).CanAutoSwimNow);

	public static Value property_get_audio_input(Binding __callerContext__, object self) => __callerContext__.MakeDynamic(((Zalsabex.Broker.Api.Zone)self).AudioInput);

	/// <summary>
	/// The zone is cast before CoerceValue runs, so a wrong self throws before any coercion. The
	/// coerced object is then unboxed, and unboxing requires the exact type: a Value that coerces
	/// to a boxed int 3 fails the (double) cast with InvalidCastException even though 3 fits in a
	/// double, and fn is never called.
	/// </summary>
	public static void property_set_leveling_target(Binding __callerContext__, object self, Value value) => fn.property_set_leveling_target((Zalsabex.Broker.Api.Zone)self, (double)__callerContext__.CoerceValue(value, typeof(double)));

	public static void property_set_leveling_default(Binding __callerContext__, object self, Value value) => fn.property_set_leveling_default((Zalsabex.Broker.Api.Zone)self, (double)__callerContext__.CoerceValue(value, typeof(double)));

	/// <summary>
	/// leveling is set as a string, unlike the numeric target and default. A null result from
	/// CoerceValue passes the string cast unchanged and reaches fn as null.
	/// </summary>
	public static void property_set_leveling(Binding __callerContext__, object self, Value value) => fn.property_set_leveling((Zalsabex.Broker.Api.Zone)self, (string)__callerContext__.CoerceValue(value, typeof(string)));

	/// <summary>
	/// The (int) unbox accepts only a boxed int. A boxed long or double throws instead of being
	/// truncated.
	/// </summary>
	public static void property_set_crossfade_time(Binding __callerContext__, object self, Value value) => fn.property_set_crossfade_time((Zalsabex.Broker.Api.Zone)self, (int)__callerContext__.CoerceValue(value, typeof(int)));

	public static void property_set_auto_swim(Binding __callerContext__, object self, Value value) => fn.property_set_auto_swim((Zalsabex.Broker.Api.Zone)self, (bool)__callerContext__.CoerceValue(value, typeof(bool)));

	public static void property_set_shuffle(Binding __callerContext__, object self, Value value) => fn.property_set_shuffle((Zalsabex.Broker.Api.Zone)self, (bool)__callerContext__.CoerceValue(value, typeof(bool)));

	/// <summary>
	/// Unboxing to LoopMode also accepts a boxed value of the enum's underlying integral type,
	/// which the runtime allows for enums. A value of any other type throws.
	/// </summary>
	public static void property_set_loop(Binding __callerContext__, object self, Value value) => fn.property_set_loop((Zalsabex.Broker.Api.Zone)self, (Zalsabex.Broker.Api.LoopMode)__callerContext__.CoerceValue(value, typeof(Zalsabex.Broker.Api.LoopMode)));

	/// <summary>
	/// Each handle is looked up by exact name and exact parameter list among the public and
	/// non-public statics of fn. If that signature changes, GetMethod returns null and the array
	/// holds a null entry instead of an exception being thrown. transfer_to takes two zones plus a
	/// string callback.
	/// </summary>
	public static MethodBase[] method_transfer_to() => new MethodBase[]{typeof(fn).GetMethod("method_transfer_to", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(Zalsabex.Broker.Api.Zone), typeof(Action<string>) }, null)};

	/// <summary>
	/// unlink and link share the parameter list (zone, IList&lt;Endpoint&gt;, Action&lt;string&gt;)
	/// and differ only by name.
	/// </summary>
	public static MethodBase[] method_unlink() => new MethodBase[]{typeof(fn).GetMethod("method_unlink", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(IList<Zalsabex.Broker.Api.Endpoint>), typeof(Action<string>) }, null)};

	public static MethodBase[] method_link() => new MethodBase[]{typeof(fn).GetMethod("method_link", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(IList<Zalsabex.Broker.Api.Endpoint>), typeof(Action<string>) }, null)};

	/// <summary>
	/// The swim play handles share the shape (zone, string, list, string, PlayFeedback callback).
	/// Only the element type of the list, here Mix, separates them.
	/// </summary>
	public static MethodBase[] method_play_swim_mixes() => new MethodBase[]{typeof(fn).GetMethod("method_play_swim_mixes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.Mix>), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	public static MethodBase[] method_play_swim_playlists() => new MethodBase[]{typeof(fn).GetMethod("method_play_swim_playlists", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.Playlist>), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	public static MethodBase[] method_play_swim_performances() => new MethodBase[]{typeof(fn).GetMethod("method_play_swim_performances", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.PerformanceBase>), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	public static MethodBase[] method_play_swim_works() => new MethodBase[]{typeof(fn).GetMethod("method_play_swim_works", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.WorkBase>), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	public static MethodBase[] method_play_swim_albums() => new MethodBase[]{typeof(fn).GetMethod("method_play_swim_albums", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.AlbumBase>), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	/// <summary>
	/// The swim mix-item variant adds an int before the second string, while the non-swim
	/// play_mix_items below has no such int.
	/// </summary>
	public static MethodBase[] method_play_swim_mix_items() => new MethodBase[]{typeof(fn).GetMethod("method_play_swim_mix_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.MixItem>), typeof(int), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	/// <summary>
	/// This is the only handle array with two entries: the PlaylistItemBase overload first, then
	/// the PlaylistItem one. Because IList&lt;T&gt; is invariant, neither entry accepts the other's
	/// list type, so the runtime must choose between them by argument type.
	/// </summary>
	public static MethodBase[] method_play_swim_playlist_items() => new MethodBase[]
	{
		typeof(fn).GetMethod("method_play_swim_playlist_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.PlaylistItemBase>), typeof(int), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null),
		typeof(fn).GetMethod("method_play_swim_playlist_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.PlaylistItem>), typeof(int), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)
	};

	/// <summary>
	/// Like play_tracks below, this carries an int between the track list and the second string.
	/// </summary>
	public static MethodBase[] method_play_swim_tracks() => new MethodBase[]{typeof(fn).GetMethod("method_play_swim_tracks", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.TrackBase>), typeof(int), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	/// <summary>
	/// play_discs takes an IList&lt;Int32&gt; together with an Album, rather than a list of library
	/// objects.
	/// </summary>
	public static MethodBase[] method_play_discs() => new MethodBase[]{typeof(fn).GetMethod("method_play_discs", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Int32>), typeof(Zalsabex.Broker.Api.Album), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	/// <summary>
	/// The third parameter is typed object, so any reference or boxed value fits that position of
	/// this handle.
	/// </summary>
	public static MethodBase[] method_play_browser() => new MethodBase[]{typeof(fn).GetMethod("method_play_browser", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(object), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	/// <summary>
	/// genres and labels below have identical signatures with IList&lt;string&gt;, so only the name
	/// picks the fn method.
	/// </summary>
	public static MethodBase[] method_play_genres() => new MethodBase[]{typeof(fn).GetMethod("method_play_genres", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<string>), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	public static MethodBase[] method_play_tags() => new MethodBase[]{typeof(fn).GetMethod("method_play_tags", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.TagBase>), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	public static MethodBase[] method_play_labels() => new MethodBase[]{typeof(fn).GetMethod("method_play_labels", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<string>), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	/// <summary>
	/// composers and performers both take IList&lt;PerformerBase&gt; and differ only by name.
	/// </summary>
	public static MethodBase[] method_play_composers() => new MethodBase[]{typeof(fn).GetMethod("method_play_composers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.PerformerBase>), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	public static MethodBase[] method_play_performers() => new MethodBase[]{typeof(fn).GetMethod("method_play_performers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.PerformerBase>), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	/// <summary>
	/// play_channel takes a Channel and a ChannelStream instead of a list and has no leading
	/// string.
	/// </summary>
	public static MethodBase[] method_play_channel() => new MethodBase[]{typeof(fn).GetMethod("method_play_channel", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(Zalsabex.Broker.Api.Channel), typeof(Zalsabex.Broker.Api.ChannelStream), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	/// <summary>
	/// The _from variants take a single container plus a starting point: an int for a mix, and a
	/// PlaylistItem for a playlist below.
	/// </summary>
	public static MethodBase[] method_play_mix_from() => new MethodBase[]{typeof(fn).GetMethod("method_play_mix_from", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(Zalsabex.Broker.Api.Mix), typeof(int), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	public static MethodBase[] method_play_mixes() => new MethodBase[]{typeof(fn).GetMethod("method_play_mixes", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.Mix>), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	public static MethodBase[] method_play_playlist_from() => new MethodBase[]{typeof(fn).GetMethod("method_play_playlist_from", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(Zalsabex.Broker.Api.Playlist), typeof(Zalsabex.Broker.Api.PlaylistItem), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	public static MethodBase[] method_play_playlists() => new MethodBase[]{typeof(fn).GetMethod("method_play_playlists", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.Playlist>), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	public static MethodBase[] method_play_performances() => new MethodBase[]{typeof(fn).GetMethod("method_play_performances", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.PerformanceBase>), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	public static MethodBase[] method_play_works() => new MethodBase[]{typeof(fn).GetMethod("method_play_works", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.WorkBase>), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	public static MethodBase[] method_play_albums() => new MethodBase[]{typeof(fn).GetMethod("method_play_albums", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.AlbumBase>), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	public static MethodBase[] method_play_mix_items() => new MethodBase[]{typeof(fn).GetMethod("method_play_mix_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.MixItem>), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	/// <summary>
	/// Outside swim mode, the two playlist item list types get separate names (item_bases and
	/// items) rather than sharing one handle array as in the swim case.
	/// </summary>
	public static MethodBase[] method_play_playlist_item_bases() => new MethodBase[]{typeof(fn).GetMethod("method_play_playlist_item_bases", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.PlaylistItemBase>), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	public static MethodBase[] method_play_playlist_items() => new MethodBase[]{typeof(fn).GetMethod("method_play_playlist_items", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.PlaylistItem>), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	public static MethodBase[] method_play_tracks() => new MethodBase[]{typeof(fn).GetMethod("method_play_tracks", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(IList<Zalsabex.Broker.Api.TrackBase>), typeof(int), typeof(string), typeof(Action<Zalsabex.Broker.Api.PlayFeedback>) }, null)};

	/// <summary>
	/// begin_transport_seek and end_transport_seek share the shape (zone, Int32), and the adapter
	/// imposes no order between calls to them.
	/// </summary>
	public static MethodBase[] method_end_transport_seek() => new MethodBase[]{typeof(fn).GetMethod("method_end_transport_seek", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(Int32) }, null)};

	public static MethodBase[] method_begin_transport_seek() => new MethodBase[]{typeof(fn).GetMethod("method_begin_transport_seek", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(Int32) }, null)};

	/// <summary>
	/// There is no script setter for name or icon_key, so these handles are the write paths. Only
	/// set_icon_key takes a string callback.
	/// </summary>
	public static MethodBase[] method_set_icon_key() => new MethodBase[]{typeof(fn).GetMethod("method_set_icon_key", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string), typeof(Action<string>) }, null)};

	public static MethodBase[] method_set_name() => new MethodBase[]{typeof(fn).GetMethod("method_set_name", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(string) }, null)};

	/// <summary>
	/// The user_ handles are fn statics taking just the zone, separate from the PlayPause, Play and
	/// Pause instance handles further down.
	/// </summary>
	public static MethodBase[] method_user_play_pause() => new MethodBase[]{typeof(fn).GetMethod("method_user_play_pause", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone) }, null)};

	public static MethodBase[] method_user_unpause() => new MethodBase[]{typeof(fn).GetMethod("method_user_unpause", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone) }, null)};

	public static MethodBase[] method_user_play() => new MethodBase[]{typeof(fn).GetMethod("method_user_play", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone) }, null)};

	/// <summary>
	/// skip_to takes a TransportTrack as its target.
	/// </summary>
	public static MethodBase[] method_skip_to() => new MethodBase[]{typeof(fn).GetMethod("method_skip_to", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(Zalsabex.Broker.Api.TransportTrack) }, null)};

	/// <summary>
	/// The parameter types must be Nullable&lt;Boolean&gt; and Nullable&lt;Int32&gt; exactly. A
	/// helper declared with plain bool or int would not match this lookup.
	/// </summary>
	public static MethodBase[] method_set_sleep_timer() => new MethodBase[]{typeof(fn).GetMethod("method_set_sleep_timer", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Zone), typeof(Nullable<Boolean>), typeof(Nullable<Int32>), typeof(Action) }, null)};

	/// <summary>
	/// From here on, handles are looked up on Zone itself with the Instance flag and, except for
	/// Clear, an empty Type[], so only the parameterless overload matches. The invoker supplies the
	/// zone as the call target, not as the first argument.
	/// </summary>
	public static MethodBase[] method_undo() => new MethodBase[]{typeof(Zalsabex.Broker.Api.Zone).GetMethod("Undo", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null)};

	public static MethodBase[] method_suspend() => new MethodBase[]{typeof(Zalsabex.Broker.Api.Zone).GetMethod("Suspend", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null)};

	public static MethodBase[] method_stop() => new MethodBase[]{typeof(Zalsabex.Broker.Api.Zone).GetMethod("Stop", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null)};

	public static MethodBase[] method_skip() => new MethodBase[]{typeof(Zalsabex.Broker.Api.Zone).GetMethod("Skip", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null)};

	public static MethodBase[] method_remove_all() => new MethodBase[]{typeof(Zalsabex.Broker.Api.Zone).GetMethod("RemoveAll", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null)};

	public static MethodBase[] method_previous() => new MethodBase[]{typeof(Zalsabex.Broker.Api.Zone).GetMethod("Previous", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null)};

	public static MethodBase[] method_play_pause() => new MethodBase[]{typeof(Zalsabex.Broker.Api.Zone).GetMethod("PlayPause", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null)};

	public static MethodBase[] method_play() => new MethodBase[]{typeof(Zalsabex.Broker.Api.Zone).GetMethod("Play", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null)};

	public static MethodBase[] method_pause() => new MethodBase[]{typeof(Zalsabex.Broker.Api.Zone).GetMethod("Pause", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null)};

	public static MethodBase[] method_next() => new MethodBase[]{typeof(Zalsabex.Broker.Api.Zone).GetMethod("Next", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null)};

	/// <summary>
	/// Clear is the only instance handle with a parameter, a single string.
	/// </summary>
	public static MethodBase[] method_clear() => new MethodBase[]{typeof(Zalsabex.Broker.Api.Zone).GetMethod("Clear", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null)};

	public static MethodBase[] method_auto_swim_now() => new MethodBase[]{typeof(Zalsabex.Broker.Api.Zone).GetMethod("AutoSwimNow", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { }, null)};

	/// <summary>
	/// Binding.Handler1(object) is bound to the Binding instance as an Action&lt;Zone&gt;. This is
	/// allowed because a Zone argument converts to object. Subscribing twice adds the handler
	/// twice.
	/// </summary>
	public static void subscribe(Binding __callerContext__, object self) => ((Zalsabex.Broker.Api.Zone)self).Changed += (Action<Zalsabex.Broker.Api.Zone>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.Zone>), __callerContext__, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));

	/// <summary>
	/// A freshly created delegate with the same target and method compares equal to the one added,
	/// so -= removes one matching entry. If a different Binding is passed, nothing matches and
	/// nothing is removed.
	/// </summary>
	public static void unsubscribe(Binding __callerContext__, object self) => ((Zalsabex.Broker.Api.Zone)self).Changed -= (Action<Zalsabex.Broker.Api.Zone>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.Zone>), __callerContext__, typeof(Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null));
}
