/*
 * Wraps one LibraryPerformance as a shareable performance object that also owns a list of track
 * detail objects and a popularity value. Most Performance and PerformanceLite members pass
 * straight through to the wrapped performance, while tracks and popularity are held here. Equality
 * and hashing follow the wrapped performance, so a shallow copy made by Copy equals its source and
 * shares its track list. Changes are announced through the Changed event, which NotifyChanged
 * raises.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex;
using Zalsabex;

namespace Zalsabex.Broker.Music
{
	public class LibraryPerformanceDetails : SharedObject<LibraryPerformanceDetails,MediaThread>, PerformanceLite, Performance, PerformanceBase, FavoriteLite, IToPersistentId<PersistentPerformanceId,TinyPersistentPerformanceId>
	{
        /// <summary>
        /// Two details objects are equal when they wrap the same LibraryPerformance, compared with
        /// ==. Anything that is not a LibraryPerformanceDetails, including null, is unequal.
        /// </summary>
        public override bool Equals(object o)
        {
            LibraryPerformanceDetails p = o as LibraryPerformanceDetails;

            if (p == null)
            {
                return false;
            }
            return p._libraryperformance == _libraryperformance;
        }

        // Hashcode!! very important, needs to be the same even if items are not the same copy!
        public override int GetHashCode()
        {
            return _libraryperformance.GetHashCode();
        }
        private readonly LibraryPerformance _libraryperformance;
        private static readonly Event<System.Action<PerformanceLite>> ChangedEvent = new Event<System.Action<PerformanceLite>>();
        private readonly PerformanceLite _performancelite;
        private readonly SharedList<Track> _tracks;
        private double? _popularity;

		/// <summary>
		/// With build_tracks, the performance's tracks are sorted by their default comparer and
		/// each is wrapped in a LibraryTrackDetails that points back at this object. Without it the
		/// list stays empty until SetTracks. Popularity starts null either way.
		/// </summary>
		public LibraryPerformanceDetails(Library library,LibraryPerformance libraryperformance,bool build_tracks=true)
		{
			_tracks=new SharedList<Track>();
			_libraryperformance=libraryperformance;
			_performancelite=libraryperformance;
			if(build_tracks)
			{
                _tracks.Replace(libraryperformance.Tracks.OrderBy(x=>x).Select(x=>new LibraryTrackDetails(library,x,this)));
            }
			_Compute();
		}

        /// <summary>
        /// Replaces the tracks and recomputes popularity as the highest track popularity above
        /// zero. For tracks with 0.4, null and 0.7 the result is 0.7. If every value is null or at
        /// most 0, popularity stays null.
        /// </summary>
        internal void SetTracks(IEnumerable<Track> tracks)
        {
            _tracks.Replace(tracks);
            //compute
            _popularity = null;
            foreach (var t in _tracks)
            {
                var p = t.Popularity;
                if(p != null)
                {
                    if(p > (_popularity ?? 0))
                    {
                        _popularity = t.Popularity;
                    }
                }
            }
        }

        internal LibraryWorkDetails WorkDetails{get;set;}

        internal LibraryPerformance LibraryPerformance{
            get{
                return _libraryperformance;
            }
        }

        public TinyPersistentPerformanceId ToTinyPersistentId()
        {
            return _libraryperformance.ToTinyPersistentId();
        }
        public PersistentPerformanceId ToPersistentId()
        {
            return _libraryperformance.ToPersistentId();
        }

		private void _Compute()
		{
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the copy shares _tracks and the wrapped
		/// performance with this object.
		/// </summary>
		protected override LibraryPerformanceDetails Copy()
		{
			return (LibraryPerformanceDetails)MemberwiseClone();
		}

		/// <summary>
		/// Calls each handler registered through Changed, passing this object as its
		/// PerformanceLite.
		/// </summary>
		internal void NotifyChanged()
		{
			FireEvent<Action<PerformanceLite>>(ChangedEvent,delegate (System.Action<PerformanceLite> h)
			{
				h((PerformanceLite)this);
				return;
			});
		}

		/// <summary>
		/// Adding and removing both go through the base class handler methods, using the static
		/// ChangedEvent descriptor.
		/// </summary>
		public event Action<PerformanceLite> Changed
		{
			add
			{
                AddHandler<Action<PerformanceLite>>(ChangedEvent,value);
			}
			remove
			{
                RemoveHandler<Action<PerformanceLite>>(ChangedEvent,value);
			}
		}

		long PerformanceBase.PerformanceId
		{
			get
			{
				return _performancelite.PerformanceId;
			}
		}

		Zalsabex.Broker.Api.Broker PerformanceBase.Broker
		{
			get
			{
                // Always the core module's broker API, not a value taken from the wrapped
                // performance.
                return Zalsabex.Broker.Modules.Core.Api;
			}
		}

		MediaSource PerformanceBase.Source
		{
			get
			{
				return _performancelite.Source;
			}
		}

		WorkLite PerformanceLite.Work
		{
			get
			{
				return _performancelite.Work;
			}
		}

		int? PerformanceLite.LengthSeconds
		{
			get
			{
				return _performancelite.LengthSeconds;
			}
		}

		int PerformanceLite.TrackCount
		{
			get
			{
				return _performancelite.TrackCount;
			}
		}

		bool PerformanceLite.IsHidden
		{
			get
			{
				return _performancelite.IsHidden;
			}
		}

		bool PerformanceLite.IsExportSupported
		{
			get
			{
				return _performancelite.IsExportSupported;
			}
		}

		/// <summary>
		/// The list owned here, filled by the constructor or by SetTracks, rather than the wrapped
		/// performance's own track collection.
		/// </summary>
		DataList<Track> Performance.Tracks
		{
			get
			{
				return _tracks;
			}
		}

		double? Performance.Popularity
		{
			get
			{
				return _popularity;
			}
		}

		bool? PerformanceLite.IsComplete
		{
			get
			{
				return _performancelite.IsComplete;
			}
		}

		bool PerformanceLite.IsPick
		{
			get
			{
				return _performancelite.IsPick;
			}
		}


		/// <summary>
		/// Always the shared empty list, whatever the wrapped performance holds.
		/// </summary>
		DataList<Credit> PerformanceLite.Credits
		{
			get
			{
				return EmptyDataList<Credit>.Instance;
			}
		}

		string PerformanceLite.Location
		{
			get
			{
				return _performancelite.Location;
			}
		}

		NullDate PerformanceLite.StartDate
		{
			get
			{
				return _performancelite.StartDate;
			}
		}

		NullDate PerformanceLite.EndDate
		{
			get
			{
				return _performancelite.EndDate;
			}
		}
	}



}
