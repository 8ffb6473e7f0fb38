/*
 * Adapts a playback zone for a scripting or binding layer: it pairs exposed snake_case names with
 * Zone members and adds static property_get_, property_set_ and method_ helpers that take the Zone
 * as their first argument. Most play helpers share one pattern. They turn a priority string into
 * broker play parameters, read the current profile id and options from the CalriRio.RootBase
 * singleton, call the broker transport, and pass the result value to the callback on success or
 * null on failure. Requests marked "start_radio" go to the swim helpers, which seed a PlaySwim
 * call instead. An attached per-zone seek override holds the seek position shown to the user while
 * a seek is being dragged and until the broker confirms it.
 */
using Zendazo;
using Zalsabex.Broker.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 219, 693, 1591, 414, 169

namespace Eldelin.Client.Models
{
// Each ExposeProperty or ExposeMethod pairs an exposed name with a Zone member name taken through
// nameof, so renaming a Zone member updates the pair at compile time while the exposed string
// stays the same.
[Extension(typeof(Zone)), ExposeProperty("zone_id", nameof(Zone.ZoneId)), ExposeProperty("private_to_machine_id", nameof(Zone.PrivateToMachineId)), ExposeProperty("mode", nameof(Zone.Mode)), ExposeProperty("state", nameof(Zone.State)), ExposeProperty("waveform", nameof(Zone.WaveformData)), ExposeProperty("channel", nameof(Zone.Channel)), ExposeProperty("audio_input", nameof(Zone.AudioInput)), ExposeProperty("now_playing", nameof(Zone.NowPlaying)), ExposeProperty("queue", nameof(Zone.Queue)), ExposeProperty("swim", nameof(Zone.Swim)), ExposeProperty("signal_path", nameof(Zone.SignalPath)), ExposeMethod("play", nameof(Zone.Play)), ExposeMethod("play_pause", nameof(Zone.PlayPause)), ExposeMethod("pause", nameof(Zone.Pause)), ExposeMethod("unpause", nameof(Zone.UnPause)), ExposeMethod("suspend", nameof(Zone.Suspend)), ExposeMethod("stop", nameof(Zone.Stop)), ExposeMethod("next", nameof(Zone.Next)), ExposeMethod("skip", nameof(Zone.Skip)), ExposeMethod("previous", nameof(Zone.Previous)), ExposeProperty("can_undo", nameof(Zone.CanUndo)), ExposeMethod("undo", nameof(Zone.Undo)), ExposeMethod("clear", nameof(Zone.Clear)), ExposeProperty("endpoints", nameof(Zone.Endpoints)), ExposeMethod("remove_all", nameof(Zone.RemoveAll)), ExposeProperty("can_auto_swim_now", nameof(Zone.CanAutoSwimNow)), ExposeMethod("auto_swim_now", nameof(Zone.AutoSwimNow)), ExposeProperty("icon_key", nameof(Zone.IconKey)), ExposeProperty("is_sleep_timer_enabled", nameof(Zone.IsSleepTimerEnabled)), ExposeProperty("sleep_timer_duration_minutes", nameof(Zone.SleepTimerDurationMinutes)), ExposeProperty("sleep_timer_expiration", nameof(Zone.SleepTimerExpiration)), ExposeProperty("sleep_timer_pending_at_track_end", nameof(Zone.SleepTimerPendingAtTrackEnd))]
static public class brooexposure_BROKERZone
{
  // Zone => Int
  static public AttachedProperty<Zone, int?> SeekPositionOverrideProperty;

  // Runs once before the class is first used, so SeekPositionOverrideProperty exists before any
  // seek helper or getter reads it.
  static brooexposure_BROKERZone()
  {
    // The factory returns null for every zone, so a zone with no override set reports null, and
    // the seek-position getter then falls back to z.SeekPosition.
    SeekPositionOverrideProperty = new AttachedProperty<Zone, int?>((Zone zone) => null);
  }

  // The result from SetSleepTimer is dropped, and cb is called with no arguments whether the
  // request succeeded or failed; null for either value is passed through unchanged.
  public static void method_set_sleep_timer(Zone z, bool? is_enabled, int? duration_minutes, Action cb) => z.SetSleepTimer(is_enabled, duration_minutes, (_) => cb());
  // Starts playback at the given track by asking the zone's queue to play from that point.
  public static void method_skip_to(Zone z, TransportTrack track) => z.Queue.PlayFromHere(track);

  // Zone => Boolean
  public static bool property_get_is_private(Zone z) => z.PrivateToMachineId != null;

  // Zone => Zalsabex#Broker#Api#LoopMode
  public static Zalsabex.Broker.Api.LoopMode property_get_loop(Zone z) => z.Loop;

  // Zone => Boolean
  public static bool property_get_shuffle(Zone z) => z.Shuffle;

  // Zone => Boolean
  public static bool property_get_auto_swim(Zone z) => z.AutoSwim;

  // Zone => Zalsabex#Broker#Api#LoopMode
  public static void property_set_loop(Zone z, Zalsabex.Broker.Api.LoopMode v) => z.SetLoop(v);

  // Zone => Boolean
  public static void property_set_shuffle(Zone z, bool v) => z.SetShuffle(v);

  // Zone => Boolean
  public static void property_set_auto_swim(Zone z, bool v) => z.SetAutoSwim(v);

  // Only a non-null name is trimmed, so null still reaches SetName; for example "  Kitchen "
  // becomes "Kitchen", and a name of only spaces becomes the empty string.
  public static void method_set_name(Zone z, string name)
  {
    if (name != null) name = name.Trim();
    z.SetName(name);
  }

  // Zone => String
  public static string property_get_name(Zone z)
  {
    // An explicit zone name wins; otherwise a zone with exactly one endpoint takes that endpoint's
    // name. A zone with no name and zero or two or more endpoints yields null, so callers must
    // handle a missing name.
    if (z.Name != null)
      return z.Name;
    else if (z.Endpoints.Count == 1)
      return z.Endpoints.First().Name;
    else
      return null;
  }

  // Zone => Int
  public static int property_get_crossfade_time(Zone z) => z.CrossFade;

  // Zone => Int
  public static void property_set_crossfade_time(Zone z, int val) => z.SetCrossFade(val);

  // Only the Status of the broker response reaches cb, so the caller sees a status string rather
  // than the whole result.
  public static void method_set_icon_key(Zone z, string val, Action<string> cb) => z.SetIconKey(val, (r) => cb(r.Status));

  // Zone => Zalsabex#Broker#Api#VolumeLeveling
  public static Zalsabex.Broker.Api.VolumeLeveling property_get_leveling(Zone z) => z.VolumeLeveling;

  // Zone => String
  public static void property_set_leveling(Zone z, string val) => z.SetVolumeLeveling((Zalsabex.Broker.Api.VolumeLeveling)Enum.Parse(typeof(Zalsabex.Broker.Api.VolumeLeveling), val, true));

  // Zone => Boolean
  public static bool property_get_supports_leveling_default(Zone z) => z.SupportsVolumeLevelingDefaultAdjustment;

  // Zone => Double
  public static double property_get_leveling_default(Zone z) => z.VolumeLevelingDefaultAdjustment;

  // Zone => Double
  public static void property_set_leveling_default(Zone z, double val) => z.SetVolumeLevelingDefaultAdjustment(val);

  // Zone => Boolean
  public static bool property_get_supports_leveling_target(Zone z) => z.SupportsVolumeLevelingTargetLevel;

  // Zone => Double
  public static double property_get_leveling_target(Zone z) => z.VolumeLevelingTargetLevel;

  // Zone => Double
  public static void property_set_leveling_target(Zone z, double val) => z.SetVolumeLevelingTargetLevel(val);

  // Zone => Int
  public static int? property_get_seek_position_raw(Zone z) => z.SeekPosition;

  // Zone => Int
  public static int? property_get_seek_position(Zone z) { int? a; return ((!((a = brooexposure_BROKERZone.SeekPositionOverrideProperty.Get(z)) == null) ? a : z.SeekPosition)); }

  // Stores pos as the zone's override so the seek-position getter reports the dragged position
  // instead of the broker's, then raises a change notification so bound views re-read it. The
  // broker is not told to seek here.
  public static void method_begin_transport_seek(Zone z, int pos)
  {
    // Overwrites any earlier override, so repeated calls while dragging each replace the last
    // position, for example 30 and then 45 leaves 45.
    brooexposure_BROKERZone.SeekPositionOverrideProperty.Set(z, pos);
    // Without this notification, listeners would keep showing the old seek position even though
    // the override changed.
    CalriRio.RootBase.Instance.NotifyChanged(z);
  }

  // Ends a seek in two phases: the override is pinned to the final position at once, and the real
  // Seek is sent to the zone. The override is cleared only when Seek calls back, so the reported
  // position stays steady instead of jumping back to a stale broker value in between.
  public static void method_end_transport_seek(Zone z, int pos)
  {
    // Reuses the begin step so the final position is shown even when no begin call came first, for
    // example a single tap on the seek bar at 90 reports 90 at once.
    brooexposure_BROKERZone.method_begin_transport_seek(z, pos);

    // The result argument is not inspected; the override is cleared on success and on failure
    // alike.
    z.Seek(pos, (result) =>
    {
      // Clearing to null makes the getter return z.SeekPosition from the broker again.
      brooexposure_BROKERZone.SeekPositionOverrideProperty.Set(z, null);
      // Notifies again so views switch from the override value back to the broker value.
      CalriRio.RootBase.Instance.NotifyChanged(z);
    });
  }

  // Zone => Int
  public static int? property_get_current_song_time_remaining(Zone z) { int? a; TrackLite b; return ((!((a = z.SeekPosition) == null) ? ((b = z.GetTrack()) == null ? null : (int?)(b.LengthSeconds - a.GetValueOrDefault())) : a)); }

  // Maps a priority string to PlayParameters. For example "play_now_from_here" sets IsFromHere,
  // becomes "play_now", maps to "Now" and parses to PlayPriority.Now; "shuffle_play" sets Shuffle
  // with priority Now. Any other string is parsed by name, ignoring case, and Enum.Parse throws if
  // it names no PlayPriority member. A null priority throws at EndsWith.
  static Zalsabex.Broker.Api.PlayParameters ConvertParameters(string priority, string gms_type)
  {
    // Language preferences come from the localization settings of the root instance each time
    // parameters are built.
    var p = new Zalsabex.Broker.Api.PlayParameters()
    {
      LanguagePreferences = CalriRio.RootBase.Instance.Localization.LanguagePreferences,
    };

    // Ordinal comparison makes this suffix test exact and independent of culture.
    if (priority.EndsWith("_from_here", System.StringComparison.Ordinal))
    {
      // Replace removes every occurrence of "_from_here", not only the suffix, which is harmless
      // for the known priority names.
      priority = priority.Replace("_from_here", "");
      p.IsFromHere = true;
    }

    // "shuffle_play" is handled before the name mapping because no PlayPriority member is parsed
    // from it; it becomes shuffle with Now priority.
    if (priority == "shuffle_play")
    {
      p.Shuffle = true;
      p.Priority = Zalsabex.Broker.Api.PlayPriority.Now;
    }
    else
    {
      // The exposed names are mapped to enum member names here; anything else goes to Enum.Parse
      // unchanged, so a direct name such as "queue" also works, with case ignored.
      if (priority == "play_now")
        priority = "Now";
      else if (priority == "add_next")
        priority = "Next";
      else if (priority == "add_to_queue")
        priority = "Queue";

      // The parse happens only after the mapping, so "add_next_from_here" ends up as Next with
      // IsFromHere set.
      p.Priority = (Zalsabex.Broker.Api.PlayPriority)Enum.Parse(typeof(Zalsabex.Broker.Api.PlayPriority), priority, true);
    }

    // The gms_type argument is passed through as the click source without any check.
    p.ClickSource = gms_type;
    return p;
  }

  // "start_radio" is caught before ConvertParameters, which could not parse it, and the request
  // becomes a swim seeded from the same tracks and offset. Other priorities send
  // tracks.Skip(offset) to PlayTracks. An offset past the end gives an empty sequence, and a
  // negative offset skips nothing.
  public static void method_play_tracks(Zone z, string priority, IList<TrackBase> tracks, int offset, string gms_type, Action<PlayFeedback> cb)
  {
    if (priority == "start_radio")
    {
      method_play_swim_tracks(z, priority, tracks, offset, gms_type, cb);
      return;
    }
    // The profile id is read from the current account profile on every call, so a profile switch
    // takes effect on the next play request. On failure cb receives null rather than an error.
    CalriRio.RootBase.Instance.Broker.Transport.PlayTracks(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), tracks.Skip(offset), (result) => cb(result.IsSuccess ? result.Value : null));
  }
  // Same pattern as method_play_tracks for playlist items. The swim path always starts at offset
  // 0, and this call resolves to the PlaylistItem overload of the swim helper.
  public static void method_play_playlist_items(Zone z, string priority, IList<PlaylistItem> playlistitems, string gms_type, Action<PlayFeedback> cb)
  {
    if (priority == "start_radio")
    {
      method_play_swim_playlist_items(z, priority, playlistitems, 0, gms_type, cb);
      return;
    }
    CalriRio.RootBase.Instance.Broker.Transport.PlayPlaylistItems(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), playlistitems, (result) => cb(result.IsSuccess ? result.Value : null));
  }
  // The argument type IList<PlaylistItemBase> selects the PlaylistItemBase overload of
  // method_play_swim_playlist_items for "start_radio".
  public static void method_play_playlist_item_bases(Zone z, string priority, IList<PlaylistItemBase> playlistitems, string gms_type, Action<PlayFeedback> cb)
  {
    if (priority == "start_radio")
    {
      method_play_swim_playlist_items(z, priority, playlistitems, 0, gms_type, cb);
      return;
    }
    CalriRio.RootBase.Instance.Broker.Transport.PlayPlaylistItemBases(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), playlistitems, (result) => cb(result.IsSuccess ? result.Value : null));
  }
  // The swim fallback starts at the first mix item, and the direct path sends every mix item.
  public static void method_play_mix_items(Zone z, string priority, IList<MixItem> mixitems, string gms_type, Action<PlayFeedback> cb)
  {
    if (priority == "start_radio")
    {
      method_play_swim_mix_items(z, priority, mixitems, 0, gms_type, cb);
      return;
    }
    CalriRio.RootBase.Instance.Broker.Transport.PlayMixItems(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), mixitems, (result) => cb(result.IsSuccess ? result.Value : null));
  }
  // Albums follow the same priority handling; "start_radio" seeds a swim from the albums
  // themselves.
  public static void method_play_albums(Zone z, string priority, IList<AlbumBase> albums, string gms_type, Action<PlayFeedback> cb)
  {
    if (priority == "start_radio")
    {
      method_play_swim_albums(z, priority, albums, gms_type, cb);
      return;
    }
    // The literal false and the root ShowHidden flag are passed positionally to PlayAlbums as
    // given, so the order of arguments here must match that signature.
    CalriRio.RootBase.Instance.Broker.Transport.PlayAlbums(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), albums, false, CalriRio.RootBase.Instance.ShowHidden, (result) => cb(result.IsSuccess ? result.Value : null));
  }
  // Works use the same branching, with "start_radio" going to a swim seeded by the works.
  public static void method_play_works(Zone z, string priority, IList<WorkBase> works, string gms_type, Action<PlayFeedback> cb)
  {
    if (priority == "start_radio")
    {
      method_play_swim_works(z, priority, works, gms_type, cb);
      return;
    }
    // Here ShowHidden comes before the literal true, which is the reverse of the order in the
    // album call, so the two calls cannot be swapped as they are.
    CalriRio.RootBase.Instance.Broker.Transport.PlayWorks(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), works, CalriRio.RootBase.Instance.ShowHidden, true, (result) => cb(result.IsSuccess ? result.Value : null));
  }

  // For "start_radio", performances are turned into their works before seeding the swim, so the
  // radio follows works rather than single performances.
  public static void method_play_performances(Zone z, string priority, IList<PerformanceBase> performances, string gms_type, Action<PlayFeedback> cb)
  {
    if (priority == "start_radio")
    {
      method_play_swim_performances(z, priority, performances, gms_type, cb);
      return;
    }
    CalriRio.RootBase.Instance.Broker.Transport.PlayPerformances(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), performances, CalriRio.RootBase.Instance.ShowHidden, (result) => cb(result.IsSuccess ? result.Value : null));
  }
  public static void method_play_playlists(Zone z, string priority, IList<Playlist> playlists, string gms_type, Action<PlayFeedback> cb)
  {
    if (priority == "start_radio")
    {
      method_play_swim_playlists(z, priority, playlists, gms_type, cb);
      return;
    }
    CalriRio.RootBase.Instance.Broker.Transport.PlayPlaylists(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), playlists, (result) => cb(result.IsSuccess ? result.Value : null));
  }
  // Unlike the list-based helpers, this one does not check for "start_radio"; the priority goes
  // straight to ConvertParameters together with the playlist and the item to start from.
  public static void method_play_playlist_from(Zone z, string priority, Playlist playlist, PlaylistItem playlistitem, string gms_type, Action<PlayFeedback> cb) => CalriRio.RootBase.Instance.Broker.Transport.PlayPlaylist(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), playlist, playlistitem, (result) => cb(result.IsSuccess ? result.Value : null));
  public static void method_play_mixes(Zone z, string priority, IList<Mix> mixes, string gms_type, Action<PlayFeedback> cb)
  {
    if (priority == "start_radio")
    {
      method_play_swim_mixes(z, priority, mixes, gms_type, cb);
      return;
    }
    CalriRio.RootBase.Instance.Broker.Transport.PlayMixes(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), mixes, (result) => cb(result.IsSuccess ? result.Value : null));
  }
  // Starts a mix at the given index, with the priority converted in the same way and no
  // "start_radio" branch.
  public static void method_play_mix_from(Zone z, string priority, Mix mix, int index, string gms_type, Action<PlayFeedback> cb) => CalriRio.RootBase.Instance.Broker.Transport.PlayMix(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), mix, index, (result) => cb(result.IsSuccess ? result.Value : null));
  // Channels take no priority; the stream and channel go to the broker, and gms_type is not
  // included in the call.
  public static void method_play_channel(Zone z, Channel channel, ChannelStream stream, string gms_type, Action<PlayFeedback> cb) => CalriRio.RootBase.Instance.Broker.Transport.PlayChannel(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, channel, stream, (result) => cb(result.IsSuccess ? result.Value : null));
  // Performers always play through PlaySwim whatever the priority. For example "play_now" gives
  // LimitToSeed true and LimitToLibrary false, "shuffle_play" gives both true, and "start_radio"
  // gives both false, which lets the swim go past the seed performers.
  public static void method_play_performers(Zone z, string priority, IList<PerformerBase> performers, string gms_type, Action<PlayFeedback> cb)
  {
    // The broker id and the ShowHidden flag are read from the root instance on each call, and
    // PreplayTrackFromSeed is always set.
    CalriRio.RootBase.Instance.Broker.Transport.PlaySwim(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, new Zalsabex.Broker.Api.SwimParameters()
    {
      IncludeHidden = CalriRio.RootBase.Instance.ShowHidden,
      Performers = performers,
      BrokerId = CalriRio.RootBase.Instance.Broker.BrokerId,
      Priority = Zalsabex.Broker.Api.SwimPriority.Start,
      LimitToSeed = priority != "start_radio",
      LimitToLibrary = priority == "shuffle_play",
      PreplayTrackFromSeed = true,
    }, (result) => cb(result.IsSuccess ? result.Value : null));
  }
  // Same swim construction as for performers, but the seed list goes in Composers, with the same
  // LimitToSeed and LimitToLibrary rules.
  public static void method_play_composers(Zone z, string priority, IList<PerformerBase> composers, string gms_type, Action<PlayFeedback> cb)
  {
    CalriRio.RootBase.Instance.Broker.Transport.PlaySwim(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, new Zalsabex.Broker.Api.SwimParameters()
    {
      IncludeHidden = CalriRio.RootBase.Instance.ShowHidden,
      Composers = composers,
      BrokerId = CalriRio.RootBase.Instance.Broker.BrokerId,
      Priority = Zalsabex.Broker.Api.SwimPriority.Start,
      LimitToSeed = priority != "start_radio",
      LimitToLibrary = priority == "shuffle_play",
      PreplayTrackFromSeed = true,
    }, (result) => cb(result.IsSuccess ? result.Value : null));
  }
  // Labels are plain strings and go in as seeds with the same limit rules as performers.
  public static void method_play_labels(Zone z, string priority, IList<string> labels, string gms_type, Action<PlayFeedback> cb)
  {
    CalriRio.RootBase.Instance.Broker.Transport.PlaySwim(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, new Zalsabex.Broker.Api.SwimParameters()
    {
      IncludeHidden = CalriRio.RootBase.Instance.ShowHidden,
      Labels = labels,
      BrokerId = CalriRio.RootBase.Instance.Broker.BrokerId,
      Priority = Zalsabex.Broker.Api.SwimPriority.Start,
      LimitToSeed = priority != "start_radio",
      LimitToLibrary = priority == "shuffle_play",
      PreplayTrackFromSeed = true,
    }, (result) => cb(result.IsSuccess ? result.Value : null));
  }
  // Tag seeds follow the same three-way mapping of priority to LimitToSeed and LimitToLibrary.
  public static void method_play_tags(Zone z, string priority, IList<TagBase> tags, string gms_type, Action<PlayFeedback> cb)
  {
    CalriRio.RootBase.Instance.Broker.Transport.PlaySwim(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, new Zalsabex.Broker.Api.SwimParameters()
    {
      IncludeHidden = CalriRio.RootBase.Instance.ShowHidden,
      Tags = tags,
      BrokerId = CalriRio.RootBase.Instance.Broker.BrokerId,
      Priority = Zalsabex.Broker.Api.SwimPriority.Start,
      LimitToSeed = priority != "start_radio",
      LimitToLibrary = priority == "shuffle_play",
      PreplayTrackFromSeed = true,
    }, (result) => cb(result.IsSuccess ? result.Value : null));
  }
  // Genre names seed the swim; "shuffle_play" limits the swim to the library and to the seed.
  public static void method_play_genres(Zone z, string priority, IList<string> genres, string gms_type, Action<PlayFeedback> cb)
  {
    CalriRio.RootBase.Instance.Broker.Transport.PlaySwim(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, new Zalsabex.Broker.Api.SwimParameters()
    {
      IncludeHidden = CalriRio.RootBase.Instance.ShowHidden,
      Genres = genres,
      BrokerId = CalriRio.RootBase.Instance.Broker.BrokerId,
      Priority = Zalsabex.Broker.Api.SwimPriority.Start,
      LimitToSeed = priority != "start_radio",
      LimitToLibrary = priority == "shuffle_play",
      PreplayTrackFromSeed = true,
    }, (result) => cb(result.IsSuccess ? result.Value : null));
  }


  // Dispatches on the runtime type of browser and plays its query criteria through the matching
  // query call. The checks run in order and the first match returns. If no type matches, an
  // exception names the type; a null browser fails every check and then throws a
  // NullReferenceException at browser.GetType().
  public static void method_play_browser(Zone z, string priority, object browser, string gms_type, Action<PlayFeedback> cb_result)
  {
    // Each pattern of "as" followed by a null check tests the type and casts it once before
    // choosing the query call.
    VirtualAlbumBrowser test;
    if ((test = browser as VirtualAlbumBrowser) != null)
    {
      CalriRio.RootBase.Instance.Broker.Transport.PlayAlbumQuery(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), test.ToQueryCriteria(), (result) => cb_result(result.IsSuccess ? result.Value : null));
      return;
    }
    VirtualTrackBrowser test2;
    if ((test2 = browser as VirtualTrackBrowser) != null)
    {
      CalriRio.RootBase.Instance.Broker.Transport.PlayTrackQuery(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), test2.ToQueryCriteria(), (result) => cb_result(result.IsSuccess ? result.Value : null));
      return;
    }
    VirtualComposerBrowser test3;
    if ((test3 = browser as VirtualComposerBrowser) != null)
    {
      CalriRio.RootBase.Instance.Broker.Transport.PlayComposerQuery(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), test3.ToQueryCriteria(), (result) => cb_result(result.IsSuccess ? result.Value : null));
      return;
    }
    VirtualPerformerBrowser test4;
    if ((test4 = browser as VirtualPerformerBrowser) != null)
    {
      CalriRio.RootBase.Instance.Broker.Transport.PlayPerformerQuery(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), test4.ToQueryCriteria(), (result) => cb_result(result.IsSuccess ? result.Value : null));
      return;
    }
    VirtualWorkBrowser test5;
    if ((test5 = browser as VirtualWorkBrowser) != null)
    {
      CalriRio.RootBase.Instance.Broker.Transport.PlayWorkQuery(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), test5.ToQueryCriteria(), (result) => cb_result(result.IsSuccess ? result.Value : null));
      return;
    }
    // The plain album browser uses the same PlayAlbumQuery as the virtual album browser; only the
    // source of the criteria differs.
    AlbumBrowser test6;
    if ((test6 = browser as AlbumBrowser) != null)
    {
      CalriRio.RootBase.Instance.Broker.Transport.PlayAlbumQuery(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), test6.ToQueryCriteria(), (result) => cb_result(result.IsSuccess ? result.Value : null));
      return;
    }
    TrackBrowser test7;
    if ((test7 = browser as TrackBrowser) != null)
    {
      CalriRio.RootBase.Instance.Broker.Transport.PlayTrackQuery(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), test7.ToQueryCriteria(), (result) => cb_result(result.IsSuccess ? result.Value : null));
      return;
    }
    ComposerBrowser test8;
    if ((test8 = browser as ComposerBrowser) != null)
    {
      CalriRio.RootBase.Instance.Broker.Transport.PlayComposerQuery(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), test8.ToQueryCriteria(), (result) => cb_result(result.IsSuccess ? result.Value : null));
      return;
    }
    PerformerBrowser test9;
    if ((test9 = browser as PerformerBrowser) != null)
    {
      CalriRio.RootBase.Instance.Broker.Transport.PlayPerformerQuery(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), test9.ToQueryCriteria(), (result) => cb_result(result.IsSuccess ? result.Value : null));
      return;
    }
    WorkBrowser test10;
    if ((test10 = browser as WorkBrowser) != null)
    {
      CalriRio.RootBase.Instance.Broker.Transport.PlayWorkQuery(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), test10.ToQueryCriteria(), (result) => cb_result(result.IsSuccess ? result.Value : null));
      return;
    }
    // Folder item queries also need the browser's folder to scope the criteria, so property_folder
    // is passed along with them.
    VirtualFolderItemBrowser test11;
    if ((test11 = browser as VirtualFolderItemBrowser) != null)
    {
      CalriRio.RootBase.Instance.Broker.Transport.PlayFolderItemQuery(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), test11.property_folder, test11.ToQueryCriteria(), (result) => cb_result(result.IsSuccess ? result.Value : null));
      return;
    }

    // Playlist item queries are scoped by the browser's playlist, passed next to the criteria.
    VirtualPlaylistItemBrowser test12;
    if ((test12 = browser as VirtualPlaylistItemBrowser) != null)
    {
      CalriRio.RootBase.Instance.Broker.Transport.PlayPlaylistItemQuery(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, brooexposure_BROKERZone.ConvertParameters(priority, gms_type), test12.property_playlist, test12.ToQueryCriteria(), (result) => cb_result(result.IsSuccess ? result.Value : null));
      return;
    }

    // Reached only when no listed browser type matched, so any new browser type needs its own
    // branch above this line.
    throw new System.Exception("can not play browser of type : "+browser.GetType());
  }

  // Plays chosen discs of an album as a track list. Tracks that are banned are dropped, and a
  // track is kept only if its MediaNumber is in discs. For example discs [2] on a two-disc album
  // plays the disc-2 tracks that are not banned, and an empty discs list gives an empty track
  // list.
  public static void method_play_discs(Zone z, string priority, IList<int> discs, Album album, string gms_type, Action<PlayFeedback> cb)
  {
    // Passing the priority through keeps "start_radio" working, because method_play_tracks sends
    // it to the swim path; offset is 0 since the filtering already picked the tracks.
    method_play_tracks(z, priority, album.Tracks.Where((x) => !x.GetIsBanned() && discs.Contains(x.MediaNumber)).Select((x) => (TrackBase)x).ToList(), 0, gms_type, cb);
  }

  // Seeds a swim with the tracks from offset on. ToList takes a snapshot, so later changes to the
  // caller's list do not affect the parameters. No LimitToSeed or LimitToLibrary is set here.
  public static void method_play_swim_tracks(Zone z, string priority, IList<TrackBase> tracks, int offset, string gms_type, Action<PlayFeedback> cb)
  {
    CalriRio.RootBase.Instance.Broker.Transport.PlaySwim(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, new Zalsabex.Broker.Api.SwimParameters()
    {
      IncludeHidden = CalriRio.RootBase.Instance.ShowHidden,
      Tracks = tracks.Skip(offset).ToList(),
      BrokerId = CalriRio.RootBase.Instance.Broker.BrokerId,
      Priority = Zalsabex.Broker.Api.SwimPriority.Start,
      PreplayTrackFromSeed = true,
    }, (result) => cb(result.IsSuccess ? result.Value : null));
  }
  // Maps each playlist item to its Track after skipping offset items, so an offset of 2 seeds from
  // the third item onwards.
  public static void method_play_swim_playlist_items(Zone z, string priority, IList<PlaylistItem> plis, int offset, string gms_type, Action<PlayFeedback> cb)
  {
    CalriRio.RootBase.Instance.Broker.Transport.PlaySwim(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, new Zalsabex.Broker.Api.SwimParameters()
    {
      IncludeHidden = CalriRio.RootBase.Instance.ShowHidden,
      Tracks = plis.Skip(offset).Select((x) => x.Track).ToList(),
      BrokerId = CalriRio.RootBase.Instance.Broker.BrokerId,
      Priority = Zalsabex.Broker.Api.SwimPriority.Start,
      PreplayTrackFromSeed = true,
    }, (result) => cb(result.IsSuccess ? result.Value : null));
  }
  // Overload for PlaylistItemBase lists; the compile-time element type of the argument decides
  // between this overload and the PlaylistItem one.
  public static void method_play_swim_playlist_items(Zone z, string priority, IList<PlaylistItemBase> plis, int offset, string gms_type, Action<PlayFeedback> cb)
  {
    CalriRio.RootBase.Instance.Broker.Transport.PlaySwim(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, new Zalsabex.Broker.Api.SwimParameters()
    {
      IncludeHidden = CalriRio.RootBase.Instance.ShowHidden,
      Tracks = plis.Skip(offset).Select((x) => x.Track).ToList(),
      BrokerId = CalriRio.RootBase.Instance.Broker.BrokerId,
      Priority = Zalsabex.Broker.Api.SwimPriority.Start,
      PreplayTrackFromSeed = true,
    }, (result) => cb(result.IsSuccess ? result.Value : null));
  }
  // Offset counts mix items, not tracks: an offset of 1 skips the first mix item together with all
  // of its tracks, and SelectMany then flattens the remaining items into one track list.
  public static void method_play_swim_mix_items(Zone z, string priority, IList<MixItem> mixitems, int offset, string gms_type, Action<PlayFeedback> cb)
  {
    CalriRio.RootBase.Instance.Broker.Transport.PlaySwim(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, new Zalsabex.Broker.Api.SwimParameters()
    {
      IncludeHidden = CalriRio.RootBase.Instance.ShowHidden,
      Tracks = mixitems.Skip(offset).SelectMany((x) => x.Tracks).Select((x) => (TrackBase)x).ToList(),
      BrokerId = CalriRio.RootBase.Instance.Broker.BrokerId,
      Priority = Zalsabex.Broker.Api.SwimPriority.Start,
      PreplayTrackFromSeed = true,
    }, (result) => cb(result.IsSuccess ? result.Value : null));
  }

  // The albums list is passed as it is, without a copy or cast, as the swim seed.
  public static void method_play_swim_albums(Zone z, string priority, IList<AlbumBase> albums, string gms_type, Action<PlayFeedback> cb)
  {
    CalriRio.RootBase.Instance.Broker.Transport.PlaySwim(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, new Zalsabex.Broker.Api.SwimParameters()
    {
      IncludeHidden = CalriRio.RootBase.Instance.ShowHidden,
      Albums = albums,
      BrokerId = CalriRio.RootBase.Instance.Broker.BrokerId,
      Priority = Zalsabex.Broker.Api.SwimPriority.Start,
      PreplayTrackFromSeed = true,
    }, (result) => cb(result.IsSuccess ? result.Value : null));
  }
  // Works are passed as the swim seed without conversion.
  public static void method_play_swim_works(Zone z, string priority, IList<WorkBase> works, string gms_type, Action<PlayFeedback> cb)
  {
    CalriRio.RootBase.Instance.Broker.Transport.PlaySwim(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, new Zalsabex.Broker.Api.SwimParameters()
    {
      IncludeHidden = CalriRio.RootBase.Instance.ShowHidden,
      Works = works,
      BrokerId = CalriRio.RootBase.Instance.Broker.BrokerId,
      Priority = Zalsabex.Broker.Api.SwimPriority.Start,
      PreplayTrackFromSeed = true,
    }, (result) => cb(result.IsSuccess ? result.Value : null));
  }
  // A swim is seeded by works; performances have no direct seed field in these parameters.
  public static void method_play_swim_performances(Zone z, string priority, IList<PerformanceBase> performances, string gms_type, Action<PlayFeedback> cb)
  {
    // Performances that are not PerformanceLite are silently dropped, and two performances of the
    // same work both add that work, so duplicates can appear. If none qualify, the swim gets an
    // empty Works list.
    var works = performances.Select((x) => x as PerformanceLite).Where((x) => x != null).Select((x) => x.Work).ToList();
    CalriRio.RootBase.Instance.Broker.Transport.PlaySwim(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, new Zalsabex.Broker.Api.SwimParameters()
    {
      IncludeHidden = CalriRio.RootBase.Instance.ShowHidden,
      Works = works,
      BrokerId = CalriRio.RootBase.Instance.Broker.BrokerId,
      Priority = Zalsabex.Broker.Api.SwimPriority.Start,
      PreplayTrackFromSeed = true,
    }, (result) => cb(result.IsSuccess ? result.Value : null));
  }
  // Each Playlist is cast to PlaylistBase so that the list matches the type of the Playlists
  // field.
  public static void method_play_swim_playlists(Zone z, string priority, IList<Playlist> playlists, string gms_type, Action<PlayFeedback> cb)
  {
    CalriRio.RootBase.Instance.Broker.Transport.PlaySwim(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, new Zalsabex.Broker.Api.SwimParameters()
    {
      IncludeHidden = CalriRio.RootBase.Instance.ShowHidden,
      Playlists = playlists.Select((x) => (PlaylistBase)x).ToList(),
      BrokerId = CalriRio.RootBase.Instance.Broker.BrokerId,
      Priority = Zalsabex.Broker.Api.SwimPriority.Start,
      PreplayTrackFromSeed = true,
    }, (result) => cb(result.IsSuccess ? result.Value : null));
  }
  // Each Mix is cast to MixBase so that the list matches the type of the Mixes field.
  public static void method_play_swim_mixes(Zone z, string priority, IList<Mix> mixes, string gms_type, Action<PlayFeedback> cb)
  {
    CalriRio.RootBase.Instance.Broker.Transport.PlaySwim(z, CalriRio.RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile().ProfileId, new Zalsabex.Broker.Api.SwimParameters()
    {
      IncludeHidden = CalriRio.RootBase.Instance.ShowHidden,
      Mixes = mixes.Select((x) => (MixBase)x).ToList(),
      BrokerId = CalriRio.RootBase.Instance.Broker.BrokerId,
      Priority = Zalsabex.Broker.Api.SwimPriority.Start,
      PreplayTrackFromSeed = true,
    }, (result) => cb(result.IsSuccess ? result.Value : null));
  }

  // Zone => Boolean
  static bool IsPaused(this Zone z) => z.State == ZoneState.Paused;
  // Zone => Boolean
  static bool IsPlaying(this Zone z) => z.State == ZoneState.Playing;
  // Zone => Boolean
  static bool IsLoading(this Zone z) => z.State == ZoneState.Loading;
  // Zone => Boolean
  static bool IsStopped(this Zone z) => z.State == ZoneState.Stopped;
  // Zone => Boolean
  static bool IsTrackMode(this Zone z) => z.Mode == ZoneMode.Track;
  // Zone => Boolean
  static bool IsChannelMode(this Zone z) => z.Mode == ZoneMode.Channel;

  // Zone => Boolean
  public static bool property_get_playing(Zone z) => IsPlaying(z) || IsPaused(z);

  // Zone => Boolean
  public static bool property_get_paused(Zone z) => IsPaused(z);

  // Zone => Boolean
  public static bool property_get_loading(Zone z) => IsLoading(z);

  // Zone => Boolean
  public static bool property_get_stopped(Zone z) => IsStopped(z);

  // Zone => Boolean
  public static bool property_get_pause_visibility(Zone z) => z.Mode != ZoneMode.Channel && z.Mode != ZoneMode.Flow && !IsPaused(z) && !IsStopped(z);

  // Zone => Boolean
  public static bool property_get_pause_sensitivity(Zone z) => z.IsPauseAllowed;

  // Zone => Boolean
  public static bool property_get_play_visibility(Zone z) => !IsPlaying(z) && !IsLoading(z);

  // Zone => Boolean
  public static bool property_get_play_sensitivity(Zone z) => (z.Mode == ZoneMode.AudioInput && z.AudioInput != null) || (z.Mode == ZoneMode.Track && z.NowPlaying != null) || (z.Mode == ZoneMode.Channel && z.Channel != null);

  // Zone => Boolean
  public static bool property_get_stop_visibility(Zone z) => (z.Mode == ZoneMode.Channel || z.Mode == ZoneMode.Flow) && (IsPlaying(z) || IsLoading(z));

  // Zone => Boolean
  public static bool property_get_stop_sensitivity(Zone z) => true;

  // Zone => Boolean
  public static bool property_get_skip_visibility(Zone z) => z.Mode == ZoneMode.Channel && z.IsSkipAllowed;

  // Zone => Boolean
  public static bool property_get_skip_sensitivity(Zone z) => true;

  // Zone => Boolean
  public static bool property_get_next_visibility(Zone z) => z.Mode == ZoneMode.Track || z.Mode == ZoneMode.AudioInput || z.Mode == ZoneMode.Flow;

  // Zone => Boolean
  public static bool property_get_next_sensitivity(Zone z) => z.IsNextAllowed;

  // Zone => Boolean
  public static bool property_get_previous_visibility(Zone z) => z.Mode == ZoneMode.Track || z.Mode == ZoneMode.AudioInput || z.Mode == ZoneMode.Flow;

  // Zone => Boolean
  public static bool property_get_previous_sensitivity(Zone z) => z.IsPreviousAllowed;

  // Zone => Boolean
  public static bool property_get_seekbar_visibility(Zone z) => true;

  // Zone => Boolean
  public static bool property_get_seekbar_sensitivity(Zone z) => z.IsSeekAllowed && !IsLoading(z);

  // Sends the full target endpoint list for the zone, not just the additions. Zone endpoints that
  // are missing from the argument are left out of new_list, and duplicates in the argument are
  // added twice.
  public static void method_link(Zone z, IList<Endpoint> endpoints, Action<string> cb)
  {
    // Example: the zone holds A, and endpoints is [B, A, C], so the first pass adds A and the
    // second adds B and C, which gives [A, B, C].
    var new_list = new List<Endpoint>();

    // add existing endpoints first then add new ones, to prevent endpoint to be the last one in the list !!
    foreach (var e in endpoints)
      if (z.Endpoints.Contains(e))
        new_list.Add(e);

    // This second pass keeps the caller's order among the endpoints not yet in the zone.
    foreach (var e in endpoints)
      if (!z.Endpoints.Contains(e))
        new_list.Add(e);

    // Only the status string of the broker response reaches cb.
    CalriRio.RootBase.Instance.Broker.Transport.LinkEndpoints(z, new_list, (res) => cb(res.Status));
  }
  // The zone argument is not included in the call; only the given endpoints are unlinked, and the
  // status string goes to cb.
  public static void method_unlink(Zone z, IList<Endpoint> endpoints, Action<string> cb) => CalriRio.RootBase.Instance.Broker.Transport.UnlinkEndpoints(endpoints, (res) => cb(res.Status));
  // Asks the broker to transfer playback from z to the other zone and reports the status string.
  public static void method_transfer_to(Zone z, Zone to, Action<string> cb) => CalriRio.RootBase.Instance.Broker.Transport.Transfer(z, to, (res) => cb(res.Status));
}
}
#pragma warning restore 219, 693, 1591, 414, 169
