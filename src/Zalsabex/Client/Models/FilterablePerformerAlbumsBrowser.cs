/*
 * Keeps the filter and ordering state for one performer's album list and turns it into a broker
 * query when Load is called. Each property setter stores its value and raises Changed. BuildSpec
 * reads the settings and the Filterable collections only inside Load, so nothing reaches the
 * broker until Load runs again. A successful load replaces the held broker browser and its
 * PerformerAlbumsBrowser wrapper, moves the Changed subscription to the new broker browser, and
 * raises Changed. Discard detaches and releases what the last load produced, and makes a load
 * still in flight throw its result away.
 */
using System;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// _library, _profile and LoadState are not declared here and come from FilterableBrowser,
    /// which receives library and profile through the constructor.
    /// </summary>
    public class FilterablePerformerAlbumsBrowser : FilterableBrowser
    {
        // Constructor args

        private readonly PerformerLite _performer;



        /// <summary>
        /// Client wrapper around the broker browser from the latest successful load. It is null
        /// until then, and each reload discards the old wrapper before replacing it.
        /// </summary>
        private PerformerAlbumsBrowser _browser;

        /// <summary>
        /// Broker browser from the latest successful load. It is kept so its Changed event can be
        /// unsubscribed on reload or Discard and so FilterInfo can expose its filter info. When it
        /// is replaced, this class only unsubscribes from it.
        /// </summary>
        private Zalsabex.Broker.Api.PerformerAlbumsBrowser _brokerbrowser;



        /// <summary>
        /// Set only by Discard and never cleared. A load callback that arrives afterwards checks it
        /// and discards its result instead of attaching it.
        /// </summary>
        private bool _isdead;



        /// <summary>
        /// Forwards any change of the broker browser as this object's own Changed and ignores which
        /// browser sent it. Subscribers therefore see setting changes and data changes through the
        /// same event.
        /// </summary>
        private void ev_broker_changed(
            Zalsabex.Broker.Api.PerformerAlbumsBrowser a
            )
        {

            this.OnChanged();

        }



        public Filterable<string> Genres { get; } = new(true);

        /// <summary>
        /// Like the other Filterable collections below, read by BuildSpec through ToRequireList and
        /// ToExcludeList only when Load runs. This class does not subscribe to their changes, so
        /// editing one raises no Changed here and only affects the next Load.
        /// </summary>
        public Filterable<GenreLite> GenreObjects { get; } = new(true);

        public Filterable<string> Groups { get; } = new(true);

        public Filterable<string> Qualities { get; } = new(true);

        public Filterable<string> Labels { get; } = new(true);

        public Filterable<string> Roles { get; } = new(true);

        public Filterable<MediaSource> Sources { get; } = new(true);

        public Filterable<PerformerLite> Composers { get; } = new(true);

        public Filterable<PerformerLite> Conductors { get; } = new(true);

        public Filterable<PerformerLite> Ensembles { get; } = new(true);

        public Filterable<PerformerLite> Performers { get; } = new(true);

        public Filterable<PerformerLite> Producers { get; } = new(false);






        /// <summary>
        /// Stores only the performer; no request is made until Load is called.
        /// </summary>
        public FilterablePerformerAlbumsBrowser(Library library, Profile profile, PerformerLite performer) : base(library, profile)
        {

            _performer = performer;

        }



        /// <summary>
        /// Starts a broker query for this performer, built from the settings as they are at call
        /// time. cb_loaded may be null. It runs only after a successful result that was not
        /// discarded. A failure leaves the previous browser and broker browser in place.
        /// </summary>
        public void Load(Action cb_loaded)
        {

            // Set before the request. It ends as Loaded or ErrorUnknown in the callback, except
            // when a success arrives after Discard, which leaves it at Loading.
            LoadState.LoadStatusEnum = Client.LoadState.StatusEnum.Loading;



            // BuildSpec runs here, so settings changed after this call are not part of this
            // request.
            _library.BrowsePerformerAlbums(_profile, _performer, BuildSpec(), new ResultCallback<Zalsabex.Broker.Api.PerformerAlbumsBrowser>(result =>
            {

                if (result.IsSuccess == true)
                {

                    // A result arriving after Discard is released right away and never attached,
                    // so a discarded object gains no new subscription or wrapper.
                    if (_isdead)
                    {

                        result.Value.Discard();

                        return;
                    }


                    LoadState.LoadStatusEnum = Client.LoadState.StatusEnum.Loaded;



                    // Detach from the previous broker browser before replacing it. Without this,
                    // its changes would keep raising Changed on this object after a reload.
                    if (_brokerbrowser is not null)
                    {

                        _brokerbrowser.Changed -= this.ev_broker_changed;

                    }



                    _brokerbrowser = result.Value;

                    _brokerbrowser.Changed += this.ev_broker_changed;


                    // The old wrapper is discarded only once the new result has arrived, so
                    // Browser returns the old data for the whole wait.
                    if (_browser != null)
                        _browser.Discard();

                    _browser = new PerformerAlbumsBrowser(result.Value);

                    // Raised after both fields are replaced, so handlers that read Browser or
                    // FilterInfo see the new result.
                    this.OnChanged(); // In case there are no changes to the sections


                    // Called last, after the fields are swapped and the Changed handlers have run.
                    if (cb_loaded != null)
                        cb_loaded();

                }
                else
                {

                    // Failure keeps the previous browsers and does not call cb_loaded. This branch
                    // also runs when the object was already discarded.
                    LoadState.LoadStatusEnum = Client.LoadState.StatusEnum.ErrorUnknown;

                }

            }));

        }





        /// <summary>
        /// Null until the first successful load, and afterwards taken from the current broker
        /// browser.
        /// </summary>
        public Zalsabex.Broker.Api.AlbumBrowserFilterInfo FilterInfo
        {

            get { return _brokerbrowser?.FilterInfo; }

        }



        /// <summary>
        /// Null until the first successful load. Each reload puts a new instance here, so a caller
        /// still holding the old one holds a discarded wrapper.
        /// </summary>
        public PerformerAlbumsBrowser Browser
        {

            get => _browser;

        }



        /// <summary>
        /// Snapshot of the current settings as a broker query. Filter = { ... } has no new, so it
        /// sets members on the Filter object the AlbumBrowserSpec already holds, and that object
        /// must be non-null. Each Filterable contributes a require list and an exclude list, paired
        /// with its CriteriaMode where one exists; Groups, Qualities and Sources send no mode.
        /// UiLanguage is null when no current language is set.
        /// </summary>
        private AlbumBrowserSpec BuildSpec()
        {

            return new AlbumBrowserSpec
            {

                DiscographyVersion = 2,

                UiLanguage = Client.RootBase.Instance.Languages.CurrentLanguage?.Tag,

                LanguagePreferences = Client.RootBase.Instance.Localization.LanguagePreferences,

                Ordering = Ordering,

                OrderingIsAscending = OrderingIsAscending,

                IncludeHidden = IncludeHidden,

                DisableEquivalenceBasedDuplicateHandling = DisableEquivalenceBasedDuplicateHandling,

                Filter =

                {
                    TextFilter = TextFilter,

                    RequireInLibrary =  RequireInLibrary,

                    ExcludeInLibrary =  ExcludeInLibrary,

                    RequireIsFavorite = RequireIsFavorite,

                    RequireIsPlayed = RequireIsPlayed,

                    RequireIsLive = RequireIsLive,

                    GenresMode = _genres_mode,

                    RequireGenres = GenreObjects.ToRequireList(),

                    ExcludeGenres = GenreObjects.ToExcludeList(),

                    RequireGroups = Groups.ToRequireList(),

                    ExcludeGroups = Groups.ToExcludeList(),

                    RequireQualities = Qualities.ToRequireList(),

                    ExcludeQualities = Qualities.ToExcludeList(),

                    RolesMode = _roles_mode,

                    RequireRoles = Roles.ToRequireList(),

                    ExcludeRoles = Roles.ToExcludeList(),

                    RequireSources = Sources.ToRequireList(),

                    ExcludeSources = Sources.ToExcludeList(),

                    LabelsMode = _labels_mode,

                    RequireLabels = Labels.ToRequireList(),

                    ExcludeLabels = Labels.ToExcludeList(),

                    ComposersMode = _composers_mode,

                    RequireComposers = Composers.ToRequireList(),

                    ExcludeComposers = Composers.ToExcludeList(),

                    ConductorsMode = _conductors_mode,

                    RequireConductors = Conductors.ToRequireList(),

                    ExcludeConductors = Conductors.ToExcludeList(),

                    EnsemblesMode = _ensembles_mode,

                    RequireEnsembles = Ensembles.ToRequireList(),

                    ExcludeEnsembles = Ensembles.ToExcludeList(),

                    PerformersMode = _performers_mode,

                    RequirePerformers = Performers.ToRequireList(),

                    ExcludePerformers = Performers.ToExcludeList(),

                    ProducersMode = _producers_mode,

                    RequireProducers = Producers.ToRequireList(),

                    ExcludeProducers = Producers.ToExcludeList()

                }

            };

        }



        string _ordering;

        /// <summary>
        /// Sent unchanged as the spec's Ordering. Like every setter below, it raises Changed even
        /// when the value is the same, and it does not reload by itself.
        /// </summary>
        public string Ordering

        {

            get
            {

                return _ordering;

            }

            set
            {

                _ordering = value;

                OnChanged();

            }

        }



        bool _ascending;

        public bool OrderingIsAscending

        {

            get
            {

                return _ascending;

            }

            set
            {

                _ascending = value;

                OnChanged();

            }

        }



        /// <summary>
        /// This and the boolean flags below default to false until set.
        /// </summary>
        bool _includehidden;

        public bool IncludeHidden

        {

            get
            {

                return _includehidden;

            }

            set
            {

                _includehidden = value;

                OnChanged();

            }

        }



        bool _disableequivalencebasedduplicatehandling;

        public bool DisableEquivalenceBasedDuplicateHandling

        {

            get
            {

                return _disableequivalencebasedduplicatehandling;

            }

            set
            {

                _disableequivalencebasedduplicatehandling = value;

                OnChanged();

            }

        }



        string _text_filter;

        public string TextFilter

        {

            get
            {

                return _text_filter;

            }

            set
            {

                _text_filter = value;

                OnChanged();

            }

        }



        bool _require_in_library;

        /// <summary>
        /// Nothing here stops RequireInLibrary and ExcludeInLibrary from both being true; both are
        /// sent as set.
        /// </summary>
        public bool RequireInLibrary

        {

            get
            {

                return _require_in_library;

            }

            set
            {

                _require_in_library = value;

                OnChanged();

            }

        }



        bool _exclude_in_library;

        public bool ExcludeInLibrary

        {

            get
            {

                return _exclude_in_library;

            }

            set
            {

                _exclude_in_library = value;

                OnChanged();

            }

        }



        bool _require_is_favorite;

        public bool RequireIsFavorite

        {

            get
            {

                return _require_is_favorite;

            }

            set
            {

                _require_is_favorite = value;

                OnChanged();

            }

        }



        bool _require_is_played;

        public bool RequireIsPlayed

        {

            get
            {

                return _require_is_played;

            }

            set
            {

                _require_is_played = value;

                OnChanged();

            }

        }



        bool _require_is_live;

        public bool RequireIsLive

        {

            get
            {

                return _require_is_live;

            }

            set
            {

                _require_is_live = value;

                OnChanged();

            }

        }



        /// <summary>
        /// Holds default(CriteriaMode) until set. The mode fields are read directly by BuildSpec,
        /// each paired with its Filterable collection.
        /// </summary>
        Zalsabex.Broker.Api.CriteriaMode _genres_mode;

        public Zalsabex.Broker.Api.CriteriaMode GenresMode

        {

            get
            {

                return _genres_mode;

            }

            set
            {

                _genres_mode = value;

                OnChanged();

            }

        }



        Zalsabex.Broker.Api.CriteriaMode _performers_mode;

        public Zalsabex.Broker.Api.CriteriaMode PerformersMode

        {

            get
            {

                return _performers_mode;

            }

            set
            {

                _performers_mode = value;

                OnChanged();

            }

        }



        Zalsabex.Broker.Api.CriteriaMode _composers_mode;

        public Zalsabex.Broker.Api.CriteriaMode ComposersMode

        {

            get
            {

                return _composers_mode;

            }

            set
            {

                _composers_mode = value;

                OnChanged();

            }

        }



        Zalsabex.Broker.Api.CriteriaMode _producers_mode;

        public Zalsabex.Broker.Api.CriteriaMode ProducersMode

        {

            get
            {

                return _producers_mode;

            }

            set
            {

                _producers_mode = value;

                OnChanged();

            }

        }



        Zalsabex.Broker.Api.CriteriaMode _conductors_mode;

        public Zalsabex.Broker.Api.CriteriaMode ConductorsMode

        {

            get
            {

                return _conductors_mode;

            }

            set
            {

                _conductors_mode = value;

                OnChanged();

            }

        }



        Zalsabex.Broker.Api.CriteriaMode _ensembles_mode;

        public Zalsabex.Broker.Api.CriteriaMode EnsemblesMode

        {

            get
            {

                return _ensembles_mode;

            }

            set
            {

                _ensembles_mode = value;

                OnChanged();

            }

        }



        Zalsabex.Broker.Api.CriteriaMode _roles_mode;

        public Zalsabex.Broker.Api.CriteriaMode RolesMode

        {

            get
            {

                return _roles_mode;

            }

            set
            {

                _roles_mode = value;

                OnChanged();

            }

        }



        Zalsabex.Broker.Api.CriteriaMode _labels_mode;

        public Zalsabex.Broker.Api.CriteriaMode LabelsMode

        {

            get
            {

                return _labels_mode;

            }

            set
            {

                _labels_mode = value;

                OnChanged();

            }

        }



        /// <summary>
        /// Single raise point for the setters, the broker browser's changes and Load. With no
        /// subscribers it does nothing.
        /// </summary>
        private void OnChanged()
        {

            Changed?.Invoke(this);

        }



        /// <summary>
        /// Handlers run synchronously inside setters and the load callback. A handler that sets a
        /// property here raises Changed again before the first raise returns.
        /// </summary>
        public event Action<Client.Models.FilterablePerformerAlbumsBrowser> Changed;



        /// <summary>
        /// A second call returns at the first check. The order of steps is: stop forwarding broker
        /// changes, discard the wrapper, then clean up the filter info. The fields keep their
        /// references, so Browser and FilterInfo still return the released objects afterwards.
        /// </summary>
        public void Discard()
        {

            if (_isdead)
                return;

            _isdead = true;



            if (_brokerbrowser is not null)
            {

                _brokerbrowser.Changed -= this.ev_broker_changed;

            }



            if (_browser != null)
                _browser.Discard();



            // Runs only when a load has succeeded and its broker browser exposes filter info.
            if (_brokerbrowser?.FilterInfo is not null)
            {

                brooexposure_BROKERAlbumBrowserFilterInfo.CleanUpAttachedProperties(_brokerbrowser.FilterInfo);

            }

        }



    }
}
