/*
 * Four kinds of tag item (work, performer, composer and genre) each store an id taken from a
 * stored tag item and resolve it to a live library object in Refresh. Refresh also registers the
 * tag with that object, and Destroy removes it. Most members read the resolved field, so they see
 * null until Refresh has run. The Accepts methods decide whether a library work, track, album,
 * performer or composer falls under the tag, using credits, composer lists or genre sets.
 * AccumulateSwimTracks gathers tracks that pass the RadioUtils checks. A genre item can also be
 * realized into a RealizedLibraryTagGenreItem, which it holds only weakly and which forwards most
 * properties back to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Base;

namespace Zalsabex.Broker.Music
{
  class LibraryTagWorkItem : LibraryTagItem<LibraryTagWorkItem>
  {
    /// <summary>
    /// Only the id is kept here; _work stays null until Refresh looks it up in the library.
    /// </summary>
    public LibraryTagWorkItem(LibraryMutationEnv env, LibraryTag tag, MusicDb.TagItem item)
      : base(env, tag, item)
    {
      _workid = item.TinyItemId.Value;
    }

    /// <summary>
    /// Built from the stored id rather than the resolved work, so the key exists before Refresh and
    /// does not change if the work later resolves to null.
    /// </summary>
    public override TagItemKey Key
    {
      get
      {
        return
          new TagItemKey
          {
            Type = Type,
            TinyItemId = _workid
          };
      }
    }

    /// <summary>
    /// Compares ids only, so it can match a stored tag item even while the work is unresolved.
    /// </summary>
    public override bool MatchesImp(MusicDb.TagItem item)
    {
      return item.TinyItemId.Value == _workid;
    }

    /// <summary>
    /// Releases the work's link to this tag and drops the reference. A later Refresh that finds the
    /// work again will associate it anew.
    /// </summary>
    public override void Destroy(LibraryMutationEnv env, LibraryTag tag)
    {
      if (_work != null)
        _work.Disassociate(env, tag);

      _work = null;
    }

    /// <summary>
    /// Compares by reference, so nothing happens when the library returns the same object. A
    /// different object, or null after removal, releases the old work before the field is swapped
    /// and associates the new one afterwards. WriteBarrier(false) runs before the field changes, as
    /// in the other item kinds.
    /// </summary>
    public override void Refresh(LibraryMutationEnv env, LibraryTag tag)
    {
      var work = env.Library.GetWorkById(_workid);
      if (work != _work)
      {
        WriteBarrier(false);

        if (_work != null)
          _work.Disassociate(env, tag);

        _work = work;

        if (_work != null)
          _work.Associate(env, tag);
      }
    }

    /// <summary>
    /// Every image of the work is added; the set merges images that several tag items contribute.
    /// </summary>
    public override void AccumulateImages(Library library, Broker.Api.Profile profile, HashSet<Api.Image> images, HashSet<LibraryTag> visited)
    {
      foreach(Api.Image image in _work.Images)
      {
        images.Add(image);
      }

    }

    /// <summary>
    /// Only tracks of the work's best performance are offered, each filtered again by CanPlayTrack
    /// with the profile's dupe and banned flags.
    /// </summary>
    public override void AccumulateSwimTracks(Library library,
      TagAccumulateSwimParameters ps,
      HashSet<Api.TrackLite> tracks, HashSet<LibraryTag> visited
      )
    {
      if (!IsAvailable)
        return;

      if (RadioUtils.CanPlayWork(_work, ps.ProfileId, ps.AllowBanned))
      {
        foreach (var track in _work.BestPerformance.Tracks)
        {
          if (RadioUtils.CanPlayTrack(track, ps.ProfileId, ps.AllowDupes, ps.AllowBanned))
            tracks.Add(track);
        }
      }
    }

    /// <summary>
    /// An item counts as available only when its work resolved and that work still has references.
    /// </summary>
    public override bool IsAvailable
    {
      get
      {
        return _work != null && _work.HasReferences;
      }
    }

    /// <summary>
    /// The resolved work is read through the base class Read helper with a selector on this
    /// instance.
    /// </summary>
    public override Api.WorkLite Work
    {
      get
      {
        return Read(self => self._work);
      }
    }

    /// <summary>
    /// An unresolved item never matches a text filter.
    /// </summary>
    public override bool MatchesTextFilter(System.Text.RegularExpressions.Regex keytextfilter, SortEnv env)
    {
      if (_work == null)
        return false;

      return LibraryUtils.MatchKeyTextFilter(keytextfilter, _work, env);
    }

    public override bool AcceptsWork(List<LibraryTag> visited, LibraryWork work)
    {
      return _work == work;
    }

    /// <summary>
    /// A track is accepted only through its performance's work; tracks without a performance are
    /// rejected.
    /// </summary>
    public override bool AcceptsTrack(List<LibraryTag> visited, LibraryTrack track)
    {
      return (track.Performance != null && track.Performance.Work == _work);
    }

    /// <summary>
    /// True as soon as any track on the album belongs to this work; an album with no tracks is
    /// rejected.
    /// </summary>
    public override bool AcceptsAlbum(List<LibraryTag> visited, LibraryAlbum album)
    {
      foreach (var track in album.Tracks)
      {
        if (track.Performance != null && track.Performance.Work == _work)
          return true;
      }

      return false;
    }

    /// <summary>
    /// Walks every performance, track and credit of the work. It accepts the performer when any
    /// credit names them as Performer, Conductor or Ensemble, and stops at the first such credit.
    /// </summary>
    public override bool AcceptsPerformer(List<LibraryTag> visited, LibraryPerformer performer)
    {
      foreach (var perf in _work.Performances)
      {
        foreach (var track in perf.Tracks)
        {
          foreach (var credit in track.Credits)
          {
            if (credit.Performer == performer)
            {
              if (credit.Type == Broker.Api.CreditType.Performer ||
                credit.Type == Broker.Api.CreditType.Performer ||
                credit.Type == Broker.Api.CreditType.Conductor ||
                credit.Type == Broker.Api.CreditType.Ensemble)
              {
                return true;
              }
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Accepts only performers listed among the work's composers.
    /// </summary>
    public override bool AcceptsComposer(List<LibraryTag> visited, LibraryPerformer performer)
    {
      return _work.Composers.Contains(performer);
    }

    public override string ToString()
    {
      return $"LibraryTagWorkItem[{_work}]";
    }

    /// <summary>
    /// Persisted id from the tag item; kept even when the work cannot be resolved.
    /// </summary>
    private long _workid;
    private LibraryWork _work;
  }

  /// <summary>
  /// Tag item whose target is a performer, associated through the performer role rather than the
  /// composer role used by LibraryTagComposerItem.
  /// </summary>
  class LibraryTagPerformerItem : LibraryTagItem<LibraryTagPerformerItem>
  {
    public LibraryTagPerformerItem(LibraryMutationEnv env, LibraryTag tag, MusicDb.TagItem item)
      : base(env, tag, item)
    {
      _performerid = item.TinyItemId.Value;
    }

    public override TagItemKey Key
    {
      get
      {
        return
          new TagItemKey
          {
            Type = Type,
            TinyItemId = _performerid
          };
      }
    }

    public override bool MatchesImp(MusicDb.TagItem item)
    {
      return item.TinyItemId.Value == _performerid;
    }

    public override void Destroy(LibraryMutationEnv env, LibraryTag tag)
    {
      if (_performer != null)
        _performer.DisassociatePerformer(env, tag);

      _performer = null;
    }

    /// <summary>
    /// Same resolve-and-swap order as the work item. It uses AssociatePerformer and
    /// DisassociatePerformer, so this tag is tracked separately from any composer tag on the same
    /// performer object.
    /// </summary>
    public override void Refresh(LibraryMutationEnv env, LibraryTag tag)
    {
      var performer = env.Library.GetPerformerById(_performerid);
      if (performer != _performer)
      {
        WriteBarrier(false);

        if (_performer != null)
          _performer.DisassociatePerformer(env, tag);

        _performer = performer;

        if (_performer != null)
          _performer.AssociatePerformer(env, tag);
      }
    }

    /// <summary>
    /// Tracks come from the performer's main albums, passed to GetPlaybackTracks one album at a
    /// time.
    /// </summary>
    public override void AccumulateSwimTracks(Library library,
      TagAccumulateSwimParameters ps,
      HashSet<Api.TrackLite> tracks, HashSet<LibraryTag> visited
      )
    {
      if (!IsAvailable)
        return;

      if (RadioUtils.CanPlayPerformer(_performer, ps.ProfileId, ps.AllowBanned))
      {
        foreach (var album in _performer.MainAlbums)
        {
          foreach (var track in RadioUtils.GetPlaybackTracks(ps.ProfileId, new LibraryAlbum[] { album }, ps.AllowBanned))
            tracks.Add(track);
        }
      }
    }

    /// <summary>
    /// A photo is added when the performer has counted photos or a legacy image.
    /// </summary>
    public override void AccumulateImages(Library library, Api.Profile profile, HashSet<Api.Image> images, HashSet<LibraryTag> visited)
    {
      if (_performer.PhotoCount > 0 || _performer.HasLegacyImage)
        images.Add(_performer.Photo);
    }

    public override bool MatchesTextFilter(System.Text.RegularExpressions.Regex keytextfilter, SortEnv env)
    {
      if (_performer == null)
        return false;

      return LibraryUtils.MatchKeyTextFilter(keytextfilter, _performer, env);
    }

    /// <summary>
    /// Accepts a work when any track of any of its performances credits this performer as
    /// Performer, Conductor or Ensemble.
    /// </summary>
    public override bool AcceptsWork(List<LibraryTag> visited, LibraryWork work)
    {
      foreach (var perf in work.Performances)
      {
        foreach (var track in perf.Tracks)
        {
          foreach (var credit in track.Credits)
          {
            if (credit.Performer == _performer)
            {
              if (credit.Type == Broker.Api.CreditType.Performer ||
                credit.Type == Broker.Api.CreditType.Performer ||
                credit.Type == Broker.Api.CreditType.Conductor ||
                credit.Type == Broker.Api.CreditType.Ensemble)
              {
                return true;
              }
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Checks only the track's own credits, with the same three credit types.
    /// </summary>
    public override bool AcceptsTrack(List<LibraryTag> visited, LibraryTrack track)
    {
      foreach (var credit in track.Credits)
      {
        if (credit.Performer == _performer)
        {
          if (credit.Type == Broker.Api.CreditType.Performer ||
            credit.Type == Broker.Api.CreditType.Performer ||
            credit.Type == Broker.Api.CreditType.Conductor ||
            credit.Type == Broker.Api.CreditType.Ensemble)
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Checks three sources in turn: the album's main performers, then album-level credits, then
    /// each track's credits. The credit checks here accept Performer or Conductor.
    /// </summary>
    public override bool AcceptsAlbum(List<LibraryTag> visited, LibraryAlbum album)
    {
      if (album.MainPerformers.Contains(_performer))
        return true;

      foreach (var credit in album.Credits)
      {
        if (credit.Performer == _performer)
        {
          if (credit.Type == Broker.Api.CreditType.Performer ||
            credit.Type == Broker.Api.CreditType.Performer ||
            credit.Type == Broker.Api.CreditType.Conductor)
          {
            return true;
          }
        }
      }

      foreach (var track in album.Tracks)
      {
        foreach (var credit in track.Credits)
        {
          if (credit.Performer == _performer)
          {
            if (credit.Type == Broker.Api.CreditType.Performer ||
              credit.Type == Broker.Api.CreditType.Performer ||
              credit.Type == Broker.Api.CreditType.Conductor)
            {
              return true;
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Identity test against the resolved performer.
    /// </summary>
    public override bool AcceptsPerformer(List<LibraryTag> visited, LibraryPerformer performer)
    {
      return _performer == performer;
    }

    /// <summary>
    /// Looks through the given composer's works. It accepts when this item's performer holds a
    /// Composer, Lyricist, Arranger or Writer credit on any of their tracks.
    /// </summary>
    public override bool AcceptsComposer(List<LibraryTag> visited, LibraryPerformer performer)
    {
      foreach (var work in performer.Works)
      {
        foreach (var perf in work.Performances)
        {
          foreach (var track in perf.Tracks)
          {
            foreach (var credit in track.Credits)
            {
              if (credit.Performer == _performer)
              {
                if (credit.Type == Broker.Api.CreditType.Composer ||
                  credit.Type == Broker.Api.CreditType.Lyricist ||
                  credit.Type == Broker.Api.CreditType.Arranger ||
                  credit.Type == Broker.Api.CreditType.Writer)
                {
                  return true;
                }
              }
            }
          }
        }
      }

      return false;
    }

    public override bool IsAvailable
    {
      get
      {
        return _performer != null && _performer.HasReferences;
      }
    }

    /// <summary>
    /// The cast yields null when the value read is not an Api.PerformerLite.
    /// </summary>
    public override Api.PerformerLite Performer
    {
      get
      {
        return Read(self => self._performer) as Api.PerformerLite;
      }
    }

    public override string ToString()
    {
      return $"LibraryTagPerformerItem[{_performer}]";
    }

    private long _performerid;
    private LibraryPerformer _performer;
  }

  /// <summary>
  /// Tag item whose target is a composer; composers are looked up as performers but associated
  /// through the composer role.
  /// </summary>
  class LibraryTagComposerItem : LibraryTagItem<LibraryTagComposerItem>
  {
    public LibraryTagComposerItem(LibraryMutationEnv env, LibraryTag tag, MusicDb.TagItem item)
      : base(env, tag, item)
    {
      _composerid = item.TinyItemId.Value;
    }

    public override TagItemKey Key
    {
      get
      {
        return
          new TagItemKey
          {
            Type = Type,
            TinyItemId = _composerid
          };
      }
    }

    public override bool MatchesImp(MusicDb.TagItem item)
    {
      return item.TinyItemId.Value == _composerid;
    }

    public override void Destroy(LibraryMutationEnv env, LibraryTag tag)
    {
      if (_composer != null)
        _composer.DisassociateComposer(env, tag);

      _composer = null;
    }

    /// <summary>
    /// Resolves through GetPerformerById because a composer is a LibraryPerformer. The swap keeps
    /// the same release-then-associate order as the other items.
    /// </summary>
    public override void Refresh(LibraryMutationEnv env, LibraryTag tag)
    {
      var performer = env.Library.GetPerformerById(_composerid);
      if (performer != _composer)
      {
        WriteBarrier(false);

        if (_composer != null)
          _composer.DisassociateComposer(env, tag);

        _composer = performer;

        if (_composer != null)
          _composer.AssociateComposer(env, tag);
      }
    }

    /// <summary>
    /// Unlike the performer item, only counted photos are considered here.
    /// </summary>
    public override void AccumulateImages(Library library, Broker.Api.Profile profile, HashSet<Api.Image> images, HashSet<LibraryTag> visited)
    {
      if (_composer.PhotoCount > 0)
        images.Add(_composer.Photo);
    }

    /// <summary>
    /// Walks all of the composer's works and all of their performances, skipping null or
    /// unreferenced ones. Each track is then filtered by CanPlayTrack. The work item, by contrast,
    /// uses only the best performance.
    /// </summary>
    public override void AccumulateSwimTracks(Library library,
      TagAccumulateSwimParameters ps,
      HashSet<Api.TrackLite> tracks, HashSet<LibraryTag> visited
      )
    {
      if (!IsAvailable)
        return;

      if (RadioUtils.CanPlayPerformer(_composer, ps.ProfileId, ps.AllowBanned))
      {
        foreach (var work in _composer.Works)
        {
          if (work == null || !work.HasReferences)
            continue;

          if (RadioUtils.CanPlayWork(work, ps.ProfileId, ps.AllowBanned))
          {
            foreach (var performance in work.Performances)
            {
              if (performance == null || !performance.HasReferences)
                continue;

              foreach (var track in performance.Tracks)
              {
                if (RadioUtils.CanPlayTrack(track, ps.ProfileId, ps.AllowDupes, ps.AllowBanned))
                  tracks.Add(track);
              }
            }
          }
        }
      }
    }

    public override bool IsAvailable
    {
      get
      {
        return _composer != null && _composer.HasReferences;
      }
    }

    public override Api.PerformerLite Composer
    {
      get
      {
        return Read(self => self._composer) as Api.PerformerLite;
      }
    }

    public override bool MatchesTextFilter(System.Text.RegularExpressions.Regex keytextfilter, SortEnv env)
    {
      if (_composer == null)
        return false;

      return LibraryUtils.MatchKeyTextFilter(keytextfilter, _composer, env);
    }

    public override bool AcceptsWork(List<LibraryTag> visited, LibraryWork work)
    {
      return work.Composers.Contains(_composer);
    }

    /// <summary>
    /// Accepts on a direct Composer credit first. Otherwise it falls back to the composers of the
    /// track's work when the track has a performance.
    /// </summary>
    public override bool AcceptsTrack(List<LibraryTag> visited, LibraryTrack track)
    {
      foreach (var credit in track.Credits)
      {
        if (credit.Type == Api.CreditType.Composer && credit.Performer == _composer)
        {
          return true;
        }
      }

      if (track.Performance != null)
      {
        foreach (var performer in track.Performance.Work.Composers)
        {
          if (performer == _composer)
            return true;
        }
      }

        return false;
    }

    /// <summary>
    /// For each track both the work's composers and the track's Composer credits are tested. This
    /// runs after the album-level Composer credits have been checked.
    /// </summary>
    public override bool AcceptsAlbum(List<LibraryTag> visited, LibraryAlbum album)
    {
      foreach (var credit in album.Credits)
      {
        if (credit.Performer == _composer && credit.Type == Api.CreditType.Composer)
        {
          return true;
        }
      }

      foreach (var track in album.Tracks)
      {
        if (track.Performance != null)
        {
          foreach (var performer in track.Performance.Work.Composers)
          {
            if (performer == _composer)
              return true;
          }
        }

        foreach (var credit in track.Credits)
        {
          if (credit.Performer == _composer && credit.Type == Api.CreditType.Composer)
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Accepts the given performer when they hold a Performer, Conductor or Ensemble credit on any
    /// track of any work by this composer.
    /// </summary>
    public override bool AcceptsPerformer(List<LibraryTag> visited, LibraryPerformer performer)
    {
      foreach (var work in _composer.Works)
      {
        foreach (var perf in work.Performances)
        {
          foreach (var track in perf.Tracks)
          {
            foreach (var credit in track.Credits)
            {
              if (credit.Performer == performer)
              {
                if (credit.Type == Broker.Api.CreditType.Performer ||
                  credit.Type == Broker.Api.CreditType.Performer ||
                  credit.Type == Broker.Api.CreditType.Conductor ||
                  credit.Type == Broker.Api.CreditType.Ensemble)
                {
                  return true;
                }
              }
            }
          }
        }
      }

      return false;
    }

    public override bool AcceptsComposer(List<LibraryTag> visited, LibraryPerformer performer)
    {
      return performer == _composer;
    }

    public override string ToString()
    {
      return $"LibraryTagComposerItem[{_composer}]";
    }

    private long _composerid;
    private LibraryPerformer _composer;
  }

  /// <summary>
  /// Tag item whose target is a genre identified by a string id. It can also produce a realized
  /// browser view of that genre.
  /// </summary>
  class LibraryTagGenreItem : LibraryTagItem<LibraryTagGenreItem>
  {
    public LibraryTagGenreItem(LibraryMutationEnv env, LibraryTag tag, MusicDb.TagItem item)
      : base(env, tag, item)
    {
      _genreid = item.Genre;
    }

    /// <summary>
    /// Fills GenreId instead of TinyItemId, since a genre is keyed by its string id.
    /// </summary>
    public override TagItemKey Key
    {
      get
      {
        return
          new TagItemKey
          {
            Type = Type,
            GenreId = _genreid
          };
      }
    }

    public override bool MatchesImp(MusicDb.TagItem item)
    {
      return item.Genre == _genreid;
    }

    public override void Destroy(LibraryMutationEnv env, LibraryTag tag)
    {
      if (_genre != null)
        _genre.Disassociate(env, tag);

      _genre = null;
    }

    public override void Refresh(LibraryMutationEnv env, LibraryTag tag)
    {
      var genre = env.Library.GetGenre(_genreid);
      if (genre != _genre)
      {
        WriteBarrier(false);

        if (_genre != null)
          _genre.Disassociate(env, tag);

        _genre = genre;

        if (_genre != null)
          _genre.Associate(env, tag);
      }
    }

    /// <summary>
    /// Adds the main image of each album in the genre, skipping albums without one.
    /// </summary>
    public override void AccumulateImages(Library library, Broker.Api.Profile profile, HashSet<Api.Image> images, HashSet<LibraryTag> visited)
    {
      foreach (var album in _genre.Albums)
      {
        if (album.MainImage != null)
          images.Add(album.MainImage);
      }
    }

    /// <summary>
    /// Genre albums and the main albums of playable genre performers are merged into a set first,
    /// so GetPlaybackTracks sees each album once. For example, album A listed under the genre and
    /// also as a main album of performer P enters the set once. Tracks from those performers' works
    /// are then added separately.
    /// </summary>
    public override void AccumulateSwimTracks(Library library,
      TagAccumulateSwimParameters ps,
      HashSet<Api.TrackLite> tracks, HashSet<LibraryTag> visited
      )
    {
      if (!IsAvailable)
        return;

      var albums = new HashSet<LibraryAlbum>();
      albums.AddAll(_genre.Albums);

      foreach (var performer in _genre.Performers)
      {
        if (RadioUtils.CanPlayPerformer(performer, ps.ProfileId, ps.AllowBanned))
        {
          albums.AddAll(performer.MainAlbums);
        }
      }

      foreach (var track in RadioUtils.GetPlaybackTracks(ps.ProfileId, albums, ps.AllowBanned))
        tracks.Add(track);

      foreach (var performer in _genre.Performers)
      {
        if (!RadioUtils.CanPlayPerformer(performer, ps.ProfileId, ps.AllowBanned))
          continue;
        foreach (var work in performer.Works)
        {
          if (work == null || !work.HasReferences)
            continue;

          if (RadioUtils.CanPlayWork(work, ps.ProfileId, ps.AllowBanned))
          {
            foreach (var performance in work.Performances)
            {
              if (performance == null || !performance.HasReferences)
                continue;

              foreach (var track in performance.Tracks)
              {
                if (RadioUtils.CanPlayTrack(track, ps.ProfileId, ps.AllowDupes, ps.AllowBanned))
                  tracks.Add(track);
              }
            }
          }
        }
      }

    }

    public override bool IsAvailable
    {
      get
      {
        return _genre != null && _genre.HasReferences;
      }
    }

    /// <summary>
    /// Exposes the resolved genre directly, without going through Read.
    /// </summary>
    public LibraryGenre LibraryGenre
    {
      get
      {
        return _genre;
      }
    }

    /// <summary>
    /// Builds a filter key from the genre name and appends the localized name after a '|' only when
    /// it differs. For example, a genre whose localized name equals its name yields a single key.
    /// </summary>
    public override bool MatchesTextFilter(System.Text.RegularExpressions.Regex keytextfilter, SortEnv env)
    {
      if (_genre == null)
        return false;

      var sb = new System.Text.StringBuilder();
      sb.Append(KeyNameHelper.DefaultFilterKey(_genre.Name, true));
      var local = Base.LocalizationDict.Instance.LookupLocalizedGenre(env.Language, _genre.Name);
      if (local != _genre.Name)
        sb.Append($"|{KeyNameHelper.DefaultFilterKey(local, true)}");

      return LibraryUtils.MatchKeyTextFilter(keytextfilter, sb.ToString());
    }

    /// <summary>
    /// Returns the cached realized item while the weak reference's target is still alive. A cached
    /// item is returned whatever profile is passed now. Otherwise it builds a new browser genre
    /// with default parameters, wraps it and caches it weakly, so this item does not keep the
    /// realized one alive.
    /// </summary>
    public override RealizedLibraryTagItem Realize(Library library, Api.Profile profile)
    {
      RealizedLibraryTagGenreItem existing = null;
      if (_browsergenre != null)
        existing = _browsergenre.Target as RealizedLibraryTagGenreItem;

      if (existing != null)
        return existing;

      var parameters = new Broker.Api.GetGenreParameters();
      var plugin = new LibraryBrowserGenre(library, parameters, _genre);

      var realizedgenre = new RealizedLibraryTagGenreItem(this, _genre, plugin, profile);
      _browsergenre = new WeakReference(realizedgenre);
      return realizedgenre;
    }

    /// <summary>
    /// Yields the live realized item if one exists, or nothing once it has been collected or never
    /// created.
    /// </summary>
    public override IEnumerable<Api.TagItem> GetRealized()
    {
      RealizedLibraryTagGenreItem existing = null;
      if (_browsergenre != null)
        existing = _browsergenre.Target as RealizedLibraryTagGenreItem;

      if (existing != null)
        yield return existing;
    }

    /// <summary>
    /// A work belongs to the genre when any of its composers lists that genre.
    /// </summary>
    public override bool AcceptsWork(List<LibraryTag> visited, LibraryWork work)
    {
      foreach (var composer in work.Composers)
      {
        if (composer.Genres.Contains(_genre))
          return true;
      }

      return false;
    }

    /// <summary>
    /// Uses the genre set of the track's album, not any genre of the track itself.
    /// </summary>
    public override bool AcceptsTrack(List<LibraryTag> visited, LibraryTrack track)
    {
      return track.Album.Genres.Contains(_genre);
    }

    public override bool AcceptsAlbum(List<LibraryTag> visited, LibraryAlbum album)
    {
      return album.Genres.Contains(_genre);
    }

    public override bool AcceptsPerformer(List<LibraryTag> visited, LibraryPerformer performer)
    {
      return performer.Genres.Contains(_genre);
    }

    /// <summary>
    /// Same test as AcceptsPerformer, because composers are performers with their own genre sets.
    /// </summary>
    public override bool AcceptsComposer(List<LibraryTag> visited, LibraryPerformer performer)
    {
      return performer.Genres.Contains(_genre);
    }

    public override string ToString()
    {
      return $"LibraryTagGenreItem[{_genre}]";
    }

    private string _genreid;
    private LibraryGenre _genre;
    /// <summary>
    /// Weak cache for the realized item created by Realize.
    /// </summary>
    private WeakReference _browsergenre;
  }

  /// <summary>
  /// API-facing view of a genre tag item. Type, ordinal, owner, timestamp, availability and
  /// filtering come from the underlying item, only Genre returns an entity, and the other entity
  /// properties return null.
  /// </summary>
  public class RealizedLibraryTagGenreItem : RealizedLibraryTagItem, Broker.Api.TagItem
  {
    public LibraryGenre LibraryGenre { get { return _librarygenre; } }

    /// <summary>
    /// Holds the item for delegation, the browser genre returned by Genre, and the library genre
    /// and profile it was realized with.
    /// </summary>
    internal RealizedLibraryTagGenreItem(LibraryTagGenreItem item, LibraryGenre librarygenre, Api.BrowserGenre genre, Api.Profile profile)
    {
      _item = item;
      _genre = genre;
      _profile = profile;
      _librarygenre = librarygenre;
    }

    public bool MatchesTextFilter(System.Text.RegularExpressions.Regex keytextfilter, SortEnv env)
    {
      return _item.MatchesTextFilter(keytextfilter, env);
    }

    public bool IsAvailable
    {
      get { return _item.IsAvailable; }
    }

    public MusicDb.TagItemType Type
    {
      get { return _item.Type; }
    }

    public long Ordinal
    {
      get { return _item.Ordinal; }
    }

    public LibraryTag Owner
    {
      get { return _item.Owner; }
    }

    public DateTime AddedTimestamp
    {
      get { return _item.AddedTimestamp; }
    }

    public Api.AlbumLite Album
    {
      get { return null; }
    }

    public Api.TrackLite Track
    {
      get { return null; }
    }

    public Api.PerformerLite Performer
    {
      get { return null; }
    }

    public Api.PerformerLite Composer
    {
      get { return null; }
    }

    public Api.WorkLite Work
    {
      get { return null; }
    }

    public Api.Playlist Playlist
    {
      get { return null; }
    }

    public Api.BrowserGenre Genre
    {
      get { return _genre; }
    }

    public Api.Tag Tag
    {
      get { return null; }
    }

    private readonly LibraryTagGenreItem _item;
    private readonly Api.BrowserGenre _genre;
    /// <summary>
    /// Profile captured when the item was realized; it stays fixed while Realize keeps returning
    /// this cached instance.
    /// </summary>
    internal readonly Api.Profile _profile;
    private readonly LibraryGenre _librarygenre;
  }
}
