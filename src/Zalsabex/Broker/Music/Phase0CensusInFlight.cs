using System.Collections.Generic;
using Base;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// One census run at a time, per process and per library: a second trigger
	/// at the same epoch while the first is still running is refused.
	/// </summary>
	internal static class Phase0CensusInFlight
	{
		private static readonly object _lock = new object();

		// Library to epochs that are running against it. Libraries are compared
		// by reference identity.
		private static readonly Dictionary<object, HashSet<int>> _epochs =
				new Dictionary<object, HashSet<int>>(new LibraryReferenceComparer());

		/// <summary>
		/// Claim <paramref name="epoch"/> against <paramref name="library"/> and report
		/// whether the caller should run.
		/// </summary>
		/// <param name="library">The library whose census this is.</param>
		/// <param name="epoch">What is being measured.</param>
		public static bool TryStart(object library, int epoch)
		{
			lock (_lock)
			{
				HashSet<int> running;
				// Each library gets its own set of epochs, so the same epoch can run at once for
				// two different libraries.
				if (! _epochs.TryGetValue(library, out running))
				{
					running = new HashSet<int>();
					_epochs.Add(library, running);
				}

				// HashSet.Add returns false for an epoch already claimed, and that is the refusal.
				return running.Add(epoch);
			}
		}

		/// <summary>
		/// Releases the <paramref name="epoch"/> claimed against
		/// <paramref name="library"/>.
		/// </summary>
		public static void Complete(object library, int epoch)
		{
			lock (_lock)
			{
				HashSet<int> running;
				// Completing an unclaimed pair is a no-op, so a stray Complete cannot throw.
				if (! _epochs.TryGetValue(library, out running))
					return;

				running.Remove(epoch);
				// Empty sets are removed so the static map does not keep finished libraries alive.
				if (running.Count == 0)
					_epochs.Remove(library);
			}
		}

		// Compares libraries by reference identity.
		private sealed class LibraryReferenceComparer : IEqualityComparer<object>
		{
			public bool Equals(object left, object right)
			{
				return ReferenceEquals(left, right);
			}

			public int GetHashCode(object value)
			{
				// The identity hash matches the ReferenceEquals equality, even when a library type
				// overrides GetHashCode.
				return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(value);
			}
		}
	}
}
