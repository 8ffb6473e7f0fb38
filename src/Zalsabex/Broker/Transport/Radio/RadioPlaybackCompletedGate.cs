namespace Zalsabex.Broker.Transport.Radio
{
	/// <summary>
	/// Mutable struct: it must be held in a field and called in place, since a copy keeps its own
	/// flag.
	/// </summary>
	internal struct RadioPlaybackCompletedGate
	{
		private bool _errorReported;

		public void NotifyStartedPlaying()
		{
			_errorReported = false;
		}

		/// <summary>PlaybackCompleted(IsError): first call after a successful start reports; further errors are ignored.</summary>
		public bool ShouldReport(bool iserror)
		{
			if (!iserror)
			{
				_errorReported = false;
				return true;
			}
			// Consecutive errors report only once until a success or a new start clears the flag.
			if (_errorReported)
			{
				return false;
			}
			_errorReported = true;
			return true;
		}
	}
}
