/*
 * Adapts a broker Zone for the client layer through static members that each take the zone as
 * their first argument. Each member reads zone state, forwards a value to one of the zone's Set
 * methods, or starts playback through ZalsabexPlayActions using the current profile's id. Most
 * play methods turn a UI priority string into PlayParameters through ConvertParameters. For
 * "start_radio", or for seed-based kinds such as performers and genres, they build SwimParameters
 * and call PlaySwim instead, and every result reaches the callback as the PlayFeedback or as null.
 * A static attached seek override is shared by begin_transport_seek, end_transport_seek and the
 * seek-position getter. The remaining members derive button visibility and enabled flags from the
 * zone's mode and state, or link, unlink and transfer endpoints through the broker transport.
 */
namespace Zalsabex.Client.Models
{
	using System;
	using System.Text.Json;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Concurrent;
	using System.Linq;
	using Zalsabex;
	using System.Net.WebSockets;

	using Zalsabex.Broker.Api;
// Each attribute pairs a snake_case name with a Zone member through nameof, so renaming or
// removing that member on Zone breaks the build here rather than failing later. Transport actions
// such as play, next and undo are listed with ExposeMethod, and state such as queue, endpoints and
// the sleep timer fields with ExposeProperty. The static members below are separate from this
// list.
[Zendazo.Extension(typeof(global::Zalsabex.Broker.Api.Zone))]
[Zendazo.ExposeProperty("zone_id", nameof(Zone.ZoneId))]
[Zendazo.ExposeProperty("private_to_machine_id", nameof(Zone.PrivateToMachineId))]
[Zendazo.ExposeProperty("mode", nameof(Zone.Mode))]
[Zendazo.ExposeProperty("state", nameof(Zone.State))]
[Zendazo.ExposeProperty("waveform", nameof(Zone.WaveformData))]
[Zendazo.ExposeProperty("channel", nameof(Zone.Channel))]
[Zendazo.ExposeProperty("audio_input", nameof(Zone.AudioInput))]
[Zendazo.ExposeProperty("now_playing", nameof(Zone.NowPlaying))]
[Zendazo.ExposeProperty("queue", nameof(Zone.Queue))]
[Zendazo.ExposeProperty("swim", nameof(Zone.Swim))]
[Zendazo.ExposeProperty("signal_path", nameof(Zone.SignalPath))]
[Zendazo.ExposeMethod("play", nameof(Zone.Play))]
[Zendazo.ExposeMethod("play_pause", nameof(Zone.PlayPause))]
[Zendazo.ExposeMethod("pause", nameof(Zone.Pause))]
[Zendazo.ExposeMethod("unpause", nameof(Zone.Unpause))]
[Zendazo.ExposeMethod("suspend", nameof(Zone.Suspend))]
[Zendazo.ExposeMethod("stop", nameof(Zone.Stop))]
[Zendazo.ExposeMethod("next", nameof(Zone.Next))]
[Zendazo.ExposeMethod("skip", nameof(Zone.Skip))]
[Zendazo.ExposeMethod("previous", nameof(Zone.Previous))]
[Zendazo.ExposeProperty("can_undo", nameof(Zone.CanUndo))]
[Zendazo.ExposeMethod("undo", nameof(Zone.Undo))]
[Zendazo.ExposeMethod("clear", nameof(Zone.Clear))]
[Zendazo.ExposeProperty("endpoints", nameof(Zone.Endpoints))]
[Zendazo.ExposeMethod("remove_all", nameof(Zone.RemoveAll))]
[Zendazo.ExposeProperty("can_auto_swim_now", nameof(Zone.CanAutoSwimNow))]
[Zendazo.ExposeMethod("auto_swim_now", nameof(Zone.AutoSwimNow))]
[Zendazo.ExposeProperty("icon_key", nameof(Zone.IconKey))]
[Zendazo.ExposeProperty("is_sleep_timer_enabled", nameof(Zone.IsSleepTimerEnabled))]
[Zendazo.ExposeProperty("sleep_timer_duration_minutes", nameof(Zone.SleepTimerDurationMinutes))]
[Zendazo.ExposeProperty("sleep_timer_expiration", nameof(Zone.SleepTimerExpiration))]
[Zendazo.ExposeProperty("sleep_timer_pending_at_track_end", nameof(Zone.SleepTimerPendingAtTrackEnd))]
public static class brooexposure_BROKERZone
{
	// The callback ignores the result, so the caller learns that the request finished but not
	// whether it worked.
	public static void method_set_sleep_timer(global::Zalsabex.Broker.Api.Zone z, global::System.Nullable<bool> is_enabled, global::System.Nullable<int> duration_minutes, Action cb)
	{
		z.SetSleepTimer(is_enabled, duration_minutes, _ =>
		{
			// cb is invoked without a null check, so a null callback throws inside the zone's
			// result handler when the request finishes, not when set_sleep_timer is called.
			cb.Invoke();
		});
	}

	// Starting() runs before the queue jump, as it does for the other user start actions.
	public static void method_skip_to(global::Zalsabex.Broker.Api.Zone z, global::Zalsabex.Broker.Api.TransportTrack track)
	{
		ZalsabexPlayActions.Starting();
		// The jump goes through the zone's Queue object rather than through a ZalsabexPlayActions
		// transport call, unlike the play methods further down.
		z.Queue.PlayFromHere(track);
	}

	/// <summary>
	/// Passes the zone straight to ZalsabexPlayActions.Play. Unlike user_unpause, this method does
	/// not signal Starting itself.
	/// </summary>
	public static void method_user_play(global::Zalsabex.Broker.Api.Zone z)
	{
		ZalsabexPlayActions.Play(z);
	}

	// Same ordering as skip_to: Starting() is signalled, then the zone is unpaused.
	public static void method_user_unpause(global::Zalsabex.Broker.Api.Zone z)
	{
		ZalsabexPlayActions.Starting();
		z.Unpause();
	}

	/// <summary>
	/// Passes the whole zone, so the choice between playing and pausing is made in
	/// ZalsabexPlayActions.PlayPause and not here.
	/// </summary>
	public static void method_user_play_pause(global::Zalsabex.Broker.Api.Zone z)
	{
		ZalsabexPlayActions.PlayPause(z);
	}

	// A zone counts as private whenever it carries a machine id.
	public static bool property_get_is_private(global::Zalsabex.Broker.Api.Zone z)
	{
		return z.PrivateToMachineId.HasValue;
	}

	/// <summary>
	/// The loop, shuffle and auto swim members come as get/set pairs. Each getter reads a property,
	/// and each setter writes through a separate Set method on the zone. The setters return
	/// nothing, so callers get no confirmation.
	/// </summary>
	public static global::Zalsabex.Broker.Api.LoopMode property_get_loop(global::Zalsabex.Broker.Api.Zone z)
	{
		return z.Loop;
	}

	public static bool property_get_shuffle(global::Zalsabex.Broker.Api.Zone z)
	{
		return z.Shuffle;
	}

	public static bool property_get_auto_swim(global::Zalsabex.Broker.Api.Zone z)
	{
		return z.AutoSwim;
	}

	public static void property_set_loop(global::Zalsabex.Broker.Api.Zone z, global::Zalsabex.Broker.Api.LoopMode v)
	{
		z.SetLoop(v);
	}

	public static void property_set_shuffle(global::Zalsabex.Broker.Api.Zone z, bool v)
	{
		z.SetShuffle(v);
	}

	public static void property_set_auto_swim(global::Zalsabex.Broker.Api.Zone z, bool v)
	{
		z.SetAutoSwim(v);
	}

	// Trims surrounding whitespace, and passes a null name through unchanged.
	public static void method_set_name(global::Zalsabex.Broker.Api.Zone z, string? name)
	{
		// Example: "  Kitchen " is sent as "Kitchen". A name made only of whitespace becomes an
		// empty string, not null, so it still reaches SetName as a name.
		if (name != null)
			name = name.Trim();
		z.SetName(name);
	}

	// An explicit zone name wins. With no name, a single-endpoint zone shows that endpoint's name,
	// and a zone with several endpoints gets null.
	public static string? property_get_name(global::Zalsabex.Broker.Api.Zone z)
	{
		if (z.Name != null)
			return z.Name;
		// Example: with Name null and one endpoint named Den, this returns Den. With Name null and
		// zero endpoints it also returns null. First() runs only after the count check, so it
		// cannot throw on an empty list.
		if (z.Endpoints.Count == 1)
			return z.Endpoints.First().Name;
		return null;
	}

	/// <summary>
	/// Crossfade is passed through as a plain int in both directions, with no range check or unit
	/// conversion in this class.
	/// </summary>
	public static int property_get_crossfade_time(global::Zalsabex.Broker.Api.Zone z)
	{
		return z.CrossFade;
	}

	public static void property_set_crossfade_time(global::Zalsabex.Broker.Api.Zone z, int val)
	{
		z.SetCrossFade(val);
	}

	// The result Status is cast to string for the callback; the cast relies on Status converting
	// to string.
	public static void method_set_icon_key(global::Zalsabex.Broker.Api.Zone z, string val, Action<string> cb)
	{
		z.SetIconKey(val, r => {
			cb((string)r.Status);
		});
	}

	public static global::Zalsabex.Broker.Api.VolumeLeveling property_get_leveling(global::Zalsabex.Broker.Api.Zone z)
	{
		return z.VolumeLeveling;
	}

	// The leveling string is matched against VolumeLeveling without case, and an unknown value
	// throws.
	public static void property_set_leveling(global::Zalsabex.Broker.Api.Zone z, string val)
	{
		// Because Enum.Parse also accepts numeric strings, a value such as "2" is converted
		// without a name lookup.
		z.SetVolumeLeveling(Enum.Parse<VolumeLeveling>(val, true));
	}

	/// <summary>
	/// The supports flags are read separately from the values they guard. The setters below do not
	/// consult them, so a caller has to check the flag before offering the matching control.
	/// </summary>
	public static bool property_get_supports_leveling_default(global::Zalsabex.Broker.Api.Zone z)
	{
		return z.SupportsVolumeLevelingDefaultAdjustment;
	}

	public static double property_get_leveling_default(global::Zalsabex.Broker.Api.Zone z)
	{
		return z.VolumeLevelingDefaultAdjustment;
	}

	public static void property_set_leveling_default(global::Zalsabex.Broker.Api.Zone z, double val)
	{
		z.SetVolumeLevelingDefaultAdjustment(val);
	}

	public static bool property_get_supports_leveling_target(global::Zalsabex.Broker.Api.Zone z)
	{
		return z.SupportsVolumeLevelingTargetLevel;
	}

	public static double property_get_leveling_target(global::Zalsabex.Broker.Api.Zone z)
	{
		return z.VolumeLevelingTargetLevel;
	}

	public static void property_set_leveling_target(global::Zalsabex.Broker.Api.Zone z, double val)
	{
		z.SetVolumeLevelingTargetLevel(val);
	}

	/// <summary>
	/// Returns the zone's own position and bypasses the drag override that
	/// property_get_seek_position applies. It is null when the zone reports no position.
	/// </summary>
	public static global::System.Nullable<int> property_get_seek_position_raw(global::Zalsabex.Broker.Api.Zone z)
	{
		return z.SeekPosition;
	}

	/// <summary>
	/// One static property object serves every zone. Get and Set take the zone as the key, so each
	/// zone carries its own override value, and a drag on one zone does not move another zone's
	/// bar.
	/// </summary>
	public static Zalsabex.Client.AttachedProperty<global::Zalsabex.Broker.Api.Zone, global::System.Nullable<int>> SeekPositionOverrideProperty;

	/// <summary>
	/// The static constructor runs once, before the class is first used, so the override property
	/// exists before any seek method or getter touches it.
	/// </summary>
	static brooexposure_BROKERZone()
	{
		// The default getter yields null, so a zone with no seek in progress falls through to its
		// own SeekPosition.
		SeekPositionOverrideProperty = new Zalsabex.Client.AttachedProperty<global::Zalsabex.Broker.Api.Zone, global::System.Nullable<int>>(zone => default(global::System.Nullable<int>));
	}

	/// <summary>
	/// Example: a zone at 30 that is dragged to 95 reports 95. It keeps reporting 95 until the
	/// callback in end_transport_seek clears the override, and then reports the zone's own value
	/// again.
	/// </summary>
	public static global::System.Nullable<int> property_get_seek_position(global::Zalsabex.Broker.Api.Zone z)
	{
		// A non-null override set during a drag wins over the zone's reported position.
		var p = SeekPositionOverrideProperty.Get(z);
		if (p != null)
			return p;
		return z.SeekPosition;
	}

	// Only sets the override and raises a change notice; nothing is sent to the zone until the
	// drag ends.
	public static void method_begin_transport_seek(global::Zalsabex.Broker.Api.Zone z, int pos)
	{
		SeekPositionOverrideProperty.Set(z, pos);
		// The notice is raised after Set, so anything re-reading the zone on this notice sees the
		// new override. A drag can call this method repeatedly, and each call overwrites the
		// previous value.
		RootBase.Instance.NotifyChanged(z);
	}

	// Keeps the override at the final position until the zone answers the seek, so the bar does
	// not jump back to the old position in between. The override is cleared in the callback
	// whatever the result, and the zone's own SeekPosition shows again.
	public static void method_end_transport_seek(global::Zalsabex.Broker.Api.Zone z, int pos)
	{
		method_begin_transport_seek(z, pos);
		// If Seek never invokes its callback, the override stays set and the bar stays at pos. The
		// callback ignores result, so a failed seek clears the override the same way a successful
		// one does.
		z.Seek(pos, result => {
			SeekPositionOverrideProperty.Set(z, null);
			RootBase.Instance.NotifyChanged(z);
		});
	}

	public static global::System.Nullable<int> property_get_current_song_time_remaining(global::Zalsabex.Broker.Api.Zone z)
	{
		// Both null checks must pass. A zone with no position or no current track reports null
		// rather than zero, so a caller can tell that no remaining time is known.
		var pos = z.SeekPosition;
		if (pos == null)
			return null;
		var tr = z.GetTrack();
		if (tr == null)
			return null;
		// Uses the raw SeekPosition, never a drag override, so the remaining time tracks actual
		// playback during a seek drag. Example: LengthSeconds 240 and SeekPosition 90 give 150.
		// The value goes negative if the position passes the reported length.
		return (tr.LengthSeconds - z.SeekPosition.Value);
	}

	// Maps a UI priority string onto PlayParameters. A trailing "_from_here" is stripped and sets
	// IsFromHere; for example "play_now_from_here" becomes IsFromHere true with Priority Now.
	// "shuffle_play" becomes a Replace with Shuffle set. Any other string must name a PlayPriority
	// member, compared without case, or Enum.Parse throws.
	static Zalsabex.Broker.Api.PlayParameters ConvertParameters(string priority, string gms_type)
	{
		// LanguagePreferences are read from the current localization on every call, so a language
		// change made between two plays applies to the later one.
		var ret = new Zalsabex.Broker.Api.PlayParameters {
			LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences,
		};

		// ClickElement is taken before the suffix is stripped, so it keeps the full string the UI
		// sent.
		ret.ClickElement = priority;

		// The suffix must be removed before the lookups below, since they compare whole strings.
		if (priority.EndsWith("_from_here", StringComparison.Ordinal))
		{
			// Replace removes every occurrence of the text, not only the trailing one. Example:
			// "play_now_from_here" becomes "play_now" with IsFromHere true.
			priority = priority.Replace("_from_here", "");
			ret.IsFromHere = true;
		}
		// The suffix is stripped before this test, so "shuffle_play_from_here" also lands here and
		// sets Shuffle, Priority Now and IsFromHere.
		if (priority == "shuffle_play")
		{
			ret.Shuffle = true;
			ret.Priority = Zalsabex.Broker.Api.PlayPriority.Now;
		}
		else
		{
			// Only these three UI names are remapped. A string that already names a member, such
			// as "next" or "Queue", parses directly. Example: "add_next_from_here" is stripped to
			// "add_next", remapped to "Next" and parsed as PlayPriority.Next.
			if (priority == "play_now") priority = "Now";
			if (priority == "add_next") priority = "Next";
			if (priority == "add_to_queue") priority = "Queue";
			ret.Priority = Enum.Parse<Zalsabex.Broker.Api.PlayPriority>(priority, true);
		}

		// gms_type is stored as ClickSource unchanged and is not inspected, so an empty or null
		// value passes through.
		ret.ClickSource = gms_type;
		
		return ret;
	}
	public static void method_play_tracks(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackBase> tracks, global::System.Int32 offset, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		// "start_radio" is sent to the radio path because it is no PlayPriority name and would
		// make ConvertParameters throw.
		if (priority == "start_radio")
		{
			method_play_swim_tracks(z, priority, tracks, offset, gms_type, cb);
			return;	
		}

		// TransportForPlay receives the raw priority, including any "_from_here" suffix, while
		// ConvertParameters strips its own copy. The tracks are offset with Skip, so an offset
		// past the end gives an empty sequence and a negative offset acts as zero.
		ZalsabexPlayActions.TransportForPlay(priority).PlayTracks(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			ConvertParameters(priority, gms_type),
			tracks.Skip(offset),
			result => {
				// A failed result reaches the caller as null rather than as an exception. Every
				// play method below reports failure the same way.
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}

	/// <summary>
	/// Unlike play_tracks, this method takes no offset. The radio branch always passes offset 0,
	/// and because the list holds PlaylistItem, the swim overload for PlaylistItem is the one
	/// chosen.
	/// </summary>
	public static void method_play_playlist_items(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.PlaylistItem> playlistitems, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		if (priority == "start_radio")
		{
			method_play_swim_playlist_items(z, priority, playlistitems, 0, gms_type, cb);
			return;	
		}
		ZalsabexPlayActions.TransportForPlay(priority).PlayPlaylistItems(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			ConvertParameters(priority, gms_type),
			playlistitems,
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}

	public static void method_play_playlist_item_bases(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.PlaylistItemBase> playlistitems, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		// This list holds PlaylistItemBase, so the radio branch resolves to the swim overload for
		// PlaylistItemBase. IList is invariant, so the two overloads never compete for the same
		// argument.
		if (priority == "start_radio")
		{
			method_play_swim_playlist_items(z, priority, playlistitems, 0, gms_type, cb);
			return;	
		}
		ZalsabexPlayActions.TransportForPlay(priority).PlayPlaylistItemBases(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			ConvertParameters(priority, gms_type),
			playlistitems,
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}

	/// <summary>
	/// The radio branch passes offset 0, so every mix item seeds the radio, and each item is
	/// expanded into its tracks there.
	/// </summary>
	public static void method_play_mix_items(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.MixItem> mixitems, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		if (priority == "start_radio")
		{
			method_play_swim_mix_items(z, priority, mixitems, 0, gms_type, cb);
			return;	
		}
		ZalsabexPlayActions.TransportForPlay(priority).PlayMixItems(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			ConvertParameters(priority, gms_type),
			mixitems,
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}

	/// <summary>
	/// The literal false and the current ShowHidden flag are passed positionally to PlayAlbums.
	/// ShowHidden is read at call time, so toggling it affects only later plays.
	/// </summary>
	public static void method_play_albums(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.AlbumBase> albums, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		if (priority == "start_radio")
		{
			method_play_swim_albums(z, priority, albums, gms_type, cb);
			return;	
		}
		ZalsabexPlayActions.TransportForPlay(priority).PlayAlbums(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			ConvertParameters(priority, gms_type),
			albums,
			false,
			RootBase.Instance.ShowHidden,
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}

	/// <summary>
	/// Argument order differs from play_albums: here ShowHidden comes before the literal true. Keep
	/// this order when editing either call.
	/// </summary>
	public static void method_play_works(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.WorkBase> works, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		if (priority == "start_radio")
		{
			method_play_swim_works(z, priority, works, gms_type, cb);
			return;	
		}
		ZalsabexPlayActions.TransportForPlay(priority).PlayWorks(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			ConvertParameters(priority, gms_type),
			works,
			RootBase.Instance.ShowHidden,
			true,
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}

	

	/// <summary>
	/// Only ShowHidden follows the list here, with no extra literal. The radio branch seeds from
	/// works derived from the performances.
	/// </summary>
	public static void method_play_performances(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.PerformanceBase> performances, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		if (priority == "start_radio")
		{
			method_play_swim_performances(z, priority, performances, gms_type, cb);
			return;	
		}
		ZalsabexPlayActions.TransportForPlay(priority).PlayPerformances(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			ConvertParameters(priority, gms_type),
			performances,
			RootBase.Instance.ShowHidden,
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}

	/// <summary>
	/// Plays the playlists as given. The radio branch converts them to PlaylistBase for the seed
	/// list.
	/// </summary>
	public static void method_play_playlists(global::Zalsabex.Broker.Api.Zone z, string priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.Playlist> playlists, string gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		if (priority == "start_radio")
		{
			method_play_swim_playlists(z, priority, playlists, gms_type, cb);
			return;	
		}
		ZalsabexPlayActions.TransportForPlay(priority).PlayPlaylists(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			ConvertParameters(priority, gms_type),
			playlists,
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}

	// This path has no "start_radio" check, so that priority reaches ConvertParameters and throws
	// there.
	public static void method_play_playlist_from(global::Zalsabex.Broker.Api.Zone z, string priority, global::Zalsabex.Broker.Api.Playlist playlist, global::Zalsabex.Broker.Api.PlaylistItem playlistitem, string gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		// The playlist and the chosen item are both passed as received. No offset or filtering is
		// applied in this method.
		ZalsabexPlayActions.TransportForPlay(priority).PlayPlaylist(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			ConvertParameters(priority, gms_type),
			playlist,
			playlistitem,
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}

	/// <summary>
	/// The radio branch converts the mixes to MixBase for the seed list. Otherwise they go to
	/// PlayMixes unchanged.
	/// </summary>
	public static void method_play_mixes(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.Mix> mixes, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		if (priority == "start_radio")
		{
			method_play_swim_mixes(z, priority, mixes, gms_type, cb);
			return;	
		}
		ZalsabexPlayActions.TransportForPlay(priority).PlayMixes(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			ConvertParameters(priority, gms_type),
			mixes,
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}

	// Like method_play_playlist_from, this has no radio branch.
	public static void method_play_mix_from(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::Zalsabex.Broker.Api.Mix mix, int index, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		// The index is passed to PlayMix unchecked. Any bounds handling belongs to the transport
		// call.
		ZalsabexPlayActions.TransportForPlay(priority).PlayMix(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			ConvertParameters(priority, gms_type),
			mix,
			index,
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}

	// A channel plays without priority or click data, so gms_type goes unused.
	public static void method_play_channel(global::Zalsabex.Broker.Api.Zone z, global::Zalsabex.Broker.Api.Channel channel, global::Zalsabex.Broker.Api.ChannelStream stream, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		// TransportForPlay is called with no priority here, as in every PlaySwim path, whereas the
		// priority-based paths pass the UI string.
		ZalsabexPlayActions.TransportForPlay().PlayChannel(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			channel,
			stream,
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}

	// Every priority, not just "start_radio", goes through PlaySwim here. LimitToSeed stays true
	// unless radio was asked for, and LimitToLibrary is set only for "shuffle_play". The composer,
	// label, tag and genre methods below follow the same rule.
	public static void method_play_performers(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.PerformerBase> performers, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		// Examples: "start_radio" gives LimitToSeed false and LimitToLibrary false; "shuffle_play"
		// gives both true; "play_now" gives LimitToSeed true and LimitToLibrary false. gms_type is
		// not used.
		ZalsabexPlayActions.TransportForPlay().PlaySwim(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			new Zalsabex.Broker.Api.SwimParameters { IncludeHidden = RootBase.Instance.ShowHidden, Performers = performers, BrokerId = RootBase.Instance.Broker.BrokerId, Priority = Zalsabex.Broker.Api.SwimPriority.Now, LimitToSeed = priority != "start_radio", LimitToLibrary = priority == "shuffle_play", PreplayTrackFromSeed = true },
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}

	/// <summary>
	/// Composers arrive as PerformerBase, the same element type as performers. Only the
	/// SwimParameters field they fill differs.
	/// </summary>
	public static void method_play_composers(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.PerformerBase> composers, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		ZalsabexPlayActions.TransportForPlay().PlaySwim(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			new Zalsabex.Broker.Api.SwimParameters { IncludeHidden = RootBase.Instance.ShowHidden, Composers = composers, BrokerId = RootBase.Instance.Broker.BrokerId, Priority = Zalsabex.Broker.Api.SwimPriority.Now, LimitToSeed = priority != "start_radio", LimitToLibrary = priority == "shuffle_play", PreplayTrackFromSeed = true },
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}

	/// <summary>
	/// Labels are plain strings rather than model objects, and they fill SwimParameters.Labels.
	/// </summary>
	public static void method_play_labels(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::System.String> labels, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		ZalsabexPlayActions.TransportForPlay().PlaySwim(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			new Zalsabex.Broker.Api.SwimParameters { IncludeHidden = RootBase.Instance.ShowHidden, Labels = labels, BrokerId = RootBase.Instance.Broker.BrokerId, Priority = Zalsabex.Broker.Api.SwimPriority.Now, LimitToSeed = priority != "start_radio", LimitToLibrary = priority == "shuffle_play", PreplayTrackFromSeed = true },
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}

	/// <summary>
	/// Tags are TagBase objects and fill SwimParameters.Tags. All other settings match the
	/// performers method.
	/// </summary>
	public static void method_play_tags(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TagBase> tags, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		ZalsabexPlayActions.TransportForPlay().PlaySwim(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			new Zalsabex.Broker.Api.SwimParameters { IncludeHidden = RootBase.Instance.ShowHidden, Tags = tags, BrokerId = RootBase.Instance.Broker.BrokerId, Priority = Zalsabex.Broker.Api.SwimPriority.Now, LimitToSeed = priority != "start_radio", LimitToLibrary = priority == "shuffle_play", PreplayTrackFromSeed = true },
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}

	/// <summary>
	/// Genres, like labels, are plain strings, and they fill SwimParameters.Genres.
	/// </summary>
	public static void method_play_genres(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::System.String> genres, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		ZalsabexPlayActions.TransportForPlay().PlaySwim(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			new Zalsabex.Broker.Api.SwimParameters { IncludeHidden = RootBase.Instance.ShowHidden, Genres = genres, BrokerId = RootBase.Instance.Broker.BrokerId, Priority = Zalsabex.Broker.Api.SwimPriority.Now, LimitToSeed = priority != "start_radio", LimitToLibrary = priority == "shuffle_play", PreplayTrackFromSeed = true },
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}

	// Dispatches on the runtime browser type. The virtual types are tested before the plain ones,
	// so if a virtual browser derives from its plain counterpart it still takes its own branch. A
	// null browser matches no branch and fails on browser.GetType() in the final throw.
	public static void method_play_browser(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, object browser, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb_result)
	{
		// Every branch builds its PlayParameters through ConvertParameters, so "start_radio"
		// throws here as well. There is no radio path for browsers.
		if (browser is VirtualAlbumBrowser a)
		{
			ZalsabexPlayActions.TransportForPlay(priority).PlayAlbumQuery(z,
				RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				ConvertParameters(priority, gms_type), a.ToQueryCriteria(), result => {
				cb_result(result.IsSuccess ? result.Value : null);
			});
		}
		else if (browser is VirtualTrackBrowser b)
		{
			ZalsabexPlayActions.TransportForPlay(priority).PlayTrackQuery(z,
				RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				ConvertParameters(priority, gms_type), b.ToQueryCriteria(), result => {
				cb_result(result.IsSuccess ? result.Value : null);
			});
		}
		else if (browser is VirtualComposerBrowser c1)
		{
			ZalsabexPlayActions.TransportForPlay(priority).PlayComposerQuery(z,
				RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				ConvertParameters(priority, gms_type), c1.ToQueryCriteria(), result => {
				cb_result(result.IsSuccess ? result.Value : null);
			});
		}
		else if (browser is VirtualPerformerBrowser p)
		{
			ZalsabexPlayActions.TransportForPlay(priority).PlayPerformerQuery(z,
				RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				ConvertParameters(priority, gms_type), p.ToQueryCriteria(), result => {
				cb_result(result.IsSuccess ? result.Value : null);
			});
		}
		else if (browser is VirtualWorkBrowser w3)
		{
			ZalsabexPlayActions.TransportForPlay(priority).PlayWorkQuery(z,
				RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				ConvertParameters(priority, gms_type), w3.ToQueryCriteria(), result => {
				cb_result(result.IsSuccess ? result.Value : null);
			});
		}
		else if (browser is AlbumBrowser a1)
		{
			// The plain browsers reuse the same query calls as their virtual counterparts. For
			// example, AlbumBrowser and VirtualAlbumBrowser both reach PlayAlbumQuery with their
			// own ToQueryCriteria.
			ZalsabexPlayActions.TransportForPlay(priority).PlayAlbumQuery(z,
				RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				ConvertParameters(priority, gms_type), a1.ToQueryCriteria(), result => {
				cb_result(result.IsSuccess ? result.Value : null);
			});
		}
		else if (browser is TrackBrowser b1)
		{
			ZalsabexPlayActions.TransportForPlay(priority).PlayTrackQuery(z,
				RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				ConvertParameters(priority, gms_type), b1.ToQueryCriteria(), result => {
				cb_result(result.IsSuccess ? result.Value : null);
			});
		}
		else if (browser is ComposerBrowser c2)
		{
			ZalsabexPlayActions.TransportForPlay(priority).PlayComposerQuery(z,
				RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				ConvertParameters(priority, gms_type), c2.ToQueryCriteria(), result => {
				cb_result(result.IsSuccess ? result.Value : null);
			});
		}
		else if (browser is PerformerBrowser p1)
		{
			ZalsabexPlayActions.TransportForPlay(priority).PlayPerformerQuery(z,
				RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				ConvertParameters(priority, gms_type), p1.ToQueryCriteria(), result => {
				cb_result(result.IsSuccess ? result.Value : null);
			});
		}
		else if (browser is WorkBrowser w)
		{
			ZalsabexPlayActions.TransportForPlay(priority).PlayWorkQuery(z,
				RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				ConvertParameters(priority, gms_type), w.ToQueryCriteria(), result => {
				cb_result(result.IsSuccess ? result.Value : null);
			});
		}
		else if (browser is VirtualFolderItemBrowser vi)
		{
			// The folder and playlist item browsers also pass their folder or playlist alongside
			// the criteria, because the query is scoped to that container.
			ZalsabexPlayActions.TransportForPlay(priority).PlayFolderItemQuery(z,
				RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				ConvertParameters(priority, gms_type),
				vi.property_folder,
				vi.ToQueryCriteria(), result => {
				cb_result(result.IsSuccess ? result.Value : null);
			});
		}
		else if (browser is VirtualPlaylistItemBrowser vpi)
		{
			ZalsabexPlayActions.TransportForPlay(priority).PlayPlaylistItemQuery(z,
				RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				ConvertParameters(priority, gms_type),
				vpi.property_playlist,
				vpi.ToQueryCriteria(),
				result => {
				cb_result(result.IsSuccess ? result.Value : null);
			});
		}
		else
			throw new Exception("can not play browser of type : " + browser.GetType().ToString());
	}

    // Banned tracks are left out, and only tracks whose MediaNumber appears in discs are kept, in
    // album order. An empty discs list gives an empty track list, which is still sent to play.
    public static void method_play_discs(global::Zalsabex.Broker.Api.Zone z, string priority, IList<int> discs, Zalsabex.Broker.Api.Album album, string gms_type, Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
    {
        // Example: discs [2] on a two-disc album keeps only the unbanned tracks whose MediaNumber
        // is 2. Offset 0 is passed because the filter has already chosen the tracks. A
        // "start_radio" priority routes these tracks to the radio seed path.
        method_play_tracks(
            z,
            priority,
			album.Tracks.Where(x => x.GetIsBanned() == false && discs.Contains(x.MediaNumber)).Select(x => (TrackBase)x).ToList(),
            0,
            gms_type,
            cb);
    }
	// Radio seeds always use SwimPriority.Now whatever priority was given, and the seed tracks
	// start at offset.
	public static void method_play_swim_tracks(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.TrackBase> tracks, global::System.Int32 offset, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		// The priority and gms_type arguments are ignored. Skip(offset) is materialized with
		// ToList, so the seed list is fixed when the parameters are built.
		ZalsabexPlayActions.TransportForPlay().PlaySwim(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			new Zalsabex.Broker.Api.SwimParameters { IncludeHidden = RootBase.Instance.ShowHidden, Tracks = tracks.Skip(offset).ToList(), BrokerId = RootBase.Instance.Broker.BrokerId, Priority = Zalsabex.Broker.Api.SwimPriority.Now, PreplayTrackFromSeed = true },
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}
	/// <summary>
	/// Each playlist item contributes its Track, and the items themselves are not sent. Offset
	/// counts playlist items.
	/// </summary>
	public static void method_play_swim_playlist_items(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.PlaylistItem> plis, global::System.Int32 offset, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		ZalsabexPlayActions.TransportForPlay().PlaySwim(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			new Zalsabex.Broker.Api.SwimParameters { IncludeHidden = RootBase.Instance.ShowHidden, Tracks = plis.Skip(offset).Select(x => x.Track).ToList<TrackBase>(), BrokerId = RootBase.Instance.Broker.BrokerId, Priority = Zalsabex.Broker.Api.SwimPriority.Now, PreplayTrackFromSeed = true },
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}
	/// <summary>
	/// Behaves the same as the PlaylistItem overload. C# chooses between the two by the list's
	/// element type.
	/// </summary>
	public static void method_play_swim_playlist_items(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.PlaylistItemBase> plis, global::System.Int32 offset, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		ZalsabexPlayActions.TransportForPlay().PlaySwim(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			new Zalsabex.Broker.Api.SwimParameters { IncludeHidden = RootBase.Instance.ShowHidden, Tracks = plis.Skip(offset).Select(x => x.Track).ToList<TrackBase>(), BrokerId = RootBase.Instance.Broker.BrokerId, Priority = Zalsabex.Broker.Api.SwimPriority.Now, PreplayTrackFromSeed = true },
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}
	/// <summary>
	/// Offset counts mix items, not tracks. Example: with offset 1 and items holding 3 and 2
	/// tracks, the seed is the last item's 2 tracks.
	/// </summary>
	public static void method_play_swim_mix_items(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.MixItem> mixitems, global::System.Int32 offset, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		// Each mix item expands into all of its tracks, flattened in order.
		ZalsabexPlayActions.TransportForPlay().PlaySwim(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			new Zalsabex.Broker.Api.SwimParameters { IncludeHidden = RootBase.Instance.ShowHidden, Tracks = mixitems.Skip(offset).SelectMany(x => x.Tracks).Select(x => (TrackBase)x).ToList(), BrokerId = RootBase.Instance.Broker.BrokerId, Priority = Zalsabex.Broker.Api.SwimPriority.Now, PreplayTrackFromSeed = true },
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}
	public static void method_play_swim_albums(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.AlbumBase> albums, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		// Whole albums are seeded. There is no offset parameter, so callers always seed with every
		// album.
		ZalsabexPlayActions.TransportForPlay().PlaySwim(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			new Zalsabex.Broker.Api.SwimParameters { IncludeHidden = RootBase.Instance.ShowHidden, Albums = albums, BrokerId = RootBase.Instance.Broker.BrokerId, Priority = Zalsabex.Broker.Api.SwimPriority.Now, PreplayTrackFromSeed = true },
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}
	public static void method_play_swim_works(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.WorkBase> works, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		// Works are seeded as given, with the same fixed Now priority and preplay setting as the
		// other radio seeds.
		ZalsabexPlayActions.TransportForPlay().PlaySwim(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			new Zalsabex.Broker.Api.SwimParameters { IncludeHidden = RootBase.Instance.ShowHidden, Works = works, BrokerId = RootBase.Instance.Broker.BrokerId, Priority = Zalsabex.Broker.Api.SwimPriority.Now, PreplayTrackFromSeed = true },
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}
	// Only performances that are PerformanceLite contribute, and each one adds its Work. Any other
	// kind is dropped, so if none qualify the seed list is empty.
	public static void method_play_swim_performances(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.PerformanceBase> performances, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		// Example: [lite1, other, lite2] seeds [lite1.Work, lite2.Work], keeping the input order.
		var works = performances.Select(x => x as PerformanceLite).Where(x => x != null).Select(x => x.Work).ToList<WorkBase>();

		ZalsabexPlayActions.TransportForPlay().PlaySwim(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			new Zalsabex.Broker.Api.SwimParameters { IncludeHidden = RootBase.Instance.ShowHidden, Works = works, BrokerId = RootBase.Instance.Broker.BrokerId, Priority = Zalsabex.Broker.Api.SwimPriority.Now, PreplayTrackFromSeed = true },
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}
	public static void method_play_swim_playlists(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.Playlist> playlists, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		// A new list typed as PlaylistBase is built from the playlists, because the seed field
		// takes that base type.
		ZalsabexPlayActions.TransportForPlay().PlaySwim(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			new Zalsabex.Broker.Api.SwimParameters { IncludeHidden = RootBase.Instance.ShowHidden, Playlists = playlists.Select(x => (PlaylistBase)x).ToList(), BrokerId = RootBase.Instance.Broker.BrokerId, Priority = Zalsabex.Broker.Api.SwimPriority.Now, PreplayTrackFromSeed = true },
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}
	public static void method_play_swim_mixes(global::Zalsabex.Broker.Api.Zone z, global::System.String priority, global::System.Collections.Generic.IList<global::Zalsabex.Broker.Api.Mix> mixes, global::System.String gms_type, global::System.Action<global::Zalsabex.Broker.Api.PlayFeedback> cb)
	{
		// A new list typed as MixBase is built from the mixes, because the seed field takes that
		// base type.
		ZalsabexPlayActions.TransportForPlay().PlaySwim(
			z,
			RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
			new Zalsabex.Broker.Api.SwimParameters { IncludeHidden = RootBase.Instance.ShowHidden, Mixes = mixes.Select(x => (MixBase)x).ToList(), BrokerId = RootBase.Instance.Broker.BrokerId, Priority = Zalsabex.Broker.Api.SwimPriority.Now, PreplayTrackFromSeed = true },
			result => {
				cb(result.IsSuccess ? result.Value : null);
			}
		);
	}

	/// <summary>
	/// Each private helper tests one exact State or Mode value. For example, a zone in Loading is
	/// neither playing nor paused under these helpers.
	/// </summary>
	static bool IsPaused(this global::Zalsabex.Broker.Api.Zone z) => z.State == Zalsabex.Broker.Api.ZoneState.Paused;
	static bool IsPlaying(this global::Zalsabex.Broker.Api.Zone z) => z.State == Zalsabex.Broker.Api.ZoneState.Playing;
	static bool IsLoading(this global::Zalsabex.Broker.Api.Zone z) => z.State == Zalsabex.Broker.Api.ZoneState.Loading;
	static bool IsStopped(this global::Zalsabex.Broker.Api.Zone z) => z.State == Zalsabex.Broker.Api.ZoneState.Stopped;
	static bool IsTrackMode(this global::Zalsabex.Broker.Api.Zone z) => z.Mode == Zalsabex.Broker.Api.ZoneMode.Track;
	static bool IsChannelMode(this global::Zalsabex.Broker.Api.Zone z) => z.Mode == Zalsabex.Broker.Api.ZoneMode.Channel;

	// Paused counts as playing, so the playing flag stays true while the track is held.
	public static bool property_get_playing(global::Zalsabex.Broker.Api.Zone z) => z.IsPlaying() || z.IsPaused();
	public static bool property_get_paused(global::Zalsabex.Broker.Api.Zone z) => z.IsPaused();
	public static bool property_get_loading(global::Zalsabex.Broker.Api.Zone z) => z.IsLoading();
	public static bool property_get_stopped(global::Zalsabex.Broker.Api.Zone z) => z.IsStopped();

	// Pause is shown only when the zone is neither paused nor stopped, and never in Channel or
	// AudioInputChannel mode; those modes use Stop instead.
	public static bool property_get_pause_visibility(global::Zalsabex.Broker.Api.Zone z) => z.Mode != Zalsabex.Broker.Api.ZoneMode.Channel && z.Mode != Zalsabex.Broker.Api.ZoneMode.AudioInputChannel && !z.IsPaused() && !z.IsStopped();
	/// <summary>
	/// Sensitivity reads only the zone's permission flag and ignores mode and state. A hidden pause
	/// button can therefore still report itself as enabled.
	/// </summary>
	public static bool property_get_pause_sensitivity(global::Zalsabex.Broker.Api.Zone z) => z.IsPauseAllowed;
	/// <summary>
	/// Play is visible whenever the zone is neither playing nor loading. Example: a paused zone
	/// hides pause and shows play, and a stopped zone shows play too.
	/// </summary>
	public static bool property_get_play_visibility(global::Zalsabex.Broker.Api.Zone z) => !(z.IsPlaying() || z.IsLoading());
	// Play can be pressed only when the current mode has something to play: an audio input for
	// AudioInputTrack, a now-playing track for Track, or a channel for Channel. Every other mode returns
	// false.
	public static bool property_get_play_sensitivity(global::Zalsabex.Broker.Api.Zone z)
	{
		if (z.Mode == Zalsabex.Broker.Api.ZoneMode.AudioInputTrack && z.AudioInput != null) return true;
		if (z.Mode == Zalsabex.Broker.Api.ZoneMode.Track && z.NowPlaying != null) return true;
		if (z.Mode == Zalsabex.Broker.Api.ZoneMode.Channel && z.Channel != null) return true;
		return false;
	}
	// Stop appears only for channel modes, and only while playing or loading.
	public static bool property_get_stop_visibility(global::Zalsabex.Broker.Api.Zone z) => (z.Mode == Zalsabex.Broker.Api.ZoneMode.Channel || z.Mode == Zalsabex.Broker.Api.ZoneMode.AudioInputChannel) && (z.IsPlaying() || z.IsLoading());
	/// <summary>
	/// Stop and skip are always enabled; only their visibility depends on the zone.
	/// </summary>
	public static bool property_get_stop_sensitivity(global::Zalsabex.Broker.Api.Zone z) => true;
	/// <summary>
	/// Skip needs Channel mode and IsSkipAllowed together, so an AudioInputChannel zone never shows
	/// it.
	/// </summary>
	public static bool property_get_skip_visibility(global::Zalsabex.Broker.Api.Zone z) => z.Mode == Zalsabex.Broker.Api.ZoneMode.Channel && z.IsSkipAllowed;
	public static bool property_get_skip_sensitivity(global::Zalsabex.Broker.Api.Zone z) => true;
	/// <summary>
	/// Next and previous share this mode test. Both are hidden in Channel mode and in any mode not
	/// listed here, and their enabled state comes from the zone's own flags.
	/// </summary>
	public static bool property_get_next_visibility(global::Zalsabex.Broker.Api.Zone z) => (z.Mode == Zalsabex.Broker.Api.ZoneMode.Track || z.Mode == Zalsabex.Broker.Api.ZoneMode.AudioInputTrack || z.Mode == Zalsabex.Broker.Api.ZoneMode.AudioInputChannel);
	public static bool property_get_next_sensitivity(global::Zalsabex.Broker.Api.Zone z) => z.IsNextAllowed;
	public static bool property_get_previous_visibility(global::Zalsabex.Broker.Api.Zone z) => (z.Mode == Zalsabex.Broker.Api.ZoneMode.Track || z.Mode == Zalsabex.Broker.Api.ZoneMode.AudioInputTrack || z.Mode == Zalsabex.Broker.Api.ZoneMode.AudioInputChannel);
	public static bool property_get_previous_sensitivity(global::Zalsabex.Broker.Api.Zone z) => z.IsPreviousAllowed;
	/// <summary>
	/// The seekbar is always visible, and only its sensitivity changes with the zone's state.
	/// </summary>
	public static bool property_get_seekbar_visibility(global::Zalsabex.Broker.Api.Zone z) => true;
	// Seeking is blocked while loading, even when the zone allows it.
	public static bool property_get_seekbar_sensitivity(global::Zalsabex.Broker.Api.Zone z) => z.IsSeekAllowed && !z.IsLoading();

	// Endpoints already in the zone go first and new ones after, each group kept in the caller's
	// order. For example, with zone {A} and input [B, A, C], LinkEndpoints gets [A, B, C]. An
	// endpoint listed twice is added twice.
	public static void method_link(global::Zalsabex.Broker.Api.Zone z, IList<global::Zalsabex.Broker.Api.Endpoint> endpoints, global::System.Action<string> cb)
	{
		var sorted_endpoints = new List<Zalsabex.Broker.Api.Endpoint>();
		foreach (var ep in endpoints)
		{
			if (z.Endpoints.Contains(ep))
			{
				sorted_endpoints.Add(ep);
			}
		}
		// Two passes over the input, rather than one sort, keep the caller's relative order within
		// each group. Contains is checked against the zone's endpoints as they stand at the time
		// of the call.
		foreach (var ep in endpoints)
		{
			if (z.Endpoints.Contains(ep) == false)
			{
				sorted_endpoints.Add(ep);
			}
		}
		// The transport's Status is cast to string for the callback, as in set_icon_key, so the
		// caller receives only that status.
		RootBase.Instance.Broker.Transport.LinkEndpoints(z, sorted_endpoints, res => { cb((string)res.Status); });
	}

	// Unlinking needs only the endpoints; the zone argument is not used.
	public static void method_unlink(global::Zalsabex.Broker.Api.Zone z, IList<global::Zalsabex.Broker.Api.Endpoint> endpoints, global::System.Action<string> cb)
	{
		RootBase.Instance.Broker.Transport.UnlinkEndpoints(endpoints, res => { cb((string)res.Status); });
	}

	public static void method_transfer_to(global::Zalsabex.Broker.Api.Zone z, global::Zalsabex.Broker.Api.Zone to, global::System.Action<string> cb)
	{
		// Passes z first and to second to Transfer. The callback receives the result's Status as a
		// string, as with link and unlink.
		RootBase.Instance.Broker.Transport.Transfer(z, to, res => { cb((string)res.Status); });
	}
}
}
