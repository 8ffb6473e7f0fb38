/*
 * Exposes one flag, looked up by its key once when the type initializes, as a read-only bool, and
 * passes change subscriptions straight through to that flag.
 */
using A = Zalsabex.BitsManagement.Bits;
using B = Zalsabex.BitsManagement.Bit;

namespace Zalsabex.Client.Models;

public static class BoxSetsBit
{
// Public members:

	public static bool Enabled
	{
		get { return _bit.GetBool(true); }
	}

	public static event System.Action<B> Changed
	{
		add{ _bit.Changed += value;}
		remove{ _bit.Changed -= value;}
	}

// Private members:

	private static readonly B _bit = A.Get("zalsabex.client.boxsets.prod");
} // class BoxSetsBit
