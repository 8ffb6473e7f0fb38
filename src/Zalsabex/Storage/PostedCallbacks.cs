/*
 * Holds the three notification delegates for added, removed and modified media files. Each call is
 * routed through _Post with the matching delegate and an invoker that supplies the arguments. End
 * sets a volatile flag that other threads can read, and CallingThread.Current is captured once, at
 * construction, into _cx.
 */
using System;


namespace Zalsabex.Storage
{
    internal sealed partial class PostedCallbacks<TAdded, TRemoved, TModified> 
        where TAdded: Delegate
        where TRemoved: Delegate
        where TModified: Delegate
    {
        public PostedCallbacks(TAdded added, TRemoved removed, TModified modified)
        {
            _added = added;
            _removed = removed;
            _modified = modified;
        }

        public void End() {
            _ended = true;
        }

        public void Added(Action<TAdded> invoke)
        {
            _Post(_added, invoke);
        }

        public void Removed(Action<TRemoved> invoke)
        {
            _Post(_removed, invoke);
        }

        public void Modified(Action<TModified> invoke)
        {
            _Post(_modified, invoke);
        }

        private readonly TAdded _added;
        private readonly TRemoved _removed;
        private readonly TModified _modified;
        private volatile bool _ended;
        private readonly CallingThread _cx = CallingThread.Current;
    }
}
