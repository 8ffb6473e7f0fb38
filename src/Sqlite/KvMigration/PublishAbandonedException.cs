using System;

namespace Sqlite.KvMigration
{
    /// <summary>
    /// Raised when publishing the converted data has been abandoned.
    /// </summary>
    sealed class PublishAbandonedException : Exception
    {
        /// <summary>
        /// Only the message is kept; no inner exception is passed through.
        /// </summary>
        public PublishAbandonedException(string message) : base(message)
        {
        }
    }
}
