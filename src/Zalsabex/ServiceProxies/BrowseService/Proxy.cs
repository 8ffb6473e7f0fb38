/*
 * Builds request URLs for the browse service and posts library data to them, returning the base
 * class's Result values. Each browse method passes its path and the spec's AddParams to _Url,
 * which collects the query pairs and appends them. The URL then goes to Post with the library info
 * and the collections, and most methods also pass content preferences and languages. The three
 * static settings are read through lambdas, so a later change also reaches proxies that already
 * exist.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Base;

namespace Zalsabex.ServiceProxies.BrowseService
{
    /// <summary>
    /// Client of the browse service, over metadata service 2's request helpers. The service's own
    /// routes are not in the first commit: the paths and the query parameters below are this
    /// rebuild's, read from what the callers send (a browser spec, the library's items in the body,
    /// languages, collections, content preferences), and a setting (OverrideBaseUrl) points the
    /// client elsewhere.
    /// </summary>
    public class Proxy : MetadataService2.BaseProxy
    {
        /// <summary>
        /// Static, so this is shared by every Proxy in the process, and the base reads its current
        /// value through the lambda each time it calls it.
        /// </summary>
        public static string OverrideBaseUrl;
        public static string Environment;
        public static string DefaultUrlParam;

        public Proxy(string baseurl = null, string identification = null) : base(
            "https://browseservice.service.example/", 1, "browseservice",
            () => OverrideBaseUrl, () => Environment, baseurl, identification, () => DefaultUrlParam)
        {
        }

        /// <summary>
        /// The spec's parameters come first, then the extras in argument order. For example, if
        /// AddParams adds "a=1" and the extras are "role=x" and "discographyVersion=2", the result
        /// is "path?a=1&amp;role=x&amp;discographyVersion=2".
        /// </summary>
        static string _Url(string path, Action<IList<string>> addparams, params string[] extra)
        {
            var qparams = new List<string>();
            // A null addparams is skipped, so only the extras are added.
            addparams?.Invoke(qparams);
            foreach (var p in extra)
            {
                // Null extras are dropped, which is how a missing role is left out of the query.
                if (p != null) qparams.Add(p);
            }
            // With no parameters the path is returned without a trailing "?".
            return qparams.Count == 0 ? path : path + "?" + string.Join("&", qparams);
        }

        public Task<Result<AlbumsBrowser>> PerformerAlbumsV2(string performerid, AlbumBrowserSpec spec, LibraryInfo libraryinfo, IList<string> languages, IList<string> collections, string contentPreferences, int discographyVersion, CancellationToken ctok = default)
        {
            // discographyVersion is always sent, so 0 gives "discographyVersion=0".
            // Uri.EscapeDataString turns "a/b" into "a%2Fb", so the id stays one path segment.
            var url = _Url($"v2/performers/{Uri.EscapeDataString(performerid)}/albums", spec.AddParams, "discographyVersion=" + discographyVersion);
            return Post<AlbumsBrowser>(url, libraryinfo, collections, ctok, contentPreferences, languages);
        }

        public Task<Result<AlbumsBrowser>> ElementAlbumsV2(string elementid, AlbumBrowserSpec spec, LibraryInfo libraryinfo, IList<string> languages, IList<string> collections, string role, string contentPreferences, int discographyVersion, CancellationToken ctok = default)
        {
            // The role is escaped and left out when null, unlike discographyVersion.
            var url = _Url($"v2/elements/{Uri.EscapeDataString(elementid)}/albums", spec.AddParams, role == null ? null : "role=" + Uri.EscapeDataString(role), "discographyVersion=" + discographyVersion);
            return Post<AlbumsBrowser>(url, libraryinfo, collections, ctok, contentPreferences, languages);
        }

        public Task<Result<AlbumsBrowser>> WorkAlbumsV2(string workid, AlbumBrowserSpec spec, LibraryInfo libraryinfo, IList<string> languages, IList<string> collections, string contentPreferences, CancellationToken ctok = default)
        {
            // There are no extras, so the query holds only what the spec adds.
            var url = _Url($"v2/works/{Uri.EscapeDataString(workid)}/albums", spec.AddParams);
            return Post<AlbumsBrowser>(url, libraryinfo, collections, ctok, contentPreferences, languages);
        }

        public Task<Result<WorksBrowser>> PerformerWorksV2(string performerid, WorkBrowserSpec spec, LibraryInfo libraryinfo, IList<string> collections, CancellationToken ctok = default)
        {
            // Performer works pass neither content preferences nor languages to Post.
            var url = _Url($"v2/performers/{Uri.EscapeDataString(performerid)}/works", spec.AddParams);
            return Post<WorksBrowser>(url, libraryinfo, collections, ctok);
        }

        public Task<Result<TracksBrowser>> WorkTracksV2(string workid, TrackBrowserSpec spec, LibraryInfo libraryinfo, IList<string> languages, IList<string> collections, string contentPreferences, CancellationToken ctok = default)
        {
            var url = _Url($"v2/works/{Uri.EscapeDataString(workid)}/tracks", spec.AddParams);
            return Post<TracksBrowser>(url, libraryinfo, collections, ctok, contentPreferences, languages);
        }

        public Task<Result<TracksBrowser>> PerformerTracksV2(string performerid, TrackBrowserSpec spec, LibraryInfo libraryinfo, IList<string> languages, IList<string> collections, string contentPreferences, CancellationToken ctok = default)
        {
            var url = _Url($"v2/performers/{Uri.EscapeDataString(performerid)}/tracks", spec.AddParams);
            return Post<TracksBrowser>(url, libraryinfo, collections, ctok, contentPreferences, languages);
        }

        public Task<Result<CountableTracksBrowser>> WorkCountableTracks(WorkCountableTracksRequest request, IList<string> collections, CancellationToken ctok)
        {
            // The request object is the body and the path carries no query, and the token has no
            // default here.
            return Post<CountableTracksBrowser>("works/countabletracks", request, collections, ctok);
        }
    }
}
