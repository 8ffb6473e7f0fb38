using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Zalsabex.Concurrency;
using Eldelin;
using Base;

namespace Zalsabex.Concurrency;

public interface IConnectionScopedShared
{
    void ReleaseAllForOwner (object owner);
}

public static class SharedState<THREAD>
{
    [ThreadStatic] internal static int __access_recursion;
    [ThreadStatic] internal static int __mutate_recursion;

    [ThreadStatic] internal static EventHandlers __eventhandlers;
    [ThreadStatic] internal static Version __version;

    internal static Version __stableversion;
    private static long __last_wakeup_version = 0;

    // Identifies one accessor synchronization context. The last-seen-version
    // counter lives here rather than per thread so a context owns it (one
    // thread, one context): threads that share a context then share one counter
    // and are always tracked as a group. Registered at runtime (InitAccess)
    // rather than from a static ctor so it captures the live
    // SynchronizationContext instead of one resolving to null.
    internal sealed class AccessorRegistration
    {
        internal readonly SynchronizationContext Cx;
        internal readonly string Name;
        internal readonly System.Action OnStale;

        // Last version number this context began accessing at. 0 until the
        // context first begins an access. Its age (vs the stable version) is
        // the size of the memory it is pinning.
        internal long LastSeenVersion;

        // Stable-version age at which the last staleness entry/re-log was
        // emitted; 0 = not currently flagged.
        internal long StaleLoggedLag;

        internal AccessorRegistration (SynchronizationContext cx, string name, System.Action on_stale)
        {
            Cx = cx;
            Name = name;
            OnStale = on_stale;
        }
    }

    // Registry of accessor synchronization contexts, per SharedState<THREAD>
    // type so each is tracked and reported independently. The array is replaced
    // (never mutated) so enumeration is a lock-free snapshot.
    private static AccessorRegistration[] __access_cxs = []; 
    [ThreadStatic]
    private static AccessorRegistration __registration;

    // An accessor that has fallen this many versions behind the stable version
    // is pinning every object version since it stopped advancing.
    private const long c_stale_accessor_lag = 10_000;

    // Once stale, re-log every this many further versions so a teardown that
    // still has not completed stays visible (at Critical).
    private const long c_stale_accessor_relog = 100_000;

    internal static SynchronizationContext __mutate_cx;
    [ThreadStatic] private static object __postobj;

    [ThreadStatic] private static List<Version> __pending;

    private static void _CheckLaggingAccessor (AccessorRegistration reg, Version stable)
    {
        long last_seen = Volatile.Read (ref reg.LastSeenVersion);
        // Version numbers start at 1, so 0 can serve as the never-accessed sentinel.
        if (last_seen == 0)
            return;                     // has never begun an access; nothing to measure

        long lag = stable.Number - last_seen;
        // Hysteresis: the flag clears only once lag drops below half the threshold (5,000). A lag
        // that hovers near 10,000 then does not produce a fresh entry log on every check.
        if (lag < c_stale_accessor_lag)
        {
            if (lag < c_stale_accessor_lag / 2)
                reg.StaleLoggedLag = 0; // caught up; allow a fresh entry log
            return;
        }

        if (reg.StaleLoggedLag == 0)
        {
            reg.StaleLoggedLag = lag;
            if (reg.OnStale is not null)
            {
                Debug.WriteCritical (
                    "[concurrency] accessor '{0}' of {1} has stopped advancing: "
                    + "{2} versions behind stable. It is pinning every object "
                    + "version since then (unbounded memory growth). Invoking "
                    + "its stale handler to tear it down.",
                    reg.Name ?? "<unnamed>", typeof (THREAD).Name, lag);
                // A throwing handler is logged and swallowed so it cannot break EndMutation on the
                // mutator thread. StaleLoggedLag is already set, so the handler is not invoked
                // again while the accessor stays stale.
                try
                {
                    reg.OnStale ();     // escalate: locate and close it
                }
                catch (System.Exception ex_cb)
                {
                    Base.Log.WriteException ("stale accessor handler", ex_cb);
                }
            }
            else
            {
                Debug.WriteWarning (
                    "[concurrency] accessor '{0}' of {1} has fallen {2} versions "
                    + "behind stable and is pinning every object version since. No "
                    + "stale handler registered; escalating to Critical if the "
                    + "stall persists.",
                    reg.Name ?? "<unnamed>", typeof (THREAD).Name, lag);
            }
            return;
        }

        // Still stale: escalate loudly at a low rate while it hasn't recovered.
        if (lag - reg.StaleLoggedLag >= c_stale_accessor_relog)
        {
            reg.StaleLoggedLag = lag;
            Debug.WriteCritical (
                "[concurrency] accessor '{0}' of {1} is STILL stalled: {2} "
                + "versions behind stable and growing — its teardown did not "
                + "complete and it is still pinning every version since the stall.",
                reg.Name ?? "<unnamed>", typeof (THREAD).Name, lag);
        }
    }

    internal static void WriteDebug (string msg)
    {
    }

    internal static void WriteDebug (string msg, params object[] args)
    {
    }

    public static object CurrentOwnerToken
    {
        get
        {
            // The token is created lazily and per thread, so every post from one thread carries
            // the same owner identity. ShutdownAccess resets it.
            if (__postobj == null)
                __postobj = new object ();
            return __postobj;
        }
    }

    public static string DisplayVersion => __version is null ? "-1" : __version.Number.ToString ();
    // Covers only the mutator's own synchronous setters (the recursion counter
    // is thread-local).
    public static void RequireMutatorThread (string what)
    {
        // Only a thread inside BeginMutation/EndMutation passes. Work merely posted to the mutator
        // context fails unless it is inside such a block.
        if (__mutate_recursion == 0)
            throw new InvalidOperationException (
                what + " must run on the " + typeof (THREAD).Name + " mutator thread");
    }

    /// <summary>
    /// Post to the mutator thread. Runs inline when the caller is already
    /// the mutator thread itself (BeginMutation/EndMutation block active).
    /// </summary>
    public static void PostHigh (System.Action cb)
    {
        // Inside a mutation the callback runs synchronously, ahead of anything already queued.
        // That preserves ordering relative to the mutation in progress.
        if (__mutate_recursion > 0)      // already on the mutator's sync ctx
            cb ();
        else                             // any other thread
            __mutate_cx.PostHigh (_ => cb (), null);
    }

    public static void PostHigh (System.Action<ClientContext> postback)
    {
        if (__postobj == null)
            __postobj = new object ();

        // If we ARE the mutator, the current sync ctx IS the mutator's ctx — wrap it directly.
        // Otherwise, revert back to shared context.
        if (__mutate_recursion != 0)
        {
            var token = __postobj;
            // A caller already on the mutator passes its context directly. Other threads get a
            // ClientContext whose version getter checks, at call time, that it runs on the
            // mutator.
            __mutate_cx.PostHigh (_ => postback (new ClientContext (__mutate_cx, token)), null);
        }
        else
        {
            var token = __postobj;
            __mutate_cx.PostHigh (_ =>
                postback (new ClientContext (token, () =>
                {
                    // The lambda runs later on the mutator, where the mutator's thread-static
                    // __version is what gets returned.
                    if (__mutate_recursion == 0)
                        throw new InvalidOperationException ("this must be called from the mutator thread");
                    return __version;
                })), null);
        }
    }

    public static void Post (System.Action cb)
    {
        if (__mutate_recursion > 0)      // already on the mutator's sync ctx
            cb ();
        else                             // any other thread
            __mutate_cx.Post (_ => cb (), null);
    }

    /// <summary>
    /// Posts an asynchronous body to the mutator and returns a task that
    /// completes with its result or its exception.
    /// </summary>
    public static Task<T> PostAsync<T> (Func<Task<T>> body)
    {
        // Continuations run asynchronously so code awaiting the task never runs inline on the
        // mutator's context. The try block catches the body's exceptions, which the Action-typed
        // Post would otherwise lose.
        var tcs = new TaskCompletionSource<T> (TaskCreationOptions.RunContinuationsAsynchronously);
        Post (async () =>
        {
            try { tcs.TrySetResult (await body ()); }
            catch (Exception ex) { tcs.TrySetException (ex); }
        });
        return tcs.Task;
    }

    public static void Post (System.Action<ClientContext> postback)
    {
        if (__postobj == null)
            __postobj = new object ();

        // If we ARE the mutator, the current sync ctx IS the mutator's ctx — wrap it directly.
        // Otherwise, revert back to shared context.
        if (__mutate_recursion != 0)
        {
            var token = __postobj;
            __mutate_cx.Post (_ => postback (new ClientContext (__mutate_cx, token)), null);
        }
        else
        {
            var token = __postobj;
            __mutate_cx.Post (_ =>
                postback (new ClientContext (token, () =>
                {
                    if (__mutate_recursion == 0)
                        throw new InvalidOperationException ("this must be called from the mutator thread");
                    return __version;
                })), null);
        }       
    }

    public static void BeginMutation ()
    {
        // A thread cannot read and write at once, because an access would pin a version that its
        // own mutation is advancing.
        if (__access_recursion != 0)
            throw new InvalidOperationException ("Access + Mutation can not overlap within the same thread");

        // The first thread to mutate fixes the mutator context for this THREAD type, and every
        // later Post targets it.
        if (__mutate_cx == null)
            __mutate_cx = SynchronizationContext.Current ?? throw new InvalidOperationException ("Mutator threads must have a synchronization context");

        // Only the outermost BeginMutation creates a version, so nested mutations on one thread
        // share it. The first version is 1 and each later one links from its predecessor through
        // Next.
        if (1 == ++__mutate_recursion)
        {
            if (__version == null)
                __version = new Version { Number = 1 };
            else
            {
                var newversion = new Version { Number = __version.Number + 1 };
                __version.Next = newversion;
                __version = newversion;
            }
        }
    }

    public static void EndMutation ()
    {
        if (__mutate_recursion == 0)
            throw new InvalidOperationException ("EndMutation() called without matching call to BeginMutation()");

        if (0 == --__mutate_recursion)
        {
            // Publish only at the outermost EndMutation, so readers never see a version whose
            // nested setters are still running. The barrier below orders this publish ahead of the
            // flag reads and wake posts that follow.
            __stableversion = __version;
            // first make sure everyone sees the new version (or at least a version with flags).
            Thread.MemoryBarrier ();

            var num = __version.Number;
            if ((__version.PostHandlers != null) ||
                 (__version.QueuedEvents != null) ||
                 ((num - __last_wakeup_version) % 1000) == 0)
            {
                __last_wakeup_version = num;
                // A stable-version snapshot taken once, shared by every accessor's
                // staleness check.
                var stable = __stableversion;
                foreach (var reg in __access_cxs)
                {
                    // The callback is empty on purpose: posting it only wakes the accessor's loop
                    // so it can run a new BeginAccess and catch up.
                    reg.Cx.Post (new SendOrPostCallback (cookie =>
                    {
                    }), null);

                    // Staleness check runs on the MUTATOR thread right after the wake
                    // post is queued, and never dereferences the (owned) accessor.
                    // LastSeenVersion is a long, advanced by the accessor's BeginAccess.
                    _CheckLaggingAccessor (reg, stable);
                }
            }
        }
    }
    public static void ShutdownAccess ()
    {
        // Call on the accessor thread: resets this thread's state and removes
        // its synchronization context from the accessor list.
        __postobj = null;
        // This clears the recursion counters too, so a later BeginAccess or BeginMutation on this
        // thread starts from scratch.
        __access_recursion = 0;
        __mutate_recursion = 0;
        __eventhandlers = null;
        __version = null;
        __registration = null; // drop the thread's staleness registration

        var cx = SynchronizationContext.Current ?? throw new InvalidOperationException ("Accessor threads must have a synchronization context");
        AccessorRegistration[] orig;
        AccessorRegistration[] listclean;

        // Retries against a fresh snapshot until no concurrent Init or Shutdown replaced the array
        // in between. Every registration with this context is removed, so a context registered
        // twice is dropped in one call.
        do
        {
            orig = __access_cxs;    // snapshot
            listclean = orig.Where(x => x.Cx != cx).ToArray();
            if (listclean.Length == orig.Length)
                Debug.WriteCritical ("In ShutdownAccess, but didn't find CX to remove");
        }
        while (Interlocked.CompareExchange (ref __access_cxs, listclean, orig) != orig);
    }

    /// <summary>
    /// <paramref name="on_stale"/>, if given, is invoked on the mutator when this
    /// accessor context stops advancing (see the staleness diagnostic). Only
    /// safe to pass a handler that tears down or isolates OTHER independent
    /// state — never anything this accessor still depends on (it may close the
    /// very connection this accessing thread is blocked on).
    /// </summary>
    public static void InitAccess (string accessor_name = null, System.Action on_stale = null)
    {
        var cx = SynchronizationContext.Current
                    ?? throw new InvalidOperationException ("Accessor threads must have a synchronization context");

        var reg = new AccessorRegistration (cx, accessor_name, on_stale);
        __registration = reg;

        AccessorRegistration[] orig;
        AccessorRegistration[] newlist;
        // Copy-on-write append: readers enumerating __access_cxs keep the old array intact.
        // Calling this twice on one context adds two registrations, and only the last one is kept
        // in __registration.
        do
        {
            orig = __access_cxs;    // snapshot
            newlist = new AccessorRegistration[orig.Length + 1];
            orig.CopyTo(newlist, 0);
            newlist[^1] = reg;      // add new
        }
        while (Interlocked.CompareExchange(ref __access_cxs, newlist, orig) != orig);
    }

    public static void FlushEvents()
    {
        if (__pending != null)
        {
            // Detach the list before dispatching, so a handler that starts a new access queues
            // into a fresh list instead of the one being enumerated. The try sits inside the loop
            // so one failing version does not drop the events of later ones.
            var plist = __pending;
            __pending = null;
            foreach (var pv in plist)
            {
                try
                {
                    // dispatch eventhandler based events
                    if (__eventhandlers != null)
                        __eventhandlers.Dispatch(pv.QueuedEvents);
                    // dispatch posts created since last version
                    pv.DispatchPostHandlers (__postobj);
                }
                catch (Exception ex)
                {
                    Base.Log.WriteException ("while dispatching events", ex);
                }
            }
        }
    }

    /// <summary>
    /// Begin access.  returns true if this is a 'real' access rather than
    /// a recursive access (e.g. a same-thread access within another BeginAccess/EndAccess)
    /// </summary>
    /// <returns></returns>
    public static bool BeginAccess (List<object> out_mutated_objects = null)
    {
        if (__mutate_recursion != 0)
            throw new InvalidOperationException ("Access + Mutation can not overlap within the same thread");

        // Only the outermost access moves to the new version. Nested accesses keep reading the
        // same snapshot.
        if (1 == ++__access_recursion)
        {
            // first make sure everyone sees the new version (or at least a version with flags)
            Thread.MemoryBarrier ();
            var stable = __stableversion;
            if (__version != stable)
            {
                var oldversion = __version;
                __version = stable;

                if (oldversion != null)
                {
                    // Starts from oldversion.Next, so the version already seen is never re-queued.
                    // Every version up to and including stable is queued once, in order. This
                    // relies on the Next chain from the old version reaching stable.
                    do
                    {
                        oldversion = oldversion.Next;

                        if ((out_mutated_objects != null) && (oldversion.MutatedObjects.Count > 0))
                            foreach (var obj in oldversion.MutatedObjects)
                                out_mutated_objects.Add (obj);

                        if (__pending == null)
                            __pending = new();
                        __pending.Add (oldversion);
                    }
                    while (oldversion != stable);
                }
            }

            // Report which version this context is about to read at, so the
            // stable version's age vs the slowest context tells us how much
            // memory is being pinned. Plain single writer (context-affine,
            // never under recursion).
            var reg = __registration;
            // stable is null until the first mutation completes, and then there is nothing to
            // report.
            if (reg is not null && stable is not null)
                Volatile.Write (ref reg.LastSeenVersion, stable.Number);

            return true;
        }
        return false;
    }

    public static void EndAccess ()
    {
        if (__access_recursion == 0)
            throw new InvalidOperationException ("EndAccess() called without matching call to BeginAccess() " + typeof(THREAD));

        if (0 == --__access_recursion)
        {
            // ensure eventual catch-up with the stable version
            Thread.MemoryBarrier ();
            // A mutation may have finished during the access. Going round one more access queues
            // those versions so their events get flushed. This repeats until the accessor matches
            // the stable version it read.
            if (__version != __stableversion)
            {
                BeginAccess ();
                EndAccess ();
            }
        }
    }

    public static bool MaybeEndAccess ()
    {
        if (__access_recursion == 0)
            throw new InvalidOperationException ("EndAccess() called without matching call to BeginAccess() " + typeof(THREAD));

        if (0 == --__access_recursion)
        {
            // ensure eventual catch-up with the stable version
            Thread.MemoryBarrier ();
            // The counter has already been decremented here. A false result means the caller is
            // behind and must start another access to catch up, which EndAccess would have done
            // itself.
            if (__version != __stableversion)
                return false;
        }
        return true;
    }
}
