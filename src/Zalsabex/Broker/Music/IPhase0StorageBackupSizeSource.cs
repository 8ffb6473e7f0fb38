namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Where the phase 0 census reads the size of the storage backups from.
	/// </summary>
	internal interface IPhase0StorageBackupSizeSource
	{
		Phase0StorageBackupSize Read();
	}
}
