/*
 * Builds a nested description from plain lists and small entry types. The top-level record holds
 * name lists for genres, labels, playlists, composers and performers, plus tag entries and
 * structured track, album, work and performance entries. It also carries two flags and five
 * byte-array criteria. Track entries nest an album entry, and performance entries nest a work
 * entry. Every constructor presets its lists to empty, while nested references and the byte arrays
 * start null.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByVal ]
	public sealed class SwimDescription
	{
		public SwimDescription ()
		{
			// Ten lists are created here so callers can add without null checks. The five criteria
			// arrays are not created and stay null until set.
			this.Genres = new List<string> ();
			this.Labels = new List<string> ();
			this.Tags = new List<SwimTagDescription> ();
			this.Playlists = new List<string> ();
			this.Composers = new List<string> ();
			this.Performers = new List<string> ();
			this.Tracks = new List<SwimTrackDescription> ();
			this.Albums = new List<SwimAlbumDescription> ();
			this.Works = new List<SwimWorkDescription> ();
			this.Performances = new List<SwimPerformanceDescription> ();
		}

		public bool LimitToSeed { get; set; }
		public bool IsPlayArtist { get; set; }

		public IList<String> Genres { get; set; }
		public IList<String> Labels { get; set; }
		public IList<SwimTagDescription> Tags { get; set; }
		public IList<String> Playlists { get; set; }
		public IList<String> Composers { get; set; }
		public IList<String> Performers { get; set; }
		public IList<SwimTrackDescription> Tracks { get; set; }
		public IList<SwimAlbumDescription> Albums { get; set; }
		public IList<SwimWorkDescription> Works { get; set; }
		public IList<SwimPerformanceDescription> Performances { get; set; }

		/// <summary>
		/// Nothing in this type reads or writes the contents of these arrays. They are carried as
		/// opaque bytes.
		/// </summary>
		public byte[] AlbumCriteria { get; set; }
		public byte[] TrackCriteria { get; set; }
		public byte[] PerformerCriteria { get; set; }
		public byte[] ComposerCriteria { get; set; }
		public byte[] WorkCriteria { get; set; }
	}

	[ByVal ]
	public sealed class SwimTagDescription
	{
		public String Name { get; set; }
		public Sooid TagId { get; set; }
	}

	[ByVal ]
	public sealed class SwimTrackDescription
	{
		public SwimTrackDescription ()
		{
			this.MainPerformers = new List<string> ();
		}

		public String Title { get; set; }
		/// <summary>
		/// Left null by the constructor, so a track entry may carry no album.
		/// </summary>
		public SwimAlbumDescription Album { get; set; }
		public IList<String> MainPerformers { get; set; }
	}

	[ByVal ]
	public sealed class SwimAlbumDescription
	{
		public SwimAlbumDescription ()
		{
			this.MainPerformers = new List<string> ();
		}

		public String Title { get; set; }
		/// <summary>
		/// A single string kept beside the MainPerformers list. Nothing here keeps the two in step.
		/// </summary>
		public String PerformedBy { get; set; }
		public IList<String> MainPerformers { get; set; }
	}

	[ByVal ]
	public sealed class SwimWorkDescription
	{
		public SwimWorkDescription ()
		{
			this.Composers = new List<string> ();
		}

		public String Title { get; set; }
		public IList<String> Composers { get; set; }
	}

	[ByVal ]
	public sealed class SwimPerformanceDescription
	{
		public SwimPerformanceDescription ()
		{
			this.MainPerformers = new List<string> ();
		}

		/// <summary>
		/// Starts null, and only MainPerformers is preset.
		/// </summary>
		public SwimWorkDescription Work { get; set; }
		public IList<String> MainPerformers { get; set; }
	}
}
