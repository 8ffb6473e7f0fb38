namespace Base
{
	/// <summary>
	/// Which window scale factors (device pixels per engine unit) can be used: a positive, finite
	/// one. Anything else falls back to 1.
	/// </summary>
	public static class ScaleFactor
	{
		public static bool IsUsable(float scalefactor) => scalefactor > 0 && float.IsFinite(scalefactor);

		public static float Usable(float scalefactor) => IsUsable(scalefactor) ? scalefactor : 1.0f;
	}
}
