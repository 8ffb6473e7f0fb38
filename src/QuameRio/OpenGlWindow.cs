/*
 * Adapts a WinForms-hosted GlWindow to the engine's window interface. The constructor picks DPI
 * awareness, creates the GlWindow and subscribes to its events, and Init then adds global
 * media-key hotkeys. Native input is converted from device pixels to logical units by dividing by
 * ScaleFactor and raised again through this class's own events, while outgoing geometry for text
 * inputs, text areas and web views is multiplied back up by _ScaleUp. Frame pacing pairs
 * ReadyForFrame, which spins or waits for the monitor's vertical blank using DWM timing and a DXGI
 * output refreshed when the window changes monitor, with GetFrameTimestamp. Window-state calls
 * consult HiddenWindow and the _loaded flag set on the form's Load event.
 */
#pragma warning disable CA1401, SYSLIB1054, CA1422

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Base;
using QuameRio.WebView;
using Zalsabex;


namespace QuameRio
{
    public class OpenGlWindow : Window, IWin32Window, IWebViewSurfaceFactory, INativeTextAreaWindow
    {
        /// <summary>
        /// Flags for MonitorFromWindow; only MONITOR_DEFAULTTONEAREST is passed here, so a window
        /// lying off every monitor still maps to the closest one instead of to null.
        /// </summary>
        private const uint MONITOR_DEFAULTTONULL = 0u;
        private const uint MONITOR_DEFAULTTOPRIMARY = 1u;
        private const uint MONITOR_DEFAULTTONEAREST = 2u;

        // Hidden-window location: far off-screen so no monitor's visible area
        // intersects it.
        private static readonly System.Drawing.Point HiddenLocation = new(-32000, -32000);

        /// <summary>
        /// _win is the native form that nearly every call is forwarded to, and it is also the lock
        /// object for the second-context calls; hook holds the global hotkey registrations made in
        /// Init.
        /// </summary>
        GlWindow _win;
        KeyboardHook hook;
        /// <summary>
        /// _minimized remembers the last observed minimized state so the SizeChanged handler raises
        /// VisibleChanged only on a transition; _loaded turns true in ev_load and decides whether
        /// FullScreen and Maximize act now or wait for load.
        /// </summary>
        bool _minimized;
        bool _loaded;
        /// <summary>
        /// Message buffer shared by every UnmanagedDoEvents call; being static, it is one buffer
        /// for all instances and all callers.
        /// </summary>
        private static MSG msg;

        /// <summary>
        /// MonitorFromWindow from the Windows API. Return the monitor handle that's being shown to the window.
        /// </summary>
        /// <param name="hwnd">The handle to the window. Required.</param>
        /// <param name="dwFlags">See MONITOR_DEFAULTTONEAREST, etc... Required.</param>
        [DllImport("User32")]
        public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

        /// <summary>
        /// Maps a monitor handle to a DXGI output handle; UpdateDxgiOutput keeps the result in
        /// _dxgiOutput, which is later handed to zalsabex_dxgi_wait_for_vblank.
        /// </summary>
        [DllImport("zalsabex_dxgi", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr zalsabex_dxgi_output_for_monitor(IntPtr monitor);

        /// <summary>
        /// ReadyForFrame ignores the int result and only relies on when the call returns.
        /// </summary>
        [DllImport("zalsabex_dxgi", CallingConvention = CallingConvention.Cdecl)]
        public static extern int zalsabex_dxgi_wait_for_vblank(IntPtr dxgiOutput);

        /// <summary>
        /// Retrieves the current value of the performance counter, which is a high resolution (<1us) time stamp that can be used for time-interval measurements.
        /// </summary>
        /// <param name="qpc">The number of counts</param>
        [DllImport("Kernel32")]
        private static extern bool QueryPerformanceCounter(out long qpc);

        /// <summary>
        /// Retrieves the frequencey of the performance counter, which is a high resolution (<1us) time stamp that can be used for time-interval measurements.
        /// </summary>
        /// <param name="freq">The count frequency</param>
        [DllImport("Kernel32")]
        private static extern bool QueryPerformanceFrequency(out long freq);

        // Used to capture the "special" keys that originally have a null char value:
        [DllImport("user32.dll")]
        public static extern int ToUnicode(uint virtualKeyCode, uint scanCode, byte[] keyboardState, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder receivingBuffer, int bufferSize, uint flags);

        /// <summary>
        /// ShowWindow under a private alias; ShowHidden calls it with SW_SHOWNOACTIVATE so the
        /// window becomes visible without taking focus.
        /// </summary>
        [DllImport("user32", EntryPoint = "ShowWindow")]
        private static extern bool _ShowWindowNoActivate(IntPtr hWnd, int nCmdShow);

        private const int SW_SHOWNOACTIVATE = 4;

        /// <summary>
        /// Passed to PeekMessage so each examined message leaves the queue; without it the drain
        /// loop in UnmanagedDoEvents would see the same message forever.
        /// </summary>
        private const uint PM_REMOVE = 1;

        /// <summary>
        /// Fallback DPI opt-in used by the constructor when the per-monitor V2 request fails; the
        /// process-wide awareness decides how ScaleFactor later measures DPI.
        /// </summary>
        [DllImport("User32")]
        private static extern bool SetProcessDPIAware();

        [DllImport("User32")]
        private static extern bool SetProcessDpiAwarenessContext(ProcessDpiAwarenessContext ctx);

        /// <summary>
        /// PeekMessage, TranslateMessage and DispatchMessage form the manual pump in
        /// UnmanagedDoEvents; hWnd is passed as 0 there, which asks for messages of any window
        /// owned by the calling thread.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [DllImport("User32")]
        static extern bool PeekMessage(ref MSG msg, uint hWnd, uint wMsgFilterMin, uint wMsgFilterMax, uint wRemoveMsg);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("User32")]
        static extern bool TranslateMessage(ref MSG msg);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("User32")]
        static extern bool DispatchMessage(ref MSG msg);

        [SuppressUnmanagedCodeSecurity]
        [DllImport("User32")]
        static extern uint PostMessage(uint hWnd, uint Msg, uint wParam, uint lParam);

        [DllImport("gdi32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern int BitBlt(int hDestDC, int x, int y, int nWidth, int nHeight, int hSrcDC, int xSrc, int ySrc, int dwRop);
        /// <summary>
        /// GetDC, ReleaseDC and GetDeviceCaps serve ScaleFactor's screen-DPI fallback when
        /// per-monitor V2 awareness is off; handles are marshaled as int.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern int GetDC(int hwnd);
        [DllImport("user32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern int ReleaseDC(int hwnd, int hdc);
        [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true, ExactSpelling = true)]
        private static extern int GetDeviceCaps(int hDC, int nIndex);

        /// <summary>
        /// True only when the constructor's SetProcessDpiAwarenessContext call returned true;
        /// ScaleFactor uses it to choose between per-window DPI and screen DPI.
        /// </summary>
        public bool PerMonitorDpiAwareV2 { get; }

        /// <summary>
        /// Per-window DPI; ScaleFactor divides it by 96, so 96 maps to a scale of 1.0.
        /// </summary>
        [DllImport("User32")]
        private static extern uint GetDpiForWindow(IntPtr windowHandle);

        // This backs very important behavior related to precision swipes on Windows Precision Touchpads
        // We don't always get zero events between swipes, even when it should be the case. To compensate,
        // we use the timing between events to infer if we have just begun a swipe. We need to track time here
        // because the timing between events can be longer when the cpu is under heavy load.
        System.Diagnostics.Stopwatch _timeSinceLastZeroBetweenSwipeEvents = Stopwatch.StartNew();
        /// <summary>
        /// Time since the most recent swipe event of any kind, restarted at the end of every
        /// ev_Swipe call.
        /// </summary>
        System.Diagnostics.Stopwatch _timeSinceLastSwipeEvent = Stopwatch.StartNew();

        /// <summary>
        /// Order matters here: DPI awareness is set before the window is created, every handler
        /// including HandleCreated is attached before UpdateDxgiOutput reads _win.Handle, and
        /// cbSize is filled before that call passes _dwmTimingInfo to DwmGetCompositionTimingInfo.
        /// </summary>
        public unsafe OpenGlWindow()
        {
            PT.Start("dpi awareness context");
            try
            {
                // If the V2 call returns false or throws (for example when the entry point is
                // missing from User32), the process falls back to system-wide awareness and
                // ScaleFactor will measure the screen DC instead of the window.
                if (SetProcessDpiAwarenessContext(ProcessDpiAwarenessContext.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2))
                {
                    PerMonitorDpiAwareV2 = true;
                }
                else
                {
                    PerMonitorDpiAwareV2 = false;
                    SetProcessDPIAware();
                }
            }
            catch (Exception e)
            {
                Log.WriteDebug($"SetProcessDpiAwarenessContext failed. Using SetProcessDPIAware instead. {e}");
                PerMonitorDpiAwareV2 = false;
                SetProcessDPIAware();
            }
            PT.End();

            //this is pretty much mandatory for opengl stuff to work properly
            PT.Start("register message loop");
            // Registers a callback that always reports a message loop as running; messages in this
            // class reach the window through the PeekMessage pump in UnmanagedDoEvents.
            Application.RegisterMessageLoop(() => true);
            PT.End();

            PT.Start("new GLWindow");
            _win = new GlWindow(this);
            PT.End();

            PT.Start("set delegates");
            // The handler from SetIsOkToCloseHandler returns whether closing is allowed and is
            // told whether Windows is shutting down; a false answer cancels the close, and with no
            // handler the close proceeds.
            _win.FormClosing += (sender, e) =>
            {
                if (_evclosing != null)
                    e.Cancel = !_evclosing(e.CloseReason == CloseReason.WindowsShutDown);
            };

            // After the form has closed, Closed subscribers run first, then the form is disposed
            // and AppEnvironment.Exit is called with code 0.
            _win.FormClosed += (a, b) =>
            {
                Closed?.Invoke();
                _win.Dispose();
                AppEnvironment.Exit(0);
            };
            // Mouse and pointer sources share one set of handlers, each dividing coordinates by
            // ScaleFactor before raising the logical events.
            _win.MouseDown += ev_ClickDown;
            _win.PointerDown += ev_ClickDown;
            _win.MouseMove += ev_ClickMove;
            _win.PointerUpdate += ev_ClickMove;
            _win.MouseUp += ev_ClickUp;
            _win.PointerUp += ev_ClickUp;
            _win.MouseWheel += ev_ClickWheel;
            _win.Tilt += ev_Tilt;
            _win.Swipe += ev_Swipe;
            // Direct-manipulation scrolling is reported at the last pointer position recorded by
            // ev_ClickMove, with line counts divided by ScaleFactor; 30 vertical units at scale
            // 1.5 arrive as 20.
            _win.DirectManipulation += (x, y, verticallines, horizontallines, reversed, ispixels, fromtrackpad, phase, direction) =>
            {
                var sc = ScaleFactor;
                MouseWheel?.Invoke(
                    _lastX,
                    _lastY,
                    verticallines / sc,
                    horizontallines / sc,
                    reversed,
                    ispixels,
                    fromtrackpad,
                    phase,
                    direction);
            };

            _win.KeyDown += ev_KeyDown;

            _win.Load += ev_load;
            // Dark chrome can be requested before the native handle exists, in which case
            // ApplyChromeDark returns early; reapplying on handle creation makes the stored choice
            // take effect.
            _win.HandleCreated += (sender, e) => ApplyChromeDark();

            _win.MouseEnter += ev_MouseEnter;
            _win.MouseLeave += ev_MouseLeave;
            _win.AppCommand += hook_KeyPressed;
            _win.LocationChanged += (a, b) => { LocationChanged?.Invoke(); };
            // VisibleChanged fires only when the minimized state actually flips. In full screen
            // the saved state is updated and SizeChanged fires on every size change; otherwise
            // SizeChanged is withheld while minimized, so listeners only hear about sizes of a
            // restored or maximized window.
            _win.SizeChanged += (a, b) =>
            {
                if (_minimized && _win.WindowState != FormWindowState.Minimized)
                {
                    VisibleChanged?.Invoke();
                    _minimized = false;
                }
                else if (!_minimized && _win.WindowState == FormWindowState.Minimized)
                {
                    VisibleChanged?.Invoke();
                    _minimized = true;
                }
                if (_fullscreen != null)
                {
                    _fullscreen.Update(_win);
                    SizeChanged?.Invoke();
                }
                else if (_win.WindowState != FormWindowState.Minimized)
                {
                    SizeChanged?.Invoke();
                }
            };
            // A DPI change replaces the cached scale factor, including one given by -scalefactor
            // on the command line, and SizeChanged lets listeners lay out again.
            _win.ScaleChanged += newScale =>
            {
                Log.WriteDebug($"ScaleChanged: {newScale}");
                _scalefactor = newScale;
                SizeChanged?.Invoke();
            };
            // Moving the window or changing displays may put it on another monitor, so the DXGI
            // output used for vblank waits is looked up again.
            _win.Move += (sender, args) => UpdateDxgiOutput();
            _win.DisplayChange += () => UpdateDxgiOutput();
            // cbSize must hold the structure size before DwmGetCompositionTimingInfo reads the
            // structure, which first happens in the UpdateDxgiOutput call right below.
            _dwmTimingInfo = new Dwm.DwmTimingInfo { cbSize = (uint)sizeof(Dwm.DwmTimingInfo) };
            UpdateDxgiOutput();
            // The counter frequency is fixed while the system runs, so it is read once;
            // GetFrameTimestamp divides by it.
            QueryPerformanceFrequency(out _qpcFreq);
            // SpinWait is a struct kept in a field and mutated in place by ReadyForFrame; a local
            // copy would restart its spin count on every call.
            _vsyncSpinWait = new SpinWait();
            PT.End();
        }


        /// <summary>
        /// Second setup stage, called after construction: initializes the native form, then
        /// registers the four media keys as hotkeys with no modifier, whose presses arrive at
        /// hook_KeyPressed just as the form's AppCommand events do.
        /// </summary>
        public void Init()
        {
            _win.Init();

            hook = new KeyboardHook();
            hook.KeyPressed += hook_KeyPressed;
            hook.RegisterHotKey(HotKeyModifierKeys.None, Keys.MediaNextTrack);
            hook.RegisterHotKey(HotKeyModifierKeys.None, Keys.MediaPlayPause);
            hook.RegisterHotKey(HotKeyModifierKeys.None, Keys.MediaPreviousTrack);
            hook.RegisterHotKey(HotKeyModifierKeys.None, Keys.MediaStop);
        }

        private void UpdateDxgiOutput()
        {
            // With the nearest-monitor flag a handle comes back even when the window is
            // off-screen, such as at HiddenLocation. When the monitor is unchanged, the cached
            // output and timing info are kept, so frequent Move events stay cheap.
            var mon = MonitorFromWindow(_win.Handle, MONITOR_DEFAULTTONEAREST);
            if (_monitor == mon)
            {
                return;
            }
            _monitor = mon;
            _dxgiOutput = zalsabex_dxgi_output_for_monitor(_monitor);
            // Timing info is refreshed together with the output because the refresh period can
            // differ between monitors; ReadyForFrame reads qpcRefreshPeriod from it.
            Dwm.DwmGetCompositionTimingInfo(IntPtr.Zero, ref _dwmTimingInfo);
        }

        public bool HasWglExtension(string ext)
        {
            // Plain set lookup, so the extension name must match an entry of WglExtHash exactly.
            return _win.WglExtHash.Contains(ext);
        }

        /// <summary>
        /// Shared by the global hotkey hook and the form's AppCommand event. Only the four media
        /// keys are turned into key names; anything else returns without raising KeyPress, and keys
        /// are sent with no control or shift state.
        /// </summary>
        private void hook_KeyPressed(object sender, HotKeyPressedEventArgs e)
        {
            string key = null;

            switch (e.Key)
            {
                case Keys.MediaNextTrack:
                    key = "MEDIANEXTTRACK";
                    break;
                case Keys.MediaPlayPause:
                    key = "MEDIAPLAYPAUSE";
                    break;
                case Keys.MediaPreviousTrack:
                    key = "MEDIAPREVIOUSTRACK";
                    break;
                case Keys.MediaStop:
                    key = "MEDIASTOP";
                    break;
            }

            if (key == null)
            {
                return;
            }

            SendKey(new KeyEvent(false, key, false) { IsShifted = false });
        }

        /// <summary>
        /// Both second-context calls lock on _win, so setting and unsetting through this class
        /// cannot interleave across threads.
        /// </summary>
        public bool SetSecondContext()
        {
            lock (_win)
            {
                return _win.SetSecondContext();
            }
        }

        public bool UnsetSecondContext()
        {
            lock (_win)
            {
                return _win.UnsetSecondContext();
            }
        }

        public DeviceOrientation Orientation
        {
            get { return DeviceOrientation.Rotate_0; }
        }

        public Icon Icon
        {
            set
            {
                _win.Icon = value;
            }
        }

        public CursorType Cursor
        {
            set => _win.CursorType = value;
        }

        public event ShortcutHandler Shortcut
        {
            add { }
            remove { }
        }
        public object AddShortcut(string name, string key)
        {
            return null;
        }
        public void RenameShortcut(object shortcut, string name)
        {
        }

        /// <summary>
        /// Starts from the character ToUnicode yields, replaces it with a fixed name for
        /// navigation, editing, browser and function keys, then upper-cases it, so the A key with
        /// or without Shift gives "A" and Keys.Left gives "LEFT". AltGr is taken as Alt and Control
        /// held together; unlisted keys with no character give "".
        /// </summary>
        private string GetKey(KeyEventArgs key)
        {
            var result = KeyToChar(key.KeyCode, key.Shift, key.Alt && key.Control);
            Log.WriteDebug("GETKEY. KeyToChar({0}, {1}, {2}) -> {3}", key.KeyCode, key.Shift, key.Alt && key.Control, result);
            switch (key.KeyCode)
            {
                case Keys.BrowserBack:
                    result = "BROWSERBACK";
                    break;
                case Keys.BrowserForward:
                    result = "BROWSERFORWARD";
                    break;
                case Keys.BrowserHome:
                    result = "BROWSERHOME";
                    break;
                case Keys.BrowserSearch:
                    result = "BROWSERSEARCH";
                    break;
                case Keys.Up:
                    result = "UP";
                    break;
                case Keys.Right:
                    result = "RIGHT";
                    break;
                case Keys.Down:
                    result = "DOWN";
                    break;
                case Keys.Left:
                    result = "LEFT";
                    break;
                case Keys.Delete:
                    result = "DELETE";
                    break;
                case Keys.Home:
                    result = "HOME";
                    break;
                case Keys.End:
                    result = "END";
                    break;
                case Keys.PageUp:
                    result = "PAGEUP";
                    break;
                case Keys.PageDown:
                    result = "PAGEDOWN";
                    break;
                case Keys.Tab:
                    result = "TAB"; break;
                case Keys.Back:
                    result = "BACKSPACE"; break;
                case Keys.Enter:
                    result = "ENTER"; break;
                case Keys.Escape:
                    result = "ESCAPE"; break;
                case Keys.Space:
                    result = "SPACE"; break;
                case Keys.F1:
                    result = "F1"; break;
                case Keys.F2:
                    result = "F2"; break;
                case Keys.F3:
                    result = "F3"; break;
                case Keys.F4:
                    result = "F4"; break;
                case Keys.F5:
                    result = "F5"; break;
                case Keys.F6:
                    result = "F6"; break;
                case Keys.F7:
                    result = "F7"; break;
                case Keys.F8:
                    result = "F8"; break;
                case Keys.F9:
                    result = "F9"; break;
                case Keys.F10:
                    result = "F10"; break;
                case Keys.F11:
                    result = "F11"; break;
                case Keys.F12:
                    result = "F12"; break;
            }
            return result.ToUpper();
        }

        /// <summary>
        /// Builds a synthetic keyboard state rather than reading the real one, so only the
        /// requested Shift and AltGr bytes count as held (a set high bit marks a key as down); scan
        /// code and flags are passed as 0, and a key that yields no character leaves the buffer
        /// empty.
        /// </summary>
        private static string KeyToChar(Keys keys, bool shift, bool altGr)
        {
            var sb = new StringBuilder(256);

            var keyboardState = new byte[256];
            if (shift)
                keyboardState[0x10] = 0xff;
            if (altGr)
            {
                keyboardState[0x11] = 0xff;
                keyboardState[0x12] = 0xff;
            }

            ToUnicode((uint)keys, 0, keyboardState, sb, 256, 0);

            return sb.ToString();
        }

        /// <summary>
        /// Control counts only without Alt, so AltGr (Ctrl+Alt) combinations reach handlers as
        /// plain characters. Keys mapping to "" are dropped, and the form's key event is marked
        /// handled only when a KeyPress handler accepted it.
        /// </summary>
        private void ev_KeyDown(object sender, KeyEventArgs e)
        {
            var s = GetKey(e);
            if (s == "")
                return;

            e.Handled = SendKey(new KeyEvent(e.Control && !e.Alt, s, false) { IsShifted = e.Shift });
        }

        /// <summary>
        /// Calls KeyPress handlers one by one in subscription order and stops at the first that
        /// returns true, so later handlers never see a key an earlier one consumed; the result
        /// tells whether any handler took it.
        /// </summary>
        public bool SendKey(KeyEvent ev)
        {
            foreach (Delegate d in KeyPress.GetInvocationList())
                if ((bool)d.DynamicInvoke(ev))
                    return true;
            return false;
        }

        private void ev_MouseLeave(object o, EventArgs e) => MouseLeave?.Invoke();

        private void ev_MouseEnter(object o, EventArgs e) => MouseEnter?.Invoke();

        private float _lastX;
        private float _lastY;

        /// <summary>
        /// Records the logical pointer position for events that carry none of their own, namely
        /// swipes and direct manipulation; device x 300 at scale 1.5 is stored as 200. Shift is
        /// reported only when it is the sole modifier held, since ModifierKeys is compared for
        /// equality.
        /// </summary>
        private void ev_ClickMove(object o, MouseEventArgs e)
        {
            var x = e.X / ScaleFactor;
            var y = e.Y / ScaleFactor;
            _lastX = x;
            _lastY = y;
            PrimaryMouseMove?.Invoke(
                Control.ModifierKeys == Keys.Shift,
                x,
                y);
        }


        /// <summary>
        /// Left and right buttons become primary and secondary clicks in logical coordinates; the
        /// two extra mouse buttons become the BROWSERBACK and BROWSERFORWARD keys, going through
        /// the same KeyPress path as the keyboard's browser keys.
        /// </summary>
        void ev_ClickDown(object o, MouseEventArgs e)
        {
            var x = e.X / ScaleFactor;
            var y = e.Y / ScaleFactor;
            if (e.Button == MouseButtons.Left)
                PrimaryMouseDown?.Invoke(
                    Control.ModifierKeys == Keys.Shift,
                    x,
                    y);
            else if (e.Button == MouseButtons.Right)
                SecondaryMouseClick?.Invoke(
                    Control.ModifierKeys == Keys.Shift,
                    x,
                    y);
            else if (e.Button == MouseButtons.XButton1)
                SendKey(new KeyEvent(false, "BROWSERBACK", false));
            else if (e.Button == MouseButtons.XButton2)
                SendKey(new KeyEvent(false, "BROWSERFORWARD", false));
        }

        /// <summary>
        /// Converts the wheel delta to lines: one notch of 120 with three scroll lines per notch
        /// gives -(120*3)/120 = -3, the sign flipped so a forward notch yields a negative vertical
        /// value.
        /// </summary>
        public void ev_ClickWheel(object o, MouseEventArgs e)
        {
            var x = e.X / ScaleFactor;
            var y = e.Y / ScaleFactor;
            MouseWheel?.Invoke(x, y, -(e.Delta * SystemInformation.MouseWheelScrollLines) / 120.0, 0, false, false, false, null, EventDirection.Vertical);
        }

        /// <summary>
        /// Judges from timing alone whether an event starts a gesture; only those raise a
        /// horizontal trackpad MouseWheel at the last pointer position, the rest just update
        /// timers. A start is an event over 200 ms after the previous one, or a close one (under 10
        /// ms) when the zero timer has run over 100 ms. With events every 5 ms the zero timer keeps
        /// restarting and nothing fires; after a 150 ms pause the next event fires nothing, but the
        /// one 5 ms later does.
        /// </summary>
        public void ev_Swipe(object o, MouseEventArgs e)
        {
            // we need to track timing *between* the zero events, because the user can leave their hand
            // on the trackpad long enough (with no movement) to emit a zero event
            bool newGesture = _timeSinceLastZeroBetweenSwipeEvents.ElapsedMilliseconds > 100 && _timeSinceLastSwipeEvent.ElapsedMilliseconds < 10 ||
                _timeSinceLastSwipeEvent.ElapsedMilliseconds > 200;
            // Only closely spaced events count as part of a continuous stream and restart the zero
            // timer; an isolated event leaves it running.
            if (_timeSinceLastSwipeEvent.ElapsedMilliseconds < 10)
            {
                _timeSinceLastZeroBetweenSwipeEvents.Restart();
            }
            if (newGesture)
            {
                float lastX = _lastX;
                float lastY = _lastY;
                MouseWheel?.Invoke(
                    lastX,
                    lastY,
                    0,
                    -(e.Delta * SystemInformation.MouseWheelScrollLines) / 120.0,
                    false,
                    false,
                    true,
                    null,
                    EventDirection.Horizontal);
            }
            _timeSinceLastSwipeEvent.Restart();
        }

        /// <summary>
        /// Same line conversion as ev_ClickWheel but on the horizontal axis and without the sign
        /// flip, so a delta of 120 with three lines gives +3.
        /// </summary>
        public void ev_Tilt(object o, MouseEventArgs e)
        {
            var x = e.X / ScaleFactor;
            var y = e.Y / ScaleFactor;

            MouseWheel?.Invoke(x, y, 0, (e.Delta * SystemInformation.MouseWheelScrollLines) / 120.0, false, false, false, null, EventDirection.Horizontal);
        }

        /// <summary>
        /// Only the left button produces a release event; right clicks are reported once, on press,
        /// through SecondaryMouseClick.
        /// </summary>
        void ev_ClickUp(object o, MouseEventArgs e)
        {
            var x = e.X / ScaleFactor;
            var y = e.Y / ScaleFactor;
            if (e.Button == MouseButtons.Left)
                PrimaryMouseUp?.Invoke(
                    Control.ModifierKeys == Keys.Shift,
                    x,
                    y);
        }

        /// <summary>
        /// Applies window states requested before load: FullScreen runs again so it can maximize
        /// now that _loaded is true, and a deferred Maximize is carried out.
        /// </summary>
        void ev_load(object sender, EventArgs e)
        {
            _loaded = true;
            if (_fullscreen != null)
            {
                FullScreen();
            }
            if (_wantsmaximizeonload)
            {
                Maximize();
            }
        }

        /// <summary>
        /// Set by Maximize when it is called before load; read by ev_load.
        /// </summary>
        bool _wantsmaximizeonload = false;

        /// <summary>
        /// Requested dark title bar state, kept so ApplyChromeDark can apply it again once a handle
        /// exists.
        /// </summary>
        bool _chromedark = false;

        private bool? _isphone = null;
        public DeviceClass DeviceClass
        {
            get
            {
                // Computed on first read and cached; only an argument exactly equal to "-phone"
                // selects the phone class.
                _isphone ??= ((IList<string>)CommandLine.Args).IndexOf("-phone") != -1;

                return _isphone.Value ? DeviceClass.Phone : DeviceClass.Desktop;
            }
        }

        public IntPtr NativeHandle => _win.Handle;

        private float? _scalefactor = null;
        /// <summary>
        /// Resolved once and cached until ScaleChanged replaces it. Each -scalefactor= argument is
        /// tried and a positive finite invariant-culture number is taken, so the last valid one
        /// wins, while -scalefactor=1,5 is only warned about. Otherwise DPI is measured for this
        /// window, or for the screen without per-monitor V2 awareness, and divided by 96, so 144
        /// DPI gives 1.5; Base.ScaleFactor.Usable decides the stored value.
        /// </summary>
        public float ScaleFactor
        {
            get
            {
                if (_scalefactor == null)
                {
                    foreach (var a in CommandLine.Args)
                    {
                        if (a.StartsWith("-scalefactor=", StringComparison.Ordinal) && float.TryParse(a.Substring("-scalefactor=".Length), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) && parsed > 0 && float.IsFinite(parsed))
                            _scalefactor = parsed;
                        else if (a.StartsWith("-scalefactor=", StringComparison.Ordinal))
                            Base.Log.WriteWarning("ignoring " + a + ": expected a positive number using '.' as the decimal separator (e.g. -scalefactor=1.5); falling back to DPI detection");
                    }

                    if (_scalefactor == null)
                    {
                        float detected;
                        if (PerMonitorDpiAwareV2)
                        {
                            detected = GetDpiForWindow(Handle) / 96.0f;
                        }
                        else
                        {
                            // Device context of the whole screen, released right after the query.
                            var dc = GetDC(0);
                            var hdpi = GetDeviceCaps(dc, 88);
                            ReleaseDC(0, dc);
                            detected = hdpi / 96.0f;
                        }
                        if (!Base.ScaleFactor.IsUsable(detected))
                            Base.Log.WriteWarning($"DPI detection returned {detected}; falling back to {1.0f}x");
                        _scalefactor = Base.ScaleFactor.Usable(detected);
                    }
                }

                return _scalefactor.Value;
            }
        }

        public float FontScaleFactor => 1.0f;
        public float NativeScaleFactor => ScaleFactor;

        public bool ColorSpaceAware
        {
            get => _win.ColorSpaceAware;
        }

        public bool DeepColor
        {
            get => _win.DeepColor;
        }

        /// <summary>
        /// The timeout is not used: pending messages are drained once and the call returns at once,
        /// even when the queue is empty.
        /// </summary>
        public void DrainEventLoopOrWait(double timeout)
        {
            UnmanagedDoEvents();
        }

        /// <summary>
        /// Raises the priority of whichever thread calls it.
        /// </summary>
        public void ObtainUiThreadScheduling()
        {
            Thread.CurrentThread.Priority = ThreadPriority.Highest;
        }

        //needs OpenGl context
        public bool ReadyForFrame()
        {
            // Both spans are in counter ticks: time since the last accepted frame and what remains
            // of one DWM refresh period. While more than half the period remains it spins once and
            // returns false so the caller polls again; past halfway, or once SpinWait would yield,
            // it waits for the vblank if time remains, records the frame time and returns true.
            // With a 16.7 ms period a call 5 ms in spins (11.7 > 5), one 10 ms in waits for the
            // vblank.
            QueryPerformanceCounter(out var current);

            var timeFromLastFrame = current - _qpcVSyncTimestamp;
            var timetonextframe = (long)_dwmTimingInfo.qpcRefreshPeriod - timeFromLastFrame;

            // Direct manipulation is updated with the previous frame's timestamp once per frame
            // cycle, however many polling calls return false first; the flag is cleared when a
            // frame is accepted.
            if (!_directManipulationUpdated)
            {
                _win.UpdateDirectManipulation(GetFrameTimestamp());
                _directManipulationUpdated = true;
            }

            if (timetonextframe > timeFromLastFrame && !_vsyncSpinWait.NextSpinWillYield)
            {
                _vsyncSpinWait.SpinOnce();
                return false;
            }
            _vsyncSpinWait.Reset();

            if (timetonextframe > 0)
            {
                // We use IDXGIOutput::WaitForVBlank only to estimate the time of the next frame. This is actually
                // avoidable too, as Present() can be configured to perform an internal vblank wait.
                // But having to busy-wait very slightly too long doesn't feel like a big problem.
                // (See https://learn.microsoft.com/en-us/windows/win32/api/dxgi/nf-dxgi-idxgioutput-waitforvblank
                // "The WaitForVBlank function returns when the next vertical blank occurs or when the function has
                // detected an external mode change.")
                zalsabex_dxgi_wait_for_vblank(_dxgiOutput);
            }

            // Taken just after the vblank wait, this is the reference for the next call and for
            // GetFrameTimestamp.
            QueryPerformanceCounter(out _qpcVSyncTimestamp);
            _directManipulationUpdated = false;
            return true;
        }

        //needs opengl context
        public void SwapBuffers()
        {
            _win.SwapBuffers();
        }

        public void SetPreferredFramesPerSecond(int framerate)
        {
            // noop on windows
        }

        public double GetFrameTimestamp()
        {
            // Converts ticks to seconds: 30,000,000 ticks at 10,000,000 Hz gives 3.0. Before the
            // first accepted frame the timestamp is 0.
            return (double)_qpcVSyncTimestamp / (double)_qpcFreq;
        }


        public void SetStatusBarStyle(string style)
        {
        }

        public void SetChromeDark(bool dark)
        {
            _chromedark = dark;
            ApplyChromeDark();
        }

        /// <summary>
        /// Returns quietly without a form or handle, since the HandleCreated subscription applies
        /// the value later; from another thread it queues itself onto the form's thread with
        /// BeginInvoke. The newer dark-mode attribute is tried first, and a non-zero result, a
        /// failure HRESULT, makes it retry with the older attribute id.
        /// </summary>
        private void ApplyChromeDark()
        {
            if (_win is null)
            {
                return;
            }
            if (!_win.IsHandleCreated)
            {
                return;
            }
            if (_win.InvokeRequired)
            {
                _win.BeginInvoke(new Action(ApplyChromeDark));
                return;
            }
            int dm = _chromedark ? 1 : 0;
            if (Dwm.DwmSetWindowAttribute(_win.Handle, (int)DwmWindowAttribute.DWMWA_USE_IMMERSIVE_DARK_MODE, ref dm, sizeof(int)) != 0)
            {
                Dwm.DwmSetWindowAttribute(_win.Handle, (int)DwmWindowAttribute.DWMWA_USE_IMMERSIVE_DARK_MODE_OLD, ref dm, sizeof(int));
            }
        }

        /// <summary>
        /// The engine goes both to this class, for ShowHidden's forced render, and to the native
        /// form.
        /// </summary>
        public Engine Engine
        {
            set
            {
                _e = value;
                _win.Engine = value;
            }
        }
        private Engine _e;

        public void Show()
        {
            // The same HiddenWindow guard precedes BringToFront, FullScreen, Maximize, Minimize,
            // Restore and MinimizeToTray; a refused call returns without touching the form.
            if (HiddenWindow.ShouldRefuse("Show"))
            {
                return;
            }
            _win.Show();
        }

        public void Hide()
        {
            _win.Hide();
        }

        /// <summary>
        /// Hidden-rendering display path (see HiddenWindow): show the window
        /// flag-wise WITHOUT activating it, position it far off-screen and at
        /// the very back, then force one render.
        /// </summary>
        public void ShowHidden()
        {
            // A minimized window is first returned to Normal state. Location is set both before
            // and after showing so the window ends at HiddenLocation whatever position the show
            // step picked, and it is sent behind other windows before one frame is forced.
            _win.StartPosition = FormStartPosition.Manual;
            _win.Location = HiddenLocation;
            if (_win.WindowState == FormWindowState.Minimized)
            {
                _win.WindowState = FormWindowState.Normal;
            }
            _ShowWindowNoActivate(_win.Handle, SW_SHOWNOACTIVATE);
            _win.Location = HiddenLocation;
            _win.SendToBack();
            Log.WriteInfo($"[zendazo/window] {HiddenWindow.ModeName}: rendering without showing the window");
            // _e stays null until the Engine property is set, in which case no render is forced.
            _e?.ForceRender();
        }

        public void Close()
        {
            _win.Close();
        }

        public void ForceClose()
        {
            // Removes the closing handler for the duration of Close so FormClosing cannot cancel
            // it, then restores it so a later Close is again subject to it.
            var evclosing = _evclosing;
            _evclosing = null;
            _win.Close();
            _evclosing = evclosing;
        }

        public void SendToBack()
        {
            _win.SendToBack();
        }

        public void BringToFront()
        {
            if (HiddenWindow.ShouldRefuse("BringToFront"))
            {
                return;
            }
            if (_win.WindowState == FormWindowState.Minimized)
            {
                _win.WindowState = FormWindowState.Normal;
            }

            if (!_win.Visible)
                _win.Show();

            _win.Activate();
            _win.BringToFront();
            _win.Activate();

            // very bizarre, but sometimes this is necessary
            if (!_win.TopMost)
            {
                _win.TopMost = true;
                _win.TopMost = false;
            }

        }

        private FullScreenFormState _fullscreen = null;

        /// <summary>
        /// Creates fresh saved state on every call, so IsFullScreen turns true at once. Before load
        /// it only records the request and ev_load calls FullScreen again; after load the form goes
        /// to Normal before FullScreenFormState.Maximize takes over. SizeChanged fires either way.
        /// </summary>
        public void FullScreen()
        {
            if (HiddenWindow.ShouldRefuse("FullScreen"))
            {
                return;
            }
            _fullscreen = new FullScreenFormState();

            if (_loaded)
            {
                //we're maximized by default at boot
                _win.WindowState = FormWindowState.Normal;
                _fullscreen.Maximize(_win);
            }
            if (SizeChanged != null)
                SizeChanged();
        }

        public void Maximize()
        {
            if (HiddenWindow.ShouldRefuse("Maximize"))
            {
                return;
            }
            // Before load it only sets _wantsmaximizeonload for ev_load; after load it toggles, so
            // calling it on a maximized window returns it to Normal. SizeChanged fires in every
            // case not refused by HiddenWindow.
            if (!_loaded)
            {
                _wantsmaximizeonload = true;
            }
            else if (_win.WindowState != FormWindowState.Maximized)
            {
                _win.WindowState = FormWindowState.Maximized;
            }
            else
            {
                _win.WindowState = FormWindowState.Normal;
            }
            if (SizeChanged != null)
                SizeChanged();
        }


        public void Minimize()
        {
            if (HiddenWindow.ShouldRefuse("Minimize"))
            {
                return;
            }
            _win.WindowState = FormWindowState.Minimized;
        }

        public void Restore()
        {
            if (HiddenWindow.ShouldRefuse("Restore"))
            {
                return;
            }
            // _fullscreen is cleared before FullScreenFormState.Restore runs, so any SizeChanged
            // raised during the restore takes the handler's non-fullscreen branch instead of
            // updating state being discarded; the window then ends in Normal state.
            if (_fullscreen != null)
            {
                var fullscreen = _fullscreen;
                _fullscreen = null;
                fullscreen.Restore(_win);
            }

            _win.WindowState = FormWindowState.Normal;
            if (SizeChanged != null)
                SizeChanged();
        }

        public bool ShowOnScreenKeyboard { get => _win.ShowOnScreenKeyboard; set => _win.ShowOnScreenKeyboard = value; }
        public bool TouchscreenKeyboardIsShowing { get => _win.TouchscreenKeyboardIsShowing; set => _win.TouchscreenKeyboardIsShowing = value; }

        public void ShowTextInput(Color bg, Color fg, bool multiline, int maxchars, PointF p, SizeF s, string str, int relativefontsize, bool userinitiated, bool hasnext, bool hasprevious, SubmitWindowInputHandler cb, WindowInputHandler realtimecb)
        {
            // Position and size arrive in logical units and are scaled to device pixels; the scale
            // factor is passed along too.
            _win.ShowTextInput(bg, fg, multiline, maxchars, _ScaleUp(p), _ScaleUp(s), str, relativefontsize, ScaleFactor, cb, realtimecb);
        }
        public void HideTextInput()
        {
            _win.HideTextInput();
        }
        public void CommitTextInput()
        {
            _win.CommitTextInput();
        }
        public void ChangeTextInput(PointF? p, SizeF? s)
        {
            // Null arguments stay null and are passed through; present values are scaled to device
            // pixels.
            _win.ChangeTextInput(p.HasValue ? _ScaleUp(p.Value) : (Point?)null, s.HasValue ? _ScaleUp(s.Value) : (Size?)null, ScaleFactor);
        }
        public void ShowPasswordInput(Color bg, Color fg, int maxchars, PointF p, SizeF s, string str, int relativefontsize, bool userinitiated, bool hasnext, bool hasprevious, SubmitWindowInputHandler cb, WindowInputHandler realtimecb)
        {
            _win.ShowPasswordInput(bg, fg, maxchars, _ScaleUp(p), _ScaleUp(s), str, relativefontsize, ScaleFactor, cb, realtimecb);
        }
        public void HidePasswordInput()
        {
            _win.HidePasswordInput();
        }
        public void CommitPasswordInput()
        {
            _win.CommitPasswordInput();
        }
        public void ChangePasswordInput(PointF? p, SizeF? s)
        {
            _win.ChangePasswordInput(p.HasValue ? _ScaleUp(p.Value) : (Point?)null, s.HasValue ? _ScaleUp(s.Value) : (Size?)null);
        }

        public IWebViewSurface CreateWebViewSurface(WebViewSurfaceOptions options)
        {
            // The conversion is a delegate, so the surface maps logical bounds to device pixels
            // with the ScaleFactor current at each call rather than at creation.
            return new WinWebViewSurface(_win, bounds => new System.Drawing.Rectangle(_ScaleUp(new PointF(bounds.X, bounds.Y)),
                                                                          _ScaleUp(new SizeF(bounds.Width, bounds.Height))), options);
        }

        public void SetIsOkToCloseHandler(WindowClosingHandler handler)
        {
            _evclosing = handler;
        }

        public void SetDragDropHandlers(DragDropIsOkHandler isokhandler, DragDropEnterExitHandler enterexithandler, DragDropDroppedHandler droppedhandler)
        {
            _win.SetDragDropHandlers(isokhandler, enterexithandler, droppedhandler);
        }

        WindowClosingHandler _evclosing;

        /// <summary>
        /// A rectangle counts as on the desktop when its upper-left corner, scaled to device
        /// pixels, lies within any screen's bounds, all four edges inclusive.
        /// </summary>
        public bool IsRectangleOnDesktop(PointF upperleft, SizeF size)
        {
            var ul = _ScaleUp(upperleft);

            foreach (Screen s in Screen.AllScreens)
            {
                var r = (System.Drawing.Rectangle)s.Bounds;
                if (ul.X >= r.Left && ul.X <= r.Right && ul.Y >= r.Top && ul.Y <= r.Bottom)
                    return true;
            }

            return false;
        }

        public SizeF PrimaryScreenSize
        {
            get
            {
                // Primary screen size in logical units: a 2560 by 1440 screen at scale 1.5 gives
                // about 1706.7 by 960.
                return _ScaleDown(new Size(
                    Screen.PrimaryScreen.Bounds.Right - Screen.PrimaryScreen.Bounds.Left,
                    Screen.PrimaryScreen.Bounds.Bottom - Screen.PrimaryScreen.Bounds.Top));
            }
        }

        /// <summary>
        /// Blocks in a modal dialog, then calls dismissed once: with the chosen path, or with null
        /// when the dialog ends any other way. A null title keeps the dialog's default description.
        /// </summary>
        public void ShowDirectoryChooser(string title_text, string start_path, DirectoryChooserDelegate dismissed)
        {
            var fd = new FolderBrowserDialog();
            if (title_text != null)
                fd.Description = title_text;
            fd.SelectedPath = start_path;
            if (fd.ShowDialog() == DialogResult.OK)
                dismissed(fd.SelectedPath);
            else
                dismissed(null);
        }

        /// <summary>
        /// Minimum and maximum sizes pass through without scaling, unlike WindowSize.
        /// </summary>
        public SizeF MinimumSize
        {
            set => _win.MinimumClientSize = value;
            get => _win.MinimumClientSize;
        }

        public SizeF MaximumSize
        {
            set => _win.MaximumClientSize = value;
            get => _win.MaximumClientSize;
        }

        /// <summary>
        /// WindowSize covers the outer frame and RenderAreaSize only the client area, both in
        /// logical units; the setter rounds, so 100.3 logical at scale 1.5 becomes 150 pixels.
        /// </summary>
        public SizeF WindowSize
        {
            get => _ScaleDown(_win.Size);
            set => _win.Size = _ScaleUp(value);
        }

        public SizeF RenderAreaSize
        {
            get => _ScaleDown(_win.ClientSize);
        }

        public Padding Padding
        {
            get => new Padding(0, 0, 0, 0);
        }

        public event Action SizeChanged;

        /// <summary>
        /// Location is not scaled. The setter switches to manual placement so the form uses the
        /// value, and Math.Round's default to-even rule turns 10.5 into 10.
        /// </summary>
        public PointF Location
        {
            get => new(_win.Location.X, _win.Location.Y);
            set
            {
                _win.StartPosition = FormStartPosition.Manual;
                _win.Location = new System.Drawing.Point((int)Math.Round(value.X), (int)Math.Round(value.Y));
            }
        }

        public event ThreadStart LocationChanged;

        /// <summary>
        /// In hidden-rendering mode the window always reports itself visible; otherwise it must be
        /// shown and not minimized, since &amp;&amp; binds tighter than ||.
        /// </summary>
        public bool Visible => HiddenWindow.Enabled || _win.Visible &&
            _win.WindowState != FormWindowState.Minimized;

        public bool IsMaximized => _win.WindowState == FormWindowState.Maximized;

        public bool IsFullScreen => _fullscreen != null;

        public bool IsMinimized => _win.WindowState == FormWindowState.Minimized;

        public event ThreadStart VisibleChanged;

        public string Title
        {
            set => _win.Text = value;
        }

        public event MouseClickHandler PrimaryMouseDown;
        public event MouseClickHandler PrimaryMouseMove;
        public event MouseClickHandler PrimaryMouseUp;
        public event MouseClickHandler PrimaryMouseCancel;
        public event MouseClickHandler SecondaryMouseClick;
        public event MouseWheelHandler MouseWheel;
        public event ThreadStart MouseLeave;
        public event ThreadStart MouseEnter;
        public event KeyPressHandler KeyPress;
        public event ThreadStart Closed;

        public event Action WakeUp
        {
            add { }
            remove { }
        }

        public bool ShowCursor { set => _win.ShowCursor = value; }
        public int LongPressMS => 500;

        public IntPtr Handle => _win.Handle;

        public void MinimizeToTray()
        {
            if (HiddenWindow.ShouldRefuse("MinimizeToTray"))
            {
                return;
            }
            Hide();
        }

        /// <summary>
        /// Drains all pending messages from the win32 message queue.
        /// </summary>
        /// <returns>The number of messages dispatched.</returns>
        internal static int UnmanagedDoEvents()
        {
            // Returns as soon as the queue is empty, handling messages posted during the drain in
            // the same call; TranslateMessage runs before dispatch so key-down messages also yield
            // character messages.
            var num = 0;

            while (PeekMessage(ref msg, 0, 0, 0, PM_REMOVE))
            {
                TranslateMessage(ref msg);
                DispatchMessage(ref msg);
                ++num;
            }

            return num;
        }

        /// <summary>
        /// _monitor is the monitor last seen by UpdateDxgiOutput and is compared to skip repeat
        /// lookups; _dxgiOutput and _dwmTimingInfo belong to that monitor.
        /// </summary>
        IntPtr _monitor;
        IntPtr _dxgiOutput;
        Dwm.DwmTimingInfo _dwmTimingInfo;

        private SpinWait _vsyncSpinWait;

        private long _qpcFreq;
        /// <summary>
        /// _qpcVSyncTimestamp holds the tick count after the last accepted frame;
        /// _directManipulationUpdated marks that the current frame cycle already updated direct
        /// manipulation.
        /// </summary>
        private long _qpcVSyncTimestamp;
        private bool _directManipulationUpdated;

        /// <summary>
        /// Logical to device conversion rounds each value to the nearest integer, while device to
        /// logical keeps fractions.
        /// </summary>
        Size _ScaleUp(SizeF s) => new((int)Math.Round(s.Width * ScaleFactor), (int)Math.Round(s.Height * ScaleFactor));
        Point _ScaleUp(PointF p) => new((int)Math.Round(p.X * ScaleFactor), (int)Math.Round(p.Y * ScaleFactor));
        SizeF _ScaleDown(Size s) => new(s.Width / ScaleFactor, s.Height / ScaleFactor);

        /// <summary>
        /// Field order matches the Win32 MSG and POINT structures so PeekMessage can fill the
        /// buffer in place.
        /// </summary>
        internal struct MSG { public IntPtr hwnd; public uint message; public IntPtr wParam; public IntPtr lParam; public uint time; public POINT pt; }
        internal struct POINT { public int x; public int y; }

        /// <summary>
        /// Values are the negative pseudo-handle constants Windows defines for these DPI awareness
        /// contexts.
        /// </summary>
        enum ProcessDpiAwarenessContext
        {
            DPI_AWARENESS_CONTEXT_UNAWARE = -1,
            DPI_AWARENESS_CONTEXT_SYSTEM_AWARE = -2,
            DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE = -3,
            DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 = -4,
            DPI_AWARENESS_CONTEXT_UNAWARE_GDISCALED = -5,
        }

        public struct DxgiFrameStatistics
        {
            // See https://learn.microsoft.com/en-us/windows/win32/api/dxgi/ns-dxgi-dxgi_frame_statistics

            public uint PresentCount;
            public uint PresentRefreshCount;
            public uint SyncRefreshCount;
            public long SyncQPCTime;

            public long SyncGPUTime;

            public override string ToString() =>
                $"PresentCount: {PresentCount}, PresentRefreshCount: {PresentRefreshCount}, SyncRefreshCount: {SyncRefreshCount}, SyncQPCTime: {SyncQPCTime}, SyncGPUTime: {SyncGPUTime}";
        }

        public bool TextAreaSupported => true;
        public float KeyboardHeight => 0f;
        public event Action KeyboardHeightChanged { add { } remove { } }

        /// <summary>
        /// Scales location and size separately, each rounded, so a logical rectangle becomes a
        /// device-pixel one.
        /// </summary>
        private System.Drawing.Rectangle _TextAreaRect(RectangleF r) => new(_ScaleUp(r.Location), _ScaleUp(r.Size));

        public void ShowTextArea(RectangleF frame, RectangleF clip, string text, PointF? caretAt,
                                 TextAreaStyle style, TextAreaOptions options, ITextAreaCallbacks callbacks)
        {
            // When clip.IsAll holds, the frame rectangle is passed as the clip as well.
            _win.TextAreaShow(
                _TextAreaRect(frame),
                clip.IsAll ? _TextAreaRect(frame) : _TextAreaRect(clip),
                text,
                caretAt.HasValue ? _ScaleUp(caretAt.GetValueOrDefault()) : (Point?)null,
                style, options, ScaleFactor, callbacks);
        }

        public void ChangeTextArea(RectangleF frame, RectangleF clip, bool visible, bool innerScroll)
        {
            _win.TextAreaChange(
                _TextAreaRect(frame),
                clip.IsAll ? _TextAreaRect(frame) : _TextAreaRect(clip),
                visible, innerScroll);
        }

        public void EndTextArea(TextAreaEndReason reason) => _win.TextAreaFinish(reason);

        public void HideTextArea() => _win.TextAreaHide(animate: true);
    }
}
