using System;
using System.Threading;
using Claunia.PropertyList;

namespace Zalsabex.Audio.AirPlay
{
    /// <summary>
    /// What a receiver learns of the music when it is not decoding it
    /// itself: the title, artist, album, artwork, how long it is, and where in
    /// it playback stands.
    ///
    /// A replace message carries the whole picture; an update carries only
    /// where playback stands.  The item identifier changes only when the music
    /// does, and the receiver reads that as the song changing.
    /// </summary>
    internal sealed class MediaRemoteNowPlaying
    {
        /// <summary>
        /// Calls can come from different threads, so every field is read and written under this
        /// lock.
        /// </summary>
        private readonly Lock _lock = new Lock();
        private string _title;
        private string _artist;
        private string _album;
        private byte[] _artwork;
        private int? _length;
        private double _seek;
        /// <summary>
        /// The moment _seek was measured, so the position while playing is _seek plus the time
        /// elapsed since _at.
        /// </summary>
        private DateTime _at;
        /// <summary>
        /// Null until a replace message is built, and cleared whenever the text changes, so that
        /// new text reads as a new track.
        /// </summary>
        private string _item;
        private bool _paused;

        /// <summary>Nothing known: the next stream is new music.</summary>
        public void Reset()
        {
            lock (_lock)
            {
                _title = null;
                _artist = null;
                _album = null;
                _artwork = null;
                _length = null;
                _item = null;
                _paused = false;
            }
        }

        /// <summary>Whether playback is paused.</summary>
        public bool IsPaused { get { lock (_lock) return _paused; } }

        /// <summary>
        /// Take the new text.  When anything changed, the length and item
        /// identifier are forgotten and the whole picture is sent again;
        /// otherwise null.
        /// </summary>
        public NSDictionary SetText(string title, string artist, string album)
        {
            lock (_lock)
            {
                // The comparison uses string equality, so identical text sent again never produces
                // a message.
                if (title == _title && artist == _artist && album == _album)
                {
                    return null;
                }
                _title = title;
                _artist = artist;
                _album = album;
                _length = null;
                _item = null;
                _paused = false;
                return Replace();
            }
        }

        /// <summary>
        /// Take the artwork: the JPEG as received, unprocessed.  Its pixel size
        /// is read from the header and shipped beside it.  Null when unchanged.
        /// </summary>
        public NSDictionary SetArtwork(byte[] jpeg)
        {
            lock (_lock)
            {
                // Artwork counts as unchanged when both are null or when their bytes are equal.
                if (jpeg == null ? _artwork == null : _artwork != null && jpeg.AsSpan().SequenceEqual(_artwork))
                {
                    return null;
                }
                // The array is kept without a copy, so the caller must not change it later.
                _artwork = jpeg;
                return Replace();
            }
        }

        /// <summary>
        /// Take where playback stands, and resume.  While playing the same length
        /// within two seconds of where playback should stand, the message is not
        /// worth sending.
        /// </summary>
        public NSDictionary SetPosition(int length, int seek, DateTime now)
        {
            lock (_lock)
            {
                // Worked example: after seek 10 at t, the expected position at t+5 s is 15, so a
                // reported seek from 13 to 17 sends nothing.
                var position = _seek + (now - _at).TotalSeconds;
                // A length that is still unset never matches, so the first position is always
                // sent.
                if (!_paused && _length.GetValueOrDefault() == length && _length.HasValue && Math.Abs(seek - position) <= 2)
                {
                    return null;
                }
                _length = length;
                _seek = seek;
                _at = now;
                _paused = false;
                // If no item has been announced yet, the whole picture is sent so that the
                // receiver gets an identifier.
                return _item == null ? Replace() : Update();
            }
        }

        /// <summary>Playback stopped: the receiver holds whatever it has.</summary>
        public NSDictionary Pause(DateTime now)
        {
            lock (_lock)
            {
                // Pausing before anything has been announced, or pausing twice, sends nothing.
                if (_item == null || _paused)
                {
                    return null;
                }
                if (_length.HasValue)
                {
                    // The playing time up to now is folded into _seek, so the receiver holds the
                    // correct position while the rate is 0.
                    _seek += (now - _at).TotalSeconds;
                    _at = now;
                }
                _paused = true;
                return Update();
            }
        }

        /// <summary>Every field the message carries, the item identifier included.</summary>
        private NSDictionary Replace()
        {
            // A stable identifier for the music now playing: the receiver reads a change of it as a
            // change of track.  Generated once per track rather than per message.
            _item ??= Guid.NewGuid().ToString();
            var info = new NSDictionary();
            info.Add("kMRMediaRemoteNowPlayingInfoContentItemIdentifier", _item);
            if (_title != null)
            {
                info.Add("kMRMediaRemoteNowPlayingInfoTitle", _title);
            }
            if (_artist != null)
            {
                info.Add("kMRMediaRemoteNowPlayingInfoArtist", _artist);
            }
            if (_album != null)
            {
                info.Add("kMRMediaRemoteNowPlayingInfoAlbum", _album);
            }
            if (_artwork != null)
            {
                info.Add("kMRMediaRemoteNowPlayingInfoArtworkData", new NSData(_artwork));
                if (JpegSize.TryRead(_artwork, out var width, out var height))
                {
                    info.Add("kMRMediaRemoteNowPlayingInfoArtworkDataWidth", (long)width);
                    info.Add("kMRMediaRemoteNowPlayingInfoArtworkDataHeight", (long)height);
                }
            }
            if (_length.HasValue)
            {
                AddPosition(info);
            }
            info.Add("kMRMediaRemoteNowPlayingInfoMediaType", "MRMediaRemoteMediaTypeMusic");
            return Command("replace", info);
        }

        /// <summary>Where playback stands, on a message that keeps everything else.</summary>
        private NSDictionary Update()
        {
            var info = new NSDictionary();
            if (_length.HasValue)
            {
                AddPosition(info);
            }
            else
            {
                // Without a length, the rate alone still tells the receiver whether playback is
                // paused or playing.
                info.Add("kMRMediaRemoteNowPlayingInfoPlaybackRate", Rate);
            }
            info.Add("kMRMediaRemoteNowPlayingInfoContentItemIdentifier", _item);
            return Command("update", info);
        }

        private double Rate => _paused ? 0 : 1;

        /// <summary>Where in the music playback stands, and how fast it ran when measured.</summary>
        private void AddPosition(NSDictionary info)
        {
            info.Add("kMRMediaRemoteNowPlayingInfoElapsedTime", _seek);
            info.Add("kMRMediaRemoteNowPlayingInfoDuration", (double)_length.GetValueOrDefault());
            info.Add("kMRMediaRemoteNowPlayingInfoPlaybackRate", Rate);
            // The timestamp is the moment the elapsed time was measured. The receiver projects the
            // position forward from it at the given rate.
            info.Add("kMRMediaRemoteNowPlayingInfoTimestamp", new NSDate(_at));
        }

        private static NSDictionary Command(string mergePolicy, NSDictionary info)
        {
            var command = new NSDictionary();
            command.Add("type", "npi-text");
            command.Add("mergePolicy", mergePolicy);
            command.Add("params", info);
            return command;
        }
    }
}
