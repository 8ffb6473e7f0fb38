/*
 * Wraps one metadata-service track record as a library track object, a SharedObject tied to
 * MediaThread: getters go through Read, and each write is preceded by WriteBarrier and followed by
 * OnChanged, which fires the Changed event. The constructor and Load both copy the record into
 * fields through _Load, which also pulls library id, availability, album, performance and credits
 * from the Context, and finally the per-profile favorite, listen-later and play data. OnThreadExit
 * refreshes only the library id and availability. The sorting interface builds keys from disc and
 * track numbers, the title sort key, composer and performer credits, and the performance's work
 * composers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.BitsManagement;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Music;
using Zalsabex.ServiceProxies.MetadataService2;
using static Zalsabex.Broker.Modules.Core;
using Credit = Zalsabex.Broker.Api.Credit;

namespace Zalsabex.Broker.Metadata
{
    using Track = Zalsabex.ServiceProxies.MetadataService2.Track;
    using ContentLocation = Zalsabex.Broker.Api.ContentLocation;
	/// <summary>
	/// Copy uses MemberwiseClone, so a copy shares every reference field (arrays, credit list,
	/// album) with the instance it came from.
	/// </summary>
	public class MetadataTrackLite : SharedObject<MetadataTrackLite, MediaThread>,
		TrackLite, IComparable<MetadataTrackLite>, ISortableTrack
	{
		/// <summary>
		/// Set only in the constructor and returned as-is by MD2Track; _Load does not reassign it.
		/// </summary>
		readonly Track _md2track;
		/// <summary>
		/// Derived once from the record's trackId and used as the key for library lookups, profile
		/// data, Matches and the final tiebreak in CompareTo.
		/// </summary>
		readonly long _trackid;
		/// <summary>
		/// Readonly, so a later Load never changes the recording id chosen at construction.
		/// </summary>
		readonly long? _recordingid;
		readonly MediaSource _source;
		readonly MediaSource _contentsource;

		/// <summary>
		/// Kept from the latest _Load so LoadProfileChanges and IsBanned can reach the library
		/// afterwards.
		/// </summary>
		Context _metacx;
		string _title;
		string _filterkey;
		string _sortkey;
		AlbumLite _album;
		int _lengthseconds;
		bool _ispick;
		bool _islive;
		int _tracknumber;
		int _medianumber;
		string _mediatitle;
		bool _containsexplicitcontent;
		long? _librarytrackid;
		Guid _locationid;
		double? _popularity;
		bool _isplayable;
		bool _isavailable;
		DataList<Credit> _credits;
		string _partname;
		string _sectionname;
		PerformanceLite _performance;
		bool _haslyrics;
		bool _haslrc;
		/// <summary>
		/// Source ids are stored as Sooids and converted lazily into _sourceids by SourceTrackIds;
		/// _Load nulls _sourceids so the next read converts the new list.
		/// </summary>
		Sooid[] _sourceidsooids;
		long[] _sourceids;
		long? _roontrackid;
		Sooid? _roontrackidsooid;
		string _performance_location;
		NullDateValue _performance_startdate;
		NullDateValue _performance_enddate;

		// isrc is sourced from metadata2 so available for all track types.
		string _isrc;

		// File format info comes from the metadata2 track and
		// falls back to the album's format data

		string _format;
		string _fileformat;
		int? _samplerate;
		int? _bitspersample;
		int? _channels;
		int? _mqarate;


		/// <summary>
		/// Fixes the ids and sources first, then fills every other field through _Load.
		/// </summary>
		internal MetadataTrackLite(Context metacx, Track track)
		{
			_md2track = track;
			_trackid = TinySooid.Get(new Sooid(track.trackId));
			// By default the recording id falls back to zalsabexTrackId when there is no
			// zalsabexRecordingId. If neither parses, or TryGet finds nothing, the recording id
			// stays null. With the bit off, only zalsabexRecordingId is used and it is parsed
			// without a guard.
			if (Bits.Get("zalsabex.broker.core.use_trackid_for_recordingid").GetBool(true))
			{
				Sooid recid;
				// For example, a record with no zalsabexRecordingId but a parseable
				// zalsabexTrackId gets its recording id from the track id.
				if (Sooid.TryParse(track.zalsabexRecordingId ?? track.zalsabexTrackId, out recid))
					_recordingid = TinySooid.TryGet(recid);
				else
					_recordingid = null;
			}
			else
				_recordingid = track.zalsabexRecordingId == null ? null : (long?)TinySooid.Get(new Sooid(track.zalsabexRecordingId));
			// These must be set before _Load, which reads _source to decide whether streaming
			// rights apply.
			_source = metacx.Source;
			_contentsource = metacx.ContentSource;
			_Load(metacx, track);
		}

		/// <summary>
		/// Start empty so the profile lookups return false, 0 or null until LoadProfileChanges
		/// fills them.
		/// </summary>
		internal LibraryProfileFavoriteBanData[] _profiledata = new LibraryProfileFavoriteBanData[0];
		internal LibraryProfileListenLaterData[] _listenlaterdata = new LibraryProfileListenLaterData[0];
		internal LibraryProfileLastPlay[] _lastplay = new LibraryProfileLastPlay[0];

		/// <summary>
		/// Prefers the explicit startDate, then the first entry of dates, else Empty; for example,
		/// no startDate and dates [d1, d2] gives d1.
		/// </summary>
		NullDateValue _GetStartDate(Track metadata)
		{
			var myperformancedates = metadata.performanceDates;
			if (myperformancedates == null)
				return NullDateValue.Empty;
			if (myperformancedates.startDate != null)
				return myperformancedates.startDate.ToNullDateValue();
			if (myperformancedates.dates.Length > 0)
				return myperformancedates.dates.First().ToNullDateValue();
			return NullDateValue.Empty;
		}

		/// <summary>
		/// Mirrors _GetStartDate: explicit endDate first, then the last entry of dates, so dates
		/// [d1, d2] gives d2.
		/// </summary>
		NullDateValue _GetEndDate(Track metadata)
		{
			var myperformancedates = metadata.performanceDates;
			if (myperformancedates == null)
				return NullDateValue.Empty;
			if (myperformancedates.endDate != null)
				return myperformancedates.endDate.ToNullDateValue();
			if (myperformancedates.dates.Length > 0)
				return myperformancedates.dates.Last().ToNullDateValue();
			return NullDateValue.Empty;
		}

		/// <summary>
		/// The id is converted from its Sooid when read, unless a cached value is present. _Load
		/// resets the cache so that a reload converts the new value.
		/// </summary>
		public long? ZalsabexTrackId => Read(self => {
			if (!self._roontrackidsooid.HasValue)
				return null;
			if (self._roontrackid.HasValue)
				return self._roontrackid;
			return (long?)TinySooid.Get(self._roontrackidsooid.Value);
		});

		/// <summary>
		/// The barrier comes before any field changes and OnChanged after, so listeners see the
		/// fully reloaded state.
		/// </summary>
		internal void Load(Context metacx, Track track)
		{
			WriteBarrier();
			_Load(metacx, track);
			OnChanged();
		}

		protected override MetadataTrackLite Copy()
		{
			return (MetadataTrackLite)MemberwiseClone();
		}

		public NullDate PerformanceStartDate => _performance_startdate.ToNullDate();
		public NullDate PerformanceEndDate => _performance_enddate.ToNullDate();
		public string PerformanceLocation => _performance_location;

		/// <summary>
		/// Writes and raises Changed only when the library track id or availability actually
		/// differs, so an unchanged thread exit fires no event.
		/// </summary>
		internal void OnThreadExit(Context metacx)
		{
			long? newlibrarytrackid = metacx.Library.GetLibraryTrackId(_trackid);
			bool newisavailable = metacx.State.GetIsMediaAvailable(metacx.State.BrokerId, _locationid);
			if (newlibrarytrackid != _librarytrackid || _isavailable != newisavailable)
			{
				WriteBarrier();

				_librarytrackid = newlibrarytrackid;
				_isavailable = newisavailable;

				OnChanged();
			}
		}

		/// <summary>
		/// A persistent id without a service track id never matches.
		/// </summary>
		public bool Matches(TinyPersistentTrackId tpid)
		{
			var tid = tpid.ServiceTrackId;
			return tid.HasValue && tid.Value == _trackid;
		}

		/// <summary>
		/// Looked up once; each log site still calls GetBool(false), so the default is off.
		/// </summary>
		static readonly Bit _bit_log_streaming_availability = Bits.Get("zalsabex.broker.core.log_streaming_availability");

		/// <summary>
		/// Order matters here: _title must exist before the keys derived from it, _album before
		/// NotifyHasTrack and the format fallbacks, and _locationid before the availability check.
		/// </summary>
		private void _Load(Context metacx, Track track)
		{
			_metacx = metacx;
			// For example, title "Song" with version "Live" becomes "Song (Live)" before
			// deduplication.
			if (track.version != null)
				_title = metacx.Library.DedupeNoPersist(track.title + " (" + track.version + ")");
			else
				_title = metacx.Library.DedupeNoPersist(track.title);
			_filterkey = metacx.Library.DedupeNoPersist(KeyNameHelper.DefaultFilterKey(_title, true));
			_sortkey = metacx.Library.DedupeNoPersist(KeyNameHelper.DefaultSortKey(_title, false));
			_sourceidsooids = track.sourceTrackIds.Select(x => new Sooid(x)).ToArray();
			_sourceids = null;
			_album = metacx.GetAlbumLite(new Sooid(track.albumId));
			if (track.performanceId != null)
				_performance = metacx.GetPerformanceLite(new Sooid(track.performanceId));
			else
				_performance = null;
			_lengthseconds = track.lengthSeconds.GetValueOrDefault();
			_tracknumber = track.trackNumber.GetValueOrDefault();
			_medianumber = track.mediaNumber.GetValueOrDefault();
			_mediatitle = track.mediaTitle;
			_ispick = track.isPick.GetValueOrDefault();
			_islive = track.isLive.GetValueOrDefault();
			_containsexplicitcontent = track.containsExplicitContent.GetValueOrDefault();
			_locationid = metacx.LocationId;
			_credits = track.credits.Select(x => metacx.GetCredit(x)).ToDataList();
			_librarytrackid = metacx.Library.GetLibraryTrackId(_trackid);
			_partname = track.partName;
			_sectionname = track.sectionName;
			// Only a MetadataAlbumLite album is told about this track's disc, position, media
			// title and length.
			if (_album is MetadataAlbumLite)
				((MetadataAlbumLite)_album).NotifyHasTrack(_medianumber, _tracknumber, _mediatitle, _lengthseconds);
			// When lyrics are unsupported the flags are not touched, so they keep their previous
			// values, false on the first load.
			if (Config.LyricsSupported)
			{
				_haslyrics = track.hasLyrics.GetValueOrDefault();
				if (Config.LRCLyricsSupported)
					_haslrc = track.hasLRC.GetValueOrDefault();
			}
			_isavailable = metacx.State.GetIsMediaAvailable(metacx.State.BrokerId, _locationid);
			_performance_location = track.performanceLocation;
			_performance_startdate = _GetStartDate(track);
			_performance_enddate = _GetEndDate(track);
			_popularity = track.popularity;
			_isrc = track.isrc;

			// Each format field falls back to the album on its own: a track format with no
			// sampleRate still takes SampleRate from the album's format while keeping its own
			// channels.
			_format = track.trackFormat?.ToFormatString() ?? _album.AlbumFormat?.FormatString;
			_fileformat = track.trackFormat?.format ?? _album.AlbumFormat?.Format?.ToString();
			_samplerate = track.trackFormat?.sampleRate ?? _album.AlbumFormat?.SampleRate;
			_bitspersample = track.trackFormat?.bitsPerSample ?? _album.AlbumFormat?.BitsPerSample;
			_channels = track.trackFormat?.channels ?? _album.AlbumFormat?.Channels;
			_mqarate = track.trackFormat?.mqaOriginalSampleRate ?? _album.AlbumFormat?.MQASampleRate;

			// Only service media can be playable, and only when rights exist and IsPlayable
			// accepts them; local sources are always marked unplayable here.
			if (_source.IsServiceMedia())
			{
				var streamingRights = track.streamingRights;
				if (streamingRights != null)
				{
					_isplayable = Eldelin.Broker.BrokerUtils.IsPlayable(streamingRights);

					// Diagnostic for the streaming-unavailable case, gated by a bit.
					if (!_isplayable && _bit_log_streaming_availability.GetBool(false))
					{
						// Any non-playable result with streaming allowed is logged as
						// outside-window.
						var reason = !streamingRights.allowStreaming
							? "streaming-not-allowed"
							: "outside-window";
						Base.Log.WriteDebug($"[metadata/{_source.ToString().ToLowerInvariant()}/availability] track {_trackid} ({_title}) unavailable: reason={reason}");
					}
				}
				else
				{
					_isplayable = false;
					if (_bit_log_streaming_availability.GetBool(false))
						Base.Log.WriteDebug($"[metadata/{_source.ToString().ToLowerInvariant()}/availability] track {_trackid} ({_title}) unavailable: reason=no-rights");
				}
			}
			else
				_isplayable = false;
			// Sooid form is kept and the long id is produced on demand by ZalsabexTrackId.
			_roontrackidsooid = track.zalsabexTrackId != null ? new Sooid(track.zalsabexTrackId) : (Sooid?)null;
			// This clears the cached id so ZalsabexTrackId derives it again from the new Sooid.
			_roontrackid = null;

			// Runs last, after _metacx is set; it calls WriteBarrier and OnChanged itself, so
			// every _Load raises Changed once here and Load raises it again afterwards.
			LoadProfileChanges();
		}

		/// <summary>
		/// Can be called on its own to refresh profile data, but only after _Load has set _metacx.
		/// </summary>
		public void LoadProfileChanges()
		{
			WriteBarrier();
			_profiledata = _metacx.Library.LoadProfileFavoriteBanData(_trackid, new ShortList<long>(new long[0]));
			_listenlaterdata = _metacx.Library.LoadProfileListenLaterData(_trackid, new ShortList<long>(new long[0]));
			_lastplay = _metacx.Library.LoadPlays(_trackid, default(ShortList<long>));
			OnChanged();
		}

		public long TrackId => _trackid;
		public Broker.Api.Broker Broker => Modules.Core.Api;
		public MediaSource Source => _source;
		public MediaSource ContentSource => _contentsource;
		/// <summary>
		/// Each getter reads through Read rather than touching the field directly.
		/// </summary>
		public string Title => Read(self => self._title);
		public string FilterKey => Read(self => self._filterkey);
		public string SortKey => Read(self => self._sortkey);
		AlbumLite TrackLite.Album => Read(self => self._album);
		public MetadataAlbumLite Album => Read(self => (MetadataAlbumLite)self._album);
		public DataList<Credit> Credits => Read(self => self._credits);
		public int LengthSeconds => Read(self => self._lengthseconds);
		public bool IsPick => Read(self => self._ispick);
		public bool IsLive => Read(self => self._islive);
		public int TrackNumber => Read(self => self._tracknumber);
		public int MediaNumber => Read(self => self._medianumber);
		public string MediaTitle => Read(self => self._mediatitle);
		public bool ContainsExplicitContent => Read(self => self._containsexplicitcontent);
		public double? Popularity => Read(self => self._popularity);
		/// <summary>
		/// Metadata tracks carry no tags, so this is always the shared empty list.
		/// </summary>
		public DataList<TagLite> Tags => Read(self => EmptyDataList<TagLite>.Instance);
		public bool HasLyrics => Read(self => self._haslyrics);
		public bool HasLRC => Read(self => self._haslrc);

		public ContentLocation ContentLocation => new ContentLocation(_locationid);
		public ProfileData<bool> IsFavorite => EmptyProfileData<bool>.Instance;
		/// <summary>
		/// When the library API lacks global bans, ban data is ignored and an empty profile value
		/// is returned.
		/// </summary>
		public ProfileData<bool> IsBanned { get {
			if (_metacx.Library.LibraryApi.SupportsGlobalBans)
				return Read(self => new IsBannedProfileData(self._profiledata));
			else
				return EmptyProfileData<bool>.Instance;
		} }
		public ProfileData<bool> IsListenLater => Read(self => new IsListenLaterPendingData(self._listenlaterdata));
		public ProfileData<PlayInfo> PlayInfo => Read(self => new PlayInfoProfileData(self._lastplay));
		public ProfileData<PlayInfo> PlayInfoAggregated => Read(self => new PlayInfoProfileData(self._lastplay));
		public long? LibraryTrackId => Read(self => self._librarytrackid);
		public bool IsExportSupported => false;
		public bool IsDownloadSupported => false;
		public string PartName => Read(self => self._partname);
		public string SectionName => Read(self => self._sectionname);
		public PerformanceLite Performance => Read(self => self._performance);
		public double? LoudnessRange => null;
		public string RelativePath => null;
		public DateTime? ImportDate => null;

		/// <summary>
		/// Converted once and cached until the next _Load clears _sourceids.
		/// </summary>
		internal IList<long> SourceTrackIds => _sourceids != null ? _sourceids : (_sourceids = _sourceidsooids.Select(x => TinySooid.Get(x)).ToArray());
		public bool IsDuplicate => false;
		public bool IsHidden => false;
		public bool IsDeleted => false;
		public bool IsCorrupt => false;
		public bool IsIdentified => true;
		/// <summary>
		/// Playable needs both usable streaming rights and media available at this track's
		/// location.
		/// </summary>
		public bool IsPlayable => Read(self => self._isplayable && _isavailable);
		public bool IsAvailable => Read(self => self._isavailable);
		public string Isrc => Read(self => self._isrc);
		public long? RecordingId => Read(self => self._recordingid);

		public string Format => Read(self => self._format);
		public string FileFormat => Read(self => self._fileformat);
		public int? SampleRate => Read(self => self._samplerate);
		public int? BitDepth => Read(self => self._bitspersample);
		public int? Channels => Read(self => self._channels);
		/// <summary>
		/// These checks use the content source, not _source.
		/// </summary>
		internal bool IsTidal => ContentSource == MediaSource.Tidal;
		internal bool IsQobuz => ContentSource == MediaSource.Qobuz;
		internal bool IsKKBox => ContentSource == MediaSource.KKBox;

		/// <summary>
		/// Quality is parsed from the track's own or album-fallback format; bitrate is passed as 0,
		/// MQA is assumed whenever an original MQA rate exists, and the track counts as a service
		/// track for Tidal, Qobuz, KKBox or any source with the Streaming flag.
		/// </summary>
		internal ulong GetQuality(bool ignoreContentSource, bool verbose = false)
		{
			return TrackQuality.Parse(new TrackQualityParameter
			{
				Track = this,
				FileFormat = _fileformat,
				SampleRate = _samplerate,
				BitsPerSample = _bitspersample,
				Channels = _channels,
				Bitrate = 0,
				IsMQA = _mqarate.HasValue,
				IsLibrary = _librarytrackid.HasValue,
				IsService = IsTidal || IsQobuz || IsKKBox || ContentSource.HasFlag(MediaSource.Streaming)
			}, ignoreContentSource, verbose);
		}

		internal IList<Sooid> SourceTrackIdSooids => Read(self => self._sourceidsooids);
		internal Track MD2Track => _md2track;
		public string DebugType => "MetadataTrackLite";

		/// <summary>
		/// Favorite and ban checks need an entry for the same profile with the flag set;
		/// GetIsFavoriteAnyProfile ignores the profile.
		/// </summary>
		internal bool GetIsFavorite(Guid profileid) => _profiledata.Any(x => x.ProfileId == profileid && x.IsFavorite);
		internal bool GetIsFavoriteAnyProfile() => _profiledata.Any(x => x.IsFavorite);
		internal bool GetIsBanned(Guid profileid) => _profiledata.Any(x => x.ProfileId == profileid && x.IsBanned);

		public bool GetIsListenLater(Guid profileid) => _listenlaterdata.Any(x => x.ProfileId == profileid && x.IsPending);

		/// <summary>
		/// Returns the count of the first entry for the profile, or 0 when that profile has no
		/// entry.
		/// </summary>
		internal int GetPlayCount(Guid profileid)
		{
			for (int i = 0; i < _lastplay.Length; ++i)
			{
				if (_lastplay[i].ProfileId == profileid)
					return _lastplay[i].PlayCount;
			}
			return 0;
		}

		/// <summary>
		/// Same scan as GetPlayCount, returning null when the profile has no entry.
		/// </summary>
		internal DateTime? GetLastPlay(Guid profileid)
		{
			for (int i = 0; i < _lastplay.Length; ++i)
			{
				if (_lastplay[i].ProfileId == profileid)
					return _lastplay[i].LastPlay;
			}
			return null;
		}

		string FolderItem.PathName => null;
		long? FolderItem.FileSize => null;
		int? FolderItem.TrackCount => null;
		DateTime? FolderItem.ModificationTime => null;
		DateTime? FolderItem.AddedTime => null;
		ContentLocation FolderItem.ContentLocation => Read(self => self.ContentLocation);

		/// <summary>
		/// Orders by disc number, then track number, then sort key (string.CompareTo, which is
		/// culture-sensitive), then track id; so disc 1 track 10 sorts before disc 2 track 1.
		/// </summary>
		public int CompareTo(MetadataTrackLite other)
		{
			int cmpparts;
			if ((cmpparts = MediaNumber.CompareTo(other.MediaNumber)) != 0)
				return cmpparts;
			if ((cmpparts = TrackNumber.CompareTo(other.TrackNumber)) != 0)
				return cmpparts;
			if ((cmpparts = SortKey.CompareTo(other.SortKey)) != 0)
				return cmpparts;
			return TrackId.CompareTo(other.TrackId);
		}

		/// <summary>
		/// The album form lists the album's main performer names joined by commas, followed by
		/// album title, track title and the two availability flags.
		/// </summary>
		public override string ToString()
		{
			if (Album == null)
				return "MetadataTrackLite[" + _trackid.ToString() + ", <noalbum> - " + (Title ?? "<notitle>") + "]";
			return "MetadataTrackLite[" + _trackid.ToString() + ", " + string.Join(", ", Album.MainPerformers.Select(x => x.Name)) + " - " + Album.Title + " - " + Title
				+ " IsAvailable=" + IsAvailable.ToString() + " IsPlayable=" + IsPlayable.ToString() + " ]";
		}

		/// <summary>
		/// One static event object shared by all instances; handlers attach through AddHandler on
		/// the instance they subscribe to.
		/// </summary>
		static Event<Action<TrackLite>> ChangedEvent = new Event<Action<TrackLite>>();
		public event Action<TrackLite> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
		internal void OnChanged()
		{
			FireEvent(ChangedEvent, h => h(this));
		}

		ISortableAlbum ISortableTrack.Album => (ISortableAlbum)_album;
		int ISortableTrack.TrackNumber => _tracknumber;
		int ISortableTrack.MediaNumber => _medianumber;
		string ISortableTrack.FilterKey => FilterKey;
		string ISortableTrack.SortKey => SortKey;
		long ISortableTrack.TrackId => _trackid;
		DateTime? ISortableTrack.ImportDate => null;
		/// <summary>
		/// Length is whole seconds scaled to milliseconds, so 245 seconds gives 245000 and
		/// sub-second precision is lost.
		/// </summary>
		long ISortableTrack.LengthMs => _lengthseconds * 1000;
		double? ISortableTrack.LoudnessRange => null;
		ulong ISortableTrack.GetQuality(bool ignorecontentsource, bool verbose) => GetQuality(ignorecontentsource, verbose);
		int ISortableTrack.GetPlayCount(SortEnv env) => GetPlayCount(env.ProfileId.GuidData);
		DateTime? ISortableTrack.GetLastPlay(SortEnv env) => GetLastPlay(env.ProfileId.GuidData);
		string ISortableTrack.GetPathSortKey(SortEnv env) => null;

		/// <summary>
		/// Marks env as composer sorting, then takes the first composer of the performance's work
		/// when there is a performance, else the first composer credit, else null.
		/// </summary>
		string ISortableTrack.GetPartialComposersSortKey(SortEnv env)
		{
			env.SortAsComposer = true;
			if (Performance != null)
				return ((ISortablePerformer)Performance.Work.Composers.First()).GetPerformerSortKey(env);
			foreach (var credit in _credits)
			{
				if (credit.Type == CreditType.Composer)
					return ((ISortablePerformer)credit.Performer).GetPerformerSortKey(env);
			}
			return null;
		}

		/// <summary>
		/// Gathers work composers first, then composer credits, skipping any already in the list;
		/// with two composers A and B the result is A's sort key, a space, then B's.
		/// </summary>
		string ISortableTrack.GetComposersSortKey(SortEnv env)
		{
			env.SortAsComposer = true;
			var composers = new List<PerformerLite>();
			if (Performance != null)
			{
				foreach (var composer in Performance.Work.Composers)
				{
					if (!composers.Contains(composer))
						composers.Add(composer);
				}
			}
			foreach (var credit in _credits)
			{
				if (credit.Type == CreditType.Composer)
				{
					if (!composers.Contains(credit.Performer))
						composers.Add(credit.Performer);
				}
			}
			if (composers.Count == 0)
				return null;
			if (composers.Count == 1)
				return ((ISortablePerformer)composers[0]).GetPerformerSortKey(env);
			var mkeys = new string[composers.Count];
			for (int i = 0; i < mkeys.Length; ++i)
				mkeys[i] = ((ISortablePerformer)composers[i]).GetPerformerSortKey(env);
			return string.Join(" ", mkeys);
		}

		/// <summary>
		/// Uses only the first performer credit in credit order; env is not switched to composer
		/// sorting here.
		/// </summary>
		string ISortableTrack.GetPartialMainPerformersSortKey(SortEnv env)
		{
			foreach (var credit in _credits)
			{
				if (credit.Type == CreditType.Performer)
					return ((ISortablePerformer)credit.Performer).GetPerformerSortKey(env);
			}
			return null;
		}

		/// <summary>
		/// Same merge as the composer key but over performer credits only, with no work composers
		/// and no change to env.
		/// </summary>
		string ISortableTrack.GetMainPerformersSortKey(SortEnv env)
		{
			var performers = new List<PerformerLite>();
			foreach (var credit in _credits)
			{
				if (credit.Type == CreditType.Performer)
				{
					if (!performers.Contains(credit.Performer))
						performers.Add(credit.Performer);
				}
			}
			if (performers.Count == 0)
				return null;
			if (performers.Count == 1)
				return ((ISortablePerformer)performers[0]).GetPerformerSortKey(env);
			var mkeys = new string[performers.Count];
			for (int i = 0; i < mkeys.Length; ++i)
				mkeys[i] = ((ISortablePerformer)performers[i]).GetPerformerSortKey(env);
			return string.Join(" ", mkeys);
		}

		/// <summary>
		/// A single performer's filter key is used unchanged; several keys are joined with spaces
		/// and normalised again through DefaultFilterKey.
		/// </summary>
		string ISortableTrack.GetMainPerformersFilterKey(SortEnv env)
		{
			var performers = new List<PerformerLite>();
			foreach (var credit in _credits)
			{
				if (credit.Type == CreditType.Performer)
				{
					if (!performers.Contains(credit.Performer))
						performers.Add(credit.Performer);
				}
			}
			if (performers.Count == 0)
				return null;
			if (performers.Count == 1)
				return ((ISortablePerformer)performers[0]).GetFilterKey(env);
			var mkeys = performers.Select(p => ((ISortablePerformer)p).GetFilterKey(env));
			return KeyNameHelper.DefaultFilterKey(string.Join(" ", mkeys), true);
		}

		/// <summary>
		/// Built from composer credits only, not from the performance's work composers, and env is
		/// not switched to composer sorting.
		/// </summary>
		string ISortableTrack.GetComposersFilterKey(SortEnv env)
		{
			var performers = new List<PerformerLite>();
			foreach (var credit in _credits)
			{
				if (credit.Type == CreditType.Composer)
				{
					if (!performers.Contains(credit.Performer))
						performers.Add(credit.Performer);
				}
			}
			if (performers.Count == 0)
				return null;
			if (performers.Count == 1)
				return ((ISortablePerformer)performers[0]).GetFilterKey(env);
			var mkeys = performers.Select(p => ((ISortablePerformer)p).GetFilterKey(env));
			return KeyNameHelper.DefaultFilterKey(string.Join(" ", mkeys), true);
		}
	}
}
