using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Transport
{
	/// <summary>
	/// A player screen's settings: what it shows while playing (one or two screens) and while
	/// inactive, the clock's time zone and format, and the brightness. Each setter stores the value
	/// and raises Changed; drawing on the screen is not rebuilt, so no client hands one out yet.
	/// </summary>
	public class SqueezeboxDisplay
	{
		public IList<string> SupportedNowPlayingDisplayValues { get; }
		public IList<string> SupportedNowPlayingDisplay2Values { get; }
		public IList<string> SupportedInactiveDisplayValues { get; }
		public IList<string> SupportedTimeZoneValues { get; }

		/// <summary>
		/// True when the player has a second screen (SupportedNowPlayingDisplay2Values not null).
		/// </summary>
		public bool SupportsDisplay2 => SupportedNowPlayingDisplay2Values != null;

		public string NowPlayingDisplay { get; private set; }
		public string NowPlayingDisplay2 { get; private set; }
		public string InactiveDisplay { get; private set; }
		public string TimeZone { get; private set; }
		public bool Use24HourClock { get; private set; }
		public int Brightness { get; private set; }

		/// <summary>
		/// Each setting starts at the first of its supported values.
		/// </summary>
		public SqueezeboxDisplay(IList<string> nowplaying, IList<string> nowplaying2, IList<string> inactive, IList<string> timezones, int brightness)
		{
			SupportedNowPlayingDisplayValues = nowplaying;
			SupportedNowPlayingDisplay2Values = nowplaying2;
			SupportedInactiveDisplayValues = inactive;
			SupportedTimeZoneValues = timezones;
			NowPlayingDisplay = nowplaying.FirstOrDefault();
			NowPlayingDisplay2 = nowplaying2?.FirstOrDefault();
			InactiveDisplay = inactive.FirstOrDefault();
			TimeZone = timezones.FirstOrDefault();
			Brightness = brightness;
		}

		public event Action<SqueezeboxDisplay> Changed;

		void _Set(Action set)
		{
			set();
			Changed?.Invoke(this);
		}

		public void SetNowPlayingDisplay(string value) => _Set(() => NowPlayingDisplay = value);
		public void SetNowPlayingDisplay2(string value) => _Set(() => NowPlayingDisplay2 = value);
		public void SetInactiveDisplay(string value) => _Set(() => InactiveDisplay = value);
		public void SetTimeZone(string value) => _Set(() => TimeZone = value);
		public void SetUse24HourClock(bool value) => _Set(() => Use24HourClock = value);
		public void SetBrightness(int value) => _Set(() => Brightness = value);
	}
}
