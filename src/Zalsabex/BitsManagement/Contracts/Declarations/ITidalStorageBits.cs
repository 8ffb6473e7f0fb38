/*
 * Declares the Tidal sync version; any mismatch with the stored value forces a full sync, so
 * changing the default from 8 forces one everywhere 8 is stored.
 */
namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.storage.tidal")]
public interface ITidalStorageBits : ITypedBitGroup
{
	[Bit("must be an integer. if at startup this doesn't match a value saved in the database, we will ignore timestamps and do a full sync of all Tidal objects. set to 0 to force any particular user to sync")]
	int SyncVersion { get => 8; }
}
