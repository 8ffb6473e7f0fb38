/*
 * Attaches a language tag to individual string objects, keyed by reference in a weak table so a
 * tag never keeps its string alive; Propagate copies a tag onto a derived string.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Zendazo.Runtime
{
	public static class LanguageTag
	{
		static ConditionalWeakTable<string, string> _language_tags = new ConditionalWeakTable<string, string>();
		public static string Apply(string value, string language)
		{
			// Removing first lets Apply overwrite an existing tag, since Add throws on a duplicate
			// key; a null language only clears it.
			_language_tags.Remove(value);
			if (language != null)
				_language_tags.Add(value, language);
			return value;
		}
		public static string Get(string value)
		{
			if (value == null) return null;
			if (_language_tags.TryGetValue(value, out var lang))
				return lang;
			return null;
		}
		public static string Propagate(string from, string to)
		{
			if (to == null || from == null)
				return to;
			string lang = Get(from);
			if (lang != null)
				return Apply(to, lang);
			return to;
		}
		public static string Propagate(IEnumerable<string> from, string to)
		{
			if (to == null || from == null)
				return to;
			string lang = null;
			// The first tagged source wins; later ones are ignored.
			foreach (string it in from)
			{
				lang = Get(it);
				if (lang != null) break;
			}
			if (lang != null)
				return Apply(to, lang);
			return to;
		}
	}
}
