using System;
using Base;
using QuameRio;
using Zalsabex;
using Zalsabex.Client.Models;
using Eldelin;

namespace Zalsabex.Client
{
		/// <summary>
		/// One Drops play presented as a zone: the title and subtitle, the drop's
		/// track and album titles, its cover art, and the transport state of the deck.
		/// Volume and mute stay local. The zone notifies whenever the deck changes.
		/// </summary>
		public sealed class EssentialsZone : System.IDisposable
		{
				private readonly DropsDeck _deck;
				private bool _deviceMessage;
				private bool _held;

				/// <summary>Raised whenever anything the zone presents has changed.</summary>
				public event System.Action<EssentialsZone> Changed;

				internal EssentialsZone(DropsDeck deck)
				{
						_deck = deck;
						_deck.Changed += OnDeckChanged;
						_deck.PlayAsked += OnPlayAsked;
				}

				////////////////////////////////////////////////////////////////
				// The drop's own words, shown only while the deck's text is known.
				////////////////////////////////////////////////////////////////

				internal DropsDeck Deck { get { return _deck; } }

				/// <summary>
				/// Drop text shows only while the deck's text is known; otherwise the title and
				/// subtitle fall back to the artist alone.
				/// </summary>
				private string TrackTitle { get { return _deck.property_text_known ? _deck.Current?.property_track_title : null; } }
				internal string Album { get { return _deck.property_text_known ? _deck.Current?.property_album_title : null; } }

				public string Title { get { return EssentialsZoneRules.Title(TrackTitle, _deck.Artist); } }
				public string Subtitle { get { return EssentialsZoneRules.Subtitle(_deck.Artist, Album); } }
				public DropsPlaybackPhase Phase { get { return _deck.State.Phase; } }
				public ImageSpec Image { get { return _deck.Current?.property_image; } }
				public EssentialsTransport Transport { get { return EssentialsZoneRules.Transport(Phase, _deck.property_held_for_silence, _deck.property_can_previous, _deck.property_can_next); } }
				/// <summary>
				/// Whole seconds by integer division, so 1999 ms reads as 1.
				/// </summary>
				public int PositionSeconds { get { return _deck.method_position_ms() / 1000; } }
				public int LengthSeconds { get { return _deck.method_length_ms() / 1000; } }

				/// <summary>The system output, read at every access.</summary>
				public SystemOutputStatus SystemOutput { get { return _deck.SystemOutput; } }
				public EssentialsMuted Muted { get { return EssentialsZoneRules.Muted(SystemOutput, property_volume); } }

				////////////////////////////////////////////////////////////////
				// Exported script surface
				////////////////////////////////////////////////////////////////

				public DropsDeck property_deck { get { return _deck; } }
				public string property_title { get { return Title; } }
				/// <summary>
				/// An empty title is turned into null so the script tests for one absent value
				/// only.
				/// </summary>
				public string property_track_title { get { return string.IsNullOrEmpty(TrackTitle) ? null : TrackTitle; } }
				public string property_album_title { get { return string.IsNullOrEmpty(Album) ? null : Album; } }
				public string property_subtitle { get { return Subtitle; } }
				public string property_artist { get { return _deck.Artist; } }
				public int property_index { get { return _deck.property_index; } }
				public int property_count { get { return _deck.property_count; } }
				public string property_phase { get { return _deck.property_phase; } }
				public bool property_is_playing { get { return Transport.Playing; } }
				public bool property_can_next { get { return _deck.property_can_next; } }
				public bool property_can_previous { get { return _deck.property_can_previous; } }
				public ImageSpec property_image { get { return Image; } }
				public string property_system_output { get { return SystemOutput.ToString().ToLowerInvariant(); } }
				public bool property_held_for_silence { get { return _deck.property_held_for_silence; } }
				/// <summary>The zone's one notice, or null.</summary>
				public string property_muted { get { var m = EssentialsZoneRules.MutedMessage(_deviceMessage, SystemOutput, property_volume); return m != EssentialsMuted.None ? m.ToString().ToLowerInvariant() : null; } }
				/// <summary>
				/// Closing the notice only clears the flag; a later play attempt on a muted output
				/// raises it again.
				/// </summary>
				public void method_close_muted() { _deviceMessage = false; Notify(); }

				/// <summary>0 to 1 into the clip player's gain.</summary>
				public double property_volume
				{
						get { return EssentialsVolume.Slider; }
						// Setting the value applies the gain at once but does not save it;
						// method_save_volume stores the settled level.
						set { EssentialsVolume.Slider = value; Notify(); }
				}

				/// <summary>Stores the settled volume.</summary>
				public void method_save_volume() { EssentialsVolume.Save(); }
				/// <summary>
				/// A keyboard step is final, so it is saved right away instead of waiting for a
				/// settle.
				/// </summary>
				public void method_step_volume(int direction) { property_volume = EssentialsZoneRules.Step(property_volume, direction); EssentialsVolume.Save(); }
				public int property_volume_percent { get { return EssentialsZoneRules.Percent(property_volume); } }
				public string property_volume_level { get { return EssentialsZoneRules.VolumeLevel(property_volume); } }
				public bool property_clip_muted { get { return EssentialsVolume.Muted; } }
				public void method_toggle_mute() { EssentialsVolume.ToggleMute(); Notify(); }

				public void method_stop() { _deck.method_stop(); }

				/// <summary>Pauses the drop when the key should pause it, as
				/// EssentialsZoneRules decides. True when the key paused it.</summary>
				public bool method_take_key(string key)
				{
						if (!EssentialsZoneRules.KeyPausesDrop(key, Phase, _deck.property_held_for_silence)) return false;
						_deck.method_pause();
						return true;
				}

				/// <summary>One transport button, decided as EssentialsZoneRules decides it
				/// and acted on the deck.</summary>
				internal EssentialsRoute TakeButton(string cmd, bool ownsNowPlaying)
				{
						var route = EssentialsZoneRules.Route(cmd, Phase, _deck.property_held_for_silence, ownsNowPlaying);
						switch (route.Action)
						{
								case EssentialsAction.Pause: _deck.method_pause(); break;
								case EssentialsAction.Resume: _deck.method_resume(); break;
								case EssentialsAction.Next: _deck.method_next(); break;
								case EssentialsAction.Previous: _deck.method_previous(); break;
						}
						return route;
				}

				////////////////////////////////////////////////////////////////
				// The deck's changes reach the zone
				////////////////////////////////////////////////////////////////

				private void OnDeckChanged(DropsDeck _)
				{
						bool held = _deck.property_held_for_silence;
						// The notice flag is worked out from its old value, the old and new hold
						// states and the output, so it changes on a hold turning on or off.
						_deviceMessage = EssentialsZoneRules.DeviceMessage(_deviceMessage, _held, held, SystemOutput);
						_held = held;
						Notify();
				}

				private void OnPlayAsked()
				{
						// The notice is raised only once, and only when a play is asked for on a
						// muted system output.
						if (_deviceMessage || SystemOutput != SystemOutputStatus.MutedByOs) return;
						_deviceMessage = true;
						Notify();
				}

				private void Notify()
				{
						var changed = Changed;
						if (changed != null) changed(this);
						// Zone listeners are told before the root, so both see the same state.
						RootBase.Instance?.NotifyChanged(this);
				}

				public void Dispose()
				{
						_deck.Changed -= OnDeckChanged;
						_deck.PlayAsked -= OnPlayAsked;
				}
		}

		/// <summary>The preview volume: a slider value kept in settings together with
		/// the level to restore after a mute, and pushed to the local audio output's
		/// gain.</summary>
		internal static class EssentialsVolume
		{
				private const string Key = "essentials_volume";
				private const string RememberedKey = "essentials_volume_remembered";

				/// <summary>
				/// Null until first read; the settings are read once per process and the cache is
				/// used after that.
				/// </summary>
				private static double? _slider;
				private static double? _remembered;

				/// <summary>True while the slider is at the mute level.</summary>
				public static bool Muted { get { return EssentialsZoneRules.IsMute(Slider); } }

				public static void ToggleMute()
				{
						var (next, remembered) = EssentialsZoneRules.ToggleMute(Slider, Remembered);
						_slider = next;
						_remembered = remembered;
						Apply();
						Save();
				}

				private static double Read(string key, double fallback)
				{
						double value = fallback;
						try
						{
								var setting = new EldelinSettings(key);
								if (setting.Exists && double.TryParse(setting.String,
										System.Globalization.NumberStyles.Float,
										System.Globalization.CultureInfo.InvariantCulture, out var read))
										value = read;
						}
						catch (System.Exception e) { Log.WriteWarning("[Drops] could not read the {0} setting: {1}", key, e.Message); }
						// A NaN or out-of-range stored value is clamped to 0 to 1; NaN turns into
						// the fallback.
						return Math.Clamp(double.IsNaN(value) ? fallback : value, 0.0, 1.0);
				}

				private static void Write(string key, double value)
				{
						// "R" with the invariant culture round-trips the double exactly, whatever
						// the locale.
						try { new EldelinSettings(key).String = value.ToString("R", System.Globalization.CultureInfo.InvariantCulture); }
						catch (System.Exception e) { Log.WriteWarning("[Drops] could not save the {0} setting: {1}", key, e.Message); }
				}

				private static double Remembered
				{
						get
						{
								if (_remembered == null)
								{
										// If no remembered level was stored, the saved slider
										// value is used, and 1.0 if neither exists.
										var fallback = Read(RememberedKey, Read(Key, 1.0));
										_remembered = fallback;
										return fallback;
								}
								return _remembered.GetValueOrDefault();
						}
				}

				public static double Slider
				{
						get
						{
								if (_slider == null)
								{
										// The starting level comes from the saved slider and the
										// remembered level together, as Launch decides.
										var read = EssentialsZoneRules.Launch(Read(Key, 1.0), Remembered);
										_slider = read;
										return read;
								}
								return _slider.GetValueOrDefault();
						}
						set
						{
								// NaN is read as silence (0) here, while a NaN read from settings
								// becomes the fallback.
								_slider = Math.Clamp(double.IsNaN(value) ? 0.0 : value, 0.0, 1.0);
								Apply();
						}
				}

				/// <summary>One write of the settled level.</summary>
				public static void Save()
				{
						Log.WriteDebug("[drops] essentials_volume save: {0}", Slider);
						// The remembered level is updated before either write, so both keys store
						// one consistent pair.
						_remembered = EssentialsZoneRules.Remember(Slider, Remembered);
						Write(Key, Slider);
						Write(RememberedKey, _remembered.Value);
				}

				/// <summary>Push the slider's level to the local audio output, when there is one.</summary>
				public static void Apply()
				{
						float gain = EssentialsZoneRules.Gain(Slider);
						Log.WriteDebug("[drops] essentials gain set: {0} (slider {1})", gain, Slider);
						var output = Zalsabex.LocalAudioAccess.LocalAudioOutput;
						// With no local audio output the level is only kept and saved; it reaches
						// the output on a later Apply.
						if (output != null) output.Volume = gain;
				}
		}
}
