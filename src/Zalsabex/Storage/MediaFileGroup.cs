/*
 * Holds media files and modification records in list types, and loads a file group lazily from a
 * factory. LazyMediaFileGroup either wraps a ready group or runs the factory on first request. The
 * callback Get runs the factory on a work item and posts the result to each waiting caller's
 * thread, while the blocking Get runs it inline under the lock. A factory that throws yields an
 * empty group.
 */
using System;
using System.Collections.Generic;
using Base;
using Eldelin;

namespace Zalsabex.Storage;

public class MediaFileGroup : List<MediaFile>
{
    public MediaFileGroup() : base()
    {
        // empty
    }

    public MediaFileGroup(IEnumerable<MediaFile> files) : base(files)
    {
        // empty
    }
}

public class MediaFileModificationGroup : List<MediaFileModification>
{
    public MediaFileModificationGroup() : base()
    {
        // empty
    }

    public MediaFileModificationGroup(IEnumerable<MediaFileModification> files)
        : base(files)
    {
        // empty
    }
}

public class LazyMediaFileGroup
{
    private readonly object _lock = new object();
        
    private Returns<MediaFileGroup> _cb_group;
    private MediaFileGroup _group;

    private List<Pair<Callback<MediaFileGroup>, CallingThread>> _cbs;

    /// <summary>
    /// Set once at construction; in the lazy case it is the caller's count and is not updated when
    /// the group loads.
    /// </summary>
    public int FileCount { get; private set; }

    public LazyMediaFileGroup(MediaFileGroup group)
    {
        _group = group;
        FileCount = _group.Count;
    }

    public LazyMediaFileGroup(Returns<MediaFileGroup> cb_group, int filecount)
    {
        _cb_group = cb_group;
        FileCount = filecount;
    }

    public void Get(Callback<MediaFileGroup> cb_group)
    {
        lock (_lock)
        {
            // A load is already running, so the caller just joins the wait list and is answered
            // when the load finishes.
            if (_cbs != null)
            {
                _cbs.Add(new(cb_group, CallingThread.Current));
                return;
            }
            if (_cb_group != null && _group == null)
            {
                _cbs = new();
                _cbs.Add(new(cb_group, CallingThread.Current));

                ThreadUtil.QueueUserWorkItem(_ =>
                {
                    try { _group = _cb_group(); }
#pragma warning disable CA1031 // Do not catch general exception types
                    catch (ObjectDisposedException)
                    {
                        _group = new MediaFileGroup();
                    }
                    catch (Exception e)
                    {
                        Debug.WriteWarning($"[storage] while getting mediafilegroup: {e.Message}{e.StackTrace}");
                        _group = new MediaFileGroup();
                    }

                    List<Pair<Callback<MediaFileGroup>, CallingThread>> cbs;
                    lock (_lock)
                    {
                        // Setting the list to null under the lock ends the pending state, so later
                        // calls take the direct path with the loaded group.
                        cbs = _cbs;
                        _cbs = null;
                    }

                    foreach (var pair in cbs)
                    {
                        pair.Second.Post(() => pair.First(_group));
                    }
                });
                return;
            }
        }
        // Reached when the group is already loaded or there is no factory; the callback runs at
        // once on the calling thread, outside the lock.
        cb_group(_group);
    }

    public MediaFileGroup Get()
    {
        lock (_lock)
        {
            if (_group == null)
            {
                try { _group = _cb_group(); }
#pragma warning disable CA1031 // Do not catch general exception types
                catch (ObjectDisposedException)
                {
                    _group = new MediaFileGroup();
                }
                catch (Exception e)
                {
                    Debug.WriteWarning($"[storage] while getting mediafilegroup: {e.Message}{e.StackTrace}");
                    _group = new MediaFileGroup();
                }
            }
            return _group;
        }
    }
}
