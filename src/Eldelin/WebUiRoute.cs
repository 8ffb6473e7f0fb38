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
            /// <summary>
        /// The deployment the hosted UI comes from when no other base is configured.
        /// </summary>
        public const string DefaultBaseUrl = "https://webui.services.example/";

        // Set by the broker's web module; read on every use, so later changes are seen.
        public static Func<string> BaseUrlSource;
        public static Func<bool> BaseUrlIsFromCommandLine;
        public static Func<bool> IsDevEnvironment;

        static readonly string[] _prefixes = { "/webui/", "/assets/" };

        /// <summary>
        /// The configured base when it is acceptable (see Accepts), else DefaultBaseUrl.
        /// </summary>
        public static string BaseUrl {
            get {
                var configured = BaseUrlSource?.Invoke();
                var fromcommandline = BaseUrlIsFromCommandLine?.Invoke() == true;
                var isdev = IsDevEnvironment?.Invoke() == true;
                return Accepts(configured, fromcommandline, isdev) ? configured : DefaultBaseUrl;
            }
        }

        /// <summary>
        /// An https base is accepted from the bits service or the command line; an http base on
        /// loopback only from the command line in a dev environment; anything else is refused.
        /// </summary>
        public static bool Accepts(string baseurl, bool fromcommandline, bool isdev) {
            if (string.IsNullOrWhiteSpace(baseurl) || !Uri.TryCreate(baseurl, UriKind.Absolute, out var u))
                return false;
            if (u.Scheme == Uri.UriSchemeHttps)
                return true;
            return u.Scheme == Uri.UriSchemeHttp && u.IsLoopback && fromcommandline && isdev;
        }

        /// <summary>
        /// Whether a request path belongs to the hosted UI: /webui/ and /assets/ and what lies
        /// under them.
        /// </summary>
        public static bool Owns(string path) {
            if (path == null) return false;
            foreach (var p in _prefixes) {
                if (path.StartsWith(p, StringComparison.Ordinal) || path == p.TrimEnd('/'))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The deployment URL for a request path: /webui/x is base + x and /assets/x is base +
        /// assets/x, with the query ("?..." or null) passed on. Null for a path the UI does not
        /// own or one with a "." or ".." segment.
        /// </summary>
        public static string Upstream(string path, string query, string baseurl) {
            if (!Owns(path) || string.IsNullOrEmpty(baseurl)) return null;
            var rel = path.StartsWith("/webui", StringComparison.Ordinal)
                ? path.Substring("/webui".Length).TrimStart('/')
                : path.TrimStart('/');
            foreach (var seg in rel.Split('/')) {
                if (seg == "." || seg == "..") return null;
            }
            var url = (baseurl.EndsWith("/", StringComparison.Ordinal) ? baseurl : baseurl + "/") + rel;
            return string.IsNullOrEmpty(query) ? url : url + query;
        }

        static readonly Dictionary<string, string> _types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            { ".html", "text/html; charset=utf-8" },
            { ".htm", "text/html; charset=utf-8" },
            { ".js", "text/javascript; charset=utf-8" },
            { ".mjs", "text/javascript; charset=utf-8" },
            { ".css", "text/css; charset=utf-8" },
            { ".json", "application/json" },
            { ".map", "application/json" },
            { ".txt", "text/plain; charset=utf-8" },
            { ".svg", "image/svg+xml" },
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" },
            { ".webp", "image/webp" },
            { ".ico", "image/x-icon" },
            { ".woff", "font/woff" },
            { ".woff2", "font/woff2" },
            { ".wasm", "application/wasm" },
        };

        static string _PathOf(string upstream) {
            return Uri.TryCreate(upstream, UriKind.Absolute, out var u) ? u.AbsolutePath : upstream;
        }

        /// <summary>
        /// The type the upstream path's extension calls for; a document is HTML; null for an
        /// extension not known here.
        /// </summary>
        static string _Expected(string upstream) {
            var path = _PathOf(upstream);
            if (IsDocument(path)) return "text/html; charset=utf-8";
            var last = path.Substring(path.LastIndexOf('/') + 1);
            var dot = last.LastIndexOf('.');
            return dot >= 0 && _types.TryGetValue(last.Substring(dot), out var t) ? t : null;
        }

        static string _MediaType(string contenttype) {
            var semi = contenttype.IndexOf(';');
            return (semi < 0 ? contenttype : contenttype.Substring(0, semi)).Trim();
        }

        /// <summary>
        /// The type the body is served with: the one upstream sent, else the one its extension
        /// calls for, else application/octet-stream.
        /// </summary>
        public static string ContentTypeFor(string upstream, string servertype) {
            if (!string.IsNullOrWhiteSpace(servertype)) return servertype;
            return _Expected(upstream) ?? "application/octet-stream";
        }

        /// <summary>
        /// The type the extension calls for when upstream sent a different one; null when they
        /// agree or either is unknown. Parameters such as charset are not compared.
        /// </summary>
        public static string DisagreementWith(string upstream, string servertype) {
            var expected = _Expected(upstream);
            if (expected == null || string.IsNullOrWhiteSpace(servertype)) return null;
            return string.Equals(_MediaType(expected), _MediaType(servertype), StringComparison.OrdinalIgnoreCase) ? null : expected;
        }

        /// <summary>
        /// Assets (anything under /assets/ that is not a document) never change under one url;
        /// documents and everything else are revalidated.
        /// </summary>
        public static bool IsCacheable(string upstream) {
            var path = _PathOf(upstream);
            return path.IndexOf("/assets/", StringComparison.Ordinal) >= 0 && !IsDocument(path);
        }
    }
}
