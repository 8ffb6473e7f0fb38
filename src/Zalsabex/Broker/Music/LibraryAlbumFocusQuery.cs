/*
 * Answers album-list queries for one library and profile. It sorts the library's albums with a
 * comparer chosen from the query's ordering and direction, then filters them through a matcher. It
 * also lets callers jump to a position by a text prefix, a date string or a play count. The
 * constructor builds a SortEnv from the criteria before asking for the comparer. The comparer, the
 * ascending flag and the matcher are then fixed for the life of the query. Perform and SortedBase
 * read the same ordered library index. The index-of methods pass _asc so their helpers search in
 * the direction the comparer sorted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Core.OrderedCache;
using Zalsabex.Broker;
using Eldelin.Broker;
using Eldelin.Broker.Music;

namespace Zalsabex.Broker.Music
{
	internal class LibraryAlbumFocusQuery : IQueryCriteria<LibraryAlbum>, IQueryNumericIndexOf<LibraryAlbum>, IQueryAlphaIndexOf<LibraryAlbum>, IFilteredOrderedQueryCriteria<LibraryAlbum>, IDiagKeyedCriteria
	{
		/// <summary>
		/// Combines the library, the fixed kind "album", the profile id held in the sort
		/// environment and the whole criteria into one diagnostic key.
		/// </summary>
		public byte[] BuildDiagKeyBytes()
		{
			return MusicQueryShareKeys.Album(_library, "album", _env.ProfileId, _criteria);
		}

		/// <summary>
		/// Text built from the ordering kind, its direction and the criteria, the readable
		/// counterpart of BuildDiagKeyBytes.
		/// </summary>
		public string DiagDescription
		{
			get
			{
				return MusicQueryShareKeys.Describe(_criteria.Ordering.Ordering, _criteria.Ordering.Direction, _criteria);
			}
		}

        /// <summary>
        /// The comparer depends on _env and on the ordering's kind and direction, so the
        /// constructor must build _env before calling this.
        /// </summary>
        public IMutationAwareComparerProvider<ISortableAlbum> GetComparer(string language, Sooid profileid, AlbumQueryOrdering ordering, Library library, IList<string> languagepreferences)
        {
            return ComparerFactory.CreateAlbumComparer(_env, ordering.Ordering, ordering.Direction);
        }

		public IComparer<LibraryAlbum> Ordering
		{
			get
			{
				return _comparer;
			}
		}

		/// <summary>
		/// Hands out the compiled comparer's own HasChanged check as a delegate, so callers test an
		/// album against the same sort key the comparer uses.
		/// </summary>
		public Func<LibraryAlbum, bool> SortKeyChanged
		{
			get
			{
				return _comparer.CompiledComparer.HasChanged;
			}
		}

		/// <summary>
		/// True only when the comparer object also implements IPositionStableOnMutation; nothing
		/// else is checked.
		/// </summary>
		public bool SortIsPositionStable
		{
			get
			{
				return _comparer is IPositionStableOnMutation;
			}
		}

		/// <summary>
		/// Albums in comparer order, straight from the library index, before the matcher filter is
		/// applied.
		/// </summary>
		public IEnumerable<LibraryAlbum> SortedBase
		{
			get
			{
				return _library.Index.GetOrderedAlbums(_comparer);
			}
		}

		/// <summary>
		/// The library's total album count, an upper bound on the filtered result; the cast throws
		/// InvalidCastException if LibraryApi is some other type.
		/// </summary>
		public int? EstimatedMaximumCount
		{
			get
			{
                return ((Zalsabex.Broker.Api.Library)_library.LibraryApi).AlbumCount;
			}
		}

		public void NotifyEndUpdates()
		{
		}

		/// <summary>
		/// Only MostPlayed supports a numeric jump, searching by the profile's normalized play
		/// count. The other listed orderings answer null. Any ordering not listed, such as Random,
		/// throws InvalidOperationException.
		/// </summary>
		public int? NumericIndexOf(IEnumerable<LibraryAlbum> albums, int value)
		{
			switch (_ordering)
			{
			case AlbumOrdering.ImportDate:
				return null;
			case AlbumOrdering.Date:
				return null;
			case AlbumOrdering.MostPlayed:
				return new int?(FocusUtil.NumericIndexOfHelper(albums, value, _asc, (LibraryAlbum album) => album.GetNormalizedPlayCount(_profileid, false)));
			case AlbumOrdering.Title:
				return null;
			case AlbumOrdering.MainPerformerName:
				return null;
			default:
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Each ordering reduces an album to the string it sorts by, and the helper builds the
		/// histogram of characters that follow the prefix. That string is the import date or
		/// preferred date as formatted by DateToStringForIndexOf, the localized title sort key, or
		/// the main performer key with the various-artists default. MostPlayed has no text key and
		/// returns null.
		/// </summary>
		public IList<HistogramItem<char>> AlphaNavNextChars(IEnumerable<LibraryAlbum> albums, IList<IList<char>> prefix)
		{
			switch (_ordering)
			{
			case AlbumOrdering.ImportDate:
				return FocusUtil.AlphaNavNextCharsHelper(albums, prefix, (LibraryAlbum album) => FocusUtil.DateToStringForIndexOf(new DateTime?(album.ImportDate)));
			case AlbumOrdering.Date:
				return FocusUtil.AlphaNavNextCharsHelper(albums, prefix, (LibraryAlbum album) => FocusUtil.DateToStringForIndexOf(album.GetDate(_criteria.Ordering.AlbumDatePreference)));
			case AlbumOrdering.MostPlayed:
				return null;
			case AlbumOrdering.Title:
				return FocusUtil.AlphaNavNextCharsHelper(albums, prefix, (LibraryAlbum album) => album.GetLocalizedSortKey(_env));
			case AlbumOrdering.MainPerformerName:
				return FocusUtil.AlphaNavNextCharsHelper(albums, prefix, (LibraryAlbum album) => LibraryAlbumMainPerformerSortKeyHelper.GetSortKey(album, KeyNameHelper.DefaultSortKey(_criteria.Ordering.VariousArtistsSortKey, false), _criteria.Ordering.OrderByLastFirstName, _env));
			default:
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Uses the same per-ordering keys as AlphaNavNextChars, so the position found lines up
		/// with the characters offered there.
		/// </summary>
		public int? AlphaNavIndexOf(IEnumerable<LibraryAlbum> albums, IList<IList<char>> value)
		{
			switch (_ordering)
			{
			case AlbumOrdering.ImportDate:
				return new int?(FocusUtil.AlphaNavIndexOfHelper(albums, value, _asc, (LibraryAlbum album) => FocusUtil.DateToStringForIndexOf(new DateTime?(album.ImportDate))));
			case AlbumOrdering.Date:
				return new int?(FocusUtil.AlphaNavIndexOfHelper(albums, value, _asc, (LibraryAlbum album) => FocusUtil.DateToStringForIndexOf(album.GetDate(_criteria.Ordering.AlbumDatePreference))));
			case AlbumOrdering.MostPlayed:
				return null;
			case AlbumOrdering.Title:
				return new int?(FocusUtil.AlphaNavIndexOfHelper(albums, value, _asc, (LibraryAlbum album) => album.GetLocalizedSortKey(_env)));
			case AlbumOrdering.MainPerformerName:
				return new int?(FocusUtil.AlphaNavIndexOfHelper(albums, value, _asc, (LibraryAlbum album) => LibraryAlbumMainPerformerSortKeyHelper.GetSortKey(album, KeyNameHelper.DefaultSortKey(_criteria.Ordering.VariousArtistsSortKey, false), _criteria.Ordering.OrderByLastFirstName, _env)));
			default:
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Same key choice again, with mode passed on to the helper. Keep all four switches in step
		/// when adding an ordering, because an unlisted one throws.
		/// </summary>
		public int? AlphaIndexOf(IEnumerable<LibraryAlbum> albums, AlphaIndexOfMode mode, string value)
		{
			switch (_ordering)
			{
			case AlbumOrdering.ImportDate:
				return new int?(FocusUtil.AlphaIndexOfHelper(albums, value, _asc, mode, (LibraryAlbum album) => FocusUtil.DateToStringForIndexOf(new DateTime?(album.ImportDate))));
			case AlbumOrdering.Date:
				return new int?(FocusUtil.AlphaIndexOfHelper(albums, value, _asc, mode, (LibraryAlbum album) => FocusUtil.DateToStringForIndexOf(album.GetDate(_criteria.Ordering.AlbumDatePreference))));
			case AlbumOrdering.MostPlayed:
				return null;
			case AlbumOrdering.Title:
				return new int?(FocusUtil.AlphaIndexOfHelper(albums, value, _asc, mode, (LibraryAlbum album) => album.GetLocalizedSortKey(_env)));
			case AlbumOrdering.MainPerformerName:
				return new int?(FocusUtil.AlphaIndexOfHelper(albums, value, _asc, mode, (LibraryAlbum album) => LibraryAlbumMainPerformerSortKeyHelper.GetSortKey(album, KeyNameHelper.DefaultSortKey(_criteria.Ordering.VariousArtistsSortKey, false), _criteria.Ordering.OrderByLastFirstName, _env)));
			default:
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Walks the ordered index once and keeps accepted albums in comparer order.
		/// </summary>
		public List<LibraryAlbum> Perform()
		{
			List<LibraryAlbum> result = new List<LibraryAlbum>();
			Dictionary<long, LibraryAlbum> seen = new Dictionary<long, LibraryAlbum>();
			int duplicates = 0;
			int refEqualDuplicates = 0;
			foreach (LibraryAlbum album in _library.Index.GetOrderedAlbums(_comparer))
			{
				// For diagnostics, the first album seen for each AlbumId is remembered and later
				// ones are counted, along with how many of those are the very object already seen.
				// For ids 5, 7, 5, where the second 5 is the same instance, duplicates is 1 and
				// refEqualDuplicates is 1. Duplicates still reach the result if accepted.
				if (_library.BitProfileDuplicateObjectsEnabled)
				{
					LibraryAlbum existing;
					if (!seen.TryGetValue(album.AlbumId, out existing))
					{
						seen[album.AlbumId] = album;
					}
					else
					{
						duplicates++;
						refEqualDuplicates += ((object.ReferenceEquals(album, existing)) ? 1 : 0);
					}
				}
				if (Accepts(album))
				{
					result.Add(album);
				}
			}
			// One warning per call carrying both counts, not one per album.
			if (duplicates > 0)
			{
				Base.Log.WriteWarning(string.Concat(new object[]
				{
					"[ProfileDuplicateObjects] query.Perform(), found duplicate albums in comparer cached album: ",
					duplicates,
					". There are ",
					refEqualDuplicates,
					" refeq ones",
					"There are multiple albums with the same album_id in the SortedSet somehow... ",
					"If we see this, we need to find out how this happened in LibraryIndex.AddAlbum() to fix it."
				}));
			}
			return result;
		}

		public bool Accepts(LibraryAlbum album)
		{
			return _matcher.Accepts(album);
		}

		/// <summary>
		/// Order matters here: _env has to exist before GetComparer runs, and the matcher receives
		/// the same _env. The random seed goes through NormalizeSeed together with whether the
		/// ordering is Random.
		/// </summary>
		public LibraryAlbumFocusQuery(Library library, Sooid profileid, AlbumQueryCriteria criteria)
		{
			_library = library;
			// Play counts are looked up by Guid, so the profile id is converted once here.
			_profileid = profileid.ToProfileGuid();
			_ordering = criteria.Ordering.Ordering;
			_env = new SortEnv
			{
				Language = criteria.UiLanguage,
				Library = _library,
				OrderByLastFirstName = criteria.Ordering.OrderByLastFirstName,
				OrderComposersByLastFirstName = criteria.Ordering.OrderComposersByLastFirstName,
				ProfileId = profileid,
				AlbumDatePreference = criteria.Ordering.AlbumDatePreference,
				OrderVariousArtistsByAlbumTitle = criteria.Ordering.OrderVariousArtistsByAlbumTitle,
				LanguagePreferences = criteria.LanguagePreferences,
				RandomSeed = SortEnv.NormalizeSeed(criteria.Ordering.Ordering == AlbumOrdering.Random, criteria.Ordering.RandomSeed)
			};
			_comparer = GetComparer(criteria.UiLanguage, profileid, criteria.Ordering, _library, criteria.LanguagePreferences);
			// Ascending flag derived from the same ordering and direction as the comparer, and
			// used by the index-of helpers.
			_asc = ComparerFactory.GetAlbumComparerIsAscending(criteria.Ordering.Ordering, criteria.Ordering.Direction);
			_criteria = criteria;
			_matcher = new LibraryAlbumMatcher(library, profileid, criteria, _env, true);
		}

		private readonly AlbumQueryCriteria _criteria;

		private readonly LibraryAlbumMatcher _matcher;

		private readonly Library _library;

        private readonly IMutationAwareComparerProvider<ISortableAlbum> _comparer;

		private readonly SortEnv _env;

		private readonly Guid _profileid;

		private readonly bool _asc = true;

		private readonly AlbumOrdering _ordering;
	}
}
