/*
 * Tracks the one in-flight attempt together with a counter bumped on every Begin and Cancel, so a
 * generation read while idle identifies a single idle period.
 */
using System;
using System.Threading;

namespace Zalsabex.Broker
{
    // The generation only increments.
    internal sealed class GenerationSlot<T> where T : class
    {
	T _current;
	long _generation;

	public T Current => Volatile.Read(ref _current);

	public bool IsPending => Volatile.Read(ref _current) != null;

	public long? IdleGeneration
	{
	    get
	    {
		var generation = Volatile.Read(ref _generation);
		// Returns null while an attempt is in flight, so a caller only ever gets a generation
		// taken between attempts.
		if (Volatile.Read(ref _current) != null) return null;
		return generation;
	    }
	}

	public void Begin(T attempt)
	{
	    ArgumentNullException.ThrowIfNull(attempt, nameof(attempt));

	    Volatile.Write(ref _current, attempt);
	    Interlocked.Increment(ref _generation);
	}

	public bool IsCurrent(T attempt)
	    => attempt != null && ReferenceEquals(Volatile.Read(ref _current), attempt);

	// Clears the slot only if this attempt still holds it.
	public void Clear(T attempt)
	{
	    if (attempt == null) return;

	    // Compare-exchange leaves a newer attempt in place if one has already replaced this one.
	    Interlocked.CompareExchange(ref _current, null, attempt);
	}

	public void Cancel()
	{
	    Volatile.Write(ref _current, null);
	    Interlocked.Increment(ref _generation);
	}
    }
}
