/*
 * Queues and runs exports of library tracks to a directory, and records what each export directory
 * already holds. Export turns tracks, discs, albums, works, performers, composers or playlists
 * into an ExportGroup of ExportTrack items fetched from the broker's library. It adds that group
 * to the active list and starts one spin loop, which runs groups until they succeed, fail or pause
 * and then moves them to the completed or failed list. ExportDirectoryContents keeps an in-memory
 * map from track and format to tag hash and path, loaded from a contents file plus a journal file,
 * and deletes files left behind when a track's path changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Base;
using Base.IO;
using QuameRio;
using LongPath = Base.IO.LongPath;
using Extensions = Base.Extensions;
using Directory = System.IO.Directory;

using Zalsabex.Broker.Api;
using Zalsabex.Media;
using Zalsabex.FileSystem;
using Zalsabex.Storage;
using Status = Base.Status;
using FileFormat = Zalsabex.Broker.Api.FileFormat;

namespace Zalsabex.Client.Models
{
  public class Export
  {
    /// <summary>
    /// Source of the current broker; its broker id is stamped on each new group and compared
    /// against in the spin loop.
    /// </summary>
    private RootBase _root;

    /// <summary>
    /// A group lives in at most one of these lists; _Spin moves finished groups from active to
    /// completed or failed.
    /// </summary>
    public ListDataSource<ExportGroup> GroupsActive { get; private set; }
    public ListDataSource<ExportGroup> GroupsCompleted { get; private set; }
    public ListDataSource<ExportGroup> GroupsFailed { get; private set; }

    /// <summary>
    /// Subscribing here lets groups be told when the broker appears or goes away; the handler never
    /// unsubscribes.
    /// </summary>
    public Export(RootBase r)
    {
      _root = r;

      _root.BrokerChanged += ev_broker_changed;

      GroupsActive = new ListDataSource<ExportGroup>();
      GroupsCompleted = new ListDataSource<ExportGroup>();
      GroupsFailed = new ListDataSource<ExportGroup>();
    }

    /// <summary>
    /// Every Export* entry point builds a group bound to the current broker and resolves ids
    /// asynchronously, so the group becomes visible only once the library lookup succeeds.
    /// </summary>
    public void ExportTracks(IEnumerable<TrackBase> tracks, FileSystemEntry directory, bool cleanup)
    {
      var group = new ExportGroup(directory, cleanup, _root.Broker.BrokerId);
      _AddGroupWithMediaIds(group, tracks.Select(x => x.TrackId));
    }

    public void ExportMedia(IList<long> ids, FileSystemEntry directory, bool cleanup)
    {
      var group = new ExportGroup(directory, cleanup, _root.Broker.BrokerId);
      _AddGroupWithMediaIds(group, ids);
    }

    public void ExportWork(Work work, FileSystemEntry directory, bool cleanup)
    {
      var group = new ExportGroup(directory, cleanup, _root.Broker.BrokerId);
      _AddGroupWithMediaIds(group, new[] { work.WorkId });
    }

    /// <summary>
    /// Only tracks whose MediaNumber equals disc are exported, and tracks flagged as duplicates are
    /// skipped.
    /// </summary>
    public void ExportDisc(int disc, Album album, FileSystemEntry directory, bool cleanup)
    {
      var group = new ExportGroup(directory, cleanup, _root.Broker.BrokerId);

      _AddGroupWithMediaIds(
        group, 
        album.Tracks.Where(x => x.MediaNumber == disc && !x.IsDuplicate)
                    .Select(x => x.TrackId)
      );
    }

    public void ExportAlbum(AlbumBase album, FileSystemEntry directory, bool cleanup)
    {
      var group = new ExportGroup(directory, cleanup, _root.Broker.BrokerId);
      _AddGroupWithMediaIds(group, new[] { album.AlbumId });
    }

    public void ExportPerformer(PerformerBase performer, FileSystemEntry directory, bool cleanup)
    {
      var group = new ExportGroup(directory, cleanup, _root.Broker.BrokerId);
      _AddGroupWithMediaIds(group, new[] { performer.PerformerId });
    }

    public void ExportComposers(IList<PerformerBase> composers, FileSystemEntry directory, bool cleanup)
    {
      // On a failed lookup nothing is queued and no error is reported back to the caller.
      RootBase.Instance.Broker.Library.GetTrackExportInfoForComposers(composers, res =>
      {
        if (res.IsSuccess)
        {
          var group = new ExportGroup(directory, cleanup, _root.Broker.BrokerId);
          group.AddItems(res.Value.Select(ti => new ExportTrack(group, _root.Broker.BrokerId, ti)));

          _QueueGroup(group);
        }
      });
    }

    /// <summary>
    /// Each playlist is looked up independently; all tracks go into one group, plus one
    /// ExportPlaylist per playlist that produced a track list.
    /// </summary>
    public void ExportPlaylists(IList<Playlist> playlists, FileSystemEntry directory, bool cleanup)
    {
      var group = new ExportGroup(directory, cleanup, _root.Broker.BrokerId);
      var listtracks = new List<ExportTrack>();
      var listplaylists = new List<ExportPlaylist>();

      // Pending-callback counter: it starts at 1 as a guard and gains 1 per playlist, and the
      // final complete() below releases the guard. With two playlists, i reaches 3, and the group
      // is queued only after three calls bring it to 0.
      int i = 1;
      Action complete = () =>
      {
        if (--i == 0)
        {
          // If no playlist yielded any track, the group is dropped and never queued.
          if (listtracks.Count > 0)
          {
            group.AddItems(listtracks);

            //
            // If we had playlist virtual items queries fail them all, we can
            // end up with some playlists with no tracks. If we're trying to
            // export multiple playlists at once, including those that
            // succeeded, we need to make sure we don't add empty playlists.
            //
            group.AddItems(listplaylists.Where(x => x.Tracks.Count > 0));
            _QueueGroup(group);
          }
        }
      };

      foreach (var pl in playlists)
      {
        // Local copy so each asynchronous callback captures its own playlist.
        var p = pl;

        // Must be incremented before the lookup starts, or a synchronous callback could drive the
        // counter to zero early.
        i++;

        // Newer playlists use a selectable query; every branch below ends in exactly one
        // complete() call and disposes the query it opened.
        if (p.SupportsVirtualItemsQueryV2)
        {
          p.VirtualItemsQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, new PlaylistItemQueryCriteria(), new VirtualQueryParameters(), resplquery =>
          {
            if (resplquery.IsSuccess)
            {
              resplquery.Value.SelectAll(res =>
              {
                if (res.IsSuccess)
                {
                  resplquery.Value.GetSelected(async resplitems =>
                  {
                    ExportUtils.Log.WriteDebug("[export] ExportPlaylists after lookup");
                    if (resplitems.IsFailure)
                    {
                      resplquery.Value.Dispose();
                      complete();
                      return;
                    }
                    // Track ids are sent in chunks of at most 1000, so 2500 tracks make three
                    // lookups of 1000, 1000 and 500.
                    foreach (var e in resplitems.Value.Select(x => x.Track.TrackId).ToArray().Partition(1000))
                    {
                      // Bridges the callback lookup into await, so chunks run one after another
                      // and complete() fires only after the last chunk.
                      var tcs = new TaskCompletionSource<bool>();

                      RootBase.Instance.Broker.Library.GetTrackExportInfo(e, async (resmediaitems) =>
                      {
                        if (resmediaitems.IsSuccess)
                        {
                          var listpltracks = resmediaitems.Value.Select(ti => new ExportTrack(group, group.BrokerId, ti)).ToList();

                          listtracks.AddAll(listpltracks);

                          listplaylists.Add(new ExportPlaylist(group, p.Name, p.PlaylistId, listpltracks));
                        }

                        // Set even on failure, otherwise the await would never finish and the
                        // playlist would never count as complete.
                        tcs.SetResult(true);
                      });

                      await tcs.Task;
                    }

                    resplquery.Value.Dispose();

                    complete();
                  });
                }
                else
                {
                  resplquery.Value.Dispose();
                  complete();
                }
              });
            }
            else
              complete();
          });
        }
        else
        {
          p.GetItems(resplitems =>
          {
            if (resplitems.IsSuccess)
            {
              // ToArray copies the ids before the Dispose below releases the item list.
              RootBase.Instance.Broker.Library.GetTrackExportInfo(resplitems.Value.Select(x => x.Track.TrackId).ToArray(), resmediaitems =>
              {
                if (resmediaitems.IsSuccess)
                {
                  var listpltracks = resmediaitems.Value.Select(ti => new ExportTrack(group, group.BrokerId, ti)).ToList();

                  listtracks.AddAll(listpltracks);

                  listplaylists.Add(new ExportPlaylist(group, p.Name, p.PlaylistId, listpltracks));
                }

                complete();
              });
              resplitems.Value.Dispose();
            }
            else
              complete();
          });
        }
      }

      // Releases the initial guard count; with an empty playlist list this queues nothing because
      // listtracks is empty.
      complete();
    }

    public void ExportTrack(TrackBase track, FileSystemEntry directory, bool cleanup)
    {
      var group = new ExportGroup(directory, cleanup, _root.Broker.BrokerId);
      _AddGroupWithMediaIds(group, new[] { track.TrackId });
    }

    /// <summary>
    /// Shared path for id-based exports: one library lookup, then the group is filled and queued
    /// only on success.
    /// </summary>
    private void _AddGroupWithMediaIds(ExportGroup group, IEnumerable<long> mediaids)
    {
      RootBase.Instance.Broker.Library.GetTrackExportInfo(mediaids.ToArray(), resmediaitems =>
      {
        if (resmediaitems.IsSuccess)
        {
          group.AddItems(resmediaitems.Value.Select(x => new ExportTrack(group, group.BrokerId, x)));

          _QueueGroup(group);
        }
      });
    }

    /// <summary>
    /// Raises Changed and starts the spin loop; if a loop is already running, _Spin returns at once
    /// and the running loop picks the group up on its next pass.
    /// </summary>
    private void _QueueGroup(ExportGroup group)
    {
      GroupsActive.Add(group);
      OnChanged();

      _Spin().Forget();
    }

    /// <summary>
    /// A non-null new broker re-binds groups in all three lists and restarts processing; a null
    /// broker only notifies the active groups.
    /// </summary>
    private void ev_broker_changed(Zalsabex.Broker.Api.Broker oldbroker, Zalsabex.Broker.Api.Broker newbroker)
    {
      if (newbroker != null)
      {
        foreach (var g in GroupsActive)
        {
          g.HandleBrokerAdded(newbroker.BrokerId);
        }

        foreach (var g in GroupsCompleted)
        {
          g.HandleBrokerAdded(newbroker.BrokerId);
        }

        foreach (var g in GroupsFailed)
        {
          g.HandleBrokerAdded(newbroker.BrokerId);
        }

        _Spin().Forget();
      }
      else
      {
        foreach (var g in GroupsActive)
        {
          g.HandleBrokerRemoved();
        }
      }
    }

    public event Action<Export> Changed;

    /// <summary>
    /// Copies the delegate first so a handler removed concurrently cannot cause a null call.
    /// </summary>
    private void OnChanged()
    {
      var changed = Changed;
      if (changed != null)
      {
        changed(this);
      }
    }

    /// <summary>
    /// Guards against concurrent loops; it stays true across awaits, so IsActive reports a running
    /// loop.
    /// </summary>
    bool _spinning = false;
    async Task _Spin()
    {
      if (_spinning) return;
      _spinning = true;

      OnChanged();

      // Passes repeat until a pass runs no group, meaning every remaining group is paused, belongs
      // to another broker or has no broker to run on.
      bool executed = true;
      while (executed)
      {
        executed = false;

        int i = 0;
        // Works on a snapshot so groups added during awaits wait for the next pass and the list is
        // not altered while being walked.
        var exportgroups = GroupsActive.ToList();
        while (i < exportgroups.Count)
        {
          var g = exportgroups[i];

          // Skipped groups do not set executed, so a pass made only of skips ends the loop.
          if (_root.Broker == null || g.Status == "Paused" || g.BrokerId != _root.Broker.BrokerId)
          {
            i++;
            continue;
          }

          try
          {
            executed = true;
            // Cancellation is swallowed; the group's own status then decides where it goes.
            await g.Spin();
          }
          catch (OperationCanceledException)
          {
          }
          catch (Exception e)
          {
            Log.WriteException("[export] while processing group, we had an unexpected exception", e);
            // Any other exception marks the group with an unexpected error, which sends it to the
            // failed list below.
            g.Status = Status.UnexpectedError;
          }

          if (g.Status == "Paused")
          {
            i++;
          }
          else if (g.Status == Status.Success)
          {
            // Removing at i instead of advancing keeps i pointing at the next group in the
            // snapshot.
            exportgroups.RemoveAt(i);
            GroupsActive.Remove(g);
            GroupsCompleted.Add(g);

            OnChanged();
          }
          else if (g.Status == Status.Pending || g.Status == "InProgress")
          {
            i++; // let the loop go around again
          }
          else
          {
            // Any status other than paused, success, pending or in progress counts as failure.
            exportgroups.RemoveAt(i);
            GroupsActive.Remove(g);
            GroupsFailed.Add(g);

            OnChanged();
          }
        }
      }

      // Cleared only after the last pass; a _Spin call made while this loop runs returns
      // immediately.
      _spinning = false;

      OnChanged();
    }

    public bool IsActive
    {
      get { return _spinning; }
    }

    /// <summary>
    /// Pauses only; groups stay in the active list and keep their place.
    /// </summary>
    public void PauseAll()
    {
      foreach (var g in GroupsActive)
      {
        g.Pause();
      }
    }

    public void RemoveAllCompleted()
    {
      GroupsCompleted.Clear();
    }

    public void RemoveAllFailed()
    {
      GroupsFailed.Clear();
    }

    public void RemoveAll()
    {
      GroupsCompleted.Clear();
      GroupsFailed.Clear();

      // Active groups are paused before the list is cleared.
      PauseAll();
      GroupsActive.Clear();

      OnChanged();
    }

    public void Remove(ExportGroup group)
    {
      // Removes the group from whichever list holds it; only a group found in the active list is
      // paused first. A group found in none of the lists is left alone.
      if (!(GroupsCompleted.Remove(group) || GroupsFailed.Remove(group) || !GroupsActive.Contains(group)))
      {
        group.Pause();
        GroupsActive.Remove(group);
      }

      OnChanged();
    }

    public void RetryAll()
    {
      // Failed groups rejoin the active list; only groups currently paused are reset to pending.
      GroupsActive.AddRange(GroupsFailed);
      GroupsFailed.Clear();

      foreach (var group in GroupsActive)
      {
        if (group.Status == "Paused") group.Status = Status.Pending;
      }

      _Spin().Forget();
    }

    /// <summary>
    /// A failed group is moved back to active; any active group, paused or not, is reset to pending
    /// and the loop restarted.
    /// </summary>
    public void Retry(ExportGroup group)
    {
      if (GroupsFailed.Contains(group))
      {
        GroupsActive.Add(group);
        GroupsFailed.Remove(group);
      }

      if (GroupsActive.Contains(group))
      {
        group.Status = Status.Pending;
        _Spin().Forget();
      }
    }
  }

  //
  // Methods for keeping track of the contents of a directory on disk. Based on a journal
  // and a summary file.
  //
  // When a new row is added, it gets written to the journal immediately. Both files
  // are read into memory when the object is initialized, so that we know what the current
  // state of the directory is. The journal is flushed to the summary file once it
  // grows past 100 kb.
  //
  // When a file changes path, we add the old path to a list of files we can
  // delete, and CleanUp deletes those files. We call CleanUp whenever
  // we add a new line to the journal.
  //

  public class ExportDirectoryContents
  {
    /// <summary>
    /// Written as the first line of both files; files with any other version are ignored when read.
    /// </summary>
    public const int DIRECTORY_CONTENTS_VERSION = 1;
    /// <summary>
    /// Keyed by track and format, so one track can have several exported files; the value holds the
    /// tag hash and the relative path last written.
    /// </summary>
    readonly Dictionary<Tuple<Sooid, FileFormat>, Tuple<SHA1Hash, string>> _tracksById = new Dictionary<Tuple<Sooid, FileFormat>, Tuple<SHA1Hash, string>>();
    /// <summary>
    /// Album id to the directory its tracks were exported into, filled from track directories
    /// during Init.
    /// </summary>
    readonly Dictionary<long, string> _albumpaths = new Dictionary<long, string>();
    /// <summary>
    /// Paths of files that were replaced by a file at a new path; CleanUp retries them until
    /// removal succeeds or the file is gone.
    /// </summary>
    readonly List<string> _deleteablepaths = new List<string>();
    /// <summary>
    /// In-memory copy of the journal file; each append rewrites the whole buffer to disk.
    /// </summary>
    MemoryStream _journal = new MemoryStream();

    public ExportDirectoryContents()
    {
    }

    /// <summary>
    /// Must run before AddToJournal, since it loads the map and sets up the journal buffer that
    /// appends go into.
    /// </summary>
    public async Task Init(IFileSystemService fs, IFileSystemDir rootdir, System.Threading.CancellationToken cancelToken)
    {
      // Track id to the directory of its most recent path, used to learn album directories.
      var addeddirsbyid = new Dictionary<Sooid, string>();

      //
      // Read in both files.
      //
      using (var ms = new MemoryStream())
      {
        // The contents file is read first so journal lines, which are newer, overwrite its
        // entries.
        if ((await fs.GetFile(rootdir, ".rooncontents", ms, cancelToken)).IsSuccess)
          _ReadJournal(ms, addeddirsbyid);
        else
          ExportUtils.Log.WriteTrace("[export] failed to open contents file, rootdir: {0}", rootdir.ToString());
      }

      // Open a pointer to our real journal. We'll flush and re-create it later.
      _journal.Dispose();
      _journal = new MemoryStream();
      
      // The journal is read into _journal itself, so new lines are appended after the existing
      // ones.
      if ((await fs.GetFile(rootdir, ".roonjournal", _journal, cancelToken)).IsFailure)
      {
        //
        // journal just doesn't exist
        //
        ExportUtils.Log.WriteTrace("[export] failed to open journal file, rootdir: {0}", rootdir.ToString());
        // A missing journal starts a fresh buffer holding only the version line, "1" plus a
        // newline.
        _journal.Write(Encoding.UTF8.GetBytes(DIRECTORY_CONTENTS_VERSION.ToString() + "\n"), 0, Encoding.UTF8.GetByteCount(DIRECTORY_CONTENTS_VERSION.ToString() + "\n"));
        // Returning here skips the album lookup, so album directories are learned only when a
        // journal file was read.
        return;
      }
      else
        _ReadJournal(_journal, addeddirsbyid);

      //
      // Get the albumids from trackids.
      //
      var tcs = new TaskCompletionSource<bool>();
      // Turns track directories into album directories; a failed lookup leaves the album map empty
      // but Init still completes.
      RootBase.Instance.Broker.Library.GetAlbumIdsForTrackIds(addeddirsbyid.Keys, (res) =>
      {
        if (res.IsSuccess)
        {
          foreach (var resitem in res.Value)
          {
            var trackid = resitem.Item1;
            var albumid = resitem.Item2;
            string dir;
            if (addeddirsbyid.TryGetValue(trackid, out dir))
              AddAlbum(albumid, dir);
          }

          tcs.SetResult(true);
        }
        else
        {
          tcs.SetResult(false);
        }
      });

      await tcs.Task;
      ExportUtils.Log.WriteDebug("[export] directory contents init successful, get albums result: {0}", tcs.Task.Result);
    }

    /// <summary>
    /// Expects a version line, then one line per file: encoded track id, format, base64 tag hash
    /// and path, separated by '|'.
    /// </summary>
    private void _ReadJournal(MemoryStream ms, Dictionary<Sooid, string> addeddirsbyid)
    {
      ms.Position = 0;
      StreamReader sr = new StreamReader(ms, Encoding.UTF8);

      int version;
      if (int.TryParse(sr.ReadLine(), out version))
      {
        if (version != DIRECTORY_CONTENTS_VERSION)
        {
          ExportUtils.Log.WriteTrace("[export] journal file version mismatch, file version: {0}, expected version: {1}", version, DIRECTORY_CONTENTS_VERSION);
          return;
        }
      }
      else
      {
        ExportUtils.Log.WriteTrace("[export] journal file could not parse version");
        return;
      }

      string line;
      while ((line = sr.ReadLine()) != null)
      {
        // A path containing '|' would split into extra fields; only the first four are used.
        string[] split = line.Split('|');
        var id = Sooid.Decode(split[0]);
        // Enum.Parse accepts the numeric form that _BuildJournalLine writes.
        var format = (FileFormat)Enum.Parse(typeof(FileFormat), split[1]);
        string tagshash = split[2];
        var taghash = new SHA1Hash(Convert.FromBase64String(tagshash), 0);
        var path = split[3];

        AddedRow(id, format, taghash, path);
        // Later lines for the same track replace earlier directories.
        addeddirsbyid[id] = LongPath.GetDirectoryName(path);
      }

      ExportUtils.Log.WriteDebug("[export] journal file loaded, files found: {0}", _tracksById.Count);
    }

    /// <summary>
    /// Updates the map for one written file, queuing the old file for deletion when the same track
    /// and format moved. For example, a track first at A/1.flac and then at B/1.flac queues
    /// A/1.flac.
    /// </summary>
    private void AddedRow(Sooid trackid, FileFormat format, SHA1Hash tagshash, string path)
    {
      //
      // If we already had a file like that in our directory, maybe from the same or
      // a different album, and it changed paths, add the old path to the deleteable
      // files, so we can delete it later.
      //
      SHA1Hash otherhash;
      string otherpath;
      if (LookupTrack(trackid, format, out otherhash, out otherpath))
      {
        if (otherpath != path)
        {
          _deleteablepaths.Add(otherpath);
        }
      }

      var key = new Tuple<Sooid, FileFormat>(trackid, format);
      var val = new Tuple<SHA1Hash, string>(tagshash, path);
      _tracksById[key] = val;
    }

    /// <summary>
    /// The latest directory for an album wins.
    /// </summary>
    public void AddAlbum(long albumid, string dir)
    {
      _albumpaths[albumid] = dir;
    }

    /// <summary>
    /// Writes the journal line to disk before updating the map, so a failed write leaves the
    /// in-memory state unchanged.
    /// </summary>
    public async Task<Result> AddToJournal(IFileSystemService fs, IFileSystemDir rootdir, Sooid id, FileFormat format, SHA1Hash tagshash, string path, System.Threading.CancellationToken cancelToken)
    {
      StringBuilder sb = new StringBuilder();
      _BuildJournalLine(sb, id, format, tagshash, path);

      Result res = await _AddToJournal2(fs, rootdir, sb.ToString(), cancelToken);
      if (res.IsFailure)
      {
        return res;
      }

      AddedRow(id, format, tagshash, path);
      return new Result(Status.Success);
    }

    /// <summary>
    /// Writes format as its integer value and the hash as base64, matching what _ReadJournal
    /// parses.
    /// </summary>
    private void _BuildJournalLine(StringBuilder sb, Sooid id, FileFormat format, SHA1Hash tagshash, string path)
    {
      sb.Append(Sooid.Encode(id));
      sb.Append('|');
      sb.Append((int)format);
      sb.Append('|');
      sb.Append(Convert.ToBase64String(tagshash.ToByteArray()));
      sb.Append('|');
      sb.Append(path);
      sb.Append('\n');
    }

    private async Task<Result> _AddToJournal2(IFileSystemService fs, IFileSystemDir rootdir, string str, System.Threading.CancellationToken cancelToken)
    {
      byte[] newbytes = Encoding.UTF8.GetBytes(str);
      _journal.Write(newbytes, 0, newbytes.Length);

      Result res;
      // Wraps the bytes written so far without copying; Position marks the end of valid data in
      // the buffer.
      using (var tempstream = new MemoryStream(_journal.GetBuffer(), 0, (int)_journal.Position, false))
      {
        res = await fs.PutFile(tempstream, rootdir, ".roonjournal", true, cancelToken);
        if (res.IsFailure) return res;
      }

      // Cleanup runs on every successful append, so old paths are removed soon after a replacement
      // is recorded.
      await CleanUp(fs, rootdir, cancelToken);

      // Once the journal passes 102400 bytes its entries are merged into the contents file.
      if (_journal.Position > (1024 * 100))
      {
        res = await _FlushJournal(fs, rootdir, cancelToken);
        if (res.IsFailure) return res;
      }

      return new Result(Status.Success);
    }

    /// <summary>
    /// Rewrites the contents file from the full map; the journal is reset and its file deleted only
    /// if that write succeeds.
    /// </summary>
    private async Task<Result> _FlushJournal(IFileSystemService fs, IFileSystemDir rootdir, System.Threading.CancellationToken cancelToken)
    {
      using (MemoryStream stream = new MemoryStream())
      {
        using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
        {
          writer.WriteLine(DIRECTORY_CONTENTS_VERSION.ToString());
          foreach (var kv in _tracksById)
          {
            StringBuilder sb = new StringBuilder();
            _BuildJournalLine(sb, kv.Key.Item1, kv.Key.Item2, kv.Value.Item1, kv.Value.Item2);
            writer.Write(sb.ToString());
          }

          writer.Flush();

          stream.Position = 0;
          Result putres = await fs.PutFile(stream, rootdir, ".rooncontents", true, cancelToken);
          if (putres.IsSuccess)
          {
            _journal.Dispose();
            _journal = new MemoryStream();
            await fs.RmFile(rootdir, ".roonjournal", cancelToken);
          }

          return putres;
        }
      }
    }

    /// <summary>
    /// Iterates the original list while editing a copy, then swaps the copy in; failed removals
    /// stay for the next call.
    /// </summary>
    internal async Task CleanUp(IFileSystemService fs, IFileSystemDir rootdir, System.Threading.CancellationToken cancelToken)
    {
      List<string> newDeleteablePaths = new List<string>(_deleteablepaths);
      foreach (string path in _deleteablepaths)
      {
        //
        // Lot of garbage creation here, maybe not a good idea for doing this a lot
        // but we haven't seen noticeable performance issues so far.
        //
        string dir = LongPath.GetDirectoryName(path);
        string name = LongPath.GetFileName(path);

        IFileSystemDir parentdir = fs.GetDir(rootdir, dir);
        Result rmres = await fs.RmFile(parentdir, name, cancelToken);
        // NotFound counts as done, so a file that is already gone is not retried.
        if (rmres.IsSuccess || rmres.Status == Status.NotFound)
        {
          newDeleteablePaths.Remove(path);

          //
          // If we successfully removed a file and the directory is empty, try deleting the empty directory too
          //
          var lsres = await fs.LsDir(parentdir, cancelToken);
          // After a file is removed, an empty parent directory is removed too; if that fails, the
          // directory path is queued and retried later as an entry removed from its own parent.
          if (lsres.IsSuccess && lsres.Value.Count == 0)
          {
            var rmdirres = await fs.RmDir(parentdir, "", cancelToken);
            if (rmdirres.IsFailure && rmdirres.Status != Status.NotFound)
              newDeleteablePaths.Add(dir);
          }
        }
        else
          Log.WriteWarning("[export] unable to delete file {0} : {1}", name, rmres);
      }

      _deleteablepaths.Clear();
      _deleteablepaths.AddRange(newDeleteablePaths);
    }

    /// <summary>
    /// Returns false with a default hash and null path when this track and format have no recorded
    /// file.
    /// </summary>
    public bool LookupTrack(Sooid trackid, FileFormat format, out SHA1Hash taghash, out string path)
    {
      Tuple<SHA1Hash, string> tagshash_path;
      if (_tracksById.TryGetValue(Tuple.Create(trackid, format), out tagshash_path))
      {
        taghash = tagshash_path.Item1;
        path = tagshash_path.Item2;
        return true;
      }

      taghash = default(SHA1Hash);
      path = null;
      return false;
    }

    /// <summary>
    /// Returns false when no directory is known for the album, for example when Init's album lookup
    /// failed.
    /// </summary>
    public bool LookupAlbumDirectory(long albumid, out string dir)
    {
      return _albumpaths.TryGetValue(albumid, out dir);
    }
  }
}
