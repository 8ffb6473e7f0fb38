/*
 * Machine identity for mobile platforms: no stored identifier is read or written, and no physical
 * addresses are reported; only the OS identifier is left to subclasses.
 */
namespace Zalsabex.AppEnvironmentPlatform.Shared;

public abstract class MobileMachineIdentityBase : IMachineIdentity
{
    protected MobileMachineIdentityBase() { }

    public abstract Guid? GetOSIdentifier();
    public string? ReadStoredIdentifier() => null;
    public void WriteStoredIdentifier(string addressOrGuid) {}
    public IEnumerable<string> GetPhysicalAddresses() => Array.Empty<string>();
}
