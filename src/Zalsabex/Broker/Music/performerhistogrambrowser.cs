/*
 * Tallies plays per performer and turns the tallies into a sorted, pageable histogram. The builder
 * counts each performer under two keys, a string id and a `LibraryPerformer` object, and merges
 * the entries when both keys lead to items. `Finish` hands the merged items, ordered by count, to
 * a `PerformerHistogramBrowser`. The browser keeps them in a shared list and loads pages inside
 * `Post`. It then posts each result back to the client context. After `Discard`, loads that have
 * not started yet report `Canceled`.
 */
namespace Zalsabex.Broker.Music
{
	using Base;
	using Zalsabex.Broker;
	using Zalsabex.Concurrency;
	using System.Collections.Generic;
	using System.Linq;
	
	using A = Zalsabex.Broker.Api;
	using S = System.Sooid;
	
	/// <summary>
	/// One histogram entry; the builder may leave either `PerformerId` or `LibraryPerformer` null,
	/// depending on which `Add` overload created it.
	/// </summary>
	public class PerformerHistogramBrowserItem : BrowserItemBase<PerformerHistogramBrowserItem, A.PerformerLite>, A.HistogramBrowserItem<A.PerformerLite>
	{
		public string PerformerId { get; set; }
		public LibraryPerformer LibraryPerformer { get; set; }
		public int Count { get; internal set; }
		internal A.PerformerLite Item { get { return this._item; } set { this._item = value; } }

		public string SortKey => null;

		protected override S ItemId => new S(PerformerId);
		protected override A.PerformerLite LibraryItem => LibraryPerformer;
	}
	
	public class PerformerHistogramBrowser : SharedObject<PerformerHistogramBrowser, MediaThread>, A.PerformerHistogramBrowser
	{
        internal PerformerHistogramBrowser(Library library, IEnumerable<PerformerHistogramBrowserItem> items)
		{
			_library = library;
            // The items arrive already sorted by `Finish`; the browser does not reorder them.
            _items.Replace(items);
        }

		/// <summary>
		/// Removes all items from browser. Subsequent calls to <see cref="PerformerHistogramBrowser.OnChanged"/> will cause the client to re-browse to get the new list
		/// </summary>
		internal void Clear()
		{
			_items.Clear();
		}

		public A.DataList<A.HistogramBrowserItem<A.PerformerLite>> Items => this._items;

        /// <summary>
        /// `BrowserHelpers.Load` receives a loader for a batch of ids and a cache lookup for a
        /// single id, and the page it produces is handed to `cb_result` through `clientcx`.
        /// </summary>
        public void Load(int offset, int count, ResultCallback cb_result)
		{
            Post(async clientcx =>
			{
				// The discard flag is checked only when the posted work starts, so a load already
				// past this point still delivers its result.
				if (_isdead)
				{
					clientcx.Post(() => cb_result(Status.Canceled));
					return;
				}

				int   offset_local  = offset;
                int   count_local   = count;
                // `ToList` copies the current items, so the load works on a fixed snapshot even if
                // `_items` is cleared or replaced meanwhile.
                var items_local     = this._items.Select(x => (PerformerHistogramBrowserItem)x).ToList();

				var result = await BrowserHelpers.Load(offset_local, count_local, items_local,
                    ids => _library.LoadBrowserPerformers(ids),
                    id  => _library.State.Metadata.GetCachedPerformerLite(TinySooid.Get(id)));

				clientcx.Post(() => cb_result(result));
			});
		}

        public void Discard()
        {
            this._isdead = true;
        }

        public void OnChanged()
        {
            WriteBarrier();

            FireEvent(ChangedEvent, h => h(this));
        }

        public event System.Action<A.PerformerHistogramBrowser> Changed
        {
            add     { AddHandler(ChangedEvent, value); }
            remove  { RemoveHandler(ChangedEvent, value); }
        }

		private static Event<System.Action<A.PerformerHistogramBrowser>> ChangedEvent = new Event<System.Action<A.PerformerHistogramBrowser>>();

        readonly    Library         _library;
		/// <summary>
		/// Set by `Discard` and never reset.
		/// </summary>
		bool	    _isdead;
		readonly    SharedList<A.HistogramBrowserItem<A.PerformerLite>> 
								    _items		= new SharedList<A.HistogramBrowserItem<A.PerformerLite>>();
    }

	/// <summary>
	/// Accumulates per-performer counts before a browser is built; `Add` may be called any number
	/// of times before `Finish`.
	/// </summary>
	internal class PerformerHistogramBrowserBuilder
	{
		readonly Library _library;
		/// <summary>
		/// Null lookup results are cached too, so an unknown id is looked up only once.
		/// </summary>
		readonly Dictionary<string, LibraryPerformer>               _perfcache			            = new Dictionary<string, LibraryPerformer>();
		/// <summary>
		/// The two indexes may point at the same item, which is how an id and its library performer
		/// share one count.
		/// </summary>
		readonly Dictionary<LibraryPerformer, PerformerHistogramBrowserItem> _libraryperformers		= new Dictionary<LibraryPerformer, PerformerHistogramBrowserItem>();
        readonly Dictionary<string, PerformerHistogramBrowserItem>           _browseperformers		= new Dictionary<string, PerformerHistogramBrowserItem>();

		public PerformerHistogramBrowserBuilder(Library library)
		{
			this._library               = library;
		}

		LibraryPerformer GetPerformerById(string performerid)
        {
            if(_perfcache.TryGetValue(performerid, out var p))
            {
                return p;
            }

            return _perfcache[performerid] = _library.GetPerformerById(TinySooid.Get(new S(performerid)), shallow: true);
        }

        public void Add(string performerid, int count = 1)
        {
			Add(performerid, GetPerformerById(performerid), count);
        }

		public void Add(LibraryPerformer performer, int count = 1)
        {
			Add(null, performer, count);
        }

		/// <summary>
		/// Example: `Add(perf, 3)` creates item A, keyed only by `perf`. A later `Add("p1")`, whose
		/// lookup returns `perf`, finds lb = A and bb = null. A's count becomes 4, and `"p1"` is
		/// keyed to A with A.PerformerId = `"p1"`.
		/// </summary>
		void Add(string performerid, LibraryPerformer performer, int count = 1)
        {
			PerformerHistogramBrowserItem lb = null;
			PerformerHistogramBrowserItem bb = null;

			if(performer      != null) _libraryperformers.TryGetValue(performer, out lb);
			if(performerid    != null) _browseperformers .TryGetValue(performerid, out bb);

			// When both keys hit different items, bb's count is folded into lb and the id key is
			// repointed to lb. When they hit the same item, only `count` is added.
			if(lb != null && bb != null)
            {
                lb.Count += (lb != bb ? bb.Count : 0) + count;

				// Rewrites the existing keys and fills in whichever of id or performer the item
				// lacked.
				if(performer    != null) { _libraryperformers    [performer    ] = lb; lb.LibraryPerformer     = performer; }
				if(performerid  != null) { _browseperformers     [performerid  ] = lb; lb.PerformerId          = performerid; }
            }
            else if(lb != null)
            {
                lb.Count += count;

				if(performer    != null) { _libraryperformers    [performer    ] = lb; lb.LibraryPerformer     = performer; }
				if(performerid  != null) { _browseperformers     [performerid  ] = lb; lb.PerformerId          = performerid; }
            }
            else if(bb   != null)
            {
                bb.Count += count;

				if(performer    != null) { _libraryperformers    [performer    ] = bb; bb.LibraryPerformer     = performer; }
				if(performerid  != null) { _browseperformers     [performerid  ] = bb; bb.PerformerId          = performerid; }
            }
            else
            {
                var newitem	= new PerformerHistogramBrowserItem() { PerformerId = performerid, LibraryPerformer = performer, Count = count };
                
				if(performer    != null) _libraryperformers [performer  ] = newitem;
                if(performerid  != null) _browseperformers  [performerid] = newitem;
            }
        }

		/// <summary>
		/// `Distinct` drops an item reached through both maps. `ThenByDescending` on a bool puts
		/// true first, so among equal counts, priority items lead, but only in `Or` mode.
		/// </summary>
		public PerformerHistogramBrowser Finish(A.CriteriaMode? mode = null, IEnumerable<A.PerformerLite> priorityitems = null)
		{
            var priorityitems_set = priorityitems?.ToSet();

			return new PerformerHistogramBrowser(_library, _libraryperformers.Values.Concat(_browseperformers.Values).Distinct()
				.OrderByDescending   (x => x.Count)
				.ThenByDescending    (x => mode == A.CriteriaMode.Or && priorityitems_set != null ? priorityitems_set.Contains(x.Item) : false));
		}
	}
}
