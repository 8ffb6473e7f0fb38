/*
 * Collects diagnostics into a zip file in a Temp folder under the local application data
 * directory, and uploads that zip when a registered push command asks for it. Other code can add
 * extra text sections and extra files by registering delegates, which are stored in static lists
 * and run on every package build. DumpSupportPackage writes system information first, then logs,
 * dmesg output, delegate-supplied files, settings and registry folders, and returns the zip path
 * to the caller, who must delete it. Init should run before any package is built because it sets
 * the zip entry-name encoding and wires the upload command to DumpSupportPackage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Base;
using Base.IO;
using ICSharpCode.SharpZipLib.Zip;
using Zalsabex.Exceptions;
using Zalsabex.JSONExtensions;

namespace Eldelin.Client
{
    public static class ClientSupport
    {
        /// <summary>
        /// Each registered delegate returns (title, body) pairs that become titled sections of
        /// system_info.txt; the list has no locking, so registration is expected to finish before
        /// packages are built.
        /// </summary>
        static List<Func<IEnumerable<Tuple<String, String>>>> _getclientinfo = new List<Func<IEnumerable<Tuple<String, String>>>>();
        /// <summary>
        /// Each registered delegate returns (folder, name, contents) triples, each written as its
        /// own zip entry named "folder/name".
        /// </summary>
        static List<Func<IEnumerable<Tuple<String, String, byte[]>>>> _getclientfiles = new List<Func<IEnumerable<Tuple<String, String, byte[]>>>>();

        /// <summary>
        /// Mirrors the native stat buffer, which the native call fills by field position, so field
        /// order and sizes must stay as they are or st_mode would be read from the wrong offset.
        /// </summary>
        struct StatBuf
        {
            public ulong st_dev;
            public ulong st_ino;
            public ulong st_nlink;
            public uint st_mode;
            public uint st_uid;
            public uint st_gid;
            public uint __pad0;
            public ulong st_rdev;
            public ulong st_size;
            public long st_blksize;
            public long st_blocks;
            public long st_atime_sec;
            public long st_atime_nsec;
            public long st_mtime_sec;
            public long st_mtime_nsec;
            public long st_ctime_sec;
            public long st_ctime_nsec;
            public long __unused0;
            public long __unused1;
            public long __unused2;
        }

        /// <summary>
        /// Versioned stat entry point, tried first by IsRegularFile.
        /// </summary>
        [DllImport("libc", SetLastError = true, EntryPoint = "__xstat64")]
        static extern int Xstat64(int ver, string path, out StatBuf buf);
        /// <summary>
        /// Plain stat entry point, used only when calling the versioned one throws.
        /// </summary>
        [DllImport("libc", SetLastError = true, EntryPoint = "stat")]
        static extern int StatDirect(string path, out StatBuf buf);

        /// <summary>
        /// Returns true only when the path stats successfully and its type bits mark a regular
        /// file; a failed stat or any other file type gives false.
        /// </summary>
        static bool IsRegularFile(string path)
        {
            StatBuf buf;
            int rc;
            // A missing export surfaces as an exception from the P/Invoke call, so the catch falls
            // back to plain stat; an exception from the fallback is not caught here.
            try { rc = Xstat64(1, path, out buf); }
            catch { rc = StatDirect(path, out buf); }
            // A non-zero return means the stat failed, and the buffer contents are then not used.
            if (rc != 0) return false;
            // Masking with 0xF000 keeps only the file-type bits of the mode, so permission bits
            // cannot affect the comparison.
            return (buf.st_mode & 0xF000) == 0x8000; // S_IFREG
        }

        /// <summary>
        /// Registers a section provider for system_info.txt; null is rejected and duplicates are
        /// kept, so the same delegate added twice writes its sections twice.
        /// </summary>
        public static void AddClientInfoDelegate(Func<IEnumerable<Tuple<String, String>>> getclientinfo)
        {
            if (getclientinfo == null) throw new ArgumentNullException();
            _getclientinfo.Add(getclientinfo);
        }

        /// <summary>
        /// Registers a file provider; null is rejected, and an exception thrown by the delegate at
        /// build time ends collection of all later items.
        /// </summary>
        public static void AddClientFilesDelegate(Func<IEnumerable<Tuple<String, String, byte[]>>> getclientfile)
        {
            if (getclientfile == null) throw new ArgumentNullException();
            _getclientfiles.Add(getclientfile);
        }

        /// <summary>
        /// Builds the zip in fixed order and returns its path, leaving the caller to delete the
        /// file; when pullraatserver is false the RAATServer logs and settings are skipped. Most
        /// read failures skip only the file concerned, a failure outside those guards becomes
        /// ERROR_GETTING_FILES.txt, and only a failure that escapes that handler deletes the zip
        /// and rethrows.
        /// </summary>
        public static string DumpSupportPackage(bool pullraatserver = true)
        {
            // localmaindir holds the Temp folder; the other three hold the Logs, Settings and
            // Database/Registry folders that are read further down.
            var localmaindir = Utils.GetLocalApplicationDataDirectory();
            var localdir     = Utils.GetLocalApplicationDataDirectory("Zalsabex", "Zalsabex" + Utils.AppNameModifier);
            var serverdir    = Utils.GetLocalApplicationDataDirectory("VelneNia", "VelneNia" + Utils.AppNameModifier);
            var pserverdir   = Utils.GetLocalApplicationDataDirectory("RAATServer", "RAATServer" + Utils.AppNameModifier);

            // The Temp folder is created before the zip path is built, so opening the file for
            // writing does not fail on a missing directory.
            LongPathDirectory.CreateDirectory(Path.Combine(localmaindir, "Temp"));
            // A fresh GUID in the name keeps concurrent or repeated builds from writing to the
            // same file.
            var zipfile = Path.Combine(Path.Combine(localmaindir, "Temp"), "Logs-" + Guid.NewGuid().ToString() + ".zip");

            try {
                // Disposing the zip stream at the end of these using blocks finishes the archive
                // and closes the file, so the returned path refers to a complete zip.
                using (var ifs = File.OpenWrite(zipfile)) {
                    using (var zip = new ZipOutputStream(ifs)) {
                        // An exception anywhere in this block, other than the per-file ones caught
                        // inside it, stops collection and is recorded as an error entry instead of
                        // failing the whole package.
                        try {
                            string path;

                            // grab uniform stuff first so that on error we get a reasonable zip
                            {
                                // Sections from the registered delegates come after the base
                                // system info, and the command output from
                                // _GetAdditionalSystemInfo is appended last even though it is
                                // gathered before them.
                                var sysinfo = Zalsabex.Exceptions.ExceptionUtils.SysInfoToString();
                                var s2 = _GetAdditionalSystemInfo();
                                foreach (var info in _getclientinfo) {
                                    foreach (var s in info()) {
                                        // Each section is its title, a dashed separator line, the
                                        // body and a blank line.
                                        sysinfo += "\n" + s.Item1 + "\n--------------------------------------------------------------------------------------\n" + s.Item2 + "\n\n";
                                    }
                                }
                                // A null result means gathering command output failed and was
                                // logged, so that part is left out.
                                if (s2 != null) sysinfo += "\n" + s2;
                                var bytes = System.Text.Encoding.UTF8.GetBytes(sysinfo);
                                var entry = new ZipEntry("system_info.txt");
                                zip.PutNextEntry(entry);
                                zip.Write(bytes, 0, bytes.Length);
                            }

                            // When this marker file exists, every regular file directly inside
                            // /var/log is taken; otherwise only files whose names start with
                            // "syslog", such as syslog.1, are taken.
                            if (File.Exists("/zalsabex/sys/image_info")) {
                                if (Directory.Exists("/var/log")) {
                                    // GetFiles lists only the top level, so subfolders of /var/log
                                    // are not included.
                                    foreach (var filename in Directory.GetFiles("/var/log")) {
                                        try {
                                            // This check drops device files, pipes and sockets,
                                            // and also any path that cannot be stat'ed.
                                            if (!IsRegularFile(filename))
                                                continue;
                                            // Sharing read, write and delete lets the open succeed
                                            // on logs that other processes are still writing to or
                                            // are rotating away.
                                            using (var ins = File.Open(filename,
                                                                       FileMode.Open,
                                                                       FileAccess.Read,
                                                                       FileShare.ReadWrite | FileShare.Delete)) {
                                                var entry = new ZipEntry("var-log-" + Path.GetFileName(filename));
                                                zip.PutNextEntry(entry);
                                                ins.CopyTo(zip);
                                            }
                                        } catch (Exception) { }
                                    }
                                }
                            } else {
                                if (Directory.Exists("/var/log")) {
                                    foreach (var filename in Directory.GetFiles("/var/log")) {
                                        try {
                                            var name = Path.GetFileName(filename);
                                            // The comparison is ordinal and case-sensitive, so
                                            // "Syslog" would not match.
                                            if (!name.StartsWith("syslog", StringComparison.Ordinal))
                                                continue;
                                            using (var ins = File.Open(filename,
                                                                       FileMode.Open,
                                                                       FileAccess.Read,
                                                                       FileShare.ReadWrite | FileShare.Delete)) {
                                                var entry = new ZipEntry("var-log-" + name);
                                                zip.PutNextEntry(entry);
                                                ins.CopyTo(zip);
                                            }
                                        } catch (Exception) { }
                                    }
                                }
                            }

                            try {
                                string diag;
                                // dmesg output is added only on a zero exit code; a thrown
                                // exception is logged rather than silently dropped.
                                if (Utils.RunProcess("dmesg", null, out diag) == 0) {
                                    var entry = new ZipEntry("dmesg.txt");
                                    zip.PutNextEntry(entry);
                                    var diagbytes = System.Text.Encoding.UTF8.GetBytes(diag);
                                    zip.Write(diagbytes, 0, diagbytes.Length);
                                }
                            }
                            catch (Exception e) {
                                Log.WriteError("[clientsupport] " + e.ToString());
                            }

                            // Logs from each data directory go into their own folder in the zip,
                            // so files with the same name from different directories do not
                            // collide.
                            path = Path.Combine(localdir, "Logs");
                            if (Directory.Exists(path)) {
                                foreach (var filename in Directory.GetFiles(path)) {
                                    try {
                                        if (filename.Length > 0 && filename[0] != '_') {
                                            using (var ins = File.Open(filename, 
                                                                       FileMode.Open, 
                                                                       FileAccess.Read,
                                                                       FileShare.ReadWrite | FileShare.Delete))
                                            {
                                                var entry = new ZipEntry("ZalsabexLogs/" + Path.GetFileName(filename));
                                                zip.PutNextEntry(entry);
                                                ins.CopyTo(zip);                                    
                                            }
                                        }                                    
                                    }
                                    catch (Exception) {}                            
                                }
                            }

                            // Same collection as the block above, taking logs from the serverdir
                            // directory.
                            path = Path.Combine(serverdir, "Logs");
                            if (Directory.Exists(path)) {
                                foreach (var filename in Directory.GetFiles(path)) {
                                    try {
                                        if (filename.Length > 0 && filename[0] != '_') {
                                            using (var ins = File.Open(filename, 
                                                                       FileMode.Open, 
                                                                       FileAccess.Read,
                                                                       FileShare.ReadWrite | FileShare.Delete))
                                            {
                                                var entry = new ZipEntry("VelneNiaLogs/" + Path.GetFileName(filename));
                                                zip.PutNextEntry(entry);
                                                ins.CopyTo(zip);
                                            }
                                        }
                                    }
                                    catch (Exception) {}
                                }
                            }

                            // These logs are included only when the caller asked for the
                            // RAATServer data.
                            if (pullraatserver) {
                                path = Path.Combine(pserverdir, "Logs");
                                if (Directory.Exists(path))
                                {
                                    foreach (var filename in Directory.GetFiles(path))
                                    {
                                        try
                                        {
                                            if (filename.Length > 0 && filename[0] != '_')
                                            {
                                                using (var ins = File.Open(filename,
                                                                           FileMode.Open,
                                                                           FileAccess.Read,
                                                                           FileShare.ReadWrite | FileShare.Delete))
                                                {
                                                    var entry = new ZipEntry("RAATServerLogs/" + Path.GetFileName(filename));
                                                    zip.PutNextEntry(entry);
                                                    ins.CopyTo(zip);
                                                }
                                            }
                                        }
                                        catch (Exception) {}
                                    }
                                }
                            }

                            // These items are not guarded one by one, so an exception from a
                            // delegate, from CleanPath or from a null contents array sends control
                            // to the error entry and skips everything after it, including the
                            // settings and registry files.
                            foreach (var getclientfiles in _getclientfiles) {
                                var items = getclientfiles();
                                foreach (var item in items) {
                                    // Both parts go through CleanPath before being joined with "/"
                                    // into the entry name.
                                    var item1 = ZalsabexPushCommonHelpers.CleanPath(item.Item1);
                                    var item2 = ZalsabexPushCommonHelpers.CleanPath(item.Item2);
                                    var entry = new ZipEntry(item1 + "/" + item2);
                                    zip.PutNextEntry(entry);
                                    zip.Write(item.Item3, 0, item.Item3.Length);
                                }
                            }

                            // Settings files are copied as whole files, with no filter on their
                            // names.
                            path = Path.Combine(localdir, "Settings");
                            if (Directory.Exists(path)) {
                                foreach (var filename in Directory.GetFiles(path)) {
                                    try {
                                        using (var ins = File.Open(filename, 
                                                                   FileMode.Open, 
                                                                   FileAccess.Read, 
                                                                   FileShare.ReadWrite | FileShare.Delete))
                                        {
                                            var entry = new ZipEntry("ZalsabexSettings/" + Path.GetFileName(filename));
                                            zip.PutNextEntry(entry);
                                            ins.CopyTo(zip);
                                        }
                                    }                            
                                    catch (Exception) {}
                                }
                            }

                            path = Path.Combine(localdir, "Database", "Registry");
                            if (Directory.Exists(path)) {
                                // The registry is walked recursively, unlike the flat Logs and
                                // Settings folders, so its subfolder structure is kept inside the
                                // zip.
                                foreach (var filename in Utils.IterateFilesRecursively(path)) {
                                    try {
                                        using (var ins = File.Open(filename, 
                                                                   FileMode.Open, 
                                                                   FileAccess.Read,
                                                                   FileShare.ReadWrite | FileShare.Delete))
                                        {
                                            // Removing the root path plus one separator character
                                            // leaves the path relative to the root, and
                                            // backslashes become "/" as zip names need; for
                                            // example, root "R" and file "R\a\b" give
                                            // "ZalsabexRegistry/a/b".
                                            var entry = new ZipEntry("ZalsabexRegistry/" + filename.Substring(path.Length+1).Replace("\\","/"));
                                            zip.PutNextEntry(entry);
                                            ins.CopyTo(zip);
                                        }
                                    }                            
                                    catch (Exception) {}
                                }
                            }

                            // Same as the settings block above, for the serverdir directory.
                            path = Path.Combine(serverdir, "Settings");
                            if (Directory.Exists(path)) {
                                foreach (var filename in Directory.GetFiles(path)) {
                                    try {
                                        using (var ins = File.Open(filename, 
                                                                   FileMode.Open, 
                                                                   FileAccess.Read,
                                                                   FileShare.ReadWrite | FileShare.Delete))
                                        {
                                            var entry = new ZipEntry("VelneNiaSettings/" + Path.GetFileName(filename));
                                            zip.PutNextEntry(entry);
                                            ins.CopyTo(zip);
                                        }
                                    }                            
                                    catch (Exception) {}
                                }
                            }

                            // Same recursive copy as above, placed under VelneNiaRegistry.
                            path = Path.Combine(serverdir, "Database", "Registry");
                            if (Directory.Exists(path)) {
                                foreach (var filename in Utils.IterateFilesRecursively(path)) {
                                    try {
                                        using (var ins = File.Open(filename, 
                                                                   FileMode.Open, 
                                                                   FileAccess.Read,
                                                                   FileShare.ReadWrite | FileShare.Delete))
                                        {
                                            var entry = new ZipEntry("VelneNiaRegistry/" + filename.Substring(path.Length+1).Replace("\\","/"));
                                            zip.PutNextEntry(entry);
                                            ins.CopyTo(zip);
                                        }
                                    }                            
                                    catch (Exception) {}
                                }
                            }

                            // Like the RAATServer logs, these settings are included only when
                            // pullraatserver is true.
                            if (pullraatserver) {
                                path = Path.Combine(pserverdir, "Settings");
                                if (Directory.Exists(path))
                                {
                                    foreach (var filename in Directory.GetFiles(path))
                                    {
                                        try
                                        {
                                            using (var ins = File.Open(filename,
                                                                       FileMode.Open,
                                                                       FileAccess.Read,
                                                                       FileShare.ReadWrite | FileShare.Delete))
                                            {
                                                var entry = new ZipEntry("RAATServerSettings/" + Path.GetFileName(filename));
                                                zip.PutNextEntry(entry);
                                                ins.CopyTo(zip);
                                            }
                                        }
                                        catch (Exception) { }
                                    }
                                }
                            }
                        }
                        catch (Exception e) {
                            // The exception text is stored in the zip itself, so a package that is
                            // cut short still shows why.
                            var entry = new ZipEntry("ERROR_GETTING_FILES.txt");
                            zip.PutNextEntry(entry);
                            var bytes = System.Text.Encoding.UTF8.GetBytes(e.ToString());
                            zip.Write(bytes, 0, bytes.Length);
                        }
                    }
                }

                // Reached only after both streams are disposed, so the archive is complete before
                // its path is returned.
                return zipfile;
            } catch {
                // Anything that escapes the inner handler, such as a failure to create the file or
                // to write the error entry, deletes the partial zip, and the original exception is
                // then rethrown.
                try { File.Delete(zipfile); } catch { }
                throw;
            }
        }

        /// <summary>
        /// Sets the zip name encoding and registers the upload command; pullraatserver is captured
        /// here and used for every later upload.
        /// </summary>
        public static void Init(bool pullraatserver)
        {
            // Makes the zip library encode entry names as UTF-8, so names with non-ASCII
            // characters stay readable; it applies to every later DumpSupportPackage call.
            ZipStrings.CodePage = System.Text.Encoding.UTF8.CodePage;

            // The handler only queues the work and returns, so the command completes before any
            // upload has happened.
            PushCommands.Instance.Register("zalsabex", "upload_logs_and_settings2", @"Upload logs to Zalsabex account.
            In: {
                'url'         : string,  // url to send file to
                'description' : string?
            }", (j) =>
            {
                // The work item is an async lambda with no caller awaiting it, so every exception
                // must be caught inside it, as the catch below does.
                ThreadPool.QueueUserWorkItem(async (b) =>
                {
                    try
                    {
                        // The upload name joins the device UploadId with the UTC time in
                        // round-trip format, minus its hyphens and colons, giving
                        // Logs-<id>-<digits>T<digits>.<fraction>Z.zip.
                        var up = new RemoteSupportUploader(
                            string.Format("Logs-{0}-{1}.zip", DeviceMap.Instance.UploadId, DateTime.UtcNow.ToString("o").Replace("-", "").Replace(":", "")),
                            j.GetString("url"));
                        await up.Start();

                        // The upload is started before the package is built, so a failed start
                        // skips the work of building the zip.
                        var zipfile = DumpSupportPackage(pullraatserver);
                        try
                        {
                            using (var fs = File.OpenRead(zipfile))
                                await up.Finish(fs);
                        }
                        finally
                        {
                            // The zip is deleted whether or not Finish succeeds, so failed uploads
                            // do not leave files in Temp.
                            File.Delete(zipfile);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.WriteError("[clientsupport] " + e.ToString());
                    }
                });
            });
        }

        /// <summary>
        /// Appends one command's result to sb, either "Ran" or "Failed to run" with the exit code,
        /// followed by stdout and stderr sections that appear only when they are not blank;
        /// exceptions are written into sb rather than thrown, so one bad command never stops the
        /// rest.
        /// </summary>
        static void run(StringBuilder sb, string cmd, string args)
        {
            try {
                string stdout;
                string stderr;
                // A null args is formatted as empty text, so a command with no arguments shows as,
                // for example, "Ran 'uptime '".
                var rc = Utils.RunProcess(cmd, args, out stdout, out stderr);
                if (rc != 0) {
                    sb.AppendLine(string.Format("Failed to run '{0} {1}': exit code {2}", cmd, args, rc));
                    if (!string.IsNullOrWhiteSpace(stdout)) {
                        sb.AppendLine("--stdout------------------------------------------------------------------------------");
                        sb.AppendLine(stdout);
                    }
                    if (!string.IsNullOrWhiteSpace(stderr)) {
                        sb.AppendLine("--stderr------------------------------------------------------------------------------");
                        sb.AppendLine(stderr);
                    }
                } else {
                    sb.AppendLine(string.Format("Ran '{0} {1}'", cmd, args));
                    if (!string.IsNullOrWhiteSpace(stdout)) {
                        sb.AppendLine("--stdout------------------------------------------------------------------------------");
                        sb.AppendLine(stdout);
                    }
                    if (!string.IsNullOrWhiteSpace(stderr)) {
                        sb.AppendLine("--stderr------------------------------------------------------------------------------");
                        sb.AppendLine(stderr);
                    }
                }
            }
            catch (Exception e) {
                sb.AppendLine(string.Format("Failed to run '{0} {1}': {2}", cmd, args, e));
            }
            // A blank line always separates one command's output from the next.
            sb.AppendLine("");
        }

        /// <summary>
        /// Runs a fixed list of shell commands in order and returns their combined text, or logs
        /// the error and returns null if something outside run throws.
        /// </summary>
        static string _GetAdditionalSystemInfo()
        {
            try {
                var sb = new StringBuilder();
                run(sb, "cat", "/etc/resolv.conf");
                run(sb, "uptime", null);
                run(sb, "df", "-h");
                run(sb, "mount", null);
                run(sb, "ls", "-l /sys/block/");
                run(sb, "ifconfig", "-a");
                run(sb, "netstat", "-na");
                run(sb, "netstat", "-nr");
                run(sb, "aplay", "-l");
                // Card numbers 0 to 7 are all tried; a card that is not present only adds a
                // failure line from cat.
                run(sb, "cat", "/proc/asound/card0/stream0");
                run(sb, "cat", "/proc/asound/card1/stream0");
                run(sb, "cat", "/proc/asound/card2/stream0");
                run(sb, "cat", "/proc/asound/card3/stream0");
                run(sb, "cat", "/proc/asound/card4/stream0");
                run(sb, "cat", "/proc/asound/card5/stream0");
                run(sb, "cat", "/proc/asound/card6/stream0");
                run(sb, "cat", "/proc/asound/card7/stream0");
                run(sb, "cat", "/proc/cpuinfo");
                return sb.ToString();
            } catch (Exception e) {
                Log.WriteError("[clientsupport] " + e.ToString());
                return null;
            }
        }
    }
}
