/*
 * Forwards actions to a UI-thread posting callback and buffers any actions posted before that
 * callback is installed. Install replays the buffered actions in order through the callback, and
 * later Post calls go straight to it; a second Install throws InvalidOperationException.
 */
namespace Zalsabex;
using System;
using System.Collections.Generic;

public static class MainThreadPoster
{
    private static object _lock = new();
    private static Queue<Action> _postqueue = new();

    private static Action<Action> _uiposter;

    public static void Install(Action<Action> uipost_cb)
    {
        ArgumentNullException.ThrowIfNull(uipost_cb, nameof(uipost_cb));

        lock (_lock)
        {
            if (_uiposter != null)
            {
                throw new InvalidOperationException();
            }
            while (_postqueue.Count > 0)
            {
                // Replayed under _lock, so a concurrent Post waits and cannot run ahead of older
                // buffered actions.
                uipost_cb(_postqueue.Dequeue());
            }
            _uiposter = uipost_cb;
        }
    }

    public static void Post(Action cb)
    {
        lock (_lock)
        {
            if (_uiposter != null)
            {
                // The callback runs while _lock is held.
                _uiposter(cb);
                return;
            }
            _postqueue.Enqueue(cb);
        }
    }
}
