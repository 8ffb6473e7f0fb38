/*
 * Tracks members that must stay excluded, each with a mark recording when it was kept out and
 * whether it must first disappear. Seen is called on each sighting and releases a member only
 * after the 20-second Settle has passed and the member is not advertising a session. A released
 * member's mark is removed and Seen returns true; Allow removes a mark at once.
 */
using System;
using System.Collections.Generic;

namespace Zalsabex.Broker.Transport
{
	internal sealed class AirPlayKeptOut<T>
	{
		private sealed class Mark
		{
			public DateTime Since;

			public bool UntilGone;

			public DateTime? GoneAt;
		}

		internal static readonly TimeSpan Settle = TimeSpan.FromSeconds(20.0);

		private readonly Dictionary<T, Mark> _marks = new Dictionary<T, Mark>();

		public IReadOnlyCollection<T> Members => _marks.Keys;

		public bool Contains(T member)
		{
			return _marks.ContainsKey(member);
		}

		public void KeepOut(T member, DateTime now, bool untilGone = false)
		{
			_marks[member] = new Mark
			{
				Since = now,
				UntilGone = untilGone
			};
		}

		public void Allow(T member)
		{
			_marks.Remove(member);
		}

		public void Gone(T member, DateTime now)
		{
			if (_marks.TryGetValue(member, out Mark value))
			{
				value.GoneAt = now;
			}
		}

		/// <summary>
		/// For until-gone marks, the member must be reported Gone and then seen 20 s or more later.
		/// A sighting sooner clears GoneAt, so the wait starts again from the next Gone; for
		/// example, gone at t=0 and seen at t=5 returns false and resets.
		/// </summary>
		public bool Seen(T member, bool advertisesSession, DateTime now)
		{
			if (!_marks.TryGetValue(member, out Mark value))
			{
				return false;
			}
			if (value.UntilGone)
			{
				if (value.GoneAt is not DateTime dateTime)
				{
					return false;
				}
				if (now - dateTime < Settle)
				{
					value.GoneAt = null;
					return false;
				}
			}
			else if (now - value.Since < Settle)
			{
				return false;
			}
			if (advertisesSession)
			{
				return false;
			}
			return _marks.Remove(member);
		}
	}
}
