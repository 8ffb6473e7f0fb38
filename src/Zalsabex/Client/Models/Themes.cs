/*
 * Loads every theme folder under the Themes resource directory. Each folder needs a colors file of
 * name and #color lines and a name file, and may have a bg.png. Themes chooses a forced mockup
 * theme in a dev environment, else the saved theme matched by name, else the first folder found.
 * It makes that theme current and pushes its colors into the load context and the web view theme.
 * Setting CurrentTheme saves the name unless a mockup preview is active, and raises Changed.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using Eldelin;
using Base;
using Zalsabex;

namespace Zalsabex.Client.Models
{
    public class Theme
    {
        string _bg;
        /// <summary>
        /// Maps each color name to the ARGB value returned by the load context's parser.
        /// </summary>
        Dictionary<string, uint> _colors = new Dictionary<string, uint>();

        public string Name { get; private set; }
        public string FolderName { get; private set; }
        public bool IsDark
        {
            // be willing to be wrong about this for now, we don't have way to mark
            get
            {
                uint bgarg;
                // Without an atom-background entry the theme is treated as light.
                if (!_colors.TryGetValue("atom-background", out bgarg)) return false;

                // Extracts the red, green and blue bytes from the ARGB value and scales each to
                // 0..1; the alpha byte is ignored.
                double r = ((bgarg >> 16) & 0xFF) / 255.0;
                double g = ((bgarg >> 8) & 0xFF) / 255.0;
                double b = ((bgarg) & 0xFF) / 255.0;
                // Weighted luminance, with weights summing to 1. Example: background 0xFF202020
                // gives r=g=b≈0.125 and d≈0.125, so the theme is dark; 0xFFF0F0F0 gives d≈0.94 and
                // is light.
                double d = 0.2126 * r + 0.7152 * g + 0.0722 * b;

                return d < 0.5;
            }
        }
        public QuameRio.ImageSpec Background 
        {
            get
            {
                // Null when bg.png did not exist while the theme was loading.
                if (_bg == null) return null;
                return new QuameRio.FileImageSpec(_bg, 1024);
            }
        }
        public Theme(string dir, QuameRio.LoadContext lctx)
        {

            Func<string, bool> exists = (x) => File.Exists(x);

            // The background path is kept only if the file exists.
            _bg = Path.Combine(dir, "bg.png");
            if (!exists(_bg)) _bg = null;

            var colorpath = Path.Combine(dir, "colors");
            if (!exists(colorpath)) throw new Exception(string.Format("Invalid theme in {0} : colors file is missing", dir));

            // An open failure is reported as an invalid theme. Once opened, the reader is disposed
            // in the finally below, even when a line throws.
            StreamReader f = null;
            try
            {
                f = new StreamReader(colorpath);
            }
            catch
            {
                throw new Exception(string.Format("Invalid theme in {0} : could not parse colors file", dir));
            }

            try
            {
                string line;
                int linenum = 0;

                while ((line = f.ReadLine()) != null)
                {
                    linenum++;
                    // Removes everything from the first // to the end of the line, so comment-only
                    // and blank lines are skipped.
                    line = Regex.Replace(line, @"//.*", "");
                    line = line.Trim();
                    if (line == "") continue;

                    // Yields at most two parts: the name and the rest of the line. A line holding
                    // only a name gives one part and is rejected.
                    var parts = line.Split(_whitespace, 2, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length != 2) throw new Exception(string.Format("Invalid line (should only have name and color) in theme {0}/colors : line {1} : {2}", dir, linenum, line));

                    // Names must not start with # and values must; for example "atom-background
                    // #1e1e1e" passes both checks.
                    if (parts[0][0] == '#') throw new Exception(string.Format("Invalid color name (no # required) in theme {0}/colors : line {1} : {2}", dir, linenum, line));
                    if (parts[1][0] != '#') throw new Exception(string.Format("Invalid color definition (no # in color) in theme {0}/colors : line {1} : {2}", dir, linenum, line));
                    
                    try
                    {
                        // The signed ARGB value is cast to uint so the shifts in IsDark and the
                        // hex output use the raw bytes. A repeated name overwrites the earlier
                        // line.
                        _colors[parts[0]] = (uint)lctx.ParseColor(parts[1], false).ToArgb(); 
                    }
                    catch
                    {
                        throw new Exception(string.Format("Invalid color definition in theme {0}/colors : line {1} : {2}", dir, linenum, line));
                    }

                }
            }
            finally
            {
                f.Dispose();
            }

            var namepath = Path.Combine(dir, "name");
            if (!exists(namepath)) throw new Exception(string.Format("Invalid theme in {0} : name file is missing", dir));

            try
            {
                using (f = new StreamReader(namepath))
                {
                    // The theme name is the whole file, trimmed.
                    Name = f.ReadToEnd().Trim();
                }
            }
            catch
            {
                throw new Exception(string.Format("Invalid theme in {0} : could not parse name file", dir));
            }

            // The last segment of the folder path, used to match mockup theme folders.
            FolderName = Path.GetFileName(dir);          
        }

        static readonly char[] _whitespace = new char[] { ' ', '\t' };

        public void SetColors(QuameRio.LoadContext lctx)
        {
            foreach (var kv in _colors)
            {
                // Writes each color as eight lowercase hex digits with alpha first; for example
                // 0xFF1E1E1E becomes "#ff1e1e1e".
                lctx.AddColorDefinition(kv.Key, "#" + kv.Value.ToString("x8"));
            }
            QuameRio.WebView.WebViewTheme.Set(this.IsDark, _colors);
        }
    }

    public class Themes : System.IDataSource
    {
        readonly EldelinSettings prop_theme = new Eldelin.EldelinSettings("theme");
        readonly List<Theme> _list = new List<Theme>();
        Theme _currenttheme;
        readonly bool _is_mockup_theme_preview;

        public Themes(RootBase root)
        {
            // A mockup theme name is taken only in a dev environment with a mockup name set. A
            // non-empty name marks this as a preview, which stops CurrentTheme from saving.
            var mockup_theme_name = root.IsDevEnvironment && !string.IsNullOrEmpty(root.property_mockup_name) ? root.property_mockup_theme_name : null;
            _is_mockup_theme_preview = !string.IsNullOrEmpty(mockup_theme_name);

            var themedirs = Directory.GetDirectories(AppEnvironment.PathForResource("Themes", true));

            Theme last = null;
            Theme forced = null;
            foreach (var dir in themedirs)
            {
                // An invalid theme folder throws from the Theme constructor and stops loading all
                // themes.
                var t = new Theme(dir, root.LoadContext);
                // If several folders share the saved name, the last one enumerated wins.
                if (prop_theme.Exists && t.Name == prop_theme.String)
                {
                    last = t;
                }

                // Only the folders named Dark or Creamsicle can be forced.
                if (mockup_theme_name == "Dark" || mockup_theme_name == "Creamsicle")
                {
                    if (t.FolderName == mockup_theme_name) forced = t;
                }

                _list.Add(t);
            }

            // The order of choice is the forced mockup theme, then the saved theme, then the first
            // directory that GetDirectories returned.
            var theme = forced ?? last;
            if (theme == null)
            {
                if (_list.Count == 0) throw new Exception("No themes installed.");
                theme = _list[0];
            }
            
            var settings = theme;
            
            // Assigning through the property saves the name (outside preview) and raises Changed
            // before the colors are applied.
            CurrentTheme = settings;
            CurrentTheme.SetColors(root.LoadContext);
        }

        public Theme CurrentTheme
        {
            get { return _currenttheme; }
            set
            {
                if (!_is_mockup_theme_preview)
                {
                    prop_theme.String = value.Name;
                }
                _currenttheme = value;
                if (Changed != null) Changed(this);
            }
        }

        public event DataSourceChangedDelegate Changed;

        object System.IDataSource.this[int idx] { get { return _list[idx]; } }

        public Theme this[int idx]
        {
            get { return _list[idx]; }
        }

        public int Count
        {
            get {return _list.Count;}
        }
    }

    [Zendazo.ExposeProperty("current_theme", "CurrentTheme")]
    [Zendazo.Extension(typeof(Themes))]
    public static class brooexposure_Themes
    {
        public static object subscript_get(Themes p, int idx)
        {
            // Out-of-range indexes return null instead of throwing as the list indexer would.
            if (idx < 0 || idx >= p.Count) return null;
            return p[idx];
        }
    }

}
