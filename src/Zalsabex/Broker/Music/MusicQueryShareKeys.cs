/*
 * Builds byte-array share keys for music queries and produces short readable descriptions of a
 * query for tracing. Each public builder hands SharedQueryKey.Build four things: a kind prefix,
 * the profile id, the criteria serialized by its matching serializer, and a callback that appends
 * the remaining fields of that request type through one of the suffix methods. Every suffix
 * encodes its ordering object by reflection through WriteOrdering. Describe formats an ordering, a
 * direction arrow and the criteria properties that differ from a default-constructed instance,
 * caching the reflected ordering properties and the default instances per type under locks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MusicDb;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Eldelin;

namespace Zalsabex.Broker.Music {
    /// <summary>
    /// Phase 0 shared query keys. There is a distinct kind prefix per request type and the ProfileSid
    /// is in the key. The serialized criteria form the content, followed by the request fields that
    /// the criteria serializer does not cover (languages, ordering and flags).
    /// </summary>
    internal static class MusicQueryShareKeys {

        /// <summary>
        /// Kind prefixes keep keys of different request types apart even when their serialized
        /// content matches; changing a value changes every key built under it.
        /// </summary>
        public const string TrackKind = "track";
        public const string AlbumKind = "album";
        public const string TrackAlbumCriteriaKind = "track/albumcriteria";
        public const string PerformerKind = "performer";
        public const string WorkKind = "work";
        public const string TagKind = "tag";

        public static byte[] Track(Library lib, Sooid profileid, TrackQueryCriteria c)
            => SharedQueryKey.Build(TrackKind, profileid, TrackQueryCriteriaSerializer.Serialize(lib, c),
                w => TrackSuffix(w, c));

        /// <summary>
        /// Unlike the other builders, the kind comes from the caller, so album criteria can be
        /// keyed under more than one prefix, for example AlbumKind or TrackAlbumCriteriaKind.
        /// </summary>
        public static byte[] Album(Library lib, string kind, Sooid profileid, AlbumQueryCriteria c)
            => SharedQueryKey.Build(kind, profileid, AlbumQueryCriteriaSerializer.Serialize(lib, c),
                w => AlbumSuffix(w, c));

        public static byte[] Performer(Library lib, Sooid profileid, PerformerQueryCriteria c)
            => SharedQueryKey.Build(PerformerKind, profileid, PerformerQueryCriteriaSerializer.Serialize(lib, c),
                w => PerformerSuffix(w, c));

        public static byte[] Work(Library lib, Sooid profileid, WorkQueryCriteria c)
            => SharedQueryKey.Build(WorkKind, profileid, WorkQueryCriteriaSerializer.Serialize(lib, c),
                w => WorkSuffix(w, c));

        public static byte[] Tag(Library lib, Sooid profileid, TagQueryCriteria c)
            => SharedQueryKey.Build(TagKind, profileid, TagQueryCriteriaSerializer.Serialize(lib, c),
                w => TagSuffix(w, c));

        /// <summary>The non-criteria input fields of each request type. Every field the cache
        /// serializer does not already cover goes in.</summary>
        internal static void TrackSuffix(SharedQueryKeyWriter w, TrackQueryCriteria c) {
            // The write order is part of the key format: reordering or inserting a write gives
            // different keys for the same request.
            w.Write(c.UiLanguage);
            w.Write(c.LanguagePreferences);
            WriteOrdering(w, c.Ordering);
            w.Write(c.RequiresMissingItems);
        }

        internal static void AlbumSuffix(SharedQueryKeyWriter w, AlbumQueryCriteria c) {
            w.Write(c.UiLanguage);
            w.Write(c.LanguagePreferences);
            WriteOrdering(w, c.Ordering);
            w.Write(c.RequiresMissingItems);
        }

        /// <summary>
        /// Performer criteria write two composer-export flags where the other types write
        /// RequiresMissingItems.
        /// </summary>
        internal static void PerformerSuffix(SharedQueryKeyWriter w, PerformerQueryCriteria c) {
            w.Write(c.UiLanguage);
            w.Write(c.LanguagePreferences);
            WriteOrdering(w, c.Ordering);
            w.Write(c.RequireIsComposerExportSupported);
            w.Write(c.ExcludeIsComposerExportSupported);
        }

        internal static void WorkSuffix(SharedQueryKeyWriter w, WorkQueryCriteria c) {
            w.Write(c.UiLanguage);
            w.Write(c.LanguagePreferences);
            WriteOrdering(w, c.Ordering);
            w.Write(c.RequiresMissingItems);
        }

        /// <summary>
        /// Tag criteria contribute no language preferences and no flags.
        /// </summary>
        internal static void TagSuffix(SharedQueryKeyWriter w, TagQueryCriteria c) {
            w.Write(c.UiLanguage);
            WriteOrdering(w, c.Ordering);
        }

        /// <summary>
        /// A leading boolean separates a null ordering from a present one; a present ordering then
        /// adds one scalar per readable property in name order, so the key does not depend on the
        /// order reflection returns properties.
        /// </summary>
        internal static void WriteOrdering(SharedQueryKeyWriter w, object ordering) {
            if (ordering == null) {
                w.Write(false);
                return;
            }
            w.Write(true);
            foreach (var p in _OrderingProps(ordering.GetType()))
                _WriteScalar(w, p.GetValue(ordering));
        }

        static readonly Dictionary<Type, PropertyInfo[]> _orderingprops = new Dictionary<Type, PropertyInfo[]>();

        /// <summary>
        /// Results are cached per type under a lock because the static dictionary is shared by all
        /// callers. Indexed properties are dropped since GetValue without arguments cannot read
        /// them, and the ordinal sort keeps the order culture-independent.
        /// </summary>
        static PropertyInfo[] _OrderingProps(Type t) {
            lock (_orderingprops) {
                PropertyInfo[] c;
                if (!_orderingprops.TryGetValue(t, out c)) {
                    c = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                        .OrderBy(p => p.Name, StringComparer.Ordinal).ToArray();
                    _orderingprops[t] = c;
                }
                return c;
            }
        }

        /// <summary>
        /// Null is written as a false boolean and enums as their Int32 value; any other type throws
        /// NotSupportedException instead of writing an encoding that might not be canonical.
        /// </summary>
        static void _WriteScalar(SharedQueryKeyWriter w, object v) {
            if (v == null) { w.Write(false); return; }
            if (v is bool b) w.Write(b);
            else if (v is int i) w.Write(i);
            else if (v is string s) w.Write(s);
            else if (v is Enum e) w.Write(Convert.ToInt32(e));
            else throw new NotSupportedException($"share-key: ordering member of type {v.GetType().Name} has no canonical encoding; add one to _WriteScalar");
        }

        /// <summary>
        /// Output is capped at 100 characters: longer text is cut to 99 and an ellipsis is
        /// appended. For example, ordering "Title" with Descending starts the text as "Title↓", and
        /// the active filters follow.
        /// </summary>
        public static string Describe(object ordering, OrderingDirection dir, object criteria) {
            var sb = new System.Text.StringBuilder();
            sb.Append(ordering).Append(dir == OrderingDirection.Descending ? "↓" : "↑");
            if (criteria != null) _AppendActiveFilters(sb, criteria);
            if (sb.Length > 100) { sb.Length = 99; sb.Append('…'); }
            return sb.ToString();
        }

        static readonly Dictionary<Type, object> _defaultcriteria = new Dictionary<Type, object>();

        /// <summary>
        /// A failed construction is cached as null too, so the warning is logged once per type and
        /// later calls return null at once; Activator.CreateInstance needs a public parameterless
        /// constructor.
        /// </summary>
        static object _DefaultOf(Type t) {
            lock (_defaultcriteria) {
                if (!_defaultcriteria.TryGetValue(t, out var d)) {
                    try { d = Activator.CreateInstance(t); }
                    catch (Exception e) { d = null; Debug.WriteWarning($"[music/query] no default for {t.Name}, querytrace facets unreliable: {e.Message}"); }
                    _defaultcriteria[t] = d;
                }
                return d;
            }
        }

        // querytrace identification only. Diffs against a default instance per property.
        static void _AppendActiveFilters(System.Text.StringBuilder sb, object criteria) {
            // Without a default instance there is nothing to diff against, so a marker is appended
            // in place of filters.
            var def = _DefaultOf(criteria.GetType());
            if (def == null) { sb.Append(" ?nodefaults"); return; }
            foreach (var p in criteria.GetType().GetProperties()) {
                var n = p.Name;
                // The ordering and language fields are skipped, as are names ending in Mode or
                // Objects.
                if (n == "Ordering" || n == "UiLanguage" || n == "LanguagePreferences" || n.EndsWith("Mode") || n.EndsWith("Objects")) continue;
                object v, dv = null;
                // A property whose getter throws is left out of the description instead of failing
                // it.
                try { v = p.GetValue(criteria); if (def != null) dv = p.GetValue(def); } catch { continue; }
                if (_DefaultEqual(v, dv)) continue;
                var prefix = ""; var label = n;
                // Both prefixes are seven characters long, so Substring(7) strips them. For
                // example, RequireIsComposerExportSupported becomes "+isComposerExportSupported"
                // once the first letter is lowered.
                if (n.StartsWith("Require")) { prefix = "+"; label = n.Substring(7); }
                else if (n.StartsWith("Exclude")) { prefix = "-"; label = n.Substring(7); }
                label = label.Replace("TextFilter", "").Replace("Filter", "");
                // A property named just TextFilter or Filter strips to empty, so it is labelled
                // "txt".
                if (label.Length == 0) label = "txt";
                label = char.ToLowerInvariant(label[0]) + label.Substring(1);
                // For booleans, a Require or Exclude prefix alone is shown; without a prefix,
                // false gets "!" and true shows the bare label.
                if (v is string s) sb.Append(' ').Append(label).Append(":\"").Append(_Trunc(s, 16)).Append('"');
                else if (v is System.Collections.ICollection col) sb.Append(' ').Append(prefix).Append(label).Append(':').Append(_DescribeList(col));
                else if (v is bool b) sb.Append(' ').Append(prefix.Length > 0 ? prefix : (b ? "" : "!")).Append(label);
                else sb.Append(' ').Append(prefix).Append(label).Append(':').Append(v);
            }
        }

        static bool _DefaultEqual(object a, object b) {
            if (a == null && b == null) return true;
            if (a == null || b == null) return false;
            if (a is string s1 && b is string s2) return s1 == s2;
            // Collections count as equal to the default when their sizes match; element values are
            // not compared.
            if (a is System.Collections.ICollection c1 && b is System.Collections.ICollection c2) return c1.Count == c2.Count;
            return a.Equals(b);
        }

        /// <summary>
        /// Shows up to two string items, each cut at 12 characters, plus a count of the rest:
        /// ["rock","jazz","pop","folk"] gives "rock,jazz+2". Any non-string element falls back to
        /// the size alone, and an empty collection gives an empty string.
        /// </summary>
        static string _DescribeList(System.Collections.ICollection col) {
            var first = new System.Collections.Generic.List<string>();
            foreach (var o in col) {
                if (!(o is string s)) return col.Count.ToString(); // non-string collections: size only
                if (first.Count < 2) first.Add(_Trunc(s, 12));
            }
            var list = string.Join(",", first);
            if (col.Count > first.Count) list += "+" + (col.Count - first.Count);
            return list;
        }

        /// <summary>
        /// Strings of up to n characters pass unchanged; longer ones keep n characters plus an
        /// ellipsis.
        /// </summary>
        static string _Trunc(string s, int n) => s.Length <= n ? s : s.Substring(0, n) + "…";
    }
}
