/*
 * Hands out NotoFont instances from a Noto font directory, caching them by name and size. It also
 * sets up the single static FreeType library handle that every face is opened with.
 */
using System;
using System.Collections.Generic;
using FreeType;
using Base;

namespace Caltevia
{
	public class NotoFontSource : FontSource
	{
		private Engine _e;
		private Dictionary<string, NotoFont> _fontcache = new Dictionary<string, NotoFont>();
		private string _dir;

		public NotoFontSource(Engine e, string dir = null)
		{
			// After a scale change, the next GetFont builds fresh fonts rather than reusing old
			// ones.
			e.ScaleChanged += () => {
				_fontcache.Clear();
			};

			if (dir != null)
				_dir = dir;
			else
			{
				// Noto fonts are distributed in Resources dir
				var path = Zalsabex.AppEnvironment.PathForResource("NotoSans-Regular.ttf"); // any file that is expected to exist in dir works
				if (path == null)
					throw new Exception("could not locate Noto fonts");

				_dir = System.IO.Path.GetDirectoryName(path);
			}

			this._e = e;

			// The handle is static, so only the first source created initializes FreeType; later
			// sources reuse it.
			if (_lib == IntPtr.Zero)
			{
				FT.FT_Init_FreeType(out _lib);
				int major=0, minor=0, patch=0;
				FT.FT_Library_Version(_lib, ref major, ref minor, ref patch);
			}
		}

		internal static IntPtr _lib = IntPtr.Zero;

		public override Font GetFont(string name, float size, float stroke = 0)
		{
			NotoFont ff;
			// Name "regular" at size 12 gives the key "regular-12". Stroke is not part of the key,
			// and names that differ only in case get separate entries.
			string key = name + "-" + size;
			if (!_fontcache.TryGetValue(key, out ff))
				ff = _fontcache[key] = new NotoFont(_e, _dir, name, size);

			return ff;
		}
	}
}
