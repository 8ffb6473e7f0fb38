using System;

namespace Zalsabex.Audio
{
	// Per-hop redirect helper for the internet channels: the Location
	// value of a redirect is added to the channel's redirect snapshot.
	internal static class InternetChannelRedirect
	{
		// Reads the redirect location and returns an action that adds it
		// through addUrl, or null when there is no location.
		public static Action SnapshotAdd(Func<string> readLocation, Action<string> addUrl)
		{
			// The location is read now, when the helper is called, so a later change to its source
			// does not affect the returned action.
			string location = readLocation();
			if (location == null) return null;
			return () => {
				addUrl(location);
			};
		}
	}
}
