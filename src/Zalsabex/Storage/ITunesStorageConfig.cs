/*
 * Plain settings holder with public, mutable fields and no validation.
 */
using System;

namespace Zalsabex.Storage
{
    public class ITunesStorageConfig
    {
        public Guid UniqueId;
        public string DisplayName;
        public string LibraryPath;

        /// <summary>
        /// Leaves every field at its default until assigned.
        /// </summary>
        public ITunesStorageConfig()
        {
        }
    }
}
