/*
 * Implements a multi-version scheme where one mutator thread changes shared objects inside
 * numbered mutations while accessor threads read a consistent earlier snapshot. BeginMutation
 * opens a new Version linked from the last, WriteBarrier saves each object's pre-mutation state as
 * a weakly referenced copy, and EndMutation publishes the version as stable. Accessor threads call
 * BeginAccess to move their thread-local version up to the stable one; Read walks an object's copy
 * chain back to that version. FlushEvents replays events and callbacks queued on the versions
 * passed, and ObjectId gives objects ids for diagnostic text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Base;
using Zalsabex.Core.OrderedCache;

namespace Eldelin.Concurrency
{
    internal
        static class SynchronizationContextExtensions
    {
        /// <summary>
        /// If the context implements ISendPostHigh, the callback goes through its PostHigh;
        /// otherwise this is an ordinary asynchronous Post on the context.
        /// </summary>
        public static void PostHigh(this SynchronizationContext cx, SendOrPostCallback cb, object o)
        {
            ISendPostHigh sph = cx as ISendPostHigh;
            if (sph != null)
            {
                sph.PostHigh(cb, o);
            }
            else
            {
                cx.Post(cb, o);
            }
        }

        /// <summary>
        /// Same fallback as PostHigh, but synchronous: an ordinary context gets a plain Send.
        /// </summary>
        public static void SendHigh(this SynchronizationContext cx, SendOrPostCallback cb, object o)
        {
            ISendPostHigh sph = cx as ISendPostHigh;
            if (sph != null)
            {
                sph.SendHigh(cb, o);
            }
            else
            {
                cx.Send(cb, o);
            }
        }
    }

    public static class ObjectId
    {
        public const long Null = 0;
        public const long Value = 1;

        /// <summary>
        /// Interlocked.Increment returns the incremented value, so the first id handed out is 3,
        /// and ids stay clear of the Null and Value constants.
        /// </summary>
        private static long __gen = 2;
        /// <summary>
        /// Holds ids for objects that are not IdObject, keyed by reference identity. An entry goes
        /// away when its key object is collected, so the table does not keep objects alive. Values
        /// are boxed longs.
        /// </summary>
        private static ConditionalWeakTable<object, object> __attach_oid = new ConditionalWeakTable<object, object>();
        
        private static long Generate()
        {
            return Interlocked.Increment(ref __gen);
        }

        /// <summary>
        /// Returns the same id on every call for the same object. An IdObject keeps its id in its
        /// own field. Any other object gets an entry in the weak table.
        /// </summary>
        public static long Get(object o)
        {
            IdObject io = o as IdObject;
            if (io != null)
            {
                if (io._oid == ObjectId.Null)
                {
                    // Ids start at 2 because 0 and 1 are reserved constants. The compare-exchange
                    // here stores a generated id only while the field is still null; the return
                    // reads the field again.
                    Interlocked.CompareExchange(ref io._oid, Generate(), ObjectId.Null);
                }
                return io._oid;
            }
            else
            {
                // Two threads can miss the lookup together. The loser's Add throws
                // ArgumentException because the key already exists, and the loop then finds the
                // winner's id. The id the loser generated is discarded.
                for (; ; )
                {
                    object gen;
                    if (__attach_oid.TryGetValue(o, out gen))
                    {
                        return (long)gen;
                    }

                    try
                    {
                        gen = Generate();
                        __attach_oid.Add(o, gen);
                        return (long)gen;
                    }
                    catch (ArgumentException) { }
                }
            }
        }
    }

    /// <summary>
    /// A shared object that keeps old versions of itself. Each WriteBarrier in a new mutation
    /// leaves a copy of the previous state in _prev, so copies form a newest-to-oldest chain that
    /// readers at older versions can walk.
    /// </summary>
    public abstract class SharedObject<T, THREAD> : SharedObject<THREAD>, IVersionStable<T>
         where T : SharedObject<T, THREAD> {
        /// <summary>
        /// Weak link to the copy holding this object's state before its latest mutation. The copy
        /// is kept alive only by the KeepAlive list of the Version that created it.
        /// </summary>
        private WeakReference<T> _prev;

        /// <summary>
        /// Runs getval against the state this thread's current version should see. It needs an open
        /// access or mutation on this thread. On the mutator thread the object's version never
        /// exceeds the current one, so the live object is always read.
        /// </summary>
        protected U Read<U>(Func<T, U> getval)
        {
            if (SharedState<THREAD>.__access_recursion == 0 && SharedState<THREAD>.__mutate_recursion == 0)
            {
                throw new InvalidOperationException("Attempted to Read() without access in " + Eldelin.Utils.ThreadInfo + "\n" + Environment.StackTrace);
            }

            long startver;
            U ret;

            // Read from a thread-local field, so the snapshot stays fixed for this whole call even
            // if the mutator moves on.
            Version pasttime = SharedState<THREAD>.__version;
            do
            {
                startver = _version;
                // The live object is no newer than this reader's snapshot, so it is read directly.
                // The mutator may bump _version during the read, so the value is only trusted if
                // the version is unchanged afterwards.
                if (startver <= pasttime.Number)
                {
                    // pasttime is not past, we can use current version directly
                    try
                    {
                        ret = getval((T)this);
                    }
                    catch
                    {
                        // A throw during a concurrent mutation may have been caused by
                        // half-written state. If the version moved, the read is retried instead of
                        // surfacing the exception.
                        if (_version != startver)
                        {
                            Debug.WriteWarning("[concurrency] exception caught, but version changed out from under us. retry");
                            continue; // weird timing conditions, retry
                        }
                        throw;
                    }
                    Thread.MemoryBarrier();
                    if (_version != startver)
                    {
                        continue;
                    }
                    return ret;
                }

                // watch out for old versions which are gone --- cas an exception to our client, the programmer

                T foo = default(T);

                // The live object is newer than the snapshot, so an older copy is needed. If the
                // copy was collected or the chain was cut by DestroyOldVersions, the requested
                // version can no longer be rebuilt.
                if (_prev == null || !_prev.TryGetTarget(out foo) || foo == null)
                {
                    throw new InvalidOperationException("Couldn't find version " + pasttime.Number + " of object " + ObjectId.Get(this) + " of type " + GetType().Name + " THREAD=" + typeof(THREAD) + " running in thread " + Eldelin.Utils.ThreadInfo);
                }

                // Walks back until a copy no newer than the snapshot is found. Example: reader at
                // 5, live object at 7, copies at 6 and 4. The walk skips 6 and reads the copy at
                // 4.
                while (foo._version > pasttime.Number)
                {
                    if (foo._prev == null || !foo._prev.TryGetTarget(out foo))
                    {
                        throw new InvalidOperationException("Couldn't find version " + pasttime.Number + " of object " + ObjectId.Get(this) + " of type " + GetType().Name + " THREAD=" + typeof(THREAD) + " running in thread " + Eldelin.Utils.ThreadInfo);
                    }
                }

                return getval(foo);
            } while (true);
        }

        public static void PostHigh(Action<ClientContext> postback)
        {
            SharedState<THREAD>.PostHigh(postback);
        }

        /// <summary>
        /// On the mutator thread the callback runs at once, inside the current mutation. Any other
        /// thread hands it to the mutator's context at high priority.
        /// </summary>
        protected void PostHigh(Action cb)
        {
            if (SharedState<THREAD>.__mutate_recursion > 0)
            {
                cb();
            }
            else
            {
                SharedState<THREAD>.__mutate_cx.PostHigh(delegate { cb(); }, null);
            }
        }

        public static void Post(Action<ClientContext> postback)
        {
            SharedState<THREAD>.PostHigh(postback);
        }

        /// <summary>
        /// Same as PostHigh above, but an ordinary Post is used when leaving another thread.
        /// </summary>
        protected void Post(Action cb)
        {
            if (SharedState<THREAD>.__mutate_recursion > 0)
            {
                cb();
            }
            else
            {
                SharedState<THREAD>.__mutate_cx.Post(delegate { cb(); }, null);
            }
        }

        /// <summary>
        /// Handlers are stored in the calling thread's own ThreadStatic table, so each thread gets
        /// only events for handlers it registered. The result is true when this is the first
        /// handler for this sender and event.
        /// </summary>
        protected bool AddHandler<HANDLER>(Event ev, HANDLER h)
        {
            var eh = SharedState<THREAD>.__eventhandlers; if (eh == null) { eh = SharedState<THREAD>.__eventhandlers = new EventHandlers(); }
            return eh.AddHandler<HANDLER>(this, ev, h);
        }

        /// <summary>
        /// Returns false if this thread never registered any handler. Otherwise it returns true
        /// only when the last handler for the key was removed.
        /// </summary>
        protected bool RemoveHandler<HANDLER>(Event ev, HANDLER h)
        {
            var eh = SharedState<THREAD>.__eventhandlers; if (eh == null) { return false; }
            return eh.RemoveHandler<HANDLER>(this, ev, h);
        }

        /// <summary>
        /// Delivers the event at once to handlers on the mutator thread. It also queues the event
        /// on the current Version, so accessor threads replay it in FlushEvents when their access
        /// passes this version.
        /// </summary>
        protected void FireEvent<HANDLER>(Event<HANDLER> ev, Action<HANDLER> cb_dispatch)
        {
            if (SharedState<THREAD>.__mutate_recursion == 0)
            {
                throw new InvalidOperationException("fireevent outside of mutator thread " + typeof(THREAD).Name);
            }

            var eh = SharedState<THREAD>.__eventhandlers;
            if (eh != null)
            {
                eh.DispatchOne<HANDLER>(this, ev, cb_dispatch);
            }

            SharedState<THREAD>.__version.QueueEvent(this, ev, cb_dispatch);
        }

        /// <summary>
        /// Must run before the first change to this object in each mutation. Later calls in the
        /// same mutation do nothing, because _version already equals the mutation number.
        /// </summary>
        protected void WriteBarrier(bool debug = false)
        {
            if (SharedState<THREAD>.__mutate_recursion == 0)
            {
                throw new System.InvalidOperationException("writebarrier outside of mutator thread");
            }

            T foo;
            Version mutver = SharedState<THREAD>.__version;
            if (_version != mutver.Number)
            {
                // A copy is made only if no live copy for this mutation already exists. The copy
                // keeps the old _version and inherits the old chain, so it becomes the newest past
                // state.
                if ((_prev == null || !_prev.TryGetTarget(out foo) || foo._version != mutver.Number))
                {
                    // Copy defaults to IdObject.MemberwiseClone, so the copy starts with id 0 and
                    // gets its own id if asked for one.
                    foo = Copy();
                    foo._prev = _prev;
                    // The copy must be complete and linked before _prev points to it, so a reader
                    // that follows _prev never sees a half-built copy.
                    Thread.MemoryBarrier();
                    _prev = new WeakReference<T>(foo);
                    // KeepAlive holds the copy strongly for as long as this Version is reachable.
                    // An accessor holding an older Version reaches later ones through Next, so
                    // copies it may need stay alive.
                    mutver.MutatedObjects.Add(this);
                    mutver.KeepAlive.Add(foo);
                    Thread.MemoryBarrier();
                }

                // we dont require a memory barrier here, because there cant be an upstream reference
                // to *this* object yet
                _version = mutver.Number;
                // The version bump must be visible before OnNewVersion runs. From this point
                // concurrent readers at older snapshots switch to the copy chain.
                Thread.MemoryBarrier();
                OnNewVersion();
            }
        }

        /// <summary>
        /// Subclasses override this when a shallow copy would share mutable state between the live
        /// object and its past versions.
        /// </summary>
        protected virtual T Copy()
        {
            return (T)MemberwiseClone();
        }

        protected virtual void OnNewVersion()
        {
        }

        /// <summary>
        /// Cuts the link to older copies. Afterwards a Read from a snapshot older than the live
        /// object throws.
        /// </summary>
        internal override void DestroyOldVersions()
        {
            _prev = null;
        }

        /// <summary>
        /// Returns the state as of the last completed mutation. If the live object is newer than
        /// that, the newest copy is used. When that copy is gone, the live object is returned
        /// anyway.
        /// </summary>
        public T GetStableVersion()
        {
            if (_version <= SharedState<THREAD>.__stableversion.Number) return (T)this; // *this* is stable
            if (_prev != null && _prev.TryGetTarget(out T obj))
            {
                return obj;
            }

            return (T)this;
        }
    }

    public abstract class SharedObject<THREAD> : SharedObject
    {
    }

    public abstract class SharedObject : IdObject
    {
        internal abstract void DestroyOldVersions();
        internal long _version;
    }

    public abstract class Event
    {
    }

    /// <summary>
    /// The handler type ties an event to the delegate type its dispatch callback expects; the name
    /// only affects ToString.
    /// </summary>
    public class Event<HANDLER> : Event
    {
        private readonly string _name; // for debug
        public Event() : base() { }
        public Event(string name) : base() { _name = name; }
        override public string ToString()
        {
            if (_name == null) return "Event[" + typeof(HANDLER).Name + "]";
            return "Event[" + _name + "]";
        }
    }

    /// <summary>
    /// Dictionary key for handler lists. Default struct equality compares both fields, so a sender
    /// and an event object together pick one list.
    /// </summary>
    internal struct EventKey
    {
        internal object Sender;
        internal Event Event;

        internal EventKey(object sender, Event ev)
        {
            Sender = sender;
            Event = ev;
        }

        override public string ToString()
        {
            return "EventKey[" + Sender + " " + Event + "]";
        }
    }

    internal abstract class EventHandler
    {
        internal abstract void Dispatch(object cb_dispatch);
    }

    /// <summary>
    /// Wraps one handler. Dispatch casts the stored callback back to Action&lt;HANDLER&gt; and
    /// calls it with the handler.
    /// </summary>
    internal class EventHandler<HANDLER> : EventHandler
    {
        private HANDLER _h;
        public EventHandler(HANDLER h) : base() { _h = h; }

        internal override void Dispatch(object o_cb_fireone)
        {
            ((Action<HANDLER>)o_cb_fireone)(_h);
        }

        /// <summary>
        /// Equality follows the wrapped handler, so RemoveHandler can find an entry through a fresh
        /// wrapper around an equal delegate.
        /// </summary>
        override public bool Equals(object o) { return ((EventHandler<HANDLER>)o)._h.Equals(_h); }
        override public int GetHashCode() { return _h.GetHashCode(); }
    }

    internal class EventHandlers : Dictionary<EventKey, List<EventHandler>>
    {
        public bool IsEmpty { get { return Count == 0; } }

        public bool AddHandler<HANDLER>(object sender, Event ev, HANDLER h)
        {
            EventKey key = new EventKey(sender, ev);
            List<EventHandler> w;
            if (!TryGetValue(key, out w))
            {
                // Lists are created on first use and removed when empty, so the presence of a key
                // means at least one handler exists.
                w = this[key] = new List<EventHandler>();
            }
            w.Add(new EventHandler<HANDLER>(h));
            return w.Count == 1;
        }

        public bool RemoveHandler<HANDLER>(object sender, Event ev, HANDLER h)
        {
            EventKey key = new EventKey(sender, ev);
            List<EventHandler> w;
            if (!TryGetValue(key, out w))
            {
                return false;
            }
            // List.Remove drops only the first equal handler, so a handler added twice needs two
            // removals.
            w.Remove(new EventHandler<HANDLER>(h));
            if (w.Count == 0)
            {
                Remove(key);
            }
            return w.Count == 0;
        }

        public void DispatchOne<HANDLER>(object sender, Event ev, Action<HANDLER> cb_dispatch)
        {
            EventKey key = new EventKey(sender, ev);
            List<EventHandler> w;
            if (TryGetValue(key, out w))
            {
                // Iterates over a snapshot, so handlers can add or remove handlers during dispatch
                // without breaking the loop.
                foreach (EventHandler h in w.ToArray())
                {
                    h.Dispatch(cb_dispatch);
                }
            }
        }

        /// <summary>
        /// Replays events in the order FireEvent queued them. A null list, meaning nothing was
        /// fired in that version, is skipped.
        /// </summary>
        public void Dispatch(List<FiredEvent> evs)
        {
            if (evs == null) return;
            foreach (FiredEvent ev in evs)
            {
                List<EventHandler> w;
                if (TryGetValue(ev.Key, out w))
                {
                    foreach (EventHandler h in w.ToArray())
                    {
                        h.Dispatch(ev.DispatchCallback);
                    }
                }
            }
        }
    }
    
    internal class FiredEvent
    {
        public EventKey Key;
        public object DispatchCallback;

        public FiredEvent(object o, Event ev, object cb_dispatch)
        {
            Key = new EventKey(o, ev);
            DispatchCallback = cb_dispatch;
        }
    }

    /// <summary>
    /// One mutation. Number grows by one per outermost BeginMutation. Next links to the following
    /// version so accessor threads can walk forward. The event and post-handler lists stay null
    /// until something is queued.
    /// </summary>
    internal class Version
    {
        internal long Number;
        internal Version Next;
        internal List<SharedObject> MutatedObjects = new List<SharedObject>();
        internal List<SharedObject> KeepAlive = new List<SharedObject>();

        internal void QueueEvent(object o, Event ev, object cb_fireone)
        {
            if (QueuedEvents == null) QueuedEvents = new List<FiredEvent>();
            QueuedEvents.Add(new FiredEvent(o, ev, cb_fireone));
        }

        internal void QueuePostHandler(object o, Action h)
        {
            if (PostHandlers == null) PostHandlers = new List<Tuple<object, Action>>();
            PostHandlers.Add(new Tuple<object, Action>(o, h));
        }

        /// <summary>
        /// Runs only the callbacks queued for the given owner object, which is the calling accessor
        /// thread's __postobj, so each thread gets back only its own postbacks.
        /// </summary>
        internal void DispatchPostHandlers(object o)
        {
            if (PostHandlers == null) return;
            foreach (var h in PostHandlers)
            {
                if (h.Item1 == o)
                {
                    h.Item2();
                }
            }
        }

        internal List<FiredEvent> QueuedEvents;
        internal List<Tuple<object, Action>> PostHandlers;
    }

    /// <summary>
    /// Passed to a postback running on the mutator. When created from the mutator thread, Post
    /// sends work back to the mutator context. When created for an accessor thread, Post queues the
    /// callback on the mutator's current Version, and the owning thread runs it from FlushEvents
    /// after its access passes that version.
    /// </summary>
    public class ClientContext
    {
        internal ClientContext(SynchronizationContext mutate_cx)
        {
            _mutate_cx = mutate_cx;
        }

        internal ClientContext(object postobj, Func<Version> lazy_version)
        {
            this._lazy_version = lazy_version;
            _postobj = postobj;
        }

        public void Post(Action cb)
        {
            if (_mutate_cx != null)
            {
                _mutate_cx.Post(delegate { cb(); }, null);
            }
            else
            {
                // The lazy function reads the mutator's current version when Post is called and
                // throws if Post is called off the mutator thread.
                _lazy_version().QueuePostHandler(_postobj, cb);
            }
        }

        private readonly object _postobj;
        private Func<Version> _lazy_version;
        private readonly SynchronizationContext _mutate_cx;
    }

    /// <summary>
    /// All access and mutation state for one THREAD type argument. Most fields are ThreadStatic, so
    /// each thread has its own nesting counters, handler table and current version.
    /// __stableversion, the accessor contexts and the mutator context are shared by all threads.
    /// </summary>
    public static class SharedState<THREAD>
    {
        [ThreadStatic] internal static int __access_recursion = 0;
        [ThreadStatic] internal static int __mutate_recursion = 0;
        [ThreadStatic] internal static EventHandlers __eventhandlers;
        [ThreadStatic] internal static Version __version; // if an accessor thread is up to date, this version should equals __stableversion
        internal static Version __stableversion; // this is the version object which == SharedState<t>.__version on the mutator thread (and on other threads when stablized)
        /// <summary>
        /// Number of the version that last woke accessor threads. It is only touched on the mutator
        /// thread inside EndMutation.
        /// </summary>
        private static long __last_wakeup_version = 0;

        // accessthreads---if an acccess thread is up to date, then this is where it is
        private static SynchronizationContext[] __access_cxs = System.Array.Empty<SynchronizationContext>();

        // mutatorthread and it's synchronization context, one and only one of each
        internal static SynchronizationContext __mutate_cx;

        [ThreadStatic] private static object __postobj;

        /// <summary>
        /// Versions this thread has advanced past but whose events and postbacks are not yet
        /// dispatched. BeginAccess fills it and FlushEvents drains it.
        /// </summary>
        [ThreadStatic] private static List<Version> __pending; // to get events per access thread

        internal static void WriteDebug(string msg, params object[] args)
        {
        }

        internal static void WriteDebug(string msg)
        {
        }

        public static string DisplayVersion
        {
            get
            {
                if (null == __version)
                    return "-1";
                else
                    return __version.Number.ToString();
            }
        }

        public static void PostHigh(Action cb)
        {
            if (__mutate_recursion > 0)
            {
                cb();
            }
            else
            {
                __mutate_cx.PostHigh(delegate { cb(); }, null);
            }
        }

        /// <summary>
        /// Gives the calling thread its owner object on first use, so postbacks queued for it can
        /// be told apart from other threads'.
        /// </summary>
        public static void PostHigh(Action<ClientContext> postback)
        {
            if (SharedState<THREAD>.__postobj == null)
            {
                SharedState<THREAD>.__postobj = new object();
            }

            if (__mutate_recursion != 0)
            {
                __mutate_cx.PostHigh(delegate { postback(new ClientContext(__mutate_cx)); }, null);
                return;
            }

            object postobj = SharedState<THREAD>.__postobj;
            __mutate_cx.PostHigh(delegate { postback(new ClientContext(postobj, delegate { if (__mutate_recursion == 0) throw new InvalidOperationException("this must be called from the mutator thread"); return __version; })); }, null);
        }

        public static void Post(Action cb)
        {
            if (__mutate_recursion > 0)
            {
                cb();
            }
            else
            {
                __mutate_cx.Post(delegate { cb(); }, null);
            }
        }

        public static void Post(Action<ClientContext> postback)
        {
            if (SharedState<THREAD>.__postobj == null)
            {
                SharedState<THREAD>.__postobj = new object();
            }

            if (__mutate_recursion != 0)
            {
                __mutate_cx.Post(delegate { postback(new ClientContext(__mutate_cx)); }, null);
                return;
            }

            object postobj = SharedState<THREAD>.__postobj;
            __mutate_cx.Post(delegate { postback(new ClientContext(postobj, delegate { if (__mutate_recursion == 0) throw new InvalidOperationException("this must be called from the mutator thread"); return __version; })); }, null);
        }

        /// <summary>
        /// Only the outermost call starts a new version; nested calls share it. The first caller's
        /// SynchronizationContext becomes the mutator context for good, and Post and PostHigh later
        /// use it.
        /// </summary>
        public static void BeginMutation()
        {
            if (__access_recursion != 0)
            {
                throw new InvalidOperationException("Access + Mutation can not overlap within the same thread");
            }

            if (__mutate_cx == null)
            {
                __mutate_cx = SynchronizationContext.Current;
                if (__mutate_cx == null)
                {
                    throw new InvalidOperationException("Mutator threads must have a synchronization context");
                }
            }

            if (++__mutate_recursion == 1)
            {
                if (__version == null)
                {
                    // The first mutation is number 1, so objects with _version 0 were never
                    // written in any mutation.
                    __version = new Version() { Number = 1 };
                }
                else
                {
                    Version vnext = new Version() { Number = __version.Number + 1 };
                    __version.Next = vnext;
                    __version = vnext;
                }
            }
        }

        public static void EndMutation()
        {
            if (__mutate_recursion == 0)
            {
                throw new InvalidOperationException("EndMutation() called without matching call to BeginMutation()");
            }

            // Publishing __stableversion is what lets new accesses see this mutation. The barrier
            // keeps every object write and copy of the mutation ahead of it.
            if (--__mutate_recursion == 0)
            {
                __stableversion = __version;
                Thread.MemoryBarrier();

                // maybe poke accessor threads
                if (null != __version.PostHandlers || null != __version.QueuedEvents || 0 == (__version.Number - __last_wakeup_version) % 1000)
                {
                    // Accessor contexts get an empty post when this version queued events or
                    // postbacks, or every 1000 versions otherwise. Example: last wakeup at 2000,
                    // now 3000; the difference mod 1000 is 0, so a wakeup is posted.
                    __last_wakeup_version = __version.Number;
                    foreach (var cx in __access_cxs)
                    {
                        cx.Post(delegate { }, null);
                    }
                }
            }
        }

        /// <summary>
        /// Clears this thread's state and removes every copy of its context from the registered
        /// list. The list is replaced as a whole array through compare-exchange, so EndMutation can
        /// loop over it without a lock.
        /// </summary>
        public static void ShutdownAccess()
        {
            __postobj = null;
            __access_recursion = 0;
            __mutate_recursion = 0;
            __eventhandlers = null;
            __version = null;

            SynchronizationContext cx = SynchronizationContext.Current;
            if (cx == null)
            {
                throw new InvalidOperationException("Accessor threads must have a synchronization context");
            }

            SynchronizationContext[] oldcxs, newcxs;
            do
            {
                oldcxs = __access_cxs;
                newcxs = oldcxs.Where(x => x != cx).ToArray();
                if (newcxs.Length == oldcxs.Length)
                {
                    Debug.WriteCritical("In ShutdownAccess, but didn't find CX to remove");
                }
            } while (Interlocked.CompareExchange(ref __access_cxs, newcxs, oldcxs) != oldcxs);
        }

        /// <summary>
        /// Appends the calling thread's context with the same copy-and-swap loop. Calling it twice
        /// registers the context twice, and EndMutation then posts to it twice.
        /// </summary>
        public static void InitAccess()
        {
            SynchronizationContext cx = SynchronizationContext.Current;
            if (cx == null)
            {
                throw new InvalidOperationException("Accessor threads must have a synchronization context");
            }

            SynchronizationContext[] oldcxs, newcxs;
            do
            {
                oldcxs = __access_cxs;
                newcxs = new SynchronizationContext[oldcxs.Length + 1];
                oldcxs.CopyTo(newcxs, 0);
                newcxs[newcxs.Length - 1] = cx;
            } while (Interlocked.CompareExchange(ref __access_cxs, newcxs, oldcxs) != oldcxs);
        }

        /// <summary>
        /// The pending list is detached before dispatch, so a handler that starts a new access
        /// builds a fresh list. If a handler throws, the error is logged and rethrown, and the
        /// versions left in the detached list are not dispatched.
        /// </summary>
        public static void FlushEvents()
        {
            if (__pending != null)
            {
                List<Version> oldpending = __pending;
                __pending = null;
                foreach (Version ver in oldpending)
                {
                    try
                    {
                        if (__eventhandlers != null)
                        {
                            __eventhandlers.Dispatch(ver.QueuedEvents);
                        }
                        ver.DispatchPostHandlers(__postobj);
                    }
                    catch (Exception e)
                    {
                        Log.WriteException("while dispatching events", e);
                        throw;
                    }
                }
            }
        }

        // BeginAccess() returns true if this is the outermost call to BeginAccess()
        //
        // External code doing an observer pattern should implement their perceived access as
        //    BeginAccess()
        //    try {
        //       if (FancyBitsHaveChanged())
        //         cb();
        //    } finally EndAccess();
        //
        public static bool BeginAccess(List<object> out_mutated_objects = null)
        {
            if (__mutate_recursion != 0)
            {
                throw new InvalidOperationException("Access + Mutation can not overlap within the same thread");
            }

            if (++__access_recursion == 1)
            {
                // possibly gurrantee visibility?
                Thread.MemoryBarrier();

                // One read of the shared stable version pins this thread's snapshot for the whole
                // outermost access.
                Version snapshot = __stableversion;
                if (__version != snapshot)
                {
                    Version version = __version;
                    __version = snapshot;
                    // A thread with no version yet jumps straight to the snapshot with nothing
                    // pending. Otherwise each version after the old one, up to and including the
                    // snapshot, is visited. Example: thread at 3, stable at 6; versions 4, 5 and 6
                    // are collected and queued.
                    if (version != null)
                    {
                        do
                        {
                            version = version.Next;

                            if (out_mutated_objects != null)
                            {
                                if (version.MutatedObjects.Count > 0)
                                {
                                    foreach (SharedObject o in version.MutatedObjects)
                                    {
                                        out_mutated_objects.Add(o);
                                    }
                                }
                            }

                            // for events
                            if (__pending == null) __pending = new List<Version>();
                            __pending.Add(version);
                        } while (version != snapshot);
                    }
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// After the outermost EndAccess, if a mutation finished during the access, a fresh
        /// Begin/End pair moves this thread to the newer stable version and queues its events. This
        /// repeats while the stable version keeps moving.
        /// </summary>
        public static void EndAccess()
        {
            if (__access_recursion == 0)
            {
                throw new InvalidOperationException("EndAccess() called without matching call to BeginAccess() " + typeof(THREAD));
            }

            if (--__access_recursion == 0)
            {

                // maybe get the state over to the point were we can MRV our memory *here*
                Thread.MemoryBarrier();

                // __version isn't cleared afterwards, in the case that more accessors get their hands on us
                if (__version != __stableversion)
                {
                    BeginAccess();
                    EndAccess();
                }
            }
        }

        // this is for use by observer pattern above
        public static bool MaybeEndAccess()
        {
            if (__access_recursion == 0)
            {
                throw new InvalidOperationException("EndAccess() called without matching call to BeginAccess() " + typeof(THREAD));
            }

            const bool ret = true;
            if (--__access_recursion == 0)
            {
                // per EndAccess above
                Thread.MemoryBarrier();
                if (__version != __stableversion)
                {
                    return false; // we need to see another version, signal retry
                }
            }

            return ret;
        }
    }
}
