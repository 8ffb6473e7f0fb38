using System;
using System.Collections.Generic;

namespace Eldelin {
    /// <summary>
    /// How the hosted web UI's request paths are read.
    /// </summary>
    public static class WebUiRoute {
        /// <summary>
        /// A fetched copy of an upstream resource.
        /// </summary>
        public sealed class Entry {
            public byte[] Body;
            public string ContentType;
        }

        // Remembered copies by upstream url, oldest first, so the oldest go when the limit is passed.
        static readonly object _lock = new object();
        static readonly LinkedList<KeyValuePair<string, Entry>> _order = new LinkedList<KeyValuePair<string, Entry>>();
        static readonly Dictionary<string, LinkedListNode<KeyValuePair<string, Entry>>> _cache = new Dictionary<string, LinkedListNode<KeyValuePair<string, Entry>>>();
        static long _cachebytes;

        public const long CacheLimitBytes = 64L * 1024 * 1024;

        public static int CacheCount { get { lock (_lock) return _cache.Count; } }
        public static long CacheBytes { get { lock (_lock) return _cachebytes; } }

        /// <summary>
        /// Keeps a copy of what upstream served, replacing an earlier one; the oldest copies go
        /// while the cache holds more than CacheLimitBytes.
        /// </summary>
        public static void Remember(string upstream, byte[] body, string contenttype) {
            lock (_lock) {
                if (_cache.TryGetValue(upstream, out var old)) {
                    _order.Remove(old);
                    _cachebytes -= old.Value.Value.Body.Length;
                }
                _cache[upstream] = _order.AddLast(new KeyValuePair<string, Entry>(upstream, new Entry { Body = body, ContentType = contenttype }));
                _cachebytes += body.Length;
                while (_cachebytes > CacheLimitBytes && _order.Count > 0) {
                    var oldest = _order.First;
                    _order.RemoveFirst();
                    _cache.Remove(oldest.Value.Key);
                    _cachebytes -= oldest.Value.Value.Body.Length;
                }
            }
        }

        public static bool TryServeRemembered(string upstream, out Entry entry) {
            lock (_lock) {
                entry = _cache.TryGetValue(upstream, out var node) ? node.Value.Value : null;
                return entry != null;
            }
        }

        /// <summary>
        /// Whether the path names an HTML document rather than an asset: its last segment has no
        /// file extension, or ends in .html or .htm. The query string is not part of the path.
        /// </summary>
        public static bool IsDocument(string path) {
            if (path == null) return false;
            int q = path.IndexOfAny(new[] { '?', '#' });
            if (q >= 0) path = path.Substring(0, q);
            var last = path.Substring(path.LastIndexOf('/') + 1);
            int dot = last.LastIndexOf('.');
            if (dot < 0) return true;
            var ext = last.Substring(dot);
            return ext.Equals(".html", StringComparison.OrdinalIgnoreCase) || ext.Equals(".htm", StringComparison.OrdinalIgnoreCase);
        }
    }
}
