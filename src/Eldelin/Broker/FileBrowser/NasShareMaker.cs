/*
 * Keeps the symbolic links in FileBrowser.NasUtils.MountDir in step with the shares the NAS
 * currently offers. On the IsQnap and IsSynology platforms, the static constructor watches a
 * system directory, and each change there calls RebuildSymlinks. RebuildSymlinks runs on a pool
 * thread: it builds a map of wanted link names to target paths, lists the links already present,
 * creates the missing ones and deletes the extra ones. A lock-guarded sequence number and
 * in-progress flag stop rebuilds from overlapping, and a change that arrives mid-rebuild gets one
 * more pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Base;
using Zalsabex.Logging;

namespace Eldelin.Broker.FileBrowser
{
    public static class NasShareMaker
    {
        private static string     _watchdir;
        private static Zalsabex.Storage.DirectoryWatcher  _dirwatcher;
        /// <summary>
        /// Guards _seq and _rebuild_inprogress, which every concurrent RebuildSymlinks task reads
        /// and writes.
        /// </summary>
        private static object     _lock     = new object();

        private static long       _seq              = 0;
        private static bool       _rebuild_inprogress = false;

        static Logger Log = new Logger(null, "nassharemakerdebug", Zalsabex.BitsManagement.Bits.Gate("zalsabex.broker.filebrowser.nassharemaker_debug"), new string[] {"broker/filebrowser", "nassharemaker"});

        static NasShareMaker()
        {
            try
            {
                // On other platforms _watchdir and _dirwatcher stay null, so no rebuild is
                // triggered from here.
                if( Eldelin.NasUtils.IsQnap )
                    _watchdir = "/share";
                else if( Eldelin.NasUtils.IsSynology )
                    _watchdir = "/usr/syno/etc";
                else
                    return;

                _dirwatcher = new Zalsabex.Storage.DirectoryWatcher( _watchdir, false );
                _dirwatcher.DirectoryChanged += ev_subdir_changed;
            }
            catch( Exception ex )
            {
                Log.WriteException( "constructor failed: ", ex );
            }
        }

        public static void RebuildSymlinks()
        {
            System.Threading.Tasks.Task.Run(() => 
            {
                // Holds the sequence number claimed on the latest pass. It is compared with _seq
                // at the end to detect calls made in the meantime.
                var seq = -1L;
                while( true )
                {
                    try
                    {
                        lock( _lock )
                        {
                            // Every call claims a new number, even one that then returns because a
                            // rebuild is running, so the running task can see it was asked again.
                            // For example, task A takes 1, and B and C arrive during A, take 2 and
                            // 3, and return. A ends with 1 != 3, loops and takes 4, and that
                            // single pass covers both requests.
                            seq = _seq + 1;
                            _seq = seq;
                            
                            if( _rebuild_inprogress )
                                return;

                            _rebuild_inprogress = true;
                        }

                        Log.WriteDebug( "rebuildsymlinks for mountdir: {0}", NasUtils.MountDir );
                    
                        var newlinks = new Dictionary<string, string>();
                        if( Eldelin.NasUtils.IsQnap )
                        {
                            // If the share list cannot be read, the flag is cleared and the loop
                            // exits without the final sequence check, so requests made meanwhile
                            // get no further pass from this task.
                            if( _getlinksqnap( out newlinks ) == false )
                            {
                                lock( _lock )
                                    _rebuild_inprogress = false;
                                break;
                            }
                        }
                        else if( Eldelin.NasUtils.IsSynology )
                        {
                            if( _getlinkssynology( out newlinks ) == false )
                            {
                                lock( _lock )
                                    _rebuild_inprogress = false;
                                break;
                            }
                        }
                        else
                        {
                            lock( _lock )
                                _rebuild_inprogress = false;
                            break;
                        }

                        var curlinks = new HashSet<string>();
                        // Only symbolic links count as existing links, so ordinary subdirectories
                        // of MountDir are never added to curlinks or removed.
                        foreach( var subdir in System.IO.Directory.GetDirectories( NasUtils.MountDir ) )
                        {
                            if( Zalsabex.FileSystem.FileSystemUtils.IsSymbolicLink( subdir ) )
                                curlinks.Add( System.IO.Path.GetFileName( subdir ) );

                            Log.WriteDebug( "cand link, path: {0}, issymboliclink? {1}", subdir, Zalsabex.FileSystem.FileSystemUtils.IsSymbolicLink( subdir ) );
                        }

                        foreach( var curlink in curlinks )
                            Log.WriteDebug( "curlink: {0}", curlink );

                        foreach( var newlink in newlinks.Keys )
                            Log.WriteDebug( "newlink: {0}", newlink );
                
                        
                        // Names that are wanted but not present are created. The target is wrapped
                        // in double quotes for the ln argument string with embedded quotes
                        // escaped, and -sf replaces an existing entry of the same name.
                        foreach( var addsymlink in newlinks.Keys.Except( curlinks ) )
                        {
                            var qlink = NasUtils.MountDir + "/";
                            var targetpath = newlinks[addsymlink].Replace( "\"", "\\\"" );
                            var argstring = $"-sf \"{targetpath}\" \"{qlink}\"";
                            Base.Utils.RunProcess( "ln", argstring, out _ );
                            Log.WriteDebug( "add symlink, argstring: {0}", argstring );
                        }
                    
                        // Link names present but no longer wanted are removed. Because curlinks
                        // holds only symbolic links, real directories are not deleted here.
                        foreach( var removesymlink in curlinks.Except( newlinks.Keys ) )
                        {
                            System.IO.Directory.Delete( System.IO.Path.Combine( NasUtils.MountDir, removesymlink ) );
                            Log.WriteDebug( "remove symlink, path: {0}", System.IO.Path.Combine( NasUtils.MountDir, removesymlink ) );
                        }
                    }
                    catch( Exception ex )
                    {
                        // A failed pass is logged and still falls through to the sequence check,
                        // so a request made during it can still get another pass.
                        Log.WriteException( "exception in rebuild, text", ex );
                    }
                    
                    lock( _lock )
                    {
                        _rebuild_inprogress = false;

                        // Stops only when no call has arrived since this pass claimed its number;
                        // otherwise another pass runs.
                        if( seq == _seq )
                            break;
                    }
                }
            } );
        }

        private static void ev_subdir_changed( string path )
        {
            RebuildSymlinks();
        }

        private static bool _getlinksqnap( out Dictionary<string, string> newlinks )
        {
            // Each symbolic link directly under /share becomes an entry from its folder name to
            // its full path.
            newlinks = new Dictionary<string, string>();
            try
            {
                foreach( var subdir in System.IO.Directory.GetDirectories( "/share" ) )
                {
                    if( Zalsabex.FileSystem.FileSystemUtils.IsSymbolicLink( subdir ) )
                        newlinks.Add( System.IO.Path.GetFileName(subdir), subdir );
                }
                return true;
            }
            catch( Exception ex )
            {
                // On failure the caller gets an empty map and false, and RebuildSymlinks then
                // skips adding and removing links.
                newlinks = new Dictionary<string, string>();
                Log.WriteException( "exception in rebuild, text", ex );
                return false;
            }
        }

        private static bool _getlinkssynology( out Dictionary<string, string> newlinks )
        {
            newlinks = new Dictionary<string, string>();
            var parsedShareMap = new Dictionary<string, Dictionary<string, string>>();
            var activeMounts = new HashSet<string>();
            try
            {
                const string shareRightMapFilePath = "/usr/syno/etc/share_right.map";
                using( var sr = new System.IO.StreamReader( shareRightMapFilePath ) )
                {
                    string line;
                    // Lines before the first section header gather under the empty name, which is
                    // added to the map like any other section.
                    string currShareName = "";
                    Dictionary<string, string> currShareSettings = new Dictionary<string, string>();

                    while( (line = sr.ReadLine()) != null )
                    {
                        // A header line stores the previous section's settings under its name and
                        // starts a new section named by the line without its surrounding brackets.
                        if( line.StartsWith( "[" ) )
                        {
                            parsedShareMap.Add( currShareName, currShareSettings );
                            currShareSettings = new Dictionary<string, string>();
                            currShareName = line.Trim( '[', ']' );
                        }
                        else
                        {
                            var pair = line.Trim().Split( '=' );
                            // Only lines that split into exactly two parts are kept, so a line
                            // with no = or with a second = in its value is ignored.
                            if( pair.Count() == 2 )
                            {
                                // guid values are collected into activeMounts instead of being
                                // stored with the section's settings.
                                if( pair[0] == "guid" )
                                    activeMounts.Add( pair[1] );
                                else
                                    currShareSettings.Add( pair[0], pair[1] );
                            }
                        }
                    }
                    // The last section has no following header, so it is stored after the loop.
                    parsedShareMap.Add( currShareName, currShareSettings );
                }

                foreach( var share in parsedShareMap )
                {
                    // Sections without a path are skipped, and the link name is the section's
                    // display name.
                    if( share.Value.ContainsKey( "path" ) )
                    {
                        var path = share.Value["path"];
                        var name = share.Value["display name"];
                        // Paths containing volumeSATA or volumeUSB are linked only when the
                        // section name is in activeMounts; any other path is always linked. Any
                        // exception here, including one from Dictionary.Add, yields an empty map
                        // and false.
                        if( path.Contains( "volumeSATA" ) )
                        { //Handle internal drives
                            if( activeMounts.Contains( share.Key ) ) // Handle disconnected drives
                                newlinks.Add( name, path );
                        }
                        else if( path.Contains( "volumeUSB" ) )
                        { //Handle USB drives
                            if( activeMounts.Contains( share.Key ) )
                                newlinks.Add( name, path );
                        }
                        else
                        { //Handle shared drives and folders
                            newlinks.Add( name, path );
                        }
                    }
                }

                return true;
            }
            catch( Exception ex )
            {
                newlinks = new Dictionary<string, string>();
                Log.WriteException( "exception in rebuild, text", ex );
                return false;
            }
        }
    }
}
