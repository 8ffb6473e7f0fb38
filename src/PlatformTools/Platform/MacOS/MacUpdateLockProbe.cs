/*
 * Reports whether the update lock can be taken right now, and releases it at once by closing its
 * descriptor.
 */
using Base;
using Zalsabex;
using Eldelin;

namespace PlatformTools.Platform.MacOS
{
    public sealed class MacUpdateLockProbe : IUpdateLockProbe
    {
        public bool Available()
        {
            var result = UpdateLock.GetUpdateLock(out var fd);
            if (!result.IsSuccess)
                return false;

            if (fd.HasValue)
                Unix.close(fd.Value);

            return true;
        }
    }
}
