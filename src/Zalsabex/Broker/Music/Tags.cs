/*
 * Declares the contracts for library tags, the items they hold and per-viewer tag details, with no
 * implementations here. A LibraryTagItem is also a RealizedLibraryTagItem, which is in turn an Api
 * TagItem, so a stored item can be passed wherever a realized one is expected. Tags and items
 * carry the same Accepts and AccumulateSwimTracks signatures, each taking a collection of tags
 * already visited.
 */
using Base;
using Zalsabex.Core.OrderedCache;
using Newtonsoft.Json.Linq;
using System;
using Zalsabex.Broker.ZalsabexApi;
using System;
using System.Collections.Generic;
using MusicDb;
using System.Text.RegularExpressions;
using Zalsabex.Broker.Api;
using Eldelin.Broker;

namespace Zalsabex.Broker.Music
{
  using Profile = Zalsabex.Broker.Api.Profile;

  internal interface LibraryTagItem : RealizedLibraryTagItem
  {
    TagItemKey Key { get; }
    void OnDead(LibraryMutationEnv env);
    void OnAlive(LibraryMutationEnv env);
    /// <summary>
    /// Destroy and Refresh receive the tag as an argument, even though a realized item also exposes
    /// Owner.
    /// </summary>
    void Destroy(LibraryMutationEnv env, LibraryTag tag);
    void Refresh(LibraryMutationEnv env, LibraryTag tag);
    bool MatchesImp(MusicDb.TagItem item);
    void AccumulateImages(Library library, Profile profile, HashSet<Zalsabex.Broker.Api.Image> images, HashSet<LibraryTag> visited);
    /// <summary>
    /// visited records tags already walked, so tags that include each other do not recurse forever.
    /// </summary>
    void AccumulateSwimTracks(Library library, TagAccumulateSwimParameters ps, HashSet<TrackLite> tracks, HashSet<LibraryTag> visited);
    bool Matches(MusicDb.TagItem item);
    /// <summary>
    /// visited is a List here but a HashSet in the Accumulate methods.
    /// </summary>
    bool AcceptsWork(List<LibraryTag> visited, LibraryWork work);
    /// <summary>
    /// Composers are checked with the LibraryPerformer type, the same type performers use, but
    /// through a separate method.
    /// </summary>
    bool AcceptsTrack(List<LibraryTag> visited, LibraryTrack track);
    bool AcceptsAlbum(List<LibraryTag> visited, LibraryAlbum album);
    bool AcceptsPerformer(List<LibraryTag> visited, LibraryPerformer performer);
    bool AcceptsComposer(List<LibraryTag> visited, LibraryPerformer performer);
    /// <summary>
    /// Realization depends on both the library and the viewing profile.
    /// </summary>
    RealizedLibraryTagItem Realize(Library library, Profile profile);
    /// <summary>
    /// Unlike Realize, this yields a sequence of Api items rather than a single one.
    /// </summary>
    System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.TagItem> GetRealized();
    /// <summary>
    /// Settable here, while IsAvailable on the realized item is read-only.
    /// </summary>
    bool LastIsAvailable { get; set; }
    bool IsUserTagItem { get; }
  }

  internal interface RealizedLibraryTagItem : Zalsabex.Broker.Api.TagItem
  {
    bool IsAvailable { get; }
    TagItemType Type { get; }
    long Ordinal { get; }
    LibraryTag Owner { get; }
    /// <summary>
    /// Matching takes a regex and a SortEnv rather than plain text.
    /// </summary>
    bool MatchesTextFilter(Regex keytextfilter, SortEnv env);
  }

  public interface LibraryTagDetails : Zalsabex.Broker.Api.Tag
  {
    /// <summary>
    /// Links the Api tag view back to the library tag it describes.
    /// </summary>
    LibraryTag LibraryTag { get; }

    /// <summary>
    /// Details are tied to one viewer profile, matching GetDetails taking a profile.
    /// </summary>
    Profile ViewerProfile { get; }
    void Update();
    void OnChanged();
  }

  /// <summary>
  /// One object serves as text search node, sort key through IComparable, library object and
  /// TagLite.
  /// </summary>
  public interface LibraryTag : ITextSearchNode<object>, IComparable<LibraryTag>, LibraryObject, TagLite
  {
    string Description { get; }
    Guid? StorageBackendId { get; }
    Sooid? FileKey { get; }
    long? ModificationTime { get; }
    long? CreationTime { get; }
    bool IsDeleted { get; }
    Image UserImage { get; }
    bool IsExplicit { get; }
    bool IsSmart { get; }
    /// <summary>
    /// A tag can expose several details objects, not just one.
    /// </summary>
    IEnumerable<LibraryTagDetails> DetailsObjects { get; }

    /// <summary>
    /// Associate and Disassociate link this tag to another LibraryTag within a mutation
    /// environment.
    /// </summary>
    void Associate(LibraryMutationEnv env, LibraryTag tag);
    void Disassociate(LibraryMutationEnv env, LibraryTag tag);
    void AccumulateSwimTracks(Library library, TagAccumulateSwimParameters ps, HashSet<TrackLite> tracks, HashSet<LibraryTag> visited);
    void AccumulateImages(Library library, Profile profile, HashSet<Zalsabex.Broker.Api.Image> images, HashSet<LibraryTag> visited);
    LibraryTagDetails GetDetails(Library library, Profile profile);
    /// <summary>
    /// useritems defaults to null, so a tag can load from its stored data alone.
    /// </summary>
    void Load(LibraryMutationEnv env, MusicDb.Tag data, IEnumerable<MusicDb.TagItem> useritems = null);
    void ClearProfile();
    void CompactWeakRefs();
    bool AcceptsWork(List<LibraryTag> visited, LibraryWork work);
    bool AcceptsTrack(List<LibraryTag> visited, LibraryTrack track);
    bool AcceptsAlbum(List<LibraryTag> visited, LibraryAlbum album);
    bool AcceptsPerformer(List<LibraryTag> visited, LibraryPerformer performer);
    bool AcceptsComposer(List<LibraryTag> visited, LibraryPerformer performer);
    /// <summary>
    /// These overloads repeat the five Accepts checks without a visited list.
    /// </summary>
    bool AcceptsWork(LibraryWork work);
    bool AcceptsTrack(LibraryTrack track);
    bool AcceptsAlbum(LibraryAlbum album);
    bool AcceptsPerformer(LibraryPerformer performer);
    bool AcceptsComposer(LibraryPerformer performer);

  }
}
