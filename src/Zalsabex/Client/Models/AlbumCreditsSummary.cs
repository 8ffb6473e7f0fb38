/*
 * Builds four per-performer credit lists for an album (credited-on, also-performs-on, composers,
 * production) from album-level and track-level credits. It rebuilds them whenever the album raises
 * Changed. Compute clears the lists and picks an album category from genres and flags. It then
 * measures the popularity range over all credits and fills CreditedOn by category-specific rules
 * that compare normalized popularity against thresholds. Accumulate merges every credit for one
 * performer into a single CreditSummary, and a final pass strips production from CreditedOn, trims
 * generic role names, flattens roles and sorts. Dispose detaches the album handler, after which
 * the lists keep their last contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using QuameRio;
using Base;

namespace Zalsabex.Client.Models
{
	public class AlbumCreditsSummary : IDisposable
	{
		void WriteDebug(string s)
		{
		}

		/// <summary>
		/// Contents depend on the album category chosen in Compute; production types and roles are
		/// stripped from these entries afterwards.
		/// </summary>
		public ListDataSource<CreditSummary> CreditedOn { get; } = new ListDataSource<CreditSummary>();
		/// <summary>
		/// Filled only for Group albums, with the group performers that CreditedOn leaves out.
		/// </summary>
		public ListDataSource<CreditSummary> AlsoPerformsOn { get; } = new ListDataSource<CreditSummary>();
		/// <summary>
		/// For Classical albums the whole list is kept only if at least one composer reaches the
		/// notability threshold.
		/// </summary>
		public ListDataSource<CreditSummary> Composers { get; } = new ListDataSource<CreditSummary>();
		public ListDataSource<CreditSummary> Production { get; } = new ListDataSource<CreditSummary>();

		readonly Album _album;

		public AlbumCreditsSummary(Album album)
		{
			_album = album;

			// Each album change reruns Compute, which clears and refills the same list objects in
			// place and then raises Changed.
			_album.Changed += this.ev_changed;

			Compute();
		}

		/// <summary>
		/// The empty delegate lets Compute raise the event without a null check, including the
		/// first Compute in the constructor, before any subscriber can attach.
		/// </summary>
		public event Action<AlbumCreditsSummary> Changed = delegate { };

		void ev_changed(AlbumLite album)
		{
			Compute();
		}

		void Accumulate(ListDataSource<CreditSummary> list, Credit credit, TrackLite track = null)
		{
			// Matches an existing summary by performer equality, so repeated credits for one
			// performer merge into one entry. A role is filed into a bucket only the first time it
			// appears in any bucket: "Piano" first seen on a Performer credit goes to
			// PerformanceRoles, and a later Production credit with "Piano" adds nothing to
			// ProductionRoles.
			var c0 = list.Where(x => x.Performer == credit.Performer).FirstOrDefault();
			if (c0 == null)
			{
				c0 = new CreditSummary(credit.Performer);
				list.Add(c0);
			}
			{
				var s = credit.Type.ToString();
				if (!c0.Types.Contains(s))
				{
					c0.Types.Add(s);
				}
			}
			if (!c0.ComposerRoles.Contains(credit.Role) &&
				!c0.ProductionRoles.Contains(credit.Role) &&
				!c0.PerformanceRoles.Contains(credit.Role))
			{
				switch (credit.Type)
				{
					case CreditType.MainPerformer: c0.PerformanceRoles.Add(credit.Role); break;
					case CreditType.Performer: c0.PerformanceRoles.Add(credit.Role); break;
					case CreditType.Conductor: c0.PerformanceRoles.Add(credit.Role); break;
					case CreditType.Composer: c0.ComposerRoles.Add(credit.Role); break;
					case CreditType.Ensemble: c0.PerformanceRoles.Add(credit.Role); break;
					case CreditType.Production: c0.ProductionRoles.Add(credit.Role); break;
				}
			}
			// Album-level credits pass no track, so they add a type and a role but no track.
			if (track != null)
			{
				if (!c0.Tracks.Contains(track))
				{
					c0.Tracks.Add(track);
				}
			}
		}

		IEnumerable<(Credit credit, TrackLite track)> GetCredits(params CreditType[] typefilters)
		{
			// An empty filter admits every credit type. Album-level credits come first with a null
			// track, then each track's credits paired with that track. Name-only and Various
			// Artists performers are skipped, and each call re-reads the album lazily.
			foreach (var c in _album.Credits.Where(x => typefilters.Length == 0 || typefilters.Contains(x.Type)))
			{
				if (!c.Performer.IsNameOnly && !c.Performer.IsVariousArtists)
				{
					yield return (c, null);
				}
			}
			foreach (var t in _album.Tracks)
			{
				foreach (var c in t.Credits.Where(x => typefilters.Length == 0 || typefilters.Contains(x.Type)))
				{
					if (!c.Performer.IsNameOnly && !c.Performer.IsVariousArtists)
					{
						yield return (c, t);
					}
				}
			}
		}

		/// <summary>
		/// Reset to 0.0 at the start of each Compute, so the minimum never rises above 0 and the
		/// maximum never falls below 0.
		/// </summary>
		double min_performer_popularity = 0.0, max_performer_popularity = 0.0;
		double min_composer_popularity = 0.0, max_composer_popularity = 0.0;
		/// <summary>
		/// Thresholds apply to the 0..1 normalized popularity; Compute resets both values on every
		/// run.
		/// </summary>
		double NotabilityThreshold = 0.3;
		double HighNotabilityThreshold = 0.7;
		/// <summary>
		/// Main performers of type Group. The Group category uses this set to send group entries to
		/// AlsoPerformsOn instead of CreditedOn.
		/// </summary>
		HashSet<PerformerLite> groups;
		HashSet<PerformerLite> creditedon_composers = new HashSet<PerformerLite>();

		enum AlbumType
		{
			Jazz,
			Classical,
			Compilation,
			Group,
			Individual
		}

		AlbumType ComputeAlbumType()
		{
			// Order of checks decides ties: an album tagged both Jazz and Classical is Jazz, and a
			// Classical compilation is Classical, because the compilation test runs only after the
			// genre tests.
			if (_album.Genres.Contains("Jazz") || _album.Genres.Contains("Vocal"))
			{
				return AlbumType.Jazz;
			}
			else if (_album.Genres.Contains("Classical"))
			{
				return AlbumType.Classical;
			}
			else if (_album.IsCompilation || _album.Type == Zalsabex.Broker.Api.AlbumType.Compilation || _album.IsVariousArtists)
			{
				return AlbumType.Compilation;
			}
			else if (_album.MainPerformers.Any(x => x.Type == PerformerType.Group))
			{
				return AlbumType.Group;
			}
			else
			{
				return AlbumType.Individual;
			}
		}

		void Compute()
		{
			CreditedOn.Clear();
			AlsoPerformsOn.Clear();
			Composers.Clear();
			Production.Clear();

			AlbumType albumtype = ComputeAlbumType();

			// Recomputed on each run, so group membership follows the album's current main
			// performers.
			groups = _album.MainPerformers.Where(x => x.Type == PerformerType.Group).ToSet();

			WriteDebug($"[client/albumcredits] computing credits summary for {_album.PerformedBy} - {_album.Title}");
			WriteDebug($"[client/albumcredits]     albumtype={albumtype} groups=" + string.Join(",", groups.Select(x=>x.Name)));

			NotabilityThreshold = 0.3;
			HighNotabilityThreshold = 0.7;

			min_performer_popularity = 0.0;
			max_performer_popularity = 0.0;
			min_composer_popularity = 0.0;
			max_composer_popularity = 0.0;

			// Comparisons against a null popularity are false, so null values leave the bounds
			// untouched and .Value is read only when a value exists. With popularities 0.2 and 0.8
			// the bounds end at 0 and 0.8, because the minimum starts at 0.
			foreach (var (credit, track) in GetCredits())
			{
				if (credit.Performer.PerformerPopularity < min_performer_popularity) { min_performer_popularity = credit.Performer.PerformerPopularity.Value; }
				if (credit.Performer.PerformerPopularity > max_performer_popularity) { max_performer_popularity = credit.Performer.PerformerPopularity.Value; }

				if (credit.Performer.ComposerPopularity < min_composer_popularity) { min_composer_popularity = credit.Performer.ComposerPopularity.Value; }
				if (credit.Performer.ComposerPopularity > max_composer_popularity) { max_composer_popularity = credit.Performer.ComposerPopularity.Value; }
			}

			double NormalizedPerformerPopularity(PerformerLite perf)
			{
				// A null popularity counts as 0. With bounds 0 and 0.8, a popularity of 0.4
				// normalizes to 0.5, which passes 0.3 but not 0.7. If every popularity is null or
				// zero, this is 0/0 = NaN, and NaN fails every >= threshold test below.
				return (perf.PerformerPopularity.GetValueOrDefault() - min_performer_popularity) / (max_performer_popularity - min_performer_popularity);
			}

			double NormalizedComposerPopularity(PerformerLite perf)
			{
				return (perf.ComposerPopularity.GetValueOrDefault() - min_composer_popularity) / (max_composer_popularity - min_composer_popularity);
			}

			WriteDebug($"[client/albumcredits] performer popularity norms: {min_performer_popularity} - {max_performer_popularity}");
			WriteDebug($"[client/albumcredits] composer popularity norms:  {min_composer_popularity} - {max_composer_popularity}");

			WriteDebug("[client/albumcredits] Credits:");
			foreach (var (credit, track) in GetCredits())
			{
				if (track != null)
				{
					WriteDebug($"[client/albumcredits]     {credit.Performer.Name} [performerpop={NormalizedPerformerPopularity(credit.Performer)}, composerpop={NormalizedComposerPopularity(credit.Performer)}] on {track.Title}");
				}
				else
				{
					WriteDebug($"[client/albumcredits]     {credit.Performer.Name} [performerpop={NormalizedPerformerPopularity(credit.Performer)}, composerpop={NormalizedComposerPopularity(credit.Performer)}]");
				}
			}

			creditedon_composers = new HashSet<PerformerLite>();

			switch (albumtype)
			{
				case AlbumType.Jazz:
				{
					WriteDebug("[client/albumcredits] computing credited-on for Jazz Album");
					foreach (var p in _album.MainPerformers)
					{
						if (!p.IsNameOnly && !p.IsVariousArtists)
						{
							// Main performers enter as synthetic album-level credits with the role
							// "Primary Artist", so they lead the list even without a matching
							// credit record.
							Accumulate(CreditedOn, new Credit { Performer = p, Type = CreditType.MainPerformer, Role="Primary Artist" });
						}
					}
					// first: all main performers
					CreditedOn.Sort((x, y) => 
						{
							// Only the entries present so far are sorted. CreditedOn is not sorted
							// again, so performers added later stay in insertion order after this
							// block.
							return ImageFirstCmpHelper(x, y);
						}
					);
					// second: all non-primary featured artists
					foreach (var (credit, track) in GetCredits(CreditType.MainPerformer))
					{
						// Featured credits go in before the other main-performer credits so they
						// are placed earlier. The next loop re-adds every main-performer credit,
						// which for performers already present only merges roles and tracks.
						if (credit.Role.Contains("Featured"))
						{
							Accumulate(CreditedOn, credit, track);
						}
					}
					// third: all performer credits
					foreach (var (credit, track) in GetCredits(CreditType.MainPerformer))
					{
						Accumulate(CreditedOn, credit, track);
					}
					foreach (var (credit, track) in GetCredits(CreditType.Performer))
					{
						if (NormalizedPerformerPopularity(credit.Performer) >= NotabilityThreshold)
						{
							Accumulate(CreditedOn, credit, track);
						}
					}
					foreach (var (credit, track) in GetCredits(CreditType.Production))
					{
						// Production credits are filtered by performer popularity, not composer
						// popularity, and need the higher 0.7 threshold.
						if (NormalizedPerformerPopularity(credit.Performer) >= HighNotabilityThreshold)
						{
							Accumulate(CreditedOn, credit, track);
						}
					}
					break;
				}
				case AlbumType.Group:
				{
					WriteDebug("[client/albumcredits] computing credited-on for Group Album");
					foreach (var p in _album.MainPerformers)
					{
						// Groups are kept out of CreditedOn here; the also-performs-on step below
						// adds them to AlsoPerformsOn.
						if (!p.IsNameOnly && !p.IsVariousArtists && !groups.Contains(p))
						{
							Accumulate(CreditedOn, new Credit { Performer = p, Type = CreditType.MainPerformer, Role="Primary Artist" });
						}
					}

					foreach (var (credit, track) in GetCredits(CreditType.MainPerformer, CreditType.Performer))
					{
						if (!groups.Contains(credit.Performer))
						{
							// Before the sort, only roles containing "Member" or "Primary"
							// (case-sensitive) are admitted, so band members join the sorted
							// leading block.
							if (credit.Role.Contains("Member") || credit.Role.Contains("Primary"))
							{
								Accumulate(CreditedOn, credit, track);
							}
						}
					}
					CreditedOn.Sort((x, y) => 
						{
							return ImageFirstCmpHelper(x, y);
						}
					);
					foreach (var (credit, track) in GetCredits(CreditType.Performer, CreditType.MainPerformer))
					{
						if (!groups.Contains(credit.Performer))
						{
							// Members were already added above, so for them this only merges
							// further roles and tracks; non-members need notability.
							if (NormalizedPerformerPopularity(credit.Performer) >= NotabilityThreshold || credit.Role.Contains("Member"))
							{
								Accumulate(CreditedOn, credit, track);
							}
						}
					}
					foreach (var (credit, track) in GetCredits(CreditType.Production))
					{
						if (!groups.Contains(credit.Performer))
						{
							if (NormalizedPerformerPopularity(credit.Performer) >= HighNotabilityThreshold)
							{
								Accumulate(CreditedOn, credit, track);
							}
						}
					}
					break;
				}
				case AlbumType.Individual:
				{
					WriteDebug("[client/albumcredits] computing credited-on for Individual Album");
					foreach (var p in _album.MainPerformers)
					{
						if (!p.IsNameOnly && !p.IsVariousArtists)
						{
							Accumulate(CreditedOn, new Credit { Performer = p, Type = CreditType.MainPerformer, Role="Primary Artist" });
						}
					}
					// first: notable performers
					foreach (var (credit, track) in GetCredits(CreditType.MainPerformer))
					{
						// Unlike Jazz, main-performer credits here are added only when the
						// performer is notable.
						if (NormalizedPerformerPopularity(credit.Performer) >= NotabilityThreshold)
						{
							Accumulate(CreditedOn, credit, track);
						}
					}
					CreditedOn.Sort((x, y) => 
						{
							return ImageFirstCmpHelper(x, y);
						}
					);
					foreach (var (credit, track) in GetCredits(CreditType.Performer))
					{
						if (NormalizedPerformerPopularity(credit.Performer) >= NotabilityThreshold)
						{
							Accumulate(CreditedOn, credit, track);
						}
					}
					foreach (var (credit, track) in GetCredits(CreditType.Production))
					{
						if (NormalizedPerformerPopularity(credit.Performer) >= HighNotabilityThreshold)
						{
							Accumulate(CreditedOn, credit, track);
						}
					}
					break;
				}
				case AlbumType.Classical:
				{
					WriteDebug("[client/albumcredits] computing credited-on for Classical Album");
					// Composer, conductor, ensemble and main-performer credits are added
					// unconditionally and in this order. CreditedOn is never sorted for Classical,
					// so this order is the displayed order.
					foreach (var (credit, track) in GetCredits(CreditType.Composer))
					{
						Accumulate(CreditedOn, credit, track);
						creditedon_composers.Add(credit.Performer);
					}
					foreach (var (credit, track) in GetCredits(CreditType.Conductor))
					{
						Accumulate(CreditedOn, credit, track);
					}
					foreach (var (credit, track) in GetCredits(CreditType.Ensemble))
					{
						Accumulate(CreditedOn, credit, track);
					}
					foreach (var (credit, track) in GetCredits(CreditType.MainPerformer))
					{
						Accumulate(CreditedOn, credit, track);
					}
					foreach (var (credit, track) in GetCredits(CreditType.Performer))
					{
						if (NormalizedPerformerPopularity(credit.Performer) >= HighNotabilityThreshold)
						{
							Accumulate(CreditedOn, credit, track);
						}
					}
					foreach (var (credit, track) in GetCredits(CreditType.Production))
					{
						if (NormalizedPerformerPopularity(credit.Performer) >= HighNotabilityThreshold)
						{
							Accumulate(CreditedOn, credit, track);
						}
					}
					break;
				}
				case AlbumType.Compilation:
				{
					WriteDebug("[client/albumcredits] computing credited-on for Compilation");
					foreach (var (credit, track) in GetCredits(CreditType.MainPerformer))
					{
						// Only track-level main performers are used; album-level main-performer
						// credits are skipped.
						if (track != null)
						{
							Accumulate(CreditedOn, credit, track);
						}
					}
					foreach (var (credit, track) in GetCredits(CreditType.Production))
					{
						if (NormalizedPerformerPopularity(credit.Performer) >= NotabilityThreshold)
						{
							Accumulate(CreditedOn, credit, track);
						}
					}
					break;
				}
			}

			foreach (var credit in CreditedOn)
			{
				// production is shown only in the "Production" section
				if (credit.Types.Count > 0 && credit.Types.Contains("Production"))
				{
					credit.Types.Remove("Production");
					credit.ProductionRoles.Clear();
				}
			}

			if (albumtype == AlbumType.Group)
			{
				WriteDebug("[client/albumcredits] computing also-performs-on for Group");
				foreach (var p in _album.MainPerformers)
				{
					if (!p.IsNameOnly && !p.IsVariousArtists && groups.Contains(p))
					{
						// Group performers enter AlsoPerformsOn as synthetic "Primary Artist"
						// credits, mirroring how the Group case adds non-group performers to
						// CreditedOn.
						Accumulate(AlsoPerformsOn, new Credit { Performer = p, Type = CreditType.MainPerformer, Role="Primary Artist" });
					}
				}
				foreach (var (credit, track) in GetCredits(CreditType.MainPerformer ))
				{
					if (groups.Contains(credit.Performer))
					{
						Accumulate(AlsoPerformsOn, credit, track);
					}
				}
				// This ordering is replaced by the image-first sort near the end of Compute.
				AlsoPerformsOnSort();
			}

			if (albumtype == AlbumType.Classical)
			{
				WriteDebug("[client/albumcredits] computing composers for Classical album");
				var isNotable = false;

				foreach (var (credit, track) in GetCredits(CreditType.Composer))
				{
					// Notability uses composer popularity. A single composer at or above 0.3 keeps
					// every composer, including non-notable ones.
					if (NormalizedComposerPopularity(credit.Performer) >= NotabilityThreshold) { isNotable = true; }

					Accumulate(Composers, credit, track);
				}

				if (!isNotable)
				{
					Composers.Clear();
				}
			}
			else
			{
				WriteDebug("[client/albumcredits] computing composers for non-Classical album");
				// Non-Classical albums list every composer credit with no popularity filter.
				foreach (var (credit, track) in GetCredits(CreditType.Composer))
				{
					Accumulate(Composers, credit, track);
				}
			}

			WriteDebug("[client/albumcredits] computing production credits");
			foreach (var (credit, track) in GetCredits(CreditType.Production))
			{
				Accumulate(Production, credit, track);
			}

			// Generic role names that are dropped whenever a performer also has a more specific
			// performance role.
			string[] GenericPrimaryArtistStrings = {
				"Primary Artist",
				"Guest Artist",
				"Featured Artist",
				"Main Personnel",
				"Member of Main Personnel",
				"Member of Attributed Artist",
				"Group Member",
			};

			foreach (var c in CreditedOn.Concat(AlsoPerformsOn).Concat(Composers).Concat(Production))
			{
				// Example: roles {"Primary Artist", "Saxophone"} become {"Saxophone"}, while
				// {"Primary Artist"} alone is kept. Only PerformanceRoles are trimmed.
				var specificroles = c.PerformanceRoles.Where(x => !GenericPrimaryArtistStrings.Contains(x)).Count();
				var genericroles = c.PerformanceRoles.Where(x => GenericPrimaryArtistStrings.Contains(x)).Count();

				// if we have any specific roles, remove generic roles
				if (genericroles > 0 && specificroles > 0)
				{
					c.PerformanceRoles.RemoveAll(x=>GenericPrimaryArtistStrings.Contains(x));
				}
			}

			foreach (var c in CreditedOn.Concat(AlsoPerformsOn).Concat(Composers).Concat(Production))
			{
				// Roles is rebuilt in a fixed order: performance roles, then composer roles, then
				// production roles.
				c.Roles.Replace(c.PerformanceRoles.Concat(c.ComposerRoles).Concat(c.ProductionRoles));
			}

			// CreditedOn is not in this final sort, so its per-category ordering stands.
			AlsoPerformsOn.Sort((x, y) => ImageFirstCmpHelper(x, y));
			Composers.Sort((x, y) => ImageFirstCmpHelper(x, y));
			Production.Sort((x, y) => ImageFirstCmpHelper(x, y));

			// Raised only after every list is final, so subscribers see a complete summary.
			Changed(this);
		}

		/// <summary>
		/// Orders by PerformerPopularity descending, with null as 0. The negation turns 0.9 vs 0.4
		/// (CompareTo = 1) into -1, placing 0.9 first. Ties fall back to the localized name's sort
		/// key ascending, then to performer id.
		/// </summary>
		static int CmpHelper(CreditSummary x, CreditSummary y)
		{
			int c;
			string sx, sy;

			// compare by popularity first
			c = -x.Performer.PerformerPopularity.GetValueOrDefault().CompareTo(y.Performer.PerformerPopularity.GetValueOrDefault());
			if (c != 0) { return c; }

			// compare by locale-specific sort name
			sx = KeyNameHelper.DefaultSortKey(Zalsabex.Client.RootBase.Instance.Localization.GetLocalizedPerformerName(x.Performer), false);
			sy = KeyNameHelper.DefaultSortKey(Zalsabex.Client.RootBase.Instance.Localization.GetLocalizedPerformerName(y.Performer), false);
			c = sx.CompareTo(sy);
			if (c != 0) { return c; }

			// as failsafe, compare by id
			return x.Performer.PerformerId.CompareTo(y.Performer.PerformerId);
		}

		/// <summary>
		/// Performers reported as having images come before those without. When both or neither
		/// have images, the order falls back to CmpHelper.
		/// </summary>
		static int ImageFirstCmpHelper(CreditSummary x, CreditSummary y)
		{
			if (x.Performer.HasImagesFalseNegativesOk() && !y.Performer.HasImagesFalseNegativesOk()) { return -1; }
			if (!x.Performer.HasImagesFalseNegativesOk() && y.Performer.HasImagesFalseNegativesOk()) { return 1; }
			return CmpHelper(x, y);
		}

		void AlsoPerformsOnSort()
		{
			// Sorts by popularity and name only, without the image-first rule.
			AlsoPerformsOn.Sort((x, y) => CmpHelper(x, y));
		}

		public void Dispose()
		{
			// After this, album changes no longer trigger Compute or Changed.
			_album.Changed -= ev_changed;
		}
	}
}
