/*
 * Serves the library's lookups (settings, albums, tags, genres, works, performers) and the Drops
 * features to clients. The Drops features are popular drops with a discovery feed, track
 * resolution, a play-count creation gate and per-profile hiding of the discovery strip. Most
 * public entry points post their work onto the object's own queue and check through an
 * EnsureLoaded overload that a library is present. That work then reads _library or _state and
 * posts the answer back to the caller's ClientContext. Failures come back through the callback as
 * a status such as NotAvailable, InvalidArgument or NotFound. The play counter and the
 * hidden-strip flags are rows in the library's profile database, and changing them republishes the
 * creation offer or notifies strip listeners.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zalsabex.Broker.Music
{
	public partial class LibraryApi : SharedObject<LibraryApi, MediaThread>, LocalLibrary, Broker.Api.Library
	{
		#region Broker.Api.Library Interface

		Int32 Broker.Api.Library.PerformersWithBiography
		{
			// Always 0, whatever the library's state.
			get { return 0; }
		}

		Int32 Broker.Api.Library.TracksIdentified
		{
			// Each counter reads one fixed slot of _stats through Read, which passes the shared
			// state in as self; the index is the only link between a property and its slot.
			get { return Read<Int32>( self => self._stats[16] ); }
		}

		Int32 Broker.Api.Library.TracksFailedToIdentify
		{
			get { return Read<Int32>( self => self._stats[17] ); }
		}

		Int32 Broker.Api.Library.TracksAwaitingIdentification
		{
			get { return Read<Int32>( self => self._stats[18] ); }
		}

		Int32 Broker.Api.Library.TracksAnalyzed
		{
			get { return Read<Int32>( self => self._stats[26] ); }
		}

		Int32 Broker.Api.Library.TracksAwaitingAnalysis
		{
			get { return Read<Int32>( self => self._stats[27] ); }
		}

		Int32 Broker.Api.Library.TracksInDatabase
		{
			get { return Read<Int32>( self => self._stats[28] ); }
		}

		public event Action<Broker.Api.Library> Changed
		{
			// Handlers are stored under the ChangedEvent key through the base class, and OnChanged
			// fires them.
			add    { AddHandler( ChangedEvent, value ); }
			remove { RemoveHandler( ChangedEvent, value ); }
		}

		internal void OnChanged()
		{
			// Each handler receives this object as the Library that changed.
			FireEvent( ChangedEvent, ( Action<Broker.Api.Library> h ) => h( this ) );
		}

		// Called after a streaming login change (in or out): republishes the Library to every client.
		internal void NotifyStreamingLoginChanged()
		{
			Post( () =>
			{
				// The barrier comes before the event inside the posted work, the same order
				// SetDropsForceForYou uses after changing its state.
				WriteBarrier();
				OnChanged();
			});
		}

		public event Action<StreamingServicePreference> StreamingPreferenceChanged
		{
			add    { AddHandler( StreamingPreferenceChangedEvent, value ); }
			remove { RemoveHandler( StreamingPreferenceChangedEvent, value ); }
		}

		internal void OnStreamingPreferenceChanged( StreamingServicePreference service )
		{
			// Each handler receives the service passed in.
			FireEvent( StreamingPreferenceChangedEvent, (Action<StreamingServicePreference> h) => h(service) );
		}
		/// <summary>
		/// Returns true only when a library exists and reports IsAvailable; it posts nothing. The
		/// callback overloads below test IsLoadFailed instead, so a library that has not failed
		/// gets through them.
		/// </summary>
		public Boolean EnsureLoaded()
		{
			if ( _library == null || !_library.IsAvailable )
				return false;
			return true;
		}
		/// <summary>
		/// On false it has already posted NotAvailable to cb_result on clientcx, so callers must
		/// return at once to keep the callback to a single answer.
		/// </summary>
		private Boolean EnsureLoaded( ClientContext clientcx, ResultCallback cb_result )
		{
			if ( _library == null || _library.IsLoadFailed )
			{
				clientcx.Post( () =>
				{
					cb_result( new Base.Result( Status.NotAvailable ) );
				});
				return false;
			}
			return true;
		}
		/// <summary>
		/// Same contract as the non-generic overload, answering with a typed Result&lt;T&gt;.
		/// </summary>
		private Boolean EnsureLoaded<T>( ClientContext clientcx, ResultCallback<T> cb_result )
		{
			if ( _library == null || _library.IsLoadFailed )
			{
				clientcx.Post( () =>
				{
					cb_result( new Base.Result<T>( Status.NotAvailable ) );
				});
				return false;
			}
			return true;
		}

		// Runs produce and answers cb_result exactly once on the client context. Every failure path,
		// including a null value, becomes NotAvailable.
		internal static async Task AnswerExactlyOnce<T>( ClientContext clientcx, ResultCallback<T> cb_result,
			string what, Func<Task<T>> produce ) where T : class
		{
			T ret = null;
			bool ok = false;
			try
			{
				ret = await produce();
				// ok is set only after the await completes, so an exception from produce leaves it
				// false.
				ok = true;
			}
			catch ( Exception ex )
			{
				Base.Log.WriteWarning( $"{what} failed: {ex}" );
			}
			finally
			{
				if ( ok && ret == null )
				{
					Base.Log.WriteWarning( what + " produced no result" );
					ok = false;
				}
				// Delivery sits in the finally block, so the success path and the exception path
				// each post one answer. An exception from Post itself is only logged, so the
				// returned task does not fault.
				try
				{
					if ( ok )
						clientcx.Post( () => cb_result( new Base.Result<T>( ret ) ) );
					else
						clientcx.Post( () => cb_result( new Base.Result<T>( Base.Status.NotAvailable ) ) );
				}
				catch ( Exception ex )
				{
					Base.Log.WriteWarning( $"{what} could not deliver its result: {ex}" );
				}
			}
		}

		#endregion

		#region Library Settings

		public Boolean IsSettingsSupported { get { return true; } }

		public void GetSettingsInfo( ResultCallback<LibrarySettingsInfo> cb_result )
		{
			Post( (ClientContext clientcx) =>
			{
				// The loaded check runs on the queue, in the same posted work that then reads the
				// settings.
				if ( !EnsureLoaded<LibrarySettingsInfo>( clientcx, cb_result ) )
					return;
				var ret = _library.Settings.EditInfo;
				// The EditInfo value is read on the queue before posting, and the client receives
				// that value.
				clientcx.Post( () => cb_result( ret ) );
			});
		}

		public void EditSettings( LibrarySettingsEdit edit, ResultCallback cb_result )
		{
			Post( (ClientContext clientcx) =>
			{
				if ( !EnsureLoaded( clientcx, cb_result ) )
					return;
				// Success is posted once Edit returns; Edit gives no result that is checked here.
				_library.Settings.Edit( edit );
				clientcx.Post( () => cb_result( Base.Status.Success ) );
			});
		}

		#endregion

		#region Albums

		public void GetAlbum( Int64 albumid, ResultCallback<Broker.Api.Album> cb_result )
		{
			// The single-id overload asks for Full mode.
			GetAlbum( albumid, GetAlbumMode.Full, cb_result );
		}

		public void GetAlbum( Int64 albumid, GetAlbumMode mode, ResultCallback<Broker.Api.Album> cb_result )
		{
			Post( (ClientContext clientcx) =>
			{
				_CompleteGetAlbumOnMutator( clientcx, albumid, mode, cb_result );
			});
		}

		private void _CompleteGetAlbumOnMutator( ClientContext clientcx, Int64 albumid, GetAlbumMode mode, ResultCallback<Broker.Api.Album> cb_result )
		{
			// Every path answers cb_result once: NotAvailable without a library, the details on a
			// hit, and InvalidArgument otherwise.
			if ( !EnsureLoaded<Broker.Api.Album>( clientcx, cb_result ) )
				return;

			// The details lookup is scoped by the client's OwnerToken.
			LibraryAlbumDetails details;
			// An album with no remaining references is answered as InvalidArgument, the same as an
			// unknown id.
			if ( _library.Index.TryGetAlbumDetails( albumid, clientcx.OwnerToken, out details ) && details.LibraryAlbum.HasReferences )
			{
				// If the caller didn't ask for a high performance minimal gettter, activate tracks and related data as well
				if ( mode == GetAlbumMode.Full )
					details.ActivateFull();
				// In any mode other than Full, ActivateFull is skipped, so the caller gets the
				// album without its tracks activated.
				clientcx.Post( () => cb_result( details ) );
				return;
			}
			clientcx.Post( () => cb_result( Base.Status.InvalidArgument ) );
		}

		#endregion

		public void GetTag( String tag, ResultCallback<Broker.Api.Tag> cb_result )
		{
			Post( (ClientContext clientcx) =>
			{
				if ( !EnsureLoaded<Broker.Api.Tag>( clientcx, cb_result ) )
					return;
				// With a library present the answer is always NotSupported; without one it is
				// NotAvailable.
				clientcx.Post( () => cb_result( Base.Status.NotSupported ) );
			});
		}

		#region Genres

		public void GetToplevelGenres( GetGenreParameters p, ResultCallback<ToplevelGenres> cb_result )
		{
			Post( clientcx =>
			{
				if ( !EnsureLoaded( clientcx, cb_result ) )
					return;
				// The toplevel genres come from the library index; when it has none for these
				// parameters the answer is NotFound.
				if ( _library.Index.TryGetToplevelGenres( p, out var toplevels ) )
					clientcx.Post( () => cb_result( toplevels ) );
				else
					clientcx.Post( () => cb_result( Base.Status.NotFound ) );
			} );
		}

		public void GetGenre( GetGenreParameters p, String genre, ResultCallback<Broker.Api.Genre> cb_result )
		{
			Post( clientcx =>
			{
				if ( !EnsureLoaded( clientcx, cb_result ) )
					return;
				// A genre with no references is still returned when it is the default genre. Any
				// other unreferenced genre is NotFound, whereas albums and performers answer
				// InvalidArgument.
				if ( _library.Index.TryGetGenreDetails( p, genre, out var details )
					&& ( details.LibraryGenre.HasReferences || details.LibraryGenre.IsDefaultGenre ) )
				{
					clientcx.Post( () => cb_result( details ) );
					return;
				}
				clientcx.Post( () => cb_result( Base.Status.NotFound ) );
			} );
		}

		#endregion

		#region Works

		public void GetWork( Int64 workid, ResultCallback<Broker.Api.Work> cb_result )
		{
			GetWork( workid, GetWorkMode.Full, cb_result );
		}

		public void GetWork( Int64 workid, GetWorkMode mode, ResultCallback<Broker.Api.Work> cb_result )
		{
			Post( (ClientContext clientcx) =>
			{
				if ( !EnsureLoaded<Broker.Api.Work>( clientcx, cb_result ) )
					return;
				LibraryWorkDetails details;
				// Works are looked up without an owner token and without a reference check; an
				// unknown id answers InvalidArgument.
				if ( !_library.Index.TryGetWorkDetails( workid, out details ) )
				{
					clientcx.Post( () => cb_result( Base.Status.InvalidArgument ) );
				}
				else
				{
					// Only Full mode activates the related data; other modes return the details as
					// found.
					if ( mode == GetWorkMode.Full )
						details.ActivateFull();
					clientcx.Post( () => cb_result( details ) );
				}
			});
		}

		#endregion

		#region Performers

		public void GetPerformer( Int64 performerid, ResultCallback<Performer> cb_result )
		{
			GetPerformer( performerid, GetPerformerMode.Full, cb_result );
		}

		public void GetPerformer( Int64 performerid, GetPerformerMode mode, ResultCallback<Performer> cb_result )
		{
			Post( (ClientContext clientcx) =>
			{
				_CompleteGetPerformerOnMutator( clientcx, performerid, mode, cb_result );
			});
		}

		private void _CompleteGetPerformerOnMutator( ClientContext clientcx, Int64 performerid, GetPerformerMode mode, ResultCallback<Broker.Api.Performer> cb_result )
		{
			if ( !EnsureLoaded<Broker.Api.Performer>( clientcx, cb_result ) )
				return;

			LibraryPerformerDetails details;
			// A performer with no remaining references is answered as InvalidArgument, the same as an
			// unknown id.
			if ( _library.Index.TryGetPerformerDetails( performerid, clientcx.OwnerToken, out details ) && details.LibraryPerformer.HasReferences )
			{
				// Not all performers have works associated
				if ( mode == GetPerformerMode.Full )
					details.ActivateFull();
				else
					details.ActivateNames();
				// Non-Full callers still get names activated, while GetAlbum's other modes
				// activate nothing.
				clientcx.Post( () => cb_result( details ) );
				return;
			}
			clientcx.Post( () => cb_result( Base.Status.InvalidArgument ) );
		}

		#endregion

		#region Drops popular tracks and discovery feed

		private Zalsabex.ServiceProxies.DropsDiscovery.Proxy DropsProxy
		{
			// Each access builds a new proxy with a null argument, so the popular call and the
			// feed call use separate instances.
			get { return new Zalsabex.ServiceProxies.DropsDiscovery.Proxy( null ); }
		}

		/// <summary>
		/// Returns the popular-drops answer together with the feed it leads to.
		/// DropsCardsAnswer.From builds the card answer from the lookup status, whether an id was
		/// found and the popular result. FailedIfFeedFailed then sets the feed's outcome on it. The
		/// feed element is null unless the feed call succeeded. timing is optional, and every
		/// measurement is skipped when it is null.
		/// </summary>
		private async Task<(Base.Result<Zalsabex.ServiceProxies.DropsDiscovery.PopularDropsResponse> cards,
			Zalsabex.ServiceProxies.DropsDiscovery.FeedResponse feed)>
			_FetchCardsAndFeed( Int64 performerId, LibraryPerformer libraryperformer,
				IReadOnlyList<String> requested, DropsTiming timing )
		{
			// Resolve the zalsabex performer id: the library performer first, then the library's performer
			// lite, then Metadata when streaming collections are available.
			var t_roonid = timing?.NowMs ?? 0;
			var roonperformerid = libraryperformer?.ZalsabexPerformerId;
			var lookup = Base.Status.Success;
			// The lite path runs only when the library performer is null or carries no id.
			if ( roonperformerid == null )
			{
				var lite = _library.GetPerformerLite( performerId );
				// Metadata is asked only when the local lite is missing and the streaming context
				// has at least one collection. Otherwise lookup stays Success and the id may stay
				// null.
				if ( lite == null && _state.Metadata.StreamingContext.Collections.Count > 0 )
				{
					// The TaskCompletionSource turns the callback into something to await, and
					// TrySetResult ignores any second invocation instead of throwing.
					var tcs = new TaskCompletionSource<Base.Result<Broker.Api.PerformerLite>>();
					_state.Metadata.GetPerformerLite( performerId, _state.Metadata.StreamingContext,
						( Base.Result<Broker.Api.PerformerLite> r ) => tcs.TrySetResult( r ) );
					var lite_result = await tcs.Task;
					// lookup carries Metadata's status, so From can tell a failed lookup from a
					// performer that simply has no id.
					lookup = lite_result.Status;
					lite = lite_result.IsSuccess ? lite_result.Value : null;
				}
				roonperformerid = lite?.ZalsabexPerformerId;
			}
			timing?.Record( "roonid_resolve", t_roonid );

			// The proxy takes the id in its string form.
			string roonperformerid_str = roonperformerid != null
				? TinySooid.Get( roonperformerid.Value ).ToString()
				: null;

			Base.Result<Zalsabex.ServiceProxies.DropsDiscovery.PopularDropsResponse> populars_result = null;
			// Without a zalsabex performer id, no popular drops call is made and populars_result
			// stays null for DropsCardsAnswer.From.
			if ( roonperformerid_str != null )
			{
				// The requested collections and the popular count are passed, and the remaining
				// three arguments are null.
				var populars = DropsProxy.GetPopularDrops( roonperformerid_str, requested,
					_DropsPopularCount(), null, null, null );
				// Track wraps the task so its duration is recorded under "populars_rpc".
				if ( timing != null )
					populars = timing.Track( "populars_rpc", populars );
				populars_result = await populars;
			}

			var cards = DropsCardsAnswer.From( lookup, roonperformerid_str != null, populars_result );
			// The feed is fetched only for a successful card answer, and _FetchFeed may itself
			// return null.
			var feed = cards.IsSuccess
				? await _FetchFeed( cards.Value, timing )
				: null;
			// The null-conditional compare treats a null feed result as unsuccessful, so the
			// tuple's feed is null.
			return ( DropsCardsAnswer.FailedIfFeedFailed( cards, feed ), feed?.IsSuccess == true ? feed.Value : null );
		}

		// Fetches the discovery feed page the popular drops answer asks for; null when it asks for none.
		private async Task<Base.Result<Zalsabex.ServiceProxies.DropsDiscovery.FeedResponse>>
			_FetchFeed( Zalsabex.ServiceProxies.DropsDiscovery.PopularDropsResponse populars, DropsTiming timing )
		{
			// RequestFor yields a nullable request; when there is none, null is returned and the
			// caller keeps the cards without a feed.
			DropsFeedJoin.Request request;
			var requestOpt = DropsFeedJoin.RequestFor( populars );
			if ( requestOpt.HasValue )
				request = requestOpt.GetValueOrDefault();
			else
				return null;
			// The page's token, start and count all come from the request derived from the popular
			// answer.
			var feedCall = DropsProxy.GetDiscoveryFeed( request.FeedToken, request.Start,
				request.Count );
			if ( timing != null )
				feedCall = timing.Track( "feed_rpc", feedCall );
			return await feedCall;
		}

		public Boolean SupportsArtistDrops
		{
			// Drops are supported only when the enable bit is true (default false) and at least
			// one streaming service is logged in.
			get
			{
				if ( !Zalsabex.BitsManagement.Bits.Get( "zalsabex.broker.essentials.enable" ).GetBool( false ) )
					return false;
				return _DropsCollections().Count > 0;
			}
		}

		private static Boolean _IsLoggedIn( LoginStatus status )
		{
			var status_val = status;
			// Only LoginSucceeded counts. Every other login status leaves the service's collection out.
			if ( status_val == Broker.Api.LoginStatus.LoginSucceeded )
				return true;
			return false;
		}

		private static Int32 _DropsPopularCount()
		{
			// The bit defaults to 30, and DropsResultBuilder.PopularCount decides the number
			// actually sent.
			return DropsResultBuilder.PopularCount( Zalsabex.BitsManagement.Bits.Get( "zalsabex.broker.essentials.popular_count" ).GetInt( 30 ) );
		}

		// The collections of every logged-in streaming service, the preferred service's collection first.
		private IReadOnlyList<String> _DropsCollections()
		{
			// Before reordering, the order is Qobuz, then Tidal, each included only when present
			// and logged in.
			var ret = new List<String>();
			if ( _state.Qobuz != null && _IsLoggedIn( _state.Qobuz.LoginStatus ) )
				ret.Add( _QobuzCollection() );
			if ( _state.Tidal != null && _IsLoggedIn( _state.Tidal.LoginStatus ) )
				ret.Add( _TidalCollection() );
			var preferred = _DropsCollectionFor( PreferredStreamingService );
			if ( preferred != null )
			{
				// The preferred collection is moved only from an index above 0. At 0 it is already
				// first, and at -1 its service is not logged in, so it is not added. Example: both
				// services logged in, Tidal preferred, default region → ["tidal-us", "qobuz-us"].
				var idx = ret.IndexOf( preferred );
				if ( idx > 0 )
				{
					ret.RemoveAt( idx );
					ret.Insert( 0, preferred );
				}
			}
			return ret;
		}

		// Maps a streaming service to its drops collection, or null.
		private static String _DropsCollectionFor( MediaSource? source )
		{
			// A null source, or any source other than the two services, maps to null, and
			// _DropsCollections then leaves the order as it is.
			if ( source is null ) return null;
			switch ( source.Value )
			{
				case MediaSource.Qobuz:
					return _QobuzCollection();
				case MediaSource.Tidal:
					return _TidalCollection();
				default:
					return null;
			}
		}
		
		private static String _DropsRegion()
		{
			// The region is shared by both collection names and defaults to "us", which gives e.g.
			// "qobuz-us".
			return Zalsabex.BitsManagement.Bits.Get( "zalsabex.broker.essentials.collection_region" )
				.GetString( "us" );
		}

		private static String _QobuzCollection() { return "qobuz-" + _DropsRegion(); }
		private static String _TidalCollection() { return "tidal-" + _DropsRegion(); }

		// Resolves a drops track id: the user's library track when there is one, otherwise the
		// streaming-only lookup.
		public void GetDropsTrack( String zalsabexTrackId, ResultCallback<Broker.Api.TrackLite> cb_result )
		{
			System.Sooid trackid = default;
			// Bad input is answered inline on the calling thread, not posted to a client context.
			if ( String.IsNullOrWhiteSpace( zalsabexTrackId ) )
			{ cb_result( new Base.Result<Broker.Api.TrackLite>( Base.Status.InvalidArgument, "empty zalsabexTrackId" ) ); return; }
			if ( !System.Sooid.TryParse( zalsabexTrackId, out trackid ) )
			{ cb_result( new Base.Result<Broker.Api.TrackLite>( Base.Status.InvalidArgument, "'" + zalsabexTrackId + "' is not a sooid" ) ); return; }
			Post( (ClientContext clientcx) =>
			{
				if ( !EnsureLoaded<Broker.Api.TrackLite>( clientcx, cb_result ) )
					return;
				// Only the first matching library track is used; the loop posts it and returns.
				foreach ( var library_track in _library.GetTracksByZalsabexTrackId( TinySooid.Get( trackid ), true ) )
				{
					LibraryTrack captured = library_track;
					clientcx.Post( () => cb_result( new Base.Result<Broker.Api.TrackLite>( captured ) ) );
					return;
				}
				// With no library track, the streaming lookup runs over the current collections.
				// libraryFallback is false because the library was just searched, and its result
				// is reposted to clientcx.
				GetDropsStreamingTrack( zalsabexTrackId, _DropsCollections(), false, ( Base.Result<Broker.Api.TrackLite> res ) =>
				{
					clientcx.Post( () => cb_result( res ) );
				});
			} );
		}

		internal void GetDropsStreamingTrack( String zalsabexTrackId, IReadOnlyList<String> collections, Boolean libraryFallback, ResultCallback<Broker.Api.TrackLite> cb_result )
		{
			// As in GetDropsTrack, an empty id is answered inline and nothing is posted.
			if ( String.IsNullOrWhiteSpace( zalsabexTrackId ) )
			{ cb_result( new Base.Result<Broker.Api.TrackLite>( Base.Status.InvalidArgument, "empty zalsabexTrackId" ) ); return; }
			// The collections are tried in turn, first hit wins; with libraryFallback the user's
			// library track of the same id is the answer when none resolves it.
			Post( (ClientContext clientcx) => GetDropsStreamingTrack( clientcx, zalsabexTrackId, collections, libraryFallback, cb_result ) );
		}

		// Upper bound on the tracks offered for creation (bit, capped at 50).
		private static int _DropsCreateMaxTracks()
		{ return System.Math.Min( 50, Zalsabex.BitsManagement.Bits.Get( "zalsabex.broker.essentials.create_max_tracks" ).GetInt( 5 ) ); }

		// Drops plays a profile needs before creation is offered (at least 1).
		private static int _DropsEngagementPlays()
		{ return System.Math.Max( 1, Zalsabex.BitsManagement.Bits.Get( "zalsabex.broker.essentials.engagement_plays" ).GetInt( 4 ) ); }

		// Reads the 'zalsabex.broker.essentials.force_foryou' bit, unless a QA override was set via SetDropsForceForYou.
		public bool DropsForceForYou { get { return _ForceForYou(); } }

		/// <summary>
		/// The change is made on the queue and then Changed fires so clients reread
		/// DropsForceForYou. The log line shows both the override and the bit's own value.
		/// </summary>
		public void SetDropsForceForYou( bool on )
		{
			Post( (ClientContext clientcx) =>
			{
				WriteBarrier();
				_force_foryou_override = on;
				OnChanged();
				Base.Log.WriteWarning( "[Drops] QA: forced FOR YOU {0} for this core session (bit zalsabex.broker.essentials.force_foryou is {1})",
					on ? "ON" : "OFF",
					Zalsabex.BitsManagement.Bits.Get( "zalsabex.broker.essentials.force_foryou" ).GetBool( false ) ? "true" : "false" );
			} );
		}

		private static bool _ForceForYou()
		{
			// Once set, the override wins over the bit whether it is true or false.
			var over = _force_foryou_override;
			if ( !over.HasValue )
				return Zalsabex.BitsManagement.Bits.Get( "zalsabex.broker.essentials.force_foryou" ).GetBool( false );
			return over.GetValueOrDefault();
		}

		// QA: synthesize the FOR YOU section so the strip can be verified on a profile whose gap selection
		// is empty. Borrows up to 3 track ids and images from the artist's Essentials. No-op when toggled
		// off, when the answer already has a FOR YOU section, or when no Essentials track id exists.
		private static void _ForceForYouIfAsked( Broker.Api.ArtistDrops result )
		{
			// For a null result with forcing on, the loop walks an empty list, tracks stays empty
			// and the method returns before the assignment below.
			if ( result?.ForYou != null || !_ForceForYou() )
				return;
			var tracks = new List<Broker.Api.DropGapTrack>();
			foreach ( var essential in result?.Essentials ?? new List<Broker.Api.DropEssential>() )
			{
				// Essentials without a track id are skipped, and titles number the kept tracks 1,
				// 2, 3.
				if ( String.IsNullOrEmpty( essential.ZalsabexTrackId ) )
					continue;
				tracks.Add( new Broker.Api.DropGapTrack()
				{
					ZalsabexTrackId = essential.ZalsabexTrackId,
					ImageUrl    = essential.ImageUrl,
					Title       = $"Forced sample {tracks.Count + 1}",
					AlbumTitle  = "(forced FOR YOU)"
				} );
				// At most three tracks are taken; any further essentials are ignored.
				if ( tracks.Count == 3 )
					break;
			}
			if ( tracks.Count == 0 )
				return;
			// Count and headline follow tracks.Count; e.g. two usable essentials give "2 tracks
			// don't have Drops yet".
			result.ForYou = new Broker.Api.DropsForYou()
			{
				Count      = tracks.Count,
				ClumpKind  = "plain",
				ClumpLabel = null,
				Headline   = $"{tracks.Count} tracks don't have Drops yet",
				Tracks     = tracks
			};
			Base.Log.WriteWarning( "[Drops] FOR YOU forced by zalsabex.broker.essentials.force_foryou — {0} synthetic gap track(s)", tracks.Count );
		}

		// Tells the profile whether drops creation is currently offered.
		private void _PublishDropsCreationOffered( System.Sooid profileid )
		{
			// A profile that is missing or is not a Profile gets no notification.
			var profile = _state.Accounts.GetProfile( profileid ) as Profile;
			profile?.NotifyDropsCreationOffered( IsDropsCreationOffered( profileid ) );
		}

		private void ev_loadstatus_changed( Broker.Api.LoadStatus status )
		{
			// Load-status events are ignored while the library is loading; after that the offer is
			// republished for all current profiles.
			if ( status.IsLibraryLoading )
				return;
			_PublishDropsCreationOfferedForCurrentProfiles();
		}

		private void ev_accounts_changed( Broker.Api.Accounts accounts )
		{
			// Any accounts change republishes the offer, since the set of current profiles may
			// differ.
			_PublishDropsCreationOfferedForCurrentProfiles();
		}

		private void _PublishDropsCreationOfferedForCurrentProfiles()
		{
			// Posted, so _state.Accounts and the profile database are read on the queue.
			Post( (ClientContext clientcx) =>
			{
				foreach ( var profile in _state.Accounts.CurrentProfiles )
					_PublishDropsCreationOffered( profile.ProfileId );
			} );
		}

		public bool IsDropsCreationOffered( System.Sooid profileid )
		{
			// False without a library, a profile database or a row; otherwise the count is
			// compared with the threshold. With the default of 4, three plays give false and four
			// give true.
			var profiledb = _library?.ProfileDb;
			if ( profiledb == null )
				return false;
			if ( !profiledb.TryGetValue( profileid.ToProfileGuid(), out var profile ) )
				return false;
			return profile.DropsPlayCount >= _DropsEngagementPlays();
		}

		public void AddDropsPlay( System.Sooid profileid )
		{
			var guid = profileid.ToProfileGuid();
			// An empty profile guid is ignored before anything is posted.
			if ( guid == System.Guid.Empty )
				return;
			Post( (ClientContext clientcx) =>
			{
				var profiledb = _library?.ProfileDb;
				if ( profiledb == null )
					return;
				// A profile with no row gets a new one, so its first play stores a count of 1.
				if ( !profiledb.TryGetValue( guid, out var profile ) )
					profile = new ProfileTotalPlaytimeData() { ProfileId = guid };
				var before = profile.DropsPlayCount;
				profile.DropsPlayCount = before + 1;
				profiledb.Put( profile );
				var gateopened = profile.DropsPlayCount >= _DropsEngagementPlays();
				Base.Log.WriteInfo( "[Drops] play {0} of {1} for profile {2}{3}",
					profile.DropsPlayCount, _DropsEngagementPlays(), guid,
					( before < _DropsEngagementPlays() && gateopened ) ? " — CREATION GATE OPENS" : "" );
				// Publishes only when this play crosses the threshold. With threshold 4, going
				// from 3 to 4 publishes and going from 4 to 5 does not.
				if ( before < _DropsEngagementPlays() && gateopened )
					_PublishDropsCreationOffered( profileid );
			});
		}

		// Best-effort reset of the creation-gate engagement counter for this profile. No error callback:
		// a profile without a row simply has no counter to reset.
		public void ResetDropsPlays( System.Sooid profileid )
		{
			var guid = profileid.ToProfileGuid();
			if ( guid == System.Guid.Empty )
				return;
			Post( (ClientContext clientcx) =>
			{
				var profiledb = _library?.ProfileDb;
				if ( profiledb == null )
					return;
				if ( !profiledb.TryGetValue( guid, out var profile ) )
					return; // no row = no counter to reset
				if ( profile.DropsPlayCount == 0 )
					return; // already zero
				// Whether the gate was open is read before the reset, because going from below the
				// threshold to 0 does not change the offer.
				var gateopen = profile.DropsPlayCount >= _DropsEngagementPlays();
				profile.DropsPlayCount = 0;
				profiledb.Put( profile );
				Base.Log.WriteInfo( "[Drops] engagement count reset for profile {0}", guid );
				// Gate closed again — let bound surfaces update live.
				if ( gateopen )
					_PublishDropsCreationOffered( profileid );
			});
		}

		public void SetDiscoveryStripHidden( System.Sooid profileid, PerformerBase performerbase, Boolean hidden, ResultCallback cb_result )
		{
			// A null performer is answered inline, before anything is posted.
			if ( performerbase == null )
			{ cb_result( new Base.Result( Base.Status.InvalidArgument, "got null performerbase parameter in SetDiscoveryStripHidden" ) ); return; }
			Post( (ClientContext clientcx) =>
			{
				if ( !EnsureLoaded( clientcx, cb_result ) )
					return;
				// The row is written by performer id without checking that the performer exists in
				// the library.
				_SetDiscoveryStripHidden( profileid, performerbase.PerformerId, hidden );
				clientcx.Post( () => cb_result( Base.Status.Success ) );
			});
		}

		// Shows the discovery strip again for every performer the profile has hidden, all with one timestamp.
		public void ShowDiscoveryStripForAllPerformers( System.Sooid profileid, ResultCallback cb_result )
		{
			Post( (ClientContext clientcx) =>
			{
				if ( !EnsureLoaded( clientcx, cb_result ) )
					return;
				// The hidden list is read once, and each entry is rewritten as shown with the
				// shared timestamp, which also notifies listeners once per performer.
				var hidden = _library.GetHiddenDiscoveryStripMediaIds( profileid.ToProfileGuid() );
				var now = RealTime.UtcNow;
				foreach ( var mediaId in hidden )
					_SetDiscoveryStripHidden( profileid, mediaId, false, now );
				Base.Log.WriteInfo( "[Drops] showing the strip again for {0} artists", hidden.Count );
				clientcx.Post( () => cb_result( Base.Status.Success ) );
			});
		}

		// Number of performers whose discovery strip the profile has hidden.
		public void GetHiddenDiscoveryStripCount( System.Sooid profileid, ResultCallback<int> cb_result )
		{
			Post( (ClientContext clientcx) =>
			{
				if ( !EnsureLoaded<int>( clientcx, cb_result ) )
					return;
				// The count is taken on the queue and its value posted.
				var count = _library.GetHiddenDiscoveryStripMediaIds( profileid.ToProfileGuid() ).Count;
				clientcx.Post( () => cb_result( count ) );
			});
		}

		internal void _SetDiscoveryStripHidden( System.Sooid profileid, Int64 performerid, Boolean hidden, System.Nullable<System.DateTime> timestamp = null )
		{
			// timestamp defaults to now; ShowDiscoveryStripForAllPerformers passes one instant for the whole act.
			var data = new ProfileDiscoveryStripData( profileid.ToProfileGuid(), performerid, hidden, timestamp ?? RealTime.UtcNow );
			// The row is stored before listeners are notified, so they see the stored data.
			// _library is used without its own loaded check, and the public callers here run
			// EnsureLoaded first.
			_library.ProfileDb.Put( data );
			_library.NotifyDiscoveryStripDataChanged( data );
		}

		#endregion

	}
}
