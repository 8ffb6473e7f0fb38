namespace Zalsabex
{
    // $[CORE APP EXTERNALS]
    public interface IAppLock
    {
        /// <summary>
        /// Platform hook that takes a lock for the given lock type across processes.
        /// </summary>
        Base.Result<AppLock.MultiProcessLock> GetAppLock(AppLock.AppLockType locktype);
        void ShowLockFailure();
    }

    // $[CORE APP EXTERNALS]
    public interface IAppLockHandle
    {
        void Close();
    }
}
