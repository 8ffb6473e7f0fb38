/*
 * Adds metadata-service request helpers to the shared proxy base. Collection lists, extras,
 * dependency mode and other options become query parameters, and the result is passed to the base
 * Get, Query or PostConditional. Convenience overloads funnel into the full Get or PostConditional
 * overloads, and every path runs its URL through PreprocessUrl first. The full Get and
 * PostConditional catch any exception, classify it, log it unless it was a cancellation, and
 * return a failed result instead of throwing. Query has no such wrapper.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex.ServiceProxies.MetadataService2
{
    public abstract class BaseProxy : Zalsabex.ServiceProxies.BaseProxy
    {
        protected BaseProxy(string defaultbaseurl, int protocolversion, string commandlinearg, Func<string> getoverridebaseurl, Func<string> getenvironment, string proxybaseurl, string identification = null, Func<string> getdefaulturlparam = null) :
            base(defaultbaseurl, protocolversion, commandlinearg, getoverridebaseurl, getenvironment, proxybaseurl, identification, getdefaulturlparam)
        {
        }

        public Task<Base.Result<T>> Get<T>(string url, string collection, CancellationToken ctok)
        {
            return Get<T>(url, collection, (IList<string>) null, ctok);
        }

        public Task<Base.Result<T>> Get<T>(string url, string collection, IList<string> extras, CancellationToken ctok)
        {
            // Wraps the single collection in a one-element array and always requests Full
            // dependencies, so the collection parameter is appended whenever this overload is
            // used.
            return Get<T>(url, new string[] {collection}, extras, ctok, deps: DependencyMode.Full);
        }

        /// <summary>
        /// Appends each option with '?' if the URL has none yet, otherwise '&amp;', in a fixed
        /// order. For example, "items" with includeall and count 5 becomes
        /// "items?includeAll=true&amp;count=5". List options go through JoinEscaped with their
        /// parameter name, while contentPreferences, textSources and tidalTier are appended exactly
        /// as given.
        /// </summary>
        internal static string PreprocessUrl(string url, IList<string> collections, IList<string> extras, DependencyMode deps, bool includeall = false, int count = -1, string contentPreferences = null, string textSources = null, IList<string> languages = null, string tidalTier = null)
        {
            if (collections != null && collections.Count > 0)
            {
                url += (url.Contains('?') ? "&" : "?") + "c=" + JoinEscaped(collections, "c");
            }

            // A dependency mode whose value is 0 adds nothing; any other mode is written as its
            // lowercased name, so Full gives "deps=full".
            if (deps != 0)
            {
                url += (url.Contains('?') ? "&" : "?") + "deps=" + deps.ToString().ToLowerInvariant();
            }

            if (extras != null && extras.Count > 0)
            {
                url += (url.Contains('?') ? "&" : "?") + "extras=" + JoinEscaped(extras, "extras");
            }

            if (includeall)
            {
                url += (url.Contains('?') ? "&" : "?") + "includeAll=true";
            }

            // Only a positive count is sent; the default -1 and 0 leave it out.
            if (count > 0)
            {
                url += (url.Contains('?') ? "&" : "?") + "count=" + count;
            }

            if (!string.IsNullOrEmpty(contentPreferences))
            {
                url += (url.Contains('?') ? "&" : "?") + "contentPreferences=" + contentPreferences;
            }

            if (!string.IsNullOrEmpty(textSources))
            {
                url += (url.Contains('?') ? "&" : "?") + "textSources=" + textSources;
            }

            if (languages != null && languages.Count > 0)
            {
                url += (url.Contains('?') ? "&" : "?") + "languages=" + JoinEscaped(languages, "languages");
            }

            if (!string.IsNullOrEmpty(tidalTier))
            {
                url += (url.Contains('?') ? "&" : "?") + "tidal=" + tidalTier;
            }

            // eliminate any keys with empty values

            var qpos = url.IndexOf('?');
            // Reached only when the caller's URL had no query and no option added one, so there is
            // nothing to filter.
            if (qpos == -1)
            {
                return url;
            }

            // Splitting the whole query string also splits parameters the caller put in the URL,
            // so those are validated and filtered too.
            var query = url.Substring(qpos + 1).Split('&');

            var sb = new System.Text.StringBuilder("?");
            var printed = 0;

            var qnum = 0;

            foreach (var q in query)
            {
                var kvs = q.Split('=');

                qnum++;

                // Any segment without exactly one '=' throws a FormatException. This covers "a",
                // "a=b=c" and the empty segment left by "?&x=1" or a trailing '&'. The message
                // gives the 1-based position, names the key only for segments with several '=',
                // and shows just the part of the URL before '?'.
                if (kvs.Length != 2)
                {
                    var qn = kvs.Length >= 2 ? $"'{kvs[0]}'" : "<no key>";
                    throw new FormatException($"malformed query parameter #{qnum} {qn} in url: {url.Substring(0, qpos)}");
                }

                string key = kvs[0];
                string value = kvs[1];

                // Drops pairs with an empty value, so "?x=&y=2" becomes "?y=2"; a pair with an
                // empty key but a value, such as "=1", is kept.
                if (value == "")
                {
                    continue;
                }

                // Counts kept pairs so that '&' appears only between them, never first.
                if (printed++ != 0)
                {
                    sb.Append('&');
                }

                sb.Append($"{key}={value}");
            }

            // If every pair was dropped, the URL ends with a bare "?".
            return url.Substring(0, qpos) + sb;
        }

        public Task<Base.Result> Query(HttpMethod method, string url, IList<string> collections, CancellationToken ctok, IList<string> languages = null)
        {
            // Forwards collections and languages only, with no extras and Full dependencies. A
            // FormatException from PreprocessUrl propagates here because nothing catches it.
            return base.Query(method, PreprocessUrl(url, collections, null, DependencyMode.Full, false, -1, null, null, languages), ctok);
        }

        public Task<Base.Result<T>> Get<T>(string url, IList<string> collections, CancellationToken ctok, string contentPreferences = null, string textSources = null, DependencyMode deps = DependencyMode.Full, IList<string> languages = null)
        {
            return Get<T>(url, collections, (IList<string>) null, ctok, deps: deps, contentPreferences: contentPreferences, textSources: textSources, languages: languages);
        }

        public async Task<Base.Result<T>> Get<T>(string url, IList<string> collections, IList<string> extras, CancellationToken ctok, DependencyMode deps = DependencyMode.Full, bool includeall = false, int count = -1, string contentPreferences = null, string textSources = null, IList<string> languages = null, string tidalTier = null)
        {
            try
            {
                // PreprocessUrl runs inside the try, so a malformed URL also comes back as a
                // failed result rather than an exception.
                return await base.Get<T>(PreprocessUrl(url, collections, extras, deps, includeall, count, contentPreferences, textSources, languages, tidalTier), ctok);
            }
            catch (Exception e)
            {
                // Cancellations are not logged, but they still produce a result carrying the
                // exception message.
                var status = ClassifyException(e);

                if (status != Base.Status.Canceled)
                {
                    Base.Log.WriteError(e.ToString());
                }

                return new Base.Result<T>(status, e.Message);
            }
        }

        public Task<Base.Result<T>> Post<T>(string url, object body, IList<string> collections, CancellationToken ctok, string contentPreferences = null, IList<string> languages = null, DependencyMode deps = DependencyMode.Full, int? requestTimeoutMs = null)
        {
            return Post<T>(url, body, collections, null, ctok, deps: deps, contentPreferences: contentPreferences, languages: languages, requestTimeoutMs: requestTimeoutMs);
        }

        public async Task<Base.Result<T>> Post<T>(string url, object body, IList<string> collections, IList<string> extras, CancellationToken ctok, DependencyMode deps = DependencyMode.Full, string contentPreferences = null, IList<string> languages = null, string tidalTier = null, int? requestTimeoutMs = null)
        {
            // Passes a null ifNoneMatch and discards the returned ETag, keeping only the result.
            var (result, _) = await PostConditional<T>(url, body, ifNoneMatch: null, collections, extras, ctok, deps: deps, contentPreferences: contentPreferences, languages: languages, tidalTier: tidalTier, requestTimeoutMs: requestTimeoutMs);
            return result;
        }

        /// <summary>
        /// Returns the base call's result together with its ETag. The includeall and count options
        /// are not forwarded to PreprocessUrl.
        /// </summary>
        public async Task<(Base.Result<T> Result, string Etag)> PostConditional<T>(string url, object body, string ifNoneMatch, IList<string> collections, IList<string> extras, CancellationToken ctok, DependencyMode deps = DependencyMode.Full, string contentPreferences = null, IList<string> languages = null, string tidalTier = null, int? requestTimeoutMs = null)
        {
            try
            {
                // Return the response's ETag alongside the parsed body so
                // callers can capture it.
                return await base.PostConditional<T>(PreprocessUrl(url, collections, extras, deps, contentPreferences: contentPreferences, languages: languages, tidalTier: tidalTier), body, ifNoneMatch, ctok, requestTimeoutMs: requestTimeoutMs);
            }
            catch (Exception e)
            {
                var status = ClassifyException(e);

                if (status != Base.Status.Canceled)
                {
                    Base.Log.WriteError(e.ToString());
                }

                // On failure the ETag in the returned pair is null.
                return (new Base.Result<T>(status, e.Message), null);
            }
        }
    }
}
