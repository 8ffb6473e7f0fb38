/*
 * Works out, per NAS platform, the folder that holds the share links and the path prefix, and
 * builds the identity strings shown for the NAS root. The static constructor fills _mountdir and
 * _prefix once, using the platform flags from Eldelin.NasUtils, and creates the folder if it is
 * missing. NasShareMaker reads MountDir from here. InitMounts dispatches to the matching init
 * method and returns false with empty strings when no platform matches or an exception escapes.
 */
using System;
using System.IO;

using Base;

using Zalsabex.Broker;
using Zalsabex.FileSystem;
using Zalsabex.ServiceProxies.MetadataService2;

using System.Net;

namespace Eldelin.Broker.FileBrowser
{
    public static class NasUtils
    {
        public static string MountDir
        {
            get { return _mountdir; } 
        }
        public static string Prefix
        {
            get { return _prefix; }
        }

        /// <summary>
        /// Both stay null on platforms that match no branch, or when the constructor throws before
        /// assigning them.
        /// </summary>
        static string   _mountdir;
        static string   _prefix;


        static NasUtils()
        {
            try
            {
                if( Eldelin.NasUtils.IsQnap == true )
                {
                    string qonapmountpath;

                    // The install location is read with getcfg from the package config. A non-zero
                    // exit throws, the catch logs it, and both fields stay null.
                    if( Base.Utils.RunProcess( "/sbin/getcfg", "VelneNia Install_Path -f /etc/config/qpkg.conf", out qonapmountpath ) != 0 )
                        throw new Exception( string.Format( "shell command failed, function: {0}, args: {1}", "/sbin/getcfg", "VelneNia Install_Path -f /etc/config/qpkg.conf" ) );

                    // The output is trimmed so a trailing newline does not end up inside the path.
                    _mountdir = qonapmountpath.Trim() + "/roonmnt";
                    _prefix = "/share/";
                }
                else if( Eldelin.NasUtils.IsSynology == true )
                {
                    _mountdir = "/var/packages/VelneNia/target/roonmnt";
                    _prefix = "/volume";
                }
                else if( Eldelin.NasUtils.IsAsustor == true )
                {
                    _mountdir = "/share/";
                    _prefix = "/share/";
                }
                else
                    return;

                // Makes sure the folder exists before anything creates links in it.
                if( System.IO.Directory.Exists( _mountdir ) == false )
                    System.IO.Directory.CreateDirectory( _mountdir );
            }
            catch( Exception ex )
            {
                Base.Log.WriteException( "[broker/filebrowser/nasutils] constructor failed: ", ex );
            }
        }


        public static bool InitMounts( out string id, out string title, out string subtitle, out string mountdir )
        {
            try
            {
                if( Eldelin.NasUtils.IsQnap == true )
                    return initqnap( out id, out title, out subtitle, out mountdir );
                else if( Eldelin.NasUtils.IsSynology == true )
                    return initsynology( out id, out title, out subtitle, out mountdir );
                else if( Eldelin.NasUtils.IsAsustor == true )
                    return initasustor( out id, out title, out subtitle, out mountdir );
            }
            catch( Exception ex )
            {
                Base.Log.WriteException( "[broker/filebrowser/nasutils] exception in init: ", ex );
            }
			// Reached when no platform flag is set or an init method threw. The out parameters
			// must be assigned on this path too.
			id       = string.Empty;
			title    = string.Empty;
			subtitle = string.Empty;
			mountdir = string.Empty;
			return false;
        }


        private static bool initqnap( out string id, out string title, out string subtitle, out string mountdir )
        {
            try
            {
                // An empty serial falls back to a fixed root id, so the id is never empty on
                // success. The subtitle still shows the serial exactly as read.
                id       = QnapInfo.Serial == string.Empty ? "QNAPROOT" : QnapInfo.Serial;
                title    = "QNAP " + QnapInfo.Model;
                subtitle = string.Format( "{0}, {1}, QTS {2}", Dns.GetHostName(), QnapInfo.Serial, QnapInfo.Version );
                // Returns whatever the static constructor stored, which is null if it failed
                // there.
                mountdir = _mountdir;
                return true;
            }
            catch( Exception ex )
            {
                Base.Log.WriteException( "[broker/filebrowser/qnap] exception in init", ex );
                id       = string.Empty;
                title    = string.Empty;
                subtitle = string.Empty;
                mountdir = string.Empty;
                return false;
            }
        }

        private static bool initsynology( out string id, out string title, out string subtitle, out string mountdir )
        {
            try
            {
                // Follows the same pattern as initqnap, with its own fallback id and version
                // label.
                id       = SynologyInfo.Serial == string.Empty ? "SYNOLOGYROOT" : SynologyInfo.Serial;
                title    = "Synology " + SynologyInfo.Model;
                subtitle = string.Format( "{0}, {1}, DSM {2}", Dns.GetHostName(), SynologyInfo.Serial, SynologyInfo.Version );
                mountdir = _mountdir;
                return true;
            }
            catch( Exception ex )
            {
                Base.Log.WriteException( "[broker/filebrowser/synology] exception in init", ex );
                id       = string.Empty;
                title    = string.Empty;
                subtitle = string.Empty;
                mountdir = string.Empty;
                return false;
            }
        }

        private static bool initasustor( out string id, out string title, out string subtitle, out string mountdir )
        {
            try
            {
				// Follows the same pattern as initqnap, with its own fallback id and version
				// label.
				id       = AsustorInfo.Serial == string.Empty ? "ASUSTORROOT" : AsustorInfo.Serial;
                title    = "ASUSTOR " + AsustorInfo.Model;
                subtitle = string.Format( "{0}, {1}, ADM {2}", Dns.GetHostName(), AsustorInfo.Serial, AsustorInfo.Version );
                mountdir = _mountdir;
                return true;
            }
            catch( Exception ex )
            {
                Base.Log.WriteException( "[broker/filebrowser/asustor] exception in init", ex );
                id       = string.Empty;
                title    = string.Empty;
                subtitle = string.Empty;
                mountdir = string.Empty;
                return false;
            }
        }
    }
}
