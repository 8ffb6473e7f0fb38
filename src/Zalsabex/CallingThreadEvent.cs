/*
 * Keeps an event-style list of handlers, and each handler remembers the SynchronizationContext of
 * the thread that added it. Invoke posts each handler back to that context, or to ThreadUtil's
 * queue when there was none. The handler array is never changed in place: Add and Remove build a
 * new array and swap it in with a compare-exchange retry loop, so Invoke iterates a snapshot
 * without locking. Because this is a struct, a copy carries its own Handlers field, and later Adds
 * to one copy do not show in another.
 */
namespace Zalsabex
{
    public struct CallingThreadEvent<HANDLER>
    {
        public void Invoke(Action<HANDLER> cb_invokeone)
        {
            // Reads one snapshot. Invoke returns once every handler has been posted, not when the
            // handlers have run.
            var handlers = Handlers;
            if (handlers != null)
            {
                foreach (var handler in handlers)
                {
                    handler.Invoke(cb_invokeone);
                }
            }
        }

        internal struct CallingThreadHandler
        {
            private readonly HANDLER _h;
            private readonly SynchronizationContext _cx;

            public CallingThreadHandler(SynchronizationContext cx, HANDLER h)
            {
                _h = h;
                _cx = cx;
            }

            internal void Invoke(Action<HANDLER> cb_invokeone)
            {
                // The handler is copied to a local because a lambda in a struct instance method
                // cannot capture this.
                var lh = _h;
                if (_cx == null)
                {
                    ThreadUtil.QueueUserWorkItem((o) => { cb_invokeone(lh); });
                }
                else
                {
                    _cx.Post(new SendOrPostCallback(_ => cb_invokeone(lh)), null);
                }
            }

            public override bool Equals(object o)
            {
                // The unboxing cast throws for anything that is not a CallingThreadHandler; Remove
                // only ever passes another handler.
                var another = (CallingThreadHandler)o;
                var obj_as_delegate = (_h as Delegate);
                var another_as_delegate = (another._h as Delegate);

                // Unless the setting forces reference comparison, delegates match by method,
                // target and context. So Remove(OnChange) matches an earlier Add(OnChange) made
                // under the same context even though each call builds a new delegate object.
                if (Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.core.callingthread_use_referenceequals_only").GetBool(false) == false &&
                    obj_as_delegate != null && another_as_delegate != null)
                {
                    return
                        obj_as_delegate.Method == another_as_delegate.Method &&
                        obj_as_delegate.Target == another_as_delegate.Target &&
                        _cx == another._cx;
                }
                else
                {
                    return
                        ReferenceEquals(_h, another._h) &&
                        ReferenceEquals(_cx, another._cx);
                }
            }

            public override int GetHashCode()
            {
                var t = _h;
                // When the handler was added on a thread with no synchronization context, _cx is
                // null and only the handler contributes.
                return t.GetHashCode() ^ (_cx == null ? 0 : _cx.GetHashCode());
            }
        }

        internal CallingThreadHandler[] Handlers;

        /// <summary>
        /// The context current at Add time decides where this handler runs. Duplicates are allowed,
        /// so adding a handler twice makes it run twice per Invoke.
        /// </summary>
        public void Add(HANDLER h)
        {
            var cx = SynchronizationContext.Current;

            while (true)
            {
                var ch = Handlers;
                CallingThreadHandler[] newhandlers;

                if (ch == null)
                {
                    newhandlers = new CallingThreadHandler[1];
                    newhandlers[0] = new CallingThreadHandler(cx, h);
                }
                else
                {
                    var len = ch.Length;
                    newhandlers = new CallingThreadHandler[len + 1];
                    ch.CopyTo(newhandlers, 0);
                    newhandlers[len] = new CallingThreadHandler(cx, h);
                }

                // If another thread swapped in a different array since it was read, the loop
                // retries on the fresh array, so concurrent Adds are not lost.
                if (ch == Interlocked.CompareExchange(ref Handlers, newhandlers, ch))
                    break;
            }
        }

        public void Remove(HANDLER h)
        {
            // Matching uses the context current at Remove time, so a handler added under one
            // context is not found when removing under another.
            var cx = SynchronizationContext.Current;
            
            while(true)
            {
                var ch = Handlers;
                CallingThreadHandler[] newhandlers;

                if (ch == null)
                {
                    return;
                }
                else
                {
                    var removeh = new CallingThreadHandler(cx, h);
                    var idx = -1;
                    var cnt = 0;
                    // Only the first match is removed, so a handler added twice needs two Removes.
                    foreach(var handler in ch)
                    {
                        if (handler.Equals(removeh))
                        {
                            idx = cnt;
                            break;
                        }
                        cnt++;
                    }

                    if (idx != -1)
                    {
                        var len = ch.Length;
                        // Removing the last handler sets the array back to null, the same state as
                        // before any Add.
                        if (len == 1)
                        {
                            newhandlers = null;
                        }
                        else
                        {
                            newhandlers = new CallingThreadHandler[len - 1];
                            var cnt2 = 0;
                            for (var i = 0; i < ch.Length; i++)
                            {
                                if (i != idx)
                                    newhandlers[cnt2++] = ch[i];
                            }
                        }
                    }
                    else
                        return;
                }

                if (ch == Interlocked.CompareExchange(ref Handlers, newhandlers, ch))
                    break;
            }
        }
    }
}
