/*
 * Times how a library track query reacts when a number of tracks are marked dirty. The private
 * constructor is reached through Create on MediaThread. It builds a focus query, either over all
 * focusable tracks or narrowed to a genre set picked to approach a target size, and hands it to
 * the library's query manager. Trigger dirties tracks after a short timer, while Start and End
 * bracket the resulting work: Start records the item count and starts a stopwatch, and End stores
 * the elapsed milliseconds and marks the run Completed. Each status change is announced through
 * the Changed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Settings copied into the simulator. A null TargetElementCount queries all focusable tracks,
	/// and a null HitRate leaves the hit rate excluded.
	/// </summary>
	public class QueryPerformanceParams
	{
		public int? ElementCount;
		public int? TargetElementCount;
		public int ChangedElementCount;
		public int? RebuildThreshold;
		public QueryPerformanceDirtyMethod DirtyMethod;
		public double? HitRate;
	}

	public class QueryPerformanceSimulator : SharedObject<QueryPerformanceSimulator, MediaThread>
	{
		/// <summary>
		/// This method must be called on MediaThread.
		/// </summary>
		public static QueryPerformanceSimulator Create(
			State state,
			QueryPerformanceParams param)
		{
			return new QueryPerformanceSimulator(
				state,
				param);
		}

		// Constructor must be called on MediaThread.
		private QueryPerformanceSimulator(
			State state,
			QueryPerformanceParams param)
		{
			_element_count = param.ElementCount;
			_target_element_count = param.TargetElementCount;
			_changed_element_count = param.ChangedElementCount;
			_rebuild_threshold = param.RebuildThreshold;
			_dirty_method = param.DirtyMethod;
			_hit_rate = param.HitRate;
			// The hit rate is included only when one was supplied.
			_include_hit_rate = ( param.HitRate != null );

			_library = state.Music.Library;

			// Without any profile no query is built, so _query and _focusquery stay null and the
			// run ends as Cancelled.
			_profileid = state.Accounts.Account.Profiles.FirstOrDefault()?.ProfileId;
			if ( _profileid == null )
			{
				_status = SimulationStatus.Cancelled;
				OnChanged();
				return;
			}

			// Determine Query Parameters
			if ( _target_element_count != null )
			{
				// The genre set is cached in a static dictionary keyed by target count, so the
				// search below runs once per target count across all simulators.
				_required_genres_by_target_count.TryGetValue( _target_element_count.Value, out var genres );
				if ( genres == null )
				{					
					GetGenreParameters genre_param = new GetGenreParameters()
					{
						IncludeHidden = true
					};

					if ( _library.Index.TryGetToplevelGenres( genre_param, out var toplevel ) )
					{
						// Genres are tried from most albums to fewest, and each kept genre is
						// ANDed with those before it. For example, with target 5000, if the first
						// genre alone yields 20000 (above 15000) it is dropped. If the next yields
						// 9000, that is within target..target+10000, so the search stops with that
						// one genre.
						List<BrowserGenre> sorted_genres = toplevel.Genres.OrderByDescending( x => x.AlbumCount ).ToList();
						genres = new List<GenreLite>();
						foreach ( BrowserGenre g in sorted_genres )
						{
							genres.Add( g );
							TrackQueryCriteria criteria_temp = new TrackQueryCriteria()
							{
								RequireGenreObjects = genres,
								GenresMode = CriteriaMode.And
							};

							// This query exists only to read Count and is disposed right away.
							var temp_query = new Query<LibraryTrack, TrackLite, MediaThread>( new LibraryTrackFocusQuery( _library, _profileid.Value, criteria_temp, this ), SharedState<MediaThread>.CurrentOwnerToken, this, null );
							int temp_query_count = temp_query.Count;
							temp_query.Dispose();

							Base.Log.WriteDebug( $"generated query, actual count: {temp_query_count}, target count: {_target_element_count}" );

							if ( temp_query_count > _target_element_count.GetValueOrDefault() + 10000 )
							{
								genres.Remove( g );
								continue;
							}

							if ( temp_query_count >= _target_element_count )
							{
								break;
							}
						}
					}
					else
					{
						_status = SimulationStatus.Cancelled;
						OnChanged();
						return;
					}
				}

				_required_genres_by_target_count[_target_element_count.Value] = genres;

				TrackQueryCriteria genre_criteria = new TrackQueryCriteria()
				{
					RequireGenreObjects = genres,
					GenresMode = CriteriaMode.And
				};

				_focusquery = new LibraryTrackFocusQuery( _library, _profileid.Value, genre_criteria, this );
				_query = new Query<LibraryTrack, TrackLite, MediaThread>( _focusquery, SharedState<MediaThread>.CurrentOwnerToken, this, null );
				// With a target, the element count becomes the real count of the genre query,
				// replacing any ElementCount that was passed in.
				_element_count = _query.Count;
			}
			else
			{
				// Without a target, ElementCount keeps the value that was passed in.
				_focusquery = new LibraryTrackFocusQuery( _library, _profileid.Value, new TrackQueryCriteria(), this ); // Get all focusable tracks
				_query = new Query<LibraryTrack, TrackLite, MediaThread>( _focusquery, SharedState<MediaThread>.CurrentOwnerToken, this, null );
			}

			_library.QueryManager.Manage( _query );

			Base.Log.WriteWarning( $"[QueryPerformance]   Initial query count={_query.Count} [ElementCount={_element_count}] [HitRate={_hit_rate}]" );

			// _status still holds its default, InProgress, the enum's first value.
			OnChanged();
		}

		/// <summary>
		/// For example, with a changed count of 100, a notification for 80 items is rejected, and
		/// so is any notification once the run is no longer in progress.
		/// </summary>
		public bool IsValidNotify( int itemstoresort_count )
		{
			return itemstoresort_count >= _changed_element_count && _status == SimulationStatus.InProgress;
		}

		/// <summary>
		/// A second Start before End restarts the stopwatch and overwrites the item count.
		/// </summary>
		public void Start( int itemstoresort_count )
		{
			if ( _status == SimulationStatus.Completed )
			{
				return;
			}

			Base.Log.WriteWarning( $"[QueryPerformance]   Start (items to sort={itemstoresort_count})" );

			_resort_count = itemstoresort_count;
			_sw = Stopwatch.StartNew();
		}

		/// <summary>
		/// Start must have run first, because _sw is set only there.
		/// </summary>
		public void End()
		{
			if ( _status == SimulationStatus.Completed )
			{
				return;
			}

			Base.Log.WriteWarning( $"[QueryPerformance]   End (elapsed ms={_sw.ElapsedMilliseconds})" );

			_time = _sw.ElapsedMilliseconds;
			_status = SimulationStatus.Completed;
			OnChanged();
		}

		public void Trigger()
		{
			// The work runs on the calling thread's timer, so dirtying happens after the current
			// queue has drained.
			CallingThread.Current.AddOneShotTimer( 100, ()=> // 100ms is long enough for items to be cleared from queue
			{
				List<LibraryTrack> dirtytracks = new List<LibraryTrack>();
				if ( _dirty_method == QueryPerformanceDirtyMethod.RandomTracksInLibrary )
				{
					// Random tracks are taken from every playable track in the library, not only
					// those matching the query.
					dirtytracks = _library.Tracks.Where( x => x.IsPlayable ).Shuffle().ToList();
					Base.Log.WriteWarning( $"[QueryPerformance]   Trigger (dirtying {_changed_element_count} random tracks in the library)" );
				}
				else
				{
					// Don't include hit rate, because it changes _focusquery       
					_include_hit_rate = false;

					// Get all matching tracks
					dirtytracks = _focusquery.Perform();

					// Dirty random tracks in the query
					Base.Extensions.Shuffle( dirtytracks );

					_include_hit_rate = true;
					Base.Log.WriteWarning( $"[QueryPerformance]   Trigger (dirtying {_changed_element_count} random tracks in the query)" );
				}

				Base.Log.WriteWarning( $"[QueryPerformance]      [Changed Count={_changed_element_count}] [Total Tracks Count={dirtytracks.Count}]" );
				// Dirties min(changed count, available tracks): a changed count of 500 against 300
				// matching tracks dirties all 300.
				for ( int i = 0; i < Math.Min( _changed_element_count, dirtytracks.Count ); i++ )
				{
					dirtytracks[ i ].Dirty( _library.Env );
				}
			});
		}

		/// <summary>
		/// Safe to call repeatedly, because the field is cleared after disposal.
		/// </summary>
		public void DisposeQuery()
		{
			if ( _query != null )
			{
				_query.Dispose();
				_query = null;
			}
		}

        public int? ElementCount => Read( ( self ) => self._element_count );
		public int ChangedElementCount => Read( ( self ) => self._changed_element_count );
        public int? RebuildThreshold => Read( ( self ) => self._rebuild_threshold );
        public QueryPerformanceDirtyMethod DirtyMethod => Read( ( self ) => self._dirty_method );
        public double? HitRate => Read( ( self ) => self._hit_rate );
        public bool IncludeHitRate => Read( ( self ) => self._include_hit_rate );
        public long Time => Read( ( self ) => self._time );
        /// <summary>
        /// The item count from Start is compared with the threshold. 2000 against 1000 gives
        /// "Rebuild". A null threshold makes the comparison false, which gives "Resorting".
        /// </summary>
        public string Method => Read( ( self ) => self._resort_count > self._rebuild_threshold ? "Rebuild" : "Resorting" );
        public SimulationStatus Status => Read( ( self ) => self._status );
		public void OnChanged() => FireEvent( ChangedEvent, ( h ) => h( this ) );

		public event Action<QueryPerformanceSimulator> Changed { add { AddHandler( ChangedEvent, value ); } remove { RemoveHandler( ChangedEvent, value ); } }
		private static Event<Action<QueryPerformanceSimulator>> ChangedEvent = new Event<Action<QueryPerformanceSimulator>>();

		public enum SimulationStatus
		{
			InProgress,
			Cancelled,
			Completed
		}

		/// <summary>
		/// The hash covers only the three configured sizes, read through Read, so runs with equal
		/// settings hash alike.
		/// </summary>
		public override int GetHashCode() => HashCode.Combine( ElementCount, ChangedElementCount, RebuildThreshold );
		public override string ToString() => string.Format( "ElementCount={0}, ChangedElementCount={1}, RebuildThreshold={2}, Time={3} ms, Method={4}",
			new object[ 5 ] { _element_count, _changed_element_count, _rebuild_threshold, _time, this.Method }
		);

        private Library _library;
        private Sooid? _profileid;
        private Query<LibraryTrack, TrackLite, MediaThread> _query;
        private LibraryTrackFocusQuery _focusquery;
        private int? _element_count;
        private int? _target_element_count;
        private int _changed_element_count;
        private int? _rebuild_threshold;
        private QueryPerformanceDirtyMethod _dirty_method;
        private double? _hit_rate;
        private bool _include_hit_rate;
        private Stopwatch _sw;
        private int _resort_count;
        private long _time;
        private SimulationStatus _status;
        /// <summary>
        /// Shared by every simulator instance and never cleared here.
        /// </summary>
        private static Dictionary<int, List<GenreLite>> _required_genres_by_target_count = new Dictionary<int, List<GenreLite>>();
	}
}
