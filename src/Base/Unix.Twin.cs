/*
 * Declares libc bindings and the constants that go with them, and wraps two calls that write into
 * caller-supplied native buffers. ReadLink and getpwuid allocate those buffers and copy the
 * results into managed strings before the buffers go away. Every import sets SetLastError, so a
 * failing call leaves its errno for GetLastError to read.
 */
using System.Runtime.InteropServices;

namespace Base;

public static class Unix
{
    [DllImport ("c", SetLastError=true)]
    public static extern uint getuid ();

    [DllImport ("c", SetLastError=true)]
    public static extern int getpid ();

    [DllImport ("c", SetLastError=true)]
    public static extern int close (int fd);

    [DllImport ("c", SetLastError=true)]
    public static extern int readlink (string path, nint buf_ptr, nuint buf_size);

    [DllImport ("c", EntryPoint="getpwuid_r", SetLastError=true)]
    private static extern int _getpwuid_r (uint uid, out _Passwd pwd, nint buf, nint buflen, out nint result);

    public enum FileDescriptorFlags
    {
        FD_CLOEXEC=1
    }

    /// <summary>
    /// Field order matches the native passwd struct, because the default sequential layout is what
    /// maps each field onto it.
    /// </summary>
    private struct _Passwd
    {
        public nint pw_name;
        public nint pw_passwd;
        public uint pw_uid;
        public uint pw_gid;
        public nint pw_gecos;
        public nint pw_dir;
        public nint pw_shell;
    }

    public class Passwd
    {
        public string? pw_name;
        public string? pw_passwd;
        public uint pw_uid;
        public uint pw_gid;
        public string? pw_gecos;
        public string? pw_dir;
        public string? pw_shell;
    }

    /// <summary>
    /// The L_ names are aliases with the same values as SEEK_SET, SEEK_CUR and SEEK_END.
    /// </summary>
    public enum SeekFlags : short
    {
        SEEK_SET=0,
        SEEK_CUR=1,
        SEEK_END=2,
        L_SET=0,
        L_INCR=1,
        L_XTND=2
    }

    /// <summary>
    /// The values are the octal mode bits written in hex; for example S_IRWXU 0x01c0 is 0700, which
    /// is 0x100 + 0x80 + 0x40.
    /// </summary>
    public enum FilePermissions : uint
    {
        S_ISUID=0x0800,
        S_ISGID=0x0400,
        S_ISVTX=0x0200,
        S_IRUSR=0x0100,       // Read permission for the owner.
        S_IWUSR=0x0080,       // Write permission for the owner.
        S_IXUSR=0x0040,       // Execute permission for the owner.
        S_IRGRP=0x0020,       // Read permission for the group.
        S_IWGRP=0x0010,       // Write permission for the group.
        S_IXGRP=0x0008,       // Execute permission for the group.
        S_IROTH=0x0004,       // Read permission for others.
        S_IWOTH=0x0002,       // Write permission for others.
        S_IXOTH=0x0001,       // Execute permission for others.
        S_IRWXG=0x0038,       // Read, write, and execute permissions for the group.
        S_IRWXU=0x01c0,       // Read, write, and execute permissions for the owner.
        S_IRWXO=0x0007,        // Read, write, and execute permissions for others.
        ACCESSPERMS=0x01ff,   // 0777
        ALLPERMS=0x0fff,      // 07777

        DEFFILEMODE=0x01b6,    // 0666  rw for all users

        S_IFMT=0xf000,        // bit mask for file type field
        S_IFDIR=0x4000,       // directory
        S_IFCHR=0x2000,       // character special
        S_IFBLK=0x6000,       // block special
        S_IFREG=0x8000,       // regular
        S_IFIFO=0x1000,       // fifo
        S_IFLNK=0xa000,       // symbolic link
        S_IFSOCK=0xc000      // socket
    }

    public enum DirectoryNotifyFlags
    {
        DN_ACCESS=0x1,
        DN_MODIFY=0x2,
        DN_CREATE=0x4,
        DN_DELETE=0x8,
        DN_RENAME=0x10,
        DN_ATTRIB=0x20,
        /// <summary>
        /// The cast must be unchecked because 0x80000000 is larger than int.MaxValue; it yields
        /// int.MinValue.
        /// </summary>
        DN_MULTISHOT=unchecked((int)0x80000000)
    }


    public static int GetLastError()
    {
        // Returns the errno that was saved after the last SetLastError import, so it must be
        // called before any other such call.
        return Marshal.GetLastWin32Error();
    }

    public static string? ReadLink(string path)
    {
        int buflen = 2048;

        while (true) {
            var buf_ptr = Marshal.AllocHGlobal(buflen);
            // Zero-filling the buffer makes sure a NUL follows the target, since readlink does not
            // add one.
            Marshal.Copy(new byte[buflen],0,buf_ptr,buflen);
            
            int res = readlink(path,buf_ptr,(nuint)buflen);
            if (res < 0) {
                Marshal.FreeHGlobal(buf_ptr);
                return null;
            }

            // When res equals buflen the target may have been cut short, so the loop doubles the
            // size and tries again, for example 2048 and then 4096.
            if (res < buflen) {
                string result = Marshal.PtrToStringUTF8(buf_ptr)!;
                Marshal.FreeHGlobal(buf_ptr);
                return result;
            }
            buflen *= 2;
            Marshal.FreeHGlobal(buf_ptr);
        }
    }

    /// <summary>
    /// Must run while the native buffer is still alive, because the pointers it reads point into
    /// that buffer.
    /// </summary>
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

    public unsafe static Passwd? getpwuid(uint uid)
    {
        const int buflen = 2048;
        // The stack buffer holds the strings that pwd points to, so they are copied out before the
        // method returns.
        byte* buf =stackalloc byte[buflen];

        _Passwd from_pwd;
        nint result;
        Passwd to_pwd = new Passwd();

        // A nonzero return is an error, and a zero result means the uid has no entry; both give
        // null.
        if (_getpwuid_r(uid,out from_pwd,(nint)buf,buflen,out result) != 0 || result == 0) {
            return null;
        }
        
        CopyPasswd(to_pwd,from_pwd);
        return to_pwd;
    }

}
