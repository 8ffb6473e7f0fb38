/*
 * Holds one track's local database record, its metadata message and an optional overlay, and
 * passes all of them to the base type as well. BaseData builds a second instance from the same
 * settings, record and metadata with a null overlay. The two lyric properties read straight from
 * the local record.
 */
using Microsoft.Data.Sqlite;



using Zalsabex.Logging;
using Zalsabex;
using Eldelin;

using Eldelin.Broker.Api;
using Zalsabex.Broker;
using Eldelin.Msg.Metadata;
using Eldelin.Msg;
using Eldelin.Msg.Metadata;

using Zalsabex.Broker.Music;
using System;
using Zalsabex.Media;
using System.Collections.Concurrent;
using LockObj = System.Object;
using System.Threading.Channels;

namespace Zalsabex.Broker.Music {
	public class TrackData : TrackLiteData
	{
		private MusicDb.LocalTrack _local;
		private Eldelin.Msg.Metadata.Track _metadata;
		private MusicDb.TrackOverlay _overlay;

		/// <summary>
		/// This caches BaseData. It stays null until BaseData is first read.
		/// </summary>
		private TrackData? _basedata;
		private LibrarySettings _settings;
		public TrackData? BaseData {
			get {
				if ( _basedata != null ) {
					return _basedata;
				}

				// The copy is built on the first read only, and later reads return the cached
				// instance.
				return _basedata = new TrackData( _settings, _local, _metadata, null );
			}
		}

		public MusicDb.TrackOverlay Overlay {
			get {
				return _overlay;
			}
		}

		public MusicDb.LocalTrack Local {
			get {
				return _local;
			}
		}

		public Eldelin.Msg.Metadata.Track Metadata {
			get {
				return _metadata;
			}
		}		

		public TrackData( LibrarySettings settings, MusicDb.LocalTrack local, Eldelin.Msg.Metadata.Track metadata, MusicDb.TrackOverlay? overlay ) : base( settings, local, metadata, overlay ) {
			_settings = settings;
			_local = local;
			_metadata = metadata;
			// The overlay may be null here, and the Overlay property returns it as given.
			_overlay = overlay;
		}

		public string LocalLyrics {
			get {
				// If either the local record or its LocalMetadata is null, the null-conditional
				// chain returns null instead of throwing.
				return _local?.LocalMetadata?.Lyrics;
			}
		}

		public string LocalLRC {
			get {
				return _local?.LocalMetadata?.LRC;
			}
		}
	}
}
