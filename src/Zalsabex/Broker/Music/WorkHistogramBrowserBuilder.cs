/*
 * Tallies how often each work occurs, keyed by a work id string, a library work object, or both,
 * and merges entries that turn out to name the same work. The Add overloads update two shared
 * dictionaries that map keys to items, so all Add calls must come before Finish, which reads both
 * dictionaries and returns a browser ordered by count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
	internal class WorkHistogramBrowserBuilder
	{
		private readonly Library _library;
		private readonly Dictionary<string, LibraryWork> _perfcache = new Dictionary<string, LibraryWork>();
		private readonly Dictionary<LibraryWork, WorkHistogramBrowserItem> _libraryworks = new Dictionary<LibraryWork, WorkHistogramBrowserItem>();
		private readonly Dictionary<string, WorkHistogramBrowserItem> _browseworks = new Dictionary<string, WorkHistogramBrowserItem>();

		public WorkHistogramBrowserBuilder(Library library)
		{
			_library = library;
		}

		/// <summary>
		/// Whatever the library returns for an id, including null, is cached, so each id is looked
		/// up at most once.
		/// </summary>
		LibraryWork GetWorkById(string workid)
		{
			LibraryWork work;

			if (_perfcache.TryGetValue(workid, out work))
				return work;

			// Don't have to build, we only use GetWorkById
			return _perfcache[workid] = _library.GetWorkById(TinySooid.Get(new Sooid(workid)), true /*return_null_on_not_found*/, false /*build*/);
		}

		public void Add(string workid, int count = 1)
		{
			this.Add(workid, this.GetWorkById(workid), count);
		}

		public void Add(LibraryWork work, int count = 1)
		{
			this.Add(null, work, count);
		}

		/// <summary>
		/// An item found under either key is reused and both keys are pointed at it. When each key
		/// finds a different item, the id's count folds into the work's item: with counts 3 and 2
		/// and count 1, that item reaches 6 and the id's item is dropped from the id map.
		/// </summary>
		void Add(string workid, LibraryWork work, int count = 1)
		{
			WorkHistogramBrowserItem wwip = null;
			WorkHistogramBrowserItem bwip = null;

			if (work != null)
			{
				_libraryworks.TryGetValue(work, out wwip);
			}
			if (workid != null)
			{
				_browseworks.TryGetValue(workid, out bwip);
			}

			if (wwip != null && bwip != null && wwip != bwip)
			{
				wwip.Count += bwip.Count + count;
				if (work != null)
				{
					_libraryworks[work] = wwip;
					wwip.LibraryWork = work;
				}
				if (workid != null)
				{
					_browseworks[workid] = wwip;
					wwip.WorkId = workid;
				}
			}
			else
			{
				if (wwip != null)
				{
					wwip.Count += count;
					if (work != null)
					{
						_libraryworks[work] = wwip;
						wwip.LibraryWork = work;
					}
					if (workid != null)
					{
						_browseworks[workid] = wwip;
						wwip.WorkId = workid;
					}
				}
				else if (bwip != null)
				{
					bwip.Count += count;
					if (work != null)
					{
						_libraryworks[work] = bwip;
						bwip.LibraryWork = work;
					}
					if (workid != null)
					{
						_browseworks[workid] = bwip;
						bwip.WorkId = workid;
					}
				}
				else
				{
					var ip = new WorkHistogramBrowserItem
					{
						WorkId = workid,
						LibraryWork = work,
						Count = count,
					};
					if (work != null)
					{
						_libraryworks[work] = ip;
					}
					if (workid != null)
					{
						_browseworks[workid] = ip;
					}
				}
			}
		}

		public WorkHistogramBrowser Finish(CriteriaMode? mode = null, IEnumerable<WorkLite> priorityitems = null)
		{
			HashSet<WorkLite> priorityitems_set = priorityitems != null ? priorityitems.ToSet() : null;
			// Distinct removes items stored under both maps. Among equal counts, priority items
			// sort first, but only in Or mode.
			return new WorkHistogramBrowser(_library, _libraryworks.Values.Concat(_browseworks.Values).Distinct().OrderByDescending(x => x.Count).ThenByDescending(x => {
				if (priorityitems_set != null && mode == CriteriaMode.Or)
					return priorityitems_set.Contains(x.Item);
				else
					return false;
			}));
		}
	}
}
