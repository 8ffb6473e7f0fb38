/*
 * Supplies the macOS implementations of the app environment, machine identity, system info,
 * process exit and update installer. Paths are derived from the main bundle: search paths climb
 * from the bundle resource path through "..". Machine identity reads the host UUID through libc.
 * The update installer writes a bash script beside the downloaded disk image, runs it and returns
 * its exit code. The update lock is a static file descriptor shared by all installer instances,
 * held between AcquireUpdateLock and ReleaseUpdateLock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Base;
using Zalsabex.AppEnvironment;
using Zalsabex.AppEnvironmentPlatform.Shared;
using Zalsabex.Platform;
using Eldelin;

namespace Zalsabex.AppEnvironmentPlatform.MacOS;

public sealed class MacProcessExit : UnixProcessExitBase
{
    public MacProcessExit()
    {
    }
}

public sealed class MacAppEnvironment : DesktopFolderAppEnvironmentBase
{
    public override string ApplicationStartupPath => OSXUtils.CFBundle.MainBundleResourcePath;

    /// <summary>
    /// When the entry assembly is absent or its Location names no existing file, the bundle path is
    /// reported instead of the base class's value.
    /// </summary>
    public override string ApplicationStartupExePath
    {
        get
        {
            var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
            if (entryAssembly is null || !File.Exists(entryAssembly.Location))
                return OSXUtils.CFBundle.MainBundlePath;

            return base.ApplicationStartupExePath;
        }
    }

    public override string[] ResourceSearchPaths
    {
        get
        {
            // The fixed Insert indices keep base entry 0 first, so the base list must have at
            // least one entry or Insert(1) throws.
            var paths = new List<string>(base.ResourceSearchPaths);

            // For a startup path /A/B, these give /A/Resources, /A, /A/MacOS and, below,
            // /A/MonoBundle.
            var resources = Path.GetFullPath(Path.Combine(ApplicationStartupPath, "..", "Resources"));
            paths.Insert(1, resources);

            var contents = Path.GetFullPath(Path.Combine(ApplicationStartupPath, ".."));
            paths.Insert(2, contents);

            var maccos = Path.GetFullPath(Path.Combine(ApplicationStartupPath, "..", "MacOS"));
            paths.Insert(3, maccos);

            var entryAssembly = System.Reflection.Assembly.GetEntryAssembly();
            if (entryAssembly is not null
                && File.Exists(entryAssembly.Location)
                && entryAssembly.Location != ApplicationStartupPath)
            {
                string? entryAssemblyPath = Path.GetDirectoryName(entryAssembly.Location);
                // Added only when the entry assembly's file exists and differs from
                // ApplicationStartupPath.
                paths.Insert(4, entryAssemblyPath);
            }

            var monoBundleDir = Path.GetFullPath(Path.Combine(ApplicationStartupPath, "..", "MonoBundle"));
            // Index 5 shifts with the optional entry above: base [b0,b1] gives [b0,R,C,M,E,MB,b1]
            // with it and [b0,R,C,M,b1,MB] without it.
            paths.Insert(5, monoBundleDir);

            return paths.ToArray();
        }
    }

    /// <summary>
    /// For appdir_dir "Foo" this yields &lt;home&gt;/Library/Foo.
    /// </summary>
    public override string GetLocalApplicationDataDirectory(string appdir_dir) =>
        Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library"), appdir_dir);

    /// <summary>
    /// Relative to ApplicationStartupPath, pointing into the sibling Resources folder.
    /// </summary>
    public override string VersionAssetName => "../Resources/VERSION";
}

public sealed class MacMachineIdentity : FileStoreMachineIdentityBase
{
    [DllImport("c")]
    private static extern int gethostuuid(byte[] id, ref timespec ts);
    private struct timespec { public long tv_sec, tv_nsec; }

    public override Guid? GetOSIdentifier()
    {
        // Gives gethostuuid a one-second timeout.
        timespec ts = new() { tv_sec = 1, tv_nsec = 0 };
        var uuid = new byte[16];
        // Any nonzero return counts as failure and yields null after a warning.
        if (gethostuuid(uuid, ref ts) != 0)
        {
            int error = Marshal.GetLastWin32Error();
            MachineIdentityHelpers.WARNING($"Failed to read Mac uuid: {error}");
            return null;
        }

        // The Guid(byte[]) constructor reads the first three fields little-endian, so its text
        // form can differ in byte order from the raw UUID.
        return new Guid(uuid);
    }

    protected override string StoreDirectory => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

    /// <summary>
    /// Double quotes in the path are backslash-escaped so tmutil receives it as one quoted
    /// argument.
    /// </summary>
    protected override void OnStoreWritten(string path)
    {
        // Exclude the file from Time Machine backups, so we don't have multiple copies of the same UUID
        ProcessRunner.Run("tmutil", $" addexclusion \"{path?.Replace("\"", "\\\"")}\"");
    }
}

public sealed class MacSystemInfo : NonNasSystemInfoBase
{
    public override string OSVersion => "Mac OS X " + OSXUtils.OSInfo.Version;

    public override string Platform => "macosx";
}

public sealed class MacUpdateInstaller : UpdateInstallerBase
{
    private static class Unix
    {
        [DllImport("c", SetLastError = true)]
        public static extern int close(int fd);
    }

    /// <summary>
    /// Null means no lock is held; the value is the descriptor that ReleaseUpdateLock closes.
    /// </summary>
    private static int? _updatelock;
    public override bool IsUpdateLockHeld => _updatelock != null;

    /// <summary>
    /// Passed by ref so GetUpdateLock can store the descriptor in the static field.
    /// </summary>
    public override Result AcquireUpdateLock() => UpdateLock.GetUpdateLock(ref _updatelock);

    public override void ReleaseUpdateLock()
    {
        if (_updatelock != null)
        {
            Unix.close(_updatelock.Value);
            // Cleared after closing so IsUpdateLockHeld reports false and a second release does
            // nothing.
            _updatelock = null;
        }
    }

    public override int Install(UpdateType type, string pathOnDisk, string? product, out Exception? refusal)
    {
        // Stays -1 when the bundle path is refused and the script never runs.
        int exitcode = -1;

        refusal = null;

        var bp = OSXUtils.CFBundle.MainBundlePath;
        // Makes each value safe inside single quotes: a'b becomes a'\''b, which the shell rejoins
        // as a'b.
        var bundlepath = bp.Replace("'", "'\\''");
        var workdir = Path.GetDirectoryName(pathOnDisk)!.Replace("'", "'\\''");
        var escapedpath = pathOnDisk.Replace("'", "'\\''");

        Log.WriteDebug("[base/updater] Installing update: " + pathOnDisk);

        var script = new StringBuilder();
        script.AppendLine($"set -x");
        script.AppendLine($"");
        // The EXIT trap ejects and removes the mount point, deletes the image and the script
        // itself ($0), then exits with the saved status.
        script.AppendLine($"function cleanup {{");
        script.AppendLine($"  exitcode=$?");
        script.AppendLine($"  hdiutil eject roonupdate");
        script.AppendLine($"  rm -r roonupdate");
        script.AppendLine($"  rm '{escapedpath}'");
        script.AppendLine($"  rm $0");
        script.AppendLine($"  exit $exitcode");
        script.AppendLine($"}}");
        script.AppendLine($"trap cleanup EXIT");
        script.AppendLine($"");
        // Each failing step exits with its own code from 1 to 8, and Install returns that code.
        script.AppendLine($"cd '{workdir}' || exit 1");
        script.AppendLine($"hdiutil eject roonupdate 2>/dev/null");
        script.AppendLine($"rm -r roonupdate 2>/dev/null");
        script.AppendLine($"mkdir roonupdate || exit 2");
        script.AppendLine($"");
        script.AppendLine($"hdiutil attach -mountpoint roonupdate '{escapedpath}' || exit 3");
        script.AppendLine($"ls -l roonupdate");
        script.AppendLine($"ls -l '{bundlepath}'");
        // Contents are copied into update.tmp and only then renamed to update, so update appears
        // only after a complete copy.
        script.AppendLine($"rm -fr '{bundlepath}'/update.tmp || exit 4");
        script.AppendLine($"mkdir '{bundlepath}'/update.tmp || exit 5");
        script.AppendLine($"cp -a roonupdate/*.app/Contents '{bundlepath}'/update.tmp/ || exit 6");
        script.AppendLine($"rm -fr '{bundlepath}'/update || exit 7");
        script.AppendLine($"mv '{bundlepath}'/update.tmp '{bundlepath}'/update || exit 8");
        script.AppendLine($"");

        var scriptpath = Path.Combine(Path.GetDirectoryName(pathOnDisk)!, "update.sh");
        File.WriteAllText(scriptpath, script.ToString());

        Log.WriteDebug("[base/updater] bp = " + bp);
        Log.WriteDebug("[base/updater] bundlepath = " + bundlepath);
        Log.WriteDebug("[base/updater] workdir = " + workdir);
        Log.WriteDebug("[base/updater] prepared update script '{0}':\n{1}", scriptpath, script.ToString());

        // Only a bundle path ending in ".app" lets the script run; otherwise refusal is set and -1
        // is returned.
        if (bundlepath is null || !bundlepath.EndsWith(".app", StringComparison.Ordinal))
        {
            refusal = new Exception("unexpected bundlepath: " + (bundlepath ?? "<NULL>"));
            return exitcode;
        }
        else
        {
            using var proc = new ChildProcess();
            proc.StartInfo.FileName = "/bin/bash";
            proc.StartInfo.Arguments = "\"" + scriptpath + "\"";
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.RedirectStandardError = true;
            proc.StartInfo.EnableProcessReaper = false;
            Log.WriteDebug("[base/updater] executing {0} {1}", proc.StartInfo.FileName, proc.StartInfo.Arguments);
            proc.Start();

            ProcessStreams.DumpProcessStream(proc.StandardError, s => Log.WriteTrace("[base/updater stderr] " + s.TrimEnd()));
            ProcessStreams.DumpProcessStream(proc.StandardOutput, s => Log.WriteTrace("[base/updater stdout] " + s.TrimEnd()));

            Log.WriteDebug("[base/updater] waiting for update.sh to exit");
            proc.WaitForExit();

            // 0 on success, 1 to 8 for a failed script step, or whatever status the trap
            // preserves.
            exitcode = proc.ExitCode;

            Log.WriteDebug("[base/updater] update.sh exited with {0}", exitcode);
        }

        return exitcode;
    }
}
