using Base;

namespace Zalsabex.BitsManagement.Editor;

/// <summary>One bit as the service reported it.</summary>
/// <remarks>
/// <para>
/// <see cref="State"/> carries the value the service is holding and the provenance that produced it;
/// <see cref="Overridden"/> says whether the service holds an override for the bit.
/// </para>
/// </remarks>
public readonly record struct BitsRemoteState(BitState State, bool Overridden);
