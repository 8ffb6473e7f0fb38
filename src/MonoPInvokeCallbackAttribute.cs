/// <summary>
/// Marks a static method that native code calls back through a delegate of the given type. Mono's
/// ahead-of-time compiler looks for an attribute of this name, in any namespace, to make such a
/// method callable from native code; the .NET runtime needs no mark and ignores it. Declared once
/// here for the decoders (src/Meltelio) and the media file reader (src/Zalsabex/Media).
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Method)]
public sealed class MonoPInvokeCallbackAttribute : System.Attribute
{
	public MonoPInvokeCallbackAttribute(System.Type type)
	{
		DelegateType = type;
	}

	public System.Type DelegateType { get; }
}
