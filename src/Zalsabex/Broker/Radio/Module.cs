/*
 * Implements the radio API on top of a channel Library and an internet radio directory proxy.
 * Requests are queued with Post, and their results are delivered back through the caller's client
 * context with clientcx.Post. Init creates _proxy and _library on its first call, and almost every
 * other member dereferences _library, so Init has to run before them. Directory lookups go through
 * the proxy, which also rewrites image URLs, and the stations it returns become channels through
 * Library.CreateChannel. AddChannelByUrl chains short-link resolution, TuneIn ID extraction or
 * stream testing, stream URL walking and a catalog match. The play notifications report to the
 * directory service, record plays in the Library and emit analytics events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

using Zalsabex;
using Zalsabex.Audio;
using Zalsabex.Media;
using Zalsabex.Concurrency;

using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker.Transport;
using Zalsabex.Broker.Transport.Radio;
using Zalsabex.ServiceProxies.InternetRadioService;

using MusicDb;

namespace Zalsabex.Broker.Radio
{
    using Zone = Zalsabex.Broker.Transport.Zone;
    /// <summary>
    /// Base class supplies Post, Read, WriteBarrier and the handler bookkeeping used by Changed, so
    /// each public request runs as queued work rather than on the caller's stack.
    /// </summary>
    class Module : SharedRequestProcessor<Module, MediaThread>, Api.Radio
    {
        /// <summary>
        /// Splits a RadioDirectoryStream id in GetChannel; only the part before the first colon is
        /// kept.
        /// </summary>
        static readonly char[] _colon_separators = new char[] { ':' };

        public Library Library
        {
            get { return _library; }
        }

        /// <summary>
        /// Guards the one-time setup in Init; it is cleared on the first call so later calls only
        /// rebind the database.
        /// </summary>
        bool _firstinit = true;
        readonly State _state;
        Library _library;
        Database _currentdb;
        Zalsabex.ServiceProxies.InternetRadioService.Proxy _proxy;
        string _countrycode;

        /// <summary>
        /// Compared with whole Sooids in BrowseChannels, while the string form below is compared
        /// with raw categoryId values from the proxy in BrowseCategories; both must carry the same
        /// id text.
        /// </summary>
        readonly Sooid CategoryId_Locations = new Sooid((byte)SooidType.RadioDirectoryCategory,
                                                        "914d84f8-be03-4dd5-8537-bd1051e515c1");
        readonly string CategoryIdString_Locations = "914d84f8-be03-4dd5-8537-bd1051e515c1";

        public Module(State state)
        {
            _state = state;
        }

        /// <summary>
        /// MemberwiseClone is a shallow copy, so the copy refers to the same _state, _library and
        /// _proxy objects as this instance.
        /// </summary>
        protected override Module Copy()
        {
            return (Module)MemberwiseClone();
        }

        /// <summary>
        /// On the first call, the proxy is created before the Library because Library takes it in
        /// its constructor, and ev_exit is subscribed to MediaThread.Exit once. Every call then
        /// rebinds the Library only when db differs from the last one, and on every call it signals
        /// import initialization and raises Changed.
        /// </summary>
        public void Init(Database db)
        {
            if (_firstinit)
            {
                _firstinit = false;

                string service = null;
                _proxy = new Zalsabex.ServiceProxies.InternetRadioService.Proxy(service);
                _state.PlaybackManager.Register(new Zalsabex.Broker.Transport.Radio.PlaybackManager(_state));

                _library = new Library(_state, _proxy);

                _state.MediaThread.Exit += ev_exit;
            }
            if (db != _currentdb)
            {
                _currentdb = db;
                _library.Init(db);
            }

            _state.BackgroundWork.Import.Initialized();

            OnChanged();
        }

        public string CountryCode
        {
            // Read takes the value through the base class's read path instead of touching the
            // field directly; ev_exit is what updates it.
            get { return Read(self => self._countrycode); }
        }

        /// <summary>
        /// Runs on the media thread's Exit event. If the Library's last country code differs from
        /// the cached one, WriteBarrier runs before the field is updated, and Changed is raised so
        /// listeners can reread CountryCode.
        /// </summary>
        void ev_exit()
        {
            _library.EndMutation();
            if (_library?.LastCountryCode != _countrycode)
            {
                WriteBarrier(false);
                _countrycode = _library?.LastCountryCode;
                OnChanged();
            }
        }

        internal void OnChanged()
        {
            // Passes this module to every handler registered through the Changed accessor, which
            // stores them under the static ChangedEvent.
            FireEvent(ChangedEvent, h => h(this));
        }

        public event Action<Api.Radio> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        /// <summary>
        /// Must be called on the media thread; _CheckMediaThread throws otherwise, before the
        /// Library is touched.
        /// </summary>
        internal Channel CreateChannelForTransport(MusicDb.BasicChannelMetadata channel)
        {
            _CheckMediaThread();
            return _library.CreateChannelForTransport(channel);
        }

        private void _CheckMediaThread()
        {
            // Compares managed thread ids, so any caller not running on the media thread gets
            // InvalidOperationException.
            if (Environment.CurrentManagedThreadId != _state.MediaThread.ManagedThreadId)
                throw new InvalidOperationException("channel constructed from wrong thread");
        }

        /// <summary>
        /// The explicit interface property always returns the shared empty list; library channels
        /// are reached through ChannelQuery instead.
        /// </summary>
        DataList<Api.Channel> Api.Radio.Channels
        { get { return EmptyDataList<Api.Channel>.Instance; } }

        public void AddToLibrary(Api.Channel channel, Base.ResultCallback cb_result)
        {
            // Wraps the single channel in an array and uses the list overload, so the same
            // casting, analytics and callback rules apply.
            AddToLibrary(new[] { channel }, cb_result);
        }

        public void SerializeChannelQuery(ChannelQueryCriteria criteria, Base.ResultCallback<byte[]> cb_result)
        {
            Post(clientcx =>
                {
                    // EnsureLoaded only rejects a Library whose load failed; it posts NotAvailable
                    // to the caller and stops the work.
                    if (!EnsureLoaded(clientcx, cb_result))
                        return;

                    byte[] bytes = ChannelQueryCriteriaSerializer.Serialize(_library, criteria);
                    clientcx.Post(() => cb_result(bytes));
                });
        }

        public void DeserializeChannelQuery(byte[] bytes, Base.ResultCallback<ChannelQueryCriteria> cb_result)
        {
            Post(clientcx =>
                {
                    if (!EnsureLoaded(clientcx, cb_result))
                        return;

                    ChannelQueryCriteria criteria = ChannelQueryCriteriaSerializer.Deserialize(_library, bytes);
                    clientcx.Post(() => cb_result(criteria));
                });
        }

        public void ChannelQuery(Sooid profileid, ChannelQueryCriteria criteria, Base.ResultCallback<Api.Query<Api.Channel>> cb_result)
        {
            Post(clientcx =>
                {
                    if (!EnsureLoaded(clientcx, cb_result))
                        return;

                    Base.Log.WriteTrace("[radio/query] performing channel query");

                    // The query is bound to clientcx.OwnerToken and handed to the Library's
                    // QueryManager before the callback, so the Library manages it once it is
                    // returned.
                    Query<Channel, Api.Channel, MediaThread> query = new Query<Channel, Api.Channel, MediaThread>(
                        new LibraryChannelFocusQuery(_library, profileid, criteria), clientcx.OwnerToken);

                    _library.QueryManager.Manage(query);

                    Base.Log.WriteTrace("[radio/query] query returned {0} {1}(s)", query.Count, typeof(Api.Channel).ToString());
                    clientcx.Post(delegate
                        {
                            cb_result(query);
                        });
                });
        }

        /// <summary>
        /// An existing custom channel is edited only if it is editable, and otherwise yields
        /// Unauthorized. An id not found among custom channels always creates a new one, so Success
        /// is reported in both successful branches.
        /// </summary>
        public void CreateOrEdit(Api.ChannelData data, Base.ResultCallback cb_result)
        {
            Post(clientcx =>
                {
                    CustomChannel c;

                    if (_library.CustomChannels.TryGetValue(data.ChannelId, out c))
                    {
                        if (!c.IsEditable)
                        {
                            clientcx.Post(() => cb_result(Base.Status.Unauthorized));
                            return;
                        }

                        _library.Edit(c, data);
                        clientcx.Post(() => cb_result(Base.Status.Success));
                    }
                    else
                    {
                        _library.Create(data);
                        clientcx.Post(() => cb_result(Base.Status.Success));
                    }
                });
        }

        /// <summary>
        /// Only custom channels are looked up: an unknown id yields NotFound and a non-editable one
        /// yields Unauthorized, before any data is converted.
        /// </summary>
        public void GetChannelData(Sooid channelid, Base.ResultCallback<Api.ChannelData> cb_result)
        {
            Post(clientcx =>
            {
                CustomChannel c;

                if (!_library.CustomChannels.TryGetValue(channelid, out c))
                {
                    clientcx.Post(() => cb_result(Base.Status.NotFound));
                    return;
                }

                if (!c.IsEditable)
                {
                    clientcx.Post(() => cb_result(Base.Status.Unauthorized));
                    return;
                }

                var info = c.ToApiData();
                clientcx.Post(() => cb_result(info));
            });
        }
        bool MungeTuneInId(string url, out string tunein_id)
        {
            string u = url.ToLower();
            while (u.EndsWith("/"))
                u = u.Substring(0, u.Length - 1);

            tunein_id = null;


            // Look for TuneIn-specific URL patterns
            if (u.Contains("tunein.com") || u.Contains("radiotime.com") ||
                (u.Contains("/radio/") && System.Text.RegularExpressions.Regex.IsMatch(u, "-[sp]\\d+")))
            {
                // Extract TuneIn ID patterns: s12345 (stations) or p67890 (podcasts)

                // Try pattern: /stations/s12345 or -s12345 or -p67890
                foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(u, "-([sp]\\d+)"))
                {
                    // Overwritten on each match, so only the last hyphen-prefixed id survives.
                    tunein_id = m.Groups[1].Value;
                }
                if (tunein_id != null) return true;

                // Try pattern: /s12345 or /p67890 (without hyphen)
                foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(u, "/([sp]\\d+)"))
                {
                    // Reached only when no hyphen form matched, since the earlier return fires
                    // whenever tunein_id was set.
                    tunein_id = m.Groups[1].Value;
                }
                if (tunein_id != null) return true;

                // Try pattern: id=s12345 or id=p67890 (query parameter format)
                foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(u, "id=([sp]\\d+)"))
                {
                    tunein_id = m.Groups[1].Value;
                }
                if (tunein_id != null) return true;
            }

            // Not a TuneIn URL or couldn't extract ID
            return false;
        }

        /// <summary>
        /// Returns the input URLs followed by every stream URL the processor yields, in order.
        /// GetNext calls itself from each non-null callback and completes the task on the first
        /// null, so the result always includes the originals even when nothing new is found.
        /// </summary>
        Task<IList<string>> WalkUrls(IEnumerable<string> urls)
        {
            var proc = new InternetChannelUrlProcessor(Zalsabex.ClientUserAgent.Instance, urls, 8);
            var tcs = new TaskCompletionSource<IList<string>>();
            // The list is seeded with the input URLs, so a caller testing Count for zero sees zero
            // only when no URLs were given and none were found.
            var ret = new List<string>(urls);

            foreach (var url in urls)
            {
                Base.Log.WriteDebug("[radio] walking " + url);
            }

            void GetNext()
            {
                proc.GetNextStreamUrl(
                    (url) =>
                    {
                        if (url != null)
                        {
                            Base.Log.WriteDebug("[radio]     got " + url);
                            ret.Add(url);

                            GetNext();
                        }
                        else
                        {
                            tcs.SetResult(ret);
                        }
                    },
                    0);
            }

            // Starts the chain; the returned task completes only when the processor's callback
            // first reports null.
            GetNext();

            return tcs.Task;
        }

        /// <summary>
        /// Resolves a short link first if needed, then takes one of two paths: a TuneIn id is
        /// described through TuneIn, or the URL is tested as a plain stream. Both paths end in
        /// ProcessTuneInResult, which tries to match a directory station and otherwise returns the
        /// channel data unchanged.
        /// </summary>
        public void AddChannelByUrl(string url, Base.ResultCallback<Api.ChannelData> cb_result)
        {
            Post(async clientcx =>
            {
                Eldelin.Debug.WriteDebug("[radio] AddChannelByUrl({0})", url);
                string url_to_process = url;
                
                // Check if this is a TuneIn short link (tun.in/s12345)
                string lower = url.ToLower();
                // Matches case-insensitively on the lowered copy, but the original url is what
                // gets fetched.
                bool isTuneInShortLink = lower.Contains("tun.in/") || (lower.Contains("linkshortener.platform") && lower.Contains("tunein.com"));
                
                if (isTuneInShortLink)
                {
                    // Resolve the short link by following the redirect
                    Eldelin.Debug.WriteDebug("[radio] Detected TuneIn short link, following redirects to resolve station URL");
                    
                    try
                    {
                        // The request has a 10 second timeout; any exception, including a timeout,
                        // is caught below and reported as NetworkError.
                        using (var result = await Base.EasyHttp.GetAsync(new Base.EasyHttp.Params
                        {
                            Url = url,
                            TimeOut = TimeSpan.FromSeconds(10),
                            Trace = true
                        }))
                        {
                            // Only a 200 result is accepted; any other status ends the request
                            // with NetworkError rather than falling back to the original URL.
                            if (result.StatusCode == 200)
                            {
                                // Follow the redirect: the response URI is the final redirected URL
                                string redirectedUrl = result.ResponseUri?.ToString() ?? url;
                                Eldelin.Debug.WriteDebug("[radio] TuneIn short link resolved to {0}", redirectedUrl);
                                url_to_process = redirectedUrl;
                            }
                            else
                            {
                                Eldelin.Debug.WriteDebug("[radio] Failed to resolve TuneIn short link, status {0}", result.StatusCode);
                                clientcx.Post(() => cb_result(Base.Status.NetworkError));
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Eldelin.Debug.WriteWarning("[radio] Exception resolving TuneIn short link: {0}", ex.Message);
                        clientcx.Post(() => cb_result(Base.Status.NetworkError));
                        return;
                    }
                }
                else
                {
                    // Keeps the input unchanged when it is not a short link, so later steps always
                    // work on url_to_process.
                    url_to_process = url;
                }

                // Define helper function to process TuneIn results
                async Task ProcessTuneInResult(Api.ChannelData channeldata)
                {
                    // Expands the media URLs into stream URLs. Because the walk keeps the inputs,
                    // an empty list means the channel data had no URLs at all, and that data is
                    // returned as-is.
                    var urls = await WalkUrls(channeldata.MediaUrls);

                    if (urls.Count == 0)
                    {
                        clientcx.Post(() => cb_result(channeldata));
                        return;
                    }

                    // When the radiobypasscatalog command-line option is present, the directory
                    // lookup is skipped and the tested or described data is returned unmatched.
                    if (CommandLine.Get("radiobypasscatalog") != null)
                    {
                        Eldelin.Debug.WriteInfo("[radiobypasscatalog] Bypassing catalog lookup for URL: {0}", url);
                        clientcx.Post(() => cb_result(channeldata));
                        return;
                    }

                    // Asks the directory which station these stream URLs belong to; only the first
                    // station returned is used.
                    var result = await _proxy.StationFromStreamUrls(urls.ToArray());

                    if (result.IsSuccess && result.Value.stations.Length > 0)
                    {
                        var station = result.Value.stations[0];
                        station.imageUrl = _proxy.GetImageUrl(station.imageUrl);

                        foreach (var cat in station.categories)
                            cat.imageUrl = _proxy.GetImageUrl(cat.imageUrl);

                        // The station's and its categories' image URLs are rewritten before the
                        // channel is created, so the channel carries proxy-form URLs.
                        var channel = _library.CreateChannel(station, true);

                        AddToLibrary(
                            new[] { channel },
                            addresult =>
                            {
                                // On a successful add, the caller gets the status
                                // "AddedFromDirectory" instead of channel data; a failed add falls
                                // back to returning the original channel data.
                                if (addresult.IsSuccess)
                                    clientcx.Post(() => cb_result(new Base.Status("AddedFromDirectory")));

                                else
                                    clientcx.Post(() => cb_result(channeldata));
                            });
                    }
                    else
                        clientcx.Post(() => cb_result(channeldata));
                }

                // Try TuneIn channel - first extract ID, or use full URL for custom channels
                string tuneinIdOrUrl;
                // The resolved URL, not the input, decides the path. For example, a tun.in link
                // that redirects to a ".../radio/Name-s123" page yields the id "s123" here.
                if (MungeTuneInId(url_to_process, out tuneinIdOrUrl))
                {
                    // It's a TuneIn URL - extract station/show ID
                    Eldelin.Debug.WriteDebug("[radio] Munged TuneIn ID {0} from URL {1}", tuneinIdOrUrl, url_to_process);
                    // A failure from TuneIn is passed through to the caller as its own status,
                    // with no fallback to stream testing.
                    Eldelin.Broker.Radio.TuneIn.DescribeStationOrShow(tuneinIdOrUrl, async (tunein_result) =>
                    {
                        if (tunein_result.IsSuccess)
                        {
                            await ProcessTuneInResult(tunein_result.Value);
                        }
                        else
                        {
                            Eldelin.Debug.WriteDebug("[radio] TuneIn failed");
                            clientcx.Post(() => cb_result(tunein_result.Status));
                        }
                    });
                }
                else
                {
                    // Not a TuneIn URL - treat as custom stream URL
                    // Test the URL and create a custom channel if valid
                    Eldelin.Debug.WriteDebug("[radio] Could not extract TuneIn ID from {0}, treating as stream URL", url_to_process);
                    // A failed test maps to NotFound. A successful one builds channel data from
                    // the parsed name and website plus this single URL, then goes through the same
                    // catalog matching as TuneIn results.
                    InternetChannelTester.TestChannel(
                        Zalsabex.ClientUserAgent.Instance,
                        new[] { url_to_process },
                        async result =>
                        {
                            if (result.IsSuccess)
                            {
                                // Create channel metadata with the parsed name and website
                                var channeldata = new Api.ChannelData
                                {
                                    Name = result.Name,
                                    Website = result.Website
                                };
                                
                                // MediaUrls is added to rather than assigned, so it has to exist
                                // once the object is constructed.
                                channeldata.MediaUrls.Add(url_to_process);
                                
                                Eldelin.Debug.WriteDebug("[radio] test result success, returning {0}", Zalsabex.PP.ToPrettyString(channeldata));
                                await ProcessTuneInResult(channeldata);
                            }
                            else
                            {
                                Eldelin.Debug.WriteDebug("[radio] Test result failed");
                                clientcx.Post(() => cb_result(Base.Status.NotFound));
                            }
                        }, int.MaxValue);
                }

            });
        }

        /// <summary>
        /// Browses the directory's category tree: with no category in the criteria it fetches the
        /// top level, otherwise the children of that category.
        /// </summary>
        public void BrowseCategories(Sooid profileid, RadioBrowseCriteria criteria, Base.ResultCallback<DataList<RadioCategory>> cb_result)
        {
            Post(async clientcx =>
            {
                // For example, languages ["en","fr"] become "en,fr"; an empty set becomes null.
                string langs = criteria.RequireLanguages.Count > 0 ?
                    String.Join(",", criteria.RequireLanguages) :
                    null;

                // The require flag takes precedence: true if required, otherwise false if
                // excluded, otherwise null; the same rule builds hasadvertising.
                bool? isexplicit = criteria.RequireIsExplicit ?
                    (bool?)true :
                    (criteria.ExcludeIsExplicit ?
                     (bool?)false :
                     null);

                bool? hasadvertising = criteria.RequireHasAdvertising ?
                    (bool?)true :
                    (criteria.ExcludeHasAdvertising ?
                     (bool?)false :
                     null);

                Base.Result<CategoriesContainer> result;
                if (criteria.Category == null)
                    result = await _proxy.TopLevelCategories(country: null, isExplicit: isexplicit, hasAdvertising: hasadvertising, languages: langs);
                else
                    result = await _proxy.Subcategories(parentCategoryId: criteria.Category.CategoryId.StringData, isExplicit: isexplicit, hasAdvertising: hasadvertising, languages: langs);

                if (result.IsSuccess)
                {
                    foreach (var cat in result.Value.categories)
                        cat.imageUrl = _proxy.GetImageUrl(cat.imageUrl);

                    // The Locations category is split off so it can be placed after all the other
                    // categories, which are sorted by their default name sort key.
                    var real_cats = result.Value.categories.Where(x => x.categoryId != CategoryIdString_Locations);
                    var loc_cats  = result.Value.categories.Where(x => x.categoryId == CategoryIdString_Locations);
                    var cats = real_cats.OrderBy(x => KeyNameHelper.DefaultSortKey(x.name))
                                        .Concat(loc_cats)
                                        .Select(x => (RadioCategory)new DirectoryCategory(x))
                                        .ToDataList();

                    clientcx.Post(() =>
                    {
                        cb_result(new Base.Result<DataList<RadioCategory>>(cats));
                    });
                }
                else
                {
                    clientcx.Post(() =>
                    {
                        cb_result(new Base.Result<DataList<RadioCategory>>(result));
                    });
                }
            });
        }

        /// <summary>
        /// Selecting the Locations category returns an empty list at once, without a proxy call;
        /// any other category is browsed by id, and no category browses by genre.
        /// </summary>
        public void BrowseChannels(Sooid profileid, RadioBrowseCriteria criteria, int? count, Base.ResultCallback<DataList<Api.Channel>> cb_result)
        {
            Post(async clientcx =>
            {
                if (criteria.Category != null && criteria.Category.CategoryId == CategoryId_Locations)
                {
                    clientcx.Post(() => cb_result(EmptyDataList<Api.Channel>.Instance));
                    return;
                }

                string langs = criteria.RequireLanguages.Count > 0 ?
                    String.Join(",", criteria.RequireLanguages) :
                    null;

                bool? isexplicit = criteria.RequireIsExplicit ?
                    (bool?)true :
                    (criteria.ExcludeIsExplicit ?
                     (bool?)false :
                     null);

                bool? hasadvertising = criteria.RequireHasAdvertising ?
                    (bool?)true :
                    (criteria.ExcludeHasAdvertising ?
                     (bool?)false :
                     null);

                Base.Result<StationsContainer> result;
                if (criteria.Category == null)
                {
                    // sortby is the Ordering enum name lowercased with the invariant culture; a
                    // null MaxDistance stays null, and any other value is cast to float.
                    result = await _proxy.Stations(criteria.Genre, count, languages: langs,
                                                             isExplicit: isexplicit,
                                                             hasAdvertising: hasadvertising,
                                                             sortby: criteria.Ordering.ToString().ToLowerInvariant(),
                                                             maxDistance: criteria.MaxDistance == null ? null : (float?)criteria.MaxDistance);
                }
                else
                {
                    result = await _proxy.StationsByCategory(criteria.Category.CategoryId.StringData, criteria.Genre, count,
                                                                       languages: langs,
                                                                       isExplicit: isexplicit,
                                                                       hasAdvertising: hasadvertising,
                                                                       sortby: criteria.Ordering.ToString().ToLowerInvariant(),
                                                                       maxDistance: criteria.MaxDistance == null ? null : (float?)criteria.MaxDistance);
                }

                if (result.IsSuccess)
                {
                    // RealizeStations rewrites the image URLs and turns each station into a
                    // channel before the result is posted to the caller.
                    var ret = RealizeStations(result.Value);
                    clientcx.Post(() =>
                    {
                        cb_result(new Base.Result<DataList<Api.Channel>>(ret));
                    });
                }
                else
                {
                    clientcx.Post(() =>
                    {
                        cb_result(new Base.Result<DataList<Api.Channel>>(result));
                    });
                }
            });
        }

        /// <summary>
        /// Only the explicit and advertising filters from the criteria are forwarded; the result is
        /// the plain list of language names.
        /// </summary>
        public void BrowseLanguages(Sooid profileid, RadioBrowseCriteria criteria, Base.ResultCallback<DataList<string>> cb_result)
        {
            Post(async clientcx =>
            {
                bool? isexplicit = criteria.RequireIsExplicit ?
                    (bool?)true :
                    (criteria.ExcludeIsExplicit ?
                     (bool?)false :
                     null);

                bool? hasadvertising = criteria.RequireHasAdvertising ?
                    (bool?)true :
                    (criteria.ExcludeHasAdvertising ?
                     (bool?)false :
                     null);

                var result = await _proxy.Languages(languages: "", isExplicit: isexplicit, hasAdvertising: hasadvertising);
                if (result.IsSuccess)
                {
                    var ret = result.Value.languages.Select(x => x.language).ToDataList();
                    clientcx.Post(() =>
                    {
                        cb_result(new Base.Result<DataList<string>>(ret));
                    });
                }
                else
                {
                    clientcx.Post(() =>
                    {
                        cb_result(new Base.Result<DataList<string>>(result));
                    });
                }
            });
        }

        /// <summary>
        /// The category's image URL is rewritten through the proxy before it is wrapped, matching
        /// what BrowseCategories returns.
        /// </summary>
        public void GetCategory(Sooid categoryid, Base.ResultCallback<RadioCategory> cb_result)
        {
            Post(async clientcx =>
            {
                var result = await _proxy.CategoryById(categoryid.StringData);

                if (result.IsSuccess)
                {
                    result.Value.category.imageUrl = _proxy.GetImageUrl(result.Value.category.imageUrl);

                    var ret = new DirectoryCategory(result.Value.category);
                    clientcx.Post(() => cb_result(ret));
                }
                else
                    clientcx.Post(() => cb_result(new Base.Result<RadioCategory>(result)));
            });
        }

        /// <summary>
        /// Custom channels are checked first. Only RadioDirectoryChannel ids then fall through to a
        /// directory lookup, and any other id type that is not cached yields NotFound.
        /// </summary>
        public void GetChannel(Sooid channelid, Base.ResultCallback<Api.Channel> cb_result)
        {
            Post(async clientcx =>
            {
                CustomChannel c;
                // Maps a stream id to its channel id. For example, a RadioDirectoryStream id
                // "abc:2" becomes the RadioDirectoryChannel id "abc", which is the key for the
                // custom-channel lookup and for StationById.
                if (channelid.Type == (byte)SooidType.RadioDirectoryStream)
                {
                    // CustomChannel instances aren't cleared after restart so we
                    // can find them in the cache using the first hash
                    channelid = new Sooid((byte)SooidType.RadioDirectoryChannel,
                                          channelid.StringData.Split(_colon_separators)[0]);
                }

                if (_library.CustomChannels.TryGetValue(channelid, out c))
                {
                    clientcx.Post(() => cb_result(c));
                    return;
                }

                if (channelid.Type == (byte)SooidType.RadioDirectoryChannel)
                {
                    var result = await _proxy.StationById(channelid.StringData);
                    if (result.IsSuccess)
                    {
                        result.Value.station.imageUrl = _proxy.GetImageUrl(result.Value.station.imageUrl);

                        foreach (var cat in result.Value.station.categories)
                            cat.imageUrl = _proxy.GetImageUrl(cat.imageUrl);

                        // On success the station becomes a channel with the same image rewriting
                        // as browsing; on failure the proxy's result status is passed on.
                        var ret = _library.CreateChannel(result.Value.station, true);
                        clientcx.Post(() => cb_result(ret));
                        return;
                    }

                    clientcx.Post(() => cb_result(new Base.Result<Api.Channel>(result)));
                    return;
                }
                clientcx.Post(() => cb_result(Base.Status.NotFound));
            });
        }

        /// <summary>
        /// Mutates the container in place, rewriting every station's and category's image URL
        /// through the proxy, then builds one channel per station in the order returned.
        /// </summary>
        public DataList<Api.Channel> RealizeStations(StationsContainer container)
        {
            foreach (var station in container.stations)
            {
                station.imageUrl = _proxy.GetImageUrl(station.imageUrl);

                foreach (var cat in station.categories)
                    cat.imageUrl = _proxy.GetImageUrl(cat.imageUrl);
            }

            return container.stations.Select((Station x) => (Api.Channel)_library.CreateChannel(x, true)).ToDataList();
        }

        public void MakeStreamDefault(Api.Channel channel, Api.ChannelStream stream, Base.ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                // Records stream.StreamId as the default for channel.ChannelId in the Library;
                // Success is posted unconditionally afterwards.
                _library.SetIsDefault(channel.ChannelId, stream.StreamId);
                clientcx.Post(() => cb_result(Base.Status.Success));
            });
        }

        /// <summary>
        /// Each channel is cast to the concrete Channel type, so an Api.Channel that is not one
        /// throws InvalidCastException inside the queued work. After the Library add, one analytics
        /// event per channel is reported, all sharing a single timestamp.
        /// </summary>
        public void AddToLibrary(IList<Api.Channel> channels, Base.ResultCallback cb_result)
        {
                Post(clientcx =>
                {
                    var now = DateTime.UtcNow;
                    var radiochannels = channels.Select(x=>(Channel)x).ToList();
                    _library.Add(radiochannels);
                    // channel_id is set only for directory channels; for other channels the value
                    // is null.
                    foreach (var channel in radiochannels)//Analytics
                        Analytics.EventManager.Instance.Report(new Analytics.Event
                        {
                            Type = "core.live_radio.station_added_to_library",
                            Properties =
                                {
                                    {"is_directory_channel", channel is DirectoryChannel},
                                    {"is_custom_channel", channel is CustomChannel},
                                    {"channel_id", (channel as DirectoryChannel)?.ChannelId.StringData}
                                },
                            Timestamp = now
                        });

                    clientcx.Post(()=>cb_result(Base.Status.Success));
                });
        }

        /// <summary>
        /// Analytics are reported before removal, using the same properties as AddToLibrary. The
        /// callback is optional: a null cb_result is skipped when the Library signals completion.
        /// </summary>
        public void RemoveFromLibrary(IList<Api.Channel> channels, Base.ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                var now = DateTime.UtcNow;
                var radiochannels = channels.ToList();
                foreach (var channel in radiochannels)
                    Analytics.EventManager.Instance.Report(new Analytics.Event
                    {
                        Type = "core.live_radio.station_removed_from_library",
                        Properties =
                        {
                            {"is_directory_channel", channel is DirectoryChannel},
                            {"is_custom_channel", channel is CustomChannel},
                            {"channel_id", (channel as DirectoryChannel)?.ChannelId.StringData}
                        },
                        Timestamp = now
                    });

                _library.Remove(radiochannels.Select(x => x.ChannelId), () =>
                {
                    if (cb_result != null)
                        clientcx.Post(() => cb_result(Base.Status.Success));
                });
            });
        }

        /// <summary>
        /// Only directory channels post a "start" event to the directory service, with the country
        /// code from the Library and the start time in round-trip ("o") format. Every channel's
        /// play is recorded in the Library, with the second argument false.
        /// </summary>
        internal void NotifyStartedPlaying(Sooid profileid, Api.Channel channel, DateTime starttime)
        {
            Post(async clientcx =>
            {
                if (channel is DirectoryChannel dchannel)
                {
                    await _proxy.PostEvents(
                                await _library.GetCountryCode(),
                                profileid.GuidData.ToString(),
                                dchannel.ChannelId.StringData,
                                "start",
                                starttime.ToString("o")
                                );
                }
                _library.RecordPlay(new ChannelPlay() { ChannelId = channel.ChannelId,
                                                        ProfileId = profileid.GuidData,
                                                        When      = starttime }, false);
            });
        }

        /// <summary>
        /// Directory channels post an "error" or "stop" event, and then a play record with the
        /// seconds played. The play is recorded in the Library with the flag true, and zone
        /// analytics are reported only while the zone is not disposed.
        /// </summary>
        internal void NotifyFinishedPlaying(
            Zone zone, Sooid profileid, Api.Channel channel, DateTime starttime, int secondsplayed, bool iserror, bool reportPlaybackCompleted)
        {
            Post(async clientcx =>
                {
                    if (channel is DirectoryChannel dchannel)
                    {
                        await _proxy.PostEvents(
                                        await _library.GetCountryCode(),
                                        profileid.GuidData.ToString(),
                                        dchannel.ChannelId.StringData,
                                        iserror ? "error" : "stop",
                                        starttime.ToString("o")
                                        );
                        await _proxy.PostPlay(
                                      await _library.GetCountryCode(),
                                      profileid.GuidData.ToString(),
                                      dchannel.ChannelId.StringData,
                                      secondsplayed,
                                      starttime.ToString("o")
                                      );
                    }
                    _library.RecordPlay(new ChannelPlay() { ChannelId = channel.ChannelId,
                                                            ProfileId = profileid.GuidData,
                                                            When      = starttime,
                                                            SecondsPlayed = secondsplayed }, true);

                    // A disposed zone skips both analytics events, though the service reports and
                    // the Library record above have already been made.
                    if (!zone.IsDisposed)
                    {
                        var analyticsProperties = zone.GetAnalyticsZoneProperties();
                        analyticsProperties["profile_id"] = profileid.GuidData.ToString();
                        analyticsProperties["seconds_played"] = secondsplayed;
                        analyticsProperties["is_custom_channel"] = channel is CustomChannel;
                        analyticsProperties["is_directory_channel"] = channel is DirectoryChannel;
                        // On success the error property is explicitly null rather than absent.
                        analyticsProperties["error"] = iserror ? "playback_failed" : null;
                        analyticsProperties["channel_id"] = (channel as DirectoryChannel)?.ChannelId.StringData;

                        Analytics.EventManager.Instance.Report(
                            new Analytics.Event {
                                Type = "core.transport.zone.live_radio_played",
                                Properties = analyticsProperties,
                                Timestamp = starttime
                            });

                        // Also report new playback.completed event
                        var contextManager = AnalyticsContextManager.Instance;
                        // playback.completed is sent only when an analytics context exists and the
                        // caller asked for it; station_id is set only for directory channels.
                        if (contextManager != null && reportPlaybackCompleted)
                        {
                            var metadata = new Dictionary<string, Analytics.PropertyValue>();

                            var dirChannel = channel as DirectoryChannel;
                            if (dirChannel != null)
                                metadata["station_id"] = dirChannel.ChannelId.ToString();

                            metadata["content_source"] = "radio_stream";
                            metadata["play_source"] = "internet_radio";
                            // Converts seconds to milliseconds; for example, 95 seconds played
                            // gives 95000.
                            metadata["duration_played_ms"] = (long)(secondsplayed * 1000);
                            metadata["end_reason"] = iserror ? "error" : "user_stop";
                            metadata["initiated_by"] = "user";

                            // Referrer page and element come from the context kept for this zone,
                            // and each is added only when present.
                            var (referrerPage, referrerElement) = contextManager.GetPlaybackReferrer(zone.ZoneId);
                            if (referrerPage != null)
                                metadata["referrer_page"] = referrerPage;
                            if (referrerElement != null)
                                metadata["referrer_element"] = referrerElement;

                            contextManager.Report(
                                "playback.completed",
                                metadata,
                                surface: AnalyticsSurface.Core,
                                zoneId: zone.ZoneId
                            );
                        }
                    }
                });
        }

        /// <summary>
        /// This overload reports availability, unlike the ones below, which only fail on a load
        /// failure.
        /// </summary>
        bool EnsureLoaded()
        {
            return _library.IsAvailable;
        }

        /// <summary>
        /// Lets a request proceed while the Library is still loading; only IsLoadFailed stops it,
        /// and the caller then receives NotAvailable through its own context.
        /// </summary>
        bool EnsureLoaded(ClientContext clientcx, Base.ResultCallback cb_result)
        {
            if (_library.IsLoadFailed)
            {
                clientcx.Post(() => cb_result(Base.Status.NotAvailable));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Generic twin of the overload above for typed callbacks, so that query and serialization
        /// requests fail the same way.
        /// </summary>
        bool EnsureLoaded<T>(ClientContext clientcx, Base.ResultCallback<T> cb_result)
        {
            if (_library.IsLoadFailed)
            {
                clientcx.Post(() => cb_result(Base.Status.NotAvailable));
                return false;
            }
            return true;
        }

        public void NotifyChannelPlayed(Sooid profileid, Channel channel)
        {
        }

        /// <summary>
        /// Static, so one Event object is used by the Changed accessors and OnChanged of every
        /// instance, including copies made by Copy.
        /// </summary>
        static Event<Action<Api.Radio>> ChangedEvent = new Event<Action<Api.Radio>>();
    }
}
