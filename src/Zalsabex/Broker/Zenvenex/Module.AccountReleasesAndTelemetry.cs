/*
 * Part of the Zenvenex broker module: it stores account data as JSON, lists releases, performance
 * years and shows for songs and performers, records playback telemetry per zone, and runs
 * catalogue search. Release lookups follow one path: queue work with Post, ask _zenvenex_proxy for
 * release ids, turn them into ZenvenexAlbum Sooids, resolve those to AlbumLite items through
 * _state.Metadata, and hand the outcome to the callback via clientcx.Post. Performer-based lookups
 * first map a performer to its Zenvenex artist ids through its metadata source ids. Telemetry
 * relies on call order per zone: NotifyPlaybackStarted creates an entry in _telemetry_events,
 * NotifyPlaybackSeek closes listened ranges, and NotifyPlaybackEnded sends it and removes it. A
 * UserId in _accountdata gates creating telemetry, sending it, and SendARCTelemetry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using Zalsabex.Logging;
using Zalsabex.Zenvenex;
using static Zalsabex.Broker.Api.Zenvenex;

namespace Zalsabex.Broker.Zenvenex
{
    public partial class Module : SharedRequestProcessor<Module, MediaThread>, Zalsabex.Broker.Api.Zenvenex, Zalsabex.Zenvenex.IZenvenexTokenRefreshHelper
    {
        /// <summary>
        /// Account and session fields for the signed-in user; Parse and ToJson convert it to and
        /// from the JSON object form, using the same key names on both sides.
        /// </summary>
        private class AccountData
        {
            public string AccessToken { get; set; }
            public string RefreshToken { get; set; }
            public string IdToken { get; set; }
            public string Username { get; set; }
            public string UserId { get; set; }
            public string Email { get; set; }
            public string Name { get; set; }
            public IList<string> Roles { get; set; }
            public bool IsDisabled { get; set; }
            /// <summary>
            /// When the stored object has no expires_at, Parse sets this to the current UTC time
            /// instead of leaving it unset.
            /// </summary>
            public DateTime ExpiresAt { get; set; }
            public Subscription Subscription { get; set; }
            public Zalsabex.Broker.Api.ZenvenexStreamFormat DesiredStreamFormat { get; set; }
            
            /// <summary>
            /// Reads each field from a JSON object through the optional getters. Any exception
            /// raised while parsing is logged and then rethrown, so the caller still sees the
            /// failure.
            /// </summary>
            public static AccountData Parse(object o)
            {
                try
                {
                    var desired_stream_format_str = o.GetOptString("desired_stream_format");
                    var desired_stream_format = Zalsabex.Broker.Api.ZenvenexStreamFormat.BEST;
                    // An empty or unrecognised stored format falls back to BEST.
                    if (!string.IsNullOrEmpty(desired_stream_format_str) && Enum.TryParse<Zalsabex.Broker.Api.ZenvenexStreamFormat>(desired_stream_format_str, out var parsedFormat))
                    {
                        desired_stream_format = parsedFormat;
                    }
                    
                    // Roles, isdisabled and subscription use their own getters, and
                    // Subscription.Parse converts the nested subscription object.
                    var accountData = new AccountData {
                        AccessToken = o.GetOptString("access_token"),
                        RefreshToken = o.GetOptString("refresh_token"),
                        IdToken = o.GetOptString("id_token"),
                        Username = o.GetOptString("username"),
                        UserId = o.GetOptString("user_id"),
                        Email = o.GetOptString("email"),
                        Name = o.GetOptString("name"),
                        Roles = o.GetStringList("roles"),
                        IsDisabled = o.GetBool("isdisabled"),
                        ExpiresAt = o.GetOptDateTime("expires_at") ?? DateTime.UtcNow,
                        Subscription = o.GetOptObject("subscription", Subscription.Parse),
                        DesiredStreamFormat = desired_stream_format
                    };
                    
                    // Tokens and username are logged only as present or null, while the user id
                    // and role list are written out in full.
                    Log.WriteDebug($" Successfully parsed AccountData: AccessToken={(accountData.AccessToken != null ? "present" : "null")}, RefreshToken={(accountData.RefreshToken != null ? "present" : "null")}, Username={(accountData.Username != null ? "present" : "null")}, UserId={accountData.UserId ?? "null"}, Roles={(accountData.Roles != null ? string.Join(",", accountData.Roles) : "null")}");
                    
                    return accountData;
                }
                catch (Exception ex)
                {
                    Base.Log.WriteException($" Failed to parse AccountData", ex);
                    // A bare throw keeps the original exception and stack trace for the caller.
                    throw;
                }
            }

            /// <summary>
            /// String, role and subscription keys are written only when set, so a null field is
            /// simply absent in the output; isdisabled, expires_at and desired_stream_format are
            /// always written. The format is stored as its enum name, which is the form Parse reads
            /// back with Enum.TryParse.
            /// </summary>
            public JDictionary ToJson()
            {
                var dict = new JDictionary();
                if (AccessToken != null) dict["access_token"] = AccessToken;
                if (RefreshToken != null) dict["refresh_token"] = RefreshToken;
                if (IdToken != null) dict["id_token"] = IdToken;
                if (Username != null) dict["username"] = Username;
                if (UserId != null) dict["user_id"] = UserId;
                if (Email != null) dict["email"] = Email;
                if (Name != null) dict["name"] = Name;
                if (Roles != null) dict["roles"] = Roles;
                dict["isdisabled"] = IsDisabled;
                dict["expires_at"] = ExpiresAt;
                if (Subscription != null) dict["subscription"] = Subscription.ToJson();
                dict["desired_stream_format"] = DesiredStreamFormat.ToString();
                return dict;
            }
        }

        /// <summary>
        /// Looks up the releases that contain a song title and returns them as album lites. offset
        /// and count are passed straight to the proxy, and TotalCount is set to the number of
        /// containers this call returned, e.g. 20 when the proxy sends back 20 containers.
        /// </summary>
        public void GetSongReleases(
            string songTitle,
            int offset,
            int count,
            ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
        {
            // Work runs inside Post; every outcome, success or failure, reaches cb_result through
            // clientcx.Post rather than by a direct call.
            Post(async clientcx =>
            {
                var containerResult = await _zenvenex_proxy.GetContainersBySong(songTitle, offset, count);
                
                if (!containerResult.IsSuccess)
                {
                    // A proxy failure is passed on with its status and error text, and no metadata
                    // lookup is made.
                    clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(containerResult.Status, containerResult.ErrorText)));
                    return;
                }
                
                var containers = containerResult.Value;
                // Each container's ReleaseId becomes a ZenvenexAlbum Sooid, the id form resolved
                // here through ZenvenexContext.
                var albumSooids = containers.Select(container => new Sooid(SooidType.ZenvenexAlbum, container.ReleaseId.ToString())).ToList();
                
                // All ids are resolved in one batch, passing the library's content preferences
                // string along.
                var albumLitesResult = await this._state.Metadata.GetAlbumLitesAsync(albumSooids, _state.Metadata.ZenvenexContext, _state.Music.Library.LibraryApi.ContentPreferencesString);
                
                if (albumLitesResult.IsSuccess)
                {
                    clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(new Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>
                    {
                        Items = albumLitesResult.Value,
                        Offset = offset,
                        TotalCount = containers.Count
                    })));
                }
                else
                {
                    // Only the status is passed on here, without error text.
                    clientcx.Post(() => cb_result(albumLitesResult.Status));
                }
            });
        }

        /// <summary>
        /// Maps a performer Sooid to its Zenvenex artist ids: fetches the performer from
        /// StreamingContext metadata, converts its source ids, keeps those whose media source is
        /// Zenvenex and returns their StringData, so the list can hold several ids. Returns
        /// NotFound when none match, the metadata status when the lookup fails, and a failed result
        /// when an exception is caught, so callers only need to check IsSuccess.
        /// </summary>
        private async Task<Base.Result<List<string>>> GetZenvenexArtistIdsAsync(Sooid performerId)
        {
            Log.WriteInfo($"Checking if performer ID {performerId} has Zenvenex source IDs");
            
            try
            {
                var performersResult = await _state.Metadata.GetPerformerLitesAsync(new[] { performerId }, _state.Metadata.StreamingContext);
                if (performersResult.IsSuccess && performersResult.Value.Count > 0)
                {
                    // Only the first performer is read; the request carries a single id.
                    var performerLite = performersResult.Value[0];
                    Log.WriteInfo($"Retrieved performer from metadata: {performerLite.Name}");
                    
                    // TinySooid.Get converts each source id so its media source and StringData can
                    // be read.
                    var sourceIds = performerLite.GetSourceIds().Select(id => TinySooid.Get(id));
                    Log.WriteInfo($"Found {sourceIds.Count()} source IDs for performer {performerLite.Name}: {string.Join(", ", sourceIds.Select(id => id.ToString()))}");
                    
                    var zenvenexArtistIds = sourceIds.Where(id => Zalsabex.Broker.Api.Utils.GetMediaSource(id) == Zalsabex.Broker.Api.MediaSource.Zenvenex)
                                                .Select(id => id.StringData).ToList();
                    Log.WriteInfo($"Found {zenvenexArtistIds.Count} Zenvenex artist IDs: {string.Join(", ", zenvenexArtistIds)}");
                    
                    return zenvenexArtistIds.Count == 0
                        ? new Base.Result<List<string>>(Base.Status.NotFound, "Zenvenex artist ID not found")
                        : new Base.Result<List<string>>(zenvenexArtistIds);
                    
                }
                else
                {
                    Log.WriteWarning($"Failed to get performer from metadata: {performersResult.ErrorText}");
                    return new Base.Result<List<string>>(performersResult.Status, performersResult.ErrorText);
                }
            }
            catch (Exception ex)
            {
                // Exceptions become a failed result, so the callers' awaits do not throw from
                // here.
                Log.WriteError($"Exception while getting performer from metadata: {ex.Message}");
                return new Base.Result<List<string>>("Error", ex.Message);
            }
        }

        public void GetPopularArtistReleases(
            Zalsabex.Broker.Api.PerformerLite performer,
            int offset,
            int count,
            ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
        {
            Post(async clientcx =>
            {
            });
        }

        /// <summary>
        /// Lists the years of a performer's dated releases, newest first, as strings. There is one
        /// entry per dated release, so releases dated 1977, 1977 and 1972 give "1977", "1977",
        /// "1972".
        /// </summary>
        public void GetArtistPerformanceYears(
            Zalsabex.Broker.Api.PerformerLite performer,
            ResultCallback<IList<string>> cb_result)
        {
            Post(async clientcx =>
            {
                // performer.PerformerId is converted with TinySooid.Get before the metadata
                // lookup.
                var performerIdResult = await GetZenvenexArtistIdsAsync(TinySooid.Get(performer.PerformerId));
                
                if (!performerIdResult.IsSuccess)
                {
                    clientcx.Post(() => cb_result(new Base.Result<IList<string>>(performerIdResult.Status, performerIdResult.ErrorText)));
                    return;
                }
                
                var artistIds = performerIdResult.Value;
                // Also guards a null or empty id list, even though the helper already returns
                // NotFound for an empty one.
                if (artistIds == null || artistIds.Count == 0)
                {
                    clientcx.Post(() => cb_result(new Base.Result<IList<string>>(Base.Status.NotFound, "No Zenvenex artist IDs found for this performer")));
                    return;
                }
                
                var allReleases = new List<Zalsabex.Zenvenex.Release>();
                // Artists are queried one at a time and awaited in turn; a failed or empty reply
                // for one artist is skipped, so one bad id does not stop the others.
                foreach (var artistId in artistIds)
                {
                    var releasesResult = await _zenvenex_proxy.GetArtistReleases(new[] { artistId });
                    if (releasesResult.IsSuccess && releasesResult.Value != null && releasesResult.Value.Items != null)
                    {
                        allReleases.AddRange(releasesResult.Value.Items);
                    }
                }
                
                // NotFound is reported only when no artist returned any release.
                if (allReleases.Count == 0)
                {
                    clientcx.Post(() => cb_result(new Base.Result<IList<string>>(Base.Status.NotFound, "No releases found for artist")));
                    return;
                }
                
                // Releases without AlbumReleaseDate are dropped; each of the rest contributes its
                // calendar year.
                var yearsRaw = allReleases
                    .Where(release => release.AlbumReleaseDate.HasValue)
                    .Select(release => ((DateTime)release.AlbumReleaseDate!.Value).Year)
                    .ToList();
                
                // Sorted numerically before being turned into text, so 1999 comes after 2001
                // rather than being ordered as a string.
                var yearsList = yearsRaw
                    .OrderByDescending(y => y)
                    .Select(y => y.ToString())
                    .ToList();
                
                clientcx.Post(() => cb_result(new Base.Result<IList<string>>(yearsList)));
            });
        }

        /// <summary>
        /// Returns one page of a performer's releases dated in the given year, newest first,
        /// resolved to album lites. Years are compared as text, so year must match
        /// DateTime.Year.ToString() exactly, e.g. "1977"; "77" matches nothing.
        /// </summary>
        public void GetArtistShowsByYear(
            Zalsabex.Broker.Api.PerformerLite performer,
            string year,
            int offset,
            int count,
            ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>> cb_result)
        {
            Post(async clientcx =>
            {
                var performerIdResult = await GetZenvenexArtistIdsAsync(TinySooid.Get(performer.PerformerId));
                
                if (!performerIdResult.IsSuccess)
                {
                    clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(performerIdResult.Status, performerIdResult.ErrorText)));
                    return;
                }
                
                var artistIds = performerIdResult.Value;
                if (artistIds == null || artistIds.Count == 0)
                {
                    clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(Base.Status.NotFound, "No Zenvenex artist IDs found for this performer")));
                    return;
                }
                
                // Releases are gathered the same way as in GetArtistPerformanceYears: one fetch
                // per artist, with failed replies skipped.
                var allReleases = new List<Zalsabex.Zenvenex.Release>();
                foreach (var artistId in artistIds)
                {
                    var releasesResult = await _zenvenex_proxy.GetArtistReleases(new[] { artistId });
                    if (releasesResult.IsSuccess && releasesResult.Value != null && releasesResult.Value.Items != null)
                    {
                        allReleases.AddRange(releasesResult.Value.Items);
                    }
                }
                
                // Filter releases by year
                var releasesForYear = allReleases
                    .Where(release => release.AlbumReleaseDate?.Year.ToString() == year)
                    .OrderByDescending(r => r.AlbumReleaseDate)
                    .ToList();
                
                // A year with no releases is reported as NotFound rather than as an empty page.
                if (releasesForYear.Count == 0)
                {
                    clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(Base.Status.NotFound, "No releases found for year")));
                    return;
                }
                
                // TotalCount is taken before paging, so it covers every release of that year.
                var totalCount = releasesForYear.Count;
                // A count of zero or less returns every matching release and offset is not
                // applied; otherwise Skip and Take cut the page, e.g. 25 matches with offset 20
                // and count 10 give items 20 to 24.
                var limitedReleases = count <= 0 ? releasesForYear : 
                    releasesForYear.Skip(offset).Take(count).ToList();
                var albumSooids = limitedReleases.Select(release => new Sooid(SooidType.ZenvenexAlbum, release.ReleaseId.ToString())).ToList();
                
                // Only the ids of the selected page are resolved to album lites.
                var albumLitesResult = await this._state.Metadata.GetAlbumLitesAsync(albumSooids, _state.Metadata.ZenvenexContext, _state.Music.Library.LibraryApi.ContentPreferencesString);
                
                if (albumLitesResult.IsSuccess)
                {
                    clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>>(new Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>
                    {
                        Items = albumLitesResult.Value,
                        Offset = offset,
                        TotalCount = totalCount
                    })));
                }
                else
                {
                    clientcx.Post(() => cb_result(albumLitesResult.Status));
                }
            });
        }

        public void GetAllArtists(
            int offset,
            int count,
            ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>> cb_result)
        {
            Post(async clientcx =>
            {
            });
        }

        /// <summary>
        /// Groups every performance year from the proxy into decades, newest decade first, with the
        /// years inside each decade also newest first.
        /// </summary>
        public void GetAllPerformanceYears(
            ResultCallback<IList<Zalsabex.Broker.Api.ZenvenexDecade>> cb_result)
        {
            Post(async clientcx =>
            {
                var performanceYearsResult = await _zenvenex_proxy.GetAllPerformanceYears();
                
                if (!performanceYearsResult.IsSuccess)
                {
                    clientcx.Post(() => cb_result(new Base.Result<IList<Zalsabex.Broker.Api.ZenvenexDecade>>(performanceYearsResult.Status, performanceYearsResult.ErrorText)));
                    return;
                }
                
                var years = performanceYearsResult.Value;
                var decadesByTitle = new Dictionary<int, List<int>>();

                foreach (var year in years)
                {
                    var yearInt = year;
                    // Floor of year/10, times 10, gives the decade start: 1977 gives 197.7, then
                    // 197, then 1970.
                    var startOfDecade = (int)Math.Floor(yearInt / 10.0) * 10;

                    if (!decadesByTitle.TryGetValue(startOfDecade, out var yearsList))
                    {
                        yearsList = new List<int>();
                        decadesByTitle[startOfDecade] = yearsList;
                    }

                    yearsList.Add(yearInt);
                }

                var decades = decadesByTitle
                    .OrderByDescending(kvp => kvp.Key)
                    .Select(kvp =>
                    {
                        var yearsInDecade = kvp.Value.OrderByDescending(y => y).ToList();
                        var minYear = yearsInDecade.Min();
                        var maxYear = yearsInDecade.Max();
                        // The label spans the years actually present, not the whole decade: years
                        // 1972, 1977 and 1979 give "1972-1979", and a decade holding only 1985
                        // gives "1985".
                        var decadeText = minYear == maxYear 
                            ? $"{minYear}" 
                            : $"{minYear}-{maxYear}";
                        
                        return new Api.ZenvenexDecade
                        {
                            DecadeText = decadeText,
                            Years = yearsInDecade
                        };
                    })
                    .ToList();

                clientcx.Post(() => cb_result(new Base.Result<IList<Zalsabex.Broker.Api.ZenvenexDecade>>(decades)));
            });
        }

        public void GetArtistsByYear(
            int year,
            ResultCallback<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>> cb_result)
        {
            Post(async clientcx =>
            {
                // The year is sent to the proxy as text; a proxy failure is passed on with its
                // status and error text.
                var artistsYearDataResult = await _zenvenex_proxy.GetArtistsByYear(year.ToString());
                if (!artistsYearDataResult.IsSuccess)
                {
                    clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>>(artistsYearDataResult.Status, artistsYearDataResult.ErrorText)));
                    return;
                }
                
                var yearData = artistsYearDataResult.Value;
                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>>(new Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.ZenvenexArtist>(){})));
            });
        }

        /// <summary>
        /// Starts a telemetry record for the zone only when a user id is known; without one nothing
        /// is stored, so later seek and end calls for that zone do nothing. Any earlier record for
        /// the same zone is replaced.
        /// </summary>
        public void NotifyPlaybackStarted(Broker.Transport.Zone zone, Eldelin.Broker.IPlayable media, Sooid? profileid, AudioPlaybackInfo info)
        {
            if (this._accountdata?.UserId != null)
            {
                var songUuid = TinySooid.Get(media.MediaId);
                // Format is chosen by substring in the media URL: a URL containing "flac" or
                // "alac" counts as Lossless, anything else as Lossy.
                var format = info.MediaUrl.Contains("flac") || info.MediaUrl.Contains("alac") ? "Lossless" : "Lossy";
                
                var zoneId = zone.ZoneId;
                
                // Prefers the content Sooid's id and falls back to the media's own id.
                var trackId = info.ContentSooid?.StringData ?? songUuid.StringData;
                var userId = _accountdata.UserId;
                // With no seek position, the first listened range starts at 0.
                var currentPosition = zone.SeekPosition ?? 0;
                
                var telemetryEvent = new Zalsabex.Zenvenex.TelemetryEvent
                {
                    UserId = userId,
                    Format = format,
                    TrackId = trackId,
                    StartedAt = DateTime.UtcNow,
                    CurrentRangeStart = currentPosition,
                };
                
                _telemetry_events[zoneId] = telemetryEvent;
            }
        }

        /// <summary>
        /// Closes the range heard before a seek and opens a new one at the target. Example: with
        /// the range starting at 0, a seek from 30 to 90 adds [0,30] and the next range starts at
        /// 90. When fromPosition is not past the range start, no range is added, but the start
        /// still moves to toPosition.
        /// </summary>
        public void NotifyPlaybackSeek(Broker.Transport.Zone zone, Eldelin.Broker.IPlayable media, Sooid? profileid, int fromPosition, int toPosition, AudioPlaybackInfo info)
        {
            var zoneId = zone.ZoneId;
            if (_telemetry_events.TryGetValue(zoneId, out var telemetryEvent))
            {
                if (telemetryEvent.CurrentRangeStart >= 0 && fromPosition > telemetryEvent.CurrentRangeStart)
                {
                    telemetryEvent.Ranges.Add(new TelemetryRange
                    {
                        Start = telemetryEvent.CurrentRangeStart,
                        End = fromPosition
                    });
                }
                
                telemetryEvent.CurrentRangeStart = toPosition;
            }
        }

        /// <summary>
        /// Finishes the zone's record, sends it and removes it. EndedAt is StartedAt plus
        /// accountingseconds rather than the current time, and the final range runs from the last
        /// range start to accountingmaxpos, e.g. start 90 and max 200 add [90,200].
        /// </summary>
        public void NotifyPlaybackEnded(Broker.Transport.Zone zone, Eldelin.Broker.IPlayable media, Sooid? profileid, int accountingseconds, int accountingmaxpos, AudioPlaybackInfo info)
        {
            var zoneId = zone.ZoneId;
            if (_telemetry_events.TryGetValue(zoneId, out var telemetryEvent))
            {
                // With no user id or no counted seconds the record is dropped unsent; the Remove
                // below runs in either case.
                if (this._accountdata?.UserId != null && accountingseconds > 0)
                {
                    telemetryEvent.EndedAt = telemetryEvent.StartedAt.AddSeconds(accountingseconds);
                    telemetryEvent.Duration = accountingseconds;
                    
                    var startPos = telemetryEvent.CurrentRangeStart;
                    var endPos = accountingmaxpos;
                    
                    if (endPos > startPos)
                    {
                        telemetryEvent.Ranges.Add(new TelemetryRange
                        {
                            Start = startPos,
                            End = endPos
                        });
                    }
                    
                    _SendTelemetryData(telemetryEvent);
                }
                
                _telemetry_events.Remove(zoneId);
            }
        }

        /// <summary>
        /// Hands a one-item batch to the proxy; the callback only logs the outcome, and an
        /// exception thrown while starting the send is logged, not passed to the caller.
        /// </summary>
        private void _SendTelemetryData(Zalsabex.Zenvenex.TelemetryEvent telemetry_event)
        {
            try
            {
                _zenvenex_proxy.SendTelemetryData([telemetry_event], r =>
                {
                    if (r.IsSuccess)
                        Log.WriteDebug($"Successfully sent telemetry for track {telemetry_event.TrackId}");
                    else
                        Log.WriteWarning($"Failed to send telemetry for track {telemetry_event.TrackId}: {r.Status}");
                });
            }
            catch (Exception ex)
            {
                Log.WriteException($"Failed to send telemetry data", ex);
            }
        }

        /// <summary>
        /// Sends an event built by the caller. Success is reported as soon as the send is started,
        /// before the proxy's result is known; with no user id, NotLoggedIn is reported and nothing
        /// is sent.
        /// </summary>
        public void SendARCTelemetry(Zalsabex.Zenvenex.TelemetryEvent telemetryEvent, ResultCallback cb_result)
        {
            if (this._accountdata?.UserId == null)
            {
                cb_result(Base.Status.NotLoggedIn);
                return;
            }

            _SendTelemetryData(telemetryEvent);
            cb_result(Base.Status.Success);
        }

        public string GetUserId()
        {
            // Null when no account data is loaded or it has no user id.
            return _accountdata?.UserId;
        }

        /// <summary>
        /// Searches albums, songs and venues. Every path returns a result that carries the query;
        /// when not logged in or when the proxy search fails, all three lists are empty.
        /// </summary>
        public async Task<Api.ZenvenexSearchResult> Search(string query, CancellationToken cancellationToken)
        {
            if (!IsLoggedIn)
            {
                return new Api.ZenvenexSearchResult
                {
                    Query = query,
                    Albums = Api.EmptyDataList<Api.AlbumLite>.Instance,
                    Songs = Api.EmptyDataList<Api.ZenvenexSong>.Instance,
                    Venues = Api.EmptyDataList<Zalsabex.Broker.Api.ZenvenexVenue>.Instance
                };
            }

            var searchResult = await _zenvenex_proxy.Search(query, cancellationToken);

            if (searchResult.IsSuccess)
            {
                // Album hits are turned into ZenvenexAlbum Sooids and resolved to album lites in
                // one metadata batch.
                var showIds = searchResult.Value.Result.Albums
                    .Select(a => a.Id.ToString())
                    .Select(showId => new Sooid(SooidType.ZenvenexAlbum, showId))
                    .ToList();
                var albumLitesResult = await this._state.Metadata.GetAlbumLitesAsync(showIds, _state.Metadata.ZenvenexContext, _state.Music.Library.LibraryApi.ContentPreferencesString);

                // Null venue names and song titles become empty strings.
                var venues = searchResult.Value.Result.Venues
                    .Select(v => new Zalsabex.Broker.Api.ZenvenexVenue
                    {
                        Id = v.Id,
                        Name = v.Name ?? ""
                    })
                    .ToList();

                var songs = searchResult.Value.Result.Songs
                    .Select(s => new Api.ZenvenexSong
                    {
                        Title = s.Title ?? ""
                    })
                    .ToList();

                // A missing value becomes an empty list.
                var albumLites = albumLitesResult.Value?.ToList() ?? [];
                
                if (albumLitesResult.IsSuccess)
                {
                    return new Api.ZenvenexSearchResult
                    {
                        Query = query,
                        Albums = new Api.ImmutableDataList<Api.AlbumLite>(albumLites),
                        Songs = new Api.ImmutableDataList<Api.ZenvenexSong>(songs),
                        Venues = new Api.ImmutableDataList<Zalsabex.Broker.Api.ZenvenexVenue>(venues)
                    };
                }
                else
                {
                    Log.WriteWarning($"Failed to get album lites for search results: {albumLites}");
                    // When the album lookup fails, venues are still returned, but songs are left
                    // empty along with albums.
                    return new Api.ZenvenexSearchResult
                    {
                        Query = query,
                        Albums = Api.EmptyDataList<Api.AlbumLite>.Instance,
                        Songs = Api.EmptyDataList<Api.ZenvenexSong>.Instance,
                        Venues = new Api.ImmutableDataList<Zalsabex.Broker.Api.ZenvenexVenue>(venues)
                    };
                }
            }
            Log.WriteWarning($"Search failed: {searchResult.Status}");
            return new Api.ZenvenexSearchResult
            {
                Query = query,
                Albums = Api.EmptyDataList<Api.AlbumLite>.Instance,
                Songs = Api.EmptyDataList<Api.ZenvenexSong>.Instance,
                Venues = Api.EmptyDataList<Zalsabex.Broker.Api.ZenvenexVenue>.Instance
            };
        }
    }
}
