using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Zendazo.Api
{
	/// <summary>
	/// Dispatches work to the main thread and returns a task that completes
	/// when the work is processed (either by drain or timeout).
	/// </summary>
	public sealed class MainLoopDispatcher
	{
		sealed class WorkItem
		{
			public System.Func<object> Work;
			public System.Action<object, System.Exception> Complete;
			public int Cancelled;
		}

		readonly ConcurrentQueue<WorkItem> _queue = new ConcurrentQueue<WorkItem>();

		/// <summary>
		/// Enqueues work to run on the main thread and returns a task
		/// that completes with the work's return value.
		/// If the main thread doesn't process the item within the timeout,
		/// the task throws a TimeoutException.
		/// </summary>
		public Task<T> ExecuteAsync<T>(System.Func<T> work, int timeoutSeconds = 5)
		{
			return ExecuteAsync(work, System.TimeSpan.FromSeconds(timeoutSeconds));
		}

		/// <summary>
		/// Enqueues work to run on the main thread and returns a task
		/// that completes with the work's return value.
		/// If the main thread doesn't process the item within the timeout,
		/// the task throws a TimeoutException.
		/// </summary>
		public async Task<T> ExecuteAsync<T>(System.Func<T> work, System.TimeSpan timeout)
		{
			// Continuations run off the main thread, so awaiting code never executes inside Drain.
			var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);

			var item = new WorkItem
			{
				Work = () => work(),
				Complete = (result, ex) =>
				{
					if (ex != null)
						tcs.TrySetException(ex);
					else
						tcs.TrySetResult((T)result);
				}
			};

			_queue.Enqueue(item);

			using var cts = new CancellationTokenSource(timeout);
			// Disposing the registration once the await finishes means a late timeout cannot fire
			// after the result is set.
			using var registration = cts.Token.Register(() =>
			{
				Volatile.Write(ref item.Cancelled, 1);
				tcs.TrySetException(new System.TimeoutException($"Main loop did not process request within {timeout.TotalSeconds} seconds"));
			});

			return await tcs.Task;
		}

		/// <summary>
		/// Called from the main thread to process all queued work.
		/// </summary>
		public void Drain()
		{
			while (_queue.TryDequeue(out var item))
			{
				try
				{
					// Timed-out items are dropped unrun, but an item already running when the
					// timeout fires still runs to completion.
					if (Volatile.Read(ref item.Cancelled) != 0) continue;
					item.Complete(item.Work(), null);
				}
				catch (System.Exception ex)
				{
					// Exceptions from Work go to the caller's task; Drain keeps processing the
					// rest of the queue.
					item.Complete(null, ex);
				}
			}
		}
	}
}
