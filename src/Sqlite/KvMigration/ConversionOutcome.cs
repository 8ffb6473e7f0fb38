using System;
using System.Linq;

namespace Sqlite.KvMigration
{
    /// <summary>
    /// The outcome of one run of this conversion, recorded once the run has ended.
    /// </summary>
    sealed class ConversionOutcome
    {
        /// <summary>
        /// Final result, mapped from the detailed failure kind.
        /// </summary>
        public ConversionResult Result => Failure switch
        {
            ConversionFailure.None => ConversionResult.Migrated,
            ConversionFailure.TooLittleSpace or ConversionFailure.PathTooLong => ConversionResult.Refused,
            _ => ConversionResult.Failed
        };

        /// <summary>
        /// The detailed reason this result was reached
        /// </summary>
        public ConversionFailure Failure = ConversionFailure.Other;

        /// <summary>
        /// The human-readable account of the run
        /// </summary>
        public string Message;

        /// <summary>
        /// The space the conversion estimated it needs
        /// </summary>
        public long RequiredBytes;

        /// <summary>
        /// The space estimated to be available, alongside <see cref="RequiredBytes"/>
        /// </summary>
        public long AvailableBytes;

        /// <summary>
        /// The entries the main table ended up holding
        /// </summary>
        public long Entries;

        /// <summary>
        /// How long the whole run took
        /// </summary>
        public TimeSpan Elapsed;
    }
}
