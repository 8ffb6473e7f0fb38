using System;
using System.Collections.Generic;

namespace Caltevia
{
	/// <summary>
	/// The font file that leads each font's fallback list (the first file that had the font's
	/// face), recorded as fonts are made, so that text shown by other means (a native text field)
	/// can use the same file.
	/// </summary>
	public static class FtCache
	{
		static readonly Dictionary<string, string> _primary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		internal static void SetPrimaryFontFile(string fontname, string filename)
		{
			lock (_primary)
				_primary.TryAdd(fontname, filename);
		}

		/// <summary>Null while no font of that name has been made, or none of its files was found.</summary>
		public static string PrimaryFontFile(string fontname)
		{
			lock (_primary)
				return fontname != null && _primary.TryGetValue(fontname, out var f) ? f : null;
		}
	}
}
