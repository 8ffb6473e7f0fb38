using System;

namespace Eldelin {
    /// <summary>
    /// How the hosted web UI's request paths are read.
    /// </summary>
    public static class WebUiRoute {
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
