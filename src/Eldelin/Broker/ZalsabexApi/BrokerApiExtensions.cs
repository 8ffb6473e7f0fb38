/*
 * Wraps callback-style Library calls as Tasks so callers can await them. Each extension method
 * passes a callback into the matching Library method. Taskify creates a TaskCompletionSource,
 * hands that callback a call to SetResult, and returns the task. The callback must fire exactly
 * once: a second call makes SetResult throw InvalidOperationException, and no call leaves the task
 * pending forever.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Base;

namespace Eldelin.Broker.ZalsabexApi {
	internal static class BrokerApiExtensions {
		static Task<Result<T>> Taskify<T>(Action<ResultCallback<T>> resultcb) {
			var tcs = new TaskCompletionSource<Result<T>>();
			resultcb(r => tcs.SetResult(r));
			return tcs.Task;
		}

		/// <summary>
		/// Works the same as the overload above, but for methods that take a Callback&lt;T&gt;
		/// instead of a ResultCallback&lt;T&gt;.
		/// </summary>
		static Task<Result<T>> Taskify<T>(Action<Callback<T>> resultcb) {
			var tcs = new TaskCompletionSource<Result<T>>();
			resultcb(r => tcs.SetResult(r));
			return tcs.Task;
		}

		public static Task<Base.Result<Broker.Api.Work>> GetWork(this Broker.Api.Library library, long workid, Broker.Api.GetWorkMode mode) {
			return Taskify<Broker.Api.Work>(cb_result => library.GetWork(workid, mode, cb_result));
		}

		public static Task<Base.Result<Broker.Api.Performer>> GetPerformer(this Broker.Api.Library library, long performerid, Broker.Api.GetPerformerMode mode) {
			return Taskify<Broker.Api.Performer>(cb_result => library.GetPerformer(performerid, mode, cb_result));
		}

		public static Task<Base.Result<Broker.Api.PerformanceLite>> GetPerformanceLite(this Broker.Api.Library library, long performanceid) {
			// Converts the long id with TinySooid.Get into LibraryPerformanceId. The Sooid
			// overload below sets the id directly.
			return Taskify<Broker.Api.PerformanceLite>(cb_result => library.GetPerformanceLite(new Broker.Api.PersistentPerformanceId {
				LibraryPerformanceId = TinySooid.Get(performanceid) }, cb_result));
		}

		public static Task<Base.Result<Broker.Api.PerformanceLite>> GetPerformanceLite(this Broker.Api.Library library, Sooid performanceid) {
			return Taskify<Broker.Api.PerformanceLite>(cb_result => library.GetPerformanceLite(new Broker.Api.PersistentPerformanceId {
				LibraryPerformanceId = performanceid }, cb_result));
		}

		/// <summary>
		/// langPreferences defaults to null and is passed through unchanged.
		/// </summary>
		public static Task<Base.Result<Broker.Api.DataList<Broker.Api.ListenLaterItem>>> GetListenLater(this Broker.Api.Library library, Broker.Api.Profile profile, IList<string> langPreferences = null) {
			return Taskify<Broker.Api.DataList<Broker.Api.ListenLaterItem>>(cb_result => library.GetListenLater(profile, langPreferences, cb_result));
		}
	}
}
