/*
 * Turns the callback-style Library lookups into awaitable tasks. Each extension passes Taskify an
 * action that starts the library call with a callback. That callback completes a
 * TaskCompletionSource with the Base.Result, and the caller awaits the task from that source. The
 * task finishes when the library invokes the callback, and it stays pending if the callback is
 * never invoked.
 */
using MessagePack;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zalsabex.Broker.ZalsabexApi
{
    internal static class BrokerApiExtensions
    {
        /// <summary>
        /// Invokes the action right away. The two overloads differ only in the callback delegate
        /// type they accept, Base.ResultCallback&lt;T&gt; or Base.Callback&lt;T&gt;. SetResult
        /// throws if the callback fires a second time, because a TaskCompletionSource can be
        /// completed only once.
        /// </summary>
        private static Task<Base.Result<T>> Taskify<T>(Action<Base.ResultCallback<T>> resultcb)
        {
            var tcs = new TaskCompletionSource<Base.Result<T>>();
            resultcb(result =>
            {
                tcs.SetResult(result);
            });
            return tcs.Task;
        }
        private static Task<Base.Result<T>> Taskify<T>(Action<Base.Callback<T>> resultcb)
        {
            var tcs = new TaskCompletionSource<Base.Result<T>>();
            resultcb(result =>
            {
                tcs.SetResult(result);
            });
            return tcs.Task;
        }
        
        public static Task<Base.Result<Api.Work>> GetWork(this Api.Library library, long workid, Api.GetWorkMode mode)
            => Taskify<Api.Work>(cb_result => library.GetWork(workid, mode, cb_result));
        public static Task<Base.Result<Api.Performer>> GetPerformer(this Api.Library library, long performerid, Api.GetPerformerMode mode)
            => Taskify<Api.Performer>(cb_result => library.GetPerformer(performerid, mode, cb_result));
        /// <summary>
        /// Builds the performance id from a long through TinySooid.Get; the overload below takes a
        /// Sooid and uses it as is.
        /// </summary>
        public static Task<Base.Result<Api.PerformanceLite>> GetPerformanceLite(this Api.Library library, long performanceid)
            => Taskify<Api.PerformanceLite>(cb_result => library.GetPerformanceLite(new Api.PersistentPerformanceId { LibraryPerformanceId = TinySooid.Get(performanceid) }, cb_result));
        public static Task<Base.Result<Api.PerformanceLite>> GetPerformanceLite(this Api.Library library, System.Sooid performanceid)
            => Taskify<Api.PerformanceLite>(cb_result => library.GetPerformanceLite(new Api.PersistentPerformanceId { LibraryPerformanceId = performanceid }, cb_result));
        /// <summary>
        /// langPreferences defaults to null and is passed to the library unchanged.
        /// </summary>
        public static Task<Base.Result<Api.DataList<Api.ListenLaterItem>>> GetListenLater(this Api.Library library, Api.Profile profile, IList<string> langPreferences = null)
            => Taskify<Api.DataList<Api.ListenLaterItem>>(cb_result => library.GetListenLater(profile, langPreferences, cb_result));
    }
}
