namespace Zalsabex.BitsManagement.Editor;

/// <summary>Collects the replies of a write fanned out across several peers into one answer.</summary>
/// <remarks>
/// <para>
/// The answer waits for every peer and reports true only if all of them applied; replies after the
/// last one are ignored.
/// </para>
/// </remarks>
public sealed class BitsWriteAnswer
{
	private readonly Action<bool> _answered;
	private readonly object _gate = new();
	private int _remaining;
	private bool _applied = true;

	public BitsWriteAnswer(int targets, Action<bool> answered)
	{
		// At least one target is required; with zero the answer could never fire.
		ArgumentOutOfRangeException.ThrowIfLessThan(targets, 1);
		ArgumentNullException.ThrowIfNull(answered);
		_remaining = targets;
		_answered = answered;
	}

	/// <summary>One target's reply; the last one through fires the answer.</summary>
	public void Answer(bool applied)
	{
		bool all;
		lock (_gate)
		{
			// Replies past the expected count are dropped, so the callback fires at most once.
			if (_remaining == 0) return;
			// A single false makes the combined answer false: with three targets replying true,
			// false, true, the answer is false.
			_applied &= applied;
			if (--_remaining > 0) return;
			all = _applied;
		}

		// The callback runs outside the lock, so it may re-enter or block without holding the
		// gate.
		_answered(all);
	}
}
