/*
 * Takes a per-user single-instance lock by locking two files, one under /tmp and one under
 * /var/tmp. Both names are built from the lock name, the user id and the app name modifier. The
 * lock is held only when both lock calls succeed and neither file was already locked; in every
 * other case both descriptors are closed and a failure status is returned.
 */
using Base;
using PlatformTools.Platform.Shared;
using AppKit;
using Zalsabex;
using Zalsabex.AppLock;

namespace PlatformTools.Platform.MacOS
{
    public sealed class MacAppLock : UnixAppLockBase
    {
        protected override Result<MultiProcessLock> GetLock(string lockname)
        {
            string new_mp_lock = System.IO.Path.Combine(@"/tmp", lockname + Unix.getuid() + "-" + AppEnvironment.AppNameModifier);
            bool new_success = new UnixLockFile().GetLockFile(new_mp_lock, out var new_notlocked, out var new_fd);

            string old_mp_lock = System.IO.Path.Combine(@"/var/tmp", lockname + Unix.getuid() + "-" + AppEnvironment.AppNameModifier);
            bool old_success = new UnixLockFile().GetLockFile(old_mp_lock, out var old_notlocked, out var old_fd);
            // Both descriptors go into a single Handle, so closing the lock releases both files
            // together.
            MultiProcessLock lck = new MultiProcessLock(new Handle(new_fd, old_fd));

            // A failed lock call on either path means the lock could not be attempted, reported as
            // NotAvailable.
            if (!new_success || !old_success)
            {
                lck.Close();
                return Status.NotAvailable;
            }
            else if (new_notlocked && old_notlocked)
            {
                Log.WriteTrace("Nope, we are the only one running");
                return lck;
            }
            else
            {
                // At least one file is already locked by another process, so it is reported as
                // QuotaExceeded.
                lck.Close();
                return Status.QuotaExceeded;
            }
        }

        public override void ShowLockFailure()
        {
            try
            {
                var ok = NSAlert.WithMessage("Fatal Error", "OK", null, null, "Could not create required lock file");

                // Any failure while showing the alert is swallowed.
                ok.RunModal();
            }
            catch
            {
                // ignored
            }
        }

        private sealed class Handle : Zalsabex.IAppLockHandle
        {
            public Handle(int? old_fd, int? new_fd)
            {
                _old_fd = old_fd;
                _new_fd = new_fd;
            }

            /// <summary>
            /// Each descriptor is closed at most once; resetting it to null makes a repeated Close
            /// do nothing.
            /// </summary>
            public void Close()
            {
                if (_old_fd.HasValue)
                    Unix.close(_old_fd.Value);
                _old_fd = null;

                if (_new_fd.HasValue)
                    Unix.close(_new_fd.Value);
                _new_fd = null;
            }

            private int? _old_fd;
            private int? _new_fd;
        }
    }
}
