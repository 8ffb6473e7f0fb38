/*
 * Runs at startup to split data held in a single Zalsabex local application data folder into
 * separate Zalsabex and VelneNia folders. Start drives a loop over MigrateState and records each
 * decision in migration_logs.txt, so a run that crashes resumes where it left off; a registry flag
 * marks the work as done. The checking step picks a source by comparing account file times and the
 * local broker flag, then optionally moves VelneNia's data into a timestamped backup. Migrating
 * moves Zalsabex's subfolders into VelneNia and copies client registry data and settings back
 * through Zalsabex.tmp. All paths are static fields, and the -slowsplitdbmigration value adds
 * delays between steps.
 */
using Zendazo;
using QuameRio;
using Broo.Math;

using System.Reflection.Emit;

using System.Drawing.Text;
using System.Diagnostics;
using System.IO;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Management;
using System.Windows.Forms;
using System.Web;

using Eldelin.Client;
using Eldelin.Client.Models;
using Zalsabex.Client.Desktop;
using Zalsabex.Client.Models;
using CalriRio.PlatformTools;
using Zalsabex.Client;

namespace Eldelin{
    public static class SimplifiedBuildMigration
    {
        /// <summary>
        /// Start steps through these states in declaration order, but may skip BackingUpDatabases
        /// or go straight to Finished; the loop ends as soon as Finished is reached.
        /// </summary>
        public enum MigrateState {
            NotStarted,
            CheckingIfDatabasesExist,
            BackingUpDatabases,
            Migrating,
            Finished
        }

        /// <summary>
        /// Start leaves this at Finished, so a second Start call in the same process runs no steps
        /// and goes straight to the final cleanup.
        /// </summary>
        private static MigrateState __state = MigrateState.NotStarted;

        /// <summary>
        /// Static initializers run in text order, so __zalsabex is set before __roontemp and
        /// __migration_logs_path are built from it; if they were reordered, those two would be
        /// built from null.
        /// </summary>
        private static string
            __appnamemodifier = Base.Utils.AppNameModifier,
            __localappdata = Base.Utils.GetLocalApplicationDataDirectory("", ""),
            __zalsabex = Base.Utils.GetLocalApplicationDataDirectory("", "Zalsabex" + __appnamemodifier),
            __velnenia = Base.Utils.GetLocalApplicationDataDirectory("", "VelneNia" + __appnamemodifier),
            __roontemp = __zalsabex + ".tmp",
            __velneniabackup = null,
            __migration_logs_path = Path.Combine(__zalsabex, "migration_logs.txt");



        /// <summary>
        /// A missing directory counts as empty; otherwise the result is true if any file exists at
        /// any depth.
        /// </summary>
        private static bool _checkIfDirectoryHasFiles(string dir, bool recursive = true) {
            var directory = new DirectoryInfo(dir);

            if (!directory.Exists) {
                return false;
            }

            var length = directory.GetFiles().Length;
            var hasFiles = length != 0;

            if (recursive) {
                var subdirs = directory.GetDirectories();

                foreach (var subdir in subdirs) {
                    // Because || short-circuits, once a file is found the remaining subdirectories
                    // are not scanned.
                    hasFiles = hasFiles || _checkIfDirectoryHasFiles(subdir.FullName);
                }
            }

            return hasFiles;
        }

        /// <summary>
        /// Lines are read in order and later lines override earlier ones. For example,
        /// "Source=Zalsabex" followed by "VelneNiaBackup=P" yields BackingUpDatabases and restores
        /// P as the backup path. An empty or missing file yields CheckingIfDatabasesExist.
        /// </summary>
        private static MigrateState _readMigrationLogs(string path) {
            Base.Log.WriteDebug("[Migrate] Try reading migration_logs.txt for information on where to start");

            if (!File.Exists(path)) {
                File.Create(path).Close(); //create empty file in cases where it doesn't exist
            }

            var startState = MigrateState.CheckingIfDatabasesExist;
            using (var reader = new StreamReader(path)) {
                var line = reader.ReadLine();
                while (line != null) {
                    // The limit of 2 keeps any further '=' characters inside the value, so backup
                    // paths are read back whole.
                    var keyval = line.Split('=', 2);
                    if (keyval[0] == "Source") {
                        // Only Source=Zalsabex leads to a backup. Any other Source value means the
                        // server folder is kept and nothing moves.
                        startState = keyval[1] == "Zalsabex" ? MigrateState.BackingUpDatabases : MigrateState.Finished;
                        Base.Log.WriteDebug("[Migrate] Read Source = " + keyval[1] + " from migration_logs.txt");
                    } else if (keyval[0] == "VelneNiaBackup") {
                        __velneniabackup = keyval[1];
                        Base.Log.WriteDebug("[Migrate] Read VelneNiaBackup = " + __velneniabackup + " from migration_logs.txt");
                    } else if (keyval[0] == "Migrating" && keyval[1] == "true") {
                        startState = MigrateState.Migrating;
                        Base.Log.WriteDebug("[Migrate] Read Migrating = true from migration_logs.txt");
                    }
                    line = reader.ReadLine();
                }
            }

            Base.Log.WriteDebug($"[Migrate] Finish reading migration_logs.txt, startState = {startState}");

            return startState;
        }


        /// <summary>
        /// Builds count copies of value; Start's helpers use it for tree indentation, so depth 2
        /// gives "|  |  " and depth 0 gives an empty prefix.
        /// </summary>
        private static string _stringRepeat(string value, int count) {
            return new StringBuilder(value.Length * count).Insert(0, value, count).ToString();
        }
        private static void _mergeIntoDirectory(string src, string dst, bool copy = false) {
            _mergeIntoDirectory(src, dst, 0, copy);
        }
        /// <summary>
        /// Copies or moves every file from src into dst at every depth, overwriting files that
        /// share a name and creating folders as needed. A missing src returns after only logging.
        /// In move mode, src is deleted after its contents, and that non-recursive delete throws if
        /// anything is still left in it.
        /// </summary>
        private static void _mergeIntoDirectory(string src, string dst, int depth, bool copy = false) {
            // This flag only changes the log text; the actual delay comes from _sleep, which also
            // needs the value to parse as a number.
            var isslow = EldelinCommandLine.Get("slowsplitdbmigration") != null;
            var pre = _stringRepeat("|  ", depth);
            var m1 = "+- [Migrate] Begin";
            var m2 = copy ? " copy" : " move";
            Base.Log.WriteDebug(pre + m1 + m2 + $" {src} to {dst}" + (isslow ? ", now sleeping..." : ""));
            _sleep(false);

            var dire = new DirectoryInfo(src);


            if (!dire.Exists) {
                return;
            }

            Directory.CreateDirectory(dst);

            var files = dire.GetFiles();
            foreach (var file in files) {
                var dest = Path.Combine(dst, file.Name);
                if (copy) {
                    file.CopyTo(dest, true);
                } else {
                    file.MoveTo(dest, true);
                }
                Base.Log.WriteDebug(_stringRepeat("|  ", depth + 1) + "+- [Migrate]" + (copy ? " Copying" : " Moving") + " file " + file.Name + (isslow ? ", now sleeping..." : ""));
                _sleep(false);
            }

            var dirs = dire.GetDirectories();
            foreach (var subdir in dirs) {
                var newdst = Path.Combine(dst, subdir.Name);
                _mergeIntoDirectory(subdir.FullName, newdst, depth + 1, copy);
            }

            if (!copy) {
                Directory.Delete(src);
            }
        }

        /// <summary>
        /// A failure in one top-level folder is logged and the remaining folders still move; the
        /// first failure is then thrown, so a partial move never counts as done.
        /// </summary>
        private static void _moveDirectory(string fromPath, string toPath) {
            if (!Directory.Exists(fromPath)) {
                return;
            }

            // Only subfolders are moved; files lying directly in fromPath stay where they are.
            var dirs = Directory.GetDirectories(fromPath);
            Exception failed = null;
            foreach (var dir in dirs) {
                var dirname = Path.GetFileName(dir);
                // Skip Application Directory so we won't break "Run as Administrator" if user doesn't have permission
                // Skip Logs Directory because...we want to continue logging until we have migrated
                if (dirname != "Application" && dirname != "Logs") {
                    try {
                        _mergeIntoDirectory(Path.Combine(fromPath, dirname), Path.Combine(toPath, dirname));
                    } catch (Exception e) {
                        Base.Log.WriteWarning($"{e}");
                        // Keeps the first exception, so the error thrown at the end is the
                        // earliest one seen.
                        failed = failed ?? e;
                    }
                }
            }
            if (failed != null) {
                throw failed;
            }
        }

        /// <summary>
        /// Moves VelneNia's data, except Logs, into a backup folder named with the current local
        /// time as yyyyMMdd_HHmmss digits, and copies Application rather than moving it.
        /// </summary>
        private static void _backupDatabase() {
            var date = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            // On a resume the path read from the logs is kept, so a rerun continues into the same
            // backup folder instead of creating a new one.
            __velneniabackup = __velneniabackup ?? Base.Utils.GetLocalApplicationDataDirectory("", "VelneNia" + __appnamemodifier + "-Backup" + date);
            // This is appended so the Source line written just before it survives; the file then
            // holds both lines for _readMigrationLogs.
            _writeLogs("VelneNiaBackup=" + __velneniabackup, true);

            Base.Log.WriteDebug($"[Migrate] Creating backup directory: {__velneniabackup}");
            Directory.CreateDirectory(__velneniabackup);
            _sleep(true);

            Base.Log.WriteDebug($"[Migrate] Backing up by moving VelneNia data from {__velnenia} to {__velneniabackup}");
            // Logs is skipped by _moveDirectory and is not copied afterwards, so it is not
            // included in the backup folder.
            _moveDirectory(__velnenia, __velneniabackup);
            // Need to copy Application Directory but won't move since the installer needs it
            _mergeIntoDirectory(Path.Combine(__velnenia, "Application"), Path.Combine(__velneniabackup, "Application"), true);
            _sleep(true);
        }

        /// <summary>
        /// Any exception here leaves the Migrating=true log in place, and Start then skips the
        /// registry flag, so the next launch runs this whole method again.
        /// </summary>
        private static void _migrateDatabase() {
            Base.Log.WriteDebug($"[Migrate] Begin moving old {__zalsabex} to new {__velnenia}");
            // Application and Logs are not moved, so they stay in the Zalsabex folder.
            _moveDirectory(__zalsabex, __velnenia);
            Base.Log.WriteDebug($"[Migrate] Finish moving old {__zalsabex} to new {__velnenia}");
            _sleep(true);

            // Staging in Zalsabex.tmp keeps the client copies separate until the move out of
            // __zalsabex has finished.
            Directory.CreateDirectory(__roontemp);

            Base.Log.WriteDebug($"[Migrate] Copy Database/Registry/Client from new VelneNia to Zalsabex.tmp");
            if (Directory.Exists(Path.Combine(__velnenia, "Database", "Registry", "Client")))
                _mergeIntoDirectory(Path.Combine(__velnenia, "Database", "Registry", "Client"), Path.Combine(__roontemp, "Database", "Registry", "Client"), true);
            _sleep(true);

            Base.Log.WriteDebug($"[Migrate] Copy Settings from new VelneNia to Zalsabex.tmp");
            if (Directory.Exists(Path.Combine(__velnenia, "Settings")))
                _mergeIntoDirectory(Path.Combine(__velnenia, "Settings"), Path.Combine(__roontemp, "Settings"), true);
            _sleep(true);

            Base.Log.WriteDebug($"[Migrate] Copy Zalsabex.tmp to new Zalsabex");
            // This is a copy rather than a move, so Zalsabex.tmp stays intact if this step is
            // interrupted.
            _mergeIntoDirectory(__roontemp, __zalsabex, true);

            Base.Log.WriteDebug($"[Migrate] Remove Database/Cache from new VelneNia");
            // These deletes are recursive and swallow every error, so a missing folder is simply
            // skipped.
            try { Directory.Delete(Path.Combine(__velnenia, "Database", "Cache"), true); } catch {}
            _sleep(true);
            Base.Log.WriteDebug($"[Migrate] Remove Database/Cx from new VelneNia");
            try { Directory.Delete(Path.Combine(__velnenia, "Database", "Cx"), true); } catch {}
            _sleep(true);
            Base.Log.WriteDebug($"[Migrate] Remove Temp from new VelneNia");
            try { Directory.Delete(Path.Combine(__velnenia, "Temp"), true); } catch {}
            _sleep(true);
            Base.Log.WriteDebug($"[Migrate] Remove Cache from new VelneNia");
            try { Directory.Delete(Path.Combine(__velnenia, "Cache"), true); } catch {}
            _sleep(true);

            Base.Log.WriteDebug($"[Migrate] Rerun applicationcommons.cs to generate empty subdirectories for the 2 new directories");
            Eldelin.Client.ApplicationCommon.InitDirectories(__zalsabex);
            Eldelin.Client.ApplicationCommon.InitDirectories(__velnenia); //often unneeded because VelneNia will create the directory when it is being run after migration
            _sleep(true);

            // Zalsabex.tmp is removed only at the end. A crash before this leaves it for the rerun
            // to merge again.
            if (Directory.Exists(__roontemp))
                Directory.Delete(__roontemp, true);
        }

        private static void _writeLogs(string text, bool append = false) {
            // Without append the file is replaced, so writing Source or Migrating=true wipes
            // earlier lines such as VelneNiaBackup.
            using (StreamWriter outputFile = append? File.AppendText(__migration_logs_path) : new StreamWriter(__migration_logs_path)) {
                outputFile.WriteLine(text);
            }
        }

        /// <summary>
        /// A delay happens only if -slowsplitdbmigration parses as an integer; for example, a value
        /// of 500 waits 500 ms at each call, while a non-numeric value causes no wait at all.
        /// </summary>
        private static void _sleep(bool log = true) {
            string str;
            int i;
            if ((str = EldelinCommandLine.Get("slowsplitdbmigration")) != null && Int32.TryParse(str, out i)) {
                if (log) Debug.WriteDebug("[Migrate] Sleeping for {0} milliseconds because of -slowsplitdbmigration...", i);
                System.Threading.Thread.Sleep(i);
            }
        }

        /// <summary>
        /// Returns null for a missing file; Start treats null as DateTime.MinValue, so a missing
        /// file always counts as older than one that exists.
        /// </summary>
        private static DateTime? _getFileDate(string path) {
            DateTime? time = null;
            if (File.Exists(path))
                time = File.GetLastWriteTime(path);

            return time;
        }

        //This function assumes that it is being called in the main thread upon program startup before any Zalsabex server/client related stuff loaded!!!
        //returns true iff the VelneNia should be started after migration
        public static bool Start(bool isconnectedtolocalbroker, bool showSplashScreen) {
            // This counts as a fresh install only when the Database folder under the default local
            // data directory holds no files at any depth and there are no migration logs.
            var isfreshinstall = !_checkIfDirectoryHasFiles(Path.Combine(Base.Utils.GetLocalApplicationDataDirectory(), "Database")) && !File.Exists(__migration_logs_path);
            var registry = EldelinRegistry.Get("Core","simplified_build_migration_finished");

            // A logs file takes priority over the registry flag, so an unfinished run always
            // resumes.
            if (File.Exists(__migration_logs_path)) {
                Base.Log.WriteDebug("[Migrate] Resuming migration from previous crash");
            } else if (registry.Exists && registry.Bool) {
                Base.Log.WriteDebug("[Migrate] Skipping, migration process already finished");
                return false;
            } else if (isfreshinstall) {
                Base.Log.WriteDebug("[Migrate] Skipping, no need to migrate a fresh install");
                // Marks the work as done without creating any folders or writing logs.
                registry.Bool = true;
                return false;
            }

            Base.Log.WriteDebug("[Migrate] Beginning migration");
            Directory.CreateDirectory(__zalsabex);
            Directory.CreateDirectory(__velnenia);

            ISplashScreen splash = null;
            if (showSplashScreen) {
                PT.Start("splash");
                splash = new SplashScreen();
                splash.Show();
                PT.End();
            }

            // The VelneNia lock is held from the checking step until the finally block releases
            // it.
            Zalsabex.AppLock.MultiProcessLock? mutex = null;
            var needtostartserveronquit = false;
            MigrateState? resumestate = null;

            try {
                while (__state != MigrateState.Finished) {
                    _sleep();

                    switch (__state) {
                        case MigrateState.NotStarted:
                            Base.Log.WriteDebug("");
                            Base.Log.WriteDebug("[Migrate] MigrateState.NotStarted");
                            __state = _readMigrationLogs(__migration_logs_path);
                            // A resumed BackingUpDatabases or Migrating state still goes through
                            // the checking step first to take the VelneNia lock, then returns to
                            // the saved state. A Finished state read from the logs ends the loop
                            // at once.
                            if (__state == MigrateState.BackingUpDatabases || __state == MigrateState.Migrating) {
                                resumestate = __state;
                                __state = MigrateState.CheckingIfDatabasesExist;
                            }
                            break;

                        case MigrateState.CheckingIfDatabasesExist:
                            Base.Log.WriteDebug("");
                            Base.Log.WriteDebug("[Migrate] MigrateState.CheckingIfDatabasesExist");

                            var roonexists = Directory.Exists(Path.Combine(__zalsabex, "Database")) || Directory.Exists(Path.Combine(__zalsabex, "Settings"));
                            var velneniaexists = Directory.Exists(Path.Combine(__velnenia, "Database")) || Directory.Exists(Path.Combine(__velnenia, "Settings"));


                            // Taking the lock is only tried when VelneNia already has data or a
                            // run is being resumed.
                            if (velneniaexists || resumestate.HasValue) {
                                var loop = 20;  // about 10 seconds
                                var got = false;

                                Base.Log.WriteDebug("Checking if VelneNia is running");
                                
                                // The counter is decremented before it is tested, so starting from
                                // 20 gives 19 tries, each failed one waiting at least 500 ms.
                                while ((loop = loop - 1) != 0) {
                                    var myMutex = Zalsabex.AppLock.GetAppLock(Zalsabex.AppLock.AppLockType.VelneNia);
                                    if (myMutex.IsSuccess) {
                                        Base.Log.WriteDebug("VelneNia is not running, proceeding with migration process");
                                        mutex = myMutex.Value;
                                        got = true;
                                        break;
                                    } else {
                                        Base.Log.WriteDebug("VelneNia is running, telling it to quit and retrying");
                                        needtostartserveronquit = true;
                                        Zalsabex.IPC.SendMessage("ZalsabexGoer" + Base.Utils.AppNameModifier, "QUIT");
                                        System.Threading.Thread.Sleep(500); //this is just a bare minimum, we don't know how long it'll take the other client/broker to kill the server
                                        foreach (var p in Process.GetProcessesByName("VelneNia")) {
                                            try {
                                                p.Kill();
                                            } catch (Exception ex) {
                                                Base.Log.WriteWarning("Exception trying to kill VelneNia process: {0}", ex);
                                            }
                                        }
                                    }
                                }

                                // Exits with code 10 if all the tries fail.
                                if (!got) {
                                    Base.Log.WriteError("VelneNia is running and attempting to tell it to quit failed, we need to migrate and can't proceed with VelneNia Running.  Exiting.");
                                    Base.Utils.Exit(10);
                                }
                            }

                            if (resumestate.HasValue) {
                                __state = resumestate.Value;
                                break;
                            }

                            if (roonexists && velneniaexists) {
                                // The account_v3 times decide the source; the account_v2 times are
                                // used only when both account_v3 files are missing.
                                var roondate = (_getFileDate(Path.Combine(__zalsabex, "Database/Core/account_v3")) ?? DateTime.MinValue);
                                var velneniadate = (_getFileDate(Path.Combine(__velnenia, "Database/Core/account_v3")) ?? DateTime.MinValue);

                                if (roondate == DateTime.MinValue && velneniadate == DateTime.MinValue) {
                                    roondate = (_getFileDate(Path.Combine(__zalsabex, "Database/Core/account_v2")) ?? DateTime.MinValue);
                                    velneniadate = (_getFileDate(Path.Combine(__velnenia, "Database/Core/account_v2")) ?? DateTime.MinValue);
                                }

                                // VelneNia being newer keeps VelneNia. Zalsabex being newer while
                                // connected to a local broker backs VelneNia up. Not being
                                // connected keeps VelneNia. Equal times while connected, for
                                // example both files missing, also lead to a backup.
                                if (velneniadate > roondate) {
                                    Base.Log.WriteDebug("[Migrate] ZALSABEX and VELNENIA directories both exist and the Zalsabex Server was logged into last, no migration needed because we want to use the existing VelneNia directory");
                                    _writeLogs("Source=VelneNia");
                                    __state = MigrateState.Finished;
                                } else if (isconnectedtolocalbroker && roondate > velneniadate) {
                                    Base.Log.WriteDebug("[Migrate] ZALSABEX and VELNENIA directories both exist and Zalsabex was logged into last, proceeding to backup VELNENIA database");
                                    _writeLogs("Source=Zalsabex");
                                    __state = MigrateState.BackingUpDatabases;
                                } else if (!isconnectedtolocalbroker) {
                                    Base.Log.WriteDebug("[Migrate] ZALSABEX and VELNENIA directories both exist and we were NOT connected to a local broker, no migration needed because we want to use the existing VelneNia directory");
                                    _writeLogs("Source=VelneNia");
                                    __state = MigrateState.Finished;
                                } else {
                                    Base.Log.WriteDebug("[Migrate] ZALSABEX and VELNENIA directories both exist and we were connected to a local broker, proceeding to backup VELNENIA database");
                                    _writeLogs("Source=Zalsabex");
                                    __state = MigrateState.BackingUpDatabases;
                                }
                            } else if (roonexists) { //only when zalsabex server doesnt exist (no server dir)
                                Base.Log.WriteDebug("[Migrate] Only ZALSABEX directory exists, migrating it to separate Zalsabex and VelneNia directories");
                                _writeLogs("Source=Zalsabex");
                                __state = MigrateState.Migrating;
                            } else { //only server exists
                                Base.Log.WriteDebug("[Migrate] Only VELNENIA directory exist, no migration needed because we want to use the existing VelneNia directory");
                                _writeLogs("Source=VelneNia");
                                __state = MigrateState.Finished;
                            }
                            break;
                        case MigrateState.BackingUpDatabases:
                            Base.Log.WriteDebug("");
                            Base.Log.WriteDebug("[Migrate] MigrateState.BackingUpDatabases");
                            _backupDatabase();
                            __state = MigrateState.Migrating;
                            break;
                        case MigrateState.Migrating:
                            Base.Log.WriteDebug("");
                            Base.Log.WriteDebug("[Migrate] MigrateState.Migrating");
                            // The marker is written before the work starts, replacing the file, so
                            // a crash during _migrateDatabase resumes here.
                            _writeLogs("Migrating=true");
                            _migrateDatabase();
                            __state = MigrateState.Finished;
                            break;
                    }
                }
            } finally {
                // The cleanup below runs whether the loop finishes or throws.
                if (splash != null) {
                    splash.Dispose();
                }
                if (mutex.HasValue) {
                    mutex.Value.Close();
                    mutex = null;
                }
                // Restarts VelneNia only if this run asked it to quit.
                if (needtostartserveronquit) {
                    Zalsabex.VelneNiaRunner.Start();
                }
            }

            Base.Log.WriteDebug("");
            Base.Log.WriteDebug("[Migrate] MigrateState.Finished");
            // The registry flag is set and the logs are deleted only after the loop ends normally;
            // an exception thrown from the loop skips both.
            registry.Bool = true;

            File.Delete(__migration_logs_path);

            // Returns true exactly when VelneNia was found running and was asked to quit.
            return needtostartserveronquit;
        }
    }
}
