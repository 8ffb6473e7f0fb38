/*
 * Builds a performer's album browse results as named groups, such as main albums, bootlegs,
 * collaborations and appearances, from local library albums and an optional streaming browse
 * response. Rebuild sorts the performer's library candidates into per-category sets using the spec
 * filter and the group-key computation, then Compute turns those sets into the shared group list
 * and filter info. When a streaming browser is present, its groups are merged with the library
 * sets; otherwise collaborator groups are derived from the albums' main performers.
 * NotifyBeginUpdate collects changed albums, and NotifyEndUpdates re-sorts them and recomputes
 * only when something changed.
 */
using System.Diagnostics;
using Base;
using Eldelin.Broker;
using Zalsabex.Concurrency;

namespace Zalsabex.Broker.Music;

public class PerformerAlbumsBrowser : SharedObject<PerformerAlbumsBrowser,MediaThread>, Api.PerformerAlbumsBrowser, IQuery
{
   /// <summary>
   /// Splits collaborator group keys back into names; it matches the tab that Compute uses to join
   /// names when it builds those keys.
   /// </summary>
   private static readonly char[] _groupkeyseparators = ['\t'];

   private readonly Api.Profile                                          _profile;
   private readonly Library                                              _library;
   /// <summary>
   /// Kept only when the streaming browser has at least one group; otherwise it stays null and
   /// Compute uses the library-only grouping.
   /// </summary>
   private readonly ServiceProxies.BrowseService.GroupedBrowser?         _streamingbrowser;
   private readonly ServiceProxies.BrowseService.AlbumFilterInfo?        _streamingfilterinfo;
   private readonly LibraryPerformer?                                    _libraryperformer;
   private readonly Api.AlbumBrowserSpec                                 _spec;
   /// <summary>
   /// Filters by the current spec; null when there is no library performer, which makes Accepts
   /// return false for every album.
   /// </summary>
   private readonly AlbumBrowserLibraryFilter?                           _libraryfilter;
   /// <summary>
   /// Built from an empty spec, so it collects albums for the filter info whatever the current
   /// filter is.
   /// </summary>
   private readonly AlbumBrowserLibraryFilter?                           _libraryunfilteredfilter;
   private readonly PerformerAlbumsGroupKeyComputation                   _groupkey;
   private readonly SortEnv                                              _sortEnv;
   private bool                                                          _isdisposed;
   private AlbumBrowserFilterInfo?                                       _filterinfo;
   private readonly SharedList<Api.PerformerAlbumsGroup>                 _groups                        = new();
   /// <summary>
   /// Albums reported by NotifyBeginUpdate; NotifyEndUpdates processes them and then empties the
   /// list.
   /// </summary>
   private List<LibraryAlbum>                                            _dirtylibraryalbums            = new();
   /// <summary>
   /// Category sets that AddLibraryAlbum fills, keyed by the group key string of each accepted
   /// album.
   /// </summary>
   private HashSet<LibraryAlbum>                                         _librarymainalbums             = new();
   private HashSet<LibraryAlbum>                                         _libraryotheralbums            = new();
   private HashSet<LibraryAlbum>                                         _librarycomposeralbums         = new();
   private HashSet<LibraryAlbum>                                         _libraryproductionalbums       = new();
   private HashSet<LibraryAlbum>                                         _libraryappearancealbums       = new();
   private HashSet<LibraryAlbum>                                         _librarycompilations           = new();
   private HashSet<LibraryAlbum>                                         _librarybootlegs               = new();
   private HashSet<LibraryAlbum>                                         _librarydeemphasizedmainalbums = new();
   /// <summary>
   /// Albums accepted by the unfiltered filter; Compute deduplicates them into the filter info.
   /// </summary>
   private HashSet<LibraryAlbum>                                         _libraryunfiltered             = new();

   public PerformerAlbumsBrowser(Api.Profile profile, Library library, Api.AlbumBrowserSpec spec, LibraryPerformer? libraryperformer, ServiceProxies.BrowseService.GroupedBrowser? streamingbrowser, ServiceProxies.BrowseService.AlbumFilterInfo? streamingfilterinfo, PerformerAlbumsGroupKeyComputation groupkey, SortEnv sortEnv)
   {
      _profile = profile;
      _library = library;
      _spec = spec;
      _libraryperformer = libraryperformer;
      _groupkey = groupkey;
      _sortEnv = sortEnv;

      if(streamingbrowser != null && streamingbrowser.groups.Length > 0)
      { 
         _streamingbrowser = streamingbrowser;
         _streamingfilterinfo = streamingfilterinfo;
      }
      if(_libraryperformer != null)
      { 
         _libraryfilter = new AlbumBrowserLibraryFilter(library, profile, spec, _libraryperformer, null, _groupkey, _sortEnv);

         _libraryunfilteredfilter = new AlbumBrowserLibraryFilter(library, profile, new Api.AlbumBrowserSpec { }, _libraryperformer, null, _groupkey, _sortEnv);
      }
      // Running Rebuild here means the groups and the filter info are ready as soon as
      // construction ends.
      Rebuild();
   }

   public Api.DataList<Api.PerformerAlbumsGroup> Groups
      => _groups;

   private static readonly Event<Action<Api.PerformerAlbumsBrowser>> ChangedEvent 
      = new Event<Action<Api.PerformerAlbumsBrowser>>();

   private static readonly HashSet<LibraryAlbum> EmptyLibraryAlbumSet = new();

   /// <summary>
   /// Walks the streaming group's items in order and pairs each one with a library album through
   /// its ID. Library albums left unmatched are appended afterwards, and the combined list is
   /// sorted by the spec's comparer.
   /// </summary>
   private void MergeGroup(Dictionary<long, Api.AlbumLite> reusealbums, ServiceProxies.BrowseService.BrowserGroup group, IEnumerable<LibraryAlbum> libraryalbums, string type, IList<string>? collaborator_names = null)
   {
      var comparer                      = AlbumOrderingFactory.Create(_spec);
      var primarySortKey                = AlbumOrderingFactory.GetPrimarySortKey(_spec);
      // Only accepted albums count; matched albums are removed from this set, so only unmatched
      // ones are left to append.
      var remaining_libraryalbums       = libraryalbums.Where(x => Accepts(x)).ToSet();
      var items                         = new List<AlbumBrowserItem>();
      // visitedalbums stops one library album from being matched twice; visitedsourceids lets
      // later library albums that share a source with an item already shown be skipped as
      // equivalents.
      var visitedalbums                 = new HashSet<LibraryAlbum>();
      var visitedsourceids              = new HashSet<long>();

      foreach(ServiceProxies.BrowseService.AlbumBrowserItem i in group.items)
      {
         Api.AlbumLite? album  = null;
         LibraryAlbum?  album2 = null;

         // When no numeric id can be derived, the item stays streaming-only.
         var sooid = TinySooid.TryGet(new Sooid(i.albumId));

         if (sooid.HasValue)
         {
            var album1 = _library.GetAlbumById(sooid.Value);

            // Follows the DuplicateOf chain until an accepted album is found; e.g. if A is
            // rejected and A.DuplicateOf is an accepted B, album1 becomes B.
            while (album1 != null && !Accepts(album1))
               album1 = album1.DuplicateOf;

            album2 = album1;

            // When hidden albums are excluded, an accepted superseder replaces the matched album.
            if (!_spec.IncludeHidden && album2?.DuplicateOf is { } superseder2 && Accepts(superseder2))
               album2 = superseder2;

            // A library album already paired with an earlier item leaves this item streaming-only,
            // and album1 drops out of the remainder.
            if (album2 != null && !visitedalbums.Add(album2))
            {
               remaining_libraryalbums.Remove(album1!);
               album2 = null;
            }
         }

         if(album2 != null)
            remaining_libraryalbums.Remove(album2);

         if (album2 != null)
         {
            foreach (var id in album2.GetSourceIds())
               visitedsourceids.Add(id);
         }

         if (sooid.HasValue)
            visitedsourceids.Add(sooid.Value);

         // Streaming-only items reuse the AlbumLite that the previous Compute held under this id.
         if(album2 == null && sooid != null)
             reusealbums.TryGetValue(sooid.Value, out album);

         items.Add(new AlbumBrowserItem(i, album2, album, primarySortKey, _sortEnv));
      }

      // Quality order decides which of several equivalent albums survives, because later ones
      // whose source ids are already seen are skipped.
      foreach(var album2 in remaining_libraryalbums.InQualityOrder())
      {
         var album = album2;

         if(!_spec.IncludeHidden)
         {
            if (album?.DuplicateOf is {} superseder)
            {
               if (Accepts(superseder))
                  album = album.DuplicateOf;
            }

            if(!_spec.DisableEquivalenceBasedDuplicateHandling)
            {
               // Skips albums already emitted, including ones reached through a superseder.
               if(album != null && !visitedalbums.Add(album))
                  continue;
               
               var sourceids = album.SourceIds;

               if(sourceids.Any(visitedsourceids.Contains))
                  continue;
            }
         }

         // Source ids are recorded even when equivalence handling is disabled.
         var sourceids2 = album.SourceIds;

         foreach(var id in sourceids2)
            visitedsourceids.Add(id);

         items.Add(new AlbumBrowserItem(album,  primarySortKey, _sortEnv));
      }

      // Sorting replaces the streaming order with the comparer's order.
      items.Sort(comparer);

      _groups.Add(new PerformerAlbumsGroup(_library, items, type, collaborator_names));
   }

   /// <summary>
   /// Library-only counterpart of MergeGroup; an empty collection adds no group.
   /// </summary>
   private void AddGroup(ICollection<LibraryAlbum> set, string name, IList<string>? collaborator_names = null)
   {
      if (set.Count > 0)
      {
         var comparer       = AlbumOrderingFactory.Create(_spec);
         var primarySortKey = AlbumOrderingFactory.GetPrimarySortKey(_spec);
         var items          = new List<AlbumBrowserItem>();
         var visited        = new HashSet<LibraryAlbum>();
         var visitedIds     = new HashSet<long>();

         foreach (var album0 in set.InQualityOrder())
         {
            var album = album0;

            if (!_spec.IncludeHidden)
            {
               if (album?.DuplicateOf is {} superseder)
               {
                  if (Accepts(superseder))
                     album = album.DuplicateOf;
               }

               if (!_spec.DisableEquivalenceBasedDuplicateHandling)
               {
                  var sourceids = album.SourceIds;

                  // An album that shares any source id with an album already kept is treated as an
                  // equivalent and dropped.
                  if (sourceids.Any(visitedIds.Contains))
                     continue;
               }
            }

            if (!_spec.DisableEquivalenceBasedDuplicateHandling)
            {
               var sourceids = album.SourceIds;

               foreach (var id in sourceids)
                  visitedIds.Add(id);
            }

            // Two albums that resolve to the same superseder produce a single item.
            if (visited.Add(album))
            {
               items.Add(new AlbumBrowserItem(album, primarySortKey, _sortEnv));
            }
         }

         items.Sort(comparer);

         _groups.Add(new PerformerAlbumsGroup(_library, items, name, collaborator_names));
      }
   }

   private void Compute()
   {
      // With neither source, the groups and the filter info are left as they were.
      if (_streamingbrowser == null && _libraryperformer == null)
         return;

      WriteBarrier();

      {
         // Captures the album objects of the current groups before they are cleared, so MergeGroup
         // can reuse them.
         var reusealbums = new Dictionary<long, Api.AlbumLite>();

         foreach(var group in _groups)
         { 
            foreach(var item in group.Items)
            {
               if(item != null && item.Album != null)
                  reusealbums[item.Album.AlbumId] = item.Album;
            }
         }

         _groups.Clear();

         if (_streamingbrowser is not null)
         {
            IEnumerable<ServiceProxies.BrowseService.BrowserGroup> FindGroups(string type)
               => _streamingbrowser.groups.Where(x => x.type == type);

            // Uses the first streaming group of the type; without one, a non-empty library set
            // still becomes a library-only group.
            void Merge(string type, string apitype, HashSet<LibraryAlbum> set)
            {
               if (FindGroups(type)
                     .FirstOrDefault() is { } group)
               {
                  MergeGroup(reusealbums, group, set, apitype);
               }
               else
               {
                  if (set.Count > 0)
                     AddGroup(set, apitype);
               }
            }

            // Working copy: collaborator groups claim albums from it, and whatever is left becomes
            // AppearanceAlbums.
            var remainingalbums = _libraryappearancealbums.ToSet();
            
            Merge("mainAlbums",     "MainAlbums",     _librarymainalbums);
            Merge("otherAlbums",    "OtherAlbums",    _libraryotheralbums);
            
            Merge("bootlegs",       "Bootlegs",       _librarybootlegs);

            foreach (var group in FindGroups("withCollaboratorAlbums"))
            {
               // The performer list is read from loosely typed data; the casts throw if its shape
               // differs.
               var data               = (Dictionary<object, object>)group.data;
               var names              = new List<string>();
               var ids                = new List<long>();
         
               foreach(Dictionary<object, object> entry in (object[])data["performers"])
               {
                  var id   = TinySooid.Get(new Sooid((string)entry["performerId"]));
                  var name = (string) entry["name"];

                  ids.Add(id);
                  names.Add(name);
               }

               var ar = ids.Select(x => _library.GetPerformerById(x)).Where(x => x is not null).ToList();

               // Albums are claimed only when every listed performer resolves in the library, and
               // then only albums whose main performers include all of them; otherwise the group
               // shows streaming items only.
               if(ar.Count == ids.Count)
               {
                  var albums = remainingalbums.Where(x =>
                     ar.All(y => x.MainPerformers.Contains(y))).ToList();

                  MergeGroup(reusealbums, group, albums, "WithCollaboratorAlbums", names);

                  remainingalbums.RemoveAll(albums);
               }
               else
                  MergeGroup(reusealbums, group, EmptyLibraryAlbumSet, "WithCollaboratorAlbums", names);
            }

            // The order of these calls sets the order of the groups.
            Merge("appearanceAlbums",               "AppearanceAlbums",     remainingalbums);           
            Merge("composerAlbums",                 "ComposerAlbums",       _librarycomposeralbums);    
            Merge("productionAlbums",               "ProductionAlbums",     _libraryproductionalbums);
            Merge("compilations",                   "Compilations",         _librarycompilations);
            Merge("deemphasizedMainAlbums",         "DeemphasizedMainAlbums", _librarydeemphasizedmainalbums);
         }
         else
         { 
            void Add(string key, HashSet<LibraryAlbum> set)
            {
               if (set.Count > 0)
                  AddGroup(set, key);
            }

            Add("MainAlbums", _librarymainalbums);
            Add("OtherAlbums", _libraryotheralbums);

            Add("Bootlegs", _librarybootlegs);

            var remainingalbums = _libraryappearancealbums.ToSet();
            
            // Sorted by key so that ties in the ordering below resolve the same way each time.
            var candidateset = new SortedDictionary<string, HashSet<LibraryAlbum>>();

            foreach(var album in _libraryappearancealbums)
            {
               var arr = album.MainPerformers.ToArray();

               {
                  // Albums with more than six main performers take no part in collaborator
                  // grouping but can still end up in AppearanceAlbums.
                  if(arr.Length > 6)
                     continue;
               }

               foreach(var ar in Utils.Combinations(4, arr))
               {
                  // Empty combinations cannot name a collaboration, so they are skipped.
                  if(ar.Length == 0)
                     continue;

                  // Names are ordered by popularity, then by name, so the same performers give the
                  // same key; e.g. X with popularity 5 and Y with popularity 9 give "Y\tX".
                  var groupkey = string.Join("\t", ar.OrderByDescending(x => x.PerformerPopularity.GetValueOrDefault()).ThenBy(x => x.Name).Select(x => x.Name));
                  
                  if(!candidateset.TryGetValue(groupkey, out var newalbums))
                     candidateset[groupkey] = newalbums = [];

                  newalbums.Add(album);
               }
            }

            // Sets whose first album is not various-artists come first, then larger sets, so the
            // biggest collaborations claim albums first.
            foreach (var (key, set1) in  candidateset.OrderBy(x => x.Value.First().IsVariousArtists ? 1 : 0).ThenByDescending(x => x.Value.Count))
            {
               if (remainingalbums.Count == 0)
                  break;
               
               var albums = set1.Where(x => remainingalbums.Contains(x)).ToList();
               // A group needs more than four unclaimed albums: five qualify, four do not. Claimed
               // albums are removed so that later keys cannot reuse them.
               if (albums.Count > 4)
               { 
                  AddGroup(albums, "WithCollaboratorAlbums", key.Split(_groupkeyseparators));

                  foreach (var album in albums)
                     remainingalbums.Remove(album);
               }
            }
            
            Add("AppearanceAlbums",                 remainingalbums);
            Add("ComposerAlbums",                   _librarycomposeralbums);
            Add("ProductionAlbums",                 _libraryproductionalbums);
            Add("Compilations",                     _librarycompilations);
            Add("DeemphasizedMainAlbums",           _librarydeemphasizedmainalbums);
         }

         // When the filter excludes library entries, groups that report ExcludeInLibrary are
         // dropped.
         if (_spec.Filter.ExcludeInLibrary)
            _groups.RemoveAll(x => ((PerformerAlbumsGroup)x).ExcludeInLibrary());
      }

      // True when any accepted library album exists, whether or not it was grouped.
      var any = ((_librarymainalbums.Count + _libraryotheralbums.Count + _librarycomposeralbums.Count + _libraryproductionalbums.Count + _libraryappearancealbums.Count + _librarycompilations.Count + _librarybootlegs.Count + _librarydeemphasizedmainalbums.Count) > 0);
      var unfiltered = new HashSet<LibraryAlbum>();

      // Keeps the first album met whose source ids are all new; e.g. A with {1,2} is kept and a
      // later B with {2,3} is dropped.
      if (!_spec.DisableEquivalenceBasedDuplicateHandling)
      {
         var visited_sourceids = new HashSet<long>();

         foreach(var album in _libraryunfiltered)
         {
            var sourceids = album.SourceIds;

            if(!sourceids.Any(visited_sourceids.Contains))
            {
               unfiltered.Add(album);

               sourceids = album.SourceIds;

               foreach (var id in sourceids)
                  visited_sourceids.Add(id);
            }
         }
      }
      else
         unfiltered = _libraryunfiltered;

      // The filter info is built from every item across all groups.
      _filterinfo = new AlbumBrowserFilterInfo(_library, _libraryfilter, any, _profile, _streamingfilterinfo, _groups.SelectMany(x => x.Items).Select(x => ((AlbumBrowserItem)x)!).ToList(), unfiltered, _sortEnv, _libraryperformer, _groupkey);

      if(_libraryperformer is not null)
      { 
         bool cp = !_libraryperformer.IsClassicalComposer && _libraryperformer.Composerness             < 0.8;                                         // not a composer                                                                 
         bool cs =  _libraryperformer.IsClassicalComposer || (_libraryperformer.Classicalness           > 0.8 && _libraryperformer.Conductorness    < 0.8); // is composer, or a classical performer who is not a conductor
         bool on =  _libraryperformer.IsClassicalComposer || (_libraryperformer.Classicalness           > 0.8 && _libraryperformer.Ensembleness     < 0.8); // is composer, or a classical performer who is not an ensemble 

         // Clears the histograms that the flags above rule out; the casts require the filter info
         // to expose PerformerHistogramBrowser instances.
         if(!cp)
            ((PerformerHistogramBrowser)_filterinfo.Composers).Clear();

         if(!cs)
            ((PerformerHistogramBrowser)_filterinfo.Conductors).Clear();

         if(!on)
            ((PerformerHistogramBrowser)_filterinfo.Ensembles).Clear();
      }

      // Listeners are notified only after both the groups and the filter info are updated.
      OnChanged();
   }

   /// <summary>
   /// Null until a Compute call gets past its early return.
   /// </summary>
   public Api.AlbumBrowserFilterInfo FilterInfo
      => _filterinfo!;

   private bool Accepts(LibraryAlbum album)
      => _libraryfilter is not null && album.HasReferences && _libraryfilter.Accepts(album);

   private bool AcceptsUnfiltered(LibraryAlbum album)
      => _libraryunfilteredfilter is not null  && album.HasReferences  && _libraryunfilteredfilter.Accepts(album);

   /// <summary>
   /// An unknown key throws, so GetGroupKey must return one of these eight names.
   /// </summary>
   private void AddLibraryAlbum(LibraryAlbum album, string groupkey)
   {
      switch(groupkey)
      {
         case "MainAlbums":            _librarymainalbums           .Add(album); break;
         case "OtherAlbums":           _libraryotheralbums          .Add(album); break;
         case "Bootlegs":              _librarybootlegs             .Add(album); break;
         case "AppearanceAlbums":      _libraryappearancealbums     .Add(album); break;
         case "ComposerAlbums":        _librarycomposeralbums       .Add(album); break;
         case "ProductionAlbums":      _libraryproductionalbums     .Add(album); break;
         case "Compilations":          _librarycompilations         .Add(album); break;
         case "DeemphasizedMainAlbums":_librarydeemphasizedmainalbums.Add(album); break;
         default:                      throw new InvalidOperationException("invalid groupkey: " + groupkey);
      };
   }

   public bool ShouldUpdate(long elapsedms) 
      => true;

   /// <summary>
   /// The library sets are refilled only when there is a library performer, but Compute always
   /// runs; both phases are timed in the trace log.
   /// </summary>
   public void Rebuild()
   {
      var _sw = Stopwatch.StartNew();

      if (_libraryperformer != null)
      {
         _librarymainalbums.Clear();
         _libraryotheralbums.Clear();
         _librarycomposeralbums.Clear();
         _libraryproductionalbums.Clear();
         _libraryappearancealbums.Clear();
         _librarycompilations.Clear();
         _librarydeemphasizedmainalbums.Clear();
         _librarybootlegs.Clear();
         _libraryunfiltered.Clear();

         foreach(var album in _libraryperformer.GetAlbumBrowseCandidates())
         {
            // An album can be in the unfiltered set without passing the spec filter.
            if(AcceptsUnfiltered(album))
               _libraryunfiltered.Add(album);

            if(Accepts(album))
               AddLibraryAlbum(album, _groupkey.GetGroupKey(album));
         }
      }

      Log.WriteTrace($"[performer/albums] Rebuild() took {_sw.ElapsedMilliseconds}ms");
      _sw.Restart();
      Compute();
      Log.WriteTrace($"[performer/albums] Compute() took {_sw.ElapsedMilliseconds}ms");
      _sw.Restart();
   }

   /// <summary>
   /// Records library albums only, and does nothing when there is no library performer; the same
   /// album may be added more than once.
   /// </summary>
   public void NotifyBeginUpdate(object obj)
   {
      if(_libraryperformer == null)
         return;

      if(obj is not LibraryAlbum album)
         return;

      _dirtylibraryalbums.Add(album);
   }

   /// <summary>
   /// Removes albums that are no longer referenced from every category set. Each dirty album is
   /// then taken out of all sets and re-added under its current key if accepted, so a changed group
   /// key moves it.
   /// </summary>
   public void NotifyEndUpdates()
   {
      // Once the posted Dispose action has run, updates are ignored.
      if (_isdisposed)
         return;
      
      if (_libraryperformer == null)
         return;

      try
      { 
         var changed = false;

         HashSet<LibraryAlbum>[] albumsets =    [_librarymainalbums, _libraryotheralbums, _librarycomposeralbums, _libraryproductionalbums, _libraryappearancealbums, _librarycompilations, _librarybootlegs, _librarydeemphasizedmainalbums];

         var stalealbums = new List<LibraryAlbum>();
         var stalealbums2 = new List<LibraryAlbum>();

         foreach (var albums in albumsets)
         {
            foreach (var album in albums)
            {
               if (!album.HasReferences)
                  stalealbums.Add(album);
            }

            if (stalealbums.Count > 0)
            {
               foreach (var album in stalealbums)
                  albums.Remove(album);

               changed = true;
            }

            stalealbums.Clear();
         }

         foreach (var album in _dirtylibraryalbums.Concat(stalealbums2))
         {
            if (AcceptsUnfiltered(album))
            {
               if (_libraryunfiltered.Add(album))
                  changed = true;
            }
            else
            {
               if (_libraryunfiltered.Remove(album))
                  changed = true;
            }

            // An accepted dirty album always counts as a change, even if it returns to the same
            // set, so Compute refreshes its item.
            if (Accepts(album))
               changed = true;
            
            foreach (var albums in albumsets)
            {
               if (albums.Remove(album))
                  changed = true;
            }
            
            if (Accepts(album))
               AddLibraryAlbum(album, _groupkey.GetGroupKey(album));
         }

         if (changed)
         {
            // Compute runs only when a set changed or an accepted album was touched.
            Compute();
         }
      }
      finally
      {
         // The dirty list is cleared even if Compute throws, so the same albums are not
         // reprocessed.
         _dirtylibraryalbums.Clear();
      }
   }

   public event Action<IQuery>? Canceled;

   /// <summary>
   /// Raises Changed with this browser to every subscriber.
   /// </summary>
   public void OnChanged()
   {
      WriteBarrier();

      FireEvent(ChangedEvent, handler => handler(this));
   }

   public event Action<Api.PerformerAlbumsBrowser> Changed
   {
      add => AddHandler(ChangedEvent, value);
      remove => RemoveHandler(ChangedEvent, value);
   }

   public void Discard()
      => Dispose();

   /// <summary>
   /// The work is posted to the object's thread, and the _isdisposed check makes repeated calls
   /// raise Canceled only once.
   /// </summary>
   public void Dispose()
   {
      Post(
         () =>
         {
            if (_isdisposed)
               return;

            _isdisposed = true;
            Canceled?.Invoke(this);
         });
   }
}
