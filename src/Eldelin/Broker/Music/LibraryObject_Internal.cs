/*
 * Defines 16-bit flag sets that pack the boolean state of library albums and performers.
 */
using System;

namespace Eldelin.Broker.Music
{
    [Flags]
    internal enum LibraryAlbumFlags : ushort
    {
        None = 0x0,
        ContainsExplicitContent = 0x1,
        IsPick = 0x2,
        IsIdentified = 0x4,
        /// <summary>
        /// Bit 0x8 is skipped here, as is 0x200 below. Each flag is a single bit, so any
        /// combination fits in one ushort.
        /// </summary>
        IdentificationInProgress = 0x10,
        IsLocalMetadata = 0x20,
        TracksAreSorted = 0x40,
        IsExportSupported = 0x80,
        IsPrimaryVersion = 0x100,
        IsVariousArtists = 0x400,
        AdditionalImagesInProgress = 0x800,
        IsMixedFormats = 0x1000,
        IsLive = 0x2000,
        IsCompilation = 0x4000,
        /// <summary>
        /// 0x8000 is the top bit of a ushort, so no higher album flag can be added.
        /// </summary>
        IsBootleg = 0x8000
    }

    [Flags]
    internal enum LibraryPerformerFlags : ushort
    {
        None = 0x0,
        IsIdentified = 0x1,
        IsLocalMetadata = 0x8,
        MainAlbumsAreSorted = 0x10,
        IsExportSupported = 0x20,
        IsVariousArtists = 0x80,
        IsSoundtrack = 0x100,
        IsComposerExportSupported = 0x200,
        IsUnknownComposer = 0x400,
        IsNameOnly = 0x800
    }
}
