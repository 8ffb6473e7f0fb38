/*
 * Turns a flat list of album credits into grouped views by performer and by role, and decides
 * whether a track needs extra credit display. It also provides helpers that split an ordered item
 * list into labelled sections. The remaining classes are browsers for works, albums and
 * performers. Each builds query criteria from its Focus and the global hidden-items setting, then
 * sends a broker query through the callback-based QueryMethod lambda. Most browsers create or
 * re-initialize a stats object each time a query starts and dispose it in Discard before calling
 * the base Discard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using QuameRio;

using Base;

using Zalsabex.Broker.Api;

using Zalsabex.JSONExtensions;

namespace Eldelin.Client.Models
{
    #region Modelling Credits

    /// <summary>
    /// A class that bundles a performer with the set of role-performer
    /// pairs that gave rise to it, which may include up to three sets
    /// of roles based on the type of the credit: Performer, Production,
    /// and Composer.
    /// </summary>
    public class CreditSummary
    {
        // The version of the performer that enumerates which roles 
        // they had on this album.
        public PerformerLite Performer { get; }

        // General "set" of roles
        public ListDataSource<string> Roles { get; } = new ListDataSource<string>();

        // Unique set of Types (e.g., "Permier/Single Release", "Engineer",
        // or "Main Performance") that this performer's roles will be 
        // classified into.
        public ListDataSource<string> Types { get; } = new ListDataSource<string>();

        // The list of tracks that this performer had credit on.
        public ListDataSource<TrackLite> Tracks { get; } = new ListDataSource<TrackLite>();

        /// <summary>
        /// These three lists start empty and are separate from Roles. The constructor only records
        /// the performer.
        /// </summary>
        public List<string> ProductionRoles { get; } = new List<string>();
        public List<string> PerformanceRoles { get; } = new List<string>();
        public List<string> ComposerRoles { get; } = new List<string>();

        public CreditSummary(PerformerLite performer)
        {
            Performer = performer;
        }
    }

    /// <summary>
    /// Holds three grouped views that the sequence constructor builds once, plus a private snapshot
    /// of the raw credits that IsInterestingWithRespectToTrack reads.
    /// </summary>
    public class Credits
    {
        public List<CreditByRole> MusicalByRole { get; set; }
        public List<CreditByRole> ProductionByRole { get; set; }

        public List<CreditByPerformer> AllByPerformer { get; set; }
        /// <summary>
        /// Only the sequence constructor assigns this field. After the parameterless constructor it
        /// stays null, and so do the three public lists.
        /// </summary>
        private List<Credit> _credits;

        public Credits()
        {
        }

        /// <summary>
        /// The sequence v is enumerated four times: three Distinct passes and the final ToList. A
        /// lazily computed sequence is therefore evaluated four times. Distinct relies on Credit's
        /// own equality.
        /// </summary>
        public Credits(IEnumerable<Credit> v)
        {
            MusicalByRole = new List<CreditByRole>();
            ProductionByRole = new List<CreditByRole>();
            AllByPerformer = new List<CreditByPerformer>();

            // Maps each performer to the same list object that is stored in its CreditByPerformer
            // entry. Appending a role later updates the entry that is already in AllByPerformer.
            Dictionary<PerformerLite, List<string>> all = new Dictionary<PerformerLite, List<string>>();

            // Sorting by the localized name's sort key, then Type, then Role puts AllByPerformer
            // in display-name order and orders each role list by type and then role. For example,
            // same-type credits (B, Composer), (A, Vocals), (A, Guitar) give A:[Guitar, Vocals]
            // followed by B:[Composer].
            foreach (Credit credit in 
                v.Distinct().OrderBy(x => KeyNameHelper.DefaultSortKey(RootBase.Instance.Localization.GetLocalizedPerformerName(x.Performer), false)).
                    ThenBy(x => x.Type).ThenBy(x => x.Role))
            {
                List<string> roles;
                // The first credit for a performer creates its list and entry. Later credits only
                // append, so one entry exists per performer.
                if (!all.TryGetValue(credit.Performer, out roles))
                {
                    roles = new List<string> { credit.Role };
                    all[credit.Performer] = roles;
                    AllByPerformer.Add(new CreditByPerformer
                    {
                        Performer = credit.Performer,
                        Roles = roles
                    });
                }
                else
                {
                    // Roles are not deduplicated. Two distinct credits with the same role but
                    // different types add that role twice.
                    roles.Add(credit.Role);
                }
            }
            // Groups by the role string alone, so the same role under two types merges into one
            // entry at its first position. The sort here uses the raw Performer.Name, not the
            // localized sort key used above.
            Dictionary<string, List<PerformerLite>> musical = new Dictionary<string, List<PerformerLite>>();

            foreach (Credit credit in
                v.Distinct().Where(
                    c => c.Type != CreditType.Engineer && 
                         c.Type != CreditType.ProductionPresentedBy).OrderBy(x => x.Type).ThenBy(x => x.Role).ThenBy(x=>x.Performer.Name))
            {
                List<PerformerLite> performers;
                // The entry is added on the first sighting of a role and shares its performers
                // list with the dictionary, as in the performer pass.
                if (!musical.TryGetValue(credit.Role, out performers))
                {
                    performers = new List<PerformerLite> {credit.Performer};
                    musical[credit.Role] = performers;
                    MusicalByRole.Add(new CreditByRole
                    {
                        Performers = performers,
                        Role = credit.Role
                    });
                }
                else
                {
                    performers.Add(credit.Performer);
                }
            }
            // Clearing is required before reusing the dictionary. Otherwise a role seen in both
            // passes would append production performers to the musical entry and never create a
            // production entry.
            musical.Clear();
            // This is the exact complement of the musical filter, so every distinct credit lands
            // in exactly one of the two role views.
            foreach (Credit credit in
                v.Distinct().Where(
                    c => c.Type == CreditType.Engineer || 
                         c.Type == CreditType.ProductionPresentedBy).OrderBy(x => x.Type).ThenBy(x => x.Role).ThenBy(x => x.Performer.Name))
            {
                List<PerformerLite> performers;
                if (!musical.TryGetValue(credit.Role, out performers))
                {
                    performers = new List<PerformerLite> {credit.Performer};
                    musical[credit.Role] = performers;
                    ProductionByRole.Add(new CreditByRole
                    {
                        Performers = performers,
                        Role = credit.Role
                    });
                }
                else
                {
                    performers.Add(credit.Performer);
                }
            }
            // Keeps every credit, including duplicates, for the track check below. Duplicates
            // collapse there anyway because that method builds a set.
            _credits = v.ToList();
        }

        /// <summary>
        /// Returns true only when some credited name on the album is not covered by the track's own
        /// credits or by the album's main performers. A null track gives false.
        /// </summary>
        public bool IsInterestingWithRespectToTrack(TrackLite track)
        {
            if (track is null)
                return false;

            // Exact, case-sensitive genre match. Only on these genres do composer credits count as
            // already shown with the track.
            var hasClassicalGenre = track.Album.Genres.Any(x => x == "Classical" || x == "Vocal" || x == "Jazz");

            // Here's how this works. We look over all of the credits provided into this object
            // to see if there are any that shouldn't be provided with the metadata of this track.

            // For example... if the credits are all already handled once by track credit and once
            // by album main performers, and by nothing else, this function should return false.

            // This takes in an complete Credits object for the album, but also includes a single track
            // so that we can answer this question accordingly.

            HashSet<(string, string)> anyRequiringRoles = _credits.Select(x => (x.Role, x.Performer.Name)).ToSet();
            // Pairs are (role, name) strings, so two performers with the same name collapse into
            // one pair per role. Every pair is logged before any removal.
            foreach (var x in anyRequiringRoles)
            {
                Log.DebugLine($"Local role is {x.Item1}, name is {x.Item2}");
            }
            // Taken before any removal, so it holds every credited name on the album.
            var allPerformers = anyRequiringRoles.Select(x => x.Item2).Distinct().ToSet();
            var satisfiedByTrack = new HashSet<string>();
            foreach (var credit in track.Credits)
            {
                // A performance-type credit marks its name as covered but removes only the exact
                // (role, name) pair. The same person's other album roles stay in the set.
                if (credit.Type == CreditType.Performance ||
                    credit.Type == CreditType.MainPerformance ||
                    credit.Type == CreditType.UncreditedPerformer)
                {
                    satisfiedByTrack.Add(credit.Performer.Name);
                    anyRequiringRoles.Remove((credit.Role, credit.Performer.Name));
                }
                // Composer credits count only on the genres checked above. On other albums a
                // composer's pairs remain unless removed elsewhere.
                if (credit.Type == CreditType.Composer && hasClassicalGenre)
                {
                    satisfiedByTrack.Add(credit.Performer.Name);
                    anyRequiringRoles.Remove((credit.Role, credit.Performer.Name));
                }
            }
            // Main performers lose just the two fixed role strings, but their names are marked
            // covered whatever other roles they hold.
            foreach (var x in track.Album.MainPerformers)
            {
                anyRequiringRoles.Remove(("Primary Artist", x.Name));
                anyRequiringRoles.Remove(("Main Performer", x.Name));
                satisfiedByTrack.Add(x.Name);
            }
            // Names credited on the album that nothing above covered. Except is lazy and is
            // evaluated by Count below.
            var satisfiedByAlbum = allPerformers.Except(satisfiedByTrack);

            // For example, album credits (Guitar, A) and (Producer, A) with a track Performance
            // credit of A as Guitar leave (Producer, A), yet A is covered, so the result is false.
            // Adding (Mixing, B) leaves B uncovered and the method goes on.
            if (satisfiedByAlbum.Count() == 0)
                return false;

            // Every removal above also marks that name covered. An uncovered name therefore still
            // has all its pairs here, so the count is above zero whenever this line is reached.
            return anyRequiringRoles.Count > 0;
        }
    }

    /// <summary>
    /// One role with its performers. The constructor's empty list is replaced by the shared list
    /// when Credits builds the entry.
    /// </summary>
    public class CreditByRole
    {
        public CreditByRole()
        {
            Performers = new List<PerformerLite>();
        }

        public string Role { get; set; }
        public List<PerformerLite> Performers { get; set; }
    }

    /// <summary>
    /// One performer with its roles. Credits replaces the default list with the list it keeps
    /// appending to.
    /// </summary>
    public class CreditByPerformer
    {
        public CreditByPerformer()
        {
            Roles = new List<string>();
        }

        public PerformerLite Performer { get; set; }
        public List<string> Roles { get; set; }
    }
    #endregion // Modelling Credits

    #region Extensions

    public static class Extensions
    {
        /// <summary>
        /// AvatarCount wins whenever it is non-null, even at zero. For example, AvatarCount 0 and
        /// PhotoCount 5 give 0, so the result falls through to HasLegacyImage.
        /// </summary>
        public static bool HasImagesFalseNegativesOk(this PerformerLite performer)
        {
            if ((performer.AvatarCount ?? performer.PhotoCount ?? 0) > 0)
                return true;
            return performer.HasLegacyImage;
        }

        /// <summary>
        /// Run-length groups consecutive items with equal keys into sections. Items must already be
        /// ordered so equal keys are adjacent, or a key gets several sections. For example, offset
        /// 2 and keys A, A, B, A give ("",2), (A,2), (B,1), (A,1).
        /// </summary>
        public static IDataSource BuildSections<TItem>(this IEnumerable<TItem> items, int offset,
            Func<TItem, string> cb_key, Func<string, string> cb_shortener)
        {
            string lastkey = null;
            string lastkeyshort = null;
            int n = 0;
            ListDataSource<DynamicListSection> sections = new ListDataSource<DynamicListSection>();

            // Local function sharing n, lastkey and lastkeyshort with the loop. Skipping when n is
            // zero means the first key change, against a null lastkey, adds nothing.
            void Flush()
            {
                if (0 == n)
                {
                    return;
                }
                sections.Add(new DynamicListSection
                {
                    Label = lastkey,
                    ShortLabel = lastkeyshort,
                    ItemCount = n
                });
                n = 0;
            }

            // A leading unlabelled section covers the first offset positions, so later sections
            // line up with items that come after them.
            if (0 != offset)
            {
                sections.Add(new DynamicListSection
                {
                    Label = "",
                    ShortLabel = "",
                    ItemCount = offset
                });
            }
            // my data is alphabetical already, so I can do this simple thing...
            foreach (var item in items)
            {
                string key = cb_key(item);
                // The shortener runs for every item. The section takes the short label computed
                // for the last item of its run.
                string keyshort = cb_shortener(key);

                if (key != lastkey)
                {
                    // flush
                    Flush();
                }
                n++;
                lastkey = key;
                lastkeyshort = keyshort;
            }

            // The final run is only written here. With no items the result holds just the offset
            // section, or nothing.
            Flush();

            return sections;
        }
        /// <summary>
        /// A null input gives null. Otherwise the three fields are read through the JSON extension
        /// getters with the keys shown.
        /// </summary>
        public static ZalsabexBridgeVersion ToZalsabexBridgeVersion(this object jobj)
        {
            return jobj == null ? (ZalsabexBridgeVersion)null : new ZalsabexBridgeVersion
            {
                MachineValue = jobj.GetInt("machine_value"),
                DisplayValue = jobj.GetString("display_value"),
                Branch = jobj.GetString("branch")
            };
        }
    }
    #endregion // Extensions

    #region Work-Related Browsing
    /// <summary>
    /// Queries library works, optionally limited to one composer, and keeps a WorkFocusStats in
    /// step with each query.
    /// </summary>
    public class WorkBrowser : Browser<WorkLite, WorkFocus>
    {
        private WorkFocusStats _stats;
        private PerformerLite _composer;

        public WorkBrowser(RootBase root) 
            : base(root)
        {
            // Both hooks are registered in this constructor, which the composer overload chains
            // to.
            HookBrokerReady();
            HookShowHidden();
        }

        public WorkBrowser(RootBase root, PerformerLite composer)
            : this(root)
        {
            this._composer = composer;
        }

        /// <summary>
        /// ShowHidden is read from the singleton on each call, so criteria built later reflect a
        /// changed setting.
        /// </summary>
        public WorkQueryCriteria ToQueryCriteria()
        {
            WorkQueryCriteria query = base.Focus.ToQueryCriteria();
            if (_composer != null)
                query.RequireComposers.Add(_composer);
            query.IncludeHidden = RootBase.Instance.ShowHidden;
            return query;
        }

        /// <summary>
        /// The getter returns a fresh lambda. When the broker is not ready, cb gets NotLoggedIn and
        /// neither the query nor the stats run.
        /// </summary>
        protected override QueryMethodDelegate QueryMethod
        {
            get
            {
                return cb =>
                {
                    if (!_root.BrokerReady)
                    {
                        cb(Status.NotLoggedIn);
                        return;
                    }

                    _root.Broker.Library.WorkQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
                        ToQueryCriteria(), cb);

                    // Stats refresh starts right after the query is sent, not when it completes,
                    // using a second freshly built criteria.
                    if (_stats != null)
                    {
                        _stats.Init(ToQueryCriteria());
                    }
                    else
                    {
                        _stats = new WorkFocusStats(_root, ToQueryCriteria());
                    }
                };
            }
        }

        protected override WorkFocus CreateDefaultFocusRequest()
        {
            return new WorkFocus();
        }

        /// <summary>
        /// Stats are disposed before the base discard. Nulling the field stops a second Discard
        /// from disposing again and lets a later query create new stats.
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

        /// <summary>
        /// Null until the first query that passes the broker check.
        /// </summary>
        public WorkFocusStats property_stats { get { return _stats; } }
    }

    /// <summary>
    /// Lists one composer's works from a fixed source and mode. It has no stats object and no
    /// hidden-items hook.
    /// </summary>
    public class PerformerWorkBrowser : Browser<WorkLite, PerformerWorkFocus>
    {
        private Performer _composer;
        private GetWorksMode _mode;
        private MediaSource _source;

        public PerformerWorkBrowser(RootBase root, Performer composer, MediaSource source, GetWorksMode mode)
            : base(root)
        {
            _source = source;
            _composer = composer;
            _mode = mode;
            HookBrokerReady();
        }

        /// <summary>
        /// Returns the focus criteria unchanged, without the hidden flag the other browsers add.
        /// </summary>
        public PerformerWorkQueryCriteria ToQueryCriteria()
        {
            var query = base.Focus.ToQueryCriteria();
            return query;
        }

        protected override QueryMethodDelegate QueryMethod
        {
            get
            {
                return cb =>
                {
                    if (!_root.BrokerReady)
                    {
                        cb(Status.NotLoggedIn);
                        return;
                    }

                    // The composer object runs the query itself, so _composer must be non-null
                    // once the broker is ready.
                    _composer.GetWorks(
                        _root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
                        this._source,
                        _mode,
                        ToQueryCriteria(), cb);
                };
            }
        }

        protected override PerformerWorkFocus CreateDefaultFocusRequest()
        {
            return new PerformerWorkFocus();
        }
    }
    #endregion // Work-Related Browsing

    #region Album(Version)-Related Browsing

    /// <summary>
    /// Only performer-backed queries are supported. The single-argument constructor leaves
    /// _performer null, so its queries report NotImplemented.
    /// </summary>
    public class AlbumVersionsBrowser : Browser<AlbumLiteVersions, AlbumFocus>
    {
        private AlbumFocusStats _stats;

        private Performer _performer;
        private List<MediaSource> _sources;
        private GetAlbumsMode _mode;
        private AlbumOrdering _ordering;
        private OrderingDirection _direction;
        private AlbumDatePreference _datepref;

        public AlbumVersionsBrowser(RootBase root)
            : base(root)
        {
            HookBrokerReady();
            HookShowHidden();
        }

        public AlbumVersionsBrowser(RootBase root, Performer performer, List<MediaSource> sources,
            GetAlbumsMode mode, AlbumOrdering ordering, OrderingDirection direction, AlbumDatePreference datepref)
            : this(root)
        {
            this._performer = performer;
            _mode = mode;
            _ordering = ordering;
            _direction = direction;
            _sources = sources;
            _datepref = datepref;
        }

        public AlbumQueryCriteria ToQueryCriteria()
        {
            AlbumQueryCriteria query = base.Focus.ToQueryCriteria();
            query.IncludeHidden = RootBase.Instance.ShowHidden;
            return query;
        }

        /// <summary>
        /// ExcludeIsInLibrary is true when the source list lacks Local. _sources must be non-null
        /// whenever _performer is set.
        /// </summary>
        protected override QueryMethodDelegate QueryMethod
        {
            get
            {
                return cb =>
                {
                    if (!_root.BrokerReady)
                    {
                        cb(Status.NotLoggedIn);
                        return;
                    }

                    if (this._performer != null)
                    {
                        _performer.GetAlbums(
                            _root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, 
                            _sources,
                            _mode,
                            new PerformerAlbumQueryCriteria
                            {
                                Ordering = new AlbumQueryOrdering
                                {
                                    Ordering = _ordering,
                                    Direction = _direction,
                                    AlbumDatePreference = _datepref,
                                },
                                IncludeHidden = RootBase.Instance.ShowHidden,
                                ExcludeIsInLibrary = !_sources.Contains(MediaSource.Local),
                                LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences,
                                UiLanguage = RootBase.Instance.Languages.CurrentLanguage.Tag
                            },
                            result =>
                            {
                                if (result.IsSuccess)
                                {
                                    var data = result.Value;
                                }
                                // The result reaches cb whether or not it succeeded.
                                cb(result);
                            });
                    }
                    else
                    {
                        // Stats below are still created or re-initialized after this failure
                        // result.
                        cb(new Result<Query<AlbumLiteVersions>>(Status.NotImplemented, "Non-performer queries are not implemented"));
                    }

                    if (_stats != null)
                    {
                        _stats.Init(ToQueryCriteria());
                    }
                    else
                    {
                        _stats = new AlbumFocusStats(_root, ToQueryCriteria());
                    }
                };
            }
        }

        protected override AlbumFocus CreateDefaultFocusRequest()
        {
            return new AlbumFocus();
        }

        public override void Discard()
        {
            if (_stats != null)
            {
                _stats.Dispose();
                _stats = null;
            }
            base.Discard();
        }

        public AlbumFocusStats property_stats { get { return _stats; } }
    }

    /// <summary>
    /// Query precedence is performer first, then album, then a plain library query built from the
    /// focus criteria.
    /// </summary>
    public class AlbumBrowser : Browser<AlbumLite, AlbumFocus>
    {
        private AlbumFocusStats _stats;

        private Album _album;
        private Performer _performer;
        private MediaSource _source;
        private GetAlbumsMode _mode;
        private AlbumOrdering _ordering;
        private OrderingDirection _direction;
        private AlbumDatePreference _datepref;

        public AlbumBrowser(RootBase root)
            : base(root)
        {
            HookBrokerReady();
            HookShowHidden();
        }

        /// <summary>
        /// _source keeps its default value here, and the album path still reads it for
        /// ExcludeIsInLibrary.
        /// </summary>
        public AlbumBrowser(RootBase root, Album album, GetAlbumsMode mode, AlbumOrdering ordering, OrderingDirection direction, AlbumDatePreference datepref)
            : this(root)
        {
            _album = album;
            _mode = mode;
            _ordering = ordering;
            _direction = direction;
            _datepref = datepref;
        }
        public AlbumBrowser(RootBase root, Performer performer, MediaSource source, GetAlbumsMode mode, AlbumOrdering ordering, OrderingDirection direction, AlbumDatePreference datepref)
            : this(root)
        {
            _performer = performer;
            _mode = mode;
            _ordering = ordering;
            _direction = direction;
            _source = source;
            _datepref = datepref;
        }

        /// <summary>
        /// Adds language preferences on top of the hidden flag. Only the library-query path and the
        /// stats use these criteria.
        /// </summary>
        public AlbumQueryCriteria ToQueryCriteria()
        {
            AlbumQueryCriteria query = base.Focus.ToQueryCriteria();
            query.IncludeHidden = RootBase.Instance.ShowHidden;
            query.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;
            return query;
        }

        protected override QueryMethodDelegate QueryMethod
        {
            get
            {
                return cb =>
                {
                    if (!_root.BrokerReady)
                    {
                        cb(Status.NotLoggedIn);
                        return;
                    }

                    if (_performer != null)
                    {
                        // The source passed is taken from the performer's own Source, so Local
                        // stays Local and any other value maps to the one non-local value.
                        // ExcludeIsInLibrary instead comes from the separate _source field.
                        _performer.GetAlbums(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
                            _performer.Source == MediaSource.Local ? MediaSource.Local : MediaSource.Qobuz, _mode,
                            new PerformerAlbumQueryCriteria
                            {
                                Ordering = new AlbumQueryOrdering { Ordering = _ordering, Direction = _direction, AlbumDatePreference = _datepref},
                                IncludeHidden = RootBase.Instance.ShowHidden,
                                ExcludeIsInLibrary = !(_source == MediaSource.Local),
                                LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences
                            }, cb);
                    }
                    else if (_album != null)
                    {
                        // Mirrors the performer branch, but the album object runs the query and
                        // the album's Source picks the media source.
                        _album.GetAlbums(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
                            _album.Source == MediaSource.Local ? MediaSource.Local : MediaSource.Qobuz, _mode,
                            new PerformerAlbumQueryCriteria
                            {
                                Ordering = new AlbumQueryOrdering { Ordering = _ordering, Direction = _direction, AlbumDatePreference = _datepref},
                                IncludeHidden = RootBase.Instance.ShowHidden,
                                ExcludeIsInLibrary = !(_source == MediaSource.Local),
                                LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences
                            }, cb);
                    }
                    else
                    {
                        // Only this path applies the user's Focus filters to the broker query.
                        _root.Broker.Library.AlbumQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
                           ToQueryCriteria(), cb);
                    }

                    if (_stats != null)
                    {
                        _stats.Init(ToQueryCriteria());
                    }
                    else
                    {
                        _stats = new AlbumFocusStats(_root, ToQueryCriteria());
                    }
                };
            }
        }

        protected override AlbumFocus CreateDefaultFocusRequest()
        {
            return new AlbumFocus();
        }

        public override void Discard()
        {
            if (_stats != null)
            {
                _stats.Dispose();
                _stats = null;
            }
            base.Discard();
        }

        public AlbumFocusStats property_stats { get { return _stats; } }
    }

    #endregion // Album-Related Browsing

    #region Performer-Related Browsing
    /// <summary>
    /// Lists library performers restricted to composers, with composer-specific stats.
    /// </summary>
    public class ComposerBrowser : Browser<PerformerLite, PerformerFocus>
    {
        private ComposerFocusStats _stats;

        public ComposerBrowser(RootBase root)
            : base(root)
        {
            HookBrokerReady();
            HookShowHidden();
        }

        public PerformerQueryCriteria ToQueryCriteria()
        {
            PerformerQueryCriteria query = base.Focus.ToQueryCriteria();
            query.RequireIsComposer = true;
            query.IncludeHidden = RootBase.Instance.ShowHidden;
            return query;
        }

        protected override QueryMethodDelegate QueryMethod
        {
            get
            {
                return cb =>
                {
                    if (!_root.BrokerReady)
                    {
                        cb(Status.NotLoggedIn);
                        return;
                    }

                    _root.Broker.Library.PerformerQuery(
                        _root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, ToQueryCriteria(), cb);

                    if (_stats != null)
                    {
                        _stats.Init(ToQueryCriteria());
                    }
                    else
                    {
                        _stats = new ComposerFocusStats(_root, ToQueryCriteria());
                    }
                };
            }
        }

        protected override PerformerFocus CreateDefaultFocusRequest()
        {
            // Composers sort by last name by default, unlike the default PerformerFocus used for
            // main performers.
            return new PerformerFocus { property_order_by_last_name = true };
        }

        public override void Discard()
        {
            if (_stats != null)
            {
                _stats.Dispose();
                _stats = null;
            }
            base.Discard();
        }

        public ComposerFocusStats property_stats { get { return _stats; } }
    }

    /// <summary>
    /// Lists library performers restricted to main performers, with language preferences applied to
    /// the criteria.
    /// </summary>
    public class PerformerBrowser : Browser<PerformerLite, PerformerFocus>
    {
        private PerformerFocusStats _stats;

        public PerformerBrowser(RootBase root)
            : base(root)
        {
            HookBrokerReady();
            HookShowHidden();
        }

        public PerformerQueryCriteria ToQueryCriteria()
        {
            PerformerQueryCriteria query = base.Focus.ToQueryCriteria();
            query.RequireIsMainPerformer = true;
            query.IncludeHidden = RootBase.Instance.ShowHidden;
            query.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;
            return query;
        }

        protected override QueryMethodDelegate QueryMethod
        {
            get
            {
                return cb =>
                {
                    if (!_root.BrokerReady)
                    {
                        cb(Status.NotLoggedIn);
                        return;
                    }

                    // The same criteria logic is built twice per query, once for the broker call
                    // and once for the stats.
                    _root.Broker.Library.PerformerQuery(
                        _root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, ToQueryCriteria(), cb);

                    if (_stats != null)
                    {
                        _stats.Init(ToQueryCriteria());
                    }
                    else
                    {
                        _stats = new PerformerFocusStats(_root, ToQueryCriteria());
                    }
                };
            }
        }

        protected override PerformerFocus CreateDefaultFocusRequest()
        {
            return new PerformerFocus();
        }

        public override void Discard()
        {
            if (_stats != null)
            {
                _stats.Dispose();
                _stats = null;
            }
            base.Discard();
        }

        public PerformerFocusStats property_stats { get { return _stats; } }
    }
    #endregion // Performer-Related Browsing
}
