/*
 * Reads secondary index entries from the key-value store by scanning every key under a one-byte
 * tag, optionally narrowed by a leading id, hash or string. The fields packed after the tag are
 * decoded back into typed results. Every method is a lazy iterator, so no scan happens until the
 * caller enumerates it. The two hash finders use the decoded key only to look up the full record
 * through TryGetValue. The deletion scan also removes expired entries once the caller has read all
 * of its results.
 */
using System;
using System.Collections.Generic;
using Base;
using Debug = Eldelin.Debug;

namespace Zalsabex.Broker.Music
{
    /// <summary>
    /// interface to the database of MusicItems using KV persistence
    /// </summary>
    public partial class MusicDatabase : IDisposable
    {
        public IEnumerable<FileKeyData> FindFileKeyDatas(SHA1Hash sig)
        {
            var found_count = 0;
            // Tag 102 keys hold the hash, then a Guid and a Sooid that together identify one file
            // record.
            foreach (var pair in _LoadPrefixedByUnordered(KEY((byte)102, sig)))
            {
                // Skips 1 tag byte plus the 20-byte SHA1 hash, so reading starts at the Guid.
                var offset = 21;
                var majorsig = BinaryHelper.ReadGuid(pair.Key, ref offset);
                var formatsig = BinaryHelper.ReadSooid(pair.Key, ref offset);
                // The count goes up only for index entries whose record still exists, so it can be
                // lower than the number of keys scanned.
                if (TryGetValue(majorsig, formatsig, out FileKeyData keydata)) { ++found_count;
                    yield return keydata;
                    continue;
                }

                Debug.WriteWarning("[music/db] missing filekeydata for track signature. db inconsistency?");
            }

            // Runs only after the caller has read every result, so nothing is traced if
            // enumeration stops early.
            if (_trace)
                Debug.WriteTrace("[music/db] loaded {0} FileKeyData records for signature {1}", found_count, sig);
        }

        public IEnumerable<AuxFileLiteData> FindAuxDatas(SHA1Hash sig)
        {
            var found_count = 0;
            // Reads the same tag 102 index as FindFileKeyDatas but resolves each entry to the
            // other record type, so one hash can yield both kinds.
            foreach (var pair in _LoadPrefixedByUnordered(KEY((byte)102, sig)))
            {
                var offset = 21;
                var majorsig = BinaryHelper.ReadGuid(pair.Key, ref offset);
                var formatsig = BinaryHelper.ReadSooid(pair.Key, ref offset);
                if (TryGetValue(majorsig, formatsig, out AuxFileLiteData keydata)) { ++found_count;
                    yield return keydata;
                    continue;
                }

                Debug.WriteWarning("[music/db] missing filekeydata for auxfile signature. db inconsistency?");
            }

            if (_trace)
                Debug.WriteTrace("[music/db] loaded {0} AuxFileLiteData records for signature {1}", found_count, sig);
        }

        public IEnumerable<PerformerMapping> FindPerformerMappingsForPerformerId(long performerid)
        {
            foreach (var pair in _LoadPrefixedByUnordered(KEY((byte) 112, performerid)))
            {
                // Tag 112 keys are laid out as tag byte, performer id, work id, mapping type byte;
                // offset 1 skips the tag.
                int offset = 1;
                // The performer id is already known from the prefix, so it is skipped rather than
                // read.
                BinaryHelper.SkipLong(pair.Key, ref offset);
                long work = BinaryHelper.ReadLong(pair.Key, ref offset);
                PerformerMappingType mappingType = (PerformerMappingType) BinaryHelper.ReadByte(pair.Key, ref offset);
                yield return new PerformerMapping(performerid, work, mappingType);
            }
        }

        public IEnumerable<PerformerMapping> GetAllPerformerMappings()
        {
            // With no id in the prefix, this walks every performer mapping in the store.
            foreach (var pair in _LoadPrefixedByUnordered(KEY((byte) 112)))
            {
                int offset = 1;
                long performerid = BinaryHelper.ReadLong(pair.Key, ref offset);
                long work = BinaryHelper.ReadLong(pair.Key, ref offset);
                PerformerMappingType mappingType = (PerformerMappingType) BinaryHelper.ReadByte(pair.Key, ref offset);
                yield return new PerformerMapping(performerid, work, mappingType);
            }
        }

        public IEnumerable<WorkMapping> FindWorkMappingsForWorkId(long workid)
        {
            foreach (var pair in _LoadPrefixedByUnordered(KEY((byte) 113, workid)))
            {
                // Tag 113 keys are laid out as tag byte, parent work id, child work id, restrict
                // flag.
                int offset = 1;
                BinaryHelper.SkipLong(pair.Key, ref offset);
                long child = BinaryHelper.ReadLong(pair.Key, ref offset);
                var restrictToParent = BinaryHelper.ReadBoolean(pair.Key, ref offset);

                yield return new WorkMapping(workid, child, restrictToParent);
            }
        }

        public IEnumerable<WorkMapping> GetAllWorkMappings()
        {
            foreach (var pair in _LoadPrefixedByUnordered(KEY((byte) 113)))
            {
                int offset = 1;
                long work = BinaryHelper.ReadLong(pair.Key, ref offset);
                long child = BinaryHelper.ReadLong(pair.Key, ref offset);
                var restrictToParent = BinaryHelper.ReadBoolean(pair.Key, ref offset);

                yield return new WorkMapping(work, child, restrictToParent);
            }
        }

        public IEnumerable<Sooid> FindMerges(string mergekey)
        {
            foreach (var pair in _LoadPrefixedByUnordered(KEY((byte) 108, mergekey)))
            {
                int offset = 1;
                // Tag 108 keys are tag, merge key string, Sooid; the string is skipped to reach
                // the Sooid.
                BinaryHelper.SkipString(pair.Key, ref offset);
                yield return BinaryHelper.ReadSooid(pair.Key, ref offset);
            }
        }

        public IEnumerable<(string, long)> ScanDeletedTrackIds(string rectype_filter)
        {
            var now = DateTime.UtcNow;
            // Expired keys are collected here and deleted after the loop, so the store is not
            // changed while its prefix scan is still being read.
            var stale_deletions = new List<byte[]>();
            foreach (var pair in _LoadPrefixedByUnordered(KEY((byte) 208)))
            {
                int offset = 1;
                string rectype = BinaryHelper.ReadString(pair.Key, ref offset);
                long id = BinaryHelper.ReadLong(pair.Key, ref offset);
                offset = 0;
                // The expiry time is stored in the value, not in the key, so the offset is reset
                // to read it from the start of the value data.
                DateTime dateTime = BinaryHelper.ReadDateTime(pair.Value.Data, ref offset);
                // An entry whose time has already passed is scheduled for removal and never
                // returned, whatever the filter.
                if (dateTime < now)
                {
                    stale_deletions.Add(pair.Key);
                    continue;
                }
                // A null filter returns live entries of every record type.
                if (rectype_filter != null && rectype != rectype_filter)
                    continue;

                yield return (rectype, id);
            }

            // This is reached only when the caller enumerates to the end; stopping early leaves
            // expired entries in place.
            foreach (var key in stale_deletions)
                _Delete(key);
        }
    }
}
