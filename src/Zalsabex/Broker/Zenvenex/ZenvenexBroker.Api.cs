/*
 * Implements the Zenvenex side of the broker module: it keeps the signed-in account's tokens
 * fresh, checks the subscription to decide the login status, and answers catalog requests for
 * releases, artists and tracks. Public calls post their work to the module's own context with
 * Post, check IsLoggedIn there, and post every answer back to the caller's context. A token
 * refresh merges overlapping callers into one proxy request, stores the new tokens, then re-checks
 * the subscription, which sets the login status through _TransitionStatus. Release and artist
 * lists come from the Zenvenex proxy and are turned into source ids. They are then resolved
 * through the metadata service and filtered before being returned as partial lists. Account fields
 * and the desired stream format are written after WriteBarrier(false), and some properties read
 * through Read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeNia;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Kv;
using Zalsabex.Logging;
using Zalsabex.Zenvenex;
using Zalsabex.ServiceProxies.MetadataService2;
using Zalsabex.ServiceProxies.OauthcbService;
using Zalsabex;
using Zalsabex.Broker.Metadata;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.Zenvenex
{
    public partial class Module : SharedRequestProcessor<Module, MediaThread>, Zalsabex.Broker.Api.Zenvenex, Zalsabex.Zenvenex.IZenvenexTokenRefreshHelper
    {

        /// <summary>
        /// Refreshes the access token with the stored refresh token and answers every caller that
        /// asked while it ran. Callers are queued in _refresh_token_result_cbs, and only the one
        /// that makes the list size 1 starts a request. Three overlapping calls therefore produce
        /// one proxy call and three answers with the same result. update_status chooses whether
        /// ordinary failures change the login status. Being async void, the method returns to its
        /// caller at the first await, and the result arrives only through the callback.
        /// </summary>
        private async void _RefreshToken(bool update_status, Base.ResultCallback<string> old_cb_result)
        {
            {
                // A null callback becomes a no-op, so it still takes a place in the queue and the
                // later invocations need no null checks.
                if ((object)old_cb_result == null) { old_cb_result = (Base.Result<string> _) => { return; }; }
                // With no account there is nothing to refresh; the caller is answered directly and
                // is never queued.
                if (_accountdata == null) { old_cb_result(Base.Status.NotLoggedIn); return; }
                // A disabled account is not refreshed; the caller is answered at once and nothing
                // is queued.
                if (_accountdata.IsDisabled)
                {
                    if (update_status) { _TransitionStatus(_LoginStatus.Disabled, null, true); }
                    old_cb_result(Base.Status.NotLoggedIn);
                    return;
                }
                _refresh_token_result_cbs.Add(old_cb_result);
                // A refresh is already running; this callback will be answered by that refresh's
                // result_callback.
                if (_refresh_token_result_cbs.Count > 1) { Log.WriteDebug("RefreshToken, returning because in progress, update_status: {0}, cbs count: {1}", update_status, _refresh_token_result_cbs.Count); return; }
                // Copies the queue and clears it before invoking the callbacks. A callback that
                // starts a new refresh then finds an empty list and begins a fresh request, rather
                // than being dropped along with the one that is finishing.
                Base.ResultCallback<string> result_callback = (Base.Result<string> zenvenex_res) =>
                {
                    var cbs = _refresh_token_result_cbs.ToArray();
                    _refresh_token_result_cbs.Clear();
                    foreach (var refresh_token_result_cb in cbs) refresh_token_result_cb(zenvenex_res);
                };
                try
                {
                    // Without a refresh token no request can be made, so the status moves to
                    // ZenvenexError whatever update_status says, and all queued callers get
                    // Unauthorized.
                    if (_accountdata.RefreshToken == null)
                    {
                        Log.WriteWarning("No refresh token available");
                        _TransitionStatus(_LoginStatus.ZenvenexError, null, true);
                        result_callback(new Base.Result<string>(Base.Status.Unauthorized));
                        return;
                    }

                    Log.WriteInfo("Refreshing token for user {0}", _accountdata.UserId);

                    // Call the token refresh API through our ServiceProxy
                    var tokenResult = await _roonoauthproxy.ZenvenexRefreshToken(_accountdata.RefreshToken);

                    // The account can be cleared while the proxy call is awaited, so it is checked
                    // again before any of its fields are touched.
                    if (_accountdata == null)
                    {
                        Log.WriteWarning("Account was cleared while the token refresh was in flight");
                        result_callback(Base.Status.NotLoggedIn);
                        return;
                    }

                    if (tokenResult.IsSuccess)
                    {
                        var tokenInfo = tokenResult.Value;
                        // WriteBarrier(false) precedes the writes to the shared account state, as
                        // in the other writers in this file.
                        WriteBarrier(false);

                        // Update the stored tokens
                        _accountdata.AccessToken = tokenInfo.AccessToken;
                        // A response without a new refresh token keeps the old one, so later
                        // refreshes can still run.
                        _accountdata.RefreshToken = tokenInfo.RefreshToken ?? _accountdata.RefreshToken;
                        // The id token is read from the response's user data under "id_token";
                        // when that is absent the previous id token stays.
                        _accountdata.IdToken = tokenInfo.UserData?.GetOptString("id_token") ?? _accountdata.IdToken;
                        // Expiry is computed from the local clock: an ExpiresIn of 3600 sets
                        // ExpiresAt one hour after now, in UTC.
                        _accountdata.ExpiresAt = DateTime.UtcNow.AddSeconds(tokenInfo.ExpiresIn);
                        // Until _VerifySubscription stores a new one, HasValidSubscription reads
                        // false and SubscriptionType reads "Unknown".
                        _cached_subscription = null; // Force re-check of subscription

                        // Update the Zenvenex proxy's access token
                        _zenvenex_proxy.AccessToken = _accountdata.AccessToken;

                        // Schedules the next refresh from the same ExpiresIn that set ExpiresAt.
                        _SetupRefreshTimer(tokenInfo.ExpiresIn);

                        Log.WriteInfo("Successfully refreshed token for user {0}", _accountdata.UserId);

                        // The account is saved before the queued callers are answered.
                        _SaveAccountData();
                        // Callers receive the new access token before the subscription is checked
                        // again. At that moment the login status can still be whatever it was
                        // before the refresh, such as AttemptingLogin.
                        result_callback(_accountdata.AccessToken);

                        // Important: Verify subscription with the NEW token
                        if (_accountdata.IsDisabled)
                        {
                            // A disabled account skips the subscription check; result_callback has
                            // already emptied the queue.
                            _refresh_token_result_cbs.Clear();
                            return;
                        }

                        // The check's own result is only logged here; _VerifySubscription sets the
                        // login status itself on both success and failure.
                        _VerifySubscription(is_for_token_refresh: true, result => {
                            if (!result.IsSuccess)
                            {
                                Log.WriteWarning("Failed to verify subscription after token refresh: {0}", result.Status);
                            }
                        });
                    }
                    else
                    {
                        // A rejected refresh token cannot be retried, so this always moves to
                        // ZenvenexError, even when update_status is false. Other failures change
                        // the status only when the caller asks for it.
                        if (tokenResult.Status == "ZenvenexUnauthorized")
                        {
                            Log.WriteWarning("Refresh token was rejected; a new sign-in is required");
                            // This status change goes through Post, unlike the inline transitions
                            // at the top of the method, and the queued callers are answered
                            // without waiting for it.
                            Post(() =>
                            {
                                _TransitionStatus(_LoginStatus.ZenvenexError, null, true);
                            });
                            result_callback(new Base.Result<string>(Base.Status.Unauthorized));
                            return;
                        }

                        Log.WriteWarning("Failed to refresh token: {0}", tokenResult.Status);
                        if (update_status)
                        {
                            Post(() =>
                            {
                                _TransitionStatus(_LoginStatus.UnknownError, null, true);
                            });
                        }

                        // The proxy's failure status is passed on unchanged to every queued
                        // caller.
                        result_callback(tokenResult.Status);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the proxy call or the token updates ends here. Queued
                    // callers get UnexpectedError, and the status changes only when update_status
                    // is set.
                    Log.WriteException("Exception during token refresh", ex);

                    if (update_status)
                    {
                        Post(() =>
                        {
                            _TransitionStatus(_LoginStatus.UnknownError, null, true);
                        });
                    }

                    result_callback(Base.Status.UnexpectedError);
                }
            }
        }

        /// <summary>
        /// Called when a token is found to have expired. The caller's context is captured first,
        /// and the refresh runs on this module's context. The answer is then posted back to the
        /// captured context, so cb_result runs on the context the request came from.
        /// </summary>
        void IZenvenexTokenRefreshHelper.RefreshToken(Base.ResultCallback<string> cb_result)
        {
            var cx = Zalsabex.CallingThread.Current;
            Post(() => {
                // The account is checked inside the posted work, on the module's context, not at
                // the time of the call.
                if (_accountdata != null)
                {
                    Log.WriteInfo("got token expired. refreshing token");
                    _SaveAccountData();
                    // The status shows AttemptingLogin while the refresh runs; update_status true
                    // lets the refresh's outcome replace it.
                    _TransitionStatus(_LoginStatus.AttemptingLogin, null, true);
                    _RefreshToken(update_status: true, refresh_res =>
                    {
                        cx.Post(() => cb_result(refresh_res));
                    });
                }
                else
                {
                    Log.WriteWarning("got token expired with no accountdata.");
                    cx.Post(() => cb_result(Base.Status.NotLoggedIn));
                }
            });
        }

        /// <summary>
        /// Fetches the user's subscriptions and sets the login status from them: LoginSucceeded
        /// when content is accessible and InvalidSubscription when it is not. On failure it sets
        /// LoginSucceeded from the stored subscription if that one is accessible, otherwise
        /// ZenvenexError. A fetched subscription is stored in both _cached_subscription and
        /// _accountdata.Subscription.
        /// </summary>
        private void _VerifySubscription(bool is_for_token_refresh, Base.ResultCallback cb_result)
        {
            // This returns before cb_result is defaulted, so with no account the callback is never
            // called.
            if (_accountdata == null) return;
            if ((object)cb_result == null) { cb_result = (Base.Result _) => { return; }; }

            try
            {
                // The catch below covers exceptions thrown by this call itself; failures reported
                // as results are handled inside the callback.
                _zenvenex_proxy.GetUserSubscriptions(result =>
                {
                    base.WriteBarrier(false);

                    if (result.IsSuccess)
                    {
                        var info = result.Value;
                        Log.WriteInfo("Subscription info for user {0}: Status={1}, CancelsAtPeriodEnd={2}, Content Accessible={3}, StartedAt={4}, EndsAt={5}",
                        _accountdata.UserId, info.Status ?? "unknown", info.CancelsAtPeriodEnd, info.IsContentAccessible, info.StartedAt?.ToString() ?? "null", info.EndsAt?.ToString() ?? "null");

                        _cached_subscription = info;
                        // Keeping it in the account data as well lets a later failed check fall
                        // back to it.
                        _accountdata.Subscription = info;

                        // Only IsContentAccessible decides validity; a subscription that cancels
                        // at period end still counts while content is accessible.
                        bool valid_sub = info.IsContentAccessible;

                        if (!valid_sub)
                        {
                            Log.WriteWarning("User {0} does not have valid subscription. Status: {1}, Content Accessible: {2}, CancelsAtPeriodEnd: {3}",
                                _accountdata.UserId, info.Status, valid_sub, info.CancelsAtPeriodEnd);
                            _TransitionStatus(_LoginStatus.InvalidSubscription, null, true);
                        }
                        else
                        {
                            if (info.CancelsAtPeriodEnd)
                                Log.WriteInfo("User {0} subscription cancels at period end (EndsAt: {1}), but content is still accessible",
                                    _accountdata.UserId, info.EndsAt?.ToString() ?? "unknown");
                            _TransitionStatus(_LoginStatus.LoginSucceeded, _accountdata, true);
                            // Mobile credentials are updated only once a login is confirmed, here
                            // and in the cached fallback in the failure branch below.
                            this.UpdateZalsabexMobileCredentials();
                        }

                        cb_result(Base.Status.Success);
                    }
                    else
                    {
                        Log.WriteWarning("Failed to get subscription info: {0}", result.Status);
                        if (result.ErrorText != null)
                        {
                            Log.WriteWarning("Error details: {0}", result.ErrorText);
                        }

                        // If we have a cached subscription that says content is accessible, let login proceed
                        if (_accountdata.Subscription != null && _accountdata.Subscription.IsContentAccessible)
                        {
                            // The fallback uses the subscription stored from the last successful
                            // check. A failed call then leaves a user whose content was accessible
                            // logged in.
                            Log.WriteInfo("Subscription API failed but cached subscription is still valid, preserving login state");
                            _cached_subscription = _accountdata.Subscription;
                            _TransitionStatus(_LoginStatus.LoginSucceeded, _accountdata, true);
                            this.UpdateZalsabexMobileCredentials();
                        }
                        else
                        {
                            _TransitionStatus(_LoginStatus.ZenvenexError, null, true);
                        }
                        // The failure result is passed on even when the cached fallback kept the
                        // user logged in, so the caller still sees the API failure.
                        cb_result(new Base.Result<string>(result));
                    }
                    // Listeners are told of the change after either outcome.
                    OnChanged();
                });
            }
            catch (Exception sub_ex)
            {
                Log.WriteException("Exception getting subscription info", sub_ex);
                // Same cached-subscription fallback as the failure branch inside the callback
                // above.
                if (_accountdata.Subscription != null && _accountdata.Subscription.IsContentAccessible)
                {
                    Log.WriteInfo("Exception but cached subscription is still valid, preserving login state");
                    _cached_subscription = _accountdata.Subscription;
                    _TransitionStatus(_LoginStatus.LoginSucceeded, _accountdata, true);
                }
                else
                {
                    _TransitionStatus(_LoginStatus.ZenvenexError, null, true);
                }
                cb_result(Base.Status.UnexpectedError);
            }
        }

        /// <summary>
        /// Reports the internal status through _ToExternalStatus, so several internal states can
        /// appear as one external value.
        /// </summary>
        public Zalsabex.Broker.Api.LoginStatus LoginStatus { get { return _ToExternalStatus(_loginstatus); } }

        public string Username { get { return _accountdata?.Username; } }

        public string UserId { get { return _accountdata?.UserId; } }

        /// <summary>
        /// Streaming is allowed exactly when the internal status is LoginSucceeded.
        /// </summary>
        public bool IsStreamingCapable { get { return IsLoggedIn; } }

        /// <summary>
        /// Reads the cache, not the account, so it shows "Unknown" between a token refresh and the
        /// next subscription check.
        /// </summary>
        public string SubscriptionType { get { return _cached_subscription?.Status ?? "Unknown"; } }

        public bool HasValidSubscription { get { return _cached_subscription?.IsContentAccessible ?? false; } }

        public bool SupportsDesiredStreamFormat => true;

        public Zalsabex.Broker.Api.ZenvenexStreamFormat DesiredStreamFormat => Read(self => self._desired_stream_format);

        public DataList<Zalsabex.Broker.Api.ZenvenexStreamFormat> AvailableDesiredStreamFormat => Read(self => self._available_stream_formats.ToDataList());

        /// <summary>
        /// Only LoginSucceeded counts. StartupWithCredentials is reported outside as
        /// LoginSucceeded, but it is not logged in here, so the request methods answer NotLoggedIn
        /// in that state.
        /// </summary>
        internal bool IsLoggedIn { get { return _loginstatus == _LoginStatus.LoginSucceeded; } }

        /// <summary>
        /// Several internal states map to one external value. UnknownError and ZenvenexError both
        /// become Error. A new _LoginStatus value with no case here throws, so each new state must
        /// get a mapping.
        /// </summary>
        private Zalsabex.Broker.Api.LoginStatus _ToExternalStatus(_LoginStatus internal_status)
        {
            // StartupWithCredentials maps to LoginSucceeded and both error states map to
            // LoginFailed, while Disabled, Suspended and AttemptExpired keep values of their own.
            switch (internal_status)
            {
                // Translations to remmap internal status codes to external codes, when external callers are used to different status name
                case _LoginStatus.Disabled: return LoginStatus.Disabled;
                case _LoginStatus.NoAccountConfigured: return LoginStatus.NoAccountConfigured;
                case _LoginStatus.AttemptingLogin: return LoginStatus.AttemptingLogin;
                case _LoginStatus.LoginSucceeded: return LoginStatus.LoginSucceeded;
                case _LoginStatus.UnknownError: return LoginStatus.LoginFailed;
                case _LoginStatus.InvalidSubscription: return LoginStatus.InvalidSubscription;
                case _LoginStatus.ZenvenexError: return LoginStatus.LoginFailed;
                case _LoginStatus.Suspended: return LoginStatus.Suspended;
                case _LoginStatus.AttemptExpired: return LoginStatus.AttemptExpired;
                case _LoginStatus.StartupWithCredentials: return LoginStatus.LoginSucceeded;
                default: throw new NotImplementedException($"Zenvenex internal status {internal_status} needs a translation to an Api.LoginStatus");
            }
        }

        /// <summary>
        /// Accepts only a format in _available_stream_formats; any other answers NotSupported and
        /// leaves the stored choice unchanged. An accepted choice is saved with the account data.
        /// </summary>
        public void SetDesiredStreamFormat(Zalsabex.Broker.Api.ZenvenexStreamFormat target, Base.ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                if (_available_stream_formats.Contains(target))
                {
                    WriteBarrier(false);
                    _desired_stream_format = target;
                    _SaveAccountData();
                    Log.WriteInfo("Set desired stream format to {0}", target);
                    // The answer is posted to the caller before OnChanged is called.
                    clientcx.Post(() => cb_result(Base.Status.Success));
                    OnChanged();
                }
                else
                {
                    Log.WriteWarning("Attempted to set unsupported stream format: {0}", target);
                    clientcx.Post(() => cb_result(Base.Status.NotSupported));
                }
            });
        }

        /// <summary>
        /// Checks login on the module context, then asks the metadata service for the album's
        /// tracks in the Zenvenex context. Every answer, including NotLoggedIn, is posted to the
        /// caller's context.
        /// </summary>
        public void GetAlbumTrackLites(long albumid, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Base.Status.NotLoggedIn));
                    return;
                }


                this._state.Metadata.GetAlbumTrackLites(albumid, _state.Metadata.ZenvenexContext, result =>
                {
                    clientcx.Post(() => cb_result(result));
                });
            });
        }

        /// <summary>
        /// Task wrapper over the callback form: the task completes with whatever result the
        /// callback gets, so failure statuses arrive as results, not as exceptions.
        /// </summary>
        public Task<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>>> GetAlbumTrackLitesAsync(long albumid)
        {
            TaskCompletionSource<Base.Result<System.Collections.Generic.IList<Zalsabex.Broker.Api.TrackLite>>> tcs = new TaskCompletionSource<Base.Result<IList<TrackLite>>>();
            GetAlbumTrackLites(albumid, new Base.ResultCallback<IList<TrackLite>>((result) => { tcs.SetResult(result); })
            );

            return tcs.Task;
        }

        /// <summary>
        /// Runs synchronously on the calling thread, without Post and without the login check, and
        /// returns whatever the Zenvenex metadata context already holds for the id.
        /// </summary>
        public bool TryGetExistingTrackLite(long mediaid, out Zalsabex.Broker.Api.TrackLite track) { return _state.Metadata.ZenvenexContext.TryGetTrackLite(TinySooid.Get(mediaid), out track); }

        public void GetTrackLite(long trackid, Base.ResultCallback<Zalsabex.Broker.Api.TrackLite> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Base.Status.NotLoggedIn));
                    return;
                }

                // The library's content preferences string is passed with the lookup, as in the
                // album lookups below.
                this._state.Metadata.GetTrackLite(trackid, _state.Metadata.ZenvenexContext,
                    _state.Music.Library.LibraryApi.ContentPreferencesString, result =>
				{
					clientcx.Post(() => cb_result(result));
				});
            });
        }

        /// <summary>
        /// Converts to UTC before counting seconds, so a Local time and the same instant in UTC
        /// give the same value, and an Unspecified time is treated as local. A UTC time ten seconds
        /// after the Unix epoch gives 10, and fractions of a second are dropped.
        /// </summary>
        private long DateTimeToUnixTimestamp(System.DateTime dateTime)
        {
            return new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();
        }

        /// <summary>
        /// The id must decode to a Zenvenex_Track. Its LongData is the song id used for the release
        /// lookup, while the full trackid is used for the metadata lookup.
        /// </summary>
        public void GetPlaybackUrl(long trackid, Base.ResultCallback<string> cb_result)
        {
            // The stream link comes from the service for the signed-in subscription, with the
            // platform id the desired stream format picks; see GetStreamUrl.
            GetStreamUrl(trackid, cb_result);
        }

        /// <summary>
        /// Shared path for every release list: it awaits the given proxy call, builds type 219
        /// source ids from the release ids, and resolves them to album lites. Only albums whose
        /// MD2Album has show data are kept. A failure at either step is logged with operationName
        /// and its status returned. Offset and TotalCount come from the service page: a page of 10
        /// releases where 2 lack show data returns 8 items with the service total unchanged.
        /// </summary>
        private async System.Threading.Tasks.Task<Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>> _HandleZenvenexReleaseRequest<T>(System.Func<System.Threading.Tasks.Task<Base.Result<Zalsabex.Zenvenex.PartialList<T>>>> getReleases, string operationName) where T : Zalsabex.Zenvenex.IZenvenexRelease
        {
            {
                var result = await getReleases();
                if (result.IsSuccess)
                {
                    var releaseSooids = result.Value.Items.Select(x => new System.Sooid(
                        219, x.ReleaseId.ToString())).ToList();
                    // The lookup uses the Zenvenex metadata context and the library's content
                    // preferences.
                    var albumLitesResult = await _state.Metadata.GetAlbumLitesAsync(releaseSooids, _state.Metadata.ZenvenexContext, _state.Music.Library.LibraryApi.ContentPreferencesString);
                    if (albumLitesResult.IsSuccess)
                    {
                        // Drop albums that carry no show data from the shelf.
                        var albumLites = albumLitesResult.Value
                            .Where(album => (album as MetadataAlbumLite)?.MD2Album?.showData != null)
                            .ToList();
                        return new Base.Result<Zalsabex.Broker.Api.PartialList<AlbumLite>>(new Zalsabex.Broker.Api.PartialList<AlbumLite>
                        {
                            Items = albumLites,
                            Offset = result.Value.Offset,
                            TotalCount = result.Value.Total
                        });
                    }
                    else
                    {
                        Log.WriteWarning("Failed to get album lites for {0}: {1}", operationName, albumLitesResult.Status);
                        return albumLitesResult.Status;
                    }
                }
                else
                {
                    Log.WriteWarning("Failed to get {0}: {1}", operationName, result.Status);
                    return result.Status;
                }
            }
        }

        /// <summary>
        /// Shared path for artist lists: it keeps artists with at least one show and resolves them
        /// to performer lites through type 220 source ids. Each artist is then paired with the lite
        /// that carries its id. Artists without a matching lite are logged and left out.
        /// </summary>
        private async System.Threading.Tasks.Task<Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>>> _HandleZenvenexArtistRequest(System.Func<System.Threading.Tasks.Task<Base.Result<Zalsabex.Zenvenex.PartialList<Zalsabex.Zenvenex.Artist>>>> getArtists, string operationName)
        {
            {
                var result = await getArtists();
                if (result.IsSuccess)
                {
                    foreach (var item in result.Value.Items)
                    {
                        Log.WriteDebug("Artist {0} has {1} shows", item.Name, item.NumShows);
                    }
                    // Artists with NumShows of zero or less are dropped before any metadata
                    // lookup.
                    var artists_with_shows = result.Value.Items.Where(x => x.NumShows > 0).ToList();
                    var performerSooids = artists_with_shows.Select(x => new System.Sooid(
                        220, x.ArtistId.ToString())).ToList();
                    var artistLitesResult = await _state.Metadata.GetPerformerLitesAsync(performerSooids, _state.Metadata.ZenvenexContext);
                    if (artistLitesResult.IsSuccess)
                    {
                        var artists = new List<ZenvenexArtist>();
                        // For each artist, the lites are scanned for a source id of type 220 whose
                        // string data equals the artist id. Output order follows the service's
                        // order, not the metadata's.
                        foreach (var inner_artist in artists_with_shows)
                        {
                            var artist_id_str = inner_artist.ArtistId.ToString();
                            PerformerLite? performerLite = null;
                            foreach (var lite in artistLitesResult.Value)
                            {
                                foreach (var sid in lite.GetSourceIds())
                                {
                                    var s = TinySooid.Get(sid);
                                    if (s.Type == 220 && s.StringData == artist_id_str)
                                    {
                                        performerLite = lite;
                                        break;
                                    }
                                }
                                if (performerLite != null) break;
                            }
                            if (performerLite == null)
                            {
                                Log.WriteWarning("No metadata found for artist {0}", artist_id_str);
                                continue;
                            }
                            artists.Add(new ZenvenexArtist
                            {
                                ArtistId = inner_artist.ArtistId,
                                NumShows = inner_artist.NumShows,
                                NumAlbums = inner_artist.NumAlbums,
                                ArtistName = inner_artist.Name,
                                Artist = performerLite
                            });
                        }
                        // TotalCount is the number of artists with shows in this page, not the
                        // service total. A page of 20 with 15 having shows reports 15, even if
                        // some of those 15 were left out for lack of metadata.
                        return new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>>(new Zalsabex.Broker.Api.PartialList<ZenvenexArtist>
                        {
                            Items = artists,
                            Offset = result.Value.Offset,
                            TotalCount = artists_with_shows.Count()
                        });
                    }
                    else
                    {
                        Log.WriteWarning("Failed to get artist lites for {0}: {1}", operationName, artistLitesResult.Status);
                        return artistLitesResult.Status;
                    }
                }
                else
                {
                    Log.WriteWarning("Failed to get {0}: {1}", operationName, result.Status);
                    return result.Status;
                }
            }
        }

        /// <summary>
        /// The release list methods below share one shape. On the module context they check login
        /// and run _HandleZenvenexReleaseRequest with the matching proxy call, then post the task's
        /// result to the caller's context.
        /// </summary>
        public void GetFeaturedReleases(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn) { clientcx.Post(() => cb_result(Base.Status.NotLoggedIn)); return; }

                _HandleZenvenexReleaseRequest(() => _zenvenex_proxy.GetFeaturedReleases(offset, count), "featured releases").ContinueWith(t =>
                { clientcx.Post(() => cb_result(t.Result)); });
            });
        }

        /// <summary>
        /// Same shape as the release lists, but through the artist path, so only artists with shows
        /// are returned.
        /// </summary>
        public void GetFeaturedArtists(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn) { clientcx.Post(() => cb_result(Base.Status.NotLoggedIn)); return; }

                _HandleZenvenexArtistRequest(() => _zenvenex_proxy.GetFeaturedArtists(offset, count), "featured artists").ContinueWith(t =>
                { clientcx.Post(() => cb_result(t.Result)); });
            });
        }

        public void GetRecentlyPlayedReleases(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn) { clientcx.Post(() => cb_result(Base.Status.NotLoggedIn)); return; }

                _HandleZenvenexReleaseRequest(() => _zenvenex_proxy.GetRecentlyPlayedReleases(offset, count), "recently played releases").ContinueWith(t =>
                { clientcx.Post(() => cb_result(t.Result)); });
            });
        }

        public void GetRecentReleases(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn) { clientcx.Post(() => cb_result(Base.Status.NotLoggedIn)); return; }

                _HandleZenvenexReleaseRequest(() => _zenvenex_proxy.GetRecentReleases(offset, count), "recent releases").ContinueWith(t =>
                { clientcx.Post(() => cb_result(t.Result)); });
            });

        }

        public void GetPopularReleases(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn) { clientcx.Post(() => cb_result(Base.Status.NotLoggedIn)); return; }

                _HandleZenvenexReleaseRequest(() => _zenvenex_proxy.GetPopularReleases(offset, count), "popular releases").ContinueWith(t =>
                { clientcx.Post(() => cb_result(t.Result)); });
            });
        }

        public void GetRecommendedReleases(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn) { clientcx.Post(() => cb_result(Base.Status.NotLoggedIn)); return; }

                _HandleZenvenexReleaseRequest(() => _zenvenex_proxy.GetRecommendedReleasesForUser(offset, count), "recommended releases").ContinueWith(t =>
                { clientcx.Post(() => cb_result(t.Result)); });
            });
        }

        /// <summary>
        /// Needs an album from the metadata service whose show_id holds a numeric release id; any
        /// other album is answered with NotFound.
        /// </summary>
        public void GetSimilarReleases(Zalsabex.Broker.Api.AlbumLite album, int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn) { clientcx.Post(() => cb_result(Base.Status.NotLoggedIn)); return; }

                // Extract releaseId from AlbumLite. The metadata service returns
                // track_metadata.show_id = numeric release_id, so we can safely parse it back
                long releaseId;

                if (album is not Zalsabex.Broker.Metadata.MetadataAlbumLite metadataAlbum)
                {
                    Log.WriteWarning("GetSimilarReleases: Album is not MetadataAlbumLite type");
                    clientcx.Post(() => cb_result(Base.Status.NotFound));
                    return;
                }

                // Try to parse show_id first (metadata service sets numeric release_id here)
                if (!string.IsNullOrEmpty(metadataAlbum.MD2Album?.showData?.show_id) &&
                    long.TryParse(metadataAlbum.MD2Album.showData.show_id, out var parsedId))
                {
                    releaseId = parsedId;
                }
                else
                {
                    Log.WriteWarning("GetSimilarReleases: Cannot extract releaseId from '{0}' - show_id not available or not numeric",
                        album.Title);
                    clientcx.Post(() => cb_result(Base.Status.NotFound));
                    return;
                }

                // The release id is narrowed to int for the proxy call.
                _HandleZenvenexReleaseRequest(() => _zenvenex_proxy.GetSimilarReleases((int)releaseId, offset, count), "similar releases").ContinueWith(t =>
                { clientcx.Post(() => cb_result(t.Result)); });
            });
        }

        public void GetRecommendedArtists(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn) { clientcx.Post(() => cb_result(Base.Status.NotLoggedIn)); return; }

                _HandleZenvenexArtistRequest(() => _zenvenex_proxy.GetRecommendedArtistsForUser(offset, count), "recommended artists").ContinueWith(t =>
                { clientcx.Post(() => cb_result(t.Result)); });
            });
        }

        /// <summary>
        /// The performer's Zenvenex artist id: the first of its source ids that has the Zenvenex
        /// performer type, or null when it has none.
        /// </summary>
        static Sooid? _ZenvenexArtistSourceId(Zalsabex.Broker.Api.PerformerLite performer)
        {
            // The cast to Sooid? makes FirstOrDefault return null when nothing matches, instead of
            // a default Sooid; a null performer also yields null.
            return performer?.GetSourceIds().Select(x => TinySooid.Get(x)).Where(x => x.Type == SooidType.ZenvenexPerformer).Cast<Sooid?>().FirstOrDefault();
        }

        /// <summary>
        /// Resolves the performer to its Zenvenex artist id and answers InvalidArgument when it has
        /// none or the id is not numeric. Otherwise it fetches one page of the artist's recent
        /// releases. Exceptions raised while setting up the request answer UnexpectedError.
        /// </summary>
        public void GetArtistRecentReleases(Zalsabex.Broker.Api.PerformerLite performer, int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn) { clientcx.Post(() => cb_result(Base.Status.NotLoggedIn)); return; }

                try
                {
                    Sooid? zenvenexSourceId = _ZenvenexArtistSourceId(performer);
                    if (zenvenexSourceId == null)
                    {
                        clientcx.Post(() => cb_result(Base.Status.InvalidArgument));
                        return;
                    }

                    var zenvenexId = zenvenexSourceId.Value;
                    // The artist id must be a Zenvenex_Artist source id whose string data parses
                    // as a long. Anything else is a bad argument.
                    if (zenvenexId.Type != SooidType.ZenvenexPerformer || !long.TryParse(zenvenexId.StringData, out var artistId))
                    {
                        Log.WriteWarning("Invalid artist context for GetArtistRecentReleases: expected Zenvenex_Artist type, got {0}", zenvenexId.Type);
                        clientcx.Post(() => cb_result(Base.Status.InvalidArgument));
                        return;
                    }

                    Log.WriteInfo("GetArtistRecentReleases: artistId={0}, offset={1}, count={2}", artistId, offset, count);



                    _HandleZenvenexReleaseRequest(() => _zenvenex_proxy.GetArtistRecentReleases(new[] { artistId.ToString() }, offset, count), "artist recent releases").ContinueWith(t =>
                    { clientcx.Post(() => cb_result(t.Result)); });
                }
                catch (Exception ex)
                {
                    Log.WriteException("Exception in GetArtistRecentReleases", ex);
                    clientcx.Post(() => cb_result(Base.Status.UnexpectedError));
                }
            });
        }

        /// <summary>
        /// Collects every release of the artist by paging the proxy in batches of 25, then returns
        /// them as one list once the last page is in. A failed page ends the walk, and the caller
        /// gets that failure status instead of the albums gathered so far.
        /// </summary>
        public void GetAllArtistReleases(Zalsabex.Broker.Api.PerformerLite performer, Base.ResultCallback<System.Collections.Generic.IList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Base.Status.NotLoggedIn));
                    return;
                }

                Sooid? zenvenexSourceId = _ZenvenexArtistSourceId(performer);
                if (zenvenexSourceId == null)
                {
                    clientcx.Post(() => cb_result(Base.Status.InvalidArgument));
                    return;
                }

                var zenvenexId = zenvenexSourceId.Value;
                if (zenvenexId.Type != SooidType.ZenvenexPerformer || !long.TryParse(zenvenexId.StringData, out var artistId))
                {
                    Log.WriteWarning("Invalid artist context for GetAllArtistReleases: expected Zenvenex_Artist type, got {0}", zenvenexId.Type);
                    clientcx.Post(() => cb_result(Base.Status.InvalidArgument));
                    return;
                }

                Log.WriteInfo("GetAllArtistReleases: artistId={0}", artistId);

                const int batchSize = 25;

                async Task FetchAllPages(int offset, List<AlbumLite> accumulated)
                {
                    var result = await _zenvenex_proxy.GetArtistReleases(new[] { artistId.ToString() }, offset, batchSize);
                    if (!result.IsSuccess)
                    {
                        clientcx.Post(() => cb_result(result.Status));
                        return;
                    }

                    var releaseSooids = result.Value.Items.Select(x => new System.Sooid(
                        219, x.ReleaseId.ToString())).ToList();
                    var albumLitesResult = await _state.Metadata.GetAlbumLitesAsync(releaseSooids, _state.Metadata.ZenvenexContext, _state.Music.Library.LibraryApi.ContentPreferencesString);
                    if (albumLitesResult.IsSuccess)
                    {
                        // Albums without show data are dropped, as in the shared release path.
                        var albumLites = albumLitesResult.Value
                            .Where(album => (album as MetadataAlbumLite)?.MD2Album?.showData != null);
                        accumulated.AddRange(albumLites);
                    }
                    else
                    {
                        Log.WriteWarning("Failed to get album lites for artist releases: {0}", albumLitesResult.Status);
                        clientcx.Post(() => cb_result(albumLitesResult.Status));
                        return;
                    }

                    offset += batchSize;
                    // Paging stops once the next offset reaches the service total. With a Total of
                    // 60, pages start at 0, 25 and 50, and after the third the offset of 75 ends
                    // the walk. A Total of 0 still costs one request.
                    if (offset < result.Value.Total)
                    {
                        await FetchAllPages(offset, accumulated);
                    }
                    else
                    {
                        Log.WriteInfo("GetAllArtistReleases: returning {0} albums total", accumulated.Count);
                        var final = accumulated;
                        clientcx.Post(() => cb_result(new Base.Result<IList<AlbumLite>>(final)));
                    }
                }

                var seedList = new List<AlbumLite>();
                // The paging task is started and not awaited, so the posted work ends at once and
                // the result reaches the caller only through cb_result.
                _ = FetchAllPages(0, seedList);
            });
        }

        /// <summary>
        /// Like GetArtistRecentReleases, but for the artist's popular releases, and the artist id
        /// is narrowed to int for the proxy.
        /// </summary>
        public void GetArtistPopularReleases(Zalsabex.Broker.Api.PerformerLite performer, int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn) { clientcx.Post(() => cb_result(Base.Status.NotLoggedIn)); return; }

                try
                {
                    Sooid? zenvenexSourceId = _ZenvenexArtistSourceId(performer);
                    if (zenvenexSourceId == null)
                    {
                        clientcx.Post(() => cb_result(Base.Status.InvalidArgument));
                        return;
                    }

                    var zenvenexId = zenvenexSourceId.Value;
                    if (zenvenexId.Type != SooidType.ZenvenexPerformer || !long.TryParse(zenvenexId.StringData, out var artistId))
                    {
                        Log.WriteWarning("Invalid artist context for GetArtistPopularReleases: expected Zenvenex_Artist type, got {0}", zenvenexId.Type);
                        clientcx.Post(() => cb_result(Base.Status.InvalidArgument));
                        return;
                    }

                    Log.WriteInfo("GetArtistPopularReleases: artistId={0}, offset={1}, count={2}", artistId, offset, count);



                    _HandleZenvenexReleaseRequest(() => _zenvenex_proxy.GetPopularArtistReleases((int)artistId, offset, count), "artist popular releases").ContinueWith(t =>
                    { clientcx.Post(() => cb_result(t.Result)); });
                }
                catch (Exception ex)
                {
                    Log.WriteException("Exception in GetArtistPopularReleases", ex);
                    clientcx.Post(() => cb_result(Base.Status.UnexpectedError));
                }
            });
        }

        /// <summary>
        /// Like GetArtistRecentReleases, but fetches one page of all the artist's releases;
        /// GetAllArtistReleases walks every page of the same proxy call.
        /// </summary>
        public void GetArtistReleases(Zalsabex.Broker.Api.PerformerLite performer, int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn) { clientcx.Post(() => cb_result(Base.Status.NotLoggedIn)); return; }

                try
                {
                    Sooid? zenvenexSourceId = _ZenvenexArtistSourceId(performer);
                    if (zenvenexSourceId == null)
                    {
                        clientcx.Post(() => cb_result(Base.Status.InvalidArgument));
                        return;
                    }

                    var zenvenexId = zenvenexSourceId.Value;
                    if (zenvenexId.Type != SooidType.ZenvenexPerformer || !long.TryParse(zenvenexId.StringData, out var artistId))
                    {
                        Log.WriteWarning("Invalid artist context for GetArtistReleases: expected Zenvenex_Artist type, got {0}", zenvenexId.Type);
                        clientcx.Post(() => cb_result(Base.Status.InvalidArgument));
                        return;
                    }

                    Log.WriteInfo("GetArtistReleases: artistId={0}, offset={1}, count={2}", artistId, offset, count);

                    _HandleZenvenexReleaseRequest(() => _zenvenex_proxy.GetArtistReleases(new[] { artistId.ToString() }, offset, count), "artist releases").ContinueWith(t =>
                    {
                        clientcx.Post(() => cb_result(t.Result));
                    });
                }
                catch (Exception ex)
                {
                    Log.WriteException("Exception in GetArtistReleases", ex);
                    clientcx.Post(() => cb_result(Base.Status.UnexpectedError));
                }
            });
        }

        /// <summary>
        /// Same release-list shape as GetFeaturedReleases, applied to the user's favorites.
        /// </summary>
        public void GetFavoriteReleases(int offset, int count, Base.ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
        {
            Post(clientcx =>
            {
                if (!IsLoggedIn) { clientcx.Post(() => cb_result(Base.Status.NotLoggedIn)); return; }

                _HandleZenvenexReleaseRequest(() => _zenvenex_proxy.GetFavoriteReleases(offset, count), "favorite releases").ContinueWith(t =>
                { clientcx.Post(() => cb_result(t.Result)); });
            });
        }
    }
}
