namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Policy for running the Phase 0 census: run while a census epoch
	/// lacks an acknowledged completion, suppress once it has. A disabled gate
	/// never runs.
	///
	/// The completion marker is read through IPhase0CensusMarkerStore; the
	/// production store is RegistryPhase0CensusMarkerStore.
	/// </summary>
	internal readonly struct Phase0CensusGate
	{
		public bool Enabled { get; }
		public int Epoch { get; }
		public string Target { get; }

		public Phase0CensusGate(bool enabled, int epoch, string target = "stable")
		{
			Enabled = enabled;
			Epoch = epoch;
			// Any target other than exactly "test", including null or "Test", becomes "stable".
			Target = target == "test" ? "test" : "stable";
		}

		public static Phase0CensusGate CaptureBytesCensus()
		{
			// The byte census also carries the storage backup-size measurement, so
			// it is disabled only when both are off.
			return new Phase0CensusGate(
				Phase0CensusBits.BytesCensusEnabled() || Phase0CensusBits.StorageBackupSizeCensusEnabled(),
				Phase0CensusBits.ConfiguredEpoch(),
				"stable");
		}

		/// <summary>
		/// The byte census gate with its target read from the configuration,
		/// logging through the given logger.
		/// </summary>
		public static Phase0CensusGate CaptureBytesCensus(IPhase0CensusLogger log)
		{
			return new Phase0CensusGate(
				Phase0CensusBits.BytesCensusEnabled() || Phase0CensusBits.StorageBackupSizeCensusEnabled(),
				Phase0CensusBits.ConfiguredEpoch(),
				Phase0CensusBits.ConfiguredTarget(log));
		}

		/// <summary>
		/// The gate for the storage backup-size measurement only. Its target is
		/// always stable.
		/// </summary>
		public static Phase0CensusGate CaptureStorageBackupSizeCensus()
		{
			return new Phase0CensusGate(
				Phase0CensusBits.StorageBackupSizeCensusEnabled(),
				Phase0CensusBits.ConfiguredEpoch(),
				"stable");
		}

		/// <summary>
		/// Under this policy collection runs until the epoch is acknowledged, then
		/// stops. Once the marker proves the epoch done, only a different epoch
		/// turns the collector back on.
		/// </summary>
		public bool ShouldRun(Phase0CensusMarker marker)
		{
			// A disabled gate returns false even when the marker would leave the epoch due.
			if (! Enabled)
				return false;

			// The suppression decision lives on the marker so there is one place it
			// can be asked.
			return ! marker.ProvesCompletedAt(Epoch);
		}
	}
}
