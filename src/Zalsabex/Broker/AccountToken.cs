using System.Threading;

namespace Zalsabex.Broker
{
    /// <summary>
    /// Holds the current account token; every write happens under _lock so installs, refreshes and
    /// clears cannot interleave.
    /// </summary>
    internal sealed class AccountToken<TAttempt> : IAccountToken where TAttempt : class
    {
	readonly GenerationSlot<TAttempt> _logins;
	readonly Lock _lock = new();
	string _value;

	// Counts revocations (Revoke); checked under _lock.
	long _revocations;

	public AccountToken(GenerationSlot<TAttempt> logins) => _logins = logins;

	public string Value => Volatile.Read(ref _value);

	// Tests that the token a response was built with is still the one installed now.
	public bool IsHeld(string sent)
	    => sent != null && sent == Value;

	public bool Install(TAttempt login, string token)
	{
	    lock (_lock)
	    {
		// Only the login attempt still holding the slot may install; a superseded or cancelled one
		// is refused.
		if (!_logins.IsCurrent(login)) return false;

		Volatile.Write(ref _value, token);
		return true;
	    }
	}

	public sealed class RefreshTicket
	{
	    internal RefreshTicket(long generation, long revocations)
	    {
		Generation = generation;
		Revocations = revocations;
	    }
	    internal long Generation { get; }
	    internal long Revocations { get; }
	}

	// Returns null while a Login is in flight.
	public RefreshTicket BeginRefresh()
	{
	    lock (_lock)
	    {
		// A null generation means a login is pending, so no refresh may start.
		var generation = _logins.IdleGeneration;
		if (generation == null) return null;

		return new RefreshTicket(generation.Value, _revocations);
	    }
	}

	public bool IsCurrent(RefreshTicket ticket)
	{
	    lock (_lock) return _IsCurrent(ticket);
	}

	/// <summary>
	/// A ticket stays valid only if no Revoke happened and no login began or was cancelled since it
	/// was issued.
	/// </summary>
	bool _IsCurrent(RefreshTicket ticket)
	    => ticket.Revocations == _revocations && _logins.IdleGeneration == ticket.Generation;

	public bool Reinstall(RefreshTicket ticket, string token)
	{
	    lock (_lock)
	    {
		if (!_IsCurrent(ticket)) return false;

		Volatile.Write(ref _value, token);
		return true;
	    }
	}

	// Clears only if the token the caller actually sent is still held, and reports whether it did.
	public bool ClearIfHeld(string sent)
	{
	    lock (_lock)
	    {
		// A response sent with an older token must not wipe a newer one.
		if (sent == null || sent != _value)
		    return false;

		Volatile.Write(ref _value, null);
		_revocations++;
		return true;
	    }
	}

	public void Revoke()
	{
	    lock (_lock)
	    {
		Volatile.Write(ref _value, null);
		_revocations++;
	    }
	}
    }
}
