/*
 * One file search hit: the track, its user-facing path and directory, file metadata, an
 * always-present ImportDate and an optional ModificationTime.
 */
#region Using directives

using System;
using Zalsabex.Broker.Remoting;

#endregion

namespace Zalsabex.Broker.Api;

[ByVal]
public sealed class FileSearchResult
{
    public TrackLite Track { get; set; }

    public DateTime? ModificationTime { get; set; }
    public DateTime ImportDate { get; set; }

    public string UserVisiblePath { get; set; }
    public string UserVisibleDirectory { get; set; }

    public FileMetadata FileMetadata { get; set; }
}
