/*
 * Runs a quick search over the local library and, when logged in, the Tidal service, and gathers
 * the results for display. The Search constructor starts every request at once. Four Tidal
 * searches each fill their own list source, and a shared countdown sets TidalIsComplete when the
 * last one answers. One library search stores its SearchResults and picks at most one close match
 * per category into a TopSearchMatch. The completion flags raise Search.Changed and each
 * TopSearchMatch setter raises its own Changed, so listeners can redraw as parts arrive, while
 * TakeRef and Discard decide when the library results are disposed.
 */
using System;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using QuameRio;

namespace Eldelin.Client.Models
{
    /// <summary>
    /// Holds at most one best match per category from a library search; composer and performer
    /// share the PerformerLite type but are kept in separate slots.
    /// </summary>
    public class TopSearchMatch
    {
        private PerformerLite _composer;
        public PerformerLite property_composer { get { return _composer; } }

        private PerformerLite _performer;
        public PerformerLite property_performer { get { return _performer; } }

        private AlbumLite _album;
        public AlbumLite property_album { get { return _album; } }

        private TrackLite _track;
        public TrackLite property_track { get { return _track; } }

        private GenreLite _genre;
        public GenreLite property_genre { get { return _genre; } }

        private LabelLite _label;
        public LabelLite property_label { get { return _label; } }

        private TagLite _tag;
        public TagLite property_tag { get { return _tag; } }

        /// <summary>
        /// Each setter replaces its slot and then raises Changed with this instance, so a listener
        /// can reread every slot after any single update.
        /// </summary>
        public void SetComposer(PerformerLite o) { _composer = o; OnChanged(); }
        public void SetPerformer(PerformerLite o) { _performer = o; OnChanged(); }
        public void SetAlbum(AlbumLite o) { _album = o; OnChanged(); }
        public void SetTrack(TrackLite o) { _track = o; OnChanged(); }
        public void SetGenre(GenreLite o) { _genre = o; OnChanged(); }
        public void SetLabel(LabelLite o) { _label = o; OnChanged(); }
        public void SetTag(TagLite o) { _tag = o; OnChanged(); }
        
        public event Action<TopSearchMatch> Changed;
        void OnChanged() { if (Changed != null) Changed(this); }
    }

    public class Search
    {
        /// <summary>
        /// Flags are tested with a bitwise AND, so Library is bit 0 (value 1), Tidal is bit 5
        /// (value 32), and All, at 255, has both bits set and passes both tests.
        /// </summary>
        public enum WhichSearch
        {
            Library = 1 << 0,
            Tidal = 1 << 5,
            All = 255
        }

        private readonly RootBase _root;

        private bool _lib_iscomplete;
        /// <summary>
        /// The setter raises Changed even when the value doesn't change, so the constructor's reset
        /// to false already notifies the listener.
        /// </summary>
        public bool LibIsComplete { 
            get { return _lib_iscomplete; }
            set { _lib_iscomplete = value; OnChanged(); }
        }

        private bool _tidal_iscomplete;
        public bool TidalIsComplete
        {
            get { return _tidal_iscomplete; }
            set { _tidal_iscomplete = value; OnChanged(); }
        }

        private TopSearchMatch _topmatch; 
        public TopSearchMatch TopMatch { get { return _topmatch; } }

        /// <summary>
        /// A pair counts as a top match only when the fuzzy score is strictly above 90; a score of
        /// exactly 90 is rejected.
        /// </summary>
        public bool IsTopMatch(string a, string b)
        {
            return FuzzyStringCompare.CompareUnicode(a, b) > 90;
        }

        private readonly ListDataSource<AlbumLite> _tidalalbums = new ListDataSource<AlbumLite>();
        public ListDataSource<AlbumLite> TidalAlbums { get { return _tidalalbums; } }

        private readonly ListDataSource<TrackLite> _tidaltracks = new ListDataSource<TrackLite>();
        public ListDataSource<TrackLite> TidalTracks { get { return _tidaltracks; } }

        private readonly ListDataSource<PerformerLite> _tidalartists = new ListDataSource<PerformerLite>();
        public ListDataSource<PerformerLite> TidalArtists { get { return _tidalartists; } }
        
        private readonly ListDataSource<PerformerLite> _tidalproduction = new ListDataSource<PerformerLite>();
        public ListDataSource<PerformerLite> TidalProduction { get { return _tidalproduction; } }
        
        /// <summary>
        /// Set only by a successful library search, reset to null when that search fails, and
        /// disposed by Discard when the count reaches zero.
        /// </summary>
        private SearchResults _results;
        public SearchResults LibraryResults { get { return _results; } }

        /// <summary>
        /// Starts at 1 for the creating owner; TakeRef adds a holder and Discard removes one.
        /// </summary>
        private int _refcount = 1;

        public Search(RootBase root, string terms, WhichSearch which, Action<Search> onchanged)
        {
            // The callback is subscribed before any state is set, so it also receives the
            // notifications raised during construction by the flag setters and Discard.
            Changed += onchanged;

            _root = root;

            _topmatch = new TopSearchMatch();
            
            _tidalalbums.Clear();
            _tidaltracks.Clear();
            _tidalartists.Clear();
            _tidalproduction.Clear();
            LibIsComplete = false;
            TidalIsComplete = false;

            // With _refcount starting at 1, this call brings it to 0 and runs the release branch
            // while _results is still null, which raises Changed once more.
            Discard();

            // Tidal is queried only when the caller asked for it, a Tidal client exists, and it
            // reports LoggedIn; in any other case the Tidal side is marked complete at once.
            if ((which & WhichSearch.Tidal) == WhichSearch.Tidal && _root.Broker.Tidal != null &&
                _root.Broker.Tidal.LoginStatus == LoginStatus.LoggedIn)
            {
                // Local countdown captured by all four callbacks: it is raised before each request
                // and lowered in each callback, so the callback that takes it from 1 to 0 sets
                // TidalIsComplete. With four requests it peaks at 4, and the fourth answer to
                // arrive ends it.
                int tidalleft = 0;

                tidalleft++;
                _root.Broker.Tidal.SearchAlbums(terms, 100, result =>
                {
                    // On failure the list keeps its earlier contents and only a warning is logged;
                    // the countdown is lowered either way, so a failed request still lets the
                    // Tidal side complete.
                    if (result.IsSuccess)
                    {
                        _tidalalbums.Replace(result.Value);
                    }
                    else
                    {
                        Debug.WriteWarning("[quicksearch] tidal search failed: " + result.Status);
                    }

                    if (--tidalleft == 0)
                    {
                        TidalIsComplete = true;
                    }
                });

                tidalleft++;
                _root.Broker.Tidal.SearchTracks(terms, 100, result =>
                {
                    if (result.IsSuccess)
                    {
                        _tidaltracks.Replace(result.Value);
                    }
                    else
                    {
                        Debug.WriteWarning("[quicksearch] tidal search failed: " + result.Status);
                    }

                    if (--tidalleft == 0)
                    {
                        TidalIsComplete = true;
                    }
                });

                tidalleft++;
                _root.Broker.Tidal.SearchMainPerformers(terms, 100, result =>
                {
                    if (result.IsSuccess)
                    {
                        _tidalartists.Replace(result.Value);
                    }
                    else
                    {
                        Debug.WriteWarning("[quicksearch] tidal search failed: " + result.Status);
                    }

                    if (--tidalleft == 0)
                    {
                        TidalIsComplete = true;
                    }
                });

                tidalleft++;
                // Production credits are capped at 50 results, while the other three Tidal
                // searches ask for 100.
                _root.Broker.Tidal.SearchProduction(terms, 50, result =>
                {
                    if (result.IsSuccess)
                    {
                        _tidalproduction.Replace(result.Value);
                    }
                    else
                    {
                        Debug.WriteWarning("[quicksearch] tidal search failed: " + result.Status);
                    }

                    if (--tidalleft == 0)
                    {
                        TidalIsComplete = true;
                    }
                });
            }
            else
            {
                TidalIsComplete = true;
            }

            if ((which & WhichSearch.Library) == WhichSearch.Library)
            {
                // The profile comes from the current account, but the hidden-items switch is read
                // from the static RootBase.Instance rather than from _root.
                var p = new SearchParameters
                {
                    ProfileId = _root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
                    MaxCount = 100,
                    Terms = terms,
                    IncludeHidden = RootBase.Instance.ShowHidden,
                };

                _root.Broker.Library.Search(p, res =>
                {
                    if (res.IsSuccess)
                    {
                        _results = res.Value;

                        // Each category is scanned in list order, and only the first item whose
                        // title or name passes IsTopMatch is kept, because the loop breaks right
                        // away. A null list skips that category.
                        if (_results.Albums != null)
                        {
                            foreach (var o in _results.Albums)
                            {
                                if (IsTopMatch(o.Title, terms))
                                {
                                    _topmatch.SetAlbum(o);
                                    break;
                                }
                            }
                        }

                        if (_results.Tracks != null)
                        {
                            foreach (var o in _results.Tracks)
                            {
                                if (IsTopMatch(o.Title, terms))
                                {
                                    _topmatch.SetTrack(o);
                                    break;
                                }
                            }
                        }

                        if (_results.MainPerformers != null)
                        {
                            foreach (var o in _results.MainPerformers)
                            {
                                if (IsTopMatch(o.Name, terms))
                                {
                                    _topmatch.SetPerformer(o);
                                    break;
                                }
                            }
                        }

                        // Plain performers are checked only when no main performer matched, so a
                        // main performer match always wins the performer slot.
                        if (_results.Performers != null && _topmatch.property_performer == null)
                        {
                            foreach (var o in _results.Performers)
                            {
                                if (IsTopMatch(o.Name, terms))
                                {
                                    _topmatch.SetPerformer(o);
                                    break;
                                }
                            }
                        }

                        if (_results.Labels != null)
                        {
                            foreach (var o in _results.Labels)
                            {
                                if (IsTopMatch(o.Name, terms))
                                {
                                    _topmatch.SetLabel(o);
                                    break;
                                }
                            }
                        }

                        if (_results.Tags != null)
                        {
                            // Each Set call raises TopSearchMatch.Changed, not Search.Changed, so
                            // top match listeners can update before LibIsComplete is set.
                            foreach (TagLite o in _results.Tags)
                            {
                                if (IsTopMatch(o.Name, terms))
                                {
                                    _topmatch.SetTag(o);
                                    break;
                                }
                            }
                        }

                        if (_results.Genres != null)
                        {
                            foreach (GenreLite o in _results.Genres)
                            {
                                if (IsTopMatch(o.Name, terms))
                                {
                                    _topmatch.SetGenre(o);
                                    break;
                                }
                            }
                        }

                        if (_results.Composers != null)
                        {
                            foreach (var o in _results.Composers)
                            {
                                if (IsTopMatch(o.Name, terms))
                                {
                                    _topmatch.SetComposer(o);
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A failed search leaves no results, and the top match stays empty because
                        // it was created fresh in this constructor.
                        _results = null;
                    }

                    // Set after success or failure, so a listener waiting on both flags is never
                    // left waiting by a failed library search.
                    LibIsComplete = true;
                });
            }
            else
            {
                LibIsComplete = true;
            }

            // Final notification after every request has started; if neither source was requested,
            // both flags are already true at this point.
            OnChanged();
        }

        public void TakeRef()
        {
            _refcount++;
        }

        /// <summary>
        /// Once the count reaches zero, the library results are disposed and cleared, and Changed
        /// tells listeners they are gone.
        /// </summary>
        public void Discard()
        {
            if (--_refcount == 0)
            {
                if (_results != null) _results.Dispose();
                _results = null;
                OnChanged();
            }
        }

        public event Action<Search> Changed;

        void OnChanged() { if (Changed != null) Changed(this); }
    }
}
