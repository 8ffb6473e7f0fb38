namespace Zalsabex.Broker
{
    /// <summary>
    /// The current account token as the account's service proxies see it: they read it, check that
    /// a reply was built with the token still installed, and clear it only while it is still the
    /// one they sent.
    /// </summary>
    internal interface IAccountToken
    {
	string Value { get; }
	bool IsHeld(string sent);
	bool ClearIfHeld(string sent);
    }
}
