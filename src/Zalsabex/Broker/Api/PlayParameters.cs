/*
 * Option holders for play requests. PlayParameters also converts implicitly from a PlayPriority,
 * so a bare priority can be passed where parameters are expected.
 */
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByVal ]
	public sealed class PlayParameters
	{
		public PlayParameters ()
		{
		}

		public PlayPriority Priority { get; set; }

		public bool Shuffle { get; set; }

		public bool IsFromHere { get; set; }

		/// <summary>
		/// The constructor leaves this null, so readers must allow for a missing list.
		/// </summary>
		public IList<string> LanguagePreferences { get; set; }

		public string ClickSource { get; set; }

		public string ClickElement { get; set; }

		/// <summary>
		/// Only Priority is set. Shuffle and IsFromHere stay false, and the string and list members
		/// stay null.
		/// </summary>
		public static implicit operator PlayParameters (PlayPriority priority)
		{
			return new PlayParameters {
				Priority = priority,
			};
		}
	}

	[ByVal ]
	public sealed class PlaySooidOptionalParameters
	{
		public PlaySooidOptionalParameters ()
		{
		}

		public bool AlbumFavoritesOnly { get; set; }
		public bool PerformancesIncludeAll { get; set; }
		public PlaylistItem FromPlaylistItem { get; set; }
		public int MixFromIndex { get; set; }
		public bool IncludeHidden { get; set; }
	}
}
