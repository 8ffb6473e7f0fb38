/*
 * Wraps the libc calls open, fcntl and flock, with the enums and struct they accept, so a file can
 * be opened and held under an advisory lock. Each wrapper checks the process architecture on every
 * call and forwards to an x64 or an Arm64 import of the same entry point, the Arm64 ones passing
 * six zero integers before the last argument. UnixLockFile builds its base class's steps from
 * these: open or create the file, take an exclusive lock that fails at once instead of waiting,
 * mark the descriptor close-on-exec, and recognise the errno of a busy lock.
 */
using System;
using System.Runtime.InteropServices;
using Unix;

namespace Base
{
    public static class FileLocks
    {
        /// <summary>
        /// open is variadic, so on Arm64 the six zero pads use up the remaining integer argument
        /// registers and push mode onto the stack, where the Arm64 convention these imports target
        /// passes variadic arguments.
        /// </summary>
        [DllImport("c", EntryPoint = "open", SetLastError = true)]
        public extern static int open_arm64(
            string pathname,
            OpenFlags flags,
            int pad3,
            int pad4,
            int pad5,
            int pad6,
            int pad7,
            int pad8,
            FilePermissions mode
        );
        [DllImport("c", EntryPoint = "open", SetLastError = true)]
        public extern static int open_x64(
            string pathname,
            OpenFlags flags,
            FilePermissions mode
        );

        /// <summary>
        /// Same padding as open_arm64, leaving the Flock reference as the stacked variadic argument
        /// of fcntl.
        /// </summary>
        [DllImport("c", EntryPoint = "fcntl", SetLastError = true)]
        public extern static int fcntl_arm64(
            int fd,
            FcntlCommand cmd,
            int pad3,
            int pad4,
            int pad5,
            int pad6,
            int pad7,
            int pad8,
            ref Flock @lock
        );
        [DllImport("c", EntryPoint = "fcntl", SetLastError = true)]
        public extern static int fcntl_x64(
            int fd,
            FcntlCommand cmd,
            ref Flock @lock
        );

        [DllImport("c", EntryPoint = "fcntl", SetLastError = true)]
        public extern static int fcntl_arm64(
            int fd,
            FcntlCommand cmd,
            int pad3,
            int pad4,
            int pad5,
            int pad6,
            int pad7,
            int pad8,
            FileDescriptorFlags flags
        );

        [DllImport("c", EntryPoint = "fcntl", SetLastError = true)]
        public extern static int fcntl_x64(
            int fd,
            FcntlCommand cmd,
            FileDescriptorFlags flags
        );

        [DllImport("c", EntryPoint = "flock", SetLastError = true)]
        public extern static int flock(int fd, flockOperation operation);

        /// <summary>
        /// Returns the raw libc result, a descriptor or -1; because the imports set SetLastError,
        /// the errno is then readable from Marshal.GetLastWin32Error. Any architecture other than
        /// Arm64 takes the unpadded import.
        /// </summary>
        public static int open(string pathname, OpenFlags flags, FilePermissions mode)
        {
            if (System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture != System.Runtime.InteropServices.Architecture.Arm64)
            {
                return open_x64(pathname, flags, mode);
            }
            else
            {
                return open_arm64(pathname, flags, 0, 0, 0, 0, 0, 0, mode);
            }
        }

        public static int fcntl(int fd, FcntlCommand cmd, ref Flock @lock)
        {
            if (System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture != System.Runtime.InteropServices.Architecture.Arm64)
            {
                return fcntl_x64(fd, cmd, ref @lock);
            }
            else
            {
                return fcntl_arm64(fd, cmd, 0, 0, 0, 0, 0, 0, ref @lock);
            }
        }

        public static int fcntl(int fd, FcntlCommand cmd, FileDescriptorFlags flags)
        {
            if (System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture != System.Runtime.InteropServices.Architecture.Arm64)
            {
                return fcntl_x64(fd, cmd, flags);
            }
            else
            {
                return fcntl_arm64(fd, cmd, 0, 0, 0, 0, 0, 0, flags);
            }
        }

        // https://opensource.apple.com/source/Libc/Libc-1439/gen/flock-compat.c.auto.html
        public static void EnsureFileUnlocked(string path)
        {
            // Opens or creates the file, then issues a non-blocking unlock only when open gives a
            // descriptor above zero; a failed open is passed over silently and the flock result is
            // discarded.
            int fd = open(path, OpenFlags.O_RDWR | OpenFlags.O_CREAT, FilePermissions.S_IRUSR | FilePermissions.S_IWUSR | FilePermissions.S_IRGRP | FilePermissions.S_IROTH);
            if (fd > 0)
                flock(fd, flockOperation.LOCK_NB | flockOperation.LOCK_UN);
        }

        /// <summary>
        /// Both errno constants hold one value, so the two tests in IsWouldBlock match the same
        /// code.
        /// </summary>
        public const int EAGAIN = 35;
        public const int EWOULDBLOCK = 35;

        /// <summary>
        /// Values are single bits combined with |; for example O_RDWR | O_CREAT is 0x00002 |
        /// 0x00200 = 0x00202.
        /// </summary>
        public enum OpenFlags : int
        {
            O_RDONLY = 0x00000,   /* open for reading only */
            O_WRONLY = 0x00001,   /* open for writing only */
            O_RDWR = 0x00002,   /* open for reading and writing */
            O_NONBLOCK = 0x00004,   /* do not block on open or for data to become available */
            O_APPEND = 0x00008,   /* append on each write */
            O_SHLOCK = 0x00010,   /* open with shared file lock */
            O_EXLOCK = 0x00020,   /* open with exclusive file lock */
            O_ASYNC = 0x00040,   /* signal pgrp when data ready */
            O_FSYNC = 0x00080,   /* synchronous writes */
            O_NOFOLLOW = 0x00100,   /* don't follow symlinks */
            O_CREAT = 0x00200,   /* create if nonexistent */
            O_TRUNC = 0x00400,   /* truncate to zero length */
            O_EXCL = 0x00800,   /* error if already exists */
        }

        public enum FcntlCommand : int
        {
            F_DUPFD = 0,
            F_GETFD = 1,
            F_SETFD = 2,
            F_GETFL = 3,
            F_SETFL = 4,
            F_SETOWN = 5,
            F_GETOWN = 6,
            F_GETLK = 7,
            F_SETLK = 8,
            F_SETLKW = 9,
        };

        /// <summary>
        /// F_RDLCK, F_UNLCK and F_WRLCK share bits (3 is 1 | 2), so they must be compared as whole
        /// values; the higher entries are separate bits that can be ORed on.
        /// </summary>
        [Flags]
        public enum LockType : short
        {
            F_RDLCK = 1,	/* shared or read lock */
            F_UNLCK = 2,	/* unlock */
            F_WRLCK = 3,	/* exclusive or write lock */
            F_WAIT = 0x0010,	/* Blocking lock; Used in lock flags parameter */
            F_FLOCK = 0x0040,	/* Use flock(2) semantics for lock */
            F_POSIX = 0x0080,	/* Use POSIX semantics for lock */
        }

        /// <summary>
        /// LOCK_NB is ORed with LOCK_SH, LOCK_EX or LOCK_UN so flock returns at once instead of
        /// waiting; LOCK_EX | LOCK_NB is 6.
        /// </summary>
        [Flags]
        public enum flockOperation
        {
            LOCK_SH = 1,
            LOCK_EX = 2,
            LOCK_NB = 4,
            LOCK_UN = 8
        }

        /// <summary>
        /// Declared field order sets the layout marshalled to fcntl by reference, so reordering
        /// fields or changing a field's type changes what the native call reads.
        /// </summary>
        public struct Flock
        {
            public long l_start;        /* starting offset */
            public long l_len;           /* len = 0 means until end of file */
            public int l_pid;           /* lock owner */
            public LockType l_type;          /* lock type: read/write, etc. */
            public SeekFlags l_whence;       /* type of l_start */
        }
    }

    public sealed class UnixLockFile : UnixLockFileBase
    {

        protected override int OpenFile(string path)
        {
            // Gives the owner read and write and group and others read; the mode only takes effect
            // when O_CREAT actually creates the file.
            return FileLocks.open(path, FileLocks.OpenFlags.O_RDWR | FileLocks.OpenFlags.O_CREAT, Unix.FilePermissions.S_IRUSR | Unix.FilePermissions.S_IWUSR | Unix.FilePermissions.S_IRGRP | Unix.FilePermissions.S_IROTH);
        }

        protected override int LockFile(int? fd)
        {
            // fd.Value throws InvalidOperationException when no descriptor is given; flock returns
            // 0 on success or -1 with errno set, which IsWouldBlock classifies when another holder
            // has the lock.
            return FileLocks.flock(fd.Value, FileLocks.flockOperation.LOCK_EX | FileLocks.flockOperation.LOCK_NB);
        }

        protected override void OnFileLocked(int? fd)
        {
            // FD_CLOEXEC closes the descriptor when the process execs another program, so a child
            // started that way does not inherit the lock; the fcntl result is ignored.
            FileLocks.fcntl(fd.Value, FileLocks.FcntlCommand.F_SETFD, FileDescriptorFlags.FD_CLOEXEC);
        }

        protected override bool IsWouldBlock(int errno)
        {
            return errno == FileLocks.EAGAIN || errno == FileLocks.EWOULDBLOCK;
        }
    }
}
