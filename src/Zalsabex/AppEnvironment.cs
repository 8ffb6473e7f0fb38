/*
 * Static front over the platform services in AppEnvironmentAccess, adding environment-variable
 * overrides, command-line flags and lazily cached values. SetApplicationName must run before
 * AppName, AppNameWithModifier or GetLocalApplicationDataDirectory, which read the name and
 * directory fields it sets. The image-info file is parsed once under a lock into a dictionary
 * shared by Vendor, Model, MachineName and OSVersion. Resource text flows from ReadResourceText
 * through NormalizeResourceText and, for ReadResourceLines, on through SplitResourceLines.
 */
using Base;
using System;
using System.Collections.Generic;
using System.IO;

namespace Zalsabex
{
    public static class AppEnvironment
    {
        public static string ApplicationStartupPath => AppEnvironmentAccess.AppEnvironment.ApplicationStartupPath;
        public static string ApplicationStartupExePath => AppEnvironmentAccess.AppEnvironment.ApplicationStartupExePath;

        static string[] _privatebinpaths;
        /// <summary>
        /// Copied from the platform on first read. A null from the platform is not cached, so the
        /// platform is asked again next time.
        /// </summary>
        public static string[] PrivateBinPaths { get { if (_privatebinpaths == null) _privatebinpaths = AppEnvironmentAccess.AppEnvironment.PrivateBinPaths; return _privatebinpaths; } }

        static string[] _resourcesearchpaths;
        public static string[] ResourceSearchPaths { get { if (_resourcesearchpaths == null) _resourcesearchpaths = AppEnvironmentAccess.AppEnvironment.ResourceSearchPaths; return _resourcesearchpaths; } }

        /// <summary>
        /// Tries the names in the given order and returns the first path found, or null if none
        /// exists.
        /// </summary>
        public static string PathForResource(string[] filenames, bool directory = false)
        {
            foreach (var s in filenames)
            {
                var res = PathForResource(s, directory);
                if (res != null)
                    return res;
            }
            return null;
        }

        public static string PathForResource(string filename, bool directory = false)
        {
            // Search-path order decides precedence. With paths ["a", "b"] and the file in both,
            // the path under "a" is returned.
            foreach (var s in ResourceSearchPaths)
            {
                var path = Path.Combine(s, filename);
                if (directory)
                {
                    if (Directory.Exists(path))
                        return path;
                }
                else
                {
                    if (File.Exists(path))
                        return path;
                }
            }
            return null;
        }

        /// <summary>
        /// Null means the check has not run yet. Once it runs, the result is kept for the life of
        /// the process.
        /// </summary>
        static bool? _isdev;
        public static bool IsDevEnvironment
        {
            get
            {
                // Checks run in order: command-line flags first, then the platform's dev marker,
                // then a walk up the directory tree.
                if (_isdev == null)
                {
                    _isdev = false;
                    foreach (var s in CommandLine.Args)
                    {
                        if (s == "-dev") _isdev = true;
                        // Any -nodev argument ends this call with false immediately.
                        if (s == "-nodev") return false;
                    }
                    if (_isdev == false)
                    {
                        // A PlatformCompositionException still propagates, but any other failure
                        // of the marker check counts as no marker.
                        try
                        {
                            if (AppEnvironmentAccess.AppEnvironment.IsDevMarkerPresent)
                                _isdev = true;
                        }
                        catch (Platform.PlatformCompositionException) { throw; }
                        catch { }
                    }
                    if (_isdev == false)
                        _isdev = IsInDevDirectory();
                }
                return _isdev.Value;
            }
        }

        static string _appname_modifier = "";
        static string _SourceRoot = null;
        public static bool IsInDevDirectory()
        {
            // Walks from the working directory up to the root. Path.GetDirectoryName returns null
            // at the root, which ends the loop.
            var d = Directory.GetCurrentDirectory();
            while (d != null)
            {
                if (File.Exists(Path.Combine(d, "_SOURCE_ROOT_")))
                {
                    // Remembered so SourceRoot can return it without walking again.
                    _SourceRoot = d;
                    return true;
                }
                d = Path.GetDirectoryName(d);
            }
            return false;
        }
        /// <summary>
        /// Runs the directory walk on demand. Gives null when no _SOURCE_ROOT_ file exists above
        /// the working directory.
        /// </summary>
        public static string SourceRoot { get { if (_SourceRoot == null) IsInDevDirectory(); if (!string.IsNullOrWhiteSpace(_SourceRoot)) return _SourceRoot; return null; } }

        static string _appname;
        static string _apptitle;
        static string _appdir_dir;
        public static void SetApplicationName(string name, string title)
        {
            _apptitle = title;
            _appname = name;
            string appnamemodifier = null;
            // Every argument is scanned, so the last -app= or --app= wins over earlier ones.
            foreach (var arg in CommandLine.Args)
            {
                if (arg.StartsWith("-app=", StringComparison.Ordinal))
                    appnamemodifier = arg.Substring(5);
                if (arg.StartsWith("--app=", StringComparison.Ordinal))
                    appnamemodifier = arg.Substring(6);
            }
            // The "dev" default applies only when no app argument was given. An explicit empty
            // "-app=" leaves the modifier empty, even in a dev environment.
            if (appnamemodifier == null)
            {
                if (Zalsabex.AppEnvironment.IsDevEnvironment)
                    appnamemodifier = "dev";
            }
            if (appnamemodifier != null && appnamemodifier != "")
            {

                // For example, name "Zalsabex" with "--app= Test" gives the modifier "-test" and
                // the directory "Zalsabex-test".
                _appname_modifier = "-" + appnamemodifier.Trim().ToLower();
                _appdir_dir = name + _appname_modifier;
            }
            else
                _appdir_dir = name;
        }

        /// <summary>
        /// Null until SetApplicationName has run.
        /// </summary>
        public static string AppName { get { return _appname; } }
        public static string AppNameModifier { get { return _appname_modifier; } }
        /// <summary>
        /// Drops the leading '-'. For example, "-test" gives "test", and an empty modifier gives
        /// null.
        /// </summary>
        public static string InstanceLabel { get { if (_appname_modifier.Length <= 1) return null; return _appname_modifier.Substring(1); } }

        public static string AppNameWithModifier { get { if (AppName != null) return AppName + AppNameModifier; return null; } }
        public static string AppTitle { get { return _apptitle; } }
        public static string GetLocalApplicationDataDirectory()
        {
            // Uses the directory name from SetApplicationName, so it must be called first.
            return GetLocalApplicationDataDirectory(AppName, _appdir_dir);
        }

        public static string GetLocalApplicationDataDirectory(string appname, string appdir_dir)
        {
            // ZALSABEX_DATAROOT, when set even to an empty string, replaces the platform's data
            // location entirely.
            var ded = Environment.GetEnvironmentVariable("ZALSABEX_DATAROOT");
            // Only null is checked. For example, ZALSABEX_DATAROOT=/data with "Zalsabex-dev" gives
            // "/data/Zalsabex-dev".
            if (ded != null)
            {
                return Path.Combine(ded, appdir_dir);
            }
            return AppEnvironmentAccess.AppEnvironment.GetLocalApplicationDataDirectory(appdir_dir);
        }

        // Returns the text of a resource file without a leading BOM, or null if not found.
        public static string ReadResourceText(string filename)
        {
            var s = AppEnvironmentAccess.AppEnvironment.ReadResourceText(filename);
            if (s == null)
                return null;
            return NormalizeResourceText(s);
        }

        static public void AddPrivateBinPathsToPATH()
        {
            var path = Environment.GetEnvironmentVariable("PATH");
            // Appends with the platform path separator.
            path = (path == null) ? "" : path + Path.PathSeparator;
            // For example, PATH "x" with private paths ["p1", "p2"] on a ';' platform becomes
            // "x;p1;p2". An unset PATH becomes "p1;p2".
            path += string.Join(Path.PathSeparator.ToString(), PrivateBinPaths);
            Environment.SetEnvironmentVariable("PATH", path);
        }

        /// <summary>
        /// Vendor and Model come only from the image-info file and are null when the key is absent.
        /// </summary>
        static public string Vendor => GetImageInfoField("DEVICE_VENDOR");
        static public string Model => GetImageInfoField("DEVICE_MODEL");

        // Prefers the image's device model over the host's machine name.
        static public string MachineName => GetImageInfoField("DEVICE_MODEL")
            ?? AppEnvironmentAccess.SystemInfo.MachineName;

        static object _imageinfo_lock = new object();
        /// <summary>
        /// Null until the first read. It is assigned before the file is opened, so an unset
        /// variable or a failed read leaves it empty and it is never reread.
        /// </summary>
        static Dictionary<string, string> _imageinfo = null;
        /// <summary>
        /// Reads ZALSABEX_IMAGEINFOPATH once as KEY=VALUE lines. Lines without '=' are skipped, the
        /// value keeps everything after the first '=', and a repeated key keeps its last value.
        /// </summary>
        static private void _EnsureReadImageInfo()
        {
            lock (_imageinfo_lock)
            {
                // Checked inside the lock, so only one thread parses the file.
                if (_imageinfo != null)
                    return;
                _imageinfo = new Dictionary<string, string>();
                var imageinfopath = Environment.GetEnvironmentVariable("ZALSABEX_IMAGEINFOPATH");
                if (string.IsNullOrWhiteSpace(imageinfopath))
                    return;        // silent
                try
                {
                    using (var f = new StreamReader(imageinfopath))
                    {
                        while (true)
                        {
                            var s = f.ReadLine();
                            if (s == null)
                                break;
                            // Only the ends of the line are trimmed. For example, " A = b " yields
                            // the key "A " and the value " b", each keeping its inner space.
                            s = s.Trim();
                            if (s == "")
                                continue;
                            var equals = s.IndexOf('=');
                            if (equals < 0)
                                continue;
                            var key = s.Substring(0, equals);
                            var val = s.Substring(equals + 1);
                            _imageinfo[key] = val;
                        }
                        return;
                    }
                }
                catch (Exception e)
                {
                    // Pairs parsed before the failure stay in the dictionary.
                    Log.WriteCritical("ZALSABEX_IMAGEINFOPATH = {0} but failed to read: {1}", imageinfopath, e.ToString());
                    return;
                }
            }

        }

        static public string GetImageInfoField(string fieldname)
        {
            _EnsureReadImageInfo();
            // Null is returned for a field the file does not define.
            if (_imageinfo != null)
            {
                _imageinfo.TryGetValue(fieldname, out var r);
                return r;
            }
            return null;
        }

        static public IEnumerable<KeyValuePair<string, string>> GetImageInfoFields()
        {
            _EnsureReadImageInfo();
            // Hands out the shared dictionary itself rather than a copy.
            return _imageinfo;
        }
        static public string GetDesktopDirectory()
        {
            // A set ZALSABEX_DESKTOP_DIR replaces the platform's desktop path. A one-argument
            // Path.Combine returns it unchanged.
            var ded = Environment.GetEnvironmentVariable("ZALSABEX_DESKTOP_DIR");
            if (ded != null)
                return Path.Combine(ded);

            return AppEnvironmentAccess.AppEnvironment.DesktopDirectory;
        }

        // Platform tag sent in discovery and update queries.
        static public string Platform
        {
            get
            {
                // ZALSABEX_PLATFORM overrides the platform-reported tag.
                var ep = Environment.GetEnvironmentVariable("ZALSABEX_PLATFORM");
                // Only null is checked, so an empty ZALSABEX_PLATFORM also overrides.
                if (ep != null)
                    return ep;
                return AppEnvironmentAccess.SystemInfo.Platform;
            }
        }

        static public string OSVersion
        {
            get
            {
                // For example, OS_VER_DISPLAY=2.1 gives "ZalsabexOS 2.1". Without the key, the
                // host's OS version is used.
                var bi = GetImageInfoField("OS_VER_DISPLAY");
                // An image OS version takes precedence, prefixed with "ZalsabexOS ".
                if (bi != null)
                    return "ZalsabexOS " + bi;
                return AppEnvironmentAccess.SystemInfo.OSVersion;
            }
         }

        [System.Diagnostics.CodeAnalysis.DoesNotReturn]
        static public void Exit(int code)
        {
            // Best-effort log flush before shutdown.  Must never throw.
            try { Log.Flush(); } catch { }

            // Route through the platform-side primitive so hosts can
            // control how the process terminates.
            try
            {
                // If the platform's exit returns or throws, control reaches Environment.Exit
                // below.
                AppEnvironmentAccess.ProcessExit.Exit(code);
            }
            catch (Exception e)
            {
                // Logging is wrapped in its own try, so a failing logger cannot stop the fallback
                // exit.
                try { Log.WriteException("ProcessExit failed, falling back to Environment.Exit", e); Log.Flush(); } catch { }
            }
            // Fall back to the direct call so the process is still
            // guaranteed to terminate.
            Environment.Exit(code);
        }

        // Splits text into lines using any of CRLF/CR/LF and returns null
        // unchanged. Pairs with ReadResourceLines when callers already
        // hold the text.
        public static string[] SplitResourceLines(string text)
        {
            if (text == null)
                return null;
            // StringReader.ReadLine drops the final terminator. For example, "a\r\nb\n" gives
            // ["a", "b"] with no trailing empty line.
            var lines = new List<string>();
            using (var reader = new StringReader(text))
            {
                while (true)
                {
                    var line = reader.ReadLine();
                    if (line == null)
                        break;
                    lines.Add(line);
                }
            }
            return lines.ToArray();
        }

        // Strips a leading UTF-8 BOM (U+FEFF).
        public static string NormalizeResourceText(string text)
        {
            // Removes only one leading U+FEFF. An empty or null text comes back as given.
            if (!string.IsNullOrEmpty(text) && text[0] == '\uFEFF')
                return text.Substring(1);
            return text;
        }

        // Reads a resource file from the search paths and splits it into
        // lines. Returns null if the file isn't present.
        public static string[] ReadResourceLines(string filename)
        {
            // A missing resource yields null from ReadResourceText, which SplitResourceLines
            // passes through.
            return SplitResourceLines(ReadResourceText(filename));
        }
    }
}
