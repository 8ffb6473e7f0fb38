/*
 * Mirrors one zone's playback onto the macOS Now Playing widget and routes the system media keys
 * back to the caller through MediaPlayer's shared command and info centers. Init runs once and, on
 * macOS 10.13 or later, enables the remote commands and creates the single info object. The update
 * methods then store track text, length, position, artwork and zone state in fields. After each
 * update, UpdateConnection attaches or detaches the command handlers, UpdateNowPlayingInfo
 * republishes every field, and UpdatePlaybackState maps the stored state onto the widget. A
 * separate essentials mode, flagged by _drop, lets an EssentialsTransport decide which track
 * commands are allowed.
 */
using System;
using System.Threading.Tasks;
using AppKit;
using QuameRio;
using Foundation;
using CoreGraphics;
using MediaPlayer;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;

namespace Zalsabex.Client.Models {

internal class MacPlatformNowPlaying : IPlatformNowPlaying {
    private static readonly Logger Log = new Logger( "platformnowplaying/mac" );
    /// <summary>
    /// Starts as Stopped, so the widget stays detached until a zone or track arrives; it can
    /// briefly hold -1 when leaving essentials mode.
    /// </summary>
    private ZoneState _state = ZoneState.Stopped;
    /// <summary>
    /// Receives a command word and an optional seek position, and returns whether a zone acted on
    /// it; handlers turn false into CommandFailed.
    /// </summary>
    private PlatformNowPlayingButtonCallback _cb_button;
    /// <summary>
    /// Set only by Init on macOS 10.13 or later; while false, every update path returns at once.
    /// </summary>
    private bool _widget_supported;
    private bool _is_live;
    private int _length;
    private string _line1;
    private string _line2;
    private string _line3;
    private NSImage _nsimage;
    /// <summary>
    /// The last artwork spec requested, compared with Equals to skip repeats and to drop image
    /// loads that finish after a newer request.
    /// </summary>
    private ImageSpec _current_nowplaying_image;
    private MPMediaItemArtwork _mediaitemartwork;
    private MPNowPlayingInfo _info;
    /// <summary>
    /// Tokens returned by AddTarget: a non-null token means that handler is registered, and
    /// Disconnect needs the token to remove it.
    /// </summary>
    private NSObject _togglePlayPauseCommandTarget;
    private NSObject _previousTrackCommandTarget;
    private NSObject _nextTrackCommandTarget;
    private NSObject _playCommandTarget;
    private NSObject _pauseCommandTarget;
    private NSObject _changePlaybackPositionCommandTarget;
    /// <summary>
    /// When and at what elapsed time the position was last published, used to predict where
    /// playback should be now.
    /// </summary>
    private DateTime? _last_seekpos_time;
    private double _last_seekpos;
    /// <summary>
    /// True while an EssentialsTransport controls which track commands are enabled and scrubbing is
    /// turned off.
    /// </summary>
    private bool _drop;

    public void Init( nint nativeHandle, PlatformNowPlayingButtonCallback cb_button )
    {
        // On older systems this returns with _widget_supported false and _info null, so the whole
        // class does nothing.
        if ( !OSXUtils.OSInfo.VersionAtLeast( 10, 13, 0 ) ) {
            return;
        }

        PT.Start( "init_platform_nowplaying()" );

        _cb_button = cb_button;
        _widget_supported = true;

        MPRemoteCommandCenter rcc = MPRemoteCommandCenter.Shared;

        // Seek and skip commands are turned off, so the widget offers only track navigation,
        // play/pause and position scrubbing.
        rcc.SeekBackwardCommand.Enabled = false;
        rcc.SeekForwardCommand.Enabled = false;
        rcc.SkipBackwardCommand.Enabled = false;
        rcc.SkipForwardCommand.Enabled = false;

        rcc.NextTrackCommand.Enabled = true;
        rcc.PreviousTrackCommand.Enabled = true;
        rcc.TogglePlayPauseCommand.Enabled = true;
        rcc.PlayCommand.Enabled = true;
        rcc.PauseCommand.Enabled = true;
        rcc.ChangePlaybackPositionCommand.Enabled = true;

        PT.Restart( "new MPNowPlayingInfo" );
        // One info object is reused and rewritten for every publish.
        _info = new MPNowPlayingInfo();

        PT.End();
    }

    /// <summary>
    /// Reports true whatever the OS version; Init decides whether anything actually happens.
    /// </summary>
    public bool IsSupported => true;

    public void Reset()
    {
        if ( !_widget_supported ) {
            return;
        }

        // Leaving essentials mode turns back on the commands that UpdateEssentialsState may have
        // disabled.
        if ( _drop ) {
            _drop = false;

            MPRemoteCommandCenter rcc = MPRemoteCommandCenter.Shared;
            rcc.NextTrackCommand.Enabled = true;
            rcc.PreviousTrackCommand.Enabled = true;
            rcc.ChangePlaybackPositionCommand.Enabled = true;
        }

        // With state Stopped and _is_live false, the two calls below detach every handler and
        // report Stopped.
        _line1 = _line2 = _line3 = null;
        _length = 0;
        _is_live = false;
        _last_seekpos = 0;
        _last_seekpos_time = null;
        _current_nowplaying_image = null;
        _mediaitemartwork = null;
        _nsimage = null;
        _state = ZoneState.Stopped;

        UpdateConnection();
        UpdatePlaybackState();

        MPNowPlayingInfoCenter.DefaultCenter.NowPlaying = null;
    }

    /// <summary>
    /// In essentials mode the transport's flags choose next and previous, and scrubbing is off. The
    /// state is only ever Playing or Paused, so the handlers stay attached, and unlike UpdateState
    /// this runs even when nothing changed.
    /// </summary>
    public void UpdateEssentialsState( EssentialsTransport drop )
    {
        if ( !_widget_supported ) {
            return;
        }

        MPRemoteCommandCenter rcc = MPRemoteCommandCenter.Shared;
        rcc.NextTrackCommand.Enabled = drop.NextAllowed;
        rcc.PreviousTrackCommand.Enabled = drop.PreviousAllowed;
        rcc.ChangePlaybackPositionCommand.Enabled = false;

        _drop = true;

        _state = drop.Playing ? ZoneState.Playing : ZoneState.Paused;

        UpdateConnection();
        UpdatePlaybackState();
    }

    public void UpdateState( Zone zone )
    {
        if ( !_widget_supported ) {
            return;
        }

        if ( _drop ) {
            _drop = false;

            MPRemoteCommandCenter rcc = MPRemoteCommandCenter.Shared;
            rcc.NextTrackCommand.Enabled = true;
            rcc.PreviousTrackCommand.Enabled = true;
            rcc.ChangePlaybackPositionCommand.Enabled = true;

            // Also invalidate last _state (but don't set to Disconnected).
            // This prevents dropping through to return.
            _state = (ZoneState) (-1);
        }

        // A missing zone counts as Disconnected, which goes through the non-Stopped branches
        // below.
        var state = zone?.State ?? ZoneState.Disconnected;

        if ( state == _state )
            return;

        _state = state;

        // Pause and stop force a position publish even within tolerance. For example, a paused
        // zone with no position passes -1.5, which becomes -2.25 after the shift and is clamped to
        // 0; a playing zone gets its position only from UpdatePosition.
        if ( _state == ZoneState.Paused ) {
            var pos = zone?.SeekPosition;

            UpdatePositionInternal( pos ?? -1.5, true );
        }
        else if ( _state == ZoneState.Stopped ) {
            var pos = zone?.SeekPosition;

            UpdatePositionInternal( pos ?? 0, true );
        }

        UpdateConnection();
        UpdatePlaybackState();
    }

    private void UpdatePlaybackState()
    {
        // Paused, and Stopped on a live stream, both show as Paused, which keeps the widget
        // actionable because the handlers reject Stopped. A non-live Stopped shows as Stopped, and
        // every other state as Playing.
        MPNowPlayingInfoCenter.DefaultCenter.PlaybackState =
            _state == ZoneState.Paused || ( _state == ZoneState.Stopped && _is_live )
            ? MPNowPlayingPlaybackState.Paused
            : (
                _state == ZoneState.Stopped
                ? MPNowPlayingPlaybackState.Stopped
                : MPNowPlayingPlaybackState.Playing
            );
    }

    private void UpdateConnection()
    {
        // Handlers stay attached in exactly the cases where UpdatePlaybackState does not report
        // Stopped.
        if ( _state == ZoneState.Stopped && !_is_live ) {
            Disconnect();
        }
        else {
            Connect();
        }
    }

    private void Connect()
    {
        Log.WriteTrace( "MPNowPlayingInfoCenter: Connect" );

        MPRemoteCommandCenter rcc = MPRemoteCommandCenter.Shared;

        // The ??= makes Connect repeatable: each command gets at most one target however often
        // this runs.
        _togglePlayPauseCommandTarget ??=
            rcc.TogglePlayPauseCommand.AddTarget( handle_macos_media_keys_toggle_play_pause );

        _previousTrackCommandTarget ??=
            rcc.PreviousTrackCommand.AddTarget( handle_macos_media_keys_previous );

        _nextTrackCommandTarget ??=
            rcc.NextTrackCommand.AddTarget( handle_macos_media_keys_next );

        _changePlaybackPositionCommandTarget ??=
            rcc.ChangePlaybackPositionCommand.AddTarget( handle_macos_media_keys_change_playback_position );

        _playCommandTarget ??=
            rcc.PlayCommand.AddTarget( handle_macos_media_keys_play );

        _pauseCommandTarget ??=
            rcc.PauseCommand.AddTarget( handle_macos_media_keys_pause );
    }

    /// <summary>
    /// Shared wrapper for the button handlers. It refuses while the info center shows Stopped,
    /// otherwise runs the action, and reports Success or CommandFailed from its result.
    /// </summary>
    private MPRemoteCommandHandlerStatus HandleMPRemoteCommandEventWithNameAndAction(
        MPRemoteCommandEvent ev, string name, Func<bool> action )
    {
        Log.WriteTrace( $"MPNowPlayingInfoCenter: {name}" );

        if ( MPNowPlayingInfoCenter.DefaultCenter.PlaybackState == MPNowPlayingPlaybackState.Stopped ) {
            Log.WriteTrace( $"MPNowPlayingInfoCenter: {name}: failed. There is no actionable now playing item." );
            return MPRemoteCommandHandlerStatus.NoActionableNowPlayingItem;
        }

        if ( action() ) {

            Log.WriteTrace( $"MPNowPlayingInfoCenter: {name}: success" );
            return MPRemoteCommandHandlerStatus.Success;
        }

        Log.WriteTrace( $"MPNowPlayingInfoCenter: {name}: failed. There is no zone." );
        return MPRemoteCommandHandlerStatus.CommandFailed;
    }

    /// <summary>
    /// Each simple handler sends a fixed command word with a null position through the wrapper.
    /// </summary>
    private MPRemoteCommandHandlerStatus handle_macos_media_keys_pause( MPRemoteCommandEvent ev )
    {
        return HandleMPRemoteCommandEventWithNameAndAction( ev, "Pause", () => {
            return _cb_button( "pause", null );
        } );
    }

    private MPRemoteCommandHandlerStatus handle_macos_media_keys_play( MPRemoteCommandEvent ev )
    {
        return HandleMPRemoteCommandEventWithNameAndAction( ev, "Play", () => {
            return _cb_button( "play", null );
        } );
    }

    private MPRemoteCommandHandlerStatus handle_macos_media_keys_toggle_play_pause( MPRemoteCommandEvent ev )
    {
        return HandleMPRemoteCommandEventWithNameAndAction( ev, "Toggle Play/Pause", () => {
            return _cb_button( "playpause", null );
        } );
    }

    private MPRemoteCommandHandlerStatus handle_macos_media_keys_previous( MPRemoteCommandEvent ev )
    {
        return HandleMPRemoteCommandEventWithNameAndAction( ev, "Previous", () => {
            return _cb_button( "previous", null );
        } );
    }

    private MPRemoteCommandHandlerStatus handle_macos_media_keys_next( MPRemoteCommandEvent ev )
    {
        return HandleMPRemoteCommandEventWithNameAndAction( ev, "Next", () => {
            return _cb_button( "next", null );
        } );
    }

    private MPRemoteCommandHandlerStatus handle_macos_media_keys_change_playback_position( MPRemoteCommandEvent ev )
    {
        var name = "Change Playback Position";

        Log.WriteTrace( $"MPNowPlayingInfoCenter: {name}" );

        if ( MPNowPlayingInfoCenter.DefaultCenter.PlaybackState == MPNowPlayingPlaybackState.Stopped ) {
            return MPRemoteCommandHandlerStatus.NoActionableNowPlayingItem;
        }

        var cpbe = ( MPChangePlaybackPositionCommandEvent ) ev;

        if ( cpbe is null ) {
            Log.WriteTrace( $"MPNowPlayingInfoCenter: {name}: failed. Couldn't get playback position." );
            return MPRemoteCommandHandlerStatus.CommandFailed;
        }

        // PositionTime is a double number of seconds, and the cast truncates it, e.g. 83.9 becomes
        // 83, before it is passed as the seek position.
        var positionTime = ( int ) cpbe.PositionTime;

        if ( _cb_button( "seek", positionTime ) ) {

            Log.WriteTrace( $"MPNowPlayingInfoCenter: {name}: success. Changed playback position to: {positionTime}." );
            return MPRemoteCommandHandlerStatus.Success;
        }

        Log.WriteTrace( $"MPNowPlayingInfoCenter: {name}: failed. There is no zone." );
        return MPRemoteCommandHandlerStatus.CommandFailed;
    }

    /// <summary>
    /// Each registered target is removed and its token cleared, so a later Connect adds it again,
    /// and a second Disconnect does nothing.
    /// </summary>
    private void Disconnect()
    {
        Log.WriteTrace( "MPNowPlayingInfoCenter: Disconnect" );

        MPRemoteCommandCenter rcc = MPRemoteCommandCenter.Shared;

        if ( _togglePlayPauseCommandTarget is not null ) {
            rcc.TogglePlayPauseCommand.RemoveTarget( _togglePlayPauseCommandTarget );
            _togglePlayPauseCommandTarget = null;
        }

        if ( _previousTrackCommandTarget is not null ) {
            rcc.PreviousTrackCommand.RemoveTarget( _previousTrackCommandTarget );
            _previousTrackCommandTarget = null;
        }

        if ( _nextTrackCommandTarget is not null ) {
            rcc.NextTrackCommand.RemoveTarget( _nextTrackCommandTarget );
            _nextTrackCommandTarget = null;
        }

        if ( _changePlaybackPositionCommandTarget is not null ) {
            rcc.ChangePlaybackPositionCommand.RemoveTarget( _changePlaybackPositionCommandTarget );
            _changePlaybackPositionCommandTarget = null;
        }

        if ( _playCommandTarget is not null ) {
            rcc.PlayCommand.RemoveTarget( _playCommandTarget );
            _playCommandTarget = null;
        }

        if ( _pauseCommandTarget is not null ) {
            rcc.PauseCommand.RemoveTarget( _pauseCommandTarget );
            _pauseCommandTarget = null;
        }
    }

    public void UpdateNowPlaying( string line1, string line2, string line3, int nowplaying_length, bool nowplaying_is_live )
    {
        if ( !_widget_supported ) {
            return;
        }

        // Returns early when nothing changed, so repeated identical reports publish nothing.
        if ( _line1 == line1 && _line2 == line2 && _line3 == line3 && _length == nowplaying_length && _is_live == nowplaying_is_live )
            return;

        // New text means a new track, so the elapsed time restarts at 0; a change only in length
        // or live flag keeps the position.
        if ( _line1 != line1 || _line2 != line2 || _line3 != line3 ) {
            _last_seekpos = 0;
        }

        _line1 = line1;
        _line2 = line2;
        _line3 = line3;
        _length = nowplaying_length;
        _is_live = nowplaying_is_live;

        // The connection is settled before publishing, and the playback state is set after the
        // info it describes.
        UpdateConnection();
        UpdateNowPlayingInfo();
        UpdatePlaybackState();
    }

    public void UpdatePosition( int nowplaying_seekpos )
    {
        UpdatePositionInternal( nowplaying_seekpos, false );
    }

    /// <summary>
    /// Publishes a position only when it differs from what the widget would have reached by itself
    /// since the last publish, unless force_update is set.
    /// </summary>
    public void UpdatePositionInternal( double nowplaying_seekpos, bool force_update )
    {
        if ( !_widget_supported ) {
            return;
        }

        // Mac calls depicts the timing base as "now" and adjusts from there.
        // As a convenience, queue client uses 'time remaining', while we need
        // 'time elapsed'. We need to infer the time used in the remaining to elapse
        // conversion by mapping it into (and out of) absolute time. Most Zalsabex servers will
        // be using a single clock stack (on the same machine as Zalsabex Core) but by remapping
        // into absolute time we can compensate for variations in the observed base time.
        // This means the possibility, though perhaps moderately unlikely, of both clocks being used.
        DateTime seekpos_time = DateTime.UtcNow;

        bool show_update = true;

        // Deal with out-of-order delivery of reports to avoid jumping backwards
        // twice upon client donation. Ideally this would be moved to transport and
        // the seekpos time become part of the updated seekpos.
        nowplaying_seekpos -= 0.75;

        // NB: 0.75 may exceed nowplaying_seekpos, be safe
        if ( nowplaying_seekpos < 0 ) {
            nowplaying_seekpos = 0;
        }

        // Example: 9.25 published at time T, then a report of 12 arrives at T+2s and becomes
        // 11.25. The prediction 9.25+2 gives a delta of 0, so nothing is published; a report of 14
        // gives a delta of 2 and is published. The first report always publishes, since no time is
        // stored yet.
        if ( _last_seekpos_time.HasValue ) {

            double seekpos_delta_t_seconds = ( seekpos_time - _last_seekpos_time.Value ).TotalSeconds;

            double delta = Math.Abs( _last_seekpos + seekpos_delta_t_seconds - nowplaying_seekpos );

            show_update = delta > 0.2;
        }

        if ( show_update || force_update ) {

            _last_seekpos_time = seekpos_time;
            _last_seekpos = nowplaying_seekpos;

            UpdateNowPlayingInfo();
        }
    }

    /// <summary>
    /// Because this method is async void, callers cannot await it; every failure after the first
    /// await is caught below.
    /// </summary>
    public async void UpdateImage( int width, int height, ImageSpec nowplaying_image = null )
    {
        if ( !_widget_supported ) {
            return;
        }

        // object.Equals handles nulls, so two null specs in a row also return here.
        if ( Equals( nowplaying_image, _current_nowplaying_image ) )
            return;

        _current_nowplaying_image = nowplaying_image;

        // A null image or a non-positive size clears the artwork, but the spec is still recorded,
        // so the same call again is ignored.
        if ( nowplaying_image is null || width < 1 || height < 1 ) {
            _mediaitemartwork = null;
            UpdateNowPlayingInfo();
            return;
        }

        try {
            // The image is decoded on a thread pool thread, and its stream is disposed once
            // NSImage has read it.
            NSImage nsimage = await Task.Run( () => {
                using ( var data = nowplaying_image.GetImageStream( null ) ) {
                    return NSImage.FromStream( data );
                }
            } );

            // Another UpdateImage call may have replaced the current spec while this one was
            // waiting; the stale image is then discarded.
            if ( !Equals( nowplaying_image, _current_nowplaying_image ) ) {
                return;
            }

            _nsimage = nsimage; // Keep NSImage alive
            // The artwork callback returns the same stored image for any size the system asks for.
            _mediaitemartwork = new MPMediaItemArtwork( new CGSize( width, height ), delegate { return _nsimage; } );
            UpdateNowPlayingInfo();
        }
        catch ( Exception e ) {
            // After a failure the spec stays recorded, so the same spec is not retried and any
            // previous artwork stays in _mediaitemartwork.
            Log.WriteWarning( $"Update macOS 'Now Playing' widget image failed: {e.Message}" );
        }
    }

    private void UpdateNowPlayingInfo()
    {
        // _info is null when Init did not run on a supported system.
        if ( _info is null )
            return;

        // Every field is rewritten on each call, so the published info always matches the stored
        // fields as a whole.
        _info.MediaType = MPNowPlayingInfoMediaType.Audio;
        _info.PlaybackRate = 1;
        _info.Title = _line1;
        _info.Artist = _line2;
        _info.AlbumTitle = _line3;
        _info.Artwork = _mediaitemartwork;
        _info.PlaybackDuration = _length;
        _info.IsLiveStream = _is_live;
        // The elapsed time published is the shifted and clamped value stored by
        // UpdatePositionInternal.
        _info.ElapsedPlaybackTime = _last_seekpos;

        MPNowPlayingInfoCenter.DefaultCenter.NowPlaying = _info;
    }
};

} // namespace Zalsabex.Client.Models
