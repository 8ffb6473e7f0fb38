/*
 * Builds storage paths from music tags and handles file keys for a managed directory.
 * MakePathFromTags joins the root, cleaned artist and album folders, and a track file name from
 * MakeTrackFileName, all filtered by CleanPath; MakePathUnique can then pick a free numbered
 * variant. Temp file keys hold 16 GUID bytes followed by the UTF-8 extension, which GetExtension
 * reads back. Other keys yield the text after their last dot. CleanEmptyDirs prunes emptied
 * folders upward toward the root.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Base.IO;
using Zalsabex;

namespace Zalsabex.Storage
{
    /// <summary>
    /// Managed directory / file key helpers.
    /// </summary>
    internal static class ManagedDirectoryUtils
    {
        public static string MakePathFromTags(string rootdir, MusicTags tags, string ext)
        {
            // AlbumArtist takes precedence over Artist, and each missing tag falls back to a fixed
            // placeholder.
            string artist = tags.AlbumArtist ?? tags.Artist ?? "Unknown Artist";
            string album = tags.Album ?? "Unknown Album";
            string title = tags.Title ?? "Unknown Title";

            int tracknum = tags.TrackNumber ?? 0;
            int medianum = tags.MediaNumber ?? 0;
            int mediacount = tags.MediaCount ?? 0;

            char sep = Path.DirectorySeparatorChar;
            string dir = rootdir + sep + CleanPath(artist) + sep + CleanPath(album);
            string filename = MakeTrackFileName(title, tracknum, medianum, mediacount);
            // The path below the root is decomposed to Unicode FormD, so precomposed and decomposed tag
            // text yield the same path.
            return rootdir + (dir.Substring(rootdir.Length) + sep + filename + ext).Normalize(NormalizationForm.FormD);
        }

        public static string MakeTrackFileName(string title, int tracknum,
                                               int medianum, int mediacount)
        {
            StringBuilder filename = new StringBuilder();

            // A disc prefix is added only when there is more than one medium: disc 2 of 3, track 5
            // gives "2-05 Title"; track 5 alone gives "05 Title"; track 0 gives just "Title".
            if (medianum > 0 && mediacount > 1 && tracknum > 0)
                filename.AppendFormat("{0}-{1:D2} ", medianum, tracknum);
            else if (tracknum > 0)
                filename.AppendFormat("{0:D2} ", tracknum);

            filename.Append(title);
            return CleanPath(filename.ToString());
        }

        public static string CleanPath(string totry)
        {
            StringBuilder ret = new StringBuilder();
            for (int i = 0; i < totry.Length; i++)
            {
                char tochar = totry[i];
                // Any character outside letters, digits and - ( ) [ ] _ , space becomes '_', so
                // dots and separators never reach a path segment.
                if (char.IsLetterOrDigit(tochar) || tochar == '-' || tochar == '(' ||
                    tochar == ')' || tochar == '[' || tochar == ']' || tochar == '_' ||
                    tochar == ',' || tochar == ' ')
                {
                    ret.Append(tochar);
                }
                else
                {
                    ret.Append('_');
                }
            }
            // Results are cut to 70 characters, which can truncate long titles after the track
            // prefix.
            return ret.ToString(0, Math.Min(ret.Length, 70));
        }

        private static readonly Regex NumberedSuffixRegex = new Regex("^(.+) ([0-9]+)$");
        public static string MakePathUnique(string path, ICollection<string> disallowed)
        {
            if (!disallowed.Contains(path) &&
                !LongPathFile.Exists(path) &&
                !LongPathDirectory.Exists(path))
                return path;

            string dir = Path.GetDirectoryName(path);
            string basename = Path.GetFileNameWithoutExtension(path);
            string ext = Path.GetExtension(path);
            string fbase;
            int suffix;
            // For example, if "Song.mp3" is taken, "Song 1.mp3" is tried next, then "Song 2.mp3".
            // The recursion stops at the first path that is absent from disallowed and from disk.
            Match match = NumberedSuffixRegex.Match(basename);
            if (!match.Success)
            {
                fbase = basename;
                suffix = 1;
            }
            else
            {
                fbase = match.Groups[1].Captures[0].ToString();
                suffix = int.Parse(match.Groups[2].Captures[0].ToString()) + 1;
            }
            return MakePathUnique(Path.Combine(dir, fbase + " " + suffix + ext),
                                  disallowed);
        }

        public static string GetExtension(Sooid filekey)
        {
            if (StorageUtils.IsTempFileKey(filekey))
            {
                // Bytes after the first 16 (the GUID) are the UTF-8 extension written by
                // GenerateTempFileKey.
                byte[] keybytes = filekey.RawByteArray;
                return Encoding.UTF8.GetString(keybytes, 16, keybytes.Length - 16);
            }

            string filename = filekey.StringData;
            int i = filename.LastIndexOf('.');
            // A name with no dot, or only a leading dot, is rejected. The returned extension
            // includes the dot.
            if (i <= 0)
                throw new FormatException("invalid filekey: '" + filekey + "'");
            return filename.Substring(i);
        }

        public static void CleanEmptyDirs(string rootdir, string dir)
        {
            try
            {
                // Walks upward and stops before rootdir. Deleting a non-empty folder throws, which
                // ends the loop and is swallowed.
                while (dir != rootdir)
                {
                    LongPathDirectory.Delete(dir); // only succeeds if empty
                    dir = Path.GetDirectoryName(dir);
                }
            }
            catch
            {
            }
        }

        public static Sooid GenerateTempFileKey(string ext)
        {
            byte[] guid = Guid.NewGuid().ToByteArray();
            // The extension is stored as UTF-8 text after the GUID, so the key length is 16 plus
            // the extension's byte count.
            byte[] extbytes = Encoding.UTF8.GetBytes(ext);
            byte[] filekeybytes = new byte[16 + extbytes.Length];
            guid.CopyTo(filekeybytes, 0);
            extbytes.CopyTo(filekeybytes, 16);
            return StorageUtils.MakeTempFileKey(filekeybytes);
        }
    }
}
