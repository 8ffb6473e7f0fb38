using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	/// <summary>
	/// Query for listing channels.
	/// </summary>
	[ByVal ]
	public sealed class ChannelQueryCriteria
	{
		public ChannelQueryCriteria()
		{
			// A default ordering object so callers can set its fields without a null check.
			this.Ordering = new ChannelQueryOrdering();
		}

		/// <summary>
		/// Gets the ordering for the results.
		/// </summary>
		/// <value>The ordering.</value>
		public ChannelQueryOrdering Ordering { get; set; }
		/// <summary>
		/// Gets or sets the text filter.
		/// </summary>
		/// <value>The text filter.</value>
		public string TextFilter { get; set;  }
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ChannelQueryCriteria"/> require is played.
		/// </summary>
		/// <value><c>true</c> if require is played; otherwise, <c>false</c>.</value>
		public bool RequireIsPlayed { get; set; }
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ChannelQueryCriteria"/> require is in library.
		/// </summary>
		/// <value><c>true</c> if require is in library; otherwise, <c>false</c>.</value>
		public bool RequireInLibrary { get; set; }
	}
}
