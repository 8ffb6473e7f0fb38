/*
 * Hosts the desktop application's main window and its script-facing services. The constructor
 * wires up window, theme, close and IPC events; other code then shows the window at a restored
 * position. Window position is saved as text in a registry-backed setting. Moves and resizes save
 * it after a delay, closing saves it at once, and GetRestorePosition reads it back with a fallback
 * based on screen size. Files, folders and URLs arrive by drag-and-drop, by OpenFiles, or as IPC
 * commands from another process, and all pass through the same accept and drop handlers before
 * reaching callbacks set from script. Library and playlist exports ask the broker library for file
 * bytes, write them to the desktop on a worker thread and report the path back on the calling
 * thread.
 */
using Zendazo;
using QuameRio;
using Microsoft.WindowsAPICodePack.Taskbar;
using Microsoft.Win32;
using CalriRio.Client.UI;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Media;
using Zalsabex.RaaTServer;
using Zalsabex.Services;
using System.IO;
using System.Reflection;
using Base;
using Eldelin.Client.Models;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using PointF = QuameRio.PointF;
using SizeF = QuameRio.SizeF;

namespace Eldelin.Client;

/// <summary>
/// Abstract, so a concrete subclass supplies the rest; each constructor call stores itself in the
/// static Instance field.
/// </summary>
public abstract class RootDesktop : RootBase
{
    /// <summary>
    /// Assigned by every constructor call, so it refers to the most recently built desktop root.
    /// </summary>
    public static RootDesktop Instance;
    /// <summary>
    /// Exporter created in the constructor and also published to script as the global named export.
    /// </summary>
    public Export Export;

    public RootDesktop(string branding, Window w, Engine e, LoadContext lc)
	: base(branding, w, e, lc)
    {
        Instance = this;

        // OpenFiles calls these same three handlers in order, so files opened by IPC follow the
        // same rules as a real drop.
        Window.SetDragDropHandlers(ev_dragdrop_is_ok, ev_dragdrop_enter_exit, ev_dragdrop_dropped);

        Window.Title = Utils.AppTitle;

        if (TaskbarManager.IsPlatformSupported)
	{
	    TaskbarManager.Instance.ApplicationId = Utils.AppNameWithModifier;
	}

        if (Themes != null)
	{
            // Re-applies dark or light title chrome whenever the theme source changes; the call
            // below applies it once right away.
            Themes.Changed += (IDataSource _) =>
            {
		UpdateChromeDarkness();
            };
	}

        UpdateChromeDarkness();

        // The close veto decides between quitting and hiding to the tray; see ev_IsOkToClose.
        Window.SetIsOkToCloseHandler(ev_IsOkToClose);

        Window.SizeChanged += () =>
        {
            NotifyChanged(this);
        };
        // Resizes and moves both feed the delayed saver, so a drag produces one save about a
        // second after it stops.
        Window.SizeChanged += () =>
        {
	    ev_SavePosition(false, string.Format("size changed to {0}", Window.WindowSize));
	};

        Window.LocationChanged += () =>
        {
	    ev_SavePosition(false, string.Format("location changed to {0}", Window.Location));
	};

        Window.Closed += () =>
        {
	    // Closing saves without the one-second delay used for moves and resizes.
	    ev_SavePosition(true, "closing window");

	    if (LocalBroker != null)
	    {
	        LocalBroker.NotifyShutdown();
	    }

	    if (Utils.IsInDevDirectory())
	    {
                VelneNiaRunner.Kill();
	    }

            Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event
	    {
                Type = "app.shutdown"
	    });
            Zalsabex.Analytics.EventManager.Instance.Flush();

            // Give the event manager a chance to flush the shutdown event before we quit.
            Thread.Sleep(500);

            Zalsabex.Analytics.EventManager.Instance.Dispose();
	};

        Export = new Export(this);
	LoadContext.BrooContext.GlobalScope.Set("export", Export);

        // The server name includes the app name modifier, so builds with different modifiers each
        // get their own server; incoming strings go to ev_ipc_command.
        _ipc = IPC.CreateServer(Utils.AppName + "-main-host" + Utils.AppNameModifier, ev_ipc_command);

        // The setting is stored as the text 1 when enabled and removed when disabled; see
        // property_enable_onscreen_keyboard.
        Window.ShowOnScreenKeyboard = (Settings.Get("enable_onscreen_keyboard") == "1");

	// Do this after we've initialized our display.
	RootBase.Instance.ServerMode = false;

	// For now, hide our tray icon if server mode turns off. This can
	// change in the future, as:
	//
	// - the tray menu eventually will have some value for regular Zalsabex
	//   use cases
	// - we haven't removed the ZalsabexOptions menu item for toggling server
	//   mode at the moment.
	Action showOrHideTray = () =>
	{
	    if (RootBase.Instance.ServerMode)
	    {
	        ShowTrayMenu();
	    }
	    else
	    {
		HideTrayMenu();
	    }
        };
	// Subscribes for later toggles and runs once now, so the tray matches the current mode from
	// the start.
	RootBase.Instance.ServerModeChanged += showOrHideTray;
	showOrHideTray();
    }

    public void method_raise_app() // zalsabex:raise_app METHOD ON Services.ILocallyHostedClientApp
    {
        // Show comes first so a hidden window becomes visible before it is raised.
        Window.Show();
	Window.BringToFront();
    }

    public bool property_supports_android_raatserver_enabled // zalsabex:supports_android_raatserver_enabled PROPERTY ON Eldelin.Client.RootDesktop
    {
        get
        {
	    return false;
	}
    }

    public bool property_touchscreen_keyboard_is_showing // zalsabex:touchscreen_keyboard_is_showing PROPERTY ON Services.ILocallyHostedClientApp
    {
	get => Window.TouchscreenKeyboardIsShowing;
	set => Window.TouchscreenKeyboardIsShowing = value;
    }

    public bool property_enable_onscreen_keyboard // zalsabex:enable_onscreen_keyboard PROPERTY ON RootDesktop
    {
	get
	{
            return Settings.Get("enable_onscreen_keyboard") == "1";
	}

	// Persists the choice, applies it to the window at once and notifies listeners of this object.
	set
	{
	    if (value)
	    {
                Settings.Set("enable_onscreen_keyboard", "1");
	    }
	    else
	    {
                Settings.Remove("enable_onscreen_keyboard");
	    }

	    Window.ShowOnScreenKeyboard = value;

	    NotifyChanged(this);
	}
    }

    /// <summary>
    /// Pending startup file path; while it holds non-blank text, the drag-drop handlers refuse all
    /// input.
    /// </summary>
    public static string StartupPlayFile;

    /// <summary>
    /// Restores a minimized window and resets StartupPlayFile to empty, which lets drag-drop and
    /// the immediate PLAYFILE branch work again.
    /// </summary>
    public void method_play_initial_file()
    {
	if (Window.IsMinimized)
	{
	    Window.Restore();
	}

	string path = StartupPlayFile;
	StartupPlayFile = "";
	if (!string.IsNullOrEmpty(path))
	{
	    File.Exists(path);
	}
    }

    /// <summary>
    /// Plain commands are matched exactly and case-sensitively, prefixed commands carry their
    /// argument after the prefix, and unknown strings are ignored.
    /// </summary>
    private void ev_ipc_command(string s)
    {
        if (s == "QUIT")
	{
	    Quit();
	    return;
	}

	if (s == "RELAUNCH")
	{
	    // Schedules a relaunch, then quits through the normal close path.
	    Restart.RestartAppAfterShutdown();
	    Quit();
	    return;
	}
       
        if (s == "SHOW")
	{
	    Window.BringToFront();
	    return;
	}

        // PLAYFILE: is nine characters, so Substring(9) is the path. The path is handled at once
        // only when StartupPlayFile is exactly empty. Otherwise, including while it is still null
        // before any play call, the new path just replaces the stored one.
        if (s.StartsWith("PLAYFILE:", StringComparison.Ordinal))
	{
	    if (RootDesktop.StartupPlayFile == "")
	    {
                RootDesktop.StartupPlayFile = s.Substring(9);
	        method_play_initial_file();
	    }
	    else
	    {
                RootDesktop.StartupPlayFile = s.Substring(9);
	    }

	    return;
	}

	if (s == "MAXIMIZE")
	{
	    Window.BringToFront();
	    Window.Maximize();
            return;
	}

	if (s == "TOGGLEFULLSCREEN")
	{
	    if (Window.IsFullScreen)
	    {
	        Window.Restore();
	    }
	    else
	    {
	        Window.FullScreen();
	    }
	    return;
	}

	// Unlike TOGGLEFULLSCREEN, this never leaves full screen; if the window is already full screen
	// it is only raised.
	if (s == "FULLSCREEN")
	{
	    if (Window.IsFullScreen)
	    {
	        Window.BringToFront();
	    }
	    else
	    {
	        Window.FullScreen();
	    }
	    return;
	}
	
        // URI: is four characters. A non-empty remainder goes through the drop pipeline, so it
        // must pass ev_dragdrop_is_ok.
        if (s.StartsWith("URI:", StringComparison.Ordinal))
	{
	    string uri_arg = s.Substring(4);
	    if (!string.IsNullOrEmpty(uri_arg))
	    {
                OpenFile(uri_arg);
	    }
	}
    }

    public bool OpenFile(string path)
    {
        return OpenFiles(new string[] { path });
    }

    /// <summary>
    /// Simulates a drop. The acceptance check runs first, and only if at least one entry passes are
    /// the enter and dropped handlers called. Null input returns false.
    /// </summary>
    public bool OpenFiles(string[] paths)
    {
	if (paths == null)
	{
	    return false;
	}

	if (ev_dragdrop_is_ok(paths))
	{
	    ev_dragdrop_enter_exit(true);
	    return ev_dragdrop_dropped(paths);
	}
	return false;
    }

    // ----------------
    //  SAVED POSITION
    // ----------------

    EldelinRegistry _proppos = new EldelinRegistry("Client", "saved_window_pos");
    /// <summary>
    /// Id of the pending delayed-save timer, or 0 when none is scheduled.
    /// </summary>
    private int _savingposid = 0;

    /// <summary>
    /// Each call cancels the pending timer and starts a new one-second timer, so a burst of size or
    /// location events writes once, one second after the last. save_immediately bypasses the timer.
    /// </summary>
    private void ev_SavePosition(bool save_immediately, string reason)
    {
	if (save_immediately)
	{
            _SavePosition(reason);
	    return;
	}

        if (_savingposid != 0)
	{
	    Zendazo.Timers.Remove(_savingposid);
	}

        // NOTE: there is a bug in the version of the Tokitu app engine we
	// currently use that breaks maximize -> quit -> relaunch cycle if you
	// set the save delay too close to zero. My suspicion is that the Resize
	// callback gets executed after the QueueTask for Maximize, so it
	// instantly unmaximizes.  (Even though one second is probably too pessimistic.)
        _savingposid = Zendazo.Timers.AddOnce(1000, delegate(long blah)
	{
	    _SavePosition(reason);
	    _savingposid = 0;
	} );
    }

    /// <summary>
    /// Writes x|y|w|h for a normal window, or a mode letter in front of the last stored rectangle.
    /// Example: with 100|50|1024|768 stored, maximizing writes M100|50|1024|768. Going full screen
    /// from there strips the M and writes F100|50|1024|768, so the normal-size rectangle survives
    /// mode changes.
    /// </summary>
    private void _SavePosition(string reason)
    {
	if (Window.IsMinimized)
	{
            // Let's not save the position while we're minimized.
	    return;
	}

	string pos = "";
	if (Window.IsFullScreen)
	{
            pos = _proppos.String;
	    // Strips any earlier mode letter so letters never stack.
	    if (pos != null && pos.Length > 0)
	    {
		if (pos[0] == 'F' || pos[0] == 'M')
		{
		    pos = pos.Substring(1);
		}
	    }
	    pos = "F" + pos;
	}
	else if (Window.IsMaximized)
	{
            pos = _proppos.String;
	    if (pos != null && pos.Length > 0)
	    {
		if (pos[0] == 'F' || pos[0] == 'M')
		{
		    pos = pos.Substring(1);
		}
	    }
	    pos = "M" + pos;
	}
	else
	{
	    pos = $"{Window.Location.X}|{Window.Location.Y}|{Window.WindowSize.Width}|{Window.WindowSize.Height}";
	}

        Log.WriteDebug("[windowpos] saving pos=" + pos + " because " + reason);
        _proppos.String = pos;
    }

    /// <summary>
    /// Fallback placement, centered on the primary screen. Small screens (width at most 1024 or
    /// height at most 768) get up to 1024x640 and start maximized ('M'). Medium screens get up to
    /// 1024x768, and larger ones get 60% of each dimension.
    /// </summary>
    public (char mode, PointF p, SizeF s) DefaultRestorePosition
    {
	get
	{
            char outtype = ' ';
            SizeF screensize = Window.PrimaryScreenSize;
            Log.WriteDebug($"[windowpos] primary screen size={screensize}");

	    float width, height;
	    // A 1366x768 screen takes this branch: 1024x640 at (171, 64), mode M.
	    if (screensize.Width <= 1024 || screensize.Height <= 768)
	    {
		width = Math.Min(1024, screensize.Width);
		height = Math.Min(640, screensize.Height);
		outtype = 'M';
	    }
	    else
	    if (screensize.Width <= 1280+426 || screensize.Height <= 1280)
	    {
		// 1280+426 is 1706. A 1920x1080 screen lands here because its height is at most 1280:
		// 1024x768 at (448, 156).
		width = Math.Min(1024, screensize.Width);
		height = Math.Min(768, screensize.Height);
	    }
	    else
	    {
		// A 2560x1440 screen gives 1536x864 at (512, 288).
		width = (int)(screensize.Width * 0.6);
		height = (int)(screensize.Height * 0.6);
	    }

	    PointF outpos = new PointF((screensize.Width - width)/2, (screensize.Height - height)/2);
	    SizeF outss = new SizeF(width, height);

            Log.WriteDebug($"[windowpos] default p={outpos} default s={outss}");
	    return ( outtype, outpos, outss );
	}
    }

    /// <summary>
    /// Parses the saved text back into mode, position and size, falling back to
    /// DefaultRestorePosition on any failure. The mode is ' ' for a normal window and 'F' or 'M'
    /// otherwise.
    /// </summary>
    public (char mode, PointF p, SizeF s) GetRestorePosition()
    {
        char outtype = ' ';
        PointF outpos = new PointF(0, 0);
        SizeF outss = new SizeF(0, 0);
	bool failed = true;

        if (_proppos.Exists)
	{
            try
	    {
                string pos = _proppos.String;
                // Empty text makes pos[0] throw; the catch below handles that like any corrupt
                // value.
                if (pos[0] == 'F')
		{
		    outtype = pos[0];
		    pos = pos.Substring(1);
		}
                else
		if (pos[0] == 'M')
		{
		    outtype = pos[0];
		    pos = pos.Substring(1);
		}
		// Splits on | or, when no | is present, on commas. M100|50|1024|768 becomes mode M, point
		// (100, 50) and size 1024x768. Fewer than four fields or non-numeric text throws and lands
		// in the catch.
		string[] ssss = pos.Split(pos.Contains('|') ? new char[] { '|' } : new char[] { ',' });
                outpos = new PointF(Convert.ToSingle(ssss[0]), Convert.ToSingle(ssss[1]));
                outss = new SizeF(Convert.ToSingle(ssss[2]), Convert.ToSingle(ssss[3]));

		switch (outtype) // Just keep weird old F and M in the wrong place...
		{
		case 'F':
		case 'M':
		    break;
		default:
		    // Only a normal-mode rectangle must lie on the current desktop. An off-desktop one
		    // leaves failed set so the default is used, while the stored text is kept.
		    if (!Window.IsRectangleOnDesktop(outpos, outss))
		    {
		        goto done;
		    }
		    break;
		}

		failed = false;
            done: ;
	    }
	    catch (Exception e)
	    {
                Log.WriteDebug("[windowpos] caught exception, deleting \"saved_window_pos\"", e);
                // Corrupt saved text is deleted, so later reads go straight to the default.
                _proppos.Delete();
	    }
	}

        if (failed)
	{
            Log.WriteDebug("[windowpos] get restore pos failed, returning default pos");
	    ( outtype, outpos, outss ) = DefaultRestorePosition;
	}

        Log.WriteDebug($"[windowpos] get restore pos: mode={outtype}, p={outpos}, s={outss}");
        return (outtype, outpos, outss);
    }

    /// <summary>
    /// Location and size are set before showing and before any mode change, so the given rectangle
    /// becomes the window's normal placement. The maximize flag is applied after the fullscreen
    /// flag, so when both are true the mode becomes M.
    /// </summary>
    public void ShowWindow(char mode, PointF p, SizeF s, bool fullscreen = false, bool maximize = false, bool minimize = false)
    {
	Window.Location = p;
	Window.WindowSize = s;

	// When PathForResource returns null, no icon is set.
	string icon_location = Utils.PathForResource("icon.ico"); // Desktop only, Linux app references simple "icon"
	if (icon_location != null)
	{
	    System.Drawing.Icon icon = new Icon(icon_location);
	    Window.Icon = icon;
	}

	Window.Show();
	if (!minimize)
	{
	    Window.BringToFront();
	}

	if (fullscreen) mode = 'F';
	if (maximize) mode = 'M';

	if (mode == 'F')
	{
	    Window.FullScreen();
	}
	else
	if (mode == 'M')
	{
	    Window.Maximize();
	}

        // Jump-list tasks are added from a 100 ms one-shot timer rather than inline.
        CallingThread.Current.AddOneShotTimer(100, ShowJumpListTasks, null);

	// Minimizing comes last, after any mode change; BringToFront was already skipped above in this
	// case.
	if (minimize)
	{
	    Window.Minimize();
	}
    }

    /// <summary>
    /// Shows the window at the saved placement; the flags can force full screen, maximize or
    /// minimize.
    /// </summary>
    public void ShowWindow(bool fullscreen = false, bool maximize = false, bool minimize = false)
    {
        var rp = GetRestorePosition();
        ShowWindow(rp.mode, rp.p, rp.s, fullscreen, maximize, minimize);
    }

    /// <summary>
    /// The setter acts only when the requested value differs from the current state.
    /// </summary>
    public bool property_is_fullscreen // Expose IsFullScreen to javascrapt land
    {
	get => Window.IsFullScreen;
	set
	{
	    if (value && !Window.IsFullScreen)
	    {
                Window.FullScreen();
	    }
	    else
	    if (!value && Window.IsFullScreen)
	    {
                Window.Restore();
	    }
	}
    }

    /// <summary>
    /// cb runs once on the thread that called dumpxls. It receives path on success, or null when
    /// the write throws.
    /// </summary>
    public void dumpxls(string path, byte[] bytes, Action<string> cb)
    {
        // NOTE: We run on the JS thread here, so use a worker thread to write out the file
        // because the file write is blocking IO and will delay us from responding to events.

	CallingThread jsthread = CallingThread.Current;

	// jsthread was captured before queuing so the worker can post the result back to the original
	// thread.
	ThreadUtil.QueueUserWorkItem(delegate(object o)
	{
	    try
	    {
                Log.WriteDebug("[export/client] attempting to write out file: {0}", path);
                File.WriteAllBytes(path, bytes);
	    }
	    catch (Exception e)
	    {
                Debug.WriteWarning("dumping library excel file: " + e.ToString());

                jsthread.Post(() =>
                {
                    cb(null);
		});
                return;
	    }

            jsthread.Post(() =>
	    {
                cb(path);
	    });
	}, null, null);
    }


    /// <summary>
    /// Reports null through cb when the library cannot dump to Excel. Otherwise it builds a spec
    /// from the albums and passes the resulting bytes to dumpxls. One flag drives both name and
    /// composer ordering, and PreserveOrder is off.
    /// </summary>
    public void method_dump_xls_albums(IList<AlbumBase> albums, bool orderbylastname, Action<string> cb) // zalsabex:dump_xls_albums METHOD ON RootDesktop
    {
	if (!Broker.Library.SupportsDumpToExcel2)
	{
	    cb(null);
	    return;
	}

        var dumpspec = new DumpToExcelSpec();
        dumpspec.Albums = albums;
	dumpspec.OrderByLastFirstName = orderbylastname;
	dumpspec.OrderComposersByLastFirstName = orderbylastname;
	dumpspec.PreserveOrder = false;
	dumpspec.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;

        Broker.Library.DumpToExcel2(dumpspec, res =>
	{
	    if (res.IsSuccess)
	    {
                // DateTime.Now.Ticks gives each export a time-based file name.
                string filename = string.Format("LibraryAlbums-{0}{1}", DateTime.Now.Ticks, fix_excel_extension(res.Value.FileExtension));
                string outputpath = Path.Combine( Utils.GetDesktopDirectory(), filename);

                dumpxls(outputpath, res.Value.Data, resstr => cb(resstr));
	    }
	    else
	    {
		cb(null);
	    }
	});
    }

    /// <summary>
    /// Same flow as method_dump_xls_albums, filling Tracks and using the LibraryTracks- prefix.
    /// </summary>
    public void method_dump_xls_tracks(IList<TrackBase> tracks, bool orderbylastname, Action<string> cb) // zalsabex:dump_xls_tracks METHOD ON RootDesktop
    {
	if (!Broker.Library.SupportsDumpToExcel2)
	{
	    cb(null);
	    return;
	}

        var dumpspec = new DumpToExcelSpec();
        dumpspec.Tracks = tracks;
	dumpspec.OrderByLastFirstName = orderbylastname;
	dumpspec.OrderComposersByLastFirstName = orderbylastname;
	dumpspec.PreserveOrder = false;
	dumpspec.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;

        Broker.Library.DumpToExcel2(dumpspec, res =>
	{
	    if (res.IsSuccess)
	    {
                string filename = string.Format("LibraryTracks-{0}{1}", DateTime.Now.Ticks, fix_excel_extension(res.Value.FileExtension));
                string outputpath = Path.Combine( Utils.GetDesktopDirectory(), filename);

                dumpxls(outputpath, res.Value.Data, resstr => cb(resstr));
	    }
	    else
	    {
		cb(null);
	    }
	});
    }

    /// <summary>
    /// Same flow as method_dump_xls_albums, filling Performers and using the LibraryPerformers-
    /// prefix.
    /// </summary>
    public void method_dump_xls_performers(IList<PerformerBase> performers, bool orderbylastname, Action<string> cb) // zalsabex:dump_xls_performers METHOD ON RootDesktop
    {
	if (!Broker.Library.SupportsDumpToExcel2)
	{
	    cb(null);
	    return;
	}

        var dumpspec = new DumpToExcelSpec();
        dumpspec.Performers = performers;
	dumpspec.OrderByLastFirstName = orderbylastname;
	dumpspec.OrderComposersByLastFirstName = orderbylastname;
	dumpspec.PreserveOrder = false;
	dumpspec.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;

        Broker.Library.DumpToExcel2(dumpspec, res =>
	{
	    if (res.IsSuccess)
	    {
                string filename = string.Format("LibraryPerformers-{0}{1}", DateTime.Now.Ticks, fix_excel_extension(res.Value.FileExtension));
                string outputpath = Path.Combine( Utils.GetDesktopDirectory(), filename);

                dumpxls(outputpath, res.Value.Data, resstr => cb(resstr));
	    }
	    else
	    {
		cb(null);
	    }
	});
    }

    /// <summary>
    /// Same flow as method_dump_xls_albums, filling Works and using the LibraryWorks- prefix.
    /// </summary>
    public void method_dump_xls_works(IList<WorkBase> works, bool orderbylastname, Action<string> cb) // zalsabex:dump_xls_works METHOD ON RootDesktop
    {
	if (!Broker.Library.SupportsDumpToExcel2)
	{
	    cb(null);
	    return;
	}

        var dumpspec = new DumpToExcelSpec();
        dumpspec.Works = works;
	dumpspec.OrderByLastFirstName = orderbylastname;
	dumpspec.OrderComposersByLastFirstName = orderbylastname;
	dumpspec.PreserveOrder = false;
	dumpspec.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;

        Broker.Library.DumpToExcel2(dumpspec, res =>
	{
	    if (res.IsSuccess)
	    {
                string filename = string.Format("LibraryWorks-{0}{1}", DateTime.Now.Ticks, fix_excel_extension(res.Value.FileExtension));
                string outputpath = Path.Combine( Utils.GetDesktopDirectory(), filename);

                dumpxls(outputpath, res.Value.Data, resstr => cb(resstr));
	    }
	    else
	    {
		cb(null);
	    }
	});
    }

    //----------------------------------------------------------------
    //
    //  Playlist export.
    //
    //----------------------------------------------------------------

    public void method_dump_xls_playlists(IList<Playlist> playlists, bool orderbylastname, Action<string> cb) // zalsabex:dump_xls_playlists METHOD ON RootDesktop
    {
	// Exports playlists one at a time. spin takes the next playlist, fetches its items, dumps them
	// and recurses from each completion callback, so only one request or file write runs at a
	// time. A failure at any step skips to the next playlist.
	Queue<Playlist> workqueue = new Queue<Playlist>(playlists);
	string outputpath = null;

	Action spin = null;
	spin = () =>
	{
	    Log.WriteDebug("[export/client/soundiiz] playlist export, spinning, remaining count: {0}", workqueue.Count);

	    if (workqueue.Count == 0)
	    {
		// cb gets the result of the last completed write: its path, or null if that write failed.
		// It is null when nothing was written, including for an empty list.
		cb(outputpath);
		return;
	    }

	    var playlist = workqueue.Dequeue();

	    playlist.GetItemsForPlayback(null, pres =>
	    {
		if (pres.IsFailure)
		{
		    spin();
		    return;
		}

		// Each playback item contributes its Track, in playlist order.
		var tracks = pres.Value.Select(x => x.Track).ToList();

                var dumpspec = new DumpToExcelSpec();
                dumpspec.OrderByLastFirstName = orderbylastname;
	        dumpspec.OrderComposersByLastFirstName = orderbylastname;
	        dumpspec.PreserveOrder = true; /* PLAYLIST override */
	        dumpspec.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;

		dumpspec.Tracks = tracks.Select(x => (TrackBase)x).ToList();

                Broker.Library.DumpToExcel2(dumpspec, res =>
	        {
	            if (res.IsSuccess)
	            {
                        string filename = string.Format("{0}", playlist.Name);
                        // The file is named after the playlist with its name cleaned for use in a
                        // path. makepathunique adds a number when a file already exists, so
                        // playlists with the same name don't overwrite each other.
                        string filepath = makepathunique(Utils.GetDesktopDirectory(), ExportUtils.CleanPathComponent(filename), res.Value.FileExtension);

                        dumpxls(filepath, res.Value.Data, resstr =>
			{
                            // Overwritten on every write, so the final callback reports the last
                            // one.
                            outputpath = resstr;
                            spin();
			});
	            }
	            else
	            {
		        spin();
	            }
	        });
	    });
	};

        spin();
    }

    //----------------------------------------------------------------
    //
    //  Soundiiz export.
    //
    //----------------------------------------------------------------

    private string makepathunique(string dir, string filename, string extension)
    {
        // Tries name plus extension, then name (2), name (3) and so on until no existing file
        // matches; the extension is appended as given. Example: filename Mix and extension .csv,
        // with Mix.csv present, returns Mix (2).csv.
        int num = 2;
        string outputpath = Path.Combine(dir, filename + extension);
	while (true)
	{
            if (!File.Exists(Path.Combine(dir, outputpath)))
	    {
                return outputpath;
	    }

            outputpath = Path.Combine(dir, filename + " (" + num + ")" + extension);
	    ++num;
	}
    }

    /// <summary>
    /// After logging, dumps through the broker and writes a date-stamped file; a second export on
    /// the same day gets a numbered name from makepathunique.
    /// </summary>
    public void method_dump_soundiiz_tracks(IList<TrackBase> tracks, Action<string> cb) // zalsabex:dump_soundiiz_tracks METHOD ON RootDesktop
    {
	// For temporary debugging help (we don't have a bungee console app anymore...)
	foreach (var track in tracks)
	{
	    Log.WriteDebug("[export/client/soundiiz] track: {0}, id: {1}", track, track.TrackId);
	}

	Broker.Library.DumpTracksSoundiiz(tracks, res =>
	{
	    if (res.IsSuccess)
	    {
                // yyyy-MM-dd stamps only the day, unlike the tick-stamped Excel names.
                string filename = string.Format("TracksForSoundiiz-{0}", DateTime.Now.ToString("yyyy-MM-dd"));
                string outputpath = makepathunique( Utils.GetDesktopDirectory(), filename, res.Value.FileExtension );

	        dumpxls( outputpath, res.Value.Data, resstr => { cb( resstr ); } );
	    }
	    else
	    {
		cb(null);
	    }
	} );
    }

    /// <summary>
    /// Same as method_dump_soundiiz_tracks without the logging, for albums.
    /// </summary>
    public void method_dump_soundiiz_albums(IList<AlbumBase> albums, Action<string> cb) // zalsabex:dump_soundiiz_albums METHOD ON RootDesktop
    {
	Broker.Library.DumpAlbumsSoundiiz(albums, res =>
	{
	    if (res.IsSuccess)
	    {
                string filename = string.Format("AlbumsForSoundiiz-{0}", DateTime.Now.ToString("yyyy-MM-dd"));
                string outputpath = makepathunique( Utils.GetDesktopDirectory(), filename, res.Value.FileExtension );

	        dumpxls( outputpath, res.Value.Data, resstr => { cb( resstr ); } );
	    }
	    else
	    {
		cb(null);
	    }
	} );
    }

    /// <summary>
    /// Same as method_dump_soundiiz_tracks without the logging, for performers.
    /// </summary>
    public void method_dump_soundiiz_performers(IList<PerformerBase> performers, Action<string> cb) // zalsabex:dump_soundiiz_performers METHOD ON RootDesktop
    {
	Broker.Library.DumpPerformersSoundiiz(performers, res =>
	{
	    if (res.IsSuccess)
	    {
                string filename = string.Format("PerformersForSoundiiz-{0}", DateTime.Now.ToString("yyyy-MM-dd"));
                string outputpath = makepathunique( Utils.GetDesktopDirectory(), filename, res.Value.FileExtension );

	        dumpxls( outputpath, res.Value.Data, resstr => { cb( resstr ); } );
	    }
	    else
	    {
		cb(null);
	    }
	} );
    }

    /// <summary>
    /// Same sequential spin pattern as method_dump_xls_playlists, but the broker dumps each
    /// playlist directly without fetching its items first.
    /// </summary>
    public void method_dump_soundiiz_playlists(IList<Playlist> playlists, Action<string> cb) // zalsabex:dump_soundiiz_playlists METHOD ON RootDesktop
    {
        Queue<Playlist> workqueue = new Queue<Playlist>(playlists);
	string outputpath = null;

	Action spin = null;
	spin = () =>
	{
	    Log.WriteDebug("[export/client/soundiiz] playlist export, spinning, remaining count: {0}", workqueue.Count);

	    if (workqueue.Count == 0)
	    {
		cb(outputpath);
		return;
	    }

	    Playlist pl = workqueue.Dequeue();

	    Broker.Library.DumpPlaylistSoundiiz(pl, res =>
	    {
	        if (res.IsSuccess)
	        {
                    string filename = string.Format("{0}", pl.Name);
                    string filepath = makepathunique( Utils.GetDesktopDirectory(), ExportUtils.CleanPathComponent(filename), res.Value.FileExtension );

	            dumpxls(filepath, res.Value.Data, resstr =>
		    {
		        outputpath = resstr;
		        spin();
		    } );
	        }
	        else
	        {
		    spin();
	        }
	    } );
	};

        spin();
    }




    // --------------
    //  IPC MESSAGES
    // --------------

    private IDisposable _ipc;
    /// <summary>
    /// Set by Quit so ev_IsOkToClose lets the close through even in server mode.
    /// </summary>
    private bool _quitting = false;


    // ---------------
    //  FILE HANDLING
    // ---------------

    public bool ev_openfile(string path)
    {
        return false;
    }

    public bool ev_dragdrop_is_ok(string[] paths_or_urls)
    {
	if (!string.IsNullOrWhiteSpace(StartupPlayFile))
	{
	    return false;
	}

	// This is a workaround for Manjaro. It will send an intent when its installer restarts us after install
	// The OnNewIntent interface to us after install seems to send a single token object, and it's not one of our standard file/url vectors, so ignore it.
	if (paths_or_urls.Length == 1 && paths_or_urls[0].EndsWith(".exe", StringComparison.Ordinal))
	{
	    return false;
	}

	bool isok = false;
	foreach (var path_or_url in paths_or_urls)
	{
	    if (Directory.Exists(path_or_url))
	    {
                Log.WriteInfo("[dragdrop] OK \"{0}\"", path_or_url);
	        isok = true;
	        continue;
	    }

	    if (File.Exists(path_or_url))
	    {
                Log.WriteInfo("[dragdrop] OK \"{0}\"", path_or_url);
                isok = true;
	        continue;
	    }
	    
	    if (path_or_url.ToLower().StartsWith("zalsabex://", StringComparison.Ordinal))
	    {
                Log.WriteInfo("[dragdrop] OK \"{0}\"", path_or_url);
                isok = true;
	        continue;
	    }

	    if (path_or_url.ToLower().StartsWith("http://", StringComparison.Ordinal))
	    {
                Log.WriteInfo("[dragdrop] OK \"{0}\"", path_or_url);
                isok = true;
	        continue;
	    }

	    if (path_or_url.ToLower().StartsWith("https://", StringComparison.Ordinal))
	    {
                Log.WriteInfo("[dragdrop] OK \"{0}\"", path_or_url);
                isok = true;
	        continue;
	    }

            Log.WriteInfo("[dragdrop] NOT OK \"{0}\"", path_or_url);
	}
	return isok;
    }

    public void ev_dragdrop_enter_exit(bool entered)
    {
        if (string.IsNullOrWhiteSpace(StartupPlayFile))
	{
	}
    }

    /// <summary>
    /// Re-checks the pending startup file, raises the window, computes a shared path prefix, sorts
    /// entries into files and directories and hands each list to its callback. Returns true if any
    /// entry was used.
    /// </summary>
    public bool ev_dragdrop_dropped(string[] paths_or_urls)
    {
	if (!string.IsNullOrWhiteSpace(StartupPlayFile))
	{
            return false;
	}

	Window.BringToFront();
	bool isok = false;

	var splitstrings_array = new List<string[]>();
	int mindepth = int.MaxValue;
	// Web URLs are left out of the prefix computation; every other entry is split on both
	// separator characters.
	for (int i = 0; i < paths_or_urls.Length; ++i)
	{
	    string url = paths_or_urls[i];
	    string url_temp = url.ToLower();
	    if (url_temp.StartsWith("http://", StringComparison.Ordinal) || url_temp.StartsWith("https://", StringComparison.Ordinal))
	    {
	        // do nothing
	    }
	    else
	    {
		string[] split = url.Split([Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar]);
		mindepth = Math.Min(split.Length, mindepth);
	        splitstrings_array.Add(split);
	    }
	}

        // Collect the common prefix len of the paths to pass on back to the server
	int commonprefixlen = 0;
	// Counts the leading components shared by all split entries, never including an entry's last
	// component because of mindepth - 1. Example: C:\Music\A\1.flac and C:\Music\B give mindepth
	// 3. C: and Music match, giving 3 + 6 = 9, the length of C:\Music\.
	for (int j = 0; j < mindepth - 1 && splitstrings_array.Count > 0; ++j)
	{
	    string[] on0 = splitstrings_array[0];

	    foreach (string[] s in splitstrings_array)
	    {
	        if (s[j] != on0[j])
		{
		    goto stop;
		}
	    }

	    commonprefixlen += on0[j].Length + 1; // (add one for the trailing path separator char)
	}
	stop:

	// We want to present the files in a nice order, so separate the files and folders
	// here to make them easier to handle on the server
	var filelist = new List<string>();
	var dirlist = new List<string>();

	for (int i = 0; i < paths_or_urls.Length; ++i)
	{
	    string path_or_url = paths_or_urls[i];

	    Log.WriteInfo("[dragdrop] DROPPED {0}", path_or_url);
	    if (Directory.Exists(path_or_url))
	    {
	        dirlist.Add(path_or_url);
	        isok = true;
	        continue;
	    }

	    if (File.Exists(path_or_url))
	    {
	        filelist.Add(path_or_url);
	        isok = true;
	        continue;
	    }
	    
	    if (path_or_url.ToLower().StartsWith("http://", StringComparison.Ordinal))
	    {
	        filelist.Add(path_or_url);
	        isok = true;
	        continue;
	    }

	    if (path_or_url.ToLower().StartsWith("zalsabex://", StringComparison.Ordinal))
	    {
                _ParseBackToAppUrl(path_or_url);
	        isok = true;
	        continue;
	    }

	    if (path_or_url.ToLower().StartsWith("https://", StringComparison.Ordinal))
	    {
	        filelist.Add(path_or_url);
	        isok = true;
	        continue;
	    }
	}

	Window.HideTextInput();
	Window.HidePasswordInput();

	// Files are delivered before directories; if no callback is set, that list is discarded.
	if (filelist.Count > 0 && property_new_files_callback != null)
	{
	    property_new_files_callback(filelist, commonprefixlen);
	}

	if (dirlist.Count > 0 && property_new_directory_callback != null)
	{
            property_new_directory_callback(dirlist, commonprefixlen);
	}

	return isok;
    }

    public delegate void AddDirectoryCallback(List<string> dir, int commonprefixlen);
    /// <summary>
    /// Settable from outside but with a private getter, so only this class invokes it.
    /// </summary>
    public AddDirectoryCallback property_new_directory_callback { private get; set; }

    public delegate void AddFilesCallback(IList<string> files, int commonprefixlen);
    public AddFilesCallback property_new_files_callback { private get; set; }


    public void method_quit() // zalsabex:quit METHOD ON RootDesktop
    {
        ForceClose();
    }

    public override void ForceClose()
    {
	base.ForceClose();
    }

    /// <summary>
    /// Start-at-login is a value named Eldelin under the current user's Run key, holding the
    /// startup exe path plus -minimize. The getter reports true only on an exact text match, and
    /// any registry failure reads as false.
    /// </summary>
    public bool LaunchAtLogin
    {
	get
	{
	    string val = Utils.ApplicationStartupExePath + " -minimize";
	    try
	    {
                return (string)Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run").GetValue("Eldelin") == val;
	    }
	    catch
	    {
	    }
	    return false;
	}
	set
	{
	    // Registry errors are swallowed in both branches, so a failed change is silent.
	    // DeleteValue with false does not throw when the value is absent.
	    string val = Utils.ApplicationStartupExePath + " -minimize";
	    if (value)
	    {
		try
		{
                    Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true).SetValue("Eldelin", val);
		}
		catch
		{
		}
	    }
	    else
	    {
		try
		{
                    Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true).DeleteValue("Eldelin", false);
		}
		catch
		{
		}
	    }
	}
    }

    public void ShowTrayMenu()
    {
    }

    public void HideTrayMenu()
    {
    }

    /// <summary>
    /// Disposes the IPC server at most once and clears the field, so repeated calls do nothing.
    /// </summary>
    public void CloseIPC()
    {
        if (_ipc != null)
        {
            _ipc.Dispose();
            _ipc = null;
        }
    }
    public void Quit()
    {
        _quitting = true;

        Window.Close();
    }

    /// <summary>
    /// An explicit Quit or a system shutdown disposes the IPC server and allows the close. In
    /// server mode the window goes to the tray and the close is refused; otherwise the close
    /// proceeds.
    /// </summary>
    private bool ev_IsOkToClose(bool isshutdown) // Called just before OS window event, so we can do related stuff if we must
    {
        if (_quitting || isshutdown) // user preference to close vs. just put in system tray
        {
            if (_ipc != null)
            {
                _ipc.Dispose();
                _ipc = null;
            }
	    return true;
        }
	else
	if (ServerMode)
	{
	    Window.MinimizeToTray();
	    return false;
	}
	else
	{
	    return true;
	}
    }

    private void UpdateChromeDarkness()
    {
	// Chrome is dark only when a current theme exists and reports IsDark; a missing theme source
	// or theme means light.
	Window.SetChromeDark(Themes?.CurrentTheme?.IsDark == true);
    }

    /// <summary>
    /// Adds two taskbar tasks that launch the entry assembly again with -togglefullscreen or -quit.
    /// When a modifier is set, they also pass -app= followed by the app name modifier without its
    /// first character. Each add and refresh has its own try, so one failing does not block the
    /// other.
    /// </summary>
    private void ShowJumpListTasks()
    {
        if (TaskbarManager.IsPlatformSupported)
        {
            var jumpList = JumpList.CreateJumpList();
            string assemblylocation = Assembly.GetEntryAssembly().Location;
            string modifierarg = "";
            if (Utils.AppNameModifier != "")
            {
                modifierarg = "-app=" + Utils.AppNameModifier.Substring(1);
            }

	    {
                string argsastext = modifierarg + " -togglefullscreen";
	        try
		{
                    jumpList.AddUserTasks(new JumpListLink(assemblylocation, LoadContext.GetStr("hostlabel__taskbar_toggle_fullscreen").Value) { Arguments = argsastext });
                    jumpList.Refresh();
		}
	        catch
		{
		}

                argsastext = modifierarg + " -quit";
	        try
		{
                    jumpList.AddUserTasks(new JumpListLink(assemblylocation, LoadContext.GetStr("hostlabel__taskbar_quit").Value) { Arguments = argsastext });
                    jumpList.Refresh();
		}
	        catch
		{
		}
	    }
	}
    }
}
