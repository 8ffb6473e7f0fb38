/*
 * Turns an album's tracks into a flat list of display lines (media-title headers, plain tracks,
 * single-part and multi-part performances with section headings) and decides which credits show on
 * each line and which move up to the album or work level. The constructor only stores the tracks.
 * ComputeTrackInfo then builds the lines, creates a ComputedTrackInfo for each track line from its
 * credits, and passes the list to ComputeAllTrackInfo. That method compares the per-line credit
 * sets, strips any set that matches on every line, and returns it as album-level info; it does the
 * same inside each multi-part performance for that work's parts. The per-line lists are changed in
 * place, so this stripping has to run after every line's info is built; the results are published
 * through property_tracklines and property_all_tracks_info.
 */
using Eldelin.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;
using Eldelin.Engine;

namespace Eldelin.Client.Models {
	/// <summary>
	/// Nothing is computed until ComputeTrackInfo runs, so before that property_tracklines is an
	/// empty source and property_all_tracks_info is a blank ComputedTrackInfo.
	/// </summary>
	public class TrackListing {
		/// <summary>
		/// Supplies the ShowHidden setting that decides which tracks get lines, and is told through
		/// NotifyChanged once the lines are rebuilt.
		/// </summary>
		RootBase _root;

		/// <summary>
		/// The album's main performers are subtracted from the album-level performer list and
		/// checked against every line at the end of ComputeTrackInfo.
		/// </summary>
		Zalsabex.Broker.Api.Album _album;
		/// <summary>
		/// Distinct MediaNumber values seen in the constructor; the set ignores repeats, so tracks
		/// on media 1, 1 and 2 give a count of 2.
		/// </summary>
		HashSet<int> _discnumbers = new HashSet<int>();

		/// <summary>
		/// Keeps the tracks in the order given, and that order matters: ComputeTrackInfo groups
		/// tracks by comparing each one with the previous visible track.
		/// </summary>
		public TrackListing(RootBase root, Zalsabex.Broker.Api.Album album, IEnumerable<Zalsabex.Broker.Api.Track> tracks) {
			_root = root;
			_album = album;
			foreach (Zalsabex.Broker.Api.Track t in tracks) {
				_tracks.Add(t);
				_discnumbers.Add(t.MediaNumber);
			}
		}

		public int property_disc_count { get { return _discnumbers.Count; } }

		/// <summary>
		/// ComputeTrackInfo replaces this whole instance rather than filling it, so a reference
		/// taken before a recompute still points to the old lines.
		/// </summary>
		ListDataSource<TrackLine> _tracklines = new ListDataSource<TrackLine>();
		public ListDataSource<TrackLine> property_tracklines { get { return _tracklines; } }

		List<Zalsabex.Broker.Api.Track> _tracks = new List<Zalsabex.Broker.Api.Track>();

		/// <summary>
		/// Replaced by the return value of ComputeAllTrackInfo on each ComputeTrackInfo call.
		/// </summary>
		ComputedTrackInfo _alltrackinfo = new ComputedTrackInfo();
		public ComputedTrackInfo property_all_tracks_info { get { return _alltrackinfo; } }

		/// <summary>
		/// Works in three passes over tls. First it finds which credit sets, location and date are
		/// identical on every line that has Info, clears them from those lines, and keeps them as
		/// album values. Next, for each Performance line, it repeats the comparison over its Parts
		/// and builds that line's Info from the shared values. Last, it promotes any performer
		/// present on every line. The per-line Info objects are modified in place, and the returned
		/// object holds the album-level credits.
		/// </summary>
		ComputedTrackInfo ComputeAllTrackInfo(bool isclassicalgenre, IList<TrackLine> tls) {
			var composers = new HashSet<Zalsabex.Broker.Api.PerformerLite>();
			var arrangers = new HashSet<Zalsabex.Broker.Api.PerformerLite>();
			var librettists = new HashSet<Zalsabex.Broker.Api.PerformerLite>();
			var lyricists = new HashSet<Zalsabex.Broker.Api.PerformerLite>();
			var conductors = new HashSet<Zalsabex.Broker.Api.PerformerLite>();
			var performers = new HashSet<Zalsabex.Broker.Api.PerformerLite>();
			var ensembles = new HashSet<Zalsabex.Broker.Api.PerformerLite>();
			var muc = new HashSet<Zalsabex.Broker.Api.PerformerLite>();
			string location = null, date = null;
			var composers_same = true;
			var arrangers_same = true;
			var librettists_same = true;
			var lyricists_same = true;
			var conductors_same = true;
			var performers_same = true;
			var ensembles_same = true;
			var muc_same = true;
			var location_same = true;
			var date_same = true;
			var first = true;
			// Per line, the distinct union of ensembles and main performers, so two lines that
			// split the same people differently between the two lists can still count as the same.
			var muce = new Dictionary<TrackLine, List<Zalsabex.Broker.Api.PerformerLite>>();
			// Zero or one line in total gives no basis for comparison, so every flag is turned off
			// and nothing is stripped here. The performer promotion further down can still move a
			// single line's performers up. Note that this count includes header lines without
			// Info.
			if (tls.Count <= 1) {
				composers_same = false;
				arrangers_same = false;
				librettists_same = false;
				lyricists_same = false;
				conductors_same = false;
				performers_same = false;
				ensembles_same = false;
				muc_same = false;
				location_same = false;
				date_same = false;
			} else {
				// Lines without Info (MediaTitle, Performance and Section headers) take no part in
				// the comparison.
				foreach (var tl in tls.Where(x => x.Info != null)) {
					if (tl.Info == null) {
						muce[tl] = new List<Zalsabex.Broker.Api.PerformerLite>();
					} else {
						muce[tl] = tl.Info.Ensembles.Concat(tl.Info.MainPerformers).Distinct().ToList();
					}
					// The first line with Info seeds every reference set; later lines are measured
					// against it.
					if (first) {
						first = false;
						location = tl.Info.Location; date = tl.Info.Date;
						composers.Replace(tl.Info.Composers); arrangers.Replace(tl.Info.Arrangers); librettists.Replace(tl.Info.Librettists); lyricists.Replace(tl.Info.Lyricists); conductors.Replace(tl.Info.Conductors); performers.Replace(tl.Info.MainPerformers); ensembles.Replace(tl.Info.Ensembles); muc.Replace(muce[tl]);
					} else {
						// Equality is a count check plus containment against the seed set: seed
						// composers {A,B} with {B,A} still matches, while {A} or {A,C} turns
						// composers_same off for good.
						if (tl.Info.Composers.Count != composers.Count) composers_same = false;
						if (tl.Info.Arrangers.Count != arrangers.Count) arrangers_same = false;
						if (tl.Info.Librettists.Count != librettists.Count) librettists_same = false;
						if (tl.Info.Lyricists.Count != lyricists.Count) lyricists_same = false;
						if (tl.Info.Conductors.Count != conductors.Count) conductors_same = false;
						if (tl.Info.MainPerformers.Count != performers.Count) performers_same = false;
						if (tl.Info.Ensembles.Count != ensembles.Count) ensembles_same = false;
						if (muce[tl].Count != muc.Count) muc_same = false;
						// Skipped once the flag is already false, because one mismatch is enough.
						if (composers_same) foreach (var p in tl.Info.Composers) if (!composers.Contains(p)) { composers_same = false; break; }
						if (arrangers_same) foreach (var p in tl.Info.Arrangers) if (!arrangers.Contains(p)) { arrangers_same = false; break; }
						if (librettists_same) foreach (var p in tl.Info.Librettists) if (!librettists.Contains(p)) { librettists_same = false; break; }
						if (lyricists_same) foreach (var p in tl.Info.Lyricists) if (!lyricists.Contains(p)) { lyricists_same = false; break; }
						if (conductors_same) foreach (var p in tl.Info.Conductors) if (!conductors.Contains(p)) { conductors_same = false; break; }
						if (performers_same) foreach (var p in tl.Info.MainPerformers) if (!performers.Contains(p)) { performers_same = false; break; }
						if (ensembles_same) foreach (var p in tl.Info.Ensembles) if (!ensembles.Contains(p)) { ensembles_same = false; break; }
						if (muc_same) foreach (var p in muce[tl]) if (!muc.Contains(p)) { muc_same = false; break; }
						// String comparison is by value, so two lines that both have a null
						// location count as the same.
						if (location_same && tl.Info.Location != location) location_same = false;
						if (date_same && tl.Info.Date != date) date_same = false;
					}
				}

				// Now strip out the same things (e.g. all credits if all lines are the same)
				foreach (var tl in tls.Where(x => x.Info != null)) {
					// Only the per-line lists are cleared; the seed sets still hold the shared
					// values, and these become the album-level credits below.
					if (composers_same) tl.Info.Composers.Clear();
					if (arrangers_same) tl.Info.Arrangers.Clear();
					if (librettists_same) tl.Info.Librettists.Clear();
					if (lyricists_same) tl.Info.Lyricists.Clear();
					if (conductors_same) tl.Info.Conductors.Clear();
					if (performers_same) tl.Info.MainPerformers.Clear();
					if (ensembles_same) tl.Info.Ensembles.Clear();
					// A matching mixed set clears both lists on every line, even when the separate
					// performer and ensemble flags differ.
					if (muc_same) { tl.Info.MainPerformers.Clear(); tl.Info.Ensembles.Clear(); }
					if (location_same) tl.Info.Location = null;
					if (date_same) tl.Info.Date = null;
				}

				// If all tracks have exactly the same mixture of performers and ensembles, then promote those to the "album" level and remove them
				if (muc_same) {
					// The shared mix is reported at album level as main performers only, with no
					// ensembles, and performers_same is forced on so the return value includes it.
					performers.Replace(muc);
					ensembles.Clear();
					performers_same = true;
				}

				// For parts of a big work, re-do the shuffle so we can get overall info.
				foreach (var t in tls.Where(x => x.LineType == "Performance")) {
					// Fresh state for each Performance line, so one work's parts never affect
					// another's.
					var composers_for_work = new HashSet<Zalsabex.Broker.Api.PerformerLite>();
					var arrangers_for_work = new HashSet<Zalsabex.Broker.Api.PerformerLite>();
					var librettists_for_work = new HashSet<Zalsabex.Broker.Api.PerformerLite>();
					var lyricists_for_work = new HashSet<Zalsabex.Broker.Api.PerformerLite>();
					var conductors_for_work = new HashSet<Zalsabex.Broker.Api.PerformerLite>();
					var performers_for_work = new HashSet<Zalsabex.Broker.Api.PerformerLite>();
					var ensembles_for_work = new HashSet<Zalsabex.Broker.Api.PerformerLite>();
					var muc_for_work = new HashSet<Zalsabex.Broker.Api.PerformerLite>();
					string location_for_work = null, date_for_work = null;
					var composers_same_for_work = true;
					var arrangers_same_for_work = true;
					var librettists_same_for_work = true;
					var lyricists_same_for_work = true;
					var conductors_same_for_work = true;
					var performers_same_for_work = true;
					var ensembles_same_for_work = true;
					var muc_same_for_work = true;
					var location_same_for_work = true;
					var date_same_for_work = true;
					var first_for_work = true;
					var muce_for_work = new Dictionary<TrackLine, List<Zalsabex.Broker.Api.PerformerLite>>();
					// Turns true as soon as any part with Info is not live; it stays false only
					// when every part with Info is live.
					var isnotlive = false;
					// Parts are the MultiPart lines collected for this work. They are also entries
					// of tls, so the album-level stripping above has already been applied to them.
					foreach (var tl in t.Parts) {
						if (tl.Info == null) {
							muce_for_work[tl] = new List<Zalsabex.Broker.Api.PerformerLite>();
						} else {
							muce_for_work[tl] = tl.Info.Ensembles.Concat(tl.Info.MainPerformers).Distinct().ToList();
						}
						if (tl.Info != null) isnotlive = isnotlive || !tl.Info.IsLive;
						// The same seed-and-compare scheme as the album pass, limited to this
						// work's parts.
						if (first_for_work) {
							first_for_work = false;
							location_for_work = tl.Info.Location; date_for_work = tl.Info.Date;
							composers_for_work.Replace(tl.Info.Composers); arrangers_for_work.Replace(tl.Info.Arrangers); librettists_for_work.Replace(tl.Info.Librettists); lyricists_for_work.Replace(tl.Info.Lyricists); conductors_for_work.Replace(tl.Info.Conductors); performers_for_work.Replace(tl.Info.MainPerformers); ensembles_for_work.Replace(tl.Info.Ensembles); muc_for_work.Replace(muce_for_work[tl]);
						} else {
							if (tl.Info.Composers.Count != composers_for_work.Count) composers_same_for_work = false;
							if (tl.Info.Arrangers.Count != arrangers_for_work.Count) arrangers_same_for_work = false;
							if (tl.Info.Librettists.Count != librettists_for_work.Count) librettists_same_for_work = false;
							if (tl.Info.Lyricists.Count != lyricists_for_work.Count) lyricists_same_for_work = false;
							if (tl.Info.Conductors.Count != conductors_for_work.Count) conductors_same_for_work = false;
							if (tl.Info.MainPerformers.Count != performers_for_work.Count) performers_same_for_work = false;
							if (tl.Info.Ensembles.Count != ensembles_for_work.Count) ensembles_same_for_work = false;
							if (muce_for_work[tl].Count != muc_for_work.Count) muc_same_for_work = false;
							if (composers_same_for_work) foreach (var p in tl.Info.Composers) if (!composers_for_work.Contains(p)) { composers_same_for_work = false; break; }
							if (arrangers_same_for_work) foreach (var p in tl.Info.Arrangers) if (!arrangers_for_work.Contains(p)) { arrangers_same_for_work = false; break; }
							if (librettists_same_for_work) foreach (var p in tl.Info.Librettists) if (!librettists_for_work.Contains(p)) { librettists_same_for_work = false; break; }
							if (lyricists_same_for_work) foreach (var p in tl.Info.Lyricists) if (!lyricists_for_work.Contains(p)) { lyricists_same_for_work = false; break; }
							if (conductors_same_for_work) foreach (var p in tl.Info.Conductors) if (!conductors_for_work.Contains(p)) { conductors_same_for_work = false; break; }
							if (performers_same_for_work) foreach (var p in tl.Info.MainPerformers) if (!performers_for_work.Contains(p)) { performers_same_for_work = false; break; }
							if (ensembles_same_for_work) foreach (var p in tl.Info.Ensembles) if (!ensembles_for_work.Contains(p)) { ensembles_same_for_work = false; break; }
							if (muc_same_for_work) foreach (var p in muce_for_work[tl]) if (!muc_for_work.Contains(p)) { muc_same_for_work = false; break; }
							if (location_same_for_work && tl.Info.Location != location_for_work) location_same_for_work = false;
							if (date_same_for_work && tl.Info.Date != date_for_work) date_same_for_work = false;
						}
					}

					// Now strip out the same things (e.g. all credits if all lines are the same)
					foreach (var tl in t.Parts) {
						if (composers_same_for_work) tl.Info.Composers.Clear();
						if (arrangers_same_for_work) tl.Info.Arrangers.Clear();
						if (librettists_same_for_work) tl.Info.Librettists.Clear();
						if (lyricists_same_for_work) tl.Info.Lyricists.Clear();
						if (conductors_same_for_work) tl.Info.Conductors.Clear();
						if (performers_same_for_work) tl.Info.MainPerformers.Clear();
						if (ensembles_same_for_work) tl.Info.Ensembles.Clear();
						if (muc_same_for_work) { tl.Info.MainPerformers.Clear(); tl.Info.Ensembles.Clear(); }
						if (location_same_for_work) tl.Info.Location = null;
						if (date_same_for_work) tl.Info.Date = null;
						// A part's composition date is always cleared; the work line gets one
						// further down when its first part qualifies.
						tl.Info.CompositionDate = null;
					}

					// If all parts have exactly the same mixture of performers and ensembles, then promote those to the "work" level and remove them
					if (muc_same_for_work) {
						performers_for_work.Replace(muc_for_work);
						ensembles_for_work.Clear();
						performers_same_for_work = true;
					}

					// and assign
					t.Info = new ComputedTrackInfo();
					if (composers_same_for_work) t.Info.Composers.Replace(composers_for_work);
					if (arrangers_same_for_work) t.Info.Arrangers.Replace(arrangers_for_work);
					if (librettists_same_for_work) t.Info.Librettists.Replace(librettists_for_work);
					if (lyricists_same_for_work) t.Info.Lyricists.Replace(lyricists_for_work);
					if (conductors_same_for_work) t.Info.Conductors.Replace(conductors_for_work);
					if (performers_same_for_work) t.Info.MainPerformers.Replace(performers_for_work);
					if (ensembles_same_for_work) t.Info.Ensembles.Replace(ensembles_for_work);
					if (location_same_for_work) t.Info.Location = location_for_work;
					if (date_same_for_work) t.Info.Date = date_for_work;
					// When every part is live, the live flag moves to the work line and is cleared
					// on the parts, so it shows once.
					if (!isnotlive) {
						t.Info.IsLive = true;
						foreach (var tl in t.Parts.Where(x => x.Info != null)) {
							tl.Info.IsLive = false;
						}
					}
					// The composition date comes from the first part's work, but only when one of
					// that work's composers is marked classical or the isclassicalgenre argument
					// is set.
					if (t.Parts.Count > 0) {
						var t1 = t.Parts.First().Track;
						if (t1.Performance != null) {
							if (t1.Performance.Work.Composers.Any(x => x.IsClassicalComposer) || isclassicalgenre) {
								t.Info.CompositionDate = t1.Performance.Work.property_get_date();
							}
						}
					}
				}
			}

			// Runs when the performer sets were not all identical (or could not be compared), to
			// still lift any individual performer who appears on every line.
			if (!performers_same) {
				// Promote performers that were on every line to the album level
				performers.Clear();
				var tls_with_info = tls.Where(x => x.Info != null).ToList();
				// Maps each performer on a line with Info to the lines that list them, then keeps
				// those whose line count equals the number of lines with Info. For example, lines
				// {X,Y}, {X}, {X,Z} give moved_up = {X}.
				var moved_up = tls.Where(x => x.Info != null).SelectMany(x => x.Info.MainPerformers).Distinct().ToDictionary(x => x, x => tls.Where(y => y.Info != null && y.Info.MainPerformers.Contains(x)).ToList()).Where(x => x.Value.Count == tls_with_info.Count).Select(x => x.Key).ToList();
				if (moved_up.Count > 0) {
					performers_same = true;
					foreach (var n in moved_up) {
						if (!performers.Contains(n)) performers.Add(n);
						foreach (var tl in tls_with_info) {
							tl.Info.MainPerformers.Remove(n);
							// Each line is marked so the display can show that album-level main
							// performers also apply to it.
							tl.Info.AlsoMainPerformers = true;
						}
					}
				}
			}

			// Add the album attributes and return
			var ci = new ComputedTrackInfo();
			// Only fields whose flag stayed true reach the album-level result; a field that varies
			// between lines stays empty here.
			if (composers_same) ci.Composers.Replace(composers);
			if (arrangers_same) ci.Arrangers.Replace(arrangers);
			if (librettists_same) ci.Librettists.Replace(librettists);
			if (lyricists_same) ci.Lyricists.Replace(lyricists);
			if (conductors_same) ci.Conductors.Replace(conductors);
			if (performers_same) ci.MainPerformers.Replace(performers);
			if (ensembles_same) ci.Ensembles.Replace(ensembles);
			if (location_same) ci.Location = location;
			if (date_same) ci.Date = date;

			// Completely empty? Strip if all album MPCs
			if (ci.Location == null && ci.Date == null) {
				// Removes the album's own main performers from the computed list. For example,
				// {X,Y} with album {X} gives {Y} and sets AlsoMainPerformers; if nothing is
				// removed, the list and flag are left as they are.
				var n = ci.MainPerformers.Except(_album.MainPerformers).ToList();
				if (n.Count != ci.MainPerformers.Count) {
					ci.MainPerformers = n;
					ci.AlsoMainPerformers = true;
				}
			}

			return ci;
		}

		/// <summary>
		/// Rebuilds all lines from _tracks, then calls ComputeAllTrackInfo, then removes any
		/// performer who is on every line. When showperformances is false, every visible track
		/// becomes a plain Track line and no performance grouping happens.
		/// </summary>
		public void ComputeTrackInfo(bool showperformances) {
			// Only the first track's album genres are checked; an empty track list leaves both
			// flags false.
			var isclassicalgenre = _tracks.Count > 0 && _tracks[0].Album.Genres.Any(x => x == "Classical" || x == "Vocal" || x == "Jazz");
			var iscomposerreleventgenre = _tracks.Count > 0 && _tracks[0].Album.Genres.Any(x => x == "Classical");
			// MediaTitle header lines are added only when every track's album is of type Work or
			// has a ShowPerformanceDate set.
			var allwork = _tracks.Count > 0 && _tracks.All(x => x.Album.Type == AlbumType.Work || x.Album.ShowPerformanceDate != null);
			var tls = new ListDataSource<TrackLine>();
			int trackNo = -1;
			Zalsabex.Broker.Api.Track prev = null;
			TrackLine media_title = null;
			TrackLine performance = null;
			foreach (var t in _tracks) {
				trackNo++;
				// Hidden tracks are left out unless the root's ShowHidden is set; a skipped track
				// does not update prev.
				if (!t.IsTrackHidden || _root.ShowHidden) {
					if (allwork) {
						// A new header starts whenever the media title differs from the previous
						// visible track's. For example, titles A, A, B give header A counting 2
						// tracks with their summed seconds, then header B.
						if (prev == null || prev.MediaTitle != t.MediaTitle) {
							tls.Add(new TrackLine { LineType = "MediaTitle", MediaTitle = t.MediaTitle, MediaTitleTotalSeconds = 0, MediaTitleTotalTracksCount = 0 });
							media_title = tls[tls.Count - 1];
						}
						if (media_title != null) {
							media_title.MediaTitleTotalSeconds += t.LengthSeconds;
							media_title.MediaTitleTotalTracksCount += 1;
						}
					}
					// A track with no Performance, or any track when performances are not shown,
					// becomes a plain Track line.
					if (!showperformances || t.Performance == null) {
						var tl = new TrackLine { LineType = "Track", Track = t, Info = new ComputedTrackInfo(iscomposerreleventgenre, isclassicalgenre, _album, t), };
						tls.Add(tl);
						prev = t;
					} else if (t.PerformanceDetails.Tracks.Where(x => _root.ShowHidden || !x.IsTrackHidden).Count() <= 1) {
						var tl = new TrackLine { LineType = "SinglePart", Track = t, Info = new ComputedTrackInfo(iscomposerreleventgenre, isclassicalgenre, _album, t) };
						tls.Add(tl);
						// The last entry is the line just added, so a SinglePart line lists itself
						// as its only part.
						tls[tls.Count - 1].Parts.Add(tl);
					} else if (tls.Count == 0 || prev == null || prev.Performance != t.Performance) {
						performance = new TrackLine { LineType = "Performance", Track = t, Info = null }; // compute later
						tls.Add(performance);
						if (t.SectionName != null) {
							var s = new TrackLine { LineType = "Section", Track = t, Info = null };
							tls.Add(s);
						}
						var tl = new TrackLine {
							LineType = "MultiPart", Track = t, Info = new ComputedTrackInfo(iscomposerreleventgenre, isclassicalgenre, _album, t)
						};
						tls.Add(tl);
						performance.Parts.Add(tl);
					} else {
						// A Section line is added only when the section name differs from the
						// previous track's.
						if (t.SectionName != null) {
							if (prev?.SectionName != t.SectionName) {
								var s = new TrackLine { LineType = "Section", Track = t, Info = null };
								tls.Add(s);
							}
						}
						var tl = new TrackLine { LineType = "MultiPart", Track = t, Info = new ComputedTrackInfo(iscomposerreleventgenre, isclassicalgenre, _album, t) };
						tls.Add(tl);
						// Relies on performance being set by an earlier track of the same group.
						performance.Parts.Add(tl);
					}
					prev = t;
				}
			}

			// Must run after every line's Info exists, because it compares and clears those
			// per-line lists.
			_alltrackinfo = ComputeAllTrackInfo(iscomposerreleventgenre, tls);

			// Checks both the album's and the computed album-level main performers. Any such
			// performer found on every line with Info is removed from the lines, and the lines are
			// flagged with AlsoMainPerformers.
			foreach (var mp in _album.MainPerformers.Concat(_alltrackinfo.MainPerformers).Distinct()) {
				if (tls.Where(x => x.Info != null).All(x => x.Info.MainPerformers.Contains(mp))) {
					foreach (var t in tls) {
						t.Info.MainPerformers.Remove(mp);
						t.Info.AlsoMainPerformers = true;
					}
				}
			}

			// Publishes the new list and album info, then notifies the root so bound views
			// refresh.
			_tracklines = tls;
			_root.NotifyChanged(this);
		}

		/// <summary>
		/// Credits for one line, or for the album or a work when built empty and filled by
		/// ComputeAllTrackInfo. The lists are public fields, so that method can clear or replace
		/// them directly.
		/// </summary>
		public class ComputedTrackInfo {
			public Credits AllCredits;
			public List<Zalsabex.Broker.Api.PerformerLite> Librettists= new List<Zalsabex.Broker.Api.PerformerLite>(), 
				Lyricists= new List<Zalsabex.Broker.Api.PerformerLite>(),
				Arrangers = new List<Zalsabex.Broker.Api.PerformerLite>(), 
				Composers = new List<Zalsabex.Broker.Api.PerformerLite>(), 
				Conductors = new List<Zalsabex.Broker.Api.PerformerLite>(), 
				MainPerformers = new List<Zalsabex.Broker.Api.PerformerLite>(), 
				Ensembles = new List<Zalsabex.Broker.Api.PerformerLite>();
			public string Location, Date, CompositionDate;
			public bool AlsoMainPerformers;
			public bool IsLive;

			public ComputedTrackInfo() { }
			/// <summary>
			/// Fills the lists from a track's credits in stages: composers and all credits, then
			/// arrangers, librettists and lyricists split out of the composers, then conductors,
			/// ensembles and performers, and finally popularity-ranked truncation.
			/// </summary>
			public ComputedTrackInfo(bool isclassicalgenre, bool iscomposerreleventgenre, Zalsabex.Broker.Api.Album album, Zalsabex.Broker.Api.Track t) {
				// Tracks without a performance, or whose work DetailsUtil.IsWorkInteresting
				// rejects, use only the track's own credits.
				if (t.Performance == null || !DetailsUtil.IsWorkInteresting(t.Performance.Work)) {
					if (t.Credits.Count > 0) {
						AllCredits = new Credits(t.Credits);
					} else {
						AllCredits = null;
					}
					// Composer credits for unknown composers are dropped, and the rest are kept
					// only when iscomposerreleventgenre is set or verbosity is All.
					MainPerformers.Replace(t.Credits.Where(x => x.Type == CreditType.MainPerformer).Select(x => x.Performer).Distinct());
					var dbp = t.Credits.Where(x => x.Type == CreditType.Composer && !x.Performer.IsUnknownComposer).Select(x => x.Performer).Distinct().ToList();
					if (iscomposerreleventgenre ||
						RootBase.Instance.ComposerVerbosity == ComposerVerbosity.All) {
						Composers.Replace(dbp);
					}
				} else {
					// For an interesting work, credits are merged from the track, the work's
					// composers (wrapped as Composer credits) and the performance details. Unknown
					// composers and various-artists entries are excluded, and Distinct removes
					// repeats.
					var allcredits = t.Credits.Concat(t.Performance.Work.Composers.Select(p => new Credit(p, "Composer", type: CreditType.Composer))).Concat(t.PerformanceDetails.Credits).Where(x => !x.Performer.IsUnknownComposer && !x.Performer.IsVariousArtists).Distinct().ToArray();
					if (allcredits.Length > 0) {
						AllCredits = new Credits(allcredits);
					} else {
						AllCredits = null;
					}
					// The same three sources, filtered to Composer credits; unknown composers are
					// removed only from the work's list.
					var allcomposers = t.Credits.Concat(t.Performance.Work.Composers.Select(p => new Credit(p, "Composer", type: CreditType.Composer)).Where(x => !x.Performer.IsUnknownComposer)).Concat(t.PerformanceDetails.Credits).Where(x => x.Type == CreditType.Composer).Select(x => x.Performer).Distinct().ToList();
					if (iscomposerreleventgenre ||
						RootBase.Instance.ComposerVerbosity == ComposerVerbosity.All) {
						Composers.Replace(allcomposers);
					} else if (RootBase.Instance.ComposerVerbosity == ComposerVerbosity.More) {
						var inalbum = allcomposers.Where(x => !((AlbumLite)album).MainPerformers.Contains(x)).Count();
						if (inalbum > 0) {
							Composers.Replace(allcomposers.Where(x => !((AlbumLite)album).MainPerformers.Contains(x)));
						}
					}
				}
				// Arrangers are composers whose credit role is in _arranger_roles. The remaining
				// Composers are people who also hold a Composer credit with some other role, so a
				// person with both kinds of credit stays in both lists.
				var arrangers = t.Credits.Where(x => x.Type == CreditType.Composer && _arranger_roles.Contains(x.Role)).Select(x => x.Performer).Distinct().Where(x => Composers.Contains(x)).ToList();
				if (arrangers.Count > 0) {
					var others = t.Credits.Where(x => x.Type == CreditType.Composer && !_arranger_roles.Contains(x.Role)).Select(x => x.Performer).Distinct().Where(x => Composers.Contains(x)).ToList();
					Composers.Replace(others);
					Arrangers.Replace(arrangers);
				}
				// Any credit of role Librettist, whatever its type, moves that person out of
				// Composers, unless they also hold a credit with a different role.
				var librettists = t.Credits.Where(x => x.Role == "Librettist").Select(x => x.Performer).Distinct().Where(x => Composers.Contains(x)).ToList();
				if (librettists.Count > 0) {
					var others = t.Credits.Where(x => x.Role != "Librettist").Select(x => x.Performer).Distinct().Where(x => Composers.Contains(x)).ToList();
					Composers.Replace(others);
					Librettists.Replace(librettists);
				}
				// Handles lyricists the same way as librettists.
				var lyricists = t.Credits.Where(x => x.Role == "Lyricist").Select(x => x.Performer).Distinct().Where(x => Composers.Contains(x)).ToList();
				if (lyricists.Count > 0) {
					var others = t.Credits.Where(x => x.Role != "Lyricist").Select(x => x.Performer).Distinct().Where(x => Composers.Contains(x)).ToList();
					Composers.Replace(others);
					Lyricists.Replace(lyricists);
				}
				// Strip out the lyricists if the composer list was same
				if (Composers.OrderBy(x => x.PerformerId).SequenceEqual(Lyricists.OrderBy(x => x.PerformerId))) {
					Lyricists.Clear();
				}
				// These are taken per track; ComputeAllTrackInfo later removes them from lines
				// where every line has the same value.
				Date = t.property_get_date();
				Location = t.PerformanceLocation;
				// A track that is a show is never marked live.
				IsLive = t.IsLive && !t.property_get_is_show();
				if (t.Performance != null) {
					// With the isclassicalgenre argument set, conductors, ensembles and soloists
					// are separated in that order, and each list excludes the people already
					// placed.
					if (isclassicalgenre) {
						Conductors.Replace(t.Credits.Where(x => x.Type == CreditType.Conductor).Select(x => x.Performer).Distinct());
						Ensembles.Replace(t.Credits.Where(x => x.Type == CreditType.Ensemble).Select(x => x.Performer).Distinct().Except(Conductors));
						MainPerformers.Replace(t.Credits.Where(x => x.Type == CreditType.MainPerformer).Select(x => x.Performer).Distinct().Except(Ensembles).Except(Conductors));
					} else {
						// Without it, ensemble credits are folded into MainPerformers, and
						// Ensembles and Conductors stay empty.
						MainPerformers.Replace(t.Credits.Where(x => x.Type == CreditType.MainPerformer || x.Type == CreditType.Ensemble).Select(x => x.Performer).Distinct().Except(Ensembles).Except(Conductors));
					}
					if (t.Performance.Work.Composers.Any(x => x.IsClassicalComposer) || isclassicalgenre) {
						CompositionDate = t.Performance.Work.property_get_date();
					}
				}
				// If the performers are exactly the album's main performers (same count, each
				// contained) and there is no ensemble, the line shows none, because the album
				// already credits them.
				if (Ensembles.Count == 0 && MainPerformers.Count == t.Album.MainPerformers.Count) {
					var is_all_album_artists = true;
					foreach (var r in MainPerformers) {
						if (!t.Album.MainPerformers.Contains(r)) {
							is_all_album_artists = false;
							break;
						}
					}
					if (is_all_album_artists) {
						MainPerformers.Clear();
					}
				}

				// Caps at the default verbosity are 2 composers and 1 person for the other roles.
				// More raises both to 4, and All removes the limit.
				var num_composers = 2;
				var num_people = 1;

				switch (RootBase.Instance.ComposerVerbosity) {
					case ComposerVerbosity.More:
						num_composers = 4;
						num_people = 4;
						break;
					case ComposerVerbosity.All:
						num_composers = int.MaxValue;
						num_people = int.MaxValue;
						break;
				}

				// Album main performers rank at 1; anyone else ranks by PerformerPopularity, or 0
				// when that is unset.
				Func<Zalsabex.Broker.Api.PerformerLite, double> popularity = p => album.MainPerformers.Contains(p) ? 1d : p.PerformerPopularity.GetValueOrDefault();

				// OrderByDescending is stable, so ties keep their credit order. For example,
				// composers at 0.9, unset and 0.5 under the default cap keep 0.9 and 0.5. Each
				// list is replaced by a new instance.
				Composers = Enumerable.ToList(Enumerable.Take(Enumerable.OrderByDescending(Composers, cvh), num_composers));
				Arrangers = Enumerable.ToList(Enumerable.Take(Enumerable.OrderByDescending(Arrangers, cvh), num_people));
				Lyricists = Enumerable.ToList(Enumerable.Take(Enumerable.OrderByDescending(Lyricists, cvh), num_people));
				Librettists = Enumerable.ToList(Enumerable.Take(Enumerable.OrderByDescending(Librettists, cvh), num_people));
				Conductors = Enumerable.ToList(Enumerable.Take(Enumerable.OrderByDescending(Conductors, popularity), 1)); // only one in Conductors
				// At most six main performers are kept, whatever the verbosity.
				MainPerformers = Enumerable.ToList(Enumerable.Take(Enumerable.OrderByDescending(MainPerformers, popularity), 6));
			}
			/// <summary>
			/// Role names counted as arranging rather than composing, matched by exact,
			/// case-sensitive string comparison.
			/// </summary>
			static HashSet<string> _arranger_roles = new HashSet<string>{ "Arranger", "Associate Arranger", "Re-Arranger", "Remix Arranger", "Accordion Arrangement", "Acoustic Guitar Arrangement", "Alto (Tenor) Horn Arrangement", "Alto Saxophone Arrangement", "Alto Vocals Arrangement", "Background Vocals Arrangement", "Baglama Arrangement", "Bandoneón Arrangement", "Banjo Arrangement", "Baritone Saxophone Arrangement", "Bass Arrangement", "Bass Drum Arrangement", "Bass Flute Arrangement", "Bass Guitar Arrangement", "Bass Saxophone Arrangement", "Bass Synthesizer Arrangement", "Bass Viol Arrangement", "Bassoon Arrangement", "Bayan Arrangement", "Bell Arrangement", "Bouzouki Arrangement", "Bowed String Instrument Arrangement", "Brass Arrangement", "Castanets Arrangement", "Celesta Arrangement", "Cello Arrangement", "Celtic Harp Arrangement", "Chamberlin Arrangement", "Choir Arrangement", "Clarinet Arrangement", "Clavichord Arrangement", "Concertina Arrangement", "Congas Arrangement", "Cor Anglais Arrangement", "Cornet Arrangement", "Countertenor Arrangement", "Crumhorn Arrangement", "Cymbals Arrangement", "Dialogue Arrangement", "Double Bass Arrangement", "Double Reed Arrangement", "Drum Arrangement", "Drum Machine Arrangement", "Dulcimer Arrangement", "E-bow Arrangement", "Effects Arrangement", "Electric Bass Guitar Arrangement", "Electric Guitar Arrangement", "Electric Piano Arrangement", "Electric Upright Bass Arrangement", "Electric Viola Arrangement", "Electric Violin Arrangement", "Electronic Arrangement", "Electronic Drums Arrangement", "Electronic Instruments Arrangement", "Electronic Organ Arrangement", "Ensemble Arrangement", "Erhu Arrangement", "Euphonium Arrangement", "Fiddle Arrangement", "Fife Arrangement", "Flugelhorn Arrangement", "Flute Arrangement", "Fortepiano Arrangement", "French Horn Arrangement", "Gamelan Arrangement", "Glass Harmonica Arrangement", "Glockenspiel Arrangement", "Grand Piano Arrangement", "Guitar Arrangement", "Guitaret Arrangement", "Guqin Arrangement", "Guzheng Arrangement", "Hammond Organ Arrangement", "Handbells Arrangement", "Harmonic Arrangement", "Harmonica Arrangement", "Harmonium Arrangement", "Harp Arrangement", "Harpsichord Arrangement", "Horn Arrangement", "Hurdy-gurdy Arrangement", "Instrument Arrangement", "Kantele Arrangement", "Keyboard Arrangement", "Koto Arrangement", "Lap Steel Guitar Arrangement", "Lead Vocals Arrangement", "Lute Arrangement", "Lyre Arrangement", "Mambo Arrangement", "Mandolin Arrangement", "Mariachi Arrangement", "Marimba Arrangement", "Marxophone Arrangement", "Mellotron Arrangement", "Melodica Arrangement", "Melody Arrangement", "Metallophone Arrangement", "Mezzo-Soprano Arrangement", "MIDI Arrangement", "Mini Moog Arrangement", "Moog Arrangement", "Musical Box Arrangement", "Musical Saw Arrangement", "Oboe Arrangement", "Orchestral Arrangement", "Organ Arrangement", "Other Instruments Arrangement", "Other Vocals Arrangement", "Overdub Arrangement", "Pedal Piano Arrangement", "Percussion Arrangement", "Piano Arrangement", "Piccolo Arrangement", "Pipa Arrangement", "Pipe Organ Arrangement", "Psaltery Arrangement", "Recorder Arrangement", "Reeds Arrangement", "Remix Vocals Arrangement", "Rhodes Piano Arrangement", "Rhythm Arrangement", "Rhythm Stick Arrangement", "Sample Arrangement", "Saxophone Arrangement", "Sequencing Arrangement", "Shofar Arrangement", "Sitar Arrangement", "Slit Drum Arrangement", "Soprano Arrangement", "Soprano Saxophone Arrangement", "Spoken Vocals Arrangement", "Steel Drums Arrangement", "Steel Pan Arrangement", "String Quartet Arrangement", "Strings Arrangement", "Struck Idiophone Arrangement", "Symphonic Arrangement", "Synthesizer Arrangement", "Synthesizer Strings Arrangement", "Tabla Arrangement", "Tambourine Arrangement", "Tenor Saxophone Arrangement", "Theorbo Lute Arrangement", "Theremin Arrangement", "Trombone Arrangement", "Trumpet Arrangement", "Tuba Arrangement", "Turntable Arrangement", "Ukulele Arrangement", "Vacuum Cleaner Arrangement", "Valved Brass Instruments Arrangement", "Vibraphone Arrangement", "Vihuela Arrangement", "Viola Arrangement", "Viola da Gamba Arrangement", "Violin Arrangement", "Virginal Arrangement", "Vocal Arrangement", "Vuvuzela Arrangement", "Whistle Arrangement", "Wind Arrangement", "Woodwind Arrangement", "Wurlitzer Electric Piano Arrangement", "Xiao Arrangement", "Yangqin Arrangement", "Crumar Orchestration", "Electronic Orchestration", "Orchestration", "Original Orchestration", "Re-Orchestration", "Score Orchestration", "Song Orchestration", "Strings Orchestration", "Supervising Orchestrator", "Synthesizer Orchestration" };

			public Credits property_all_credits { get { return AllCredits; } }

			public List<Zalsabex.Broker.Api.PerformerLite> property_composers { get { return Composers; } }
			public List<Zalsabex.Broker.Api.PerformerLite> property_arrangers { get { return Arrangers; } }
			public List<Zalsabex.Broker.Api.PerformerLite> property_librettists { get { return Librettists; } }
			public List<Zalsabex.Broker.Api.PerformerLite> property_lyricists { get { return Lyricists; } }
			public List<Zalsabex.Broker.Api.PerformerLite> property_conductors { get { return Conductors; } }
			public List<Zalsabex.Broker.Api.PerformerLite> property_main_performers { get { return MainPerformers; } }
			public List<Zalsabex.Broker.Api.PerformerLite> property_ensembles { get { return Ensembles; } }

			public string property_location { get { return Location; } }
			public string property_date { get { return Date; } }
			public string property_composition_date { get { return CompositionDate; } }
			public bool property_also_main_performers { get { return AlsoMainPerformers; } }
			public bool property_is_live { get { return IsLive; } }
			/// <summary>
			/// Composer ranking key; a missing ComposerPopularity ranks as 0.
			/// </summary>
			internal static double cvh(PerformerLite p) {
				return p.ComposerPopularity.GetValueOrDefault();
			}
		}

		/// <summary>
		/// One display row. LineType is one of MediaTitle, Track, SinglePart, Performance, Section
		/// or MultiPart, and only some fields apply to each: MediaTitle rows use the media fields,
		/// while header rows have null Info until ComputeAllTrackInfo fills Performance rows.
		/// </summary>
		public class TrackLine
		{
			/// <summary>
			/// Parts always starts as an empty list, so grouping code can add to it without a null
			/// check.
			/// </summary>
			public TrackLine() {
				Parts = new List<TrackLine>();
			}
			public string LineType { get; set; }
			public Zalsabex.Broker.Api.Track Track { get; set; }
			public ComputedTrackInfo Info { get; set; }
			/// <summary>
			/// For a Performance row this holds its MultiPart rows; for a SinglePart row it holds
			/// the row itself.
			/// </summary>
			public List<TrackLine> Parts { get; set; }
			public string MediaTitle { get; set; }
			/// <summary>
			/// Running totals built up by ComputeTrackInfo as tracks under this media title are
			/// added.
			/// </summary>
			public int MediaTitleTotalSeconds { get; set; }
			public int MediaTitleTotalTracksCount { get; set; }
			public string property_line_type { get { return LineType; } }
			public Zalsabex.Broker.Api.Track property_track { get { return Track; } }
			public ComputedTrackInfo property_info { get { return Info; } }
			public List<TrackLine> property_parts { get { return Parts; } }
			public string property_media_title { get { return MediaTitle; } }
			public int property_media_title_total_seconds { get { return MediaTitleTotalSeconds; } }
			public int property_media_title_total_tracks_count { get { return MediaTitleTotalTracksCount; } }

			public int property_total_performance_count { get; set; }
			public int property_library_performance_count { get; set; }

			/// <summary>
			/// Rows that both carry a Track compare by Track alone, so a Performance header and its
			/// first MultiPart row compare equal. Otherwise rows compare by the media-title name,
			/// seconds and track count.
			/// </summary>
			public override bool Equals(object t) {
				if (t is TrackLine == false) return false;
				if (Track != null && ((TrackLine)t).Track != null) {
					return Track.Equals(((TrackLine)t).Track);
				} else {
					return (MediaTitle == ((TrackLine)t).MediaTitle && MediaTitleTotalSeconds == ((TrackLine)t).MediaTitleTotalSeconds && MediaTitleTotalTracksCount == ((TrackLine)t).MediaTitleTotalTracksCount);
				}
			}
			/// <summary>
			/// Matches the two cases in Equals: rows with a Track hash by TrackId, and other rows
			/// combine the three media-title fields with XOR.
			/// </summary>
			public override int GetHashCode() {
				if (Track == null) {
					return MediaTitle.GetHashCode() ^ MediaTitleTotalSeconds.GetHashCode() ^ MediaTitleTotalTracksCount.GetHashCode();
				} else {
					return Track.TrackId.GetHashCode();
				}
			}
			public override string ToString() {
				return $"TrackLine[LineType={LineType}, Track={Track}, Info={Info}, Parts={Parts}]";
			}
		}

		public class Perf {
			public PerformerLite P { get; set; }
			public int Flags { get; set; }

		}

	}
}
