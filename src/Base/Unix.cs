/*
 * Calls C library functions through P/Invoke for process identity, opening files, controlling
 * descriptors and locks, reading symbolic links and looking up password entries, and defines the
 * constants and struct layouts those calls take. Each import records errno, which GetLastError
 * reads back. ReadLink and getpwuid manage the native buffers themselves and copy results into
 * managed strings before freeing or leaving them, so callers get either null or a finished value.
 */
using System;
using System.Runtime.InteropServices;

namespace Base
{
    public static class Unix
    {
        [DllImport("c", SetLastError = true)]
        public static extern uint getuid();

        [DllImport("c", SetLastError = true)]
        public static extern int getpid();

        /// <summary>
        /// Returns a descriptor, or -1 with errno set; mode only matters when O_CREAT is among the
        /// flags.
        /// </summary>
        [DllImport("c", SetLastError = true)]
        public static extern int open(string pathname, OpenFlags flags, FilePermissions mode);

        /// <summary>
        /// This overload is for F_GETLK, F_SETLK and F_SETLKW, which exchange a Flock through the
        /// ref; F_SETLK fails at once when the region is held, while F_SETLKW waits.
        /// </summary>
        [DllImport("c", SetLastError = true)]
        public static extern int fcntl(int fd, FcntlCommand cmd, ref Flock @lock);

        /// <summary>
        /// Passes a plain integer argument, such as FD_CLOEXEC with F_SETFD.
        /// </summary>
        [DllImport("c", SetLastError = true)]
        public static extern int fcntl(int fd, FcntlCommand cmd, FileDescriptorFlags @lock);

        [DllImport("c", SetLastError = true)]
        public static extern int close(int fd);

        /// <summary>
        /// readlink returns the number of bytes written and does not append a terminating zero.
        /// </summary>
        [DllImport("c", SetLastError = true)]
        public static extern int readlink(string path, IntPtr buf_ptr, UIntPtr buf_size);

        /// <summary>
        /// Returns the errno saved by the last import declared with SetLastError; call it right
        /// after the failing call, before another such call overwrites it.
        /// </summary>
        public static int GetLastError()
        {
            return Marshal.GetLastWin32Error();
        }

        public static string ReadLink(string path)
        {
            int buf_size = 2048;

            while (true)
            {
                IntPtr buf_ptr = Marshal.AllocHGlobal(buf_size);
                // Zero-filling supplies the terminator that readlink omits, which PtrToStringUTF8
                // needs to find the end of the string.
                Marshal.Copy(new byte[buf_size], 0, buf_ptr, buf_size);

                int n_read = readlink(path, buf_ptr, (UIntPtr)buf_size);

                if (n_read < 0)
                {
                    Marshal.FreeHGlobal(buf_ptr);
                    return null;
                }

                // A smaller count leaves at least one zero byte after the target. A count equal to
                // the buffer size may mean the target was cut short, so the loop retries with
                // double the space, e.g. 2048 then 4096.
                if (n_read < buf_size)
                {
                    string result = Marshal.PtrToStringUTF8(buf_ptr);
                    Marshal.FreeHGlobal(buf_ptr);
                    return result;
                }

                buf_size *= 2;
                Marshal.FreeHGlobal(buf_ptr);
            }
        }

        /// <summary>
        /// Native layout of struct passwd; the field order must match it so that the out parameter
        /// of getpwuid_r puts each pointer in the right field.
        /// </summary>
        private struct _Passwd
        {
            public IntPtr pw_name;   /* user name */
            public IntPtr pw_passwd; /* user password */
            public uint pw_uid;      /* user ID */
            public uint pw_gid;      /* group ID */
            public IntPtr pw_gecos;  /* real name */
            public IntPtr pw_dir;    /* home directory */
            public IntPtr pw_shell;  /* shell program */
        }

        /// <summary>
        /// Managed copy whose strings stay valid after the native buffer is gone.
        /// </summary>
        public class Passwd
        {
            public string pw_name;   /* user name */
            public string pw_passwd; /* user password */
            public uint pw_uid;      /* user ID */
            public uint pw_gid;      /* group ID */
            public string pw_gecos;  /* real name */
            public string pw_dir;    /* home directory */
            public string pw_shell;  /* shell program */
        }
        
        /// <summary>
        /// errno value as returned by GetLastError; EWOULDBLOCK is the same number, so one check
        /// covers both names.
        /// </summary>
        public const int EAGAIN = 11;
        public const int EWOULDBLOCK = EAGAIN;
        
        [DllImport("c", EntryPoint = "getpwuid_r", SetLastError = true)]
        private static extern int _getpwuid_r(uint uid, out _Passwd pwd, IntPtr buf, IntPtr buflen, out IntPtr result);

        private static void CopyPasswd(Passwd to, _Passwd from_pwd)
        {
            to.pw_name = Marshal.PtrToStringUTF8(from_pwd.pw_name);
            to.pw_passwd = Marshal.PtrToStringUTF8(from_pwd.pw_passwd);
            to.pw_uid = from_pwd.pw_uid;
            to.pw_gid = from_pwd.pw_gid;
            to.pw_gecos = Marshal.PtrToStringUTF8(from_pwd.pw_gecos);
            to.pw_dir = Marshal.PtrToStringUTF8(from_pwd.pw_dir);
            to.pw_shell = Marshal.PtrToStringUTF8(from_pwd.pw_shell);
        }

        public static unsafe Passwd getpwuid(uint uid)
        {
            IntPtr buflen = (IntPtr)2048;
            // getpwuid_r stores the entry's strings in this 2048-byte stack buffer and points the
            // _Passwd fields into it, so CopyPasswd must run inside the fixed block.
            Span<byte> workBuffer = stackalloc byte[(int)buflen];
            fixed (byte* buf = workBuffer)
            {
                _Passwd pwd;
                IntPtr pwd_out;
                var result = new Passwd();
                // A nonzero return reports an error, such as a buffer too small for the entry; a
                // zero return with a zero pwd_out means no user has this uid. Both cases yield
                // null.
                if (_getpwuid_r(uid, out pwd, (IntPtr)buf, buflen, out pwd_out) != 0 || pwd_out == IntPtr.Zero) {
                    return null;
                }

                CopyPasswd(result, pwd);
                return result;
            }
        }

        public enum LockType : short
        {
            F_RDLCK = 0, /* R/W LOCK */
            F_WRLCK = 1, /* F/W LOCK */
            F_UNLCK = 2, /* UNLOCK */
        };

        public enum SeekFlags : short
        {
            SEEK_SET = 0,
            SEEK_CUR = 1,
            SEEK_END = 2,

            L_SET = 0, /* absolute offset */
            L_INCR = 1, /* relative to current offset */
            L_XTND = 2, /* relative to EOF */
        };
        public enum FileDescriptorFlags
        {
            FD_CLOEXEC = 1
        }
        public enum FcntlCommand
        {
            F_DUPFD = 0,
            F_GETFD = 1,
            F_SETFD = 2,
            F_GETFL = 3,
            F_SETFL = 4,

            F_GETLK = 5,
            F_SETLK = 6,
            F_SETLKW = 7,

            /* BSD */
            F_SETOWN = 8,
            F_GETOWN = 9,
            F_SETSIG = 10,
            F_GETSIG = 11,
            F_NOCACHE = 48,

            /* Linux */
            F_SETLEASE = 1024,
            F_GETLEASE = 1025,
            F_NOTIFY = 1026
        }
        public enum OpenFlags
        {
            O_RDONLY = 0x0000,
            O_WRONLY = 0x0001,
            O_RDWR = 0x0002,
            O_CREAT = 0x0040,
            O_EXCL = 0x0080,
            O_NOCTTY = 0x0100,
            O_TRUNC = 0x0200,
            O_APPEND = 0x0400,
            O_NONBLOCK = 0x0800,
            O_SYNC = 0x1000
        }
        
        /// <summary>
        /// Mode bits are written in hex for their octal values, e.g.
        /// S_IRUSR|S_IWUSR|S_IRGRP|S_IROTH = 0x100+0x80+0x20+0x4 = 0x1A4, octal 0644.
        /// </summary>
        public enum FilePermissions : uint
        {
            S_ISUID = 0x800, /* Set user ID on execution.  */
            S_ISGID = 0x400, /* Set group ID on execution.  */
            S_ISVTX = 0x200, /* Save swapped text after use (sticky).  */
            S_IRUSR = 0x100, /* Read by owner.  */
            S_IWUSR = 0x080, /* Write by owner.  */
            S_IXUSR = 0x040, /* Execute by owner.  */
            S_IRGRP = 0x020, /* Read by group.  */
            S_IWGRP = 0x010, /* Write by group.  */
            S_IXGRP = 0x008, /* Execute by group.  */
            S_IROTH = 0x004, /* Read by others.  */
            S_IWOTH = 0x002, /* Write by others.  */
            S_IXOTH = 0x001, /* Execute by others.  */
            S_IRWXG = S_IRGRP | S_IWGRP | S_IXGRP,
            S_IRWXU = S_IRUSR | S_IWUSR | S_IXUSR,
            S_IRWXO = S_IROTH | S_IWOTH | S_IXOTH,
            ACCESSPERMS = S_IRWXU|S_IRWXG|S_IRWXO ,/* 0777 */
            ALLPERMS = S_ISUID|S_ISGID|S_ISVTX|S_IRWXU|S_IRWXG|S_IRWXO /* 07777 */,
            DEFFILEMODE = S_IRUSR|S_IWUSR|S_IRGRP|S_IWGRP|S_IROTH|S_IWOTH, /* 0666 */

            /// <summary>
            /// File-type field: mask a mode with S_IFMT and compare, e.g. (mode &amp; 0xF000) ==
            /// 0x4000 for a directory.
            /// </summary>
            S_IFMT   =0xF000,
            S_IFDIR  =0x4000,
            S_IFCHR  =0x2000,
            S_IFBLK  =0x6000,
            S_IFREG  =0x8000,
            S_IFIFO  =0x1000,
            S_IFLNK  =0xA000,
            S_IFSOCK =0xC000
        }
        public enum DirectoryNotifyFlags
        {
            DN_ACCESS = 0x00000001, /* File accessed */
            DN_MODIFY = 0x00000002, /* File modified */
            DN_CREATE = 0x00000004, /* File created */
            DN_DELETE = 0x00000008, /* File removed */
            DN_RENAME = 0x00000010, /* File renamed */
            DN_ATTRIB = 0x00000020, /* File changed attributes */
            /// <summary>
            /// unchecked is needed because 0x80000000 is outside int's range; the cast gives the
            /// sign bit, int.MinValue.
            /// </summary>
            DN_MULTISHOT = unchecked((int)0x80000000) /* Don't remove notifier */
        }
        /// <summary>
        /// Passed by ref to fcntl, so its field order and sizes must match the native struct flock.
        /// </summary>
        public struct Flock
        {
            public LockType l_type; /* Type of lock: F_RDLCK, F_WRLCK, or F_UNLCK.  */
            public SeekFlags l_whence; /* Where `l_start' is relative to (like `lseek').  */
            public long l_start; /* Offset where the lock begins.  */
            public long l_len; /* Size of the locked area; zero means until EOF.  */
            public int l_pid; /* Process holding the lock.  */
        };
    }
}
