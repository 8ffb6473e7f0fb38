using System;
using System.Linq;

namespace Sqlite.KvMigration
{
    /// <summary>
    /// The detailed reason a conversion did or did not reach the Migrated verdict.
    /// </summary>
    enum ConversionFailure
    {
        /// <summary>
        /// No failure to report; the conversion produced a usable result.
        /// </summary>
        None,

        /// <summary>
        /// The conversion declined to proceed.
        /// </summary>
        Refused,

        /// <summary>
        /// The conversion started but could not finish.
        /// </summary>
        Failed,

        /// <summary>
        /// Any other reason.
        /// </summary>
        Other
    }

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
            ConversionFailure.Refused or ConversionFailure.Failed => ConversionResult.Refused,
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
