/*
 * Models a TuneIn browse result as a tree. A titled page holds a list of outlines, and each
 * outline may hold its own list of child outlines, so the tree can nest to any depth.
 */
using System;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByVal]
	public sealed class TuneInBrowse
	{
		public string Title { get; set; }
		public DataList<TuneInOutline> Items { get; set; }
	}

	[ByVal]
	public sealed class TuneInOutline
	{
		public TuneInOutlineType Type { get; set; }
		public string Title { get; set; }
		public string Subtitle { get; set; }
		public string Url { get; set; }
		/// <summary>
		/// Nullable, so an outline need not map to a channel.
		/// </summary>
		public Sooid? ChannelId { get; set; }
		public string ImageUrl { get; set; }
		public string Key { get; set; }
		public DataList<TuneInOutline> Items { get; set; }
	}

	[ByVal]
	public sealed class TuneInCountry
	{
		public string Name { get; set; }
		public string CountryId { get; set; }
		public string ISO { get; set; }
		public bool IsPostalCountry { get; set; }
	}
}
