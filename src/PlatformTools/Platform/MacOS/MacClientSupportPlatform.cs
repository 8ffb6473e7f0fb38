/*
 * Adds macOS data to a client support bundle: a full system_profiler XML dump written as a zip
 * entry, and the text output of several diagnostic commands gathered into one string.
 */
using System;
using ICSharpCode.SharpZipLib.Zip;
using System.Text;
using PlatformTools.Platform.Desktop;
using Base;
using Zalsabex;

namespace PlatformTools.Platform.MacOS
{
    public sealed class MacClientSupportPlatform : IClientSupportPlatform
    {
        public void AddBundleEntries(ZipOutputStream zs)
        {
            try {
                // system_profiler output is captured as text and re-encoded as UTF-8 for the zip
                // entry.
                ProcessRunner.Run("system_profiler", "-xml -detailLevel full", out string output);
                byte[] buf = Encoding.UTF8.GetBytes(output);
                var zen1 = new ZipEntry("macosx_system_profile.spx");
                zs.PutNextEntry(zen1);
                zs.Write(buf, 0, buf.Length);
            }
            catch (Exception ex) {
                // Any failure is logged and the bundle is built without this entry, instead of
                // aborting.
                Log.WriteError("[clientsupport] " + ex.ToString());
            }
        }

        public void RegisterCommands()
        {
            DesktopClientSupport.RegisterITunesXmlUpload();
        }

        public string GetAdditionalSystemInfo()
        {
            var sb = new System.Text.StringBuilder();
            // The call order sets the section order in the returned text: uptime, disk usage,
            // mounts, interfaces, sockets, then routes.
            DesktopClientSupport.Run(sb, "uptime"       , null);
            DesktopClientSupport.Run(sb, "df"           , "-h");
            DesktopClientSupport.Run(sb, "mount"        , null);
            DesktopClientSupport.Run(sb, "ifconfig"     , "-a");
            DesktopClientSupport.Run(sb, "netstat"      , "-na");
            DesktopClientSupport.Run(sb, "netstat"      , "-nr");
            return sb.ToString();
        }
    }
}
