/*
 * Builds a jump index over an ordered sequence of sort keys, giving the position where each new
 * year or initial letter starts; IndexMode.None gives null.
 */
using System;
using System.Collections.Generic;
using Base;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile {
	public static class IndexHelper {
		public static JList MakeIndex (IEnumerable<string> sortKeys, IndexMode indexmode) {
			if (indexmode == IndexMode.None)
				return null;

			string GetText (string sk) {
				// Headings don't map to indexes
				if (sk.StartsWith ('\n'))
					return "";

				switch (indexmode) {
				case IndexMode.Date:
					// Year is the first 4 chars of ISO date
					return sk.Substring(0, Math.Min(sk.Length,4));
				case IndexMode.Alpha:
					// First letter of sortname
					var c = sk.Substring(0,1).ToUpperInvariant();
					return char.IsDigit(c[0]) ? "#" : c;
				}

				throw new ArgumentException ("indexmode");
			}

			int num = 0;
			var outdata = new JList ();

			string prevtext = null;
			foreach (var sk in sortKeys) {
				var text = GetText (sk);

				// An entry is added only when the text changes, so Alpha keys apple, avocado,
				// banana, 1984 give A at offset 0, B at 2 and # at 3.
				if (prevtext != text) {
					outdata.Add (new JDictionary {
						{"offset", num},
						{"text", text}
					});
				}

				prevtext = text;
				num++;
			}

			return outdata;
		}
	}
}
