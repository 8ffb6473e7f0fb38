/*
 * Sequence token for an asynchronous start: BeginStart issues a new token, and FinishIfCurrent
 * accepts it only if nothing has moved the sequence since. Stop or Pause during preparation
 * increments the sequence, so the pending start's finish is rejected. A pause during preparation
 * is remembered, so UnpauseStarts returns true even when not streaming.
 */
namespace Zalsabex.Broker.Transport
{
	internal sealed class AirPlayStartGate
	{
		private int _seq;

		private bool _preparing;

		private bool _paused_while_preparing;

		public int Current => _seq;

		public bool IsCurrent(int token)
		{
			return token == _seq;
		}

		public bool Preparing => _preparing;

		public bool PausedWhilePreparing => _paused_while_preparing;

		public int BeginStart()
		{
			_preparing = true;
			_paused_while_preparing = false;
			return ++_seq;
		}

		public bool FinishIfCurrent(int start)
		{
			if (start != _seq)
			{
				return false;
			}
			_preparing = false;
			return true;
		}

		/// <summary>
		/// Always clears the paused-while-preparing flag, but invalidates the token only if a start
		/// is still preparing.
		/// </summary>
		public void Stop()
		{
			_paused_while_preparing = false;
			if (_preparing)
			{
				_seq++;
				_preparing = false;
			}
		}

		public void Pause()
		{
			if (_preparing)
			{
				_seq++;
				_preparing = false;
				_paused_while_preparing = true;
			}
		}

		public bool UnpauseStarts(bool streaming)
		{
			if (!streaming)
			{
				return _paused_while_preparing;
			}
			return true;
		}
	}
}
