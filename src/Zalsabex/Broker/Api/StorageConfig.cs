using Zalsabex.Broker.Remoting;
using System.Collections.Generic;
using Base;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Settings for one watched storage location.
    /// </summary>
    [ByRef]
    public interface StorageConfig
    {
        /// <summary>
        /// Root folder that is scanned.
        /// </summary>
        FileSystemEntry Location { get; }
        /// <summary>
        /// Patterns for paths to skip during import.
        /// </summary>
        IList<string> IgnorePatterns { get; }

        // Do not import itunes files
        bool IgnoreItunes { get; }

        // Do not import playlist files
        bool IgnorePlaylists { get; }

        // Set the rescan delay, in seconds
        int RescanDelay { get; }

        //respect disc background work schedule
        bool RespectBgWorkSchedule { get; }
    }
}
