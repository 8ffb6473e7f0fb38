/*
 * Implements the desktop host on top of RootBase: it wires the native window to the shared root,
 * keeps the window position across runs, exports library data to files on the desktop, and accepts
 * commands from other processes and from drag-and-drop. Window move and resize events feed a
 * one-second debounced save into a registry string, and GetRestorePosition reads that string back
 * for ShowWindow on the next launch. Exports ask the broker's library for file bytes, then dumpxls
 * writes them on a worker thread and posts the result back to the calling thread. IPC commands and
 * OpenFile both go through the same drag-and-drop check-then-drop path. The static StartupPlayFile
 * blocks drops while it holds a path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Base;
using Zendazo;
using Microsoft.Win32;
using global::CalriRio;
using Zalsabex.Broker.Api;
using Microsoft.WindowsAPICodePack.Taskbar;
using Engine = global::QuameRio;

namespace Zalsabex.Client
{
    public abstract partial class RootDesktop : RootBase
    {
        /// <summary>
        /// Set once in the constructor, after the RootBase constructor has run. Because RootBase
        /// throws on a second construction, this line is reached at most once per process.
        /// </summary>
        public static RootDesktop Instance;
        public Zalsabex.Client.Models.Export Export;
        /// <summary>
        /// Separator for the saved window position. GetRestorePosition splits on '|' when the
        /// string contains one and on ',' otherwise, so both forms can be read back, but
        /// _SavePosition only writes the '|' form.
        /// </summary>
        private static readonly char[] _pipe = new char[]{'|'};

        private static readonly char[] _comma = new char[]{','};

        /// <summary>
        /// Path of a file waiting to be played. While it holds non-whitespace text,
        /// ev_dragdrop_is_ok and ev_dragdrop_dropped refuse every drop. method_play_initial_file
        /// resets it to an empty string, and ev_ipc_command compares it against "" to decide
        /// whether to play at once.
        /// </summary>
        public static string StartupPlayFile;

        /// <summary>
        /// Handle to the IPC server. It is disposed and set to null by CloseIPC, or by
        /// ev_IsOkToClose when the app is really closing, so it is disposed at most once.
        /// </summary>
        private IDisposable _ipc;
        /// <summary>
        /// Timer id of the pending debounced position save. Zero means no save is scheduled.
        /// </summary>
        private int _savingposid;
        /// <summary>
        /// Set by Quit just before closing, so ev_IsOkToClose lets the window close even in server
        /// mode instead of minimizing it to the tray.
        /// </summary>
        private bool _quitting;
        /// <summary>
        /// Registry-backed saved position. The value is "X|Y|W|H", optionally prefixed with 'F'
        /// (full screen) or 'M' (maximized).
        /// </summary>
        private Eldelin.EldelinRegistry _proppos = new Eldelin.EldelinRegistry("Client", "saved_window_pos");

        public RootDesktop(string branding, QuameRio.Window w, QuameRio.Engine e, QuameRio.LoadContext lc) : base(branding, w, e, lc)
        {
            // The base constructor has already run at this point, so Themes, Settings, Analytics
            // wiring and the global scope all exist when the handlers below are attached.
            RootDesktop.Instance = this;
            // Window drops go to the same three handlers that DropPaths calls, so files opened by
            // IPC or OpenFile follow the same rules as files dropped on the window.
            base.Window.SetDragDropHandlers(new QuameRio.DragDropIsOkHandler(this.ev_dragdrop_is_ok), new QuameRio.DragDropEnterExitHandler(this.ev_dragdrop_enter_exit), new QuameRio.DragDropDroppedHandler(this.ev_dragdrop_dropped));
            base.Window.Title = Zalsabex.AppEnvironment.AppTitle;
            if (TaskbarManager.IsPlatformSupported)
            {
                TaskbarManager.Instance.ApplicationId = Zalsabex.AppEnvironment.AppNameWithModifier;
            }
            // A theme change recomputes whether the window chrome is dark. The direct call after
            // this block applies the current theme once, because the handler only runs on later
            // changes.
            if (base.Themes != null)
            {
                base.Themes.Changed += new DataSourceChangedDelegate((IDataSource nevent) =>
                {
                    this.Adjust_FormIsDark();
                });
            }
            this.Adjust_FormIsDark();
            // Closing is not always allowed. The handler may turn a close into minimize-to-tray,
            // as ev_IsOkToClose shows.
            base.Window.SetIsOkToCloseHandler(new QuameRio.WindowClosingHandler(this.ev_IsOkToClose));
            // Two separate size handlers run in turn. The first republishes this object so scripts
            // see the new size, and the second schedules a debounced position save.
            base.Window.SizeChanged += delegate()
            {
                base.NotifyChanged(this);
            };
            base.Window.SizeChanged += delegate()
            {
                this.ev_SavePosition(false, string.Format("size changed to {0}", base.Window.WindowSize));
            };
            base.Window.LocationChanged += delegate()
            {
                this.ev_SavePosition(false, string.Format("location changed to {0}", base.Window.Location));
            };
            // On close the position is saved immediately instead of through the one-second timer,
            // which would not fire once the window is gone. Each analytics flush has its own try
            // block, so a failure in one still lets the broker shutdown notice and the event
            // manager shutdown run.
            base.Window.Closed += delegate()
            {
                this.ev_SavePosition(true, "closing window");
                try
                {
                    Zalsabex.Client.Models.Analytics.FlushSearches();
                }
                catch (Exception ex)
                {
                    Log.WriteWarning(string.Format("[analytics] failed to flush searches on shutdown: {0}", ex));
                }
                try
                {
                    // Analytics stays null until a script first asks for it, because RootBase
                    // creates it lazily through the global scope. In that case there is no final
                    // page view to flush.
                    Zalsabex.Client.Models.Analytics analytics = this.Analytics;
                    if (analytics != null)
                    {
                        analytics.method_flush_final_page_view();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteWarning(string.Format("[analytics] failed to flush final page view on shutdown: {0}", ex));
                }
                if (this.LocalBroker != null)
                {
                    this.LocalBroker.NotifyShutdown();
                }
                // The helper server process is only killed when running from a development
                // directory. Otherwise it is left running after the client closes.
                if (Zalsabex.AppEnvironment.IsInDevDirectory())
                {
                    Zalsabex.VelneNiaRunner.Kill();
                }
                // The shutdown event is reported, flushed, and then the closing thread waits 500
                // ms before the event manager is disposed. Dispose comes last so the report and
                // flush are issued first.
                Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event[]
                {
                    new Zalsabex.Analytics.Event
                    {
                        Type = "app.shutdown"
                    }
                });
                Zalsabex.Analytics.EventManager.Instance.Flush();
                Thread.Sleep(500);
                Zalsabex.Analytics.EventManager.Instance.Dispose();
            };
            // Export exists only on the desktop host. It is placed in the same global scope
            // RootBase fills, under the "export" key, so scripts reach it like the other objects.
            this.Export = new Zalsabex.Client.Models.Export(this);
            ((IScope)base.LoadContext.BrooContext.GlobalScope).Set("export", this.Export);
            // The channel name combines the app name, a fixed "-main-host" part and the app name
            // modifier, so differently modified installs listen on different channels. Incoming
            // text commands are handled by ev_ipc_command.
            this._ipc = Zalsabex.IPC.CreateServer(Zalsabex.AppEnvironment.AppName + "-main-host" + Zalsabex.AppEnvironment.AppNameModifier, new Zalsabex.IPC.MessageHandler(this.ev_ipc_command));
            // The on-screen keyboard is turned on only when the setting is exactly "1". A missing
            // key means off.
            base.Window.ShowOnScreenKeyboard = (base.Settings.Get("enable_onscreen_keyboard") == "1");
            // Server mode always starts off here. The action below shows or hides the tray menu on
            // every later change, and it is also called once directly so the tray already matches
            // the starting value.
            RootBase.Instance.ServerMode = false;
            Action action = delegate()
            {
                if (RootBase.Instance.ServerMode)
                {
                    this.ShowTrayMenu();
                    return;
                }
                this.HideTrayMenu();
            };

            RootBase.Instance.ServerModeChanged += action;
            action();
        }

        public void method_raise_app()
        {
            // The window is shown first, in case it is hidden or in the tray, and then brought to
            // the front.
            base.Window.Show();
            base.Window.BringToFront();
        }

        public bool property_supports_android_raatserver_enabled
        {
            get { return false; }
        }

        /// <summary>
        /// Passes straight through to the window, with no notification to scripts.
        /// </summary>
        public bool property_touchscreen_keyboard_is_showing
        {
            get{ return base.Window.TouchscreenKeyboardIsShowing; }
            set{ base.Window.TouchscreenKeyboardIsShowing = value; }
        }

        /// <summary>
        /// Off is stored by removing the key rather than writing "0", so both a missing key and any
        /// value other than "1" read as off. The setter also applies the value to the window and
        /// notifies scripts.
        /// </summary>
        public bool property_enable_onscreen_keyboard
        {
            get
            {
                return base.Settings.Get("enable_onscreen_keyboard") == "1";
            }
            set
            {
                if (value)
                {
                    base.Settings.Set("enable_onscreen_keyboard", "1");
                }
                else
                {
                    base.Settings.Remove("enable_onscreen_keyboard");
                }
                base.Window.ShowOnScreenKeyboard = value;
                base.NotifyChanged(this);
            }
        }

        public void method_play_initial_file()
        {
            // A minimized window is restored first, so the user can see what is being played.
            if (base.Window.IsMinimized)
            {
                base.Window.Restore();
            }
            string text = StartupPlayFile;
            // The pending path is cleared before it is used. That reopens drag-and-drop and tells
            // ev_ipc_command that the next PLAYFILE command should be handled at once.
            StartupPlayFile = "";

            if (!string.IsNullOrEmpty(text))
            {
                File.Exists(text);
            }
        }

        public override void ForceClose()
        {
            base.ForceClose();
        }

        /// <summary>
        /// Goes through ForceClose rather than Quit, so _quitting is not set on this path.
        /// </summary>
        public void method_quit()
        {
            ForceClose();
        }

        /// <summary>
        /// Launch at login is stored as a value in the current user's Run key. The getter returns
        /// true only when the stored command equals the startup exe path plus " -minimize" exactly.
        /// Any exception, including a missing key, makes it read as false.
        /// </summary>
        public bool LaunchAtLogin
        {
            get
            {
                string b = Zalsabex.AppEnvironment.ApplicationStartupExePath + " -minimize";
                try
                {
                    return (string)Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run").GetValue("Eldelin") == b;
                }
                catch
                {
                }
                return false;
            }
            // Enabling writes the command and disabling deletes the value. DeleteValue with false
            // does not throw when the value is absent, and every other error is swallowed, so the
            // setter never throws.
            set
            {
                string text = Zalsabex.AppEnvironment.ApplicationStartupExePath + " -minimize";
                if (value)
                {
                    try
                    {
                        Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true).SetValue("Eldelin", text);
                        return;
                    }
                    catch
                    {
                        return;
                    }
                }
                try
                {
                    Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true).DeleteValue("Eldelin", false);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Mode is ' ' for a normal window, 'F' for full screen or 'M' for maximized. The
        /// fullscreen and maximize flags override it, and maximize is checked second, so with both
        /// set the window maximizes. For example, mode ' ' with fullscreen and maximize both true
        /// becomes 'M'. With minimize set the window is not brought to the front, and it is
        /// minimized only after the mode is applied.
        /// </summary>
        public void ShowWindow(char mode, QuameRio.PointF p, QuameRio.SizeF s, bool fullscreen = false, bool maximize = false, bool minimize = false, bool hidden = false, QuameRio.SizeF? sizeoverride = null)
        {
            if (sizeoverride != null)
            {
                s = sizeoverride.Value;
            }
            // A hidden start only sets the size and records it as launch geometry. Location, icon,
            // mode and the jump-list timer are all skipped.
            if (hidden)
            {
                base.Window.WindowSize = s;
                base.Window.ShowHidden();
                global::QuameRio.WindowLaunchGeometry.Size = new global::QuameRio.SizeF?(base.Window.WindowSize);
                return;
            }
            base.Window.Location = p;
            base.Window.WindowSize = s;
            global::QuameRio.WindowLaunchGeometry.Size = new global::QuameRio.SizeF?(base.Window.WindowSize);
            // The icon is applied only when the resource path resolves. Otherwise the window keeps
            // its current icon.
            string text = Zalsabex.AppEnvironment.PathForResource("icon.ico", false);
            if (text != null)
            {
                Icon icon = new Icon(text);
                base.Window.Icon = icon;
            }
            base.Window.Show();
            if (!minimize)
            {
                base.Window.BringToFront();
            }
            if (fullscreen)
            {
                mode = 'F';
            }
            if (maximize)
            {
                mode = 'M';
            }
            if (mode == 'F')
            {
                base.Window.FullScreen();
            }
            else if (mode == 'M')
            {
                base.Window.Maximize();
            }
            // The jump list is built 100 ms after the window is shown, through _initialized, on
            // the current thread.
            Zalsabex.CallingThread.Current.AddOneShotTimer(100L, new Action(this._initialized), null);
            if (minimize)
            {
                base.Window.Minimize();
            }
        }

        public void ShowWindow(bool fullscreen = false, bool maximize = false, bool minimize = false, bool hidden = false, QuameRio.SizeF? sizeoverride = null)
        {
            // Uses the saved position when it is valid and the screen-based default otherwise. The
            // mode char it returns can still be overridden by the flags.
            ValueTuple<char, QuameRio.PointF, QuameRio.SizeF> restorePosition = this.GetRestorePosition();
            char item = restorePosition.Item1;
            QuameRio.PointF item2 = restorePosition.Item2;
            QuameRio.SizeF item3 = restorePosition.Item3;
            this.ShowWindow(item, item2, item3, fullscreen, maximize, minimize, hidden, sizeoverride);
        }

        /// <summary>
        /// The setter acts only when the requested state differs from the current one. Leaving full
        /// screen calls Restore.
        /// </summary>
        public bool property_is_fullscreen
        {
            get { return base.Window.IsFullScreen; }
            set
            {
                if (value && !base.Window.IsFullScreen)
                {
                    base.Window.FullScreen();
                    return;
                }
                if (!value && base.Window.IsFullScreen)
                {
                    base.Window.Restore();
                }
            }
        }

        /// <summary>
        /// The callback is always called exactly once: with the path after a successful write, or
        /// with null after any write exception. The calling thread is captured before the work is
        /// queued, so the callback is posted back to it rather than run on the worker.
        /// </summary>
        public void dumpxls(string path, byte[] bytes, Action<string> cb)
        {
            var ctx = CallingThread.Current;
            global::ThreadUtil.QueueUserWorkItem(delegate(object o)
            {
                try
                {
                    Log.WriteDebug("[export/client] attempting to write out file: {0}", path);
                    File.WriteAllBytes(path, bytes);
                }
                catch (Exception ex)
                {
                    Eldelin.Debug.WriteWarning("dumping library excel file: " + ex.ToString());
                    ctx.Post(delegate
                    {
                        cb(null);
                    }, null, null);
                    return;
                }
                ctx.Post(delegate
                {
                    cb(path);
                }, null, null);
            }, null, null);
        }

        /// <summary>
        /// Without DumpToExcel2 support the callback runs at once with NotSupported. Otherwise the
        /// callback gets the path and Success, null and UnexpectedError when the write fails, or
        /// null and the broker's status when the export fails. The file goes to the desktop as
        /// LibraryAlbums-&lt;ticks&gt;&lt;extension&gt;, and the tick count keeps names apart
        /// between exports.
        /// </summary>
        public void method_dump_xls_albums(IList<AlbumBase> albums, bool orderbylastname, Action<string, string> cb)
        {
            if (!base.Broker.Library.SupportsDumpToExcel2)
            {
                cb(null, Status.NotSupported);
                return;
            }
            DumpToExcelSpec spec = new DumpToExcelSpec();
            spec.Albums = albums;
            // A single flag controls both the person ordering and the composer ordering.
            // PreserveOrder is false, so the broker may reorder the rows.
            spec.OrderByLastFirstName = orderbylastname;
            spec.OrderComposersByLastFirstName = orderbylastname;
            spec.PreserveOrder = false;
            spec.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;
            base.Broker.Library.DumpToExcel2(spec, delegate(Result<DumpToExcelResult> res)
            {
                if (res.IsSuccess)
                {
                    string fileName = string.Format("LibraryAlbums-{0}{1}", DateTime.Now.Ticks, base.fix_excel_extension(res.Value.FileExtension));
                    string arg = Path.Combine(Zalsabex.AppEnvironment.GetDesktopDirectory(), fileName);
                    dumpxls(arg, res.Value.Data, delegate(string p)
                    {
                        cb(p, (p == null) ? Status.UnexpectedError : Status.Success);
                    });
                    return;
                }
                cb(null, res.Status);
            });
        }

        /// <summary>
        /// Same flow and callback contract as the album export, with the file named
        /// LibraryTracks-&lt;ticks&gt;.
        /// </summary>
        public void method_dump_xls_tracks(IList<TrackBase> tracks, bool orderbylastname, Action<string, string> cb)
        {
            if (!base.Broker.Library.SupportsDumpToExcel2)
            {
                cb(null, Status.NotSupported);
                return;
            }
            DumpToExcelSpec spec = new DumpToExcelSpec();
            spec.Tracks = tracks;
            spec.OrderByLastFirstName = orderbylastname;
            spec.OrderComposersByLastFirstName = orderbylastname;
            spec.PreserveOrder = false;
            spec.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;
            base.Broker.Library.DumpToExcel2(spec, delegate(Result<DumpToExcelResult> res)
            {
                if (res.IsSuccess)
                {
                    string fileName = string.Format("LibraryTracks-{0}{1}", DateTime.Now.Ticks, base.fix_excel_extension(res.Value.FileExtension));
                    string arg = Path.Combine(Zalsabex.AppEnvironment.GetDesktopDirectory(), fileName);
                    dumpxls(arg, res.Value.Data, delegate(string p)
                    {
                        cb(p, (p == null) ? Status.UnexpectedError : Status.Success);
                    });
                    return;
                }
                cb(null, res.Status);
            });
        }

        /// <summary>
        /// Same flow and callback contract as the album export, with the file named
        /// LibraryPerformers-&lt;ticks&gt;.
        /// </summary>
        public void method_dump_xls_performers(IList<PerformerBase> performers, bool orderbylastname, Action<string, string> cb)
        {
            if (!base.Broker.Library.SupportsDumpToExcel2)
            {
                cb(null, Status.NotSupported);
                return;
            }
            DumpToExcelSpec spec = new DumpToExcelSpec();
            spec.Performers = performers;
            spec.OrderByLastFirstName = orderbylastname;
            spec.OrderComposersByLastFirstName = orderbylastname;
            spec.PreserveOrder = false;
            spec.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;
            base.Broker.Library.DumpToExcel2(spec, delegate(Result<DumpToExcelResult> res)
            {
                if (res.IsSuccess)
                {
                    string fileName = string.Format("LibraryPerformers-{0}{1}", DateTime.Now.Ticks, base.fix_excel_extension(res.Value.FileExtension));
                    string arg = Path.Combine(Zalsabex.AppEnvironment.GetDesktopDirectory(), fileName);
                    dumpxls(arg, res.Value.Data, delegate(string p)
                    {
                        cb(p, (p == null) ? Status.UnexpectedError : Status.Success);
                    });
                    return;
                }
                cb(null, res.Status);
            });
        }

        /// <summary>
        /// Same flow and callback contract as the album export, with the file named
        /// LibraryWorks-&lt;ticks&gt;.
        /// </summary>
        public void method_dump_xls_works(IList<WorkBase> works, bool orderbylastname, Action<string, string> cb)
        {
            if (!base.Broker.Library.SupportsDumpToExcel2)
            {
                cb(null, Status.NotSupported);
                return;
            }
            DumpToExcelSpec spec = new DumpToExcelSpec();
            spec.Works = works;
            spec.OrderByLastFirstName = orderbylastname;
            spec.OrderComposersByLastFirstName = orderbylastname;
            spec.PreserveOrder = false;
            spec.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;
            base.Broker.Library.DumpToExcel2(spec, delegate(Result<DumpToExcelResult> res)
            {
                if (res.IsSuccess)
                {
                    string fileName = string.Format("LibraryWorks-{0}{1}", DateTime.Now.Ticks, base.fix_excel_extension(res.Value.FileExtension));
                    string arg = Path.Combine(Zalsabex.AppEnvironment.GetDesktopDirectory(), fileName);
                    dumpxls(arg, res.Value.Data, delegate(string p)
                    {
                        cb(p, (p == null) ? Status.UnexpectedError : Status.Success);
                    });
                    return;
                }
                cb(null, res.Status);
            });
        }

        /// <summary>
        /// Playlists are exported one at a time. spin takes the next playlist, fetches its items,
        /// dump_playlist asks the broker for the file, and on_written records the result and calls
        /// spin again. The final callback gets outputpath, the last write's result, with Success,
        /// or null with laststatus. For example, with three playlists where the second fetch fails
        /// and the third is written, the result is the third path with Success. An empty list gives
        /// null with Success.
        /// </summary>
        public void method_dump_xls_playlists(IList<Playlist> playlists, bool orderbylastname, Action<string, string> cb)
        {
            Queue<Playlist> workqueue = new Queue<Playlist>(playlists);
            string outputpath = null;
            string laststatus = Status.Success;

            // Each write replaces outputpath, so a failed later write sets it back to null even if
            // an earlier playlist was written.
            void on_written(string resstr)
            {
                outputpath = resstr;
                if (resstr == null)
                {
                    laststatus = Status.UnexpectedError;
                }
                spin();
            }

            void dump_playlist(Playlist playlist, List<TrackLite> tracks)
            {
                DumpToExcelSpec spec = new DumpToExcelSpec();
                spec.OrderByLastFirstName = orderbylastname;
                spec.OrderComposersByLastFirstName = orderbylastname;
                // Order is preserved here so the rows follow the playlist order instead of the
                // library sort.
                spec.PreserveOrder = true;
                spec.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;
                // Upcasts the TrackLite list to the TrackBase list the spec expects.
                spec.Tracks = tracks.Select((TrackLite x) => x).ToList<TrackBase>();
                this.Broker.Library.DumpToExcel2(spec, delegate(Result<DumpToExcelResult> res)
                {
                    if (res.IsSuccess)
                    {
                        string filename = string.Format("{0}", playlist.Name);
                        // The file is named after the cleaned playlist name and made unique on the
                        // desktop, so two playlists with the same name produce separate files.
                        string text = this.makepathunique(Zalsabex.AppEnvironment.GetDesktopDirectory(), Zalsabex.Client.Models.ExportUtils.CleanPathComponent(filename), res.Value.FileExtension);
                        this.dumpxls(text, res.Value.Data, on_written);
                        return;
                    }
                    // A failed export records its status and moves on to the next playlist instead
                    // of stopping the batch.
                    laststatus = res.Status;
                    spin();
                });
            }

            void spin()
            {
                Log.WriteDebug("[export/client/soundiiz] playlist export, spinning, remaining count: {0}", new object[]
                {
                    workqueue.Count
                });
                if (workqueue.Count != 0)
                {
                    Playlist pl = workqueue.Dequeue();
                    pl.GetItemsForPlayback(null, delegate(Result<IList<PlaylistItem>> res)
                    {
                        // A failed item fetch also records its status and continues. The playlist
                        // is skipped without a file.
                        if (!res.IsSuccess)
                        {
                            laststatus = res.Status;
                            spin();
                            return;
                        }
                        List<TrackLite> tracks = res.Value.Select((PlaylistItem x) => x.Track).ToList<TrackLite>();
                        dump_playlist(pl, tracks);
                    });
                    return;
                }
                // The callback runs only after the queue is empty, whether the last step succeeded
                // or failed.
                cb(outputpath, (outputpath != null) ? Status.Success : laststatus);
            }

            spin();
        }

        /// <summary>
        /// Tries "name.ext", then "name (2).ext", "name (3).ext" and so on until no file exists at
        /// that path. For example, if Jazz.xlsx and Jazz (2).xlsx both exist, the result is the
        /// Jazz (3).xlsx path. The first free name is returned, but nothing is reserved, so a file
        /// created before the write can still collide.
        /// </summary>
        private string makepathunique(string dir, string filename, string extension)
        {
            int copyNumber = 2;
            string path = Path.Combine(dir, filename + extension);
            for (; ; )
            {
                string fullPath = Path.Combine(dir, path);
                if (!File.Exists(fullPath))
                {
                    break;
                }
                path = Path.Combine(dir, filename + " (" + copyNumber.ToString() + ")" + extension);
                copyNumber++;
            }
            return path;
        }

        /// <summary>
        /// Each track and its id are logged before the request. The file is named
        /// TracksForSoundiiz-&lt;yyyy-MM-dd&gt;, and makepathunique adds " (2)" and higher numbers
        /// for repeat exports on the same day. The callback gets the path, or null on any failure.
        /// </summary>
        public void method_dump_soundiiz_tracks(IList<TrackBase> tracks, Action<string> cb)
        {
            foreach (TrackBase trackBase in tracks)
            {
                Log.WriteDebug("[export/client/soundiiz] track: {0}, id: {1}", new object[]
                {
                    trackBase,
                    trackBase.TrackId
                });
            }
            base.Broker.Library.DumpTracksSoundiiz(tracks, delegate(Result<DumpToExcelResult> res)
            {
                if (res.IsSuccess)
                {
                    string filename = string.Format("TracksForSoundiiz-{0}", DateTime.Now.ToString("yyyy-MM-dd"));
                    string text = this.makepathunique(Zalsabex.AppEnvironment.GetDesktopDirectory(), filename, res.Value.FileExtension);
                    this.dumpxls(text, res.Value.Data, cb);
                    return;
                }
                cb(null);
            });
        }

        /// <summary>
        /// Same flow as the Soundiiz track export, with AlbumsForSoundiiz-&lt;date&gt; as the base
        /// name.
        /// </summary>
        public void method_dump_soundiiz_albums(IList<AlbumBase> albums, Action<string> cb)
        {
            base.Broker.Library.DumpAlbumsSoundiiz(albums, delegate(Result<DumpToExcelResult> res)
            {
                if (res.IsSuccess)
                {
                    string filename = string.Format("AlbumsForSoundiiz-{0}", DateTime.Now.ToString("yyyy-MM-dd"));
                    string text = this.makepathunique(Zalsabex.AppEnvironment.GetDesktopDirectory(), filename, res.Value.FileExtension);
                    this.dumpxls(text, res.Value.Data, cb);
                    return;
                }
                cb(null);
            });
        }

        /// <summary>
        /// Same flow as the Soundiiz track export, with PerformersForSoundiiz-&lt;date&gt; as the
        /// base name.
        /// </summary>
        public void method_dump_soundiiz_performers(IList<PerformerBase> performers, Action<string> cb)
        {
            base.Broker.Library.DumpPerformersSoundiiz(performers, delegate(Result<DumpToExcelResult> res)
            {
                if (res.IsSuccess)
                {
                    string filename = string.Format("PerformersForSoundiiz-{0}", DateTime.Now.ToString("yyyy-MM-dd"));
                    string text = this.makepathunique(Zalsabex.AppEnvironment.GetDesktopDirectory(), filename, res.Value.FileExtension);
                    this.dumpxls(text, res.Value.Data, cb);
                    return;
                }
                cb(null);
            });
        }

        /// <summary>
        /// A sequential queue like the Excel playlist export. A playlist whose export fails is
        /// skipped with no status kept. The callback gets the path from the last write, which is
        /// null if that write failed or if nothing was written.
        /// </summary>
        public void method_dump_soundiiz_playlists(IList<Playlist> playlists, Action<string> cb)
        {
            Queue<Playlist> workqueue = new Queue<Playlist>(playlists);
            string outputpath = null;

            void on_written(string resstr)
            {
                outputpath = resstr;
                spin();
            }

            void spin()
            {
                Log.WriteDebug("[export/client/soundiiz] playlist export, spinning, remaining count: {0}", new object[]
                {
                    workqueue.Count
                });
                if (workqueue.Count != 0)
                {
                    Playlist pl = workqueue.Dequeue();
                    this.Broker.Library.DumpPlaylistSoundiiz(pl, delegate(Result<DumpToExcelResult> res)
                    {
                        if (res.IsSuccess)
                        {
                            string filename = string.Format("{0}", pl.Name);
                            string text = this.makepathunique(Zalsabex.AppEnvironment.GetDesktopDirectory(), Zalsabex.Client.Models.ExportUtils.CleanPathComponent(filename), res.Value.FileExtension);
                            this.dumpxls(text, res.Value.Data, on_written);
                            return;
                        }
                        spin();
                    });
                    return;
                }
                cb(outputpath);
            }

            spin();
        }

        /// <summary>
        /// Commands are matched exactly and case-sensitively. Unrecognized text is ignored.
        /// RELAUNCH schedules the restart before quitting, so the new instance starts only after
        /// this one has shut down.
        /// </summary>
        private void ev_ipc_command(string s)
        {
            if (s == "QUIT")
            {
                this.Quit();
                return;
            }
            if (s == "RELAUNCH")
            {
                Zalsabex.Restart.RestartAppAfterShutdown(Array.Empty<string>());
                this.Quit();
                return;
            }
            if (s == "SHOW")
            {
                base.Window.BringToFront();
                return;
            }
            // The path follows the 9-character "PLAYFILE:" prefix. If nothing is pending it is
            // stored and played at once. If a file is already pending, the stored path is only
            // replaced.
            if (s.StartsWith("PLAYFILE:", StringComparison.Ordinal))
            {
                if (RootDesktop.StartupPlayFile == "")
                {
                    RootDesktop.StartupPlayFile = s.Substring(9);
                    this.method_play_initial_file();
                    return;
                }
                RootDesktop.StartupPlayFile = s.Substring(9);
                return;
            }
            else if (s == "MAXIMIZE")
            {
                base.Window.BringToFront();
                base.Window.Maximize();
                return;
            }
            else if (s == "TOGGLEFULLSCREEN")
            {
                if (base.Window.IsFullScreen)
                {
                    base.Window.Restore();
                    return;
                }
                base.Window.FullScreen();
                return;
            }
            else if (s == "FULLSCREEN")
            {
                if (base.Window.IsFullScreen)
                {
                    base.Window.BringToFront();
                    return;
                }
                base.Window.FullScreen();
                return;
            }
            // The text after the 4-character "URI:" prefix goes through OpenFile, so it must pass
            // the same drop checks as a dragged path or link.
            if (s.StartsWith("URI:", StringComparison.Ordinal))
            {
                string text = s.Substring(4);
                if (!string.IsNullOrEmpty(text))
                {
                    this.OpenFile(text);
                }
            }
        }

        public bool OpenFile(string path)
        {
            return this.OpenFiles(new string[]
            {
                path
            });
        }

        /// <summary>
        /// Opening files is handled as a drop with bring-to-front enabled.
        /// </summary>
        public bool OpenFiles(string[] paths)
        {
            return this.DropPaths(paths, true);
        }

        /// <summary>
        /// Runs the same check, enter and drop sequence as a window drop. A null array, or a set
        /// with no acceptable entry, returns false without touching the window.
        /// </summary>
        public bool DropPaths(string[] paths, bool bringtofront)
        {
            if (paths == null)
            {
                return false;
            }
            if (!this.ev_dragdrop_is_ok(paths))
            {
                return false;
            }
            this.ev_dragdrop_enter_exit(true);
            return this.ev_dragdrop_dropped(paths, bringtofront);
        }

        /// <summary>
        /// Non-immediate saves are debounced. Each call cancels the pending timer and schedules a
        /// new 1000 ms one, so a drag that fires many move events saves once, one second after the
        /// last event. The logged reason is the last call's.
        /// </summary>
        private void ev_SavePosition(bool save_immediately, string reason)
        {
            if (save_immediately)
            {
                this._SavePosition(reason);
                return;
            }
            if (this._savingposid != 0)
            {
                base.Broo.Timers.Remove(this._savingposid);
            }
            this._savingposid = base.Broo.Timers.AddOnce(1000, delegate(long _)
            {
                this._SavePosition(reason);
                this._savingposid = 0;
            });
        }

        private void _SavePosition(string reason)
        {
            // Nothing is saved for a hidden-window launch or when the size is pinned from the
            // command line, so these runs never overwrite the user's normal position.
            if (global::QuameRio.HiddenWindow.Enabled || global::QuameRio.WindowSizeArg.Pinned != null)
            {
                return;
            }
            // A minimized window is never saved, so the last normal geometry survives.
            if (base.Window.IsMinimized)
            {
                return;
            }
            string text = "";
            // Full screen and maximized keep the previously saved normal bounds and only change
            // the prefix, after removing any old 'F' or 'M'. For example, "100|50|1200|800"
            // becomes "M100|50|1200|800" when maximized and then "F100|50|1200|800" in full
            // screen. With nothing saved yet, the value is just "F" or "M".
            if (base.Window.IsFullScreen)
            {
                text = this._proppos.String;
                if (text != null && text.Length > 0 && (text[0] == 'F' || text[0] == 'M'))
                {
                    text = text.Substring(1);
                }
                text = "F" + text;
            }
            else if (base.Window.IsMaximized)
            {
                text = this._proppos.String;
                if (text != null && text.Length > 0 && (text[0] == 'F' || text[0] == 'M'))
                {
                    text = text.Substring(1);
                }
                text = "M" + text;
            }
            else
            {
                text = string.Format("{0}|{1}|{2}|{3}", new object[]
                {
                    base.Window.Location.X,
                    base.Window.Location.Y,
                    base.Window.WindowSize.Width,
                    base.Window.WindowSize.Height
                });
            }
            Log.WriteDebug("[windowpos] saving pos=" + text + " because " + reason);
            this._proppos.String = text;
        }

        /// <summary>
        /// Picks the window size from the primary screen in three tiers and centers it. On 1366x768
        /// (either side at or below 1024x768) the window is 1024x640 at (171, 64) and starts
        /// maximized. On 1920x1080 (height at or below 1280) it is 1024x768 at (448, 156). On
        /// 2560x1440 it is 60% of the screen, 1536x864 at (512, 288).
        /// </summary>
        public ValueTuple<char, QuameRio.PointF, QuameRio.SizeF> DefaultRestorePosition
        {
            get
            {
                float num;
                float num2;
                char item = ' ';
                QuameRio.SizeF primaryScreenSize = base.Window.PrimaryScreenSize;
                Log.WriteDebug(string.Format("[windowpos] primary screen size={0}", primaryScreenSize));
                if (primaryScreenSize.Width <= 1024f || primaryScreenSize.Height <= 768f)
                {
                    num = Math.Min(1024f, primaryScreenSize.Width);
                    num2 = Math.Min(640f, primaryScreenSize.Height);
                    item = 'M';
                }
                else if (primaryScreenSize.Width <= 1706f || primaryScreenSize.Height <= 1280f)
                {
                    num = Math.Min(1024f, primaryScreenSize.Width);
                    num2 = Math.Min(768f, primaryScreenSize.Height);
                }
                else
                {
                    // The 60% size is cut down to whole pixels by the int cast before it is used
                    // for centering.
                    num = (float)((int)(primaryScreenSize.Width * 0.6));
                    num2 = (float)((int)(primaryScreenSize.Height * 0.6));
                }
                QuameRio.PointF item2 = new QuameRio.PointF((primaryScreenSize.Width - num) / 2f, (primaryScreenSize.Height - num2) / 2f);
                QuameRio.SizeF item3 = new QuameRio.SizeF(num, num2);
                Log.WriteDebug(string.Format("[windowpos] default p={0} default s={1}", item2, item3));
                return new ValueTuple<char, QuameRio.PointF, QuameRio.SizeF>(item, item2, item3);
            }
        }

        /// <summary>
        /// A saved 'F' or 'M' position is used as is. A normal position is used only if the
        /// rectangle is still on the desktop; otherwise the default is returned and the saved value
        /// is kept. Any parse error, such as an empty string, a bare "M" or fewer than four
        /// numbers, deletes the saved value and falls back to the default, including the default's
        /// mode.
        /// </summary>
        public ValueTuple<char, QuameRio.PointF, QuameRio.SizeF> GetRestorePosition()
        {
            char restoreMode = ' ';
            QuameRio.PointF position = new QuameRio.PointF(0f, 0f);
            QuameRio.SizeF size = new QuameRio.SizeF(0f, 0f);
            bool useDefault = true;
            if (this._proppos.Exists)
            {
                try
                {
                    string saved = this._proppos.String;
                    if (saved[0] == 'F')
                    {
                        restoreMode = saved[0];
                        saved = saved.Substring(1);
                    }
                    else if (saved[0] == 'M')
                    {
                        restoreMode = saved[0];
                        saved = saved.Substring(1);
                    }
                    // For example, "M10,20,800,600" gives mode 'M', position (10, 20) and size
                    // 800x600.
                    string[] parts = saved.Split(saved.Contains('|') ? _pipe : _comma);
                    position = new QuameRio.PointF(Convert.ToSingle(parts[0]), Convert.ToSingle(parts[1]));
                    size = new QuameRio.SizeF(Convert.ToSingle(parts[2]), Convert.ToSingle(parts[3]));
                    if (restoreMode == 'F' || restoreMode == 'M' || base.Window.IsRectangleOnDesktop(position, size))
                    {
                        useDefault = false;
                    }
                }
                catch (Exception arg)
                {
                    Log.WriteDebug("[windowpos] caught exception, deleting \"saved_window_pos\"", new object[]
                    {
                        arg
                    });
                    this._proppos.Delete();
                }
            }
            if (useDefault)
            {
                Log.WriteDebug("[windowpos] get restore pos failed, returning default pos");
                ValueTuple<char, QuameRio.PointF, QuameRio.SizeF> defaultRestorePosition = this.DefaultRestorePosition;
                restoreMode = defaultRestorePosition.Item1;
                position = defaultRestorePosition.Item2;
                size = defaultRestorePosition.Item3;
            }
            Log.WriteDebug(string.Format("[windowpos] get restore pos: mode={0}, p={1}, s={2}", restoreMode, position, size));
            return new ValueTuple<char, QuameRio.PointF, QuameRio.SizeF>(restoreMode, position, size);
        }

        /// <summary>
        /// During a quit or an OS shutdown, the IPC server is closed and the close goes ahead.
        /// Otherwise, in server mode the close is cancelled and the window minimizes to the tray.
        /// In every other case the close is allowed and the IPC server stays open.
        /// </summary>
        private bool ev_IsOkToClose(bool isshutdown)
        {
            if (this._quitting || isshutdown)
            {
                if (this._ipc != null)
                {
                    this._ipc.Dispose();
                    this._ipc = null;
                }
                return true;
            }
            if (base.ServerMode)
            {
                base.Window.MinimizeToTray();
                return false;
            }
            return true;
        }

        public void Quit()
        {
            // The flag must be set before Close, because Close runs ev_IsOkToClose, which reads
            // it.
            this._quitting = true;
            base.Window.Close();
        }

        public void CloseIPC()
        {
            if (this._ipc != null)
            {
                this._ipc.Dispose();
                this._ipc = null;
            }
        }

        public bool ev_openfile(string path)
        {
            return false;
        }

        /// <summary>
        /// Every drop is refused while a startup file is pending, and so is a single path ending in
        /// ".exe". Otherwise one acceptable entry is enough: an existing directory or file, or a
        /// zalsabex, http or https link, with the scheme compared in lower case. For example, a
        /// missing file plus an https link is accepted. Each entry is logged in redacted form.
        /// </summary>
        public bool ev_dragdrop_is_ok(string[] paths_or_urls)
        {
            if (!string.IsNullOrWhiteSpace(RootDesktop.StartupPlayFile))
            {
                return false;
            }
            if (paths_or_urls.Length == 1 && paths_or_urls[0].EndsWith(".exe", StringComparison.Ordinal))
            {
                return false;
            }
            bool result = false;
            foreach (string text in paths_or_urls)
            {
                if (Directory.Exists(text))
                {
                    Log.WriteInfo("[dragdrop] OK \"{0}\"", new object[]
                    {
                        AppUrlLogRedaction.ForLog(text)
                    });
                    result = true;
                }
                else if (File.Exists(text))
                {
                    Log.WriteInfo("[dragdrop] OK \"{0}\"", new object[]
                    {
                        AppUrlLogRedaction.ForLog(text)
                    });
                    result = true;
                }
                else if (text.ToLowerInvariant().StartsWith("zalsabex://", StringComparison.Ordinal))
                {
                    Log.WriteInfo("[dragdrop] OK \"{0}\"", new object[]
                    {
                        AppUrlLogRedaction.ForLog(text)
                    });
                    result = true;
                }
                else if (text.ToLowerInvariant().StartsWith("http://", StringComparison.Ordinal))
                {
                    Log.WriteInfo("[dragdrop] OK \"{0}\"", new object[]
                    {
                        AppUrlLogRedaction.ForLog(text)
                    });
                    result = true;
                }
                else if (text.ToLowerInvariant().StartsWith("https://", StringComparison.Ordinal))
                {
                    Log.WriteInfo("[dragdrop] OK \"{0}\"", new object[]
                    {
                        AppUrlLogRedaction.ForLog(text)
                    });
                    result = true;
                }
                else
                {
                    Log.WriteInfo("[dragdrop] NOT OK \"{0}\"", new object[]
                    {
                        AppUrlLogRedaction.ForLog(text)
                    });
                }
            }
            return result;
        }

        public void ev_dragdrop_enter_exit(bool entered)
        {
            string.IsNullOrWhiteSpace(RootDesktop.StartupPlayFile);
        }

        /// <summary>
        /// Window drops always bring the window to the front.
        /// </summary>
        public bool ev_dragdrop_dropped(string[] paths_or_urls)
        {
            return this.ev_dragdrop_dropped(paths_or_urls, true);
        }

        /// <summary>
        /// Entries are sorted into directories and files, and http and https links count as files.
        /// zalsabex links are parsed as back-to-app links and never reach the callbacks. The common
        /// prefix length is computed over all entries, links included. Text and password inputs are
        /// closed before the callbacks run. The result is true if any entry was recognized.
        /// </summary>
        public bool ev_dragdrop_dropped(string[] paths_or_urls, bool bringtofront)
        {
            if (!string.IsNullOrWhiteSpace(RootDesktop.StartupPlayFile))
            {
                return false;
            }
            if (bringtofront)
            {
                base.Window.BringToFront();
            }
            bool result = false;
            int commonPrefixLength = DropPrefix.CommonLength(paths_or_urls);
            List<string> files = new List<string>();
            List<string> directories = new List<string>();
            for (int i = 0; i < paths_or_urls.Length; i++)
            {
                string pathOrUrl = paths_or_urls[i];
                Log.WriteInfo("[dragdrop] DROPPED {0}", new object[]
                {
                    AppUrlLogRedaction.ForLog(pathOrUrl)
                });
                if (Directory.Exists(pathOrUrl))
                {
                    directories.Add(pathOrUrl);
                    result = true;
                }
                else if (File.Exists(pathOrUrl))
                {
                    files.Add(pathOrUrl);
                    result = true;
                }
                else if (pathOrUrl.ToLowerInvariant().StartsWith("http://", StringComparison.Ordinal))
                {
                    files.Add(pathOrUrl);
                    result = true;
                }
                else if (pathOrUrl.ToLowerInvariant().StartsWith("zalsabex://", StringComparison.Ordinal))
                {
                    base._ParseBackToAppUrl(pathOrUrl);
                    result = true;
                }
                else if (pathOrUrl.ToLowerInvariant().StartsWith("https://", StringComparison.Ordinal))
                {
                    files.Add(pathOrUrl);
                    result = true;
                }
            }
            base.Window.HideTextInput();
            base.Window.HidePasswordInput();
            // The files callback runs before the directories callback. Each runs only when its
            // list is non-empty and a callback has been set.
            if (files.Count > 0 && this.property_new_files_callback != null)
            {
                this.property_new_files_callback(files, commonPrefixLength);
            }
            if (directories.Count > 0 && this.property_new_directory_callback != null)
            {
                this.property_new_directory_callback(directories, commonPrefixLength);
            }
            return result;
        }

        /// <summary>
        /// Scripts can set these callbacks but only this class reads them. While one is null,
        /// dropped entries of that kind are recognized but have no effect.
        /// </summary>
        public RootDesktop.AddDirectoryCallback property_new_directory_callback { private get;  set; }

        public RootDesktop.AddFilesCallback property_new_files_callback { private get;  set; }

        public void ShowTrayMenu()
        {
        }

        public void HideTrayMenu()
        {
        }

        private void Adjust_FormIsDark()
        {
            // Falls back to light chrome when there are no themes or no current theme.
            base.Window.SetChromeDark(base.Themes?.CurrentTheme?.IsDark ?? false);
        }

        /// <summary>
        /// Adds two taskbar tasks, toggle full screen and quit, that launch the entry assembly with
        /// matching command-line switches. When the app name modifier is not empty, an "-app="
        /// switch with the modifier minus its first character comes first. Each task has its own
        /// try block and Refresh call, so a failure adding the first does not stop the second.
        /// </summary>
        private void _initialized()
        {
            if (TaskbarManager.IsPlatformSupported)
            {
                JumpList jumpList = JumpList.CreateJumpList();
                string location = Assembly.GetEntryAssembly().Location;
                string text = "";
                if (Zalsabex.AppEnvironment.AppNameModifier != "")
                {
                    text = "-app=" + Zalsabex.AppEnvironment.AppNameModifier.Substring(1);
                }
                string arguments = text + " -togglefullscreen";
                try
                {
                    JumpListLink fullscreenLink = new JumpListLink(location, base.LoadContext.GetStr("hostlabel__taskbar_toggle_fullscreen").Value);
                    fullscreenLink.Arguments = arguments;
                    jumpList.AddUserTasks(new JumpListTask[] { fullscreenLink });
                    jumpList.Refresh();
                }
                catch
                {
                }
                arguments = text + " -quit";
                try
                {
                    JumpListLink quitLink = new JumpListLink(location, base.LoadContext.GetStr("hostlabel__taskbar_quit").Value);
                    quitLink.Arguments = arguments;
                    jumpList.AddUserTasks(new JumpListTask[] { quitLink });
                    jumpList.Refresh();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Receives the dropped directories and the shared prefix length that
        /// DropPrefix.CommonLength computes over the whole drop.
        /// </summary>
        public delegate void AddDirectoryCallback(List<string> dir, int commonprefixlen);

        /// <summary>
        /// Receives the dropped files and links, together with the same shared prefix length as the
        /// directory callback.
        /// </summary>
        public delegate void AddFilesCallback(IList<string> files, int commonprefixlen);
    }
}
