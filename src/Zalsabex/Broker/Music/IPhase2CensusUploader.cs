using System.Collections.Generic;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Uploads a phase 2 census snapshot: start, one call per batch, complete.
	/// </summary>
	internal interface IPhase2CensusUploader
	{
		Phase2UploadResult Start(Phase2CensusIdentity id, int censusEpoch, string target);
		Phase2UploadResult UploadBatch(string token, string snapshotId, int batchIndex, byte[] gzipBody, string sha256Hex);
		Phase2UploadResult Complete(string token, string snapshotId, int batchCount, long rowCount, long filesOpened, long filesSkipped, IReadOnlyDictionary<string, long> skippedByReason);
	}
}
