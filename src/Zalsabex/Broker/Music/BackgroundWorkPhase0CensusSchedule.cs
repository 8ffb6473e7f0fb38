using System;
using Zalsabex;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Reads the user's background-work window and settings from the live core,
	/// through its State: IsWithinUserBackgroundUpdateTimeWindow,
	/// Settings.BackgroundWork* and the BackgroundWork facade. Nothing here writes.
	/// </summary>
	internal sealed class BackgroundWorkPhase0CensusSchedule : IPhase0CensusSchedule
	{
		private readonly State _state;
		private readonly Func<DateTime> _now;

		public BackgroundWorkPhase0CensusSchedule(State state)
			: this(state, () => DateTime.Now) { }

		/// <summary>
		/// Injection point for tests: the schedule's arithmetic with a fixed clock.
		/// </summary>
		public BackgroundWorkPhase0CensusSchedule(State state, Func<DateTime> now)
		{
			_state = state;
			_now = now;
		}

		public bool SchedulingEnabled
		{
			get { return _state.BackgroundWork.BackgroundWorkSchedulingEnabled; }
		}

		public bool SchedulingDisabledByUser
		{
			get { return _state.Settings.BackgroundWorkSchedulingDisabled; }
		}

		public bool IsWithinWindow
		{
			get { return _state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow; }
		}

		public TimeSpan WindowStart
		{
			get { return _state.Settings.BackgroundWorkScheduledStart; }
		}

		/// <summary>
		/// The next scheduled run. Today's window start while it is still ahead,
		/// otherwise tomorrow's: a window that has already opened waits for
		/// tomorrow rather than producing a negative countdown.
		/// </summary>
		public DateTime NextWindowOpen
		{
			get
			{
				DateTime now = _now();
				DateTime today = now.Date.Add(WindowStart);
				// Example: start 02:00 at 01:30 gives today 02:00; at exactly 02:00 or later it
				// gives tomorrow 02:00.
				return now.TimeOfDay < WindowStart ? today : today.AddDays(1);
			}
		}
	}
}
