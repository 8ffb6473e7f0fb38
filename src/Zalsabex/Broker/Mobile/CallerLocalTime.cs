using System;
using System.Globalization;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Kv;

namespace Zalsabex.Broker.Mobile {
	static class CallerLocalTime {
		/// <summary>
		/// reads call localtime and parses faithfully preserving time relationship.
		/// example: utcnow: 3PM PDT... eastern time ( a location with 3hr UTC offset) returnes 6PM EDT (6PM is merely what the relationship 3pm utc currently is in that location)
		/// </summary>
		/// <param name="localtime">time with or without zone. gets dismissed if given zone</param>
		/// <param name="utcnow">time zone to give impact</param>
		public static DateTime From(string localtime, DateTimeOffset utcnow)
		{
			// RoundtripKind keeps the Kind: a string without a zone comes back as Unspecified and
			// is returned unchanged.
			var time = DateTime.Parse(localtime, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); // interpret localtime as given local timezone
			if (time.Kind == DateTimeKind.Unspecified) // localtime has no timezone info
				return time;
			// Only the offset is used from the parsed value. The caller's clock time is dropped
			// and the current instant is shown at that offset. For example, 22:00Z at +03:00 gives
			// 01:00 the next day.
			var onlyTime = DateTimeOffset.Parse(localtime, CultureInfo.InvariantCulture,DateTimeStyles.None);
			return utcnow.ToOffset(onlyTime.Offset).DateTime; // apply offset from localtime
		}
	}
}
