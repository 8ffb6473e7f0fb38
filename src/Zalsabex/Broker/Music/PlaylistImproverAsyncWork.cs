using System;
using System.Threading.Tasks;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	///     Awaits the given work and hands any exception it throws to onError.
	/// </summary>
	internal static class PlaylistImproverAsyncWork
	{
		/// <summary>
		/// Exceptions thrown by work, including cancellation exceptions, are caught and handed to
		/// onError, so the returned task always completes without faulting. An exception thrown by
		/// onError itself is not caught.
		/// </summary>
		public static async Task Run(Func<Task> work, Action<Exception> onError)
		{
			try
			{
				await work();
			}
			catch (Exception exception)
			{
				onError(exception);
			}
		}
	}
}
