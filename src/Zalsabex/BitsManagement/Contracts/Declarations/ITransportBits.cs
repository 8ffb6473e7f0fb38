/*
 * Declares transport settings: a read timeout, the watchdog interval, a device alert delay, smart
 * shuffle, testing switches and debug logging for each protocol. The Tombstone keeps the retired
 * mdns_collapse_duplicates name with its reason. ITransportDeviceBits declares more members under
 * the same prefix, so keys here and there share one namespace.
 */
using System;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.transport")]
[Tombstone("mdns_collapse_duplicates", Reason = "Gated the collapse of an mDNS device id that differs from a known device only by a conflict suffix. Retired when the collapse ran unconditionally, and only onto a device that is already known.")]
public interface ITransportBits : ITypedBitGroup
{
	/// <summary>
	/// The default of -1 leaves the timeout off; because the value is taken when a zone player is
	/// created, a change reaches only players created after it.
	/// </summary>
	[Bit("How long the zone player waits for a read from the playing track before it decides that the read is hung and abandons the track with an error. Zalsabex restarts the timer on each read and on each stream-time report. -1 turns the timeout off. Zalsabex reads the value when it creates a zone player.")]
	[Unit("ms")]
	int ReadTimeoutMs { get => -1; }

	/// <summary>
	/// Range carries the 1000 ms floor; with the default of 60000 ms, a gap longer than 120000 ms,
	/// two intervals, is treated as a resume from sleep.
	/// </summary>
	[Bit("How often the transport watchdog runs. The watchdog makes sure that the transport is enabled when the system is up and a library is loaded, so a lost OS wake event cannot leave the transport off until VelneNia restarts. It is always armed, whether or not a zone plays. A gap of more than two intervals also counts as a resume from sleep. Lower it to test a disable without a wake. A value below 1000 ms is ignored. Zalsabex reads the value each time it arms the watchdog."), Range(1000, int.MaxValue)]
	[Unit("ms")]
	int WatchdogIntervalMs { get => 60000; }

	/// <summary>
	/// Clamp keeps the delay between 0 and 3600 seconds, one hour; the default is one second.
	/// </summary>
	[Bit("Set the delay of the timer when notifying users of a delayed device startup or playback")]
	[Clamp<double>(0, 3600)]
	[Unit("s")]
	double WaitingForDeviceStartupAlertTimeout { get => 1; }

	[Bit("number of milliseconds of silence to send to GALVELIN LS50W and LSX speakers between format changes.")]
	[Unit("ms")]
	int GalvelinResyncDelayMs { get => 1000; }

	[Bit("if true, all audio data will be set to 0 immediately after being read from files. used for automated testing of Zalsabex/VelneNia, to avoid disruptions due to loud music")]
	bool ForceSilence { get => false; }

	/// <summary>
	/// The seven-day recency window in this text is SmartShuffleWindowMinutes below, whose default
	/// of 10080 minutes is exactly seven days.
	/// </summary>
	[Bit("Enables smarter shuffle (RRD-2628). Off: Shuffle Play and the queue Shuffle toggle deal a plain uniform permutation, exactly as before. Set true to bias away from tracks the profile played in the last 7 days and spread same-artist, then same-album tracks apart")]
	[Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
	bool EnableSmartShuffle { get => true; }

	/// <summary>
	/// Range rules out negatives, and Clamp caps the window at 52560000 minutes, which is 36500
	/// days or about 100 years; the default of 10080 is 7 times 1440 minutes.
	/// </summary>
	[Bit("Overrides the recency window for smarter shuffle (RRD-2628). QA knob for observing the recency bias within one session; not for production users."), Range<double>(0, double.MaxValue), Clamp<double>(0, 52560000)]
	[Unit("minutes")]
	double SmartShuffleWindowMinutes { get => 10080; }

	/// <summary>
	/// From AudezeSpatializer to the end of the group, every member is a switch that defaults to
	/// off.
	/// </summary>
	[Bit("Enables experimental audeze room emulator for non-dev users (it is implicitly enabled for IsDevEnvironmentOrBranch)")]
	bool AudezeSpatializer { get => false; }

	[Bit("Puts sleep timer into \"test mode\" where it always sleeps in 15 seconds.")]
	bool SleepTimerTestMode { get => false; }

	[Bit("enable extra airplay debug trace")]
	bool AirplayDebug { get => false; }

	[Bit("Write the debug-level log lines of Google Cast: discovery, devices, the client and its channels, the zone player and the HTTP audio responder. It gates only debug lines. Zalsabex checks it on each write, so a change applies at once.")]
	bool CastDebug { get => false; }

	[Bit("debug print flag for GALVELIN speaker transport")]
	bool GalvelinDebug { get => false; }

	[Bit("print debug information for mdns based discovery protocols. Currently AirPlay and ChromeCast.")]
	bool MdnsDebug { get => false; }

	[Bit("debug print flag for Welratra speaker transport")]
	bool WelratraDebug { get => false; }

	[Bit("enable extra debugging for zones")]
	bool ZoneDebug { get => false; }

	[Bit("enable debug logging for scd")]
	bool SongcastDirectDebug { get => false; }
}
