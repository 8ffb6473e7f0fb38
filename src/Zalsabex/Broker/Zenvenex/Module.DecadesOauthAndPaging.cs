/*
 * Groups performance years into decades, fetches artist and release pages, runs the OAuth sign-in
 * with a background poll, and resolves a track's stream URL. Each public method queues its work
 * with Post and sends its result to the caller by posting to the caller's context (clientcx). The
 * sign-in methods share _transaction_finisher, _stoppolling, _oauth_start_seq and
 * _poll_oauth_ctok. StartOauth creates the transaction and starts the poll loop, and PollOauth
 * only polls again once that loop has stopped. GetStreamUrl needs a login and a cached
 * subscription before it picks a platform id from the stream format fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Concurrency;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Zenvenex
{
    public partial class Module : SharedRequestProcessor<Module, MediaThread>, Api.Zenvenex, Zalsabex.Zenvenex.IZenvenexTokenRefreshHelper
    {
        public void GetZenvenexDecades(ResultCallback<IList<ZenvenexDecade>> cb_result)
        {
            Post(async clientcx =>
            {
                var result = await _zenvenex_proxy.GetAllPerformanceYears();

                if (result.IsSuccess)
                {
                    // Decades are multiples of 10
                    var decades = new Dictionary<int, List<int>>();

                    // Each year goes into its decade's list in input order, and duplicate years
                    // are kept.
                    foreach (var year in result.Value)
                    {
                        var decade = (year / 10) * 10;  // e.g., 2014 -> 2010, 2023 -> 2020
                        if (!decades.TryGetValue(decade, out var list))
                        {
                            list = new List<int>();
                            decades[decade] = list;
                        }
                        list.Add(year);
                    }

                    // Newest decade first, and DecadeText is the bare number, so 2010 becomes
                    // "2010".
                    var decadesList = decades.OrderByDescending(kvp => kvp.Key)
                                             .Select(kvp => new ZenvenexDecade { DecadeText = kvp.Key.ToString(), Years = kvp.Value })
                                             .ToList();

                    clientcx.Post(() => cb_result(decadesList));
                }
                else
                {
                    // On failure only the status reaches the callback, which relies on a
                    // conversion from Status to the result type.
                    clientcx.Post(() => cb_result(result.Status));
                }
            });
        }

        public void GetArtistsForYear(int year, ResultCallback<PartialList<ZenvenexArtist>> cb_result)
        {
            Post(
                async clientcx =>
                {

                    // The year is passed to the proxy as text, for example 1994 becomes "1994".
                    Base.Result<PartialList<ZenvenexArtist>> result = await _HandleZenvenexArtistRequest(() => _zenvenex_proxy.GetArtistsByYear($"{year}"), $"artists for year {year}");
                    clientcx.Post(() => cb_result(result));

                });
        }

        /// <summary>
        /// The client asks again when the user comes back from the browser. While a sign-in is
        /// pending and the background poll has given up, the transaction is polled once more.
        /// </summary>
        public void PollOauth()
        {
            Post(async () =>
            {
                // Nothing happens when no transaction exists, or when the background loop is still
                // polling, so two polls never run side by side from here.
                if (_transaction_finisher != null && _stoppolling)
                    await _poll_oauth();
            });
        }

        public void StartOauth(string lang, ResultCallback<Api.OauthTransactionFinisher> cb_result)
        {
            Post(clientcx =>
            {
                _stoppolling = false;
                // Bumping the sequence makes the timer and loop of any earlier attempt see a
                // mismatch and quit without touching the status.
                var start_seq = Interlocked.Increment(ref _oauth_start_seq);
                _TransitionStatus(_LoginStatus.AttemptingLogin, null, true);

                string rv_url;
                string rv_txid;

                // The transaction is created only once, so repeated calls hand back the same URL
                // and id.
                if (_transaction_finisher == null)
                {
                    (rv_url, rv_txid) = _roonoauthproxy.GetZenvenexAuthAndCreateUrl(lang, out var transactionId);
                    _oauth_transaction_id = transactionId;
                    _transaction_finisher = new OauthTransactionFinisher(rv_url, rv_txid);
                }
                var transaction_finisher = _transaction_finisher;

                // The caller gets the transaction at once, before any polling result is known.
                clientcx.Post(() => cb_result(new Base.Result<Api.OauthTransactionFinisher>(_transaction_finisher)));

                Task.Run(async () =>
                {
                    await Task.Yield();

                    // Starts as UnexpectedError, so if the loop body never runs, the final step
                    // reports UnknownError.
                    Base.Result<Zalsabex.ServiceProxies.OauthcbService.OauthTokenInfo> poll_res = new Base.Result<Zalsabex.ServiceProxies.OauthcbService.OauthTokenInfo>(Status.UnexpectedError);
                    // After five minutes the timer stops the loop and cancels any poll in flight,
                    // but only if no newer attempt has started since.
                    CallingThread.Current.AddOneShotTimer(TimeSpan.FromMinutes(5), () =>
                    {
                        // Give up for *this* oauth attempt after some time

                        if (start_seq != _oauth_start_seq)
                            return;

                        _stoppolling = true;
                        _poll_oauth_ctok?.Cancel();
                    });

                    // Only network timeouts and network errors are retried. Any other result,
                    // success included, ends the loop.
                    while (!_stoppolling)
                    {
                        poll_res = await _poll_oauth();

                        if (start_seq != _oauth_start_seq)
                            return;

                        // Canceled while the stop flag is still clear means the cancel did not
                        // come from this attempt's timer, so the attempt ends with no status
                        // change.
                        if (!_stoppolling && poll_res.Status == Status.Canceled)
                            return;

                        if (poll_res.Status == Status.NetworkTimeout || poll_res.Status == Status.NetworkError)
                            continue;

                        break;
                    }

                    Post(() =>
                    {
                        // A timeout or cancel, such as after the five-minute timer, counts as an
                        // expired attempt, and any other failure counts as UnknownError. Success
                        // changes no status here.
                        if (poll_res.Status == Status.NetworkTimeout || poll_res.Status == Status.Canceled)
                            _TransitionStatus(_LoginStatus.AttemptExpired, null, true);
                        else if (poll_res.IsFailure)
                            _TransitionStatus(_LoginStatus.UnknownError, null, true);
                    });
                });
            });
        }

        public void GetArtistsForNextPage(int offset, int count, ResultCallback<PartialList<ZenvenexArtist>> cb_result)
        {
            Post(async clientcx =>
            {
                // offset and count go to the proxy unchanged.
                Base.Result<PartialList<ZenvenexArtist>> result = await _HandleZenvenexArtistRequest(
                    () => _zenvenex_proxy.GetFeaturedArtists(offset, count), "featured artists");
                clientcx.Post(() => cb_result(result));
            });
        }

        public void GetReleasesForNextPage(ResultCallback<PartialList<AlbumLite>> cb_result)
        {
            Post(async clientcx =>
            {
                // Takes no offset or count.
                Base.Result<PartialList<AlbumLite>> result = await _HandleZenvenexReleaseRequest(() => _zenvenex_proxy.GetFeaturedReleases(), "featured releases");
                clientcx.Post(() => cb_result(result));
            });
        }


        void GetStreamUrl(long trackid, ResultCallback<string> cb_result)
        {
            Post(clientcx =>
            {
                // Both guards answer right away with a status, without calling the proxy.
                if (!IsLoggedIn)
                {
                    clientcx.Post(() => cb_result(Status.NotLoggedIn));
                    return;
                }

                if (_cached_subscription == null)
                {
                    clientcx.Post(() => cb_result(Status.Unauthorized));
                    return;
                }

                // The numeric track id is turned into the string id the proxy expects.
                var id = TinySooid.Get(trackid);
                var trackId = id.StringData;

                try
                {
                    // Lossless counts as available only when the first available format is BEST.
                    // An empty list gives the default value, which must differ from BEST for this
                    // to be false.
                    bool hm_lossless = _available_stream_formats.FirstOrDefault() == ZenvenexStreamFormat.BEST;
                    bool prefer_highest_quality = _desired_stream_format == ZenvenexStreamFormat.BEST;

                    // 10 is the fallback only in the high-quality lossless branch. The other two
                    // settings fall back to -1. For example, lossless is available but the desired
                    // format is not BEST, so the low setting is read, and -1 is used if it is
                    // unset.
                    var platformId = 10;

                    if (hm_lossless && prefer_highest_quality)
                        platformId = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.core.zenvenex.lossless_menuhigh_platformid.prod").GetInt(platformId);
                    else if (hm_lossless && !prefer_highest_quality)
                        platformId = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.core.zenvenex.lossless_menulow_platformid.prod").GetInt(-1);
                    else // lossy
                        platformId = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.core.zenvenex.lossy_platformid.prod").GetInt(-1);

                    var subscriptionId = _cached_subscription.LegacySubscriptionId;
                    var planId = _cached_subscription.PlanId;

                    Log.WriteInfo("GetPlaybackUrl: trackId={0}, userId={1}, subscriptionId={2}, planId={3}, platformId={4}",
                        trackId, _accountdata.UserId, subscriptionId, planId, platformId);
                    Log.WriteInfo("GetPlaybackUrl: startDate={0}, endDate={1}", _cached_subscription.StartedAt?.ToString() ?? "null",
                    _cached_subscription.EndsAt?.ToString() ?? "null");

                    // The result comes back through a callback rather than an await, and every
                    // outcome is posted back to clientcx.
                    _zenvenex_proxy.GetStreamUrl(trackId, _accountdata.UserId, subscriptionId,
                        planId, _cached_subscription.StartedAt, _cached_subscription.EndsAt, platformId,
                    result =>
                    {
                        if (result.IsSuccess)
                        {
                            // A success with no link is reported as NotFound.
                            if (result.Value.StreamLink == null)
                            {
                                clientcx.Post(() => cb_result(Status.NotFound));
                                return;
                            }

                            clientcx.Post(() => cb_result(new Base.Result<string>(result.Value.StreamLink)));
                        }
                        else
                        {
                            clientcx.Post(() => cb_result(new Base.Result<string>(result.Status, result.ErrorText)));
                        }
                    }
                    );
                }
                catch (Exception e)
                {
                    // Exceptions thrown in this block while building or starting the request are
                    // logged and reported as UnexpectedError.
                    Log.WriteException("Exception getting playback URL", e);
                    clientcx.Post(() => cb_result(Status.UnexpectedError));
                }
            });
        }
    }
}
