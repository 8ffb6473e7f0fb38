/*
 * Keeps two sorted shared folder lists for one profile: the library's top-level folders, which are
 * those with an empty relative path, and the folders that profile has marked favorite. Update
 * rebuilds both lists from the library, ordered by sort key with a title comparer. It replaces a
 * list only when its contents differ, and raises at most one Changed event per run. The
 * constructor calls Update, so both lists are filled as soon as the object exists. Discard
 * unregisters the browser from the LibraryApi.
 */
using System;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using TitleStringComparer = Eldelin.Broker.Music.TitleStringComparer;

namespace Zalsabex.Broker.Music
{
  public class FolderBrowserToplevel : SharedObject<FolderBrowserToplevel, MediaThread>, Api.FolderBrowserToplevel
  {
    private readonly Library                _library;
    private readonly LibraryApi             _libraryapi;
    private readonly Sooid                  _profileid;
    private readonly SharedList<Api.Folder> _rootfolders     = new SharedList<Api.Folder>();
    private readonly SharedList<Api.Folder> _favoritefolders = new SharedList<Api.Folder>();

    public FolderBrowserToplevel(Library library, LibraryApi libraryapi, Sooid profileid)
    {
      _library    = library;
      _libraryapi = libraryapi;
      _profileid  = profileid;
      Update();
    }

    public DataList<Api.Folder> RootFolders     => _rootfolders;
    public DataList<Api.Folder> FavoriteFolders => _favoritefolders;

    internal void Update()
    {
      // One comparer serves both orderings, so roots and favorites sort by the same rules.
      var comparer        = new TitleStringComparer();
      var did_change      = false;
      var new_rootfolders = _library.Folders.Where(x => x.RelativePath == "").OrderBy(x => x.SortKey, comparer).ToList();
      // SequenceEqual compares element by element in order, so a list with the same folders in the
      // same order is left untouched.
      if (!new_rootfolders.SequenceEqual(_rootfolders))
      {
        WriteBarrier(false);
        _rootfolders.Replace(new_rootfolders);
        did_change = true;
      }

      // Favorite status is stored per profile, so it is looked up with this profile's guid.
      var guid                = _profileid.GuidData;
      var new_favoritefolders = _library.Folders.Where(x => x.GetIsFavorite(guid)).OrderBy(x => x.SortKey, comparer).ToList();
      if (!new_favoritefolders.SequenceEqual(_favoritefolders))
      {
        WriteBarrier(false);
        _favoritefolders.Replace(new_favoritefolders);
        did_change = true;
      }

      // A single notification covers both lists, even when both changed in the same run.
      if (did_change) OnChanged();
    }

    public void Discard()
    {
      _libraryapi.RemoveFolderBrowser(this);
    }

    internal void OnChanged()
    {
      FireEvent(ChangedEvent, h => h(this));
    }

    private static readonly Event<Action<Api.FolderBrowserToplevel>> ChangedEvent = new Event<Action<Api.FolderBrowserToplevel>>();

    public event Action<Api.FolderBrowserToplevel> Changed
    {
      add => AddHandler(ChangedEvent, value);
      remove => RemoveHandler(ChangedEvent, value);
    }
  }
}
