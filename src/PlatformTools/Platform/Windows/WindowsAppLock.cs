using System;
using System.IO;
using Base;
using PlatformTools.Platform.Shared;
using Zalsabex;

namespace PlatformTools.Platform.Windows
{
    /// <summary>
    /// Takes a per-user, per-app-variant lock file in the temp folder, opened with no sharing, so a
    /// second copy cannot open it while this one holds it.
    /// </summary>
    public sealed class WindowsAppLock : UnixAppLockBase
    {
        protected override Result<AppLock.MultiProcessLock> GetLock(string lockname)
        {
            // The name is lockname, then the user name, a dash and the modifier, so different
            // users and app variants do not block each other.
            string path = Path.Combine(Path.GetTempPath(), lockname + Environment.UserName + "-" + AppEnvironment.AppNameModifier);
            try
            {
                var file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                Log.WriteTrace("Nope, we are the only one running");
                return new Result<AppLock.MultiProcessLock>(new AppLock.MultiProcessLock(new Handle(file)));
            }
            catch (UnauthorizedAccessException)
            {
                return Status.NotAvailable;
            }
            catch (IOException)
            {
                // Another copy holds the file, so the single allowed slot is taken.
                return Status.QuotaExceeded;
            }
        }

        public override void ShowLockFailure()
        {
            try
            {
                // Errors while showing the message are ignored, because this runs on a path that
                // is already failing.
                System.Windows.Forms.MessageBox.Show("Could not create required lock file", "Fatal Error",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            catch
            {
                // ignored
            }
        }

        private sealed class Handle : IAppLockHandle
        {
            private FileStream _file;

            public Handle(FileStream file)
            {
                _file = file;
            }

            /// <summary>
            /// The field is cleared after closing, so calling Close again does nothing.
            /// </summary>
            public void Close()
            {
                _file?.Dispose();
                _file = null;
            }
        }
    }
}
