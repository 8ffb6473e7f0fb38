/*
 * Handlers for the mobile API. One streams a stored media file by location and key. One lists a
 * library folder's tracks with optional text filtering, sorting or shuffling. One starts a track
 * radio session and answers from inside its callbacks. Two switch remote access, each updating the
 * configuration setting and then adding or removing NAT and UPnP port mappings. Storage lookups go
 * through `_state.Storage`, started radio sessions are kept in `_radioSessions`, and port mappings
 * go through `_portMapper`.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading.Tasks;
using Base;
using static Base.EasyHttp;
using LevelDb;
using Microsoft.Extensions.Logging;
using Zalsabex.MultiNAT;
using Zalsabex.ServiceProxies;
using Zalsabex.ServiceProxies.MelveTro;
using Zalsabex.Tidal;
using Sentry;
using Sentry.Protocol;
using Eldelin.Broker.Api;
using Eldelin.Broker.Mobile;
using Eldelin.Broker.Music;
using Eldelin.Concurrency;
using static Eldelin.Extensions;
using Zalsabex.Http;
using Zalsabex.JSONExtensions;
using Eldelin.Metadata;
using Eldelin.Storage;
using static JsonCodeGen.JsonExtensions;
using ContentLocation = Eldelin.Broker.Api.ContentLocation;
using FolderItem = Eldelin.Broker.Api.FolderItem;
using MediaFile = Eldelin.Media.MediaFile;

namespace Eldelin.Broker.Mobile
{
    public partial class Module : SharedObject<Module,MobileThread>, Eldelin.Broker.Api.Mobile
    {
        /// <summary>
        /// Serves one file addressed as "{locationid}/{filekey}". Segments after the second are
        /// ignored, so "guid/42/x" still reads file key 42.
        /// </summary>
        private async Task API_object_files(string filestring, HttpTransaction tx)
        {
            /*
             * string file_key is "{locationid}/{filekey}"
             */
            var parts = filestring.Split('/');
            // A string without a slash yields one segment and is rejected before any parsing.
            if (parts.Length < 2) {
                tx.Response.Respond(HttpStatusCode.BadRequest);
                return;
            }
            Log.WriteInfo($"API_object_files locationId={parts[0]} fileKey={parts[1]}");
            // Guid.Parse throws FormatException and Convert.ToInt64 throws on non-numeric text;
            // neither is caught here.
            var locationId = Guid.Parse(parts[0]);
            var fileId = TinySooid.Get(Convert.ToInt64(parts[1]));
            // An unknown location id gives null, answered as not found.
            var target = _state.Storage.GetStorageBackendById(locationId);
            if (target is null) {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
            // Only one id is requested, but a successful result can still hold an empty list,
            // which the FirstOrDefault check below covers.
            var mediafile_result = await target.GetMediaFiles([fileId]);
            if (!mediafile_result.IsSuccess) {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
            var mediafile = mediafile_result.Value.FirstOrDefault();
            if (mediafile is null) {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
            // A path that can no longer be opened is answered as not found; the content type is
            // derived from the path.
            if (MediaFile.TryCreate(mediafile.UserVisiblePath, out MediaFile file) != Zalsabex.Media.Status.Success) {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
            // The content type is set before Respond so it goes out with the file body.
            tx.Response.Headers.ContentType = MimeTypes.GetMimeType(mediafile.UserVisiblePath);
            tx.Response.Respond(HttpStatusCode.OK, file);
            return;
        }
        /// <summary>
        /// Lists a folder's tracks. Defaults when the body omits them: limit 500, sortBy "name",
        /// order "asc", shuffle false, and no text filter.
        /// </summary>
        async Task API_library_folder(Base.JDictionary body, HttpTransaction tx, KeypairResponse kp)
        {
            var cx = GetContext(body);
            var settings = new BrowseSettings(body);
            var contentLocation = body.GetObject("contentLocation", MobileApiHelperExtensions.ContentLocationFromApi);
            var limit = body.GetOptInt("limit") ?? 500;
            var sortBy = body.GetOptString("sortBy")??"name";
            var order = body.GetOptString("order")??"asc";
            var shuffle = body.GetOptBool("shuffle") ?? false;
            var textFilter = body.GetOptString("textFilter");

            Log.WriteInfo($"GetFolder {contentLocation}");
            // The folder is resolved first; a failed lookup ends with 404 before any item query.
            var folderresult = await ((Eldelin.Broker.Api.Broker)cx.Api).Library.GetFolder(contentLocation.LocationId, contentLocation.RelativePath);
            Log.WriteInfo($"\tresult status={folderresult.Status} value={folderresult.Value}");
            if (!folderresult.IsSuccess) {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
            var folder = folderresult.Value;
            // Only the text filter narrows the query; the ordering is left at its defaults, and
            // sorting happens in memory below.
            var folderItemQueryCriteria = new FolderItemQueryCriteria() {
                Ordering = new FolderItemQueryOrdering()
                ,TextFilter = textFilter,
            };
            Log.WriteInfo($"FolderItemQuery {folder} {folderItemQueryCriteria}");
            // The item query runs under the calling profile's id.
            var curator = cx.Profile.ProfileId;
            var query = await ((Eldelin.Broker.Api.Broker)cx.Api).Library.FolderItemQuery(curator, folder, folderItemQueryCriteria);
            Log.WriteInfo($"\tresult status={query.Status} value={query.Value}");
            if (!query.IsSuccess) {
                tx.Response.Respond(HttpStatusCode.NotFound);
                return;
            }
            // The query result is disposed when this block ends, after the response has been
            // written.
            using (query.Value)
            {
                List<TrackLite> tracksToPlay=[];
                // Collects the query's tracks into the list, bounded by the limit.
                GetAllItems(query.Value, tracksToPlay, limit);
                // Shuffle takes precedence, so sortBy and order are ignored when it is true.
                if (shuffle) {
                    Base.Extensions.Shuffle(tracksToPlay);
                }
                else {
                    var comparer = FolderDetails.GetFolderItemComparerBySortBy(cx,settings,sortBy);
                    tracksToPlay.Sort(comparer);
                    // Only the exact string "desc" reverses the list; "DESC" or any other value
                    // keeps ascending order, since string == is case-sensitive.
                    if (order == "desc") {
                        tracksToPlay.Reverse();
                    }
                }

                // The reply carries only a "tracks" array, each item converted with the same
                // context and browse settings.
                var resp = new JDictionary() {
                    {"tracks",tracksToPlay.Select(x => MobileApiHelperExtensions.TrackLiteToApi(x,cx,settings)).AsJList()}
                };
                Log.WriteDebug($"[folder/tracks] shuffle={shuffle} sortby={sortBy} order={order} folder tracks count={tracksToPlay.Count} tracks=\n{tracksToPlay.Select(x => x.Title).Join("\n")}");
                tx.Response.RespondJson(HttpStatusCode.OK, kp, resp);
            }
        }
        /// <summary>
        /// Nothing is awaited here. The HTTP response is written later from the session callbacks,
        /// so the returned task may complete before the client is answered.
        /// </summary>
        async Task API_library_folder_track_radio(Zalsabex.Http.HttpTransaction tx, Zalsabex.ServiceProxies.MelveTro.KeypairResponse kp, Base.JDictionary body, Eldelin.Broker.Mobile.Context cx, BrowseSettings settings, Eldelin.Broker.Api.TrackLite trackToPlay)
        {
            cx.Playback.StartNewTrackRadioSession(trackToPlay.Id, RadioStyle.Default, result => {
                if (result.IsSuccess) {
                    var session = new MobileRadioSession(result.Value);
                    // Maps the session's SwimStatus to a client status; for example
                    // "offline_no_streaming" becomes "startedLibraryRadio", and any unlisted value
                    // becomes "failedUnknown".
                    var status = session.SwimSession.SwimStatus switch
                        {
                            "online"=>"startedZalsabexRadio",
                            "offline_no_streaming"=>"startedLibraryRadio",
                            "offline_library_swim"=>"startedLibraryRadioNoStreaming",
                            "offline_network_error"=> "startedLibraryRadioNetworkError",
                            "offline_seed_not_found"=> "startedLibraryRadioSeedNotFound",
                            _ => "failedUnknown"
                        };
                    var good = false;
                    if (good) {
                        tx.Response.RespondJson(HttpStatusCode.OK, kp,new JDictionary(){{"status",status}});
                        return;
                    }
                    else {
                        // Fetches one initial item, passing an empty id array.
                        session.SwimSession.GetNextItems(1, Array.Empty<long>(), swim_result => {
                            if (swim_result.Status == Base.Status.Success) {
                                var resp = new JDictionary() {
                                    {"sessionId", session.SessionId},
                                    {"status",status},
                                    {"items",swim_result.Value.Select(x => MobileApiHelperExtensions.RadioItemToApi(x,cx,settings)).AsJList()},
                                    {"supportsFeedback",session.SwimSession.SupportsFeedback}
                                };
                                // The session is registered only after its first item arrives,
                                // replacing any entry with the same id; a failed fetch leaves it
                                // unregistered and answers 500.
                                _radioSessions[session.SessionId] = session;
                                tx.Response.RespondJson(HttpStatusCode.OK, kp, resp);
                            }
                            else {
                                Log.WriteWarning("failed to get initial item: " + swim_result);
                                tx.Response.Respond(HttpStatusCode.InternalServerError);
                            }
                        });
                    }
                }
                else {
                    // Session creation failure is logged and answered with 500.
                    Log.WriteWarning("failed to create session: " + result);
                    tx.Response.Respond(HttpStatusCode.InternalServerError);
                }
            });
        }
        /// <summary>
        /// Updates the configuration, then starts removal of the NAT and UPnP mappings without
        /// awaiting it. The HTTP status reflects only the configuration result.
        /// </summary>
        private async Task API_network_disable_remote_access(Base.JDictionary body, HttpTransaction tx, KeypairResponse kp)
        {
            var cx = GetContext(body);
            var clientcx = GetClientContext(body);
            var result = await cx.Api.Configuration.SetRemoteAccess(clientcx.PrincipalSooid,ServerSetting.__PortMapping,"Mapped8202",null,null);
            // Skipped entirely when `_portMapper` is null; the task is discarded and its outcome
            // is only logged.
            _ = _portMapper?.DeletePortMappingAsync([0x1F7A,0x1F7B],MapType.Tcp, TimeSpan.FromSeconds(1),errs=>{
                Log.WriteDebug("Result of attempting to close multinat port mapping due to: disabling remote access: {0}, message: {1}",errs.Result.Success,$"{MultiNATManager.DescribeError(errs.Result.Error)}");
            });

            // The UPnP deletion runs on the thread pool; its continuation only logs the success
            // flag and message.
            Task.Run(async () => UPnPPortUtility.DeletePortMapping(8201,8202,null!,true)).ContinueWith(results=>{
                Log.WriteDebug("Result of attempting to delete upnp port mappings due to: disabling remote access: {0}, message: {1}",results.Result.Item1,results.Result.Item2.ToOneLine());
            });
            // Answers 200 when the configuration update succeeds and 400 otherwise.
            RespondResult(tx, result, ()=>tx.Response.Respond(HttpStatusCode.OK),()=>tx.Response.Respond(HttpStatusCode.BadRequest));
        }
        /// <summary>
        /// Returns its outcome as a tuple instead of writing a response. The passed-in
        /// new_externalip is replaced by the detected external address before use.
        /// </summary>
        async Task<(Status status,JDictionary data, JList problems)> API_network_enable_remote_access(Base.JDictionary body, HttpTransaction tx, KeypairResponse kp, string new_externalip)
        {
            var problems = new JList();
            JDictionary data = null!;
            var cx = GetContext(body);
            var clientcx = GetClientContext(body);
            var result = await cx.Api.Configuration.SetRemoteAccess(clientcx.PrincipalSooid,ServerSetting.__PortMapping,"Mapped8202",null,null);
            // Configuration failure returns Error with null data and an empty problem list, before
            // any network work.
            if (!result) {
                return (Base.Status.Error,
                    data, problems);
            }
            try {
                new_externalip = await RemoteAccessUtils.GetExternalIpAddress();
                // A loopback result is treated as failure: the throw jumps to the catch below.
                if (new_externalip == "::1") {
                    throw new Exception("externalip is ::1");
                }
                var ipv6 = try_ipv6();
                var ipv6_address = ipv6?.GetAddress(AddressType.PublicAddress)?.ToString();
                // Takes the first public IPv6 address that is not a Teredo address, or null when
                // none exists.
                var non_teredo_ipv6_address = (ipv6?.GetAddresses(AddressType.PublicAddress) ?? []).Where(x => x.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 && !x.Address.IsTeredo() ).Select(x => x.Address.ToString()).FirstOrDefault();
                Log.WriteInfo($"API_network_enable_remote_access {new_externalip} ipv6address={ipv6_address} non_teredo_ipv6_address={non_teredo_ipv6_address}");
                // Requests a one-hour TCP mapping without awaiting it; its result is only logged.
                _ = _portMapper!.PortMappingAsync([0x1F7A,0x1F7B],new_externalip, 0x1F7A,0x1F7B, MapType.Tcp, TimeSpan.FromHours(1),
                    (res)=> Log.WriteDebug("Result of attempting to set multinat port mapping due to: enable remote access: {0}, error: {1}",res.Result.Success,$"{MultiNATManager.DescribeError(res.Result.Error)}"));
                // Reports the detected addresses to Sentry at Info level.
                SentrySdk.CaptureMessage("nat ip addresses",x => {
                    x.SetExtra("externalipv4", new_externalip);
                    x.SetExtra("ipv6address", ipv6_address);
                    x.SetExtra("non_teredo_ipv6_address", non_teredo_ipv6_address);

                },SentryLevel.Info);

                // Data is filled before the UPnP and blacklist steps, so an exception in those
                // steps still returns the addresses.
                data = [
                    ("externalipv4", new_externalip),
                    ("ipv6address", ipv6_address),
                    ("non_teredo_ipv6_address", non_teredo_ipv6_address)
                ];
                // UPnP mapping is awaited; a failure adds a "upnp" problem entry but does not stop
                // the blacklist check.
                var upnp_result = await Task.Run(async () => await UPnPPortUtility.PortMappingAsync(8201,8202,new_externalip,true)).ContinueWith((res)=>{
                    Log.WriteDebug("Result of attempting to set upnp port mapping due to: enable remote access: {0}",$"{res.Result}");
                    return res.Result;
                });
                if (!upnp_result.Success) {
                    problems.Add(new JDictionary(){{"source","upnp"},{"failure","port mapping failed"}});
                }
                var tunecore_result = await Task.Run(async () => await TunecoreBlacklist.CheckIfUserIPv4IsBlacklisted()).ContinueWith((res)=>{
                    Log.WriteDebug("Result of attempting to check if ExternalIPv4 is blacklisted by Tunecore: {0}, blacklisted={1}",res.Result.Message,res.Result.IsBlacklisted);
                    return res.Result;
                });
                // A blacklisted external IPv4 adds a problem entry carrying the check's message.
                if (tunecore_result.IsBlacklisted) {
                    problems.Add(new JDictionary(){{"source","tunecore"},{"failure",tunecore_result.Message}});
                }
            } catch (Exception ex) {
                // Exceptions are logged and swallowed without adding a problem; if one occurs
                // before data is set, the result is Success with null data and no problems.
                Log.WriteError($"API_network_enable_remote_access failed {ex.Message}");
            }
            // Status depends only on the problem count: one UPnP failure gives Error, while zero
            // problems give Success.
            return (problems.Count > 0 ? Status.Error : Status.Success, data, problems);
        }

    }
}
