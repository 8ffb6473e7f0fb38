/*
 * Serves discovery content (a suggested mix and editorial playlists) and per-track playback
 * details, delivering every outcome, success or failure, by posting the callback to the caller's
 * ClientContext rather than invoking it directly. GetSuggestedMix sends mix ids of type 165 to the
 * Tidal service object and all others to the discovery proxy along with the library's
 * recommendation collections. ReportingContent resolves a track reference and picks a licensing
 * provider variant from the signed-in list. NowPlayingResponseExtraData decodes a track and
 * gathers gain, peak, noise and signal-path data according to its content source, possibly
 * awaiting a Tidal lookup or a transcode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Mobile;
using Zalsabex.Broker.Transport;
using Zalsabex.Concurrency;
using Log = Base.Log;
using DiscoveryProxy = Zalsabex.ServiceProxies.DiscoverService.Proxy;
using TidalTrack = Zalsabex.Tidal.Track;

namespace Zalsabex.Broker.Music
{
	using Quality = Eldelin.Broker.Mobile.Quality;
	public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Api.Library
	{
		/// <summary>
		/// Fire-and-forget: the caller learns the outcome only through cb_result, posted on
		/// clientcx.
		/// </summary>
		async void GetSuggestedMix(Sooid mixid, IList<string> languagePreferences, ResultCallback<Zalsabex.Broker.Api.Mix> cb_result, Zalsabex.Concurrency.ClientContext clientcx)
		{
			// With discovery features off, the method answers NotFound without any network call.
			if (!_library.State.Config.DiscoveryFeaturesSupported)
			{
				clientcx.Post(()=> 
				{
					cb_result(Status.NotFound);
				});
				return;
			}
			var media = _library.State.Metadata.RecommendationContext.Collections;
			// No recommendation collections means there is nothing to mix from, so this also
			// reports NotFound.
			if (media.Count == 0)
			{
				clientcx.Post(()=> 
				{
					cb_result(Status.NotFound);
				});
				return;
			}
			if (mixid.Type == 165)
			{
				// GetMix is callback based, so the Mix is built on whichever thread runs the
				// callback and only the delivery is posted to the client context.
				_library.State.Tidal.GetMix(mixid, result =>
				{
					if (result.IsSuccess)
					{
						Mix mix = new Mix(_library, result.Value);
						clientcx.Post(()=> 
						{
							cb_result(new Result<Zalsabex.Broker.Api.Mix>(mix));
						});
					}
					else
					{
						clientcx.Post(()=> 
						{
							// The failed result is wrapped so the caller keeps its status.
							cb_result(new Result<Zalsabex.Broker.Api.Mix>(result));
						});
					}
				});
				return;
			}
			// The discovery request carries the mix id's string data, the collections, the content
			// preference string and the language preferences.
			var result2 = await new DiscoveryProxy().Mix(mixid.StringData, media, ContentPreferencesString, languagePreferences);
			if (result2.IsSuccess)
			{
				// Returned tracks are resolved to TrackLites through the recommendation context
				// and then mapped to library objects, so the Mix holds both the service value and
				// the local list.
				var list = _library.MapToLibrary(_library.State.Metadata.GetTrackLites(_library.State.Metadata.RecommendationContext, result2.Value));
				var mix = new Mix(_library, result2.Value, list);
				clientcx.Post(()=> 
				{
					cb_result(new Result<Zalsabex.Broker.Api.Mix>(mix));
				});
			}
			else
			{
				clientcx.Post(()=> 
				{
					cb_result(new Result<Zalsabex.Broker.Api.Mix>(result2));
				});
			}
		}

		async void GetZalsabexEditorialPlaylists(ResultCallback<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist>> cb_result, Zalsabex.Concurrency.ClientContext clientcx, Sooid profileid)
		{
			if (!_library.State.Config.DiscoveryFeaturesSupported)
			{
				clientcx.Post(()=> 
				{
					cb_result(Status.NotFound);
				});
				return;
			}
			var media = _library.State.Metadata.RecommendationContext.Collections;
			// Unlike the unsupported case above, empty collections yield an empty list rather than
			// NotFound.
			if (media.Count == 0)
			{
				clientcx.Post(()=> 
				{
					cb_result(EmptyDataList<Zalsabex.Broker.Api.Playlist>.Instance);
				});
				return;
			}
			// The profile is identified to the service by the string form of its GUID.
			var result = await new DiscoveryProxy().ZalsabexEditorialPlaylists(profileid.GuidData.ToString(), media, ContentPreferencesString);
			if (result.IsSuccess)
			{
				// Each returned playlist is wrapped as a ZalsabexEditorialPlaylist, and ToDataList
				// materializes the list before posting, so the Select does not run again on the
				// client thread.
				var ret = result.Value.playlists.Select(x => (Zalsabex.Broker.Api.Playlist)new ZalsabexEditorialPlaylist(this._library, x, null)).ToDataList();
				clientcx.Post(()=> 
				{
					cb_result(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist>>(ret));
				});
			}
			else
			{
				clientcx.Post(()=> 
				{
					cb_result(new Result<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Playlist>>(result));
				});
			}
		}

		/// <summary>
		/// Each path through this method calls report once, with either None and null or a provider
		/// and the picked rump id.
		/// </summary>
		public void ReportingContent(string what, ZalsabexApi.TrackRef roontrackref, IReadOnlyList<string> signedin, Action<DropsLicensingProvider, string> report)
		{
		    // Tracks without an id or not visible in the UI are never reported.
		    if (roontrackref == null || roontrackref.roontrackid == null || !roontrackref.visibleInUi)
		    {
		        report(DropsLicensingProvider.None, null);
		        return;
		    }
		    // Kept so log lines can name the track after decoding.
		    var roontrackid = roontrackref.roontrackid;
		    roontrackref.DecodeBasicUnchecked(res =>
		    {
		        if (!res.IsSuccess || res.Value == null)
		        {
		            Log.WriteWarning("[Drops][licensing] {0} not reported: could not resolve track '{1}' (status={2}, collections={3})", what, roontrackid, res.Status, string.Join(",", signedin));
		            report(DropsLicensingProvider.None, null);
		            return;
		        }
		        var libtrack = res.Value as LibraryTrack;
		        // For library tracks the service track id is preferred over the local TrackId when
		        // present, and other tracks use their own TrackId.
		        Sooid sooid = TinySooid.Get((libtrack == null ? res.Value.TrackId : (long)(libtrack.ServiceTrackId ?? libtrack.TrackId)));
		        // String data is passed only for string-typed ids; when no variant matches the
		        // signed-in list, the track is logged at info level and reported as None.
		        if (!DropsLicensingRoute.TryPickVariant(sooid.Type, sooid.IsString ? sooid.StringData : null, signedin, out var streamerid, out var rumpid))
		        {
		            Log.WriteInfo("[Drops][licensing] {0} not reported: '{1}' resolved to {2} (type {3}), which is none of {4}", what, roontrackid, sooid, sooid.Type, string.Join(",", signedin));
		            report(DropsLicensingProvider.None, null);
		            return;
		        }

		        report(DropsLicensingRoute.ProviderForTrackType(sooid.Type), rumpid);
		    });
		}

		internal void NowPlayingResponseExtraData(ZalsabexApi.TrackRef roontrackref, TranscodeManager transcodeManager, Quality quality, ResultCallback<JDictionary> cb_result, Zalsabex.Concurrency.ClientContext clientcx)
		{
			// The callback is async so the streaming and transcode branches can await before
			// posting.
			roontrackref.DecodeBasicUnchecked(async res =>
			{
				if (res.IsSuccess == false)
				{
					clientcx.Post(()=> 
					{
						cb_result(Status.NotFound);
					});
					return;
				}
				string jplaybacktrackid = null;
				var track = res.Value;
				double? trackgaindb = null;
				double? trackpeakdb = null;
				double? albumgaindb = null;
				double? albumpeakdb = null;
				int? noisestartms = null;
				int? noiseendms = null;
				int? lossybitrate = null;
				string hlsplaylist = null;
				JList sourcesignalpath = null;
				// Streaming tracks take gain and peak from the Tidal track, and the callback-based
				// GetTrack is bridged to await through a TaskCompletionSource.
				if (track.ContentSource == MediaSource.Streaming)
				{
					LibraryTrack lt = track as LibraryTrack;
					var airplaytrackid = TinySooid.Get((lt == null ? track.TrackId : (long)lt.ServiceTrackId));
					var tcs = new TaskCompletionSource<Result<TidalTrack>>();
					_state.Tidal.Proxy.GetTrack(airplaytrackid.StringData, trackresult =>
					{
						tcs.SetResult(trackresult);
					});
					var res2 = await tcs.Task;
					if (res2.IsSuccess)
					{
						// The service's replay gain is shifted down by 5 dB, so a reported 2.0
						// becomes -3.0.
						if(res2.Value.ReplayGain!=null)trackgaindb = res2.Value.ReplayGain.Value - 5;
					}
					if (res2.IsSuccess)
					{
						if (res2.Value.Peak != null) trackpeakdb = res2.Value.Peak;
					}
					jplaybacktrackid = airplaytrackid.ToString();
				}
				else if (track.ContentSource == MediaSource.MetadataService)
				{
					LibraryTrack lt = track as LibraryTrack;
					var airplaytrackid = TinySooid.Get((lt == null ? track.TrackId : (long)lt.ServiceTrackId));
					// Only cached metadata is consulted; if the track is not cached, all gain and
					// peak values stay null.
					TrackLite trackl = _state.Metadata.GetCachedTrackLite(TinySooid.Get(airplaytrackid), out var trackcompatibility);
					if (trackl != null)
					{
						if (trackcompatibility.trackGain != null) trackgaindb = trackcompatibility.trackGain;
						// Peaks arrive as linear values and are converted to dB, while gains are
						// used as given.
						if (trackcompatibility.trackPeak != null) trackpeakdb = TransportUtil.LinearGainToDbGain(trackcompatibility.trackPeak.Value);
						//Album replaygain
						if (_state.Metadata.GetCachedAlbumLite(trackl.Album.AlbumId, out var albumcompatibility) is not null)
						{
							if (albumcompatibility.albumGain != null) albumgaindb = albumcompatibility.albumGain;
							if (albumcompatibility.albumPeak != null) albumpeakdb = TransportUtil.LinearGainToDbGain(albumcompatibility.albumPeak.Value);
						}
					}
					jplaybacktrackid = airplaytrackid.ToString();
				}
				else if (track.ContentSource == MediaSource.Library)
				{
					// Library tracks carry their own noise bounds, gains, peaks and bitrate, so no
					// lookup is needed.
					LibraryTrack libtrack = track as LibraryTrack;
					//The noise section is in ms
					noisestartms = libtrack.NoiseStartMs;
					noiseendms = libtrack.NoiseEndMs;
					//The replaygain is in db
					trackpeakdb = libtrack.TrackPeak;
					trackgaindb = libtrack.TrackGain;
					albumpeakdb = libtrack.AlbumPeak;
					albumgaindb = libtrack.AlbumGain;
					lossybitrate = libtrack.LossyBitRate;
					// The playback id uses the API form of the id rather than ToString as the
					// other branches do.
					jplaybacktrackid = MobileApiHelperExtensions.TinySooidToApi(libtrack.TrackId);
					//Signalpath
					var maintrackitem = new JDictionary();
					maintrackitem["type"] = "source";
					maintrackitem["format"] = libtrack.FileFormat!=null?libtrack.FileFormat.ToString():"Unknown";
					maintrackitem["content_source"] = libtrack.ContentSource.ToString();
					maintrackitem["quality"] = libtrack.IsLossless ? "lossless" : "low";
					maintrackitem["bitrate"] = libtrack.LossyBitRate;
					maintrackitem["sample_rate"] = libtrack.SampleRate;
					maintrackitem["bits_per_sample"] = libtrack.BitsPerSample;
					maintrackitem["channels"] = libtrack.Channels;
					maintrackitem["mqa_original_sample_rate"] = libtrack.MQASampleRate;
					// IsDts is nullable, and comparing it with true maps null to false.
					maintrackitem["is_dts"] = libtrack.IsDts == true;
					JDictionary sourceitem = maintrackitem;
					// Transcoding happens only when a manager is supplied and NeedsTranscode says
					// so; the transcode then supplies both the HLS URL and the signal path, with
					// sourceitem passed in for its first stage.
					if (transcodeManager != null && NeedsTranscode(libtrack, quality))
					{
						var file_backend = _state.Storage.GetStorageBackendById(libtrack.StorageBackendId);
						// Without a storage backend no local path can be found, so the whole
						// request fails with NotFound.
						if (file_backend == null)
						{
							clientcx.Post(()=> cb_result(Status.NotFound));
							return;
						}
						var localfilepath = file_backend.GetLocalPathSync(TinySooid.Get(libtrack.FileKey));
						var tc_op = await transcodeManager.GetOrCreateTranscode(libtrack.TrackId, quality, localfilepath, sourceitem);
						hlsplaylist = tc_op.HlsPlaylist;
						sourcesignalpath = tc_op.SignalPath;
					}
					else
					{
						// Without a transcode, the signal path is just the source stage and
						// hlsPlaylist stays null.
						sourcesignalpath = new JList { sourceitem };
					}
				}
				else
				{
					// Content sources other than these three are answered with NotFound.
					clientcx.Post(()=> 
					{
						cb_result(Status.NotFound);
					});
					return;
				}
				clientcx.Post(()=> 
				{
					// Fields a branch did not set go out as null; for example, a streaming track
					// sets only playbackTrackId, trackGainDb and trackPeakDb.
					cb_result(new JDictionary
					{
						{ "playbackTrackId", jplaybacktrackid},
						{ "noiseStartMs", noisestartms },
						{ "noiseEndMs", noiseendms },
						{ "trackGainDb", trackgaindb }, //Track gain in dB or null
						{ "trackPeakDb", trackpeakdb }, //Track peak in dB or null
						{ "albumGainDb", albumgaindb }, //Album gain in dB or null
						{ "albumPeakDb", albumpeakdb }, //Album peak in dB or null
						{ "hlsPlaylist", hlsplaylist }, //HLS master playlist URL if using HLS transcode
						{ "sourceSignalPath", sourcesignalpath }, //Source track signal path
						{ "lossyBitrate", lossybitrate }
					});
				});
			});
		}
	}
}
