/*
 * Asks a set of members to prepare and decides only once how to start. Once at least one member is
 * ready, playback starts when all have answered, or otherwise after a grace period scheduled
 * through afterGrace, using whoever is ready by then. Members that prepare after the start go to
 * onJoined. If none prepare, onNonePrepared reports whether any refused. Decisions are made under
 * a lock, and the callbacks run after it is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Transport
{
	internal sealed class AirPlayPrepareRound<T>
	{
		private readonly object _lock = new object();

		private readonly Action<List<T>> _onPrepared;

		private readonly Action<T> _onJoined;

		private readonly Action<bool> _onNonePrepared;

		private readonly Action<Action> _afterGrace;

		private readonly List<T> _prepared = new List<T>();

		private int _remaining;

		private bool _asking = true;

		private bool _waiting;

		private bool _started;

		private bool _alerted;

		private AirPlayPrepareRound(int members, Action<List<T>> onPrepared, Action<T> onJoined, Action<bool> onNonePrepared, Action<Action> afterGrace)
		{
			// The extra count is Ask's own closing answer, sent after every ask call returns, so
			// answers that arrive inside ask cannot trigger a decision early.
			_remaining = members + 1;
			_onPrepared = onPrepared;
			_onJoined = onJoined;
			_onNonePrepared = onNonePrepared;
			_afterGrace = afterGrace;
		}

		public static void Ask(IReadOnlyCollection<T> members, Action<AirPlayPrepareRound<T>, T> ask, Action<List<T>> onPrepared, Action<bool> onNonePrepared, Action<Action> afterGrace, Action<T> onJoined = null)
		{
			AirPlayPrepareRound<T> round = new AirPlayPrepareRound<T>(members.Count, onPrepared, onJoined, onNonePrepared, afterGrace);
			foreach (T member in members)
			{
				ask(round, member);
			}
			// The closing answer clears _asking and uses up the extra count; with zero members it
			// is the only answer, leading to onNonePrepared(false).
			round.Answer(delegate
			{
				round._asking = false;
			}, default(T), prepared: false);
		}

		public void Prepared(T member)
		{
			Answer(delegate
			{
				_prepared.Add(member);
			}, member, prepared: true);
		}

		public void Failed()
		{
			Action @record = delegate
			{
			};
			Answer(@record, default(T), prepared: false);
		}

		public void Refused()
		{
			Answer(delegate
			{
				_alerted = true;
			}, default(T), prepared: false);
		}

		private void Answer(Action record, T member, bool prepared)
		{
			Action action;
			lock (_lock)
			{
				record();
				_remaining--;
				action = Locked_Next(member, prepared, graceOver: false);
			}
			action?.Invoke();
		}

		private void GraceOver()
		{
			Action action;
			lock (_lock)
			{
				action = Locked_Next(default(T), prepared: false, graceOver: true);
			}
			action?.Invoke();
		}

		private Action Locked_Next(T member, bool prepared, bool graceOver)
		{
			if (_asking)
			{
				return null;
			}
			// After the start, only late successes matter and go to onJoined; late failures,
			// refusals and the grace timer are ignored.
			if (_started)
			{
				if (!prepared || _onJoined == null)
				{
					return null;
				}
				return delegate
				{
					_onJoined(member);
				};
			}
			// Example: 3 members, 2 prepared and 1 outstanding waits; when grace ends, playback
			// starts with those 2.
			if (_prepared.Count > 0 && (_remaining == 0 | graceOver))
			{
				_started = true;
				List<T> start = _prepared.ToList();
				return delegate
				{
					_onPrepared(start);
				};
			}
			if (_prepared.Count > 0)
			{
				// Only the first answer that finds a prepared member schedules the grace timer;
				// later answers wait on it.
				if (_waiting)
				{
					return null;
				}
				_waiting = true;
				return delegate
				{
					_afterGrace(GraceOver);
				};
			}
			// With nobody prepared, nothing happens until every answer is in; a single refusal
			// among them makes onNonePrepared receive true.
			if (_remaining != 0)
			{
				return null;
			}
			bool alerted = _alerted;
			return delegate
			{
				_onNonePrepared(alerted);
			};
		}
	}
}
