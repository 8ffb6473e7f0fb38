/*
 * Reads the census bits into an immutable snapshot. Enabled defaults to true and epoch to 10 when
 * a bit has no value. The target is read through CensusTarget, with warnings sent to the logger
 * when one is given. The constructor folds any target other than "test" to "stable".
 */
using System;
using Zalsabex.BitsManagement;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// The census switches as read from bits: whether it runs, which epoch is current and which upload target is used.
    /// </summary>
    internal readonly struct Phase2CensusGate
    {
        public bool Enabled { get; }
        public int Epoch { get; }
        public string Target { get; }

        public Phase2CensusGate(bool enabled, int epoch, string target = "stable")
        {
            Enabled = enabled;
            Epoch = epoch;
            // Ordinal, case-sensitive comparison: "Test", null or "" all become "stable".
            Target = target == "test" ? "test" : "stable";
        }

        public static Phase2CensusGate Capture()
        {
            // This overload never reads the target bit and always yields "stable".
            return new Phase2CensusGate(ReadEnabled(), ReadEpoch(), "stable");
        }

        public static Phase2CensusGate Capture(IPhase2CensusLogger log)
        {
            return new Phase2CensusGate(ReadEnabled(), ReadEpoch(), ReadTarget(log));
        }

        private static bool ReadEnabled()
        {
            return Bits.Get("zalsabex.broker.music.phase2_audio_signature_census_enabled.prod").GetBool(true);
        }

        private static int ReadEpoch()
        {
            return Bits.Get("zalsabex.broker.music.phase2_audio_signature_census_epoch.prod").GetInt(10);
        }

        private static string ReadTarget(IPhase2CensusLogger log)
        {
            Func<string> read = () => Bits.Get("zalsabex.broker.music.census_target.prod").GetString(null);
            // A null logger passes a null warning callback to CensusTarget.
            return CensusTarget.Read(read, log == null ? null : new Action<string>(log.Warning));
        }
    }
}
