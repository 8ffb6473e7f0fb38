using Base;

namespace Zalsabex.BitsManagement.Editor;

/// <summary>One remote-settings frame, decoded from the wire.</summary>
/// <remarks>
/// <para>
/// <see cref="Name"/> names the frame, <see cref="Body"/> carries the payload and <see cref="IsFinal"/>
/// marks the last frame.
/// </para>
/// </remarks>
public readonly record struct BitsRemoteFrame(string Name, JDictionary Body, bool IsFinal)
{
	/// <summary>
	/// Whether the frame is a successful reply: <c>Success</c>, <c>Subscribed</c> or <c>Changed</c>.
	/// </summary>
	public bool Ok => Name is "Success" or "Subscribed" or "Changed";
}
