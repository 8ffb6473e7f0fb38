/*
 * Holds the filter, grouping and ordering state for one performer's track list and sends it to the
 * broker as a TrackBrowserSpec whenever Load runs. The result is wrapped in a
 * PerformerTracksBrowser. Setters only store a value and raise Changed. The spec is built inside
 * Load, so edits reach the broker only on the next Load. A successful load swaps the broker
 * browser and the wrapper and moves the Changed subscription across. GetSections derives section
 * keys from the loaded groups for date and title orderings. Discard releases the current result
 * and makes a load still in flight drop its result.
 */
using System;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// _library, _profile and LoadState come from FilterableBrowser. Compared with the album
    /// variant, this class adds Grouping, RequireIsCompletePerformance and the work, period, form
    /// and instrumentation criteria, and it has no Groups collection.
    /// </summary>
    public class FilterablePerformerTracksBrowser : FilterableBrowser
    {
        // Constructor args

        private readonly PerformerLite _performer;



        /// <summary>
        /// Wrapper over the latest successful result; null until then. GetSections returns null
        /// while it is null.
        /// </summary>
        private PerformerTracksBrowser _browser;

        /// <summary>
        /// Latest broker browser. It is kept to unsubscribe from its Changed event on reload or
        /// Discard and to expose its FilterInfo.
        /// </summary>
        private Zalsabex.Broker.Api.PerformerTracksBrowser _brokerbrowser;



        /// <summary>
        /// Set only by Discard and never cleared. A late load callback uses it to drop its result.
        /// </summary>
        private bool _isdead;



        /// <summary>
        /// Relays broker data changes through this object's Changed, ignoring the sender.
        /// </summary>
        private void ev_broker_changed(
            Zalsabex.Broker.Api.PerformerTracksBrowser a
            )
        {

            this.OnChanged();

        }



        public Filterable<string> Genres { get; } = new(true);

        /// <summary>
        /// The collections from here on are read by BuildSpec only when Load runs. This class does
        /// not subscribe to them, so editing them raises no Changed here.
        /// </summary>
        public Filterable<GenreLite> GenreObjects { get; } = new(true);

        public Filterable<string> Qualities { get; } = new(true);

        public Filterable<string> Labels { get; } = new(true);

        public Filterable<string> Roles { get; } = new(true);

        public Filterable<MediaSource> Sources { get; } = new(true);

        public Filterable<PerformerLite> Composers { get; } = new(true);

        public Filterable<WorkLite> Works { get; } = new(true);

        public Filterable<PerformerLite> Conductors { get; } = new(true);

        public Filterable<PerformerLite> Ensembles { get; } = new(true);

        public Filterable<PerformerLite> Performers { get; } = new(true);

        public Filterable<PerformerLite> Producers { get; } = new(true);

        public Filterable<string> Periods { get; } = new(true);

        public Filterable<string> Forms { get; } = new(true);

        public Filterable<string> Instrumentations { get; } = new(true);






        /// <summary>
        /// Stores only the performer; no request is made until Load.
        /// </summary>
        public FilterablePerformerTracksBrowser(Library library, Profile profile, PerformerLite performer) : base(library, profile)
        {

            _performer = performer;

        }



        /// <summary>
        /// cb_loaded may be null and runs only after a successful result that was not discarded. On
        /// failure the previous browsers stay in place.
        /// </summary>
        public void Load(Action cb_loaded)
        {

            // Ends as Loaded or ErrorUnknown in the callback, except for a success after Discard,
            // which leaves it at Loading.
            LoadState.LoadStatusEnum = Client.LoadState.StatusEnum.Loading;

            // The spec is built now, so later setting changes are not part of this request.
            _library.BrowsePerformerTracks(_profile, _performer, BuildSpec(), new ResultCallback<Zalsabex.Broker.Api.PerformerTracksBrowser>(result =>
            {

                if (result.IsSuccess == true)
                {

                    // After Discard, a successful result is released at once and never subscribed
                    // or wrapped.
                    if (_isdead)
                    {

                        result.Value.Discard();

                        return;
                    }


                    LoadState.LoadStatusEnum = Client.LoadState.StatusEnum.Loaded;



                    // Must come before the swap. Otherwise the old broker browser would keep
                    // raising Changed here.
                    if (_brokerbrowser is not null)
                    {

                        _brokerbrowser.Changed -= this.ev_broker_changed;

                    }



                    _brokerbrowser = result.Value;

                    _brokerbrowser.Changed += this.ev_broker_changed;


                    // The old wrapper stays usable until the new result arrives, then is
                    // discarded.
                    if (_browser != null)
                        _browser.Discard();

                    _browser = new PerformerTracksBrowser(result.Value);

                    // Raised after both fields are set, so handlers see the new Browser and
                    // FilterInfo.
                    this.OnChanged(); // In case there are no changes to the sections


                    // Called only after the state is updated and Changed has been raised.
                    if (cb_loaded != null)
                        cb_loaded();

                }
                else
                {

                    // cb_loaded is not called, and the old browsers are kept. This branch also
                    // runs after Discard.
                    LoadState.LoadStatusEnum = Client.LoadState.StatusEnum.ErrorUnknown;

                }

            }));

        }



        /// <summary>
        /// Returns null before the first successful load, or when Ordering is not one of the four
        /// values checked below. offset is passed through unchanged. Each group's key comes from
        /// its first item, so each group needs at least one item, and a null SortKey throws in
        /// either branch.
        /// </summary>
        public IDataSource GetSections(int offset)
        {

            if (_browser == null)
                return null;



            // Ordering is compared case-sensitively, so "date" gets no sections. For a SortKey of
            // "19870312" the key is "1987". A key shorter than four characters, or equal to
            // "99999999", gives "". The second lambda cuts a string to at most four characters:
            // "1987-03" gives "1987", and "98" stays "98".
            if (Ordering == "Date" || Ordering == "ReleaseDate" || Ordering == "OriginalReleaseDate")
            {

                return _browser.Groups.BuildSections<PerformerTracksGroup>(offset,

                    item => { return item.Items[0].SortKey.Length >= 4 && item.Items[0].SortKey != "99999999" ? item.Items[0].SortKey.Substring(0, 4) : ""; },

                    longstring => longstring.Substring(0, Math.Min(4, longstring.Length)));

            }



            // The key is the first character of the first item's SortKey, so "bolero" gives "b".
            // An empty SortKey makes FirstOrDefault return '\0', which gives a one-character
            // string rather than "". The second lambda upper-cases with the current culture, so
            // "b" becomes "B".
            if (Ordering == "Title")
            {

                return _browser.Groups.BuildSections<PerformerTracksGroup>(offset,

                    item => { return item.Items[0].SortKey.FirstOrDefault().ToString(); },

                    longstring => longstring.ToUpper());

            }



            // Any other Ordering, including null, yields no sections.
            return null;

        }



        /// <summary>
        /// Null until the first successful load.
        /// </summary>
        public TrackBrowserFilterInfo FilterInfo
        {

            get { return _brokerbrowser?.FilterInfo; }

        }



        /// <summary>
        /// Null until the first successful load. Each reload puts a new instance here and discards
        /// the previous one.
        /// </summary>
        public PerformerTracksBrowser Browser
        {

            get => _browser;

        }



        /// <summary>
        /// Filter = { ... } has no new, so it sets members on the Filter object the
        /// TrackBrowserSpec already holds; that object must be non-null. Qualities and Sources send
        /// no mode, while every other criterion pairs a mode with its require and exclude lists.
        /// UiLanguage is null when no current language is set.
        /// </summary>
        private TrackBrowserSpec BuildSpec()
        {

            return new TrackBrowserSpec
            {

                UiLanguage = Client.RootBase.Instance.Languages.CurrentLanguage?.Tag,

                LanguagePreferences = Client.RootBase.Instance.Localization.LanguagePreferences,

                Grouping = Grouping,

                Ordering = Ordering,

                OrderingIsAscending = OrderingIsAscending,

                IncludeHidden = IncludeHidden,

                Filter =

                {

                    TextFilter = TextFilter,

                    RequireInLibrary = RequireInLibrary,

                    ExcludeInLibrary = ExcludeInLibrary,

                    RequireIsFavorite = RequireIsFavorite,

                    RequireIsPlayed = RequireIsPlayed,

                    RequireIsLive = RequireIsLive,

                    RequireIsCompletePerformance = RequireIsCompletePerformance,

                    GenresMode = _genres_mode,

                    RequireGenres = GenreObjects.ToRequireList(),

                    ExcludeGenres = GenreObjects.ToExcludeList(),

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

                    ExcludeProducers = Producers.ToExcludeList(),

                    WorksMode = _works_mode,

                    RequireWorks = Works.ToRequireList(),

                    ExcludeWorks = Works.ToExcludeList(),

                    PeriodsMode = _periods_mode,

                    RequirePeriods = Periods.ToRequireList(),

                    ExcludePeriods = Periods.ToExcludeList(),

                    FormsMode = _forms_mode,

                    RequireForms = Forms.ToRequireList(),

                    ExcludeForms = Forms.ToExcludeList(),

                    InstrumentationsMode = _instrumentations_mode,

                    RequireInstrumentations = Instrumentations.ToRequireList(),

                    ExcludeInstrumentations = Instrumentations.ToExcludeList()
                }
            };

        }



        string? _grouping;

        /// <summary>
        /// Sent only in the spec. GetSections ignores it and looks at Ordering alone.
        /// </summary>
        public string? Grouping

        {

            get
            {

                return _grouping;

            }

            set
            {

                _grouping = value;

                OnChanged();

            }

        }



        string? _ordering;

        /// <summary>
        /// Besides the spec, it decides whether GetSections builds date sections, title sections or
        /// none. Like every setter here, it raises Changed even for an equal value and does not
        /// reload.
        /// </summary>
        public string? Ordering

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
        /// RequireInLibrary and ExcludeInLibrary can both be true; both are sent as set.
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



        bool _require_is_complete_performance;

        /// <summary>
        /// Flag specific to tracks, default false, sent with the other require flags.
        /// </summary>
        public bool RequireIsCompletePerformance

        {

            get
            {

                return _require_is_complete_performance;

            }

            set
            {

                _require_is_complete_performance = value;

                OnChanged();

            }

        }



        /// <summary>
        /// Holds default(CriteriaMode) until set. Each mode field is read directly by BuildSpec.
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
        /// Periods, forms, instrumentations and works are criteria that exist only in the track
        /// query.
        /// </summary>
        Zalsabex.Broker.Api.CriteriaMode _periods_mode;

        public Zalsabex.Broker.Api.CriteriaMode PeriodsMode

        {

            get
            {

                return _periods_mode;

            }

            set
            {

                _periods_mode = value;

                OnChanged();

            }

        }



        Zalsabex.Broker.Api.CriteriaMode _forms_mode;

        public Zalsabex.Broker.Api.CriteriaMode FormsMode

        {

            get
            {

                return _forms_mode;

            }

            set
            {

                _forms_mode = value;

                OnChanged();

            }

        }



        Zalsabex.Broker.Api.CriteriaMode _instrumentations_mode;

        public Zalsabex.Broker.Api.CriteriaMode InstrumentationsMode

        {

            get
            {

                return _instrumentations_mode;

            }

            set
            {

                _instrumentations_mode = value;

                OnChanged();

            }

        }



        Zalsabex.Broker.Api.CriteriaMode _works_mode;

        public Zalsabex.Broker.Api.CriteriaMode WorksMode

        {

            get
            {

                return _works_mode;

            }

            set
            {

                _works_mode = value;

                OnChanged();

            }

        }



        /// <summary>
        /// Shared raise point for setters, broker changes and Load; does nothing with no
        /// subscribers.
        /// </summary>
        private void OnChanged()
        {

            Changed?.Invoke(this);

        }



        /// <summary>
        /// Handlers run synchronously. Setting a property from a handler raises Changed again
        /// before the first raise returns.
        /// </summary>
        public event Action<Client.Models.FilterablePerformerTracksBrowser> Changed;



        /// <summary>
        /// A second call returns immediately. The fields keep their references afterwards, so
        /// Browser and FilterInfo still return the released objects.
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



            // Runs only when a load succeeded and its broker browser exposes filter info.
            if (_brokerbrowser?.FilterInfo is not null)
            {

                brooexposure_BROKERTrackBrowserFilterInfo.CleanUpAttachedProperties(_brokerbrowser.FilterInfo);

            }

        }



    }
}
