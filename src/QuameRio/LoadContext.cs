using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Threading.Tasks;
using Zalsabex;
using Zendazo;
using Icon = Meltelio.Icon;

namespace QuameRio
{
	/// <summary>
	/// What the UI markup is loaded into: the engine, the script context, and the registries of
	/// named things (colors, strings, drawables, styles, default styles, keyframes, components).
	/// A child context looks names up in itself first, then in its parent.
	/// </summary>
	public class LoadContext
	{
		readonly Dictionary<string, string> _colors = new Dictionary<string, string>();
		readonly Dictionary<string, Str> _strs = new Dictionary<string, Str>();
		readonly Dictionary<string, Drawable> _drawables = new Dictionary<string, Drawable>();
		readonly Dictionary<string, Icon> _icons = new Dictionary<string, Icon>();

		public LoadContext(Engine engine, LoadContext parent, BrooContext brooContext)
		{
			Engine = engine;
			Parent = parent;
			BrooContext = brooContext ?? parent?.BrooContext;
		}

		public Engine Engine { get; }
		public LoadContext Parent { get; }
		public BrooContext BrooContext { get; set; }

		public Dictionary<string, StyleRoot> StyleRootCache { get; } = new Dictionary<string, StyleRoot>();
		public Dictionary<string, string> DefaultStyleCache { get; } = new Dictionary<string, string>();
		public Dictionary<string, KeyframeDefinition> KeyframeCache { get; } = new Dictionary<string, KeyframeDefinition>();
		public Dictionary<string, Component> ComponentCache { get; } = new Dictionary<string, Component>();

		public void AddColorDefinition(string name, string value)
		{
			_colors[name] = value;
		}

		/// <summary>
		/// "#rrggbb" or "#aarrggbb", or a name defined by a color entry here or in a parent
		/// context (its value is parsed in turn). Anything else throws when the color is
		/// required, and gives Color.Empty when it is not.
		/// </summary>
		public Color ParseColor(string s, bool required)
		{
			if (!string.IsNullOrEmpty(s)) {
				if (s[0] == '#') {
					var hex = s.Substring(1);
					if ((hex.Length == 6 || hex.Length == 8) && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
						return Color.FromArgb((int)(hex.Length == 6 ? 0xFF000000u | v : v));
				} else {
					for (var lc = this; lc != null; lc = lc.Parent)
						if (lc._colors.TryGetValue(s, out var value))
							return lc.ParseColor(value, required);
				}
			}
			if (required)
				throw new FormatException("invalid color: " + s);
			return Color.Empty;
		}

		public void SetStr(string name, Str str)
		{
			if (name == null)
				return;
			if (str == null)
				_strs.Remove(name);
			else
				_strs[name] = str;
		}

		public Str GetStr(string name)
		{
			for (var lc = this; lc != null; lc = lc.Parent)
				if (lc._strs.TryGetValue(name, out var s))
					return s;
			return null;
		}

		public void SetDrawable(string name, Drawable d)
		{
			if (name == null)
				return;
			if (d == null)
				_drawables.Remove(name);
			else
				_drawables[name] = d;
		}

		public Drawable GetDrawable(string name)
		{
			for (var lc = this; lc != null; lc = lc.Parent)
				if (lc._drawables.TryGetValue(name, out var d))
					return d;
			return null;
		}

		/// <summary>
		/// The icon of that name: one this context or a parent already has, else the image
		/// resource of that name ("~/" names a path under the resources), loaded once.
		/// </summary>
		public Icon GetIcon(string name)
		{
			for (var lc = this; lc != null; lc = lc.Parent)
				if (lc._icons.TryGetValue(name, out var icon))
					return icon;
			var root = this;
			while (root.Parent != null)
				root = root.Parent;
			return root._icons[name] = GetIconFromFile(name, NullSize.Null, false, false);
		}

		/// <summary>
		/// Starts loading the atlas of that name: the images of the resource folder of that name
		/// (no atlas file or format is in the first commit), each into a texture, kept as the
		/// icons GetIcon hands out under their resource names ("ui/..."). Null when no resource
		/// path holds it.
		/// </summary>
		public Task LoadAtlasByName(string name)
		{
			var dir = AppEnvironment.PathForResource(name, true);
			if (dir == null)
				return null;
			return Task.Run(() => {
				var icons = new Dictionary<string, Icon>();
				foreach (var file in System.IO.Directory.GetFiles(dir, "*", System.IO.SearchOption.AllDirectories)) {
					var res = name + "/" + System.IO.Path.GetRelativePath(dir, file).Replace('\\', '/');
					icons[res] = GetIconFromFile(res, NullSize.Null, false, false);
				}
				// Handed over on the render thread, where GetIcon reads them.
				Engine.DeviceTarget.Post(() => {
					foreach (var kv in icons)
						_icons[kv.Key] = kv.Value;
				});
			});
		}

		/// <summary>
		/// Loads an image resource into a texture of its own, at size where given (device pixels);
		/// wrap repeats it (tiled images). Throws when there is no such resource or it can't be
		/// loaded.
		/// </summary>
		public Icon GetIconFromFile(string path, NullSize size, bool wrap, bool genMipmaps)
		{
			var name = path.StartsWith("~/", StringComparison.Ordinal) ? path.Substring(2) : path;
			if (AppEnvironment.PathForResource(name, false) == null)
				throw new System.IO.FileNotFoundException("no image resource " + path);
			var texture = OpenGlTexture.LoadResourceFull(Engine.DeviceTarget, name, (int?)size.Width, (int?)size.Height, true, wrap, genMipmaps, false, false, true).Result;
			if (texture == null)
				throw new FormatException("could not load image resource " + path);
			return new Icon(texture, 0, 0, texture.ContentUvWidth, texture.ContentUvHeight,
				new SizeF(texture.ContentWidth, texture.ContentHeight), !texture.ContentIsOpaque, texture.ContentIsPremultiplied);
		}
	}
}
