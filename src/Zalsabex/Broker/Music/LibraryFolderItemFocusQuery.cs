/*
 * Lists the direct items of one library folder for a profile, filtered and sorted. The constructor
 * builds a sort environment from the profile and the criteria's languages, picks a comparer for
 * the requested ordering and direction, and compiles a key-text regex when a text filter is given.
 * Perform runs Accepts over the folder's current items and sorts the survivors with that comparer.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zalsabex.Broker.Api;
using Eldelin.Broker;

namespace Zalsabex.Broker.Music
{
  internal class LibraryFolderItemFocusQuery : IQueryCriteria<FolderItem>
  {
    private readonly FolderItemQueryCriteria                   _criteria;
    private readonly Library                                   _library;
    private readonly IComparer<FolderItem>                     _comparer;
    private readonly SortEnv                                   _env;
    private readonly Guid                                      _profileid;
    private readonly Regex                                     _keytextfilter;
    private readonly LibraryFolder                             _folder;

    private IComparer<FolderItem> GetComparer(Sooid profileid, FolderItemOrdering ordering, OrderingDirection direction)
    {
      return ComparerFactory.CreateFolderItemComparer(_env, ordering, direction);
    }

    public LibraryFolderItemFocusQuery(Library library, LibraryFolder folder, Sooid profileid, FolderItemQueryCriteria criteria)
    {
      _criteria       = criteria;
      _library        = library;
      _folder         = folder;
      _env            = new SortEnv { ProfileId = profileid, Library = library, Language = criteria.UiLanguage, LanguagePreferences = criteria.LanguagePreferences };
      _profileid      = profileid.ToProfileGuid();
      _comparer       = GetComparer(profileid, criteria.Ordering.Ordering, criteria.Ordering.Direction);
      if (!string.IsNullOrEmpty(_criteria.TextFilter))
      { 
        // When the filter is empty, _keytextfilter stays null and Accepts applies no text
        // filtering.
        _keytextfilter = LibraryUtils.GenerateKeyTextFilter(_criteria.TextFilter);
      }
    }

    public List<FolderItem> Perform()
    {
      var result = new List<FolderItem>();
      foreach (var item in _folder.Items)
      {
        if (Accepts(item)) result.Add(item);
      }
      // Sorting happens after filtering, so the comparer only sees accepted items.
      result.Sort(_comparer);
      return result;
    }

    public bool Accepts(FolderItem item)
    {
      // Items not held by this folder are rejected first, so items from other folders never pass.
      // Names starting with '.' are always hidden, and the regex test runs only when a text filter
      // was given.
      if (!_folder.Items.Contains(item)) return false;
      if (item.PathName.StartsWith('.')) return false;
      if (_keytextfilter != null && !LibraryUtils.MatchKeyTextFilter(_keytextfilter, item, _env)) return false;
      return true;
    }

    public IComparer<FolderItem> Ordering => _comparer;

    public int? EstimatedMaximumCount
    {
      get
      {
        // No count estimate is offered; null is returned every time.
        return null;
      }
    }

    public void NotifyEndUpdates()
    {
    }
  }
}
