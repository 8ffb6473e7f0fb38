using QuameRio;
using Zalsabex.Broker.Api;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// One "Identify disc" flow.
    ///
    /// It opens on a suggestion list of merged layout matches and, when those aren't
    /// what's wanted, flips to a free-text album search. Both may be on screen at once.
    /// </summary>
    public class DiscIdentifySession
    {
        /// <summary>
        /// Construction fills the query fields at once, so the boxes show the tag-derived text
        /// before any search is run.
        /// </summary>
        public DiscIdentifySession(DiscEditUnit disc)
        {
            _disc = disc;
            _Prefill();
        }

        private readonly DiscEditUnit _disc;

        internal DiscEditUnit Disc { get { return _disc; } }

        public DiscEditUnit property_disc { get { return _disc; } }

        // The merged layout matches. The last is a "(no identification)" entry, so
        // unidentifying is on the same footing as choosing any of the rest.
        private readonly ListDataSource<DiscCandidate> _suggestions = new ListDataSource<DiscCandidate>();
        public IDataSource property_suggestions { get { return _suggestions; } }

        // Free-text album search results.
        private readonly ListDataSource<DiscCandidate> _results = new ListDataSource<DiscCandidate>();
        public IDataSource property_results { get { return _results; } }

        private enum Phase
        {
            None,      // not run
            Loading,
            Done,
            Failed,
        }

        private Phase _suggestphase;
        private Phase _searchphase;

        private int _searchgen;

        private string _q_artist;
        public string property_q_artist
        {
            get { return _q_artist ?? ""; }
            // Every change to the boxes is announced, so bound views re-read the trimmed query
            // state.
            set { _q_artist = value; RootBase.Instance.NotifyChanged(this); }
        }

        private string _q_album;
        public string property_q_album
        {
            get { return _q_album ?? ""; }
            set { _q_album = value; RootBase.Instance.NotifyChanged(this); }
        }

        public bool property_suggesting { get { return _suggestphase == Phase.Loading; } }
        /// <summary>
        /// This stays true while loading, so the suggestion area can show before its rows arrive.
        /// </summary>
        public bool property_suggested { get { return _suggestphase == Phase.Loading || _suggestphase == Phase.Done; } }

        /// <summary>
        /// The suggest search has finished and found nothing to offer, so only the
        /// "(no identification)" entry is present.
        /// </summary>
        public bool property_no_suggestions
        {
            get
            {
                // Only the "(no identification)" entry counts as set. A finished search whose list
                // holds nothing else is therefore empty, even though the list itself never is.
                return _suggestphase == Phase.Done && !_suggestions.Any(c => !c.property_is_set);
            }
        }

        public bool property_searching { get { return _searchphase == Phase.Loading; } }
        public bool property_showing_results { get { return _searchphase != Phase.None; } }

        /// <summary>
        /// The free-text search failed rather than just raising no candidates.
        /// </summary>
        public bool property_search_failed { get { return _searchphase == Phase.Failed; } }

        /// <summary>
        /// The search has finished and turned nothing up.
        /// Only the free-text search can be found empty; the suggest search always produces
        /// the "(no identification)" row.
        /// </summary>
        public bool property_no_results { get { return _searchphase == Phase.Done && _results.Count == 0; } }

        public bool property_suggest_failed { get { return _suggestphase == Phase.Failed; } }

        private bool _use_tags = true;

        /// <summary>
        /// Whether the "find it" fields start from the disc's own tags rather than
        /// being blank. Off starts the fields blank, ready for a hand-written query.
        /// </summary>
        public bool property_use_tags { get { return _use_tags; } }

        private void _Prefill()
        {
            // The artist comes from the album's final performer value with links stripped, while
            // the album comes from the disc title as read from the file.
            _q_artist = _use_tags
                ? ServiceLinkHelper.RemoveLinks(_disc.Album.property_performed_by.property_value_final)
                : "";
            _q_album = _use_tags ? _disc.property_title.property_value_file : "";
        }

        public void method_toggle_tags()
        {
            _use_tags = !_use_tags;
            // This resets both boxes, so anything typed by hand is replaced whichever way the
            // toggle goes.
            _Prefill();
            RootBase.Instance.NotifyChanged(this);

            // If a search is showing, re-run it so the results match what is in the
            // boxes.
            if (_searchphase != Phase.None)
            {
                // With the album box now blank, this re-run drops back to the suggestions instead
                // of searching.
                method_search();
            }
        }

        /// <summary>
        /// Dismiss the free-text search without abandoning the whole session. The
        /// suggestions are still there, so this returns to them.
        /// </summary>
        public void method_back_to_suggestions()
        {
            // Bumping the generation makes any callback still in flight see a mismatch and do
            // nothing, so its results cannot reappear after dismissal.
            _searchgen++;
            _searchphase = Phase.None;
            _results.Clear();
            RootBase.Instance.NotifyChanged(this);
        }

        public void method_search()
        {
            // Trimming means a box holding only spaces counts as empty below.
            string artist = _q_artist?.Trim();
            string album = _q_album?.Trim();

            // Without an album name there is nothing to search for.
            if (string.IsNullOrEmpty(album))
            {
                method_back_to_suggestions();
                return;
            }

            // An empty artist field means artist doesn't matter at all, rather than a
            // search for something called "".
            if (string.IsNullOrEmpty(artist)) artist = null;

            // Results can come back out of order, so the callback checks it still
            // belongs to the latest search. Coming back to the suggestions bumps
            // this and so retires whatever was in flight.
            int gen = ++_searchgen;

            _searchphase = Phase.Loading;
            _results.Clear();
            RootBase.Instance.NotifyChanged(this);

            var broker = RootBase.Instance.Broker;
            broker.Metadata.UserSearch(album, artist, result =>
            {
                // A reply from a superseded or dismissed search is dropped without touching phase
                // or results.
                if (gen != _searchgen) return;

                // A success with no value still lands in Done with nothing added, which shows as
                // "no results" rather than a failure.
                _searchphase = result.IsSuccess ? Phase.Done : Phase.Failed;

                if (result.IsSuccess && result.Value != null)
                {
                    foreach (var album_ in result.Value.Albums)
                    {
                        _results.Add(new DiscCandidate(this, album_));
                    }
                }

                RootBase.Instance.NotifyChanged(this);
            });
        }

        /// <summary>
        /// The suggestion search: take the album this disc belongs to, find the
        /// tracks on this disc, read their file tags, and run the resulting tables of
        /// contents and tags through the broker's automatic search. Those results are
        /// what get offered first.
        /// </summary>
        public void method_suggest()
        {
            _suggestphase = Phase.Loading;
            _suggestions.Clear();
            RootBase.Instance.NotifyChanged(this);

            var broker = RootBase.Instance.Broker;
            // The callbacks capture this disc and broker as they were when the search began.
            var disc = _disc;

            broker.Library.GetAlbum(_disc.AlbumId, albumres =>
            {
                // The broker was replaced while this was pending. The session goes back to "not
                // run" instead of Failed, and no "(no identification)" entry is added.
                if (RootBase.Instance.Broker != broker)
                {
                    _suggestphase = Phase.None;
                    _suggestions.Clear();
                    RootBase.Instance.NotifyChanged(this);
                    return;
                }

                // A failed album lookup still ends through _SuggestDone, so the "(no
                // identification)" entry is offered even on failure.
                if (!albumres.IsSuccess || albumres.Value == null)
                {
                    _SuggestDone(true);
                    return;
                }

                // This disc's tracks within the album.
                var tracks = albumres.Value.Tracks
                    .Where(t => t.MediaNumber == disc.property_media_number)
                    .Select(t => t.TrackId)
                    .ToList();

                // A disc with no tracks finishes as Done rather than Failed, leaving only the "(no
                // identification)" entry.
                if (tracks.Count == 0)
                {
                    _SuggestDone(false);
                    return;
                }

                broker.Library.GetExtendedTrackInfo(tracks,
                    ExtendedTrackInfoIntent.Display,
                    eresults =>
                    {
                        if (RootBase.Instance.Broker != broker)
                        {
                            _suggestphase = Phase.None;
                            _suggestions.Clear();
                            RootBase.Instance.NotifyChanged(this);
                            return;
                        }

                        if (!eresults.IsSuccess || eresults.Value == null)
                        {
                            _SuggestDone(true);
                            return;
                        }

                        var tags = eresults.Value
                            .Select(eti => new MusicTags(eti.FileTagsMulti, null))
                            .ToList();

                        var tagdicts = tags.Select(mt => mt.ToCleanTags().ToDictionary());
                        // The tables of contents are worked out from the same file tags, one list
                        // of ints per table.
                        var tocs = Correction._GetTocs(tags).Select(o => (IList<int>)o.ToList());

                        broker.Metadata.AutomaticSearch(tocs, tagdicts, seresult =>
                        {
                            if (RootBase.Instance.Broker != broker)
                            {
                                _suggestphase = Phase.None;
                                _suggestions.Clear();
                                RootBase.Instance.NotifyChanged(this);
                                return;
                            }

                            if (seresult.IsSuccess && seresult.Value != null)
                            {
                                foreach (var album_ in seresult.Value.Albums)
                                {
                                    _suggestions.Add(new DiscCandidate(this, album_));
                                }
                            }

                            // Only a failed call counts as failure. A success with no value
                            // finishes as Done with just the "(no identification)" entry.
                            _SuggestDone(!seresult.IsSuccess);
                        });
                    });
            });
        }

        private void _SuggestDone(bool failed)
        {
            // The entry is added after every match, which keeps it last on each path that finishes
            // through here.
            _suggestions.Add(new DiscCandidate(this, null));
            _suggestphase = failed ? Phase.Failed : Phase.Done;
            RootBase.Instance.NotifyChanged(this);
        }

        public void method_choose(DiscCandidate c)
        {
            // A null choice is ignored and changes nothing.
            if (c == null) return;

            // A set candidate is the "(no identification)" entry, so choosing it clears the disc
            // instead of assigning an album.
            if (c.property_is_set)
            {
                // Clearing is only asked for when there is an identification to remove, but the
                // album is told about the result either way.
                if (_disc.property_is_identified)
                {
                    _disc.method_clear_identification();
                }

                // A null title tells the album that this disc now has no identification.
                _disc.Album.NoteDiscResult(_disc, null);
                return;
            }

            // The disc is identified first, and only then is the chosen title reported to the
            // album.
            _disc.method_identify_as(c.Album);
            _disc.Album.NoteDiscResult(_disc, c.property_title);
        }

    }
}
