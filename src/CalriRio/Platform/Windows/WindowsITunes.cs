/*
 * Reports whether iTunes is installed by checking for iTunes.exe in an "iTunes" folder under the
 * Program Files path, and then under that path with its last six characters removed.
 */
using CalriRio.Platform.Shared;
using Base;
using System.IO;
using System;

namespace CalriRio.Platform.Windows
{
    public sealed class WindowsITunes : MusicFolderITunesBase
    {
        public override bool IsITunesInstalled()
        {
            string programfiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            bool exists = File.Exists(Path.Combine(Path.Combine(programfiles, "iTunes"), "iTunes.exe"));
            if (exists)
            {
                return exists;
            }

            // Drops the last six characters whatever they are, so "C:\Program Files (x86)" becomes
            // "C:\Program Files"; paths of six characters or fewer skip this second check.
            if (programfiles.Length > 6)
            {
                // remove " (x86)"
                programfiles = programfiles.Substring(0, programfiles.Length - 6);
                exists = File.Exists(Path.Combine(Path.Combine(programfiles, "iTunes"), "iTunes.exe"));
                if (exists)
                {
                    return exists;
                }
            }

            return false;
        }
    }
}
