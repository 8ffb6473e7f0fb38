/*
 * Lists the album versions of one performer for the album browser. Its query delegate first checks
 * that the broker is ready, then asks the performer for albums in the current profile, using the
 * stored sources, mode, ordering and date preference, and hands the result to the callback. After
 * each run that gets past the readiness check, it creates or reinitialises an AlbumFocusStats from
 * the focus criteria. Discard disposes that stats object before the base teardown.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using System.Collections.Generic;

namespace Zalsabex.Client.Models
{
    public class AlbumVersionsBrowser : Browser<AlbumLiteVersions, AlbumFocus>
    {
        private AlbumFocusStats _stats;
        private Performer _performer;
        private List<MediaSource> _sources;
        private GetAlbumsMode _mode;
        private AlbumOrdering _ordering;
        private OrderingDirection _direction;
        private AlbumDatePreference _datepref;

        public AlbumVersionsBrowser(RootBase root) : base(root)
        {
            HookBrokerReady();
            HookShowHidden();
        }

        /// <summary>
        /// Chains to the root-only constructor, so the hooks are set up before the query settings
        /// are stored.
        /// </summary>
        public AlbumVersionsBrowser(RootBase root, Performer performer, List<MediaSource> sources, GetAlbumsMode mode, AlbumOrdering ordering, OrderingDirection direction, AlbumDatePreference datepref) : this(root)
        {
            _performer = performer;
            _mode = mode;
            _ordering = ordering;
            _direction = direction;
            _sources = sources;
            _datepref = datepref;
        }

        /// <summary>
        /// Criteria for the stats object. They are built from the focus and the current show-hidden
        /// setting, so they do not carry the performer, sources or ordering that the query uses.
        /// </summary>
        public AlbumQueryCriteria ToQueryCriteria()
        {
            var c = Focus.ToQueryCriteria();
            c.IncludeHidden = RootBase.Instance.ShowHidden;
            return c;
        }

        protected override QueryMethodDelegate QueryMethod => (cb) =>
        {
            if (!_root.BrokerReady)
            {
                cb(Status.NotLoggedIn);
                return;
            }

            if (_performer != null)
            {
                // ExcludeIsInLibrary is the inverse of whether Library is among the sources. With
                // Library among them it is false; otherwise it is true. The hidden-items and
                // language settings are read from the root on each run.
                _performer.GetAlbums(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, _sources, _mode, new PerformerAlbumQueryCriteria()
                {
                    Ordering = new AlbumQueryOrdering { Ordering = _ordering, Direction = _direction, AlbumDatePreference = _datepref },
                    IncludeHidden = RootBase.Instance.ShowHidden,
                    ExcludeIsInLibrary = !_sources.Contains(MediaSource.Library),
                    LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences,
                    UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag
                }, (result) =>
                {
                    if (result.IsSuccess)
                    {
                        var q = result.Value;
                    }

                    cb(result);
                });
            }
            else
            {
                cb(new Result<Query<AlbumLiteVersions>>(Status.NotImplemented, "Non-performer queries are not implemented"));
            }

            // Reached on either branch after the query has been issued, but not after the
            // not-ready return. An existing stats object is reused through Init rather than
            // replaced.
            if (_stats != null)
            {
                _stats.Init(ToQueryCriteria());
            }
            else
            {
                _stats = new AlbumFocusStats(_root, ToQueryCriteria());
            }
        };

        protected override AlbumFocus CreateDefaultFocusRequest()
        {
            return new AlbumFocus();
        }

        public override void Discard()
        {
            // Nulling after Dispose keeps property_stats from returning a disposed object, and a
            // later query run would build a new one.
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
