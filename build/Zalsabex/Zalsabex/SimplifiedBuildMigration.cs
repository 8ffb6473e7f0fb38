using System;
using System.IO;
using System.Linq;

namespace Zalsabex
{
    
    /// <summary>
    /// Splits the old single data folder into a client folder and a server folder once per install.
    /// Progress is kept in migration_logs.txt inside the client folder so a crash mid-run resumes
    /// at the recorded step, and the file is deleted only after the whole run succeeds.
    /// </summary>
    public static class SimplifiedBuildMigration
    {       
        /// <summary>
        /// States run in declaration order, except that Finished can be reached straight from
        /// CheckingIfDatabasesExist when the server folder is reused as it is.
        /// </summary>
        public enum MigrateState
        {
            NotStarted,
            CheckingIfDatabasesExist,
            BackingUpDatabases,
            Migrating,
            Finished
        }
        
        /// <summary>
        /// Used with a limit of 2 so a value that itself contains '=' (such as a path) stays whole
        /// in the second part.
        /// </summary>
        readonly static char[] __keyvalseparator = new char[] { '=' };
        /// <summary>
        /// Process-wide state, so Start must not run twice in one process: a second call would see
        /// Finished and skip straight to the end.
        /// </summary>
        static MigrateState __state = MigrateState.NotStarted;
        static string __appnamemodifier = AppEnvironment.AppNameModifier;
        static string __localappdata = AppEnvironment.GetLocalApplicationDataDirectory("", "");
        static string __zalsabex = AppEnvironment.GetLocalApplicationDataDirectory("", "Zalsabex" +__appnamemodifier);
        static string __velnenia = AppEnvironment.GetLocalApplicationDataDirectory("", "VelneNia" + __appnamemodifier);
        /// <summary>
        /// Sits beside the client folder, not inside it, so merging it back into the client folder
        /// cannot copy it into itself.
        /// </summary>
        static string __roontemp = __zalsabex + ".tmp";
        /// <summary>
        /// Stays null until a backup path is read back from the log or made by _backupDatabase, so
        /// a resumed backup reuses the same folder instead of making a second timestamped one.
        /// </summary>
        static string __velneniabackup = null;
        static string __migration_logs_path = Path.Combine(__zalsabex, "migration_logs.txt");

        // Return true if the given directory has a file, including hidden files
        static bool _checkIfDirectoryHasFiles(string dir, bool recursive=true)
        {
            // Recursion only ever sets result to true, so an empty tree of folders counts as
            // having no files.
            DirectoryInfo dinfo = new DirectoryInfo(dir);

            // return false if folder doesn't exist
            if (! dinfo.Exists) {
                return false;
            }

            // return true if a file is found in the current directory
            bool result = dinfo.GetFiles().Length != 0;

            // return true if a file is found in a subdirectory
            if (recursive) {
                foreach (var subdir in dinfo.GetDirectories()) {
                    // Once result is true, || short-circuits, so the remaining subfolders are not
                    // scanned.
                    result = result || _checkIfDirectoryHasFiles(subdir.FullName);
                }
            }

            return result;
        }

        /// <summary>
        /// Replays migration_logs.txt line by line, and later lines override earlier ones. For
        /// example, "Source=Zalsabex" followed by "Migrating=true" resumes at Migrating, not at
        /// BackingUpDatabases.
        /// </summary>
        static MigrateState _readMigrationLogs(string path)
        {
            Base.Log.WriteDebug("[Migrate] Try reading migration_logs.txt for information on where to start");
            if (! File.Exists(path))
            {
                // An empty log yields CheckingIfDatabasesExist, the same as a first run.
                File.Create(path).Close();
            }

            // Read logs to determine what the starting point should be
            MigrateState startState = MigrateState.CheckingIfDatabasesExist;
            using (var reader = new StreamReader(path))
            {
                string line = reader.ReadLine();
                while (line != null)
                {
                    // A line without '=' gives a one-element array, so the info[1] lookups below
                    // would throw on such a line under a matching key.
                    var info = line.Split(__keyvalseparator, 2);
                    // Resume from the recorded source
                    if (info[0] == "Source")
                    {
                        // Any recorded source other than "Zalsabex" means the server folder was
                        // kept as it is, so nothing is left to do.
                        startState = info[1] == "Zalsabex" ? MigrateState.BackingUpDatabases : MigrateState.Finished;
                        Base.Log.WriteDebug("[Migrate] Read Source = " + info[1] + " from migration_logs.txt");
                    }

                    // If VelneNiaBackup directory is saved, reuse it
                    else if (info[0] == "VelneNiaBackup")
                    {
                        __velneniabackup = info[1];
                        Base.Log.WriteDebug("[Migrate] Read VelneNiaBackup = " + __velneniabackup + " from migration_logs.txt");
                    }

                    // If a migration was happening, continue to migrate
                    else if (info[0] == "Migrating" && info[1] == "true")
                    {
                        startState = MigrateState.Migrating;
                        Base.Log.WriteDebug("[Migrate] Read Migrating = true from migration_logs.txt");
                    }

                    line = reader.ReadLine();
                }
            }
            Base.Log.WriteDebug($"[Migrate] Finish reading migration_logs.txt, startState = {startState}");
            return startState;
        }

        // Method to repeat a string <count> times
        static string _stringRepeat(string value, int count)
        {
            // StringBuilder.Insert with a count repeats the value. For example, ("|  ", 2) gives
            // "|  |  ", the tree indent for depth 2.
            return new System.Text.StringBuilder(value.Length * count).Insert(0, value, count).ToString();
        }

        // Merges a subdirectory from one root directory to another
        // Especially important since moving one directory to an existing directory can't overwrite
        static void _mergeIntoDirectory(string src, string dst, bool copy=false)
        {
            const int depth = 0;
            _mergeIntoDirectory(src, dst, depth, copy);
        }
        /// <summary>
        /// Depth only controls the log indent; each level adds one "|  " before the "+-" marker.
        /// </summary>
        static void _mergeIntoDirectory(string src, string dst, int depth, bool copy=false)
        {
            const string prefix = "|  ";
            // The switch only adds a note to the log text; the actual pause comes from _sleep, and
            // only when its value parses as an int.
            bool slow = CommandLine.Get("slowsplitdbmigration") != null;

            var sb = new System.Text.StringBuilder(prefix.Length * depth);
            sb.Insert(0, prefix, depth);

            // Common log for _mergeIntoDirectory copy/move operations
            var beginText = "+- [Migrate] Begin";
            var cpmvText = copy ? " copy" : " move";
            var sleepText = (slow ? ", now sleeping..." : "");
            
            Base.Log.WriteDebug(sb.ToString() + beginText + cpmvText + $" {src} to {dst}" + sleepText);
            _sleep(false);

            var srcDirInfo = new DirectoryInfo(src);
            if (!srcDirInfo.Exists) {
                // A missing source is a no-op, so rerunning a merge after a crash where the source
                // was already removed does nothing.
                return;
            }
            // ensures destination always exists, if it's already there it's just a no-op
            Directory.CreateDirectory(dst);

            // Move all files from this src directory to the destination
            foreach (var fi in srcDirInfo.GetFiles())
            {
                var tgtPath = Path.Combine(dst, fi.Name);
                if (copy) {
                    // Overwrite is true on both branches so that resuming after a partial merge
                    // can replace files already at the destination.
                    fi.CopyTo(tgtPath, true);
                }
                else {
                    fi.MoveTo(tgtPath, true);
                }

                // Common log for _mergeIntoDirectory copy/move operations
                Base.Log.WriteDebug(_stringRepeat(prefix, depth + 1) + "+- [Migrate]" + (copy ? " Copying":" Moving") + " file " + fi.Name + (slow ? ", now sleeping..." : ""));
                _sleep(false);
            }

            // For every subdirectory in the source, merge it into the corresponding subdirectory in the destination directory
            foreach (var diSourceSubDir in srcDirInfo.GetDirectories())
            {                
                var nextTargetSubDir = Path.Combine(dst, diSourceSubDir.Name);
                _mergeIntoDirectory(diSourceSubDir.FullName, nextTargetSubDir, depth + 1, copy);
            }
            
            // Cleans up the emptied directory if it is not a copy operation
            if (copy == false)
            {
                // Non-recursive delete, which throws if anything is left behind. Every file and
                // subfolder has been moved out by this point, so the folder should be empty.
                Directory.Delete(src);
            }
        }

        /// <summary> Move folders from one directory to another, should not be used on Logs and Application directories which we should only copy per _mergeIntoDirectory </summary>
        static void _moveDirectory(string fromPath, string toPath)
        {
            // Nothing to move
            if (! Directory.Exists(fromPath)) {
                // Only the top-level Application and Logs folders stay behind; top-level files in
                // fromPath are not moved either.
                return;
            }
            //"Application", "Logs" should not be moved

            // Move all subdirectories from this src directory to the destination, forced merge needed because we are moving into non-empty directory
            Exception failed = null;
            foreach (var folderFullPath in Directory.GetDirectories(fromPath))
            {
                // skip special folders
                string folderName = Path.GetFileName(folderFullPath);                
                if (folderName == "Application" || folderName == "Logs") {
                    continue;
                }
                
                try 
                {
                    // Each folder is merged on its own, so one failing folder is logged and the
                    // rest still move.
                    _mergeIntoDirectory(Path.Combine(fromPath, folderName), Path.Combine(toPath, folderName));
                } catch (Exception e) { 
                    Base.Log.WriteWarning($"{e}");
                    failed = failed ?? e;
                }
            }
            if (failed != null) {
                throw failed;
            }
        }

        /// <summary>
        /// The backup path is written to the log before any data moves, so a crash mid-backup
        /// resumes into the same folder.
        /// </summary>
        static void _backupDatabase()
        {
            // Back up the VelneNia directory into a timestamped backup directory
            var dstvelneniafilename = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            // The timestamp has second resolution, e.g. "20240102_030405", and is only used when
            // no backup path was read from the log.
            __velneniabackup = __velneniabackup ?? 
                    AppEnvironment.GetLocalApplicationDataDirectory("", "VelneNia"+__appnamemodifier+"-Backup"+dstvelneniafilename);
            // Write Backup path to migration_logs.txt
            _writeLogs("VelneNiaBackup=" + __velneniabackup, append: true);

            // Make backup directory first and fail the migration when the directory cannot be made
            Base.Log.WriteDebug("[Migrate] Creating backup directory: " + __velneniabackup);
            // Created before anything moves so that a failure to create it throws here, before the
            // server folder is touched.
            Directory.CreateDirectory(__velneniabackup);
            _sleep();

            // Move root directory, but Application and Logs folder would not be moved
            Base.Log.WriteDebug("[Migrate] Backing up by moving VelneNia data from " + __velnenia + " to " + __velneniabackup);
            // Server data is moved, not copied, leaving the server folder empty for step 1 of
            // _migrateDatabase, apart from Application and Logs.
            _moveDirectory(__velnenia, __velneniabackup);

            // Copy Application subdirectory, can merge because we copy
            _mergeIntoDirectory(Path.Combine(__velnenia,"Application"), Path.Combine(__velneniabackup,"Application"), copy:true);

            _sleep();
        }

        /// <summary>
        /// Order matters. The full data first goes to the server folder, then the client-side parts
        /// (Registry/Client and Settings) are copied back to the client folder through Zalsabex.tmp,
        /// and then server-only caches are dropped. Every step tolerates rerunning after a crash.
        /// </summary>
        static void _migrateDatabase()
        {
            // Step 1: Move old Zalsabex directory to VelneNia directory
            Base.Log.WriteDebug("[Migrate] Begin moving old " + __zalsabex + " to new " + __velnenia);
            // This also moves Settings and Database/Registry/Client out of the client folder,
            // which is why steps 2 and 3 copy them back.
            _moveDirectory(__zalsabex, __velnenia);
            Base.Log.WriteDebug("[Migrate] Finish moving old " + __zalsabex + " to new " + __velnenia);
            _sleep();

            // Step 2: Copy from VelneNia Registry into Zalsabex.tmp directory
            // Create Zalsabex.tmp directory as a holding area for important files
            Directory.CreateDirectory(__roontemp);

            // Copy Database/Registry/Client from VelneNia into the Zalsabex.tmp directory
            Base.Log.WriteDebug("[Migrate] Copy Database/Registry/Client from new VelneNia to Zalsabex.tmp");
            if (Directory.Exists(Path.Combine(__velnenia,"Database","Registry","Client")))
            {
                _mergeIntoDirectory(Path.Combine(__velnenia, "Database","Registry", "Client"), Path.Combine(__roontemp, "Database", "Registry", "Client"), copy:true);
            }
            _sleep();

            // Copy Settings from VelneNia into the Zalsabex.tmp directory
            Base.Log.WriteDebug("[Migrate] Copy Settings from new VelneNia to Zalsabex.tmp");
            if (Directory.Exists(Path.Combine(__velnenia,"Settings")))
            {
                _mergeIntoDirectory(Path.Combine(__velnenia, "Settings"), Path.Combine(__roontemp, "Settings"), copy:true);
            }
            _sleep();

            // Step 3: Copy Zalsabex.tmp into the Zalsabex directory
            Base.Log.WriteDebug("[Migrate] Copy Zalsabex.tmp to new Zalsabex");
            // The temp folder exists here even when neither source existed, because it was created
            // just above. An empty temp folder merges as a no-op.
            _mergeIntoDirectory(__roontemp, __zalsabex, copy:true);

            // Step 4: Delete leftover directories in the VelneNia directory
            Base.Log.WriteDebug("[Migrate] Remove Database/Cache from new VelneNia");
            // These deletes are best-effort; a missing folder or a locked file must not stop the
            // migration.
            try {
                Directory.Delete(Path.Combine(__velnenia,"Database","Cache"), true);
            } catch { }
            _sleep();
            
            Base.Log.WriteDebug("[Migrate] Remove Database/Cx from new VelneNia");
            try {
                Directory.Delete(Path.Combine(__velnenia,"Database","Cx"), true);
            } catch { }
            _sleep();
            
            Base.Log.WriteDebug("[Migrate] Remove Temp from new VelneNia");
            try {
                Directory.Delete(Path.Combine(__velnenia,"Temp"), true);
            } catch { }
            _sleep();

            Base.Log.WriteDebug("[Migrate] Remove Cache from new VelneNia");
            try {
                Directory.Delete(Path.Combine(__velnenia,"Cache"), true);
            } catch { }
            _sleep();

            // Regenerate the empty subdirectories for both directories
            Base.Log.WriteDebug("[Migrate] Rerun applicationcommons.cs to generate empty subdirectories for the 2 new directories");
            // Rebuilds the standard subfolders that the moves and deletes above left missing.
            Client.ApplicationCommon.InitDirectories(__zalsabex);
            Client.ApplicationCommon.InitDirectories(__velnenia);
            _sleep();

            // Clean up the Zalsabex.tmp directory that was used in Step 2
            if (Directory.Exists(__roontemp))
            {
                // Deleted last, so a crash before this line still leaves the copies in temp for
                // the rerun to merge again.
                Directory.Delete(__roontemp, true);
            }
        }
        
        static void _writeLogs(string text, bool append=false)
        {
            // When not appending, the file is truncated, so a "Source=" write starts a fresh log
            // with that line first.
            using (StreamWriter sw = append? File.AppendText(__migration_logs_path) : new StreamWriter(__migration_logs_path))
            {
                sw.WriteLine(text);
            }
        }
        static void _sleep(bool log=true)
        {
            var slow = CommandLine.Get("slowsplitdbmigration");
            // The switch value is the sleep length in milliseconds; a missing or non-numeric value
            // means no sleep.
            if (slow != null && int.TryParse(slow, out int milliseconds))
            {
                if (log)
                    Eldelin.Debug.WriteDebug("[Migrate] Sleeping for {0} milliseconds because of -slowsplitdbmigration...", milliseconds);
                System.Threading.Thread.Sleep(milliseconds);
            }
        }
        /// <summary>
        /// Null when the file is missing. Callers map that to DateTime.MinValue, so a missing file
        /// always loses the comparison.
        /// </summary>
        static DateTime? _getFileDate(string path)
        {
            DateTime? result = null;
            if (File.Exists(path))
            {
                result = File.GetLastWriteTime(path);
            }
            return result;
        }
        /// <summary>
        /// Returns true only when a running server was stopped, and in that case the finally block
        /// below has already restarted it.
        /// </summary>
        public static bool Start(bool isconnectedtolocalbroker, bool showSplashScreen)
        {
            // Evaluated before the log check below; a leftover log file always counts as existing
            // data.
            bool roondbdoesntexist = !_checkIfDirectoryHasFiles(Path.Combine(AppEnvironment.GetLocalApplicationDataDirectory(), "Database")) && !File.Exists(__migration_logs_path);

            // check killswitch in case we're here one last time after code is removed
            var _db = Eldelin.EldelinRegistry.Get("Core", "simplified_build_migration_finished");
            // An existing log overrides the registry kill switch, so an interrupted migration is
            // always finished.
            if (File.Exists(__migration_logs_path)) {
                // Continue migration if migration_logs.txt is found
                // This means we started migration before but didn't have time to finish
                Base.Log.WriteDebug("[Migrate] Resuming migration from previous crash");
            }
            else {
                // if the registry value is set to true, migration code will return early
                if (_db.Exists && _db.Bool) {
                    Base.Log.WriteDebug("[Migrate] Skipping, migration process already finished");
                    return false;
                }

                // Skip if fresh install
                if (roondbdoesntexist) {
                    Base.Log.WriteDebug("[Migrate] Skipping, no need to migrate a fresh install");
                    // Marks a fresh install as done, so later starts skip straight out.
                    _db.Bool = true;
                    return false;
                }
            }

            Base.Log.WriteDebug("[Migrate] Beginning migration");
            // Make Zalsabex and VelneNia directories (if they don't already exist)
            Directory.CreateDirectory(__zalsabex);
            Directory.CreateDirectory(__velnenia);

            Zalsabex.Client.SplashScreen splash = null;

            if (showSplashScreen) {
                global::PT.Start("splash");
                splash = new Zalsabex.Client.SplashScreen();
                splash.Show();
                global::PT.End();
            }
            AppLock.MultiProcessLock? lck = null;
            bool needToRestartVelneNia = false;
            MigrateState resumeState = MigrateState.CheckingIfDatabasesExist;
            try {
                // Each state sets the next one, and the loop ends only at Finished. An exception
                // leaves the log in place, so the next start resumes.
                while (__state != MigrateState.Finished) {
                    _sleep();
                    switch (__state) {
                        case MigrateState.NotStarted:
                            Base.Log.WriteDebug("");
                            Base.Log.WriteDebug("[Migrate] MigrateState.NotStarted");
                            resumeState = _readMigrationLogs(__migration_logs_path);
                            __state = resumeState == MigrateState.Finished ? MigrateState.Finished : MigrateState.CheckingIfDatabasesExist;
                            break;
                        case MigrateState.CheckingIfDatabasesExist:
                            Base.Log.WriteDebug("");
                            Base.Log.WriteDebug("[Migrate] MigrateState.CheckingIfDatabasesExist");
                   
                            var roondbexists = Directory.Exists(Path.Combine(__zalsabex, "Database")) || Directory.Exists(Path.Combine(__zalsabex, "Settings"));
                            var velneniadbexists = Directory.Exists(Path.Combine(__velnenia, "Database")) || Directory.Exists(Path.Combine(__velnenia, "Settings"));
                            if (velneniadbexists || resumeState != MigrateState.CheckingIfDatabasesExist)
                            {
                                // The pre-decrement gives 19 attempts, about 10 seconds at 500 ms
                                // each.
                                int tries = 20;
                                bool found = false;

                                // Check if VelneNia is running, and stop it if it is, enter a loop here because we have to wait for VelneNia to exit before we can open the VelneNia Database
                                Base.Log.WriteDebug("Checking if VelneNia is running");
                                // Runs when the server folder has data or a run is resumed, because
                                // the lock is needed before that data can be moved.
                                while (--tries != 0)
                                {
                                    var r = AppLock.GetAppLock(AppLock.AppLockType.VelneNia);
                                    if (r.IsSuccess)
                                    {
                                        Base.Log.WriteDebug("VelneNia is not running, proceeding with migration process");
                                        // The lock is held for the rest of the migration so a
                                        // server launched meanwhile cannot open the folders; it is
                                        // released in the finally block.
                                        lck = r.Value;
                                        found = true;
                                        break;
                                    }

                                    Base.Log.WriteDebug("VelneNia is running, telling it to quit and retrying");
                                    needToRestartVelneNia = true;
                                    
                                    IPC.SendMessage("ZalsabexGoer" + AppEnvironment.AppNameModifier, "QUIT");

                                    // Kill VelneNia if the quit message was not enough
                                    System.Threading.Thread.Sleep(500);
                                    foreach (var p in System.Diagnostics.Process.GetProcessesByName("VelneNia"))
                                    {
                                        try
                                        {
                                            p.Kill();
                                            VelneNiaRunner.ForgetPendingLaunch();
                                        }
                                        catch (Exception e) 
                                        {
                                            Base.Log.WriteWarning("Exception trying to kill VelneNia process: {0}", e);
                                        }
                                    }
                                }
                                if (! found)
                                {
                                    Base.Log.WriteError("VelneNia is running and attempting to tell it to quit failed, we need to migrate and can't proceed with VelneNia Running.  Exiting.");
                                    // Exits the process while the log still says where to resume.
                                    AppEnvironment.Exit(10);
                                }
                            }

                            if (resumeState != MigrateState.CheckingIfDatabasesExist)
                            {
                                __state = resumeState;
                                break;
                            }

                            // When both folders hold data, the one whose account file was written
                            // last wins. v3 account files are compared first, and v2 only when
                            // neither v3 file exists.
                            if (roondbexists && velneniadbexists)
                            {
                                // To determine which app has logged in by looking at files like account
                                var roonaccountdt = _getFileDate(Path.Combine(__zalsabex, "Database/Core/account_v3")) ?? DateTime.MinValue;
                                var rsaccountdt = _getFileDate(Path.Combine(__velnenia,"Database/Core/account_v3")) ?? DateTime.MinValue;

                                if (roonaccountdt == DateTime.MinValue && rsaccountdt == DateTime.MinValue)
                                {     
                                    roonaccountdt = _getFileDate(Path.Combine(__zalsabex, "Database/Core/account_v2")) ?? DateTime.MinValue;
                                    rsaccountdt = _getFileDate(Path.Combine(__velnenia,"Database/Core/account_v2")) ?? DateTime.MinValue;
                                }

                                if (rsaccountdt > roonaccountdt)
                                {
                                    Base.Log.WriteDebug("[Migrate] ZALSABEX and VELNENIA directories both exist and the Zalsabex Server was logged into last, no migration needed because we want to use the existing VelneNia directory");
                                    _writeLogs("Source=VelneNia");

                                    // No need to migrate, because we are just reusing old VelneNia directory
                                    __state = MigrateState.Finished;
                                }
                                else {
                                    // Ties and a newer client file both migrate only when
                                    // connected to a local broker; otherwise the server folder is
                                    // kept.
                                    if (isconnectedtolocalbroker && roonaccountdt > rsaccountdt)
                                    {
                                        Base.Log.WriteDebug("[Migrate] ZALSABEX and VELNENIA directories both exist and Zalsabex was logged into last, proceeding to backup VELNENIA database");
                                        _writeLogs("Source=Zalsabex");
                                        __state = MigrateState.BackingUpDatabases;
                                    }
                                    else if (! isconnectedtolocalbroker)
                                    {
                                        Base.Log.WriteDebug("[Migrate] ZALSABEX and VELNENIA directories both exist and we were NOT connected to a local broker, no migration needed because we want to use the existing VelneNia directory");
                                        _writeLogs("Source=VelneNia");

                                        // No need to migrate, because we are just reusing old VelneNia directory
                                        __state = MigrateState.Finished;
                                    }
                                    else
                                    {
                                        // Reaching here means isconnectedtolocalbroker == true and both account dates are equal
                                        Base.Log.WriteDebug("[Migrate] ZALSABEX and VELNENIA directories both exist and we were connected to a local broker, proceeding to backup VELNENIA database");
                                        _writeLogs("Source=Zalsabex");
                                        __state = MigrateState.BackingUpDatabases;
                                    }
                                }

                            }

                            // Directories only exist in "ZALSABEX" folder
                            else if (roondbexists)
                            {
                                Base.Log.WriteDebug("[Migrate] Only ZALSABEX directory exists, migrating it to separate Zalsabex and VelneNia directories");
                                _writeLogs("Source=Zalsabex");
                                
                                // Proceed to migration since we only have Zalsabex
                                __state = MigrateState.Migrating;
                            }
                            // Directories only exist in "VELNENIA" folder
                            else
                            {
                                Base.Log.WriteDebug("[Migrate] Only VELNENIA directory exist, no migration needed because we want to use the existing VelneNia directory");
                                _writeLogs("Source=VelneNia");

                                // No need to migrate, because we are just reusing old VelneNia directory
                                __state = MigrateState.Finished;
                            }
                            break;
                        case MigrateState.BackingUpDatabases:
                            Base.Log.WriteDebug("");
                            Base.Log.WriteDebug("[Migrate] MigrateState.BackingUpDatabases");
                            _backupDatabase();
                            
                            // BackupDatabase can fail and cause crash. If it doesn't, set state to migrating
                            __state = MigrateState.Migrating;
                            break;
                        case MigrateState.Migrating:
                            Base.Log.WriteDebug("");
                            Base.Log.WriteDebug("[Migrate] MigrateState.Migrating");
                            // Written before any moves, so a crash during the migration resumes at
                            // Migrating and skips the backup.
                            _writeLogs("Migrating=true");
                            _migrateDatabase();

                            __state = MigrateState.Finished;
                            break;
                    }
                }
            }
            finally {
                if (splash != null) {
                    splash.Dispose();
                }

                if (lck != null) {
                    // Released before the server restart below, which needs the same lock.
                    lck.Value.Close();
                    lck = null;
                }

                if (needToRestartVelneNia) {
                    VelneNiaRunner.Start();
                }

            }
            Base.Log.WriteDebug("");
            Base.Log.WriteDebug("[Migrate] MigrateState.Finished");

            // Set only after a successful run; if an exception escapes, the log file survives and
            // the next start resumes.
            _db.Bool = true;
            File.Delete(__migration_logs_path);

            return needToRestartVelneNia;
        }
    }
}
