/*
 * Feeds a paging browser with albums from one of three broker queries, picked by the constructor
 * used: a performer's albums, albums related to one album, or a library-wide query built from the
 * current focus. Every query run also refreshes a statistics object from the focus criteria,
 * creating it on the first run and re-initializing it afterwards. Discard disposes those
 * statistics before the base discard. When the broker is not ready, the callback gets NotLoggedIn
 * and nothing else happens.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// Pages albums either for a performer, related to one album, or from the whole library, with
    /// running statistics.
    /// </summary>
    public class AlbumBrowser : Browser<AlbumLite, AlbumFocus>
    {
        /// <summary>
        /// Null until the first query runs; Discard disposes it and sets it back to null, so
        /// property_stats can return null.
        /// </summary>
        private AlbumFocusStats _stats;

        /// <summary>
        /// Set only by the album constructor; when this and _performer are both null, the query
        /// falls through to the whole library.
        /// </summary>
        private Album _album;
        private Performer _performer;

        /// <summary>
        /// Besides choosing the source for non-library items, any value other than Library sets
        /// ExcludeIsInLibrary in the performer and album queries.
        /// </summary>
        private MediaSource _source;
        private GetAlbumsMode _mode;

        /* used only when album or performer are provided */
        private AlbumOrdering _ordering;
        private OrderingDirection _direction;
        private AlbumDatePreference _datepref;

        /// <summary>
        /// Both overloads chain here, so the broker-ready and show-hidden hooks are registered
        /// whichever way the browser is built.
        /// </summary>
        public AlbumBrowser(RootBase root) : base(root)
        {
            HookBrokerReady();
            HookShowHidden();
        }

        public AlbumBrowser(RootBase root, Album album, GetAlbumsMode mode, AlbumOrdering ordering, OrderingDirection direction, AlbumDatePreference datepref) : this(root)
        {
            _album = album;
            _mode = mode;
            _ordering = ordering;
            _direction = direction;
            _datepref = datepref;
        }

        public AlbumBrowser(RootBase root, Performer performer, MediaSource source, GetAlbumsMode mode, AlbumOrdering ordering, OrderingDirection direction, AlbumDatePreference datepref) : this(root)
        {
            _performer = performer;
            _mode = mode;
            _ordering = ordering;
            _direction = direction;
            _source = source;
            _datepref = datepref;
        }

        /// <summary>
        /// Reads show-hidden and language preferences at call time, so a changed setting takes
        /// effect on the next query and stats refresh.
        /// </summary>
        public AlbumQueryCriteria ToQueryCriteria()
        {
            var c = Focus.ToQueryCriteria();
            c.IncludeHidden = RootBase.Instance.ShowHidden;
            c.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;

            return c;
        }

        protected override QueryMethodDelegate QueryMethod => (cb) =>
        {
            // Checked before the profile lookup below, which needs a ready broker; the early
            // return also skips creating or refreshing stats.
            if (!_root.BrokerReady)
            {
                cb(Status.NotLoggedIn);
                return;
            }

            if (_performer != null)
            {
                // Performers from the library query the library; any other source queries the
                // browser's own source.
                _performer.GetAlbums(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, _performer.Source == MediaSource.Library ? MediaSource.Library : _source, _mode, new PerformerAlbumQueryCriteria()
                {
                    Ordering = new AlbumQueryOrdering { Ordering = _ordering, Direction = _direction, AlbumDatePreference = _datepref },
                    IncludeHidden = RootBase.Instance.ShowHidden,
                    ExcludeIsInLibrary = !(_source == MediaSource.Library),
                    LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences
                }, cb);
            }
            else if (_album != null)
            {
                // Same source rule as for performers, decided by the album's own source.
                _album.GetAlbums(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, _album.Source == MediaSource.Library ? MediaSource.Library : _source, _mode, new PerformerAlbumQueryCriteria()
                {
                    Ordering = new AlbumQueryOrdering { Ordering = _ordering, Direction = _direction, AlbumDatePreference = _datepref },
                    IncludeHidden = RootBase.Instance.ShowHidden,
                    ExcludeIsInLibrary = !(_source == MediaSource.Library),
                    LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences
                }, cb);
            }
            else
            {
                // Only this path uses the focus criteria; the other two ignore the focus.
                _root.Broker.Library.AlbumQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, ToQueryCriteria(), cb);
            }

            // Statistics always follow the focus criteria, even when the query above came from a
            // performer or album.
            if (_stats != null)
            {
                _stats.Init(ToQueryCriteria());
            }
            else
            {
                // The first run builds the stats object; later runs reuse it through Init rather
                // than allocating a new one.
                _stats = new AlbumFocusStats(_root, ToQueryCriteria());
            }
        };

        protected override AlbumFocus CreateDefaultFocusRequest()
        {
            return new AlbumFocus();
        }

        /// <summary>
        /// Clearing _stats after disposing means a query run after Discard would build fresh stats
        /// instead of reusing the disposed object.
        /// </summary>
        public override void Discard()
        {
            if (_stats != null)
            {
                _stats.Dispose();
                _stats = null;
            }

            base.Discard();
        }

        public AlbumFocusStats property_stats => _stats;
    }
}
