/*
 * Reads and writes location configs stored as Base64 text of bytes encrypted with
 * EncryptedAccountHelper; the plaintext starts with the integer 1, followed by fields in a fixed
 * order written and read through BinaryHelper. Each Pack method writes exactly what the matching
 * Unpack method reads. Every Unpack method returns false with default outputs when the input is
 * null or empty or does not begin with 1. TypeToCategory maps each LocationType to its broader
 * LocationCategory.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker
{
    public static class LocationUtils
    {
        public static readonly Guid EldelinFolderUniqueId = new Guid("e9902fa8-54c5-44bc-acc6-9123be3ae2d8");

        /// <summary>
        /// Reads the same layout that PackLegacyITunesDisabledConfig writes (1, an integer, then
        /// the name) but discards the middle integer, so only the name comes back.
        /// </summary>
        public static bool UnpackDisabledConfig(string config, out string name)
        {
            name = null;
            if (string.IsNullOrEmpty(config)) return false;

            var bytes = EncryptedAccountHelper.Decrypt(Convert.FromBase64String(config));

            int offset = 0;
            if (BinaryHelper.ReadInteger(bytes, ref offset) != 1)
                return false;

            BinaryHelper.ReadInteger(bytes, ref offset); // Formerly, disabled reasons... now obsolete
            name = BinaryHelper.ReadString(bytes, ref offset);

            return true;
        }

        /// <summary>
        /// The layout is 1 followed by the path string, as written by PackLegacyITunesConfig.
        /// </summary>
        public static bool UnpackLegacyITunesConfig(string configin, out string path)
        {
            path = null;
            if (string.IsNullOrEmpty(configin)) return false;

            var bytes = EncryptedAccountHelper.Decrypt(Convert.FromBase64String(configin));

            int offset = 0;
            if (BinaryHelper.ReadInteger(bytes, ref offset) != 1)
                return false;

            path = BinaryHelper.ReadString(bytes, ref offset);
            return true;
        }

        public static bool UnpackLegacyITunesDisabledConfig(string config, out LocationType type, out string name)
        {
            // Outputs are set before any early return, so a false result leaves type 0 and name
            // null.
            type = 0;
            name = null;
            if (string.IsNullOrEmpty(config)) return false;

            var bytes = EncryptedAccountHelper.Decrypt(Convert.FromBase64String(config));

            int offset = 0;
            if (BinaryHelper.ReadInteger(bytes, ref offset) != 1)
                return false;

            type = (LocationType)BinaryHelper.ReadInteger(bytes, ref offset);
            name = BinaryHelper.ReadString(bytes, ref offset);
            return true;
        }

        public static string PackLegacyITunesConfig(string path)
        {
            var wr = new MemoryStream();
            BinaryHelper.WriteInteger(1, wr);
            BinaryHelper.WriteString(path, wr);
            return Convert.ToBase64String(EncryptedAccountHelper.Encrypt(wr.ToArray()));
        }

        public static string PackLegacyITunesDisabledConfig(LocationType type, string name)
        {
            var wr = new MemoryStream();
            BinaryHelper.WriteInteger(1, wr);
            BinaryHelper.WriteInteger((int)type, wr);
            BinaryHelper.WriteString(name, wr);
            return Convert.ToBase64String(EncryptedAccountHelper.Encrypt(wr.ToArray()));
        }

        /// <summary>
        /// Uses the same layout as the iTunes config: 1, then a path string.
        /// </summary>
        public static bool UnpackLegacyDirectoryConfig(State state, string configin, out string path)
        {
            path = null;
            if (string.IsNullOrEmpty(configin)) return false;

            var bytes = EncryptedAccountHelper.Decrypt(Convert.FromBase64String(configin));

            int offset = 0;
            if (BinaryHelper.ReadInteger(bytes, ref offset) != 1)
                return false;

            // A bare drive such as "D:" becomes "D:\" below, while "D:\Music" is kept as read,
            // because only two-character paths with a colon second match.
            path = BinaryHelper.ReadString(bytes, ref offset);

            // Replace "c:" w/ "c:\"
            if ((path.Length == 2) && (path[1] == ':')) path += "\\";

            return true;
        }

        /// <summary>
        /// After the 1 come a required URI and three optional strings in the order user, password,
        /// workgroup. The result is built with the Entry constructor of StorageLocationConfig, so
        /// it gets that constructor's defaults, such as the default ignore patterns and a rescan
        /// delay of 4; only Disabled is taken from the caller.
        /// </summary>
        public static bool UnpackLegacyCIFSConfig(State state, Guid locationid, string configin, bool disabled, out StorageLocationConfig config)
        {
            config = null;
            if (string.IsNullOrEmpty(configin)) return false;

            var bytes = EncryptedAccountHelper.Decrypt(Convert.FromBase64String(configin));

            int offset = 0;
            if (BinaryHelper.ReadInteger(bytes, ref offset) != 1)
                return false;

            var uri = BinaryHelper.ReadString(bytes, ref offset);
            var user = BinaryHelper.ReadOptionalString(bytes, ref offset);
            var pass = BinaryHelper.ReadOptionalString(bytes, ref offset);
            var wgrp = BinaryHelper.ReadOptionalString(bytes, ref offset);

            config = new StorageLocationConfig(locationid, state.FileBrowser.EntryFromCIFS(uri, user, pass, wgrp));
            config.Disabled = disabled;
            return true;
        }

        /// <summary>
        /// Any LocationType value without a case here throws InvalidOperationException, so a value
        /// added to the enum throws until it is listed.
        /// </summary>
        public static LocationCategory TypeToCategory(LocationType type)
        {
            switch (type)
            {
                case LocationType.Folder:
                case LocationType.DefaultMusicFolder:
                case LocationType.CIFSShare:
                case LocationType.AppFolder:
                    return LocationCategory.WatchedFolder;

                case LocationType.ITunes:
                    return LocationCategory.ITunes;

                case LocationType.Tidal:
                case LocationType.Qobuz:
                case LocationType.KKBox:
                case LocationType.Zenvenex:
                    return LocationCategory.Service;

                case LocationType.Internet:
                case LocationType.MetadataService:
                case LocationType.Offline:
                case LocationType.MigrationStorage:
                    return LocationCategory.Other;

                default:
                    throw new InvalidOperationException("Unrecognized Api.LocationType Value: " + type);
            }
        }
    }
}
