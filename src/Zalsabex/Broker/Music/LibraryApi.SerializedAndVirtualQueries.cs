/*
 * Posts client requests for work, history and folder-item queries, their summary info, criteria
 * serialization and virtual query views to this object's thread, and answers each through the
 * caller's context. Every method that takes a callback first runs EnsureLoaded inside the posted
 * lambda. Only after that does it touch _library, so no query or serializer runs before that check
 * passes. Work, album, performer and track queries are looked up or created by a share key, while
 * history and folder-item queries are built new on each call and registered with a QueryManager.
 * The #define TRACE turns on calls to methods marked Conditional("TRACE") in this file only.
 */
#define TRACE
using System;
using System.Linq;

using Zalsabex.Concurrency;
using Zalsabex.Core;
using Zalsabex.Logging;
using Eldelin;

using Zalsabex.Metadata;
using Zalsabex;
using Base;
using PribeNia;

namespace Zalsabex.Broker.Music
{
	public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>,
		Zalsabex.Broker.Api.LocalLibrary, Zalsabex.Broker.Api.Library
	{
		#region Workset

		/// <summary>
		/// Builds a live work query for one profile and criteria, passed to _FinishQuery as a
		/// factory together with a share key from _WorkShareKey. VirtualWorkQuery computes its key
		/// with the same helper.
		/// </summary>
		public void WorkQuery(Sooid profileid, Zalsabex.Broker.Api.WorkQueryCriteria criteria, ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.WorkLite>> cb_result)
		{
			Post(clientcx => {
				// EnsureLoaded is handed the callback as well as the context, and a false result
				// ends the request here before _library is used.
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing work query");
				// The query is passed as a lambda rather than built here, and its key comes from
				// the same inputs, profile and criteria, that the query is built from.
				_FinishQuery<LibraryWork, Zalsabex.Broker.Api.WorkLite>(() => new LibraryWorkFocusQuery(_library, profileid, criteria), cb_result, clientcx, null,
					_WorkShareKey(profileid, criteria)
				);
			});
		}

		/// <summary>
		/// Builds the work summary straight away on the posted thread, with no load step before it.
		/// GetHistoryQueryInfo, by contrast, waits for plays to load first.
		/// </summary>
		public void GetWorkQueryInfo(Sooid profileid, Zalsabex.Broker.Api.WorkQueryCriteria criteria, ResultCallback<Zalsabex.Broker.Api.WorkQueryInfo> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				var info=new WorkQueryInfo(_library, profileid, criteria);
				
				// The result is captured in the closure and the callback is posted to the caller's
				// context, so cb_result does not run on this object's thread.
				clientcx.Post(new Action(() => cb_result(info)));
			});
		}

		/// <summary>
		/// Logs the row count of a freshly built query. Any exception thrown while reading
		/// query.Count is caught and logged as a warning, so a failing count never stops the caller
		/// from getting the query.
		/// </summary>
		void TraceQueryCount<PUBLICTYPE>(Zalsabex.Broker.Api.Query<PUBLICTYPE> query)
		{
			try
			{
				// The trace line uses the full type name from ToString, while the warning below
				// uses the short Name.
				Log.WriteTrace("[music/query] query returned {0} {1}(s)", query.Count, typeof(PUBLICTYPE).ToString());
			}
			catch (Exception ex)
			{
				Log.WriteWarning($"[music/query] could not count a fresh {typeof(PUBLICTYPE).Name} query: {ex}");
			}
		}

		/// <summary>
		/// Unlike the work query, this one is not shared: each call creates a new history query for
		/// the profile.
		/// </summary>
		public void HistoryQuery(Sooid profileid, Zalsabex.Broker.Api.HistoryQueryCriteria criteria, ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.HistoryPlay>> cb_result)
		{
			Post((clientcx) => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				// The async body runs inside AnswerExactlyOnce with a label naming the profile,
				// and the query it returns is the value handed on toward cb_result.
				AnswerExactlyOnce<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.HistoryPlay>>(clientcx, cb_result, $"[music/query] history query for {profileid}", async () => {
					Log.WriteTrace("[music/query] performing history query");
					var history=_library.GetHistory(profileid.ToProfileGuid());
					// Plays are loaded before the focus query is constructed, so the query is
					// built over the history's plays after loading has finished.
					await history.EnsurePlaysLoaded();
					var query=new Query<LibraryPlay,
					                    Zalsabex.Broker.Api.HistoryPlay,
					                    MediaThread>(new LibraryHistoryFocusQuery(_library, history, profileid, criteria), clientcx.OwnerToken);
					// The query is registered with the manager that belongs to this profile's
					// history, not with the library-wide manager used for folder items.
					history.QueryManager.Manage(query);
					this.TraceQueryCount(query);
					return query;
				});
			});
		}

		/// <summary>
		/// Creates a new folder-item query for one folder, registered with the library's
		/// QueryManager.
		/// </summary>
		public void FolderItemQuery(Sooid profileid, Zalsabex.Broker.Api.Folder folder, Zalsabex.Broker.Api.FolderItemQueryCriteria criteria,
		                            ResultCallback<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.FolderItem>> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				AnswerExactlyOnce<Zalsabex.Broker.Api.Query<Zalsabex.Broker.Api.FolderItem>>(clientcx, cb_result, $"[music/query] folder item query for {profileid}", async () => {
					Log.WriteTrace("[music/query] performing folder_item query");
					// The source and public item types are both FolderItem here, so items are not
					// converted to a separate lite type.
					var query=new Query<Zalsabex.Broker.Api.FolderItem,
					             Zalsabex.Broker.Api.FolderItem,
					             MediaThread>(new LibraryFolderItemFocusQuery(_library, folder as LibraryFolder, profileid, criteria), clientcx.OwnerToken);
					_library.QueryManager.Manage(query);
					TraceQueryCount(query);
					return query;
				});
			});
		}

		/// <summary>
		/// The info is built only after EnsurePlaysLoaded has finished, like the history query.
		/// </summary>
		public void GetHistoryQueryInfo(Sooid profileid, Zalsabex.Broker.Api.HistoryQueryCriteria criteria, ResultCallback<Zalsabex.Broker.Api.HistoryQueryInfo> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				// The info object is the return value of the async body, so it is only created
				// once the await on EnsurePlaysLoaded completes.
				AnswerExactlyOnce(clientcx, cb_result, $"[music/query] history record for {profileid}", async () => {
					var history=_library.GetHistory(profileid.ToProfileGuid());
					await history.EnsurePlaysLoaded();
					
					Zalsabex.Broker.Api.HistoryQueryInfo info=new HistoryQueryInfo(_library, profileid, criteria);
					
					return info;
				});
			});
		}

		/// <summary>
		/// Converts tag criteria to bytes on the posted thread after the load check, using _library
		/// as context, and posts the bytes back. The later Serialize and Deserialize methods for
		/// other criteria types follow the same pattern.
		/// </summary>
		public void SerializeTagQuery(Zalsabex.Broker.Api.TagQueryCriteria criteria, ResultCallback<byte[]> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				var bytes=TagQueryCriteriaSerializer.Serialize(_library, criteria);
				clientcx.Post(new Action(() => cb_result(bytes)));
			});
		}

		public void DeserializeTagQuery(byte[] bytes, ResultCallback<Zalsabex.Broker.Api.TagQueryCriteria> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				// Deserialization also gets _library, so criteria are rebuilt against the loaded
				// library rather than from the bytes alone.
				var criteria=TagQueryCriteriaSerializer.Deserialize(_library, bytes);
				clientcx.Post(new Action(() => cb_result(criteria)));
			});
		}

		public void SerializePlaylistItemQuery(Zalsabex.Broker.Api.PlaylistItemQueryCriteria criteria, ResultCallback<byte[]> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				var bytes=PlaylistItemQueryCriteriaSerializer.Serialize(_library, criteria);
				clientcx.Post(new Action(() => cb_result(bytes)));
			});
		}

		public void DeserializePlaylistItemQuery(byte[] bytes, ResultCallback<Zalsabex.Broker.Api.PlaylistItemQueryCriteria> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				var criteria=PlaylistItemQueryCriteriaSerializer.Deserialize(_library, bytes);
				clientcx.Post(new Action(() => cb_result(criteria)));
			});
		}

		public void SerializeTagItemQuery(Zalsabex.Broker.Api.TagItemQueryCriteria criteria, ResultCallback<byte[]> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				var bytes=TagItemQueryCriteriaSerializer.Serialize(_library, criteria);
				clientcx.Post(new Action(() => cb_result(bytes)));
			});
		}

		public void DeserializeTagItemQuery(byte[] bytes, ResultCallback<Zalsabex.Broker.Api.TagItemQueryCriteria> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				var criteria=TagItemQueryCriteriaSerializer.Deserialize(_library, bytes);
				clientcx.Post(new Action(() => cb_result(criteria)));
			});
		}

		/// <summary>
		/// The album criteria serializer is separate from the _AlbumShareKey used by
		/// VirtualAlbumQuery, so bytes and share keys are produced by different code.
		/// </summary>
		public void SerializeAlbumQuery(Zalsabex.Broker.Api.AlbumQueryCriteria criteria, ResultCallback<byte[]> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				var bytes=AlbumQueryCriteriaSerializer.Serialize(_library, criteria);
				clientcx.Post(new Action(() => cb_result(bytes)));
			});
		}

		public void DeserializeAlbumQuery(byte[] bytes, ResultCallback<Zalsabex.Broker.Api.AlbumQueryCriteria> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				var criteria=AlbumQueryCriteriaSerializer.Deserialize(_library, bytes);
				clientcx.Post(new Action(() => cb_result(criteria)));
			});
		}

		public void SerializeTrackQuery(Zalsabex.Broker.Api.TrackQueryCriteria criteria, ResultCallback<byte[]> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				var bytes=TrackQueryCriteriaSerializer.Serialize(_library, criteria);
				clientcx.Post(new Action(() => cb_result(bytes)));
			});
		}

		public void DeserializeTrackQuery(byte[] bytes, ResultCallback<Zalsabex.Broker.Api.TrackQueryCriteria> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				var criteria=TrackQueryCriteriaSerializer.Deserialize(_library, bytes);
				clientcx.Post(new Action(() => cb_result(criteria)));
			});
		}

		public void SerializeFolderItemQuery(Zalsabex.Broker.Api.FolderItemQueryCriteria criteria, ResultCallback<byte[]> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				var bytes=FolderItemQueryCriteriaSerializer.Serialize(_library, criteria);
				clientcx.Post(new Action(() => cb_result(bytes)));
			});
		}

		public void DeserializeFolderItemQuery(byte[] bytes, ResultCallback<Zalsabex.Broker.Api.FolderItemQueryCriteria> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				var criteria=FolderItemQueryCriteriaSerializer.Deserialize(_library, bytes);
				clientcx.Post(new Action(() => cb_result(criteria)));
			});
		}

		public void SerializePerformerQuery(Zalsabex.Broker.Api.PerformerQueryCriteria criteria, ResultCallback<byte[]> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				var bytes=PerformerQueryCriteriaSerializer.Serialize(_library, criteria);
				clientcx.Post(new Action(() => cb_result(bytes)));
			});
		}

		public void DeserializePerformerQuery(byte[] bytes, ResultCallback<Zalsabex.Broker.Api.PerformerQueryCriteria> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				var criteria=PerformerQueryCriteriaSerializer.Deserialize(_library, bytes);
				clientcx.Post(new Action(() => cb_result(criteria)));
			});
		}

		/// <summary>
		/// These WorkQueryCriteria bytes come from WorkQueryCriteriaSerializer, which is separate
		/// from _WorkShareKey, the key used to share work queries.
		/// </summary>
		public void SerializeWorkQuery(Zalsabex.Broker.Api.WorkQueryCriteria criteria, ResultCallback<byte[]> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				var bytes=WorkQueryCriteriaSerializer.Serialize(_library, criteria);
				clientcx.Post(new Action(() => cb_result(bytes)));
			});
		}

		public void DeserializeWorkQuery(byte[] bytes, ResultCallback<Zalsabex.Broker.Api.WorkQueryCriteria> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				var criteria=WorkQueryCriteriaSerializer.Deserialize(_library, bytes);
				clientcx.Post(new Action(() => cb_result(criteria)));
			});
		}

		public void SerializeHistoryQuery(Zalsabex.Broker.Api.HistoryQueryCriteria criteria, ResultCallback<byte[]> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				var bytes=HistoryQueryCriteriaSerializer.Serialize(_library, criteria);
				clientcx.Post(new Action(() => cb_result(bytes)));
			});
		}

		/// <summary>
		/// History criteria are rebuilt here without loading plays. Only the query and info methods
		/// wait on EnsurePlaysLoaded.
		/// </summary>
		public void DeserializeHistoryQuery(byte[] bytes, ResultCallback<Zalsabex.Broker.Api.HistoryQueryCriteria> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;
				var criteria=HistoryQueryCriteriaSerializer.Deserialize(_library, bytes);
				clientcx.Post(new Action(() => cb_result(criteria)));
			});
		}

		/// <summary>
		/// Wraps a work query in a VirtualWorkLiteQuery using the caller's parameters. The inner
		/// query comes from _SharedOrNew under the same key WorkQuery uses, and the constructor
		/// runs only through the factory lambda.
		/// </summary>
		public void VirtualWorkQuery(Sooid profileid, Zalsabex.Broker.Api.WorkQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams,
		                             ResultCallback<Zalsabex.Broker.Api.VirtualWorkLiteQuery> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing work query");

				var shared_query=_SharedOrNew(_WorkShareKey(profileid, criteria), clientcx.OwnerToken, ()
					=> new Query<LibraryWork, Zalsabex.Broker.Api.WorkLite, MediaThread>(new LibraryWorkFocusQuery(_library, profileid, criteria), clientcx.OwnerToken));

				// Unlike the album and performer views, the work view is built without _library.
				var virtquery=new VirtualWorkLiteQuery(profileid, criteria, shared_query, queryparams);

				clientcx.Post(new Action(() => cb_result(virtquery)));
			});
		}

		public void VirtualAlbumQuery(Sooid profileid, Zalsabex.Broker.Api.AlbumQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams,
		                              ResultCallback<Zalsabex.Broker.Api.VirtualAlbumLiteQuery> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing album query");

				// The album key is given the literal "album" alongside profile and criteria.
				var shared_query=_SharedOrNew(_AlbumShareKey("album", profileid, criteria), clientcx.OwnerToken, ()
					=> new Query<LibraryAlbum, Zalsabex.Broker.Api.AlbumLite, MediaThread>(new LibraryAlbumFocusQuery(_library, profileid, criteria), clientcx.OwnerToken));

				// The album view receives _library in addition to the shared query and parameters.
				var virtquery=new VirtualAlbumLiteQuery(profileid, criteria, shared_query, queryparams, _library);

				clientcx.Post(new Action(() => cb_result(virtquery)));
			});
		}

		public void VirtualPerformerQuery(Sooid profileid, Zalsabex.Broker.Api.PerformerQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams,
		                                  ResultCallback<Zalsabex.Broker.Api.VirtualPerformerLiteQuery> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing performer query");

				var shared_query=_SharedOrNew(_PerformerShareKey(profileid, criteria), clientcx.OwnerToken, ()
					=> new Query<LibraryPerformer, Zalsabex.Broker.Api.PerformerLite, MediaThread>(new LibraryPerformerFocusQuery(_library, profileid, criteria), clientcx.OwnerToken));

				// As with albums, the performer view is given _library, while the work and track
				// views are not.
				var virtquery=new VirtualPerformerLiteQuery(profileid, criteria, shared_query, queryparams, _library);

				clientcx.Post(new Action(() => cb_result(virtquery)));
			});
		}

		public void VirtualTrackQuery(Sooid profileid, Zalsabex.Broker.Api.TrackQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams,
		                              ResultCallback<Zalsabex.Broker.Api.VirtualTrackLiteQuery> cb_result)
		{
			Post(clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing track query");

				// The key for the track query comes from _TrackShareKey, with the lambda passed
				// along as the factory.
				var shared_query=_SharedOrNew(_TrackShareKey(profileid, criteria), clientcx.OwnerToken, ()
					=> new Query<LibraryTrack, Zalsabex.Broker.Api.TrackLite, MediaThread>(new LibraryTrackFocusQuery(_library, profileid, criteria), clientcx.OwnerToken));

				var virtquery=new VirtualTrackLiteQuery(profileid, criteria, shared_query, queryparams);

				clientcx.Post(new Action(() => cb_result(virtquery)));
			});
		}

		/// <summary>
		/// Always true, matching VirtualHistoryQuery below, which does build a virtual history
		/// view.
		/// </summary>
		public bool SupportsVirtualHistoryQuery
		{ get { return true; } }

		public void VirtualHistoryQuery(Sooid profileid, Zalsabex.Broker.Api.HistoryQueryCriteria criteria, Zalsabex.Broker.Api.VirtualQueryParameters queryparams,
		                                ResultCallback<Zalsabex.Broker.Api.VirtualHistoryPlayQuery> cb_result)
		{
			Post((clientcx) => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				// This follows HistoryQuery step for step: load plays, build a new query, and
				// register it with the history's manager. The only difference is that the result
				// is wrapped in a VirtualHistoryPlayQuery before it is returned.
				AnswerExactlyOnce<Zalsabex.Broker.Api.VirtualHistoryPlayQuery>(clientcx, cb_result, $"[music/query] virtual history query for {profileid}", async () => {
					Log.WriteTrace("[music/query] performing history query");
					var history=_library.GetHistory(profileid.ToProfileGuid());
					await history.EnsurePlaysLoaded();
					var query=new Query<LibraryPlay,
					             Zalsabex.Broker.Api.HistoryPlay,
					             MediaThread>(new LibraryHistoryFocusQuery(_library, history, profileid, criteria), clientcx.OwnerToken);
					history.QueryManager.Manage(query);
					// The virtual view is built before the count is traced, so a failure in
					// counting cannot prevent the view from existing.
					var virtquery=new VirtualHistoryPlayQuery(profileid, query, queryparams);
					this.TraceQueryCount(query);
					return virtquery;
				});
			});
		}

		/// <summary>
		/// Builds a new folder-item query and wraps it in a VirtualFolderItemQuery. Unlike
		/// FolderItemQuery, it answers through clientcx.Post directly rather than through
		/// AnswerExactlyOnce.
		/// </summary>
		public void VirtualFolderItemQuery(Sooid profileid, Zalsabex.Broker.Api.Folder folder, Zalsabex.Broker.Api.FolderItemQueryCriteria criteria,
		                                   Zalsabex.Broker.Api.VirtualQueryParameters queryparams, ResultCallback<Zalsabex.Broker.Api.VirtualFolderItemQuery> cb_result)
		{
			Post(async clientcx => {
				if (!EnsureLoaded(clientcx, cb_result))
					return;

				Log.WriteTrace("[music/query] performing folder_item query");
				var query=new Query<Zalsabex.Broker.Api.FolderItem,
				             Zalsabex.Broker.Api.FolderItem,
				             MediaThread>(new LibraryFolderItemFocusQuery(_library, folder as LibraryFolder, profileid, criteria), clientcx.OwnerToken);
				// Registration with the library's manager happens before the view is created, in
				// the same order as FolderItemQuery.
				_library.QueryManager.Manage(query);

				var virtquery=new VirtualFolderItemQuery(_library, profileid, criteria, query, queryparams);

				// The count is written through TraceQueryCount, so a throw from query.Count is
				// logged there and does not stop the answer.
				TraceQueryCount(query);
				// The virtual view is posted to the caller's context after tracing, in the same
				// way the non-async methods answer.
				clientcx.Post(new Action(() => cb_result(virtquery)));
			});
		}

		#endregion
	}
}
