/*
 * Pushes now-playing data (transport state, which buttons are enabled, three text lines, length
 * and artwork) to a native media-controls library, and routes that library's button presses back
 * into the app. PlatformNowPlaying picks the implementation when the type is first used. Under
 * Wine it keeps the no-op DummyPlatformNowPlaying; otherwise it creates WinPlatformNowPlaying.
 * WinPlatformNowPlaying needs Init before its other calls, because only Init sets the native
 * handle that every later native call passes. It caches what it last sent, so UpdateState reaches
 * native code only on a change, while UpdateNowPlaying always resends. UpdateImage loads artwork
 * on a worker task and drops any result that a newer request has replaced.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using Zalsabex.Broker.Api;
using Base;
using QuameRio;

namespace Eldelin.Client.Models
{
    // Platform-specific Now Playing interface, for controlling media transport outside the app (lock screen, taskbar, etc.)
    interface IPlatformNowPlaying
    {
        /// <summary>
        /// Takes a native handle and a callback. WinPlatformNowPlaying passes the handle to the
        /// native library and calls the callback with command strings from the external controls.
        /// </summary>
        void Init(IntPtr nativeHandle, PlatformNowPlayingButtonCallback cb_button);
        void UpdateState(Zone zone);
        void UpdateNowPlaying(string line1,
                              string line2,
                              string line3,
                              int length,
                              bool is_live);
        void UpdatePosition(int seekpos);
        /// <summary>
        /// In WinPlatformNowPlaying, width and height only decide whether artwork is loaded. A null
        /// spec or a non-positive size sends no image data.
        /// </summary>
        void UpdateImage(int width, int height, ImageSpec nowplaying_image = null);
        void Reset();
        bool IsSupported { get; }
    }

    // Dummy for platforms we don't have implemented a native implementation for
    class DummyPlatformNowPlaying : IPlatformNowPlaying
    {
        public void Init(IntPtr nativeHandle,
                         PlatformNowPlayingButtonCallback cb_button)
        {
        }

        public void UpdateState(Zone zone)
        {
        }

        public void UpdateNowPlaying(string line1,
                                     string line2,
                                     string line3,
                                     int length,
                                     bool is_live)
        {
        }

        public void UpdatePosition(int seekpos)
        {
        }

        public void UpdateImage(int width, int height, ImageSpec nowplaying_image = null)
        {
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Reports false, so callers can tell that external media controls are unavailable on this
        /// platform.
        /// </summary>
        public bool IsSupported { get { return false; } }
    }

    static class PlatformNowPlaying
    {
        /// <summary>
        /// The static constructor replaces this value before Instance is first read, so this
        /// initializer only matters for the type's default state.
        /// </summary>
        public static IPlatformNowPlaying Instance = new DummyPlatformNowPlaying();

        static PlatformNowPlaying()
        {
            // Under Wine the no-op implementation is kept and the choice is logged, so
            // WinPlatformNowPlaying is not constructed there.
            if (WineDetect.IsWine)
            {
                Log.WriteInfo("[nowplaying] Wine detected; SMTC now-playing disabled (using no-op Dummy)");
                Instance = new DummyPlatformNowPlaying();
            }
            else
            {
                // Constructing this calls no native function. The DllImport targets are bound when
                // first called, which is in Init, where a load failure is caught.
                Instance = new WinPlatformNowPlaying();
            }
        }
    }

    /// <summary>
    /// Skips the runtime's per-call security check on the native calls below, which run on every
    /// state or metadata change.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    class WinPlatformNowPlaying : IPlatformNowPlaying
    {
        [DllImport("zalsabex_mediacontrols")]
        static extern IntPtr zalsabex_mediacontrols_init(IntPtr nativeHandle, IntPtr buttonFunc);

        /// <summary>
        /// state and loopMode are marshalled as LPStr (ANSI) strings and the three display lines as
        /// LPWStr (UTF-16). The native signature must match this mix exactly.
        /// </summary>
        [DllImport("zalsabex_mediacontrols")]
        static extern void zalsabex_mediacontrols_update(IntPtr rmc,
                                                     bool enabled,
                                                     [MarshalAs(UnmanagedType.LPStr)] string state,
                                                     [MarshalAs(UnmanagedType.LPStr)] string loopMode,
                                                     bool shuffleEnabled,
                                                     bool playEnabled,
                                                     bool pauseEnabled,
                                                     bool prevEnabled,
                                                     bool nextEnabled,
                                                     bool isLive,
                                                     [MarshalAs(UnmanagedType.LPWStr)] string line1,
                                                     [MarshalAs(UnmanagedType.LPWStr)] string line2,
                                                     [MarshalAs(UnmanagedType.LPWStr)] string line3,
                                                     int length,
                                                     int position);

        /// <summary>
        /// data may be null, and dataLength is then 0. UpdateImage is the only caller.
        /// </summary>
        [DllImport("zalsabex_mediacontrols")]
        static extern void zalsabex_mediacontrols_update_image(IntPtr rmc, byte[] data, int dataLength);

        [DllImport("zalsabex_mediacontrols")]
        static extern void zalsabex_mediacontrols_reset(IntPtr rmc);

        /// <summary>
        /// Clear sets the same defaults as the field initializers: stopped, empty lines, length 0
        /// and no image spec.
        /// </summary>
        public WinPlatformNowPlaying()
        {
            Clear();
        }

        public void Init(IntPtr nativeHandle,
                         PlatformNowPlayingButtonCallback cb_button)
        {
            try
            {
                // The thread that calls Init is captured here, and ButtonCmd posts native button
                // presses back to it.
                _mainThread    = CallingThread.Current;
                _buttonCallback = cb_button;
                // The delegate must stay referenced in a field, because native code holds only the
                // raw function pointer. If it were collected, the native callback would call into
                // freed memory.
                _buttonFuncDelegate = ButtonCmd;
                // _rmc is assigned only here and is the handle that every other native call
                // passes.
                _rmc = zalsabex_mediacontrols_init(nativeHandle, Marshal.GetFunctionPointerForDelegate(_buttonFuncDelegate));
            }
            catch (Exception e)
            {
                _initFailed = true; // SMTC not available; IsSupported will return false
                Log.WriteWarning($"WinPlatformNowPlaying init failed: {e}");
            }
        }

        // Reset state without touching the native layer.
        void Clear()
        {
            // Clearing the spec means the next UpdateImage call is not skipped as a duplicate,
            // even if it passes the same spec.
            _currentImageSpec = null;
            _state            = ZoneState.stopped;
            _loopMode         = LoopMode.disabled;
            _shuffleEnabled   = false;
            _playEnabled      = false;
            _pauseEnabled     = false;
            _prevEnabled      = false;
            _nextEnabled      = false;
            _isLive           = false;
            _line1            = string.Empty;
            _line2            = string.Empty;
            _line3            = string.Empty;
            _length           = 0;
            _position         = 0;
        }

        /// <summary>
        /// The native library calls this with a command string. The string is forwarded unchanged
        /// with a null second argument, and the app callback runs on the thread captured in Init
        /// rather than on the caller's thread.
        /// </summary>
        void ButtonCmd(string cmd)
        {
            _mainThread.Post(() => _buttonCallback?.Invoke(cmd, null));
        }

        public void UpdateState(Zone zone)
        {
            // A null zone maps to stopped, loop disabled and every button off, which matches the
            // cleared state.
            ZoneState newState         = zone?.State        ?? ZoneState.stopped;
            LoopMode  newLoopMode      = zone?.Loop         ?? LoopMode.disabled;
            bool      newShuffleEnabled= zone?.Shuffle      ?? false;
            bool      newPlayEnabled   = zone?.IsPlayAllowed  ?? false;
            bool      newPauseEnabled  = zone?.IsPauseAllowed ?? false;
            bool      newPrevEnabled   = zone?.IsPreviousAllowed ?? false;
            bool      newNextEnabled   = zone?.IsNextAllowed     ?? false;

            // Native code is called only when at least one of these seven values differs from what
            // was last sent. Text lines and length are not compared, so they never trigger a
            // resend from here.
            if (newState          != _state          ||
                newLoopMode       != _loopMode        ||
                newShuffleEnabled != _shuffleEnabled  ||
                newPlayEnabled    != _playEnabled     ||
                newPauseEnabled   != _pauseEnabled    ||
                newPrevEnabled    != _prevEnabled     ||
                newNextEnabled    != _nextEnabled)
            {
                _state           = newState;
                _loopMode        = newLoopMode;
                _shuffleEnabled  = newShuffleEnabled;
                _playEnabled     = newPlayEnabled;
                _pauseEnabled    = newPauseEnabled;
                _prevEnabled     = newPrevEnabled;
                _nextEnabled     = newNextEnabled;
                UpdateSMTC();
            }
        }

        public void UpdateNowPlaying(string line1,
                                     string line2,
                                     string line3,
                                     int length,
                                     bool is_live)
        {
            _line1    = line1;
            _line2    = line2;
            _line3    = line3;
            _length   = length;
            _isLive   = is_live;
            // Unlike UpdateState, this always calls native code, even if nothing changed, and it
            // also resends the cached transport state.
            UpdateSMTC();
        }

        public void UpdatePosition(int seekpos)
        {
        }

        /// <summary>
        /// async void: callers cannot await it, and it returns to them at the first await. Failures
        /// while loading the image are logged rather than rethrown.
        /// </summary>
        public async void UpdateImage(int width, int height, ImageSpec nowplaying_image = null)
        {
            // Uses static object.Equals to drop repeated calls. Two nulls compare equal, so after
            // the first clear, further clears send nothing.
            if (Equals(_currentImageSpec, nowplaying_image))
            {
                return;
            }
            // The spec is recorded before the await so that a later call can supersede this one
            // while its image is still loading.
            _currentImageSpec = nowplaying_image;

            byte[] imageData = null;
            if (nowplaying_image != null && width > 0 && height > 0)
            {
                try
                {
                    // The stream is read on a worker task so image I/O does not block the calling
                    // thread.
                    byte[] data = await Task.Run(() =>
                    {
                        using var stream = nowplaying_image.GetImageStream();
                        return stream.ReadToEnd();
                    });

                    // If a newer image was requested while this one loaded, its data is dropped
                    // and nothing is sent.
                    if (!Equals(nowplaying_image, _currentImageSpec))
                    {
                        return;
                    }
                    imageData = data;
                }
                catch (Exception e)
                {
                    Log.WriteWarning($"WinPlatformNowPlaying UpdateImage failed: {e}");
                }
            }

            // Reached with null data when there is no spec, when the size is not positive, or when
            // loading threw. In those cases native code gets a null buffer of length 0.
            zalsabex_mediacontrols_update_image(_rmc, imageData, imageData?.Length ?? 0);
        }

        void UpdateSMTC()
        {
            // Controls are enabled only when the zone is not stopped or is live, and at least one
            // of the first two lines has text. Example: stopped and not live gives false; live
            // with line1 "News" and line2 empty gives true.
            bool enabled = (_isLive || _state != ZoneState.stopped) &&
                           !(string.IsNullOrEmpty(_line1) && string.IsNullOrEmpty(_line2));

            zalsabex_mediacontrols_update(_rmc,
                                      enabled,
                                      _state.ToString().ToLowerInvariant(),
                                      _loopMode.ToString().ToLowerInvariant(),
                                      _shuffleEnabled,
                                      _playEnabled,
                                      _pauseEnabled,
                                      _prevEnabled,
                                      _nextEnabled,
                                      _isLive,
                                      _line1,
                                      _line2,
                                      _line3,
                                      _length,
                                      _position);
        }

        public void Reset()
        {
            Log.WriteTrace("WinPlatformNowPlaying Reset");
            // The cached state is cleared first, so the next UpdateState or UpdateImage is not
            // skipped as unchanged. Then the native side is reset.
            Clear();
            zalsabex_mediacontrols_reset(_rmc);
        }

        /// <summary>
        /// True unless Init threw, which includes before Init has been called.
        /// </summary>
        public bool IsSupported { get { return !_initFailed; } }

        /// <summary>
        /// Declares the native button callback as cdecl. The native side must call the pointer with
        /// that convention.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void WinNowPlayingButtonFuncDelegate(string cmd);

        WinNowPlayingButtonFuncDelegate   _buttonFuncDelegate;
        Eldelin.CallingThread             _mainThread;
        IntPtr                            _rmc;
        bool                              _initFailed;
        PlatformNowPlayingButtonCallback  _buttonCallback;
        ImageSpec                         _currentImageSpec;
        /// <summary>
        /// These fields mirror what was last passed to the native update, and UpdateState compares
        /// against them.
        /// </summary>
        ZoneState                         _state            = ZoneState.stopped;
        LoopMode                          _loopMode         = LoopMode.disabled;
        bool                              _shuffleEnabled   = false;
        bool                              _playEnabled      = false;
        bool                              _pauseEnabled     = false;
        bool                              _prevEnabled      = false;
        bool                              _nextEnabled      = false;
        bool                              _isLive           = false;
        string                            _line1            = string.Empty;
        string                            _line2            = string.Empty;
        string                            _line3            = string.Empty;
        int                               _length           = 0;
        int                               _position         = 0;
    }
}
