/*
 * Wraps a track's local record, metadata and optional overlay, passing them with the settings to
 * the lite base class while keeping them for direct access, and offers an overlay-free copy
 * through BaseData.
 */
using CalriRio.PlatformTools;

namespace Eldelin.Broker.Music
{
    public class TrackData : TrackLiteData
    {
        MusicDb.LocalTrack _local;
        Msg.Metadata.Track _metadata;
        MusicDb.TrackOverlay _overlay;
        TrackData _basedata;
        LibrarySettings _settings;

        public TrackData BaseData
        {
            get
            {
                // Built on first read and then cached, reusing the same settings, local record and
                // metadata but a null overlay, so it shows the track without overlay changes.
                return _basedata != null ? _basedata : _basedata = new TrackData(_settings, _local, _metadata, null);
            }
        }

        public MusicDb.TrackOverlay Overlay
        {
            get
            {
                return _overlay;
            }
        }
        public MusicDb.LocalTrack Local
        {
            get
            {
                return _local;
            }
        }
        public Msg.Metadata.Track Metadata
        {
            get
            {
                return _metadata;
            }
        }
        public TrackData( LibrarySettings settings, MusicDb.LocalTrack local, Msg.Metadata.Track metadata, MusicDb.TrackOverlay overlay ) : base( settings, local, metadata, overlay )
        {
            _settings = settings;
            _local = local;
            _metadata = metadata;
            _overlay = overlay;
        }

        public string LocalLyrics
        {
            get
            {
                // Yields null when either the local record or its local metadata is missing;
                // LocalLRC follows the same rule.
                return _local?.LocalMetadata?.Lyrics;
            }
        }
        public string LocalLRC
        {
            get { return _local?.LocalMetadata?.LRC; }
        }
        }
    }
