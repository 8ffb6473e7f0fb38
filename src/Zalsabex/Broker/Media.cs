/*
 * Describes how the broker plays media: a not-found exception, a track paired with an optional
 * playlist item, a per-thread channel media base, and the audio description that becomes play
 * settings. AudioPlaybackInfo is filled in by callers, and GetPlayParameters turns it into a
 * PlayParameters object. That step picks the gain and peak from the leveling mode, maps an unknown
 * base offset to 0, and decides whether DSP is on. PlayParameters can only be varied through
 * Override, which copies it and swaps in timing and flag changes. ChannelMedia<T> keeps a channel
 * and its now-playing state, which change on the owning thread through Post and are announced
 * through a static Changed event.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Messaging;
using Base;
using MessagePack;
using Eldelin.Broker;
using ChannelMedia = Eldelin.Broker.ChannelMedia;

#pragma warning disable 0067 // event never used

namespace Zalsabex.Broker
{
	/// <summary>
	/// Carries no message or inner exception, so callers can only tell the failure from its type.
	/// </summary>
	public class MediaNotFoundException : Exception
	{
		public MediaNotFoundException() {}
	}

	/// <summary>
	/// Value type with readonly fields, so a TrackMedia cannot change after it is built.
	/// </summary>
	public struct TrackMedia
	{
		public readonly TrackLite Track;
		public readonly long? PlaylistItemId;

		/// <summary>
		/// Same result as the two-argument constructor with a null playlist item id.
		/// </summary>
		public TrackMedia(TrackLite track)
		{
			Track = track;
			PlaylistItemId = null;
		}

		public TrackMedia(TrackLite track, long? playlistitemid)
		{
			Track = track;
			PlaylistItemId = playlistitemid;
		}
	}

	/// <summary>
	/// Shared object owned by the media thread. Now-playing changes are applied through Post and
	/// then reported through the Changed event.
	/// </summary>
	public abstract class ChannelMedia<T> : SharedObject<T, MediaThread>, ChannelMedia where T: ChannelMedia<T>
	{
        /// <summary>
        /// Static, so each closed type T has one Event object shared by all its instances. Changed
        /// and OnChanged pass it to the base class's handler methods along with the instance.
        /// </summary>
        private static Event<Action<Api.ChannelMedia>> ChangedEvent = new Event<Action<Api.ChannelMedia>>();
		private readonly Radio.Channel _channel;
		/// <summary>
		/// Stays null until the first posted UpdateNowPlaying action runs, so NowPlaying can return
		/// null before that.
		/// </summary>
		private ChannelNowPlaying _nowplaying;

	    public abstract Guid LocationId { get; }

        public abstract IChannelPlayer GetChannelPlayer(Sooid profileid);

	    /// <summary>
	    /// Takes a ready channel, so nothing is decoded and the media thread is not checked here.
	    /// </summary>
	    public ChannelMedia( State state, Radio.Channel channel )
		{
			_channel = channel;
		}

        public ChannelMedia(State state, ChannelMediaData media)
        {
            // Decoding and channel creation must run on the media thread.
            state.MediaThread.Check();
            // If ExtraData decodes to a message that is not BasicChannelMetadata, this cast throws
            // and no channel is created.
            var channel_metadata = (MusicDb.BasicChannelMetadata)PELRAVIAMessageHelper.DecodeBinaryMessage( media.ExtraData );
            _channel = state.Radio.CreateChannelForTransport( channel_metadata );
        }

        public Channel Channel { get { return _channel; } }

		public ChannelNowPlaying NowPlaying { get { return _nowplaying; } }

        /// <summary>
        /// Returns null unless a subclass overrides it.
        /// </summary>
        public virtual byte[] ExtraData { get { return null; } }

        /// <summary>
        /// Derived from the channel id on each call, so it relies on _channel, which both
        /// constructors set.
        /// </summary>
        public long MediaId { get { return TinySooid.Get(this.Channel.ChannelId); } }

	    /// <summary>
	    /// The update is posted, so _nowplaying changes and Changed fires on the owning thread, not
	    /// on the caller's.
	    /// </summary>
	    protected void UpdateNowPlaying(ChannelNowPlaying nowplaying)
        {
            // The caller returns before the lambda runs. Code that reads NowPlaying right after
            // this call may still see the old value.
            Post(()=>
            {               
                WriteBarrier();
                // OnChanged issues a second barrier after this write, so handlers see the new
                // value.
                _nowplaying = nowplaying;
                OnChanged();
            } );
        }

        /// <summary>
        /// Public and not posted, so callers elsewhere can fire Changed with whatever state is
        /// current.
        /// </summary>
        public void OnChanged()
        {
            // The barrier makes the new state visible before handlers run.
            WriteBarrier();
            FireEvent(ChangedEvent, (h) => h(this));
        }

        /// <summary>
        /// Handlers are stored through the static per-type event, so adding or removing one goes
        /// through the base class and not a field of this instance.
        /// </summary>
        public event Action<Api.ChannelMedia> Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
    }

    /// <summary>
    /// Playback description for one audio item. -1 in the millisecond fields means unknown, and
    /// null gain or peak means no loudness data.
    /// </summary>
    public class AudioPlaybackInfo
    {
        public long                        PlaybackMediaId{ get; set; }
        public Guid                        LocationId     { get; set; }
        public Sooid?                      MetadataSooid  { get; set; }
        public Sooid?                      ContentSooid   { get; set; }
        public Sooid?                      LibrarySooid   { get; set; }
        public string                      MediaUrl       { get; set; }
        public int                         BaseMs         { get; set; }
        public int                         LengthMs       { get; set; }
        public int                         NoiseStartMs   { get; set; }
        public int                         NoiseEndMs     { get; set; }
        public double?                     AlbumGainDb    { get; set; }
        public double?                     AlbumPeakDb    { get; set; }
        public double?                     TrackGainDb    { get; set; }
        public double?                     TrackPeakDb    { get; set; }
        public bool                        IsDts          { get; set; }
        public int?                        BitRate        { get; set; }
        public int?                        MQASampleRate  { get; set; }
        public Storage.IStorageBackend     StorageBackend { get; set; }
        public Sooid?                      FileKey        { get; set; }
        public byte[]                      FileSignature  { get; set; }
        public string                      RemoteUrl      { get; set; }
       
        /// <summary>
        /// Sets only the ids and the URL. Every timing field starts at -1, and loudness, bitrate
        /// and storage fields start unset, so callers set them afterwards.
        /// </summary>
        public AudioPlaybackInfo(long playbackmediaid, Guid locationid, string mediaurl, 
                                 Sooid? metadatasooid = null, Sooid? contentsooid = null, Sooid? librarysooid = null )
        {
            PlaybackMediaId = playbackmediaid;
            LocationId      = locationid;
            MediaUrl        = mediaurl;
            MetadataSooid   = metadatasooid;
            ContentSooid    = contentsooid;
            LibrarySooid    = librarysooid;
            // Only BaseMs is later turned from -1 into 0 by GetPlayParameters. The other -1 fields
            // reach PlayParameters unchanged.
            BaseMs = -1;
            LengthMs        = -1;
            NoiseStartMs    = -1;
            NoiseEndMs      = -1;
            AlbumGainDb     = null;
            AlbumPeakDb     = null;
            TrackGainDb     = null;
            TrackPeakDb     = null;
            IsDts           = false;
            StorageBackend  = null;
            FileKey         = null;
            FileSignature   = null;
            RemoteUrl       = null;
            BitRate         = null;
            MQASampleRate   = null;
          }

          /// <summary>
          /// Album prefers album gain and falls back to track gain. Track uses the reverse
          /// order. If neither value exists, gain is default_leveling and peak is 0.0. Off leaves
          /// gain at 0.0 and peak at null. Any other value throws.
          /// </summary>
          public PlayParameters GetPlayParameters(
              bool xfade = false,
              VolumeLeveling leveling = VolumeLeveling.Off,
              double default_leveling = -5.0,
              double target_level = -14.0)
          {

            // These starting values are the final result for VolumeLeveling.Off.
            double gain_db = 0.0;
            double? peak_db = null;
            // Stored gains are shifted from a -23 reference to target_level. With the default -14
            // the offset is 9, so a stored -6.5 dB becomes 2.5 dB.
            var leveling_offset = target_level + 23.0;

            switch (leveling)
            {
              case VolumeLeveling.Album:
                if (AlbumGainDb != null)
                {
                  // With AlbumGainDb -8.0 and the default target the result is 1.0 dB. Peak is set
                  // only if AlbumPeakDb exists, so it can stay null while gain is applied.
                  gain_db = AlbumGainDb.Value + leveling_offset;
                  if (AlbumPeakDb != null) peak_db = AlbumPeakDb.Value;
                }
                else if (TrackGainDb != null)
                {
                  gain_db = TrackGainDb.Value + leveling_offset;
                  if (TrackPeakDb != null) peak_db = TrackPeakDb.Value;
                }
                else
                {
                    // default_leveling is used without the offset, so the default -5.0 stays -5.0,
                    // with peak 0.0.
                    gain_db = default_leveling;
                    peak_db = 0.0;
                }
                break;

              case VolumeLeveling.Track:
                // Mirrors the Album case with track and album swapped.
                if (TrackGainDb != null)
                {
                  gain_db = TrackGainDb.Value + leveling_offset;
                  if (TrackPeakDb != null) peak_db = TrackPeakDb.Value;
                }
                else if (AlbumGainDb != null)
                {
                  gain_db = AlbumGainDb.Value + leveling_offset;
                  if (AlbumPeakDb != null) peak_db = AlbumPeakDb.Value;
                }
                else
                {
                    gain_db = default_leveling;
                    peak_db = 0.0;
                }
                break;

              case VolumeLeveling.Off:
                break;

              default:
                // Any enum value outside the three handled ones throws an ArgumentException with
                // no message.
                throw new System.ArgumentException();
            }

            // The content id wins over the library id. When neither is set, the empty id is used.
            var source = Zalsabex.Broker.Api.Utils.GetMediaSource(ContentSooid ?? LibrarySooid ?? Sooid.Empty);
            // DSP is on only for non-DTS media with crossfade or leveling on. For example, DTS
            // with Album leveling gives false, while non-DTS with xfade and Off gives true. Gain
            // and peak are still computed for DTS.
            return new PlayParameters(
              this,
              BaseMs == -1 ? 0 : BaseMs,
              NoiseStartMs,
              NoiseEndMs,
              LengthMs,
              gain_db,
              peak_db,
              source,
              IsDts,
              enable_dsp: !IsDts && (xfade || (leveling != VolumeLeveling.Off)),
              bitrate: BitRate,
              mqa_sample_rate: MQASampleRate);
          }
      }

      /// <summary>
      /// Immutable. Changes are made through Override, which returns a new instance.
      /// </summary>
      public class PlayParameters
      {
        /// <summary>
        /// Only the reference is readonly. The AudioPlaybackInfo it points to has settable
        /// properties that can still change.
        /// </summary>
        public readonly AudioPlaybackInfo Info;
        public readonly int BaseMs;
        public readonly int NoiseStartMs;
        public readonly int NoiseEndMs;
        public readonly int LengthMs;
        public readonly double? PeakDb;
        public readonly double GainDb;
        public readonly bool IsDts;
        public readonly bool DisableCrossfade;
        public readonly bool StartPaused;
        /// <summary>
        /// -1 is the constructor default for InitialSeekMs.
        /// </summary>
        public readonly int InitialSeekMs;
        public readonly bool EnableDsp;
        public readonly int? BitRate;
        public readonly MediaSource ContentSource;
        public readonly int? MQASampleRate;

        /// <summary>
        /// Copies every argument as given, with no range checks, so -1 values from
        /// AudioPlaybackInfo pass through.
        /// </summary>
        public PlayParameters(
            AudioPlaybackInfo info,
            int basems,
            int noisestartms,
            int noiseendms,
            int lengthms,
            double gain_db,
            double? peak_db,
            MediaSource content_source,
            bool is_dts = false,
            bool disable_crossfade = false,
            bool start_paused = false,
            int initial_seek_ms = -1,
            bool enable_dsp = false,
            int? bitrate = null,
            int? mqa_sample_rate = null)
        {
          Info = info;
          BaseMs = basems;
          NoiseStartMs = noisestartms;
          NoiseEndMs = noiseendms;
          LengthMs = lengthms;
          GainDb = gain_db;
          PeakDb = peak_db;
          IsDts = is_dts;
          DisableCrossfade = disable_crossfade;
          StartPaused = start_paused;
          InitialSeekMs = initial_seek_ms;
          EnableDsp = enable_dsp;
          BitRate = bitrate;
          ContentSource = content_source;
          MQASampleRate = mqa_sample_rate;
        }

        /// <summary>
        /// A null argument keeps the current value. Gain, peak, source, IsDts and EnableDsp always
        /// carry over and cannot be changed here.
        /// </summary>
        public PlayParameters Override(int? basems = null,
            int? noisestartms = null,
            int? noiseendms = null,
            int? lengthms = null,
            bool? disable_crossfade = null,
            bool? start_paused = null,
            int? initial_seek_ms = null,
            int? bitrate = null,
            int? mqa_sample_rate = null)
        {
          // Override(initial_seek_ms: 5000) returns a new instance in which only InitialSeekMs
          // differs. A nullable BitRate or MQASampleRate that is already set cannot go back to
          // null this way, since null means keep.
          return new PlayParameters(
            this.Info,
            basems != null ? basems.Value : this.BaseMs,
            noisestartms != null ? noisestartms.Value : this.NoiseStartMs,
            noiseendms != null ? noiseendms.Value : this.NoiseEndMs,
            lengthms != null ? lengthms.Value : this.LengthMs,
            this.GainDb,
            this.PeakDb,
            this.ContentSource,
            this.IsDts,
            disable_crossfade != null ? disable_crossfade.Value : this.DisableCrossfade,
            start_paused != null ? start_paused.Value : this.StartPaused,
            initial_seek_ms != null ? initial_seek_ms.Value : this.InitialSeekMs,
            this.EnableDsp,
            bitrate != null ? bitrate : this.BitRate,
            mqa_sample_rate != null ? mqa_sample_rate : this.MQASampleRate);
        }
    }



}
