/*
 * Builds the JSON dictionary that is posted as one census report. It holds per-format count and
 * byte pairs, auxiliary file totals, an optional storage backup-size block, and the study, target,
 * machine and epoch fields.
 */
using Base;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Serializes a Phase0CensusReport into the wire shape. No file path appears:
	/// the format buckets carry <c>count</c> and <c>bytes</c> only.
	/// </summary>
	internal static class Phase0CensusPayload
	{
		public static JDictionary Of(Phase0CensusReport report)
		{
			var formats = new JDictionary();
			// Indices 0 through 10 are cast to Phase0FormatBucket, so exactly eleven buckets are
			// written, each under its own key.
			for (int f = 0; f < 11; ++f)
			{
				var format = (Phase0FormatBucket)f;
				formats[Phase0FormatBuckets.KeyOf(format)] = new JDictionary
				{
					{ "count", report.Totals.CountOf(format) },
					{ "bytes", report.Totals.BytesOf(format) },
				};
			}

			var aux = new JDictionary
			{
				{ "file_count", report.Totals.AuxFileCount },
				{ "bytes", report.Totals.AuxBytes },
				{ "file_count_image", report.Totals.AuxFileCountImage },
				{ "bytes_image", report.Totals.AuxBytesImage },
				{ "file_count_document", report.Totals.AuxFileCountDocument },
				{ "bytes_document", report.Totals.AuxBytesDocument },
			};

			// Null rather than zero is the not-measured answer here.
			var storageBackupSize = report.StorageBackupSize.IsMeasured
				? new JDictionary
				{
					{ "total_bytes", report.StorageBackupSize.TotalBytes },
					{ "ignored_bytes", report.StorageBackupSize.IgnoredBytes },
				}
				: null;

			// layout_version is fixed at 2, and storage_backup_size is added even when its value
			// is null.
			return new JDictionary
			{
				{ "study_id", Phase0CensusEndpoint.StudyId },
				{ "target", report.Target },
				{ "machine_id", report.Identity.MachineId },
				{ "census_epoch", report.CensusEpoch },
				{ "layout_version", 2 },
				{ "local_track_count", report.Totals.LocalTrackCount },
				{ "local_audio_bytes", report.Totals.LocalAudioBytes },
				{ "formats", formats },
				{ "aux", aux },
				{ "storage_backup_size", storageBackupSize },
			};
		}
	}
}
