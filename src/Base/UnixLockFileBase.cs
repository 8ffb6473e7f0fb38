/*
 * Takes a lock file through subclass hooks: OpenFile, then LockFile, then OnFileLocked on success
 * or IsWouldBlock on failure. The boolean result tells whether the outcome is known, and gotit
 * tells whether the lock is held.
 */
namespace Base;

public abstract class UnixLockFileBase
{
	protected abstract bool IsWouldBlock(int errno);
	protected abstract void OnFileLocked(int? fd);

	public bool GetLockFile(string path,out bool gotit)
	{
		int? fd;
		return GetLockFile(path,out gotit,out fd);
	}
	
	public bool GetLockFile(string path,out bool gotit,out int? fd)	// returns false if something went wrong
	{
		Log.WriteInfo("get lock file path: {0}",path);

		int pid = Unix.getpid();
		
		fd = OpenFile(path);

		Log.WriteInfo("GetLockFile, fd: {0}",fd);
		// Only descriptors above zero are tried.
		if (fd > 0) {
			int res = LockFile(fd);
			Log.WriteInfo("GetLockFile, res: {0}",res);
			if (res == 0) {
				OnFileLocked(fd);
				gotit = true;
				return true;
			}

			int errno = Unix.GetLastError();
			Log.WriteInfo("GetLockFile, errno: {0}",errno);
			// When the lock is held elsewhere, the descriptor is closed and the call still returns
			// true with gotit false.
			if (IsWouldBlock(errno)) {
				Unix.close(fd.Value);
				gotit = false;
				return true;
			}
			gotit = false;
			return false;
		}
		gotit = false;
		return false;
	}
	
	protected abstract int OpenFile(string path);
	protected abstract int LockFile(int? fd);
}
