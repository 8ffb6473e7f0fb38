/*
 * Carries what DumpStorage's constructor reads: its identity, the dump backend type, the
 * collection dump to take tracks from, and ignore lists that start out empty.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Eldelin.Msg.Music.Dump;
using StorageBackendType = Eldelin.Msg.Music.Dump.StorageBackendType;

namespace Zalsabex.Storage
{
    public class DumpStorageConfig
    {
        public Guid UniqueId;
        public string DisplayName;
        public Eldelin.Msg.Music.Dump.StorageBackendType Type;
        public Collection CollectionDump;
        public List<string> IgnorePatterns = new List<string>();
        public List<string> IgnoreContains = new List<string>();
    }
}
