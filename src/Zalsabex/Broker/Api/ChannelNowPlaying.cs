using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	/// <summary>
	/// Now playing details for a channel. Any field may be null when the source does not supply it.
	/// </summary>
	[ByVal ]
	public sealed class ChannelNowPlaying
	{
		public Image Image { get; set; }
		/// <summary>
		/// Gets or sets the length seconds.
		/// </summary>
		/// <value>The length seconds.</value>
		public int? LengthSeconds { get; set; }
		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		/// <value>The title.</value>
		public string Title { get; set; }
		/// <summary>
		/// Gets or sets the subtitle.
		/// </summary>
		/// <value>The subtitle.</value>
		public string Subtitle { get; set; }
		/// <summary>
		/// Gets or sets the name of the main performer.
		/// </summary>
		/// <value>The name of the main performer.</value>
		public string MainPerformerName { get; set;  }
		/// <summary>
		/// Gets or sets the album title.
		/// </summary>
		/// <value>The album title.</value>
		public string AlbumTitle { get; set;  }
		/// <summary>
		/// Gets or sets the track title.
		/// </summary>
		/// <value>The track title.</value>
		public string TrackTitle { get; set; }
		/// <summary>
		/// Gets or sets the track.
		/// </summary>
		/// <value>The track.</value>
		public TrackLite Track { get; set; }
	}
}
