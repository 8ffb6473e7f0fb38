using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Base.IO;

/// <summary>
/// File steps whose effect must survive a crash: flushing a file's contents and a directory's
/// entries to the disk, and a rename that never replaces what is already at the target.
/// </summary>
public static class NativeFile
{
    public static void FsyncFile(string path)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
        stream.Flush(true);
    }

    /// <summary>
    /// A rename lives in its directory's entries, which are flushed here. Windows journals them
    /// with the rename and offers no handle to flush.
    /// </summary>
    public static void FsyncDirectory(string dir)
    {
        if (OperatingSystem.IsWindows())
            return;
        var fd = open(dir, O_RDONLY);
        if (fd < 0)
            throw new IOException($"could not open '{dir}' to flush it (errno {Marshal.GetLastPInvokeError()})");
        try
        {
            if (fsync(fd) != 0)
                throw new IOException($"could not flush '{dir}' (errno {Marshal.GetLastPInvokeError()})");
        }
        finally { close(fd); }
    }

    /// <summary>
    /// Throws when the target exists.
    /// </summary>
    public static void Move(string from, string to) => File.Move(from, to, overwrite: false);

    const int O_RDONLY = 0;

    [DllImport("libc", SetLastError = true)]
    static extern int open([MarshalAs(UnmanagedType.LPUTF8Str)] string path, int flags);

    [DllImport("libc", SetLastError = true)]
    static extern int fsync(int fd);

    [DllImport("libc")]
    static extern int close(int fd);
}
