/*
 * Starts Cocoa from managed code and pumps its events. Init must run exactly once before anything
 * else. It dlopens Foundation and AppKit, initializes NSApplication, loads the extra frameworks or
 * dylibs, takes the shared application and loads the main nib. NSApp, DrainEventLoopOrWait and
 * SpinEventLoop throw until Init has run. FinishLaunching is called afterwards. The event methods
 * pull events with NextEvent and route each one through ProcessEvent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using Foundation;
using AppKit;
using Base;


namespace ObjC {

    public static class Runtime {
        /// <summary>
        /// Set at the very start of Init, before any loading, so an Init that throws still counts
        /// as called and a second call throws.
        /// </summary>
        private static bool _inited;
        private static NSApplication _nsapp;

        [DllImport ("/usr/lib/libSystem.dylib")]
        public extern static IntPtr dlopen (string path, int mode);
        [DllImport ("/System/Library/Frameworks/Foundation.framework/Foundation")]
        static extern void NSLog (IntPtr format, IntPtr arg1);

        /// <summary>
        /// If Init threw before assigning _nsapp, this passes the check but returns null.
        /// </summary>
        public static NSApplication NSApp {
            get {
                if (!_inited) {
                    throw new InvalidOperationException("ObjC runtime is not yet initialized");
                }
                return _nsapp;
            }
        }

        public static void EnsureFrameworkLoaded(string framework_name) {
        }

        /// <summary>
        /// Entries ending in ".dylib" (ordinal, case-sensitive) go to dlopen. Other entries are
        /// treated as framework names. Their load results are only logged, unlike the two system
        /// frameworks.
        /// </summary>
        public static void Init (IList<string> frameworks) {
            if (_inited) {
                throw new Exception ("ObjC.Frameworks.Init() called more than once. This should only be called from Main()");
            }
            _inited = true;

            // PT.Start and PT.End calls nest in pairs. This outer timing span is closed by the
            // final PT.End.
            PT.Start("ObjC.Runtime.Init");
            PT.Start("LoadLibraries, Foundation, AppKit");
            if (!_LoadLibrary ("/System/Library/Frameworks/Foundation.framework/Foundation")) {
                throw new Exception ("Failed to load Foundation.framework");
            }
            if (!_LoadLibrary ("/System/Library/Frameworks/AppKit.framework/AppKit")) {
                throw new Exception ("Failed to load AppKit.framework");
            }
            PT.End();

            // Runs after Foundation and AppKit load and before any caller-supplied framework.
            PT.Start("NSApplication.Init");
            NSApplication.Init ();
            PT.End();

            foreach (var framework_name in frameworks) {
                if (framework_name.EndsWith(".dylib",StringComparison.Ordinal)) {
                    PT.Start("_LoadLibrary: "+framework_name);
                    _LoadLibrary(framework_name);
                }
                else {
                    PT.Start("_LoadFramework: "+framework_name);
                    _LoadFramework (framework_name);
                }
                PT.End();
            }

            PT.Start("AppKit.NSApplication.SharedApplication startup");
            _nsapp = NSApplication.SharedApplication;

            using (new NSAutoreleasePool ()) {
                // The nib name comes from the bundle's NSMainNibFile key. A missing or empty key,
                // or a failed load, is only logged and startup continues.
                var nib_file = (string)(NSString)NSBundle.MainBundle.InfoDictionary.ObjectForKey(new NSString("NSMainNibFile"));
                if (nib_file != null && nib_file != "") {
                    if (!NSBundle.LoadNib (nib_file, _nsapp)) {
                        Log.WriteError ("Cannot load main nib file '{0}'", nib_file);
                    }
                } else {
                    Log.WriteError ("Cannot load main nib file '{0}'", nib_file);
                }
                _nsapp.ServicesMenu.Update ();
                _nsapp.MainMenu.Update ();
            }
            PT.End();


            // let everyone know the app is running.
            _nsapp.SetValueForKey (NSNumber.FromBoolean (true), new NSString ("_running"));

            PT.End();
        }

        /// <summary>
        /// Requires Init. The will-finish and did-finish launching notifications are posted, in
        /// that order, after FinishLaunching returns, with NSApp as the object.
        /// </summary>
        public static void FinishLaunching() {
            NSApp.FinishLaunching();

            NSNotificationCenter.DefaultCenter.PostNotificationName(NSApplication.WillFinishLaunchingNotification,NSApp);
            NSNotificationCenter.DefaultCenter.PostNotificationName(NSApplication.DidFinishLaunchingNotification,NSApp);
        }

        /// <summary>
        /// Dequeues the event it returns. It uses SharedApplication directly, so it has no
        /// initialization check.
        /// </summary>
        public static NSEvent NextEvent(NSDate until) {
            return NSApplication.SharedApplication.NextEvent(NSEventMask.AnyEvent, until, NSRunLoopMode.Default, true);
        }

        /// <summary>
        /// Returns the number of events handled. If three are queued, all three are processed and 3
        /// is returned without waiting. If none are queued, it blocks until one arrives and returns
        /// 1.
        /// </summary>
        public static int DrainEventLoopOrWait(double timeout) {
            if (!_inited) {
                throw new InvalidOperationException("ObjC runtime is not yet initialized");
            }

            using (new NSAutoreleasePool()) {
                // drain the event loop before waiting
                NSEvent nsevent = null;
                int num_events_processed = 0;

                do {
                    // DistantPast makes this a non-blocking poll that returns null once the queue
                    // is empty.
                    nsevent = NextEvent(NSDate.DistantPast);
                    if (nsevent != null) {
                        ProcessEvent (nsevent);
                        ++num_events_processed;
                    }
                } while (nsevent != null);

                if (num_events_processed == 0) {
                    nsevent = NextEvent(NSDate.DistantFuture);
                    if (nsevent != null) {
                        ProcessEvent (nsevent);
                        ++num_events_processed;
                    }
                }

                return num_events_processed;
            }
        }

        /// <summary>
        /// Never blocks. It stops when the queue is empty, or when NSApp.Running is false after an
        /// event.
        /// </summary>
        public static void SpinEventLoop() {
            if (!_inited) {
                throw new InvalidOperationException("ObjC runtime is not yet initialized");
            }

            using (new NSAutoreleasePool()) {
                do {
                    var evt = NextEvent(NSDate.DistantPast);
                    if (evt == null) {
                        break;
                    }
                    ProcessEvent(evt);
                } while (NSApp.Running);
            }
        }

        /// <summary>
        /// Application-defined events are dropped without being sent to NSApp or updating windows.
        /// </summary>
        public static void ProcessEvent(NSEvent evt) {
            if ((NSEventType)evt.Type == NSEventType.ApplicationDefined) {
                return;
            }

            NSApp.SendEvent(evt);
            NSApp.UpdateWindows();

            // Menus are refreshed only for periodic events.
            if (evt.Type == NSEventType.Periodic && evt.Type != NSEventType.MouseMoved) {
                NSApp.ServicesMenu.Update();
                NSApp.MainMenu.Update();
            }

        }

        /// <summary>
        /// For "Foo", tries &lt;bundle&gt;/Contents/Frameworks/Foo.framework first. It falls back
        /// to /System/Library/Frameworks/Foo.framework if that directory is missing or fails to
        /// load.
        /// </summary>
        static bool _LoadFramework(string framework_name) {
            var app_path = NSBundle.MainBundle.BundlePath +"/Contents/Frameworks/"+framework_name+".framework";
            if (Directory.Exists(app_path) && _LoadFrameworkPath(app_path)) {
                return true;
            }

            var sys_path = "/System/Library/Frameworks/" + framework_name + ".framework";
            return _LoadFrameworkPath(sys_path);
        }

        static bool _LoadFrameworkPath(string framework_path) {
            Log.WriteDebug("Attempting to load framework: "+framework_path);
            // Any exception from creating or loading the bundle is logged as a warning and
            // reported as false.
            try {
                NSBundle framework = new NSBundle(framework_path);
                var ret = framework.Load();
                Log.WriteInfo("Framework[{0}] Loaded success => {1}",framework_path,ret);
                return ret;
            }
            catch (Exception ex) {
                Log.WriteWarning(ex.ToString());
                return false;
            }
        }

        static bool _LoadLibrary(string lib_path) {
            Log.WriteDebug("Attempting to load library: "+lib_path);
            // A zero handle means dlopen failed.
            var ret = dlopen(lib_path,0x1 | 0x4);
            if (ret == IntPtr.Zero) {
                // try and load the library back near the executable...
                ret = dlopen(Path.GetDirectoryName(Zalsabex.AppEnvironment.ApplicationStartupExePath)+"/"+lib_path,0x1 | 0x4);
            }
            Log.WriteInfo("Library[{0}] Loaded success => {1}",lib_path,ret != IntPtr.Zero);
            return ret != IntPtr.Zero;
        }

        static public void NSLog(string s) {
        }
    }
}
