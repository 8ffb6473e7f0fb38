/*
 * Keeps import files as a list together with their location, machine name, shared path prefix
 * length and a retry count.
 */
using System.Collections.Generic;

using Zalsabex.Broker.Api;
using Base;

namespace Zalsabex.Client.Models
{
    public sealed class ImportFileGroup : List<ImportFile>
    {
        public Location Location;
        public int CommonPrefixLen;
        public string MachineName;
        public int RetryCount;

        public ImportFileGroup(IEnumerable<ImportFile> files, Location location, int prefixlen, string machinename)
            :base(files)
        {
            Location = location;
            CommonPrefixLen=prefixlen;
            MachineName = machinename;
        }
    }
}
