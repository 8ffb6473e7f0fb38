/*
 * Plain mutable holder for an identifier, display name and library path, with no validation.
 */
using System;

namespace Eldelin.Storage;

public class ITunesStorageConfig {

    public Guid UniqueId;
    public string DisplayName;
    public string LibraryPath;

}
