namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Its Drops bits were renamed to Essentials bits; the group declares no keys.
/// </summary>
[BitGroup("zalsabex.client")]
public interface IClientDropsBits : ITypedBitGroup
{
}
