/*
 * Turns a list of API object ids into a multipart stream for the client. Each string id is
 * converted to an internal id, and its type decides whether it is treated as an album, track,
 * performer or work. For an id of one of those types that exists, the lite object is fetched and
 * sent as a JSON part. Any other outcome sends a part with an empty body under the same type and
 * id headers. The sink is closed once the loop ends, whether it finishes or throws.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile {
	public static class StreamingMetadata {
		static Logger Log = new Logger ("mobile/metadata", "roonmobiledebug");

		/// <summary>
		/// Headers for a part with no body: there is no Content-Type, only the fragment type and
		/// id, so the client can still match the part to its request.
		/// </summary>
		static Dictionary<string,string> EmptyHeaders (string type, string id)
		{
			return new Dictionary<string, string> {
				{ "X-Torvolix-Fragment-Type", type },
				{ "X-Torvolix-Fragment-Id", id },
			};
		}

		/// <summary>
		/// Headers for a part carrying a JSON body, used only when a lookup succeeded.
		/// </summary>
		static Dictionary<string,string> JsonHeaders (string type, string id)
		{
			return new Dictionary<string, string> {
				{ "Content-Type", "application/json" },
				{ "X-Torvolix-Fragment-Type", type },
				{ "X-Torvolix-Fragment-Id", id },
			};
		}

		/// <summary>
		/// Sends exactly one part per requested id, in request order. Unknown, missing or failed
		/// ids still get an empty-bodied part carrying the same type and id headers, so the client
		/// can match parts to the ids it asked for.
		/// </summary>
		public static async Task Render (IMultipartRelatedSink sink, State state, Context cx, IEnumerable<string> objectIds, BrowseSettings settings)
		{
			try {
				// Each lookup is awaited before the next id is taken, so at most one library
				// request from this method is in flight at a time.
				foreach (var strObjectId in objectIds) {
					// The converted id is used only for lookups; the headers echo the caller's
					// original string.
					var objectId = MobileApiHelperExtensions.TinySooidFromApi (strObjectId);
					if (Zalsabex.Broker.Api.Utils.IsAlbumId (TinySooid.GetType (objectId))) {
						// An id that does not exist skips the library call and goes straight to an
						// empty part, with no warning logged.
						if (TinySooid.Exists (objectId)) {
							var result = await state.ApiRoot.Library.GetAlbumLite (objectId);
							if (result.IsSuccess)
								sink.Send (JsonHeaders ("object.album", strObjectId), result.Value.AlbumLiteToApi (cx, settings).JsonEncode (), null);
							else {
								// NotFound is expected for deleted items and is not logged; other
								// failures are logged but still produce an empty part.
								if (result.Status != Status.NotFound)
									Log.WriteWarning ($"Skipping object id {strObjectId} because of status={result.Status}");
								sink.Send (EmptyHeaders ("object.album", strObjectId), new byte[0], null);
							}
						} else
							sink.Send (EmptyHeaders ("object.album", strObjectId), new byte[0], null);
					} else if (Zalsabex.Broker.Api.Utils.IsTrackId (TinySooid.GetType (objectId))) {
						if (TinySooid.Exists (objectId)) {
							// Tracks are fetched through a different library object than albums,
							// performers and works, which all use ApiRoot.Library.
							var result = await state.Music.Library.LibraryApi.GetLibraryOrCachedTrackLite (objectId);
							if (result.IsSuccess)
								sink.Send (JsonHeaders ("object.track", strObjectId), result.Value.TrackLiteToApi (cx, settings).JsonEncode (), null);
							else {
								if (result.Status != Status.NotFound)
									Log.WriteWarning ($"Skipping object id {strObjectId} because of status={result.Status}");
								sink.Send (EmptyHeaders ("object.track", strObjectId), new byte[0], null);
							}
						} else
							sink.Send (EmptyHeaders ("object.track", strObjectId), new byte[0], null);
					} else if (Zalsabex.Broker.Api.Utils.IsPerformerId (TinySooid.GetType (objectId))) {
						if (TinySooid.Exists (objectId)) {
							var result = await state.ApiRoot.Library.GetPerformerLite (objectId);
							if (result.IsSuccess)
								sink.Send (JsonHeaders ("object.artist", strObjectId), result.Value.PerformerLiteToApi (cx, settings).JsonEncode (), null);
							else {
								if (result.Status != Status.NotFound)
									Log.WriteWarning ($"Skipping object id {strObjectId} because of status={result.Status}");
								sink.Send (EmptyHeaders ("object.artist", strObjectId), new byte[0], null);
							}
						} else
							sink.Send (EmptyHeaders ("object.artist", strObjectId), new byte[0], null);
					} else if (Zalsabex.Broker.Api.Utils.IsWorkId (TinySooid.GetType (objectId))) {
						if (TinySooid.Exists (objectId)) {
							var result = await state.ApiRoot.Library.GetWorkLite (objectId);
							if (result.IsSuccess)
								sink.Send (JsonHeaders ("object.composition", strObjectId), result.Value.WorkLiteToApi (cx, settings).JsonEncode (), null);
							else {
								if (result.Status != Status.NotFound)
									Log.WriteWarning ($"Skipping object id {strObjectId} because of status={result.Status}");
								sink.Send (EmptyHeaders ("object.composition", strObjectId), new byte[0], null);
							}
						} else
							sink.Send (EmptyHeaders ("object.composition", strObjectId), new byte[0], null);
					} else {
						// Unlike a NotFound lookup, an id matching none of the four types is
						// always logged, and its part is sent under "object.unknown".
						Log.WriteWarning ($"Skipping object id {strObjectId} of unknown type");
						sink.Send (EmptyHeaders ("object.unknown", strObjectId), new byte[0], null);
					}
				}
			} finally {
				// The exception, if any, still reaches the caller after the close, and ids after
				// the failing one get no part.
				sink.Close ();
			}
		}

	}
}
