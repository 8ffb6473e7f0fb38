/*
 * Describes one channel as a data holder. The constructor gives each new instance its own fresh
 * identifier and empty lists, so callers can add to the lists without first checking for null.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByVal ]
	public sealed class ChannelData
	{
		public ChannelData ()
		{
			// Guid.NewGuid runs on each construction, so two default-built instances get different
			// ChannelIds unless one is assigned. The byte argument is passed as is.
			this.ChannelId = new Sooid ((byte)51, Guid.NewGuid ());
			this.MediaUrls = new List<string> ();
			this.SourceIds = new List<Sooid> ();
			this.Languages = new List<string> ();
		}

		public Sooid ChannelId { get; set; }
		public string Name { get; set; }
		public DateTime? ImportDate { get; set; }
		public string Description { get; set; }
		public Image Image { get; set; }
		public string Website { get; set; }
		public IList<string> Languages { get; set; }
		public string Location { get; set; }
		public string Frequency { get; set; }
		public string Band { get; set; }
		public IList<string> MediaUrls { get; set; }
		public IList<Sooid> SourceIds { get; set; }
	}
}
