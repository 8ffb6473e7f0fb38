/*
 * Resolves shared artist and album links, searches internet radio, and loads performers and works
 * by turning metadata service responses into broker objects. The link resolvers parse the query
 * string into link data, call the metadata proxy with the streaming context's collections, and
 * fill a response whose ids and objects are each optional. GetPerformer and GetWork queue their
 * work with Post, start several proxy requests before awaiting any, and build the object in the
 * given or generic context. They hand the result or a failure back to the caller through the
 * client context's Post.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Base;
using MusicDb;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Zalsabex.Metadata;
using System;
using Base;
using Sqlite.KvMigration;
using DependencyMode = Zalsabex.ServiceProxies.MetadataService2.DependencyMode;
using TrackLite = Zalsabex.Broker.Api.TrackLite;

namespace Zalsabex.Broker.Metadata
{
	public partial class Module :
		SharedObject<Module, MediaThread>,
		Api.Metadata
	{
		/// <summary>
		/// Being async void, this returns nothing awaitable; the caller learns the outcome only
		/// through cb_result.
		/// </summary>
		async void ResolveSharedArtistLink(string query, Context metacx, Base.ResultCallback<ResolveSharedArtistLinkResponse> cb_result)
		{
			ResolveSharedArtistLinkResponse value;

			// The query string is turned into the link data the proxy expects before any request
			// is made.
			var data = Zalsabex.ServiceProxies.MetadataService2.ArtistLinkData.FromQueryString(query);

			var streamingctx = this.StreamingContext;
			// On failure, only the status is forwarded; ids and the artist are not read.
			var result = await _proxy.ResolveSharedArtistLink(data, default(DependencyMode), null, streamingctx.Collections);
			if (!result.IsSuccess)
			{
				cb_result(new Base.Result<ResolveSharedArtistLinkResponse> (result.Status));
				return;
			}

			value = new ResolveSharedArtistLinkResponse();

			// An id that fails to parse is left unset rather than treated as an error.
			Sooid artistid;
			if (Sooid.TryParse(result.Value.zalsabexArtistId, out artistid))
				value.ZalsabexArtistId = artistid;

			// The container's dependencies are inflated before its performer is created from them.
			// The artist may be absent.
			var artistContainer = result.Value.artist;
			if (artistContainer != null)
			{
				streamingctx.InflateDependencies(artistContainer.deps);
				value.Artist = streamingctx.GetOrCreatePerformerLite(artistContainer.performer);
			}

			cb_result(value);
		}
		/// <summary>
		/// This follows the same steps as the artist resolver, but the response carries a release
		/// id, an album id and two album containers.
		/// </summary>
		public async void ResolveSharedAlbumLink(string query, string contentPreferences, Base.ResultCallback<ResolveSharedAlbumLinkResponse> cb_result)
		{
			ResolveSharedAlbumLinkResponse value;

			var data = Zalsabex.ServiceProxies.MetadataService2.AlbumLinkData.FromQueryString(query);

			var streamingctx = this.StreamingContext;
			var result = await _proxy.ResolveSharedAlbumLink(data, default(DependencyMode), contentPreferences, null, streamingctx.Collections);
			if (!result.IsSuccess)
			{
				cb_result(new Base.Result<ResolveSharedAlbumLinkResponse>(result.Status));
				return;
			}

			value = new ResolveSharedAlbumLinkResponse();

			// As with the artist id, a release id that does not parse stays unset and is not an
			// error.
			Sooid relaseid;
			if (Sooid.TryParse(result.Value.zalsabexReleaseId, out relaseid))
				value.ZalsabexReleaseId = relaseid;

			Sooid albumid;
			if (Sooid.TryParse(result.Value.zalsabexAlbumId, out albumid))
				value.ZalsabexAlbumId = albumid;

			// The specific and fallback albums are handled independently, so both, either or
			// neither may be set in the response.
			var specificAlbumContainer = result.Value.specificAlbum;
			if (specificAlbumContainer != null)
			{
				streamingctx.InflateDependencies(specificAlbumContainer.deps);
				value.SpecificAlbum = streamingctx.GetOrCreateAlbumLite(specificAlbumContainer.album);
			}
			var fallbackAlbumContainer = result.Value.fallbackAlbum;
			if (fallbackAlbumContainer != null)
			{
				// Each container's dependencies are inflated before its own album is created, just
				// as for the specific album.
				streamingctx.InflateDependencies(fallbackAlbumContainer.deps);
				value.FallbackAlbum = streamingctx.GetOrCreateAlbumLite(fallbackAlbumContainer.album);
			}

			cb_result(value);
		}

		/// <summary>
		/// Unlike the callback-based methods, this returns its result; a failed search is wrapped
		/// so the proxy's status passes through.
		/// </summary>
		async Task<Result<IList<MetadataSearchResult<TrackLite>>>> SearchInternetRadio(string terms, int? count = null, Context metacx = null)
        {
			// Default page size is 50 when no count is given. When no context is given, the
			// generic context is used.
			metacx = metacx ?? this.GenericContext;
			var result = await _searchproxy.InternetRadioSearch(terms, count.GetValueOrDefault(50), metacx.Collections, CancellationToken.None);

			if (!result.IsSuccess)
				return new Result<IList<MetadataSearchResult<TrackLite>>>(result);

			// Scores are keyed by the compact TinySooid form of each track id; if the same id
			// appears twice, the later score overwrites the earlier one.
			var scorelookup = new Dictionary<long, double>();
			foreach (var track in result.Value.tracks)
			{
				scorelookup[TinySooid.Get(new Sooid(track.track.trackId))] = track.score;
			}

			// Dependencies are inflated before the track lites are created from the search
			// results.
			metacx.InflateDependencies(result.Value.deps);

			// Tracks keep the order the search returned, and each is paired with its score by
			// looking up its TrackId in the table above.
			return metacx.GetOrCreateTrackLites(result.Value.tracks.Select((Zalsabex.ServiceProxies.SearchService.TrackResult track) => track.track))
				.Select(track => new MetadataSearchResult<TrackLite>(track, scorelookup[track.TrackId]))
				.ToList();
		}

        #region GetPerformer
		public void GetPerformer(Sooid performerid, Zalsabex.Broker.Api.GetPerformerMode mode, Context metacx, Base.ResultCallback<Zalsabex.Broker.Api.Performer> cb_result)
        {
			// The request runs inside Post, and every outcome is sent back through clientcx.Post,
			// so cb_result runs on the client's context.
			Post(async delegate (ClientContext clientcx)
			{
				// This reassigns the captured parameter, so the rest of the delegate uses the
				// generic context when none was passed.
				metacx = metacx ?? this.GenericContext;

				// All requests are started before the first await, so they run concurrently, and
				// all are awaited before any result is checked.
				var task_performer = _proxy.GetPerformer(performerid.ToString(), metacx.Collections, default(DependencyMode));
				var task_relationships = _proxy.GetPerformerRelationships(performerid.ToString(), metacx.Collections, default(DependencyMode));
				var task_references = _proxy.GetPerformerReferences(performerid.ToString(), metacx.Collections, default(DependencyMode));
				_proxy.GetPerformerBiographies(performerid.ToString(), metacx.Collections, default(DependencyMode));

				var result_performer = await task_performer;
				var result_relationships = await task_relationships;
				var result_references = await task_references;

				// A performer is built only when all three requests succeed; otherwise the first
				// failure, checked in the order performer, relationships, references, is reported.
				if (result_performer.IsSuccess&& result_relationships.IsSuccess && result_references.IsSuccess)
				{
					var performer = metacx.CreatePerformer(result_performer.Value, result_relationships.Value, result_references.Value);

					// Only Full mode calls ActivateFull; any other mode returns the performer as
					// created.
					if (mode == Api.GetPerformerMode.Full)
						performer.ActivateFull();

					clientcx.Post(delegate
					{
						cb_result(performer);
					});
				}
				else if (!result_performer.IsSuccess)
				{
					clientcx.Post(delegate
					{
						cb_result(new Base.Result<Zalsabex.Broker.Api.Performer>(result_performer));
					});
				}
				else if (!result_relationships.IsSuccess)
				{
					clientcx.Post(delegate
					{
						cb_result(new Base.Result<Zalsabex.Broker.Api.Performer>(result_relationships));
					});
				}
				else if (!result_references.IsSuccess)
				{
					clientcx.Post(delegate
					{
						cb_result(new Base.Result<Zalsabex.Broker.Api.Performer>(result_references));
					});
				}
				else {
					clientcx.Post(delegate {cb_result((Base.Status)Base.Status.UnexpectedError);});
				}
			});
        }
        #endregion

        #region GetWork

        public void GetWork(Sooid workid, Zalsabex.Broker.Api.GetWorkMode mode, Context metacx, Base.ResultCallback<Api.Work> cb_result)
        {
			Post(async delegate (ClientContext clientcx)
			{
				metacx = metacx ?? this.GenericContext;

				// The work and its parts are requested concurrently; both must succeed, else the
				// work failure is reported ahead of the parts failure.
				var task_work = _proxy.GetWork(workid.ToString(), metacx.Collections, default(DependencyMode));
				var task_parts = _proxy.GetWorkParts(workid.ToString(), metacx.Collections, default(DependencyMode));

				var result_work = await task_work;
				var result_parts = await task_parts;

				if (result_work.IsSuccess && result_parts.IsSuccess)
				{
					var work = metacx.CreateWork(result_work.Value, result_parts.Value);

					// As with performers, only Full mode activates the whole work before it is
					// handed back.
					if (mode == Api.GetWorkMode.Full)
						work.ActivateFull();

					clientcx.Post(delegate
					{
						cb_result(work);
					});
				}
				else if (!result_work.IsSuccess)
				{
					clientcx.Post(delegate
					{
						cb_result(new Base.Result<Api.Work>(result_work));
					});
				}
				else if (!result_parts.IsSuccess)
				{
					clientcx.Post(delegate
					{
						cb_result(new Base.Result<Api.Work>(result_parts));
					});
				}
				else
				{
					clientcx.Post(delegate { cb_result((Base.Status)Base.Status.UnexpectedError); });
				}
			});
        }
        #endregion
    }
}
