/*
 * Builds the home screen's four featured lists from a library: randomly picked composers and main
 * performers, the most recently imported albums, and a random set of genre styles. The constructor
 * fills all four lists once. EndMutation then prunes entries whose performer or album has no
 * references left, recomputes the recent-imports list, and fires Changed if anything differed.
 * Dispose posts a step that marks the object disposed and empties the lists, after which
 * EndMutation returns at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music
{
    using Api = Zalsabex.Broker.Api;
    public class HomeResult : SharedObject<HomeResult, MediaThread> , Eldelin.Broker.Api.HomeResult, IDisposable
    {
        public void EndMutation()
        {
            if (_isdisposed)
                return;

            // Remove anything from the lists that is no longer referenced
            var count = 0;
            // The casts require every featured performer and album to be a LibraryPerformer or
            // LibraryAlbum; each RemoveAll count adds to the change total.
            count += _composers.RemoveAll(x => !((LibraryPerformer)x.Performer).HasReferences);
            count += _mainperformers.RemoveAll(x => !((LibraryPerformer)x.Performer).HasReferences);
            count += _styles.RemoveAll(x => !((LibraryAlbum)x.FeaturedAlbum.Album).HasReferences);
            var newraa = Home_GetRecentlyImportedAlbums(_library, _params.MaxCount).ToList();
            var raachanged = false;
            // The recent list is replaced when its length differs or any position holds a
            // different album object, compared by reference.
            if (newraa.Count == _recentlyimportedalbums.Count)
            {
                for (int i = 0; i < newraa.Count; i++)
                {
                    if (newraa[i].Album != _recentlyimportedalbums[i].Album)
                    {
                        raachanged = true;
                        break;
                    }
                }
            }
            else
                raachanged = true;
            if (raachanged == true)
            {
                _recentlyimportedalbums.Replace(newraa);
                // A replaced list counts as one change, so Changed fires once however many entries
                // moved.
                ++count;
            }
            if (count > 0)
                OnChanged();
        }

        public HomeResult(Library library, Api.GetHomeDataParameters p)
        {
            _params = p;
            _library = library;
            _composers.Replace(Home_GetComposers(_library, _params.MaxCount));
            _mainperformers.Replace(Home_GetMainPerformers(_library, _params.MaxCount));
            _recentlyimportedalbums.Replace(Home_GetRecentlyImportedAlbums(_library, _params.MaxCount));
            _styles.Replace(Home_GetStyles(_library, _params.MaxCount));
        }

        public void Dispose()
        {
            // The flag and the clearing run as a posted action, not inline, so they take effect
            // when the posted work runs.
            Post(() =>
            {
                _isdisposed = true;
                _composers.Clear();
                _mainperformers.Clear();
                _recentlyimportedalbums.Clear();
                _styles.Clear();
            });
        }

        private readonly Library _library;
        private bool _isdisposed = false;
        private Api.GetHomeDataParameters _params;

        private IEnumerable<Api.FeaturedPerformer> Home_GetComposers(Library library, int maxretcount)
        {
            var tmp = new List<LibraryPerformer>();
            foreach (var performer in library.Index.Performers)
            {
                if (performer.IsComposerInteresting && performer.MainImage != null)
                    tmp.Add(performer);
            }
            var retval = new List<Api.FeaturedPerformer>();

            // Each pick removes its candidate from tmp, so none is picked twice; with 3 candidates
            // and a max of 5, all 3 come back in random order.
            var rand = new Random();

            while (retval.Count < maxretcount && tmp.Count > 0)
            {
                var index = rand.Next(tmp.Count);
                var performer = tmp[index];
                tmp.RemoveAt(index);

                retval.Add(library.GetFeaturedPerformer(performer));
            }
            return retval;
        }

        private IEnumerable<Api.FeaturedPerformer> Home_GetMainPerformers(Library library, int maxretcount)
        {
            var tmp = new List<LibraryPerformer>();
            foreach (var performer in library.Index.Performers)
            {
                // Only performers with at least one main-performer album and a main image qualify;
                // picking then works as in Home_GetComposers.
                if (performer.MainPerformerAlbumCount > 0 && performer.MainImage != null)
                    tmp.Add(performer);
            }
            var retval = new List<Api.FeaturedPerformer>();

            var rand = new Random();

            while (retval.Count < maxretcount && tmp.Count > 0)
            {
                var index = rand.Next(tmp.Count);
                var performer = tmp[index];
                tmp.RemoveAt(index);

                retval.Add(library.GetFeaturedPerformer(performer));
            }
            return retval;
        }

        private IEnumerable<Api.FeaturedAlbum> Home_GetRecentlyImportedAlbums(Library library, int maxretcount)
        {
            // Albums come from the index in import-date order; hidden ones are skipped before the
            // first maxretcount are taken, and the list is materialized so EndMutation can compare
            // it by index.
            var comp = new LibraryAlbumComparerAdapter(new AlbumImportDateOrdering(new SortEnv(), false));
            return library.Index.GetOrderedAlbums(comp)
                .Where(a => !a.IsHidden)
                .Take(maxretcount)
                .Select(a => library.GetFeaturedAlbum(a, true))
                .ToList();
        }

        private IEnumerable<Api.FeaturedStyle> Home_GetStyles(Library library, int maxretcount)
        {
            var tmp = new Dictionary<LibraryGenre, List<Api.AlbumLite>>();

            foreach (LibraryAlbum album in library.Index.Albums)
            {
                if (album.IsHidden)
                    continue;

                // An album is filed under each of its non-top-level genres, so one album can back
                // several genres.
                foreach (var genre in album.Genres.Where(x => !x.IsToplevel))
                {
                    List<Api.AlbumLite> li;
                    if (!tmp.TryGetValue(genre, out li))
                        tmp[genre] = li = new List<Api.AlbumLite>();
                    li.Add(album);
                }
            }
            var retval = new List<Api.FeaturedStyle>();

            // Only genres with more than 5 albums are kept, largest first.
            var pairs = tmp.Where(kvp => kvp.Value.Count > 5).OrderByDescending(kvp => kvp.Value.Count).ToList();

            // There's not enough data for this random thing to make sense.
            if(pairs.Count < 2 * 6)
                return retval;

            // With fewer than 12 qualifying genres the result is empty, so even 11 genres of 6
            // albums each yield nothing.
            var rand = new Random();
            while (retval.Count < maxretcount && pairs.Count > 0)
            {
                // Indices are drawn over the list sorted by album count, so any lean toward the
                // front favors larger genres; each chosen genre is removed so it cannot repeat,
                // and one random album from it is featured.
                var index = rand.NextLeanTowardsFront(pairs.Count);
                var pair = pairs[index];
                pairs.RemoveAt(index);

                var albums = pair.Value;
                var albumindex = rand.Next(albums.Count);
                var album = albums[albumindex];
                albums.RemoveAt(albumindex);

                retval.Add(new Api.FeaturedStyle()
                {
                    FeaturedGenre = library.GetFeaturedGenre(_params, pair.Key.Name),
                    FeaturedAlbum = library.GetFeaturedAlbum(album, false)
                });
            }
            return retval;
        }

        public Api.DataList<Api.FeaturedPerformer> Composers { get { return _composers; } }
        public Api.DataList<Api.FeaturedPerformer> MainPerformers { get { return _mainperformers; } }
        public Api.DataList<Api.FeaturedAlbum> RecentlyImportedAlbums { get { return _recentlyimportedalbums; } }
        public Api.DataList<Api.FeaturedStyle> Styles { get { return _styles; } }

        /// <summary>
        /// The lists are created once and refilled through Replace, so the DataList objects handed
        /// out by the properties stay the same across updates.
        /// </summary>
        private readonly SharedList<Api.FeaturedPerformer> _composers = new SharedList<Api.FeaturedPerformer>();
        private readonly SharedList<Api.FeaturedPerformer> _mainperformers = new SharedList<Api.FeaturedPerformer>();
        private readonly SharedList<Api.FeaturedAlbum> _recentlyimportedalbums = new SharedList<Api.FeaturedAlbum>();
        private readonly SharedList<Api.FeaturedStyle> _styles = new SharedList<Api.FeaturedStyle>();

        /// <summary>
        /// MemberwiseClone is shallow, so a copy shares the same four lists with the original.
        /// </summary>
        protected override HomeResult Copy()
        {
            return (HomeResult)this.MemberwiseClone();
        }

        internal void OnChanged()
        {
            // The barrier runs before handlers are notified with this instance.
            WriteBarrier();
            FireEvent(ChangedEvent, h => h(this));
        }

        public event Action<Eldelin.Broker.Api.HomeResult> Changed
        {
            add { AddHandler(ChangedEvent, value); }
            remove { RemoveHandler(ChangedEvent, value); }
        }

        private static readonly Event<Action<Eldelin.Broker.Api.HomeResult>> ChangedEvent = new Event<Action<Eldelin.Broker.Api.HomeResult>>();

    }
}
