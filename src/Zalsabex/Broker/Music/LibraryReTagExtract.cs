/*
 * Keeps a two-lane queue of library tracks whose file tags must be read again, and feeds them one
 * album batch at a time to their storage backends; the media files that come back go to the
 * library's storage manager. The immediate lane is served whenever the queue is spun. When
 * scheduling is enabled, the background lane runs only inside the background work window. The
 * scheduler tracker drives spins and reports when that window closes. Mutations set a dirty flag,
 * and EndMutation then refreshes progress and spins, while each finished batch posts the next spin
 * back to the thread captured at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Analytics;
using Zalsabex.Storage;

namespace Zalsabex.Broker.Music
{
  // Re-extracts file tags for queued library tracks, either immediately or inside the background work window.
  public class LibraryReTagExtract : IDisposable
  {
    readonly State State;
    readonly Library Library;
    /// <summary>
    /// Thread captured at construction; the startup timer and each spin that follows a batch run
    /// through it.
    /// </summary>
    readonly CallingThread cx;

    bool isdisposed;
    /// <summary>
    /// _SpinQueue does nothing while the clock is before this; it starts ten seconds ahead and the
    /// startup timer pulls it back to the moment it fires.
    /// </summary>
    DateTime starttime;
    readonly TwoLaneQueue<LibraryTrack> queues = new();
    /// <summary>
    /// Set by every queue change and by every dropped empty head; EndMutation does nothing unless
    /// it is set.
    /// </summary>
    bool dirty;

    /// <summary>
    /// True while a batch runs, which keeps at most one batch out at a time; cleared in
    /// _OnBatchDone.
    /// </summary>
    bool _inprogress;

    ScheduledWorkTracker? _scheduler;
    /// <summary>
    /// Marks made before tracks are added; each mark is used up by the next AddTrack of that same
    /// track.
    /// </summary>
    HashSet<LibraryTrack> _immediateSet = new();

    public LibraryReTagExtract( State state, Library library )
    {
      cx = CallingThread.Current;

      State   = state;
      Library = library;
      _scheduler = new ScheduledWorkTracker(
        cx,
        State.BackgroundWork,
        "retagextract",
        () => State.BackgroundWork.BackgroundWorkSchedulingEnabled,
        () => queues.Count,
        _SpinQueue,
        null,
        _OnWindowClosed);

      // hold off on actual work until we have been around for some time
      starttime = DateTime.Now + TimeSpan.FromSeconds(10);
      // Startup: opens the time gate, marks progress initialized and runs a first spin over
      // whatever was queued meanwhile.
      cx.AddOneShotTimer(1000, () =>
        {
          starttime = DateTime.Now;
          State.BackgroundWork.ReTagExtract.Initialized();
          dirty = true;
          _SpinQueue();
        });
    }

    public void Dispose()
    {
      if( isdisposed )
        return;
      _scheduler?.Dispose();
      isdisposed = true;
    }

    private void _OnWindowClosed()
    {
      // Only a window that closes with tracks still queued is reported; an analytics failure is
      // logged and does not reach the scheduler.
      var remaining = queues.Count;
      if( remaining > 0 )
      {
        try
        {
          EventManager.Instance.Report(new[] { new Event
          {
            Type = "core.background_work.file_tag_extract.completed",
            Properties = {
              ["mode"]                    = "scheduled",
              ["outcome"]                 = "window_closed",
              ["track_count_remaining"]   = remaining,
            }
          } });
        }
        catch( Exception e )
        {
          Base.Log.WriteWarning( $"[retagextract] failed to report window closed analytics: {e}" );
        }
      }
    }

    public static bool SupportsFormat( LibraryTrack track )
    {
      return true;
    }

    public void MarkTracksImmediateForReTagExtract( IEnumerable<LibraryTrack> tracks )
    {
      foreach( var t in tracks )
        _immediateSet.Add( t );
    }

    public void AddTrack( LibraryMutationEnv env, LibraryTrack track )
    {
      if( isdisposed )
        return;
      // HashSet.Remove is true only for a marked track, so one call both picks the immediate lane
      // and clears the mark.
      queues.Add( track, _immediateSet.Remove( track ) );
      dirty = true;
    }

    public void SetTrackQueued( LibraryMutationEnv env, LibraryTrack track, bool queued )
    {
      if( queued )
        AddTrack( env, track );
      else
        RemoveTrack( env, track );
    }

    public bool IsQueued( LibraryTrack track )
    {
      return queues.Contains( track );
    }

    public void RemoveTrack( LibraryMutationEnv env, LibraryTrack track )
    {
      if( isdisposed )
        return;
      queues.Remove( track );
      dirty = true;
    }

    void _UpdateProgress()
    {
      queues.Settle();
      State.BackgroundWork.ReTagExtract.Update( queues.Total, queues.Completed );
    }

    public void EndMutation()
    {
      if( isdisposed )
        return;
      if( dirty )
      {
        // Cleared before spinning, because dropping empty heads during the spin can set it again
        // for the next EndMutation.
        dirty = false;
        _UpdateProgress();
        _SpinQueue();
      }
    }

    // No gate holds extraction back at present.
    bool _CanProceed => true;

    void _SpinQueue()
    {
      if( isdisposed )
        return;
      if( !_CanProceed )
      {
        if( State.BackgroundWork.ReTagExtract.TotalItems != 0 )
          State.BackgroundWork.ReTagExtract.Update( 0, 0 );
        return;
      }

      if( DateTime.Now < starttime )
        return;

      if( _inprogress )
        return;

      // The immediate lane comes first and ignores the time window; if every head is dropped,
      // progress is refreshed and control falls through to the background lane.
      if( queues.ImmediateCount > 0 )
      {
        // drain head-first, dropping heads that have no work left
        if( queues.ToLiveHead( true,
              x => x.Album.Tracks.Where(t => t.NeedsReTagExtract && t.HasReferences).ToList(),
              _ => dirty = true,
              out var tracks ) == null )
        {
          _UpdateProgress();
        }
        else
        {
          var b = queues.Take(tracks);
          Base.Log.WriteInfo( $"[retagextract] processing {tracks.Count} user-initiated tracks immediately" );
          _inprogress = true;
          State.BackgroundWork.ReTagExtractActivity?.Stamp("ReTagExtractStatus immediate dispatch");
          queues.Run(b, done => _ReTagExtract(tracks, done), _OnBatchDone);
          return;
        }
      }

      // With scheduling disabled, the background lane runs at any time.
      if( State.BackgroundWork.BackgroundWorkSchedulingEnabled
       && !State.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow )
      {
        Base.Log.WriteTrace( "[retagextract] outside window, waiting" );
        return;
      }

      // Reached with nothing in progress and nothing left in the background lane, so each such
      // spin reports completion.
      if( queues.BackgroundCount == 0 )
      {
        // Background lane drained. Close out the scheduled cycle.
        try
        {
          var mode = State.BackgroundWork.BackgroundWorkSchedulingEnabled ? "scheduled" : "immediate";
          EventManager.Instance.Report(new[] { new Event
          {
            Type = "core.background_work.file_tag_extract.completed",
            Properties = {
              ["mode"]                    = mode,
              ["outcome"]                 = "complete",
              ["track_count_remaining"]   = 0,
            }
          } });
        }
        catch( Exception e )
        {
          Base.Log.WriteWarning( $"[retagextract] failed to report completion analytics: {e}" );
        }
        return;
      }

      {
        // drain head-first, dropping heads that have no work left
        {
          // A batch is the head's album tracks that still need extraction and have references; a
          // head whose album yields none is dropped.
          if( queues.ToLiveHead( false,
                x => x.Album.Tracks.Where(t => t.NeedsReTagExtract && t.HasReferences).ToList(),
                _ => dirty = true,
                out var wtracks ) == null )
          {
            _UpdateProgress();
            return;
          }

          var b = queues.Take(wtracks);
          try
          {
            var mode = State.BackgroundWork.BackgroundWorkSchedulingEnabled ? "scheduled" : "immediate";
            // The started event counts the batch's own tracks on top of the background count.
            EventManager.Instance.Report(new[] { new Event
            {
              Type = "core.background_work.file_tag_extract.started",
              Properties = {
                ["mode"]                  = mode,
                ["track_count_in_queue"]  = queues.BackgroundCount + wtracks.Count,
              }
            } });
          }
          catch( Exception e )
          {
            Base.Log.WriteWarning( $"[retagextract] failed to report started analytics: {e}" );
          }
          _inprogress = true;
          State.BackgroundWork.ReTagExtractActivity?.Stamp("ReTagExtractStatus dispatch");
          queues.Run(b, done => _ReTagExtract(wtracks, done), _OnBatchDone);
        }
      }
    }

    void _OnBatchDone()
    {
      if( isdisposed )
      {
        return;
      }
      // The spin is posted rather than called, so it runs after _inprogress is cleared and
      // progress refreshed below.
      cx.Post(_SpinQueue);
      _inprogress = false;
      _UpdateProgress();
    }

    void _GetMediaFiles( IStorageBackend backend, IEnumerable<LibraryTrack> tracks, Action<IList<MediaFile>> cb_done )
    {
      foreach( var x in tracks )
      {
        Base.Log.WriteTrace( "[music/retagextract] extracting tags for " + x + " " + TinySooid.Get( x.FileKey ) );
      }

      // Tracks are keyed by the short id of their file key; ToDictionary throws on two tracks with
      // one key, and _ReTagExtract's catch then completes the batch early.
      var fk_track = tracks.ToDictionary(x => TinySooid.Get( x.FileKey ), x => x);
      backend.GetMediaFiles( fk_track.Keys, (IList<MediaFile> files) =>
        {
          try
          {
            // Any key left after removing the returned files names a track whose tags were not
            // extracted.
            foreach( var file in files )
              fk_track.Remove( file.Key );

            foreach( var x in fk_track.Values )
            {
              Base.Log.WriteWarning( "[music/retagextract] tag extraction failed for " + x );
            }
          }
          finally
          {
            // In finally, so the caller's countdown advances even if logging throws.
            cb_done( files );
          }
        });
    }
    void _ReTagExtract( List<LibraryTrack> librarytracks, Action cb_done )
    {
      // our consumers are expecting this callback exactly once
      bool posted = false;
      // Guards the completion callback so it fires once, whether it is reached by the countdown,
      // by the empty case or by the catch.
      var post_done = ()=>
        {
          if( posted )
            return;
          posted = true;
          cb_done();
        };

      try
      {
        // wait for all calls to complete
        int left = librarytracks.Count;
        // Each group subtracts its size; with five tracks on backends A (three) and B (two), B
        // done leaves 3 and A done leaves 0 and completes.
        var finish = (int count) =>
          {
            left -= count;
            if( left == 0 )
              post_done();
          };

        // zero calls — nothing else would ever complete
        if( left == 0 )
          post_done();

        var groups = librarytracks.ToLookup(x => x.StorageBackendId);
        foreach( var group in groups )
        {
          var grouptracks = group.ToList();
          var backend     = State.Storage.GetStorageBackendById( group.Key );
          if( backend == null )
          {
            // A backend that cannot be found counts its whole group as finished, so the countdown
            // can still reach zero.
            finish( grouptracks.Count );
            continue;
          }

          _GetMediaFiles(backend, grouptracks, (IList<MediaFile> files) =>
            {
              try
              {
                // After dispose the files are ignored, but the finally still counts the group
                // down.
                if( isdisposed )
                  return;

                if( files.Count > 0 )
                  Library.StorageManager.UpdateMediaFiles( backend, files, false, false );
              }
              catch( Exception e )
              {
                Base.Log.WriteException( "in retagextract getmediafiles callback", e );
              }
              finally
              {
                finish( grouptracks.Count );
              }
            });
        }
      }
      catch( Exception e )
      {
        Base.Log.WriteException( "in retagextract", e );

        // Completes on failure; the guard stops any later group callback from completing a second
        // time.
        post_done();
      }
    }
  }
}
