/*
 * Builds the facet counts shown beside a track browser: per-value histograms for quality, source,
 * genre, role, label, credited people, work, period, form and instrumentation, plus yes/no counts
 * for library, played, favorite, live and complete performance. Counts from a remote browse
 * result, when one is given, are copied in first. Local library groups are then walked once per
 * filter in a list built from the top filter. For each facet whose criteria use Any mode, that
 * list gets a copy of the top filter with that facet's own criteria cleared, and that facet is
 * counted only on its copy's pass. Items with no library track then add to the not-in-library
 * counts, and each accumulator is converted into the list properties the class exposes.
 */
using Base;
using ohNet;
using PribeNia;
using Zalsabex;
using Zalsabex.Contracts;
using Eldelin.Broker.Api;
using Eldelin.Broker.Api.Concrete;
using Eldelin.Broker.Interfaces;
using Eldelin.Broker.Loader;
using Eldelin.Broker.Media;
using Eldelin.Broker.Messages.Requests;
using Eldelin.Broker.Platform;
using Eldelin.Broker.RemoteStorage;
using Eldelin.Broker.Services;
using Eldelin.Concurrency;
using Eldelin.Remoting;
using Eldelin.Soundchamber;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Eldelin.Broker.Music
{
	/// <summary>
	/// All state is set in the constructor; every property has a private setter, and nothing in
	/// this class changes it afterwards.
	/// </summary>
	public class TrackBrowserFilterInfo : SharedObject<TrackBrowserFilterInfo, MediaThread>, Broker.Api.TrackBrowserFilterInfo
	{
		/// <summary>
		/// items and libraryunfiltered are sequences of groups, and a group adds at most one to
		/// each facet value however many tracks it holds. topfilter may be null: then only the
		/// browse counts and the pass over items contribute, and each Finish call gets a null mode
		/// and a null selection. performer, when given, is passed to GetAllRoles for every track.
		/// </summary>
		public TrackBrowserFilterInfo(Library library, TrackBrowserLibraryFilter topfilter, bool isinlibrary, Profile profile, Zalsabex.ServiceProxies.BrowseService.TrackFilterInfo browse_filterinfo, IEnumerable<TrackBrowserItem[]> items, IEnumerable<LibraryTrack[]> libraryunfiltered, SortEnv sortEnv, LibraryPerformer performer = null)
		{
			// Used for the per-track favorite and last-play lookups, which are made for this
			// profile.
			var profileidguid = profile.ProfileId.GuidData;

			// Facet accumulators keyed by display value. The browse result and the local pass both
			// add into these same dictionaries, so a value reported by both is summed.
			var qualities = new Dictionary<string, int>();
			var sources = new Dictionary<MediaSource, int>();
			var eistgenres = new Dictionary<string, int>();
			var genreObjects = new Dictionary<GenreLite, int>();
			var eistroles = new Dictionary<string, int>();
			var eistlabels = new Dictionary<string, int>();
			// The performer and work builders take the library; Add accepts ids from the browse
			// result and LibraryPerformer or LibraryWork objects from the local pass.
			var composerIds = new PerformerHistogramBrowserBuilder(library);
			var conductorIds = new PerformerHistogramBrowserBuilder(library);
			var producerIds = new PerformerHistogramBrowserBuilder(library);
			var ensembleIds = new PerformerHistogramBrowserBuilder(library);
			var performerIds = new PerformerHistogramBrowserBuilder(library);
			var workIds = new WorkHistogramBrowserBuilder(library);
			var eistperiods = new Dictionary<string, int>();
			var eistforms = new Dictionary<string, int>();
			var eistinstrumentations = new Dictionary<string, int>();
			// Copied from the caller as given, not derived from any count computed here.
			IsInLibrary = isinlibrary;

			// Example of the merge: if the browse result reports genre "Jazz" with 5 and the
			// genres pass below finds 2 more groups tagged Jazz, the histogram ends at 7.
			if (browse_filterinfo != null)
			{
				int value;
				// Live counts come only from the browse result; without one, IsLiveCount and
				// IsNotLiveCount stay 0.
				if (browse_filterinfo.isLive.TryGetValue(true, out value))
				{
					IsLiveCount = value;
				}
				if (browse_filterinfo.isLive.TryGetValue(false, out value))
				{
					IsNotLiveCount = value;
				}
				// These complete-performance counts are starting values; the completeperformance
				// pass below increments them further.
				if (browse_filterinfo.isCompletePerformance.TryGetValue(true, out value))
				{
					IsCompletePerformanceCount = value;
				}
				if (browse_filterinfo.isCompletePerformance.TryGetValue(false, out value))
				{
					IsNotCompletePerformanceCount = value;
				}

				foreach (var p in browse_filterinfo.qualities)
				{
					var label = p.Key;
					int count = p.Value;
					// Add-or-insert: an existing entry is increased by count, a new one starts at
					// count.
					qualities[label] = qualities.TryGetValue(label, out value) ? value + count : count;
				}
				foreach (var p in browse_filterinfo.genres)
				{
					var tag = p.Key;
					int count = p.Value;
					eistgenres[tag] = eistgenres.TryGetValue(tag, out value) ? value + count : count;
				}

				// Genre objects start from the browse genre counts. Genres found by the local
				// pass below add to both eistgenres and genreObjects.
				foreach (var p in eistgenres)
				{
					var tag = p.Key;
					int count = p.Value;
					// If GetGenre returns the same GenreLite for two tags, the later tag's count
					// replaces the earlier one here.
					GenreLite genre = library.GetGenre(tag);
					genreObjects[genre] = count;
				}

				foreach (var p in browse_filterinfo.roles)
				{
					var role = p.Key;
					int count = p.Value;
					eistroles[role] = eistroles.TryGetValue(role, out value) ? value + count : count;
				}
				foreach (var p in browse_filterinfo.labels)
				{
					var label = p.Key;
					int count = p.Value;
					eistlabels[label] = eistlabels.TryGetValue(label, out value) ? value + count : count;
				}
				foreach (var p in browse_filterinfo.sources)
				{
					var str = p.Key;
					int count = p.Value;
					// If two browse strings map to the same MediaSource, their counts add into one
					// entry.
					var source = LibraryUtils.StringToMediaSource(str);
					sources[source] = sources.TryGetValue(source, out value) ? value + count : count;
				}
				// Browse ids carry their full count; the local pass adds LibraryPerformer objects
				// with 1 per group.
				foreach (var p in browse_filterinfo.composerIds)
				{
					var performerid = p.Key;
					int count = p.Value;
					composerIds.Add(performerid, count);
				}
				foreach (var p in browse_filterinfo.conductorIds)
				{
					var performerid = p.Key;
					int count = p.Value;
					conductorIds.Add(performerid, count);
				}
				foreach (var p in browse_filterinfo.producerIds)
				{
					var performerid = p.Key;
					int count = p.Value;
					producerIds.Add(performerid, count);
				}
				foreach (var p in browse_filterinfo.ensembleIds)
				{
					var performerid = p.Key;
					int count = p.Value;
					ensembleIds.Add(performerid, count);
				}
				foreach (var p in browse_filterinfo.performerIds)
				{
					var performerid = p.Key;
					int count = p.Value;
					performerIds.Add(performerid, count);
				}
				foreach (var p in browse_filterinfo.workIds)
				{
					var workid = p.Key;
					int count = p.Value;
					workIds.Add(workid, count);
				}
				foreach (var p in browse_filterinfo.periods)
				{
					var period = p.Key;
					int count = p.Value;
					eistperiods[period] = eistperiods.TryGetValue(period, out value) ? value + count : count;
				}
				foreach (var p in browse_filterinfo.forms)
				{
					var form = p.Key;
					int count = p.Value;
					eistforms[form] = eistforms.TryGetValue(form, out value) ? value + count : count;
				}
				foreach (var p in browse_filterinfo.instrumentations)
				{
					var instrumentation = p.Key;
					int count = p.Value;
					eistinstrumentations[instrumentation] = eistinstrumentations.TryGetValue(instrumentation, out value) ? value + count : count;
				}
			}

			if (topfilter != null)
			{
				// topfilter is always first; each clone added below is a separate filter, and a
				// facet variable equal to topfilter means that facet is counted on the topfilter
				// pass.
				var allfilters = new List<TrackBrowserLibraryFilter>();

				allfilters.Add(topfilter);

				// Only when complete-performance criteria are set does this become a clone with
				// both flags cleared, so groups on either side of the flag get counted.
				var completeperformance = topfilter;
				if (topfilter.Spec.Filter.RequireIsCompletePerformance || topfilter.Spec.Filter.ExcludeIsCompletePerformance)
				{
					allfilters.Add(completeperformance = topfilter.CloneWith(f =>
					{
						f.Filter.RequireIsCompletePerformance = false;
						f.Filter.ExcludeIsCompletePerformance = false;
					}));
				}

				var genres = topfilter;
				// A clone is made only when there is at least one require or exclude entry and the
				// mode is Any. For example, requiring "Jazz" in Any mode adds a clone with no
				// genre criteria, and the genre histogram is filled from groups that clone
				// accepts.
				if (topfilter.Spec.Filter.RequireGenres.Count + topfilter.Spec.Filter.ExcludeGenres.Count > 0 && topfilter.Spec.Filter.GenresMode == CriteriaMode.Any)
				{
					allfilters.Add(genres = topfilter.CloneWith(f =>
					{
						f.Filter.RequireGenres.Clear();
						f.Filter.ExcludeGenres.Clear();
					}));
				}
				// Labels, roles and every facet below follow the same rule as genres, each
				// clearing only its own require and exclude lists.
				var labels = topfilter;
				if (topfilter.Spec.Filter.RequireLabels.Count + topfilter.Spec.Filter.ExcludeLabels.Count > 0 && topfilter.Spec.Filter.LabelsMode == CriteriaMode.Any)
				{
					allfilters.Add(labels = topfilter.CloneWith(f =>
					{
						f.Filter.RequireLabels.Clear();
						f.Filter.ExcludeLabels.Clear();
					}));
				}
				var roles = topfilter;
				if (topfilter.Spec.Filter.RequireRoles.Count + topfilter.Spec.Filter.ExcludeRoles.Count > 0 && topfilter.Spec.Filter.RolesMode == CriteriaMode.Any)
				{
					allfilters.Add(roles = topfilter.CloneWith(f =>
					{
						f.Filter.RequireRoles.Clear();
						f.Filter.ExcludeRoles.Clear();
					}));
				}

				var composers = topfilter;
				if (topfilter.Spec.Filter.RequireComposers.Count + topfilter.Spec.Filter.ExcludeComposers.Count > 0 && topfilter.Spec.Filter.ComposersMode == CriteriaMode.Any)
				{
					allfilters.Add(composers = topfilter.CloneWith(f =>
					{
						f.Filter.RequireComposers.Clear();
						f.Filter.ExcludeComposers.Clear();
					}));
				}
				var conductors = topfilter;
				if (topfilter.Spec.Filter.RequireConductors.Count + topfilter.Spec.Filter.ExcludeConductors.Count > 0 && topfilter.Spec.Filter.ConductorsMode == CriteriaMode.Any)
				{
					allfilters.Add(conductors = topfilter.CloneWith(f =>
					{
						f.Filter.RequireConductors.Clear();
						f.Filter.ExcludeConductors.Clear();
					}));
				}
				var producers = topfilter;
				if (topfilter.Spec.Filter.RequireProducers.Count + topfilter.Spec.Filter.ExcludeProducers.Count > 0 && topfilter.Spec.Filter.ProducersMode == CriteriaMode.Any)
				{
					allfilters.Add(producers = topfilter.CloneWith(f =>
					{
						f.Filter.RequireProducers.Clear();
						f.Filter.ExcludeProducers.Clear();
					}));
				}
				var ensembles = topfilter;
				if (topfilter.Spec.Filter.RequireEnsembles.Count + topfilter.Spec.Filter.ExcludeEnsembles.Count > 0 && topfilter.Spec.Filter.EnsemblesMode == CriteriaMode.Any)
				{
					allfilters.Add(ensembles = topfilter.CloneWith(f =>
					{
						f.Filter.RequireEnsembles.Clear();
						f.Filter.ExcludeEnsembles.Clear();
					}));
				}
				var performers = topfilter;
				if (topfilter.Spec.Filter.RequirePerformers.Count + topfilter.Spec.Filter.ExcludePerformers.Count > 0 && topfilter.Spec.Filter.PerformersMode == CriteriaMode.Any)
				{
					allfilters.Add(performers = topfilter.CloneWith(f =>
					{
						f.Filter.RequirePerformers.Clear();
						f.Filter.ExcludePerformers.Clear();
					}));
				}
				var works = topfilter;
				if (topfilter.Spec.Filter.RequireWorks.Count + topfilter.Spec.Filter.ExcludeWorks.Count > 0 && topfilter.Spec.Filter.WorksMode == CriteriaMode.Any)
				{
					allfilters.Add(works = topfilter.CloneWith(f =>
					{
						f.Filter.RequireWorks.Clear();
						f.Filter.ExcludeWorks.Clear();
					}));
				}

				var periods = topfilter;
				if (topfilter.Spec.Filter.RequirePeriods.Count + topfilter.Spec.Filter.ExcludePeriods.Count > 0 && topfilter.Spec.Filter.PeriodsMode == CriteriaMode.Any)
				{
					allfilters.Add(periods = topfilter.CloneWith(f =>
					{
						f.Filter.RequirePeriods.Clear();
						f.Filter.ExcludePeriods.Clear();
					}));
				}
				var forms = topfilter;
				if (topfilter.Spec.Filter.RequireForms.Count + topfilter.Spec.Filter.ExcludeForms.Count > 0 && topfilter.Spec.Filter.FormsMode == CriteriaMode.Any)
				{
					allfilters.Add(forms = topfilter.CloneWith(f =>
					{
						f.Filter.RequireForms.Clear();
						f.Filter.ExcludeForms.Clear();
					}));
				}
				var instrumentations = topfilter;
				if (topfilter.Spec.Filter.RequireInstrumentations.Count + topfilter.Spec.Filter.ExcludeInstrumentations.Count > 0 && topfilter.Spec.Filter.InstrumentationsMode == CriteriaMode.Any)
				{
					allfilters.Add(instrumentations = topfilter.CloneWith(f =>
					{
						f.Filter.RequireInstrumentations.Clear();
						f.Filter.ExcludeInstrumentations.Clear();
					}));
				}

				TrackBrowserLibraryFilter sourcesFilter = null, qualitiesFilter = null;
				// Sources and qualities are counted locally only when there is no browse result,
				// and their clones are made regardless of mode. With a browse result both stay
				// null, and the local pass leaves these two histograms untouched.
				if (browse_filterinfo == null)
				{
					sourcesFilter = topfilter;
					qualitiesFilter = topfilter;
					if (topfilter.Spec.Filter.RequireSources.Count + topfilter.Spec.Filter.ExcludeSources.Count > 0)
					{
						allfilters.Add(sourcesFilter = topfilter.CloneWith(f =>
						{
							f.Filter.RequireSources.Clear();
							f.Filter.ExcludeSources.Clear();
						}));
					}
					if (topfilter.Spec.Filter.RequireQualities.Count + topfilter.Spec.Filter.ExcludeQualities.Count > 0)
					{
						allfilters.Add(qualitiesFilter = topfilter.CloneWith(f =>
						{
							f.Filter.RequireQualities.Clear();
							f.Filter.ExcludeQualities.Clear();
						}));
					}
				}

				// A group is walked once for every filter in the list, but it adds to the
				// favorite and played counts only on the topfilter pass, and to the
				// complete-performance counts only on the completeperformance pass.
				// Each facet histogram, on the other hand, is filled only on the pass whose filter
				// equals that facet's own variable.
				foreach (var filter in allfilters)
				{
					// A group is accepted if any one of its tracks passes the filter. Empty groups
					// never pass because Any is false for them, so First below always has a track.
					foreach (var thisx in from x in libraryunfiltered where x.Any(y => filter.Accepts(y)) select x)
					{
						// Per-group sets ensure each value adds only one per group, even when
						// several tracks share it.
						var tags = new HashSet<string>();
						var roleTags = new HashSet<string>();
						var labelNames = new HashSet<string>();
						var composerSet = new HashSet<LibraryPerformer>();
						var conductorSet = new HashSet<LibraryPerformer>();
						var producerSet = new HashSet<LibraryPerformer>();
						var ensembleSet = new HashSet<LibraryPerformer>();
						var performerSet = new HashSet<LibraryPerformer>();
						var worksSet = new HashSet<LibraryWork>();
						bool ok = false;
						int count;

						// Work, album labels and genres, content source and quality come from the
						// first track only, while roles, credits and completeness are gathered
						// from every track.
						var first = thisx.First();

						// With no performance or no work, the group adds nothing to periods,
						// forms, instrumentations or works.
						var w = first.Performance?.Work;
						if (w != null)
						{
							if (filter == periods && w.Period != null)
							{
								eistperiods[w.Period.Name] = eistperiods.TryGetValue(w.Period.Name, out count) ? (count + 1) : 1;
							}
							if (filter == forms && w.Form != null)
							{
								eistforms[w.Form.Name] = eistforms.TryGetValue(w.Form.Name, out count) ? (count + 1) : 1;
							}
							if (filter == instrumentations)
							{
								// ToDisplayString may give null, and such groups are skipped for
								// instrumentation.
								var instrumentation = w.Instrumentation?.ToDisplayString(null);
								if (instrumentation != null)
								{
									eistinstrumentations[instrumentation] = eistinstrumentations.TryGetValue(instrumentation, out count) ? (count + 1) : 1;
								}
							}
							worksSet.Add(w);
						}

						// A group is a favorite if any of its tracks is a favorite for this
						// profile; the played test works the same way, using the last play.
						if (filter == topfilter && thisx.Any(t => t.GetIsFavorite(profileidguid)))
						{
							IsFavoriteCount++;
						}
						else if (filter == topfilter)
						{
							IsNotFavoriteCount++;
						}
						if (filter == topfilter && thisx.Any(t => t.GetLastPlay(profileidguid) != null))
						{
							IsPlayedCount++;
						}
						else if (filter == topfilter)
						{
							IsNotPlayedCount++;
						}
						foreach (var label in first.Album.Labels)
						{
							labelNames.Add(label.Name);
						}
						foreach (var g in first.Album.Genres)
						{
							tags.Add(g.Name);
						}
						foreach (var track in thisx)
						{
							// ok becomes true when any track in the group is a complete
							// performance.
							ok = ok || track.Performance?.IsComplete == true;
							foreach (var role in track.GetAllRoles(performer))
							{
								roleTags.Add(role.Name);
							}
							foreach (var credit in track.GetAllCredits())
							{
								var type = credit.Type;

								// Only credits that FilterableCredits accepts for their type name
								// and role name are bucketed. Producers also need a notable
								// production role, Performer and Soloist both go to performers,
								// and other types are dropped.
								if (Zalsabex.Metadata.Credits.FilterableCredits.IsFilterableCredit(type.ToString(), credit.Role.Name))
								{
									if (credit.Type == CreditType.Composer)
									{
										composerSet.Add(credit.Performer);
									}
									else if (credit.Type == CreditType.Conductor)
									{
										conductorSet.Add(credit.Performer);
									}
									else if (credit.Type == CreditType.Producer && Zalsabex.Metadata.Credits.CreditUtil.IsNotableProductionRole(credit.Role.Name))
									{
										producerSet.Add(credit.Performer);
									}
									else if (credit.Type == CreditType.Ensemble)
									{
										ensembleSet.Add(credit.Performer);
									}
									else if (credit.Type == CreditType.Performer || credit.Type == CreditType.Soloist)
									{
										performerSet.Add(credit.Performer);
									}
								}
							}
						}
						// Without complete-performance criteria, completeperformance is topfilter,
						// so IsInLibraryCount counts the groups that topfilter accepts.
						if (filter == completeperformance && ok)
						{
							IsCompletePerformanceCount++;
						}
						else if (filter == completeperformance)
						{
							IsNotCompletePerformanceCount++;
						}
						if (filter == completeperformance)
						{
							IsInLibraryCount++;
						}
						// Each genre tag feeds both the string histogram and the GenreLite
						// histogram.
						if (filter == genres)
						{
							foreach (var tag in tags)
							{
								eistgenres[tag] = eistgenres.TryGetValue(tag, out count) ? (count + 1) : 1;
								GenreLite genreObject = library.GetGenre(tag);
								genreObjects[genreObject] = genreObjects.TryGetValue(genreObject, out count) ? (count + 1) : 1;
							}
						}
						if (filter == labels)
						{
							foreach (var tag in labelNames)
							{
								eistlabels[tag] = eistlabels.TryGetValue(tag, out count) ? (count + 1) : 1;
							}
						}
						if (filter == roles)
						{
							foreach (var tag in roleTags)
							{
								eistroles[tag] = eistroles.TryGetValue(tag, out count) ? (count + 1) : 1;
							}
						}
						if (filter == composers)
						{
							foreach (var credit in composerSet)
							{
								composerIds.Add(credit, 1);
							}
						}
						if (filter == conductors)
						{
							foreach (var credit in conductorSet)
							{
								conductorIds.Add(credit, 1);
							}
						}
						if (filter == producers)
						{
							foreach (var credit in producerSet)
							{
								producerIds.Add(credit, 1);
							}
						}
						if (filter == ensembles)
						{
							foreach (var credit in ensembleSet)
							{
								ensembleIds.Add(credit, 1);
							}
						}
						if (filter == performers)
						{
							foreach (var credit in performerSet)
							{
								performerIds.Add(credit, 1);
							}
						}
						if (filter == works)
						{
							foreach (var work in worksSet)
							{
								workIds.Add(work, 1);
							}
						}
						// Source and quality use the first track only, one count per group.
						if (sourcesFilter == filter)
						{
							sources[first.ContentSource] = sources.TryGetValue(first.ContentSource, out count) ? (count + 1) : 1;
						}
						if (qualitiesFilter == filter)
						{
							var quality = first.GetBrowserQuality();
							qualities[quality] = qualities.TryGetValue(quality, out count) ? (count + 1) : 1;
						}
					}
				}

			}

			// Runs even when topfilter is null. A group counts as outside the library only when
			// every item lacks a library track, and it also adds to the not-played and
			// not-favorite totals, which the topfilter pass counts for library groups.
			foreach (var thisx in items)
			{
				if (thisx.All(x => x.LibraryTrack == null))
				{
					IsNotInLibraryCount++;
					IsNotPlayedCount++;
					IsNotFavoriteCount++;
				}
			}
			// These three are ordered by descending count here; the other histograms are ordered
			// through Finish.
			Periods = (from x in eistperiods orderby x.Value descending select new HistogramItem<string>(x.Key, x.Value)).ToDataList();
			Instrumentations = (from x in eistinstrumentations orderby x.Value descending select new HistogramItem<string>(x.Key, x.Value)).ToDataList();
			Forms = (from x in eistforms orderby x.Value descending select new HistogramItem<string>(x.Key, x.Value)).ToDataList();

			var localDict = LocalizationDict.Instance;
			var sortLang = sortEnv.Language;
			// Default genres compare by their localized name in the sort language, other genres by
			// their raw name, and both go through sortEnv.LanguageStringCompare.
			var genreComparer = Comparer<GenreLite>.Create((a, b) =>
			{
				string aSortable = a.IsDefaultGenre ? localDict.LookupLocalizedGenre(sortLang, a.Name) : a.Name;
				string bSortable = b.IsDefaultGenre ? localDict.LookupLocalizedGenre(sortLang, b.Name) : b.Name;
				return sortEnv.LanguageStringCompare(aSortable, bSortable);
			});

			// Qualities and sources are finished without a mode or a selection list.
			Qualities = qualities.Finish();
			Sources = sources.Finish();
			// Each facet gets the top filter's mode and the concatenated require and exclude
			// entries; genres and roles pass names or values, and GenreObjects passes GenreLite
			// objects along with genreComparer.
			Genres = eistgenres.Finish(topfilter?.Spec.Filter.GenresMode, topfilter == null ? null : (from x in topfilter.Spec.Filter.RequireGenres.Concat(topfilter.Spec.Filter.ExcludeGenres) select x.Name));
			GenreObjects = genreObjects.Finish(topfilter?.Spec.Filter.GenresMode, topfilter == null ? null : (from x in topfilter.Spec.Filter.RequireGenres.Concat(topfilter.Spec.Filter.ExcludeGenres) select x), genreComparer);
			Roles = eistroles.Finish(topfilter?.Spec.Filter.RolesMode, topfilter == null ? null : (from x in topfilter.Spec.Filter.RequireRoles.Concat(topfilter.Spec.Filter.ExcludeRoles) select x));
			Labels = eistlabels.Finish(topfilter?.Spec.Filter.LabelsMode, topfilter == null ? null : (from x in topfilter.Spec.Filter.RequireLabels.Concat(topfilter.Spec.Filter.ExcludeLabels) select x));
			// The performer and work builders receive the require and exclude entries as they are,
			// without mapping them to names.
			Composers = composerIds.Finish(topfilter?.Spec.Filter.ComposersMode, topfilter == null ? null : topfilter.Spec.Filter.RequireComposers.Concat(topfilter.Spec.Filter.ExcludeComposers));
			Conductors = conductorIds.Finish(topfilter?.Spec.Filter.ConductorsMode, topfilter == null ? null : topfilter.Spec.Filter.RequireConductors.Concat(topfilter.Spec.Filter.ExcludeConductors));
			Ensembles = ensembleIds.Finish(topfilter?.Spec.Filter.EnsemblesMode, topfilter == null ? null : topfilter.Spec.Filter.RequireEnsembles.Concat(topfilter.Spec.Filter.ExcludeEnsembles));
			Performers = performerIds.Finish(topfilter?.Spec.Filter.PerformersMode, topfilter == null ? null : topfilter.Spec.Filter.RequirePerformers.Concat(topfilter.Spec.Filter.ExcludePerformers));
			Producers = producerIds.Finish(topfilter?.Spec.Filter.ProducersMode, topfilter == null ? null : topfilter.Spec.Filter.RequireProducers.Concat(topfilter.Spec.Filter.ExcludeProducers));
			Works = workIds.Finish(topfilter?.Spec.Filter.WorksMode, topfilter == null ? null : topfilter.Spec.Filter.RequireWorks.Concat(topfilter.Spec.Filter.ExcludeWorks));
		}

		/// <summary>
		/// Wraps each item and each track in a one-element array, so every track forms its own
		/// group in the main constructor.
		/// </summary>
		public TrackBrowserFilterInfo(Library library, TrackBrowserLibraryFilter topfilter, bool isinlibrary, Profile profile, Zalsabex.ServiceProxies.BrowseService.TrackFilterInfo browse_filterinfo, IEnumerable<TrackBrowserItem> items, IEnumerable<LibraryTrack> libraryunfiltered, SortEnv sortEnv, LibraryPerformer performer = null) : this(library, topfilter, isinlibrary, profile, browse_filterinfo, items.Select(x => new[] { x }), libraryunfiltered.Select(x => new[] { x }), sortEnv, performer)
		{
		}


		/// <summary>
		/// True if any items are in the library
		/// </summary>
		public bool IsInLibrary { get; private set; }

		/// <summary>
		/// Are in Library
		/// </summary>
		public int IsInLibraryCount { get; private set; }

		/// <summary>
		/// Are not in Library
		/// </summary>
		public int IsNotInLibraryCount { get; private set; }

		/// <summary>
		/// Have been played
		/// </summary>
		public int IsPlayedCount { get; private set; }

		/// <summary>
		/// Have not been played
		/// </summary>
		public int IsNotPlayedCount { get; private set; }

		/// <summary>
		/// Have been loved
		/// </summary>
		public int IsFavoriteCount { get; private set; }

		/// <summary>
		/// Have not been loved
		/// </summary>
		public int IsNotFavoriteCount { get; private set; }

		/// <summary>
		/// Are Live
		/// </summary>
		public int IsLiveCount { get; private set; }

		/// <summary>
		/// Are not Live
		/// </summary>
		public int IsNotLiveCount { get; private set; }

		/// <summary>
		/// Are Complete Performances
		/// </summary>
		public int IsCompletePerformanceCount { get; private set; }

		/// <summary>
		/// Are not Complete Performances
		/// </summary>
		public int IsNotCompletePerformanceCount { get; private set; }


		/// <summary>
		/// Filled from the browse result when there is one; otherwise it is filled from the first
		/// track of each group via GetBrowserQuality.
		/// </summary>
		public DataList<HistogramItem<string>> Qualities { get; private set; }

		/// <summary>
		/// Filled from the browse result when there is one; otherwise it is filled from each
		/// group's first-track ContentSource.
		/// </summary>
		public DataList<HistogramItem<MediaSource>> Sources { get; private set; }

		/// <summary>
		/// Merged from browse genre tags and from local album genres counted on the genres pass.
		/// </summary>
		public DataList<HistogramItem<string>> Genres { get; private set; }

		/// <summary>
		/// Seeded from the browse genre counts and finished with genreComparer, so localized
		/// default genres sort by their translated names.
		/// </summary>
		public DataList<HistogramItem<GenreLite>> GenreObjects { get; private set; }

		/// <summary>
		/// Role names come from GetAllRoles on every track of a group, with the constructor's
		/// performer passed in.
		/// </summary>
		public DataList<HistogramItem<string>> Roles { get; private set; }

		public DataList<HistogramItem<string>> Labels { get; private set; }

		/// <summary>
		/// Counts composer credits that pass FilterableCredits, one per group per composer.
		/// </summary>
		public PerformerHistogramBrowser Composers { get; private set; }

		public PerformerHistogramBrowser Conductors { get; private set; }

		/// <summary>
		/// Only producers whose role IsNotableProductionRole accepts are counted.
		/// </summary>
		public PerformerHistogramBrowser Producers { get; private set; }

		public PerformerHistogramBrowser Ensembles { get; private set; }

		/// <summary>
		/// Performer and Soloist credits are counted together here.
		/// </summary>
		public PerformerHistogramBrowser Performers { get; private set; }

		/// <summary>
		/// Each group adds at most one for the work of its first track.
		/// </summary>
		public WorkHistogramBrowser Works { get; private set; }

		/// <summary>
		/// Sorted by descending count, as are Instrumentations and Forms.
		/// </summary>
		public DataList<HistogramItem<string>> Periods { get; private set; }

		public DataList<HistogramItem<string>> Instrumentations { get; private set; }

		public DataList<HistogramItem<string>> Forms { get; private set; }
	}
}
