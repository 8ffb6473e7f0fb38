/*
 * Represents one recorded play of a track for a broker and profile, exposed through the
 * HistoryPlay interface. Most fields are fixed at construction; only the track and the seconds
 * played can change, through UpdateTrack and UpdateSeconds. Each of those calls WriteBarrier
 * before writing and then raises Changed with the play as its argument. Copies made for the
 * SharedObject base are member-wise clones, so a copy refers to the same track object as the
 * original.
 */
using Eldelin.Broker.Api;
using Eldelin.Broker.Metadata;
using Eldelin.Broker.Modules;
using Eldelin.Concurrency;
using System;

namespace Eldelin.Broker.Music
{
    public class LibraryPlay : SharedObject<LibraryPlay, MediaThread>, HistoryPlay
    {
        readonly DateTime _time;
        int _secondsplayed;
        readonly long _playid;
        readonly Guid _brokerid;
        readonly Guid _profileid;
        /// <summary>
        /// Nullable flags: null means the source was not recorded, and the HistoryPlay interface
        /// reports null as false.
        /// </summary>
        readonly bool? _isfromswim;
        readonly bool? _isfrommix;
        TrackLite _track;

        public LibraryPlay(Guid brokerid, Guid profileid, long playid, TrackLite track, DateTime time, int secondsplayed, bool? isfromswim, bool? isfrommix)
        {
            _brokerid = brokerid;
            _playid = playid;
            _track = track;
            _time = time;
            _secondsplayed = secondsplayed;
            _profileid = profileid;
            _isfromswim = isfromswim;
            _isfrommix = isfrommix;
        }

        protected override LibraryPlay Copy()
        {
            return (LibraryPlay)MemberwiseClone();
        }

        public TrackBase TrackBase
        {
            // Wraps the current track in a new TrackLink on every read.
            get { return new TrackLink(_track); }
        }
            

        internal LibraryTrack LibraryTrack
        {
            get
            {
                // Null when the track is not a LibraryTrack, including when the track itself is
                // null.
                return _track as LibraryTrack;
            }
        }


        internal MetadataTrackLite MetadataTrack
        {
            get
            {
                // Null when the track is not a MetadataTrackLite.
                return _track as MetadataTrackLite;
            }
        }

        public Api.Broker Broker { get { return Core.Api;} }
        public long HistoryPlayId { get { return _playid; } }
        public Guid BrokerId { get { return _brokerid; } }
        public Guid ProfileId { get { return _profileid; } }

        public TrackLite Track { get { return _track; } }

        public int SecondsPlayed { get { return _secondsplayed; } }

        internal void UpdateTrack(TrackLite track)
        {
            WriteBarrier();
            Debug.WriteDebug("[history] updating libraryplay track from {0} to {1}", _track, track);
            _track = track;
            OnChanged();
        }
        
        internal void UpdateSeconds(int seconds)
        {
            WriteBarrier();
            _secondsplayed = seconds;
            OnChanged();
        }

        public DateTime Time { get { return _time; } }

        public bool? IsFromSwim
        {
            get { return _isfromswim;}
        }

        public bool? IsFromMix
        {
            get { return _isfrommix;}
        }

        /// <summary>
        /// The explicit interface members flatten the nullable flags, so null becomes false.
        /// </summary>
        bool HistoryPlay.IsFromSwim =>IsFromSwim.GetValueOrDefault();

        bool HistoryPlay.IsFromMix => IsFromMix.GetValueOrDefault();

        public override string ToString()
        {
            return string.Format("LibraryPlay[Time={0}, Track={1}]", Time, Track);
        }

        void OnChanged()
        {
            WriteBarrier();
            // Handlers receive the play typed as HistoryPlay.
            FireEvent(ChangedEvent, h => h((HistoryPlay)this));
        }

        public event Action<HistoryPlay> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// One static key for the Changed event, used on each instance with AddHandler,
        /// RemoveHandler and FireEvent.
        /// </summary>
        static Event<Action<HistoryPlay>> ChangedEvent = new Event<Action<HistoryPlay>>();
    }
}
