/*
 * Reads an iTunes library XML export by byte search rather than with an XML parser, and turns
 * local audio tracks and user playlists into TrackNode and PlaylistNode objects passed to
 * callbacks. ScanITunesXml copies the file to a temp file, memory-maps the copy, and uses memmem
 * through strnstr to find the byte range of each track and then each playlist. _GetTrackInfo and
 * _GetPlaylistInfo decode one range at a time into TrackInfo and PlaylistInfo. Tracks are scanned
 * first and kept in a map keyed by their integer Track ID, which the playlist pass needs to
 * resolve playlist entries to TrackNodes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Base;
using Microsoft.Win32.SafeHandles;
using Zalsabex.Logging;
using Zalsabex.Media;
using System.Web;
using Sooid = System.Sooid;

namespace Zalsabex.Storage
{
    static class ITunesUtils
    {
        /// <summary>
        /// Native memmem returns a pointer to the first occurrence of needle within the haystack
        /// bytes, or a null pointer when there is none. The scan loops treat IntPtr.Zero as "not
        /// found".
        /// </summary>
        [DllImport("storagestringutils", CallingConvention=CallingConvention.Cdecl, CharSet=CharSet.Ansi)]
        extern static IntPtr memmem(IntPtr haystack, UIntPtr haystack_len, IntPtr needle, UIntPtr needle_len);

        /// <summary>
        /// trackcb and playlistcb return true to stop the scan early. donecb is called with true
        /// when the file is empty or unreadable or the scan throws, and with false after a
        /// completed or callback-stopped scan.
        /// </summary>
        internal static unsafe void ScanITunesXml(string xmlpath, Func<TrackNode, bool>trackcb, Func<PlaylistNode, bool>playlistcb, Action<bool> donecb)
        {
            // Marks the end of the tracks section: Track ID keys after this point belong to
            // playlist entries, not to track dicts.
            const string KEYPLAYLISTS = "<key>Playlists</key>";
            const string KEYTRACKID = "<key>Track ID</key>";
            // Playlist dicts are recognised only by this newline-plus-two-tabs indentation, so the
            // playlist pass depends on the exporter's exact whitespace.
            const string KEYTRACKSHEAD = "\n\t\t<dict>";
            // memmem takes raw pointers, so the needles are copied to unmanaged ANSI memory;
            // tempnames collects them so the inner finally can free them.
            var keyplaylists = Marshal.StringToHGlobalAnsi(KEYPLAYLISTS);
            var keytrackid = Marshal.StringToHGlobalAnsi(KEYTRACKID);
            var keytrackshead = Marshal.StringToHGlobalAnsi(KEYTRACKSHEAD);


            var tempnames = new List<IntPtr>();
            tempnames.Add(keyplaylists);
            tempnames.Add(keytrackid);
            tempnames.Add(keytrackshead);

            try
            {
                // Checks the original file first. Mapping an empty file with capacity 0 throws,
                // and a file that cannot be opened is reported here as unreadable rather than
                // unparseable.
                using(var fs = new FileStream(xmlpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    if(fs.Length == 0)
                    {
                        ITunesStorage.Logger.WriteWarning("zero length xml: {0}", xmlpath);
                        donecb(true);
                        return;
                    }
                }
            }
            catch(Exception ex)
            {
                ITunesStorage.Logger.WriteWarning("unreadable xml: {0}", xmlpath);
                ITunesStorage.Logger.WriteError(ex.ToString());
                donecb(true);
                return;
            }

            // Works on a temp copy so the mapped bytes stay fixed even if the library file is
            // rewritten during the scan; the outer finally deletes it.
            string tmppath = Path.GetTempFileName();
            try
            {
                File.Copy(xmlpath, tmppath, true);
                // Capacity 0 maps the whole file, and leaveOpen=true leaves closing fs to its own
                // using. View offset 0 with size 0 likewise covers the whole mapping.
                using(var fs = new FileStream(tmppath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using(var mmiled = MemoryMappedFile.CreateFromFile(fs, null, 0, MemoryMappedFileAccess.Read, HandleInheritability.None, true))
                using(var mmva = mmiled.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read))
                using(SafeMemoryMappedViewHandle handle = mmva.SafeMemoryMappedViewHandle)
                {
                    byte *mmptr = null;
                    bool scanfailed = false;
                    try
                    {
                        // Pins the view and yields its base address. Every pointer below is an
                        // address inside this mapping, and ReleasePointer in finally runs only if
                        // this call set mmptr.
                        handle.AcquirePointer(ref mmptr);
                        long mmlen = fs.Length;

                        // read tracks
                        var trackparses = new Dictionary<string, TrackNode>();
                        bool done_scanning = false;
                        IntPtr scanptr = new IntPtr(mmptr);
                        // Found once, before the loop. A track range must start before this
                        // address, and the playlist pass starts from it.
                        var keyplayliststart = strnstr(scanptr, (ulong)mmlen, keyplaylists, (ulong)KEYPLAYLISTS.Length);
                        var current_track_start = IntPtr.Zero;
                        // Each Track ID key found ends the previous track's range and starts the
                        // next, so the first hit only records a start. Example: hits at offsets
                        // 100, 900 and 1700 with the Playlists key at 2400 give ranges 100..900,
                        // 900..1700 and 1700..2400. The last range is closed by the Playlists key
                        // once the next hit is missing or past it.
                        while(!done_scanning)
                        {
                            // Bytes left from scanptr to the end of the mapping, used as the
                            // memmem haystack length.
                            long scanlen = mmlen - ((scanptr - (IntPtr)mmptr)/sizeof(byte));
                            if((long)scanptr < (long)mmptr ||
                               scanlen > mmlen) // not sure why this is overflowing, but I saw one crash in here
                            {
                                // something's wrong here, we should not have a num bytess after this pointer
                                // that is greater than the original length of the thing
                                ITunesStorage.Logger.WriteWarning("corrupt xml: {0}", xmlpath);
                                break;
                            }
                            var trackitemstart = strnstr(scanptr, (ulong)scanlen, keytrackid, (ulong)KEYTRACKID.Length);
                            // Resumes the search just past the key that was found. When
                            // trackitemstart is zero, done_scanning ends the loop after this pass,
                            // so the value is not used.
                            scanptr = new IntPtr(trackitemstart + KEYTRACKID.Length);
                            done_scanning = (trackitemstart == IntPtr.Zero || trackitemstart > keyplayliststart);

                            if(current_track_start == IntPtr.Zero)
                            {
                                current_track_start = trackitemstart;
                                continue;
                            }

                            var trackend = done_scanning ? keyplayliststart : trackitemstart;
                            // The range is decoded on its own, so a field that belongs to a track
                            // can only be found if it lies between that track's Track ID key and
                            // the next one.
                            var trackinfo = _GetTrackInfo(mmptr, current_track_start, (int)(trackend - current_track_start));
                            current_track_start = trackitemstart;
                            if(trackinfo.IsLocalFile && trackinfo.Location != null && trackinfo.Location.Length > 0 && StorageUtils.IsAudioFile(trackinfo.Location))
                            {
                                TrackNode trk = null;
                                // ToTrackNode can throw, because the TrackNode constructor stats
                                // the file and parses the modified date. A bad track is logged and
                                // skipped, and the scan goes on.
                                try
                                {
                                    trk = trackinfo.ToTrackNode();
                                }
                                catch(Exception ex)
                                {
                                    Log.WriteException(string.Format("invalid track: {0} :: {1}", trackinfo.ITunesId, trackinfo.Location), ex);
                                }

                                if(trk != null)
                                {
                                    // Keyed by the integer Track ID because playlist entries refer
                                    // to tracks by that number; a repeated ID keeps the last node.
                                    trackparses[trackinfo.LocalITunesId] = trk;
                                    // A true result stops the scan. The finally blocks still
                                    // release the pointer, free the needles, call donecb(false)
                                    // and delete the temp copy.
                                    if(trackcb(trk))
                                    {
                                        return;
                                    }
                                }
                            }
                        }

                        // read playlists
                        done_scanning = false;
                        // Starting at the Playlists key keeps earlier dicts with the same
                        // indentation, such as track entries, from being read as playlists.
                        scanptr = keyplayliststart;
                        var current_playlist_start = IntPtr.Zero;
                        while(!done_scanning)
                        {
                            long scanlen = mmlen - ((scanptr - (IntPtr)mmptr)/sizeof(byte));
                            if(scanptr < (long)(UInt64)mmptr ||
                               scanlen > mmlen) // not sure why this is overflowing, but I saw one crash in here
                            {
                                // something's wrong here, we should not have a num bytess after this pointer
                                // that is greater than the original length of the thing
                                ITunesStorage.Logger.WriteWarning("corrupt xml: {0}", xmlpath);
                                break;
                            }
                            // Same range cutting as the track pass: each indentation match ends
                            // the previous playlist and starts the next.
                            var playlistitemstart = strnstr(scanptr, (ulong)scanlen, keytrackshead, (ulong)KEYTRACKSHEAD.Length);
                            scanptr = new IntPtr(playlistitemstart + KEYTRACKSHEAD.Length);
                            done_scanning = (playlistitemstart == IntPtr.Zero);

                            if(current_playlist_start == IntPtr.Zero)
                            {
                                current_playlist_start = playlistitemstart;
                                continue;
                            }

                            // The final playlist range runs to the end of the mapping, so it also
                            // contains the document's closing tags; _GetPlaylistInfo only does key
                            // searches on it.
                            var playlistend = done_scanning ? new IntPtr(((byte*)mmptr) + mmlen) : playlistitemstart;
                            var playlistinfo = _GetPlaylistInfo(mmptr, current_playlist_start, (int)(playlistend - current_playlist_start), trackparses);
                            current_playlist_start = playlistitemstart;
                            // System lists and playlists with no resolved tracks are not reported
                            // to playlistcb.
                            if(playlistinfo.IsUserDefined && playlistinfo.Tracks.Count > 0)
                            {
                                PlaylistNode pnode = null;
                                try
                                {
                                    pnode = playlistinfo.ToPlaylistNode();
                                }
                                catch(Exception ex)
                                {
                                    // A playlist whose ID does not form a Guid is logged and
                                    // skipped without stopping the scan.
                                    Log.WriteException(string.Format("invalid playlist: {0} :: '{1}'", playlistinfo.ITunesId, playlistinfo.Name), ex);
                                }

                                if(pnode != null && playlistcb(pnode))
                                {
                                    return;
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Marks the failure so finally does not report success. The rethrow
                        // reaches the outer catch, which calls donecb(true), so donecb still runs
                        // once.
                        scanfailed = true;
                        throw;
                    }
                    finally
                    {
                        // Release only when AcquirePointer actually set the pointer.
                        if(mmptr != (byte*)0)
                        {
                            handle.ReleasePointer();
                        }
                        // Freed here, after the last memmem call that reads the needles.
                        foreach(var item in tempnames)
                        {
                            Marshal.FreeHGlobal(item);
                        }
                        if(!scanfailed)
                        {
                            donecb(false);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure in copying, mapping or scanning ends here.
                ITunesStorage.Logger.WriteWarning("unparseable xml: {0}", xmlpath);
                ITunesStorage.Logger.WriteError(ex.ToString());
                donecb(true);
            }
            finally
            {
                // Deleting the temp copy is best effort, so a failed delete cannot replace the
                // scan's outcome.
                try
                {
                    File.Delete(tmppath);
                }
                catch {}
            }
        }

        /// <summary>
        /// Values parsed from one track's XML range. Dates and play count stay as raw XML text
        /// until ToTrackNode passes them on to TrackNode.
        /// </summary>
        private struct TrackInfo
        {
            public string ITunesId;
            public string LocalITunesId;
            public string Location;

            public bool IsLocalFile;

            // Stats
            private string _composer;
            private string _grouping;
            private string _importdate;
            private string _modifieddate;
            private string _playcount;

            // Smart Playlist optimals
            private bool _ispodcast;
            private bool _isaudiobook;
            private bool _isothernonmusic;

            public TrackInfo(string id, string localid, string composer, string grouping, string importdate, string modifieddate, string playcount, bool ispodcast, bool isaudiobook, bool isothernonmusic, string location)
            {
                ITunesId = id;
                LocalITunesId = localid;
                _composer = composer;
                _grouping = grouping;
                _importdate = importdate;
                _modifieddate = modifieddate;
                _playcount = playcount;
                _ispodcast = ispodcast;
                _isaudiobook = isaudiobook;
                _isothernonmusic = isothernonmusic;

                if(location != null)
                {
                    try
                    {
                        Location = ITunesUtils._PathFromUri(location);
                    }
                    catch
                    {
                        ITunesStorage.Logger.WriteWarning("failed parsing track location: {0}", location);
                    }

                    IsLocalFile = location != null && location.StartsWith("file://", StringComparison.Ordinal);
                    if(Location != null)
                    {
                        // Whole path components must match exactly and case-sensitively.
                        // C:\Music\Podcasts\Show\ep.mp3 sets the podcast flag, while a folder
                        // named podcasts does not. Matches only add flags to the values passed in
                        // and never clear them.
                        List<string> parts = new List<string>(Location.Split(Path.DirectorySeparatorChar));
                        if(parts.Contains("Podcasts"))       { _ispodcast = true; }
                        if(parts.Contains("Audiobooks"))     { _isaudiobook = true; }
                        if(parts.Contains("Ringtones") || parts.Contains("Voice Memos")) { _isothernonmusic = true; }
                    }
                }
            }

            /// <summary>
            /// Pads the Persistent ID with sixteen zero digits so that a 16-hex-digit ID forms the
            /// 32 digits new Guid(string) accepts. Any other length or a non-hex character makes
            /// the Guid constructor throw, which ScanITunesXml catches.
            /// </summary>
            public TrackNode ToTrackNode()
            {
                return new TrackNode(StorageUtils.MakeNormalFileKey(new Guid("0000000000000000" + ITunesId)), Location, _importdate, _modifieddate, _composer, _grouping, _playcount) {
                    IsPodcast = _ispodcast,
                    IsAudioBook = _isaudiobook,
                    IsOtherNonmusic = _isothernonmusic
                };
            }

            /// <summary>
            /// Multi-line dump of the parsed fields for diagnostics.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("Track             {0}\n", ITunesId);
                sb.AppendFormat("  Path            {0}\n", Location);
                sb.AppendFormat("  ImportDate      {0}\n", _importdate);
                sb.AppendFormat("  ModifiedDate    {0}\n", _modifieddate);
                sb.AppendFormat("  Composer        {0}\n", _composer);
                sb.AppendFormat("  Grouping        {0}\n", _grouping);
                sb.AppendFormat("  PlayCount       {0}\n", _playcount);
                sb.AppendFormat("  IsPodcast       {0}\n", _ispodcast);
                sb.AppendFormat("  IsAudioBook     {0}\n", _isaudiobook);
                sb.AppendFormat("  IsOtherNonmusic {0}\n", _isothernonmusic);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Parsed playlist. Tracks holds the resolved TrackNodes in playlist order, and is empty
        /// when IsUserDefined is false.
        /// </summary>
        private struct PlaylistInfo
        {
            public string ITunesId;
            public string Name;
            public List<TrackNode> Tracks;
            public bool IsUserDefined;

            public PlaylistInfo(string id, string name, bool userdefined, List<TrackNode> tracks)
            {
                ITunesId = id;
                Name = name;
                IsUserDefined = userdefined;
                Tracks = tracks;
            }

            public PlaylistNode ToPlaylistNode()
            {
                // Same zero-padded Guid scheme as TrackInfo.ToTrackNode, with the key made by
                // MakePlaylistFileKey.
                return new PlaylistNode(StorageUtils.MakePlaylistFileKey(new Guid("0000000000000000" + ITunesId)), Name, Tracks);
            }
        }

        /// <summary>
        /// Decodes one track range as UTF-8 and finds each field by an exact prefix in which the
        /// key and value tags are adjacent. A value runs to the next matching closing tag. Optional
        /// fields stay null when their prefix is absent. String values are HTML-decoded so entities
        /// such as &amp;amp; become &amp;, while dates and counts keep their raw text.
        /// </summary>
        private static unsafe TrackInfo _GetTrackInfo(byte *mmptr, IntPtr p_data, int datalen)
        {
            // The pooled buffer may be longer than datalen, so only the first datalen bytes are
            // decoded.
            var buffer = ByteBuffer.Get(datalen);
            Marshal.Copy(p_data, buffer.Data, 0, datalen);
            var smallxml = System.Text.Encoding.UTF8.GetString(buffer.Data, 0, datalen);
            buffer.Release();

            // track id
            const string PRE_TRACKID = "<key>Track ID</key><integer>";
            // ScanITunesXml cuts every range at the Track ID key, so this prefix is expected at
            // the start of smallxml.
            int pos = smallxml.IndexOf(PRE_TRACKID, StringComparison.Ordinal) + PRE_TRACKID.Length;
            int endpos = smallxml.IndexOf("</integer>", pos, StringComparison.Ordinal);
            string localitunesid = smallxml.Substring(pos, endpos - pos);

            // itunes id
            const string PRE_ITUNESID = "<key>Persistent ID</key><string>";
            pos = smallxml.IndexOf(PRE_ITUNESID, StringComparison.Ordinal) + PRE_ITUNESID.Length;
            endpos = smallxml.IndexOf("</string>", pos, StringComparison.Ordinal);
            string itunesid = smallxml.Substring(pos, endpos - pos);

            // track location
            string trackpath = null;
            const string PRE_LOC = "<key>Location</key><string>";
            pos = smallxml.IndexOf(PRE_LOC, StringComparison.Ordinal);
            if(pos != -1)
            {
                pos += PRE_LOC.Length;
                endpos = smallxml.IndexOf("</string>", pos, StringComparison.Ordinal);
                // Still a URI at this point; TrackInfo turns it into a file path.
                trackpath = HttpUtility.HtmlDecode(smallxml.Substring(pos, endpos - pos));
            }

            // track satistics
            // composer
            string composer = null;
            const string PRE_COMP = "<key>Composer</key><string>";
            pos = smallxml.IndexOf(PRE_COMP, StringComparison.Ordinal);
            if(pos != -1)
            {
                pos += PRE_COMP.Length;
                endpos = smallxml.IndexOf("</string>", pos, StringComparison.Ordinal);
                composer = HttpUtility.HtmlDecode(smallxml.Substring(pos, endpos - pos));
            }

            // modified
            string dateModified = null;
            const string DM_XPRE = "<key>Date Modified</key><date>";
            pos = smallxml.IndexOf(DM_XPRE, StringComparison.Ordinal);
            if(pos != -1)
            {
                pos += DM_XPRE.Length;
                endpos = smallxml.IndexOf("</date>", pos, StringComparison.Ordinal);
                dateModified = smallxml.Substring(pos, endpos - pos);
            }

            // added
            string dateAdded = null;
            const string DA_XPRE = "<key>Date Added</key><date>";
            pos = smallxml.IndexOf(DA_XPRE, StringComparison.Ordinal);
            if(pos != -1)
            {
                pos += DA_XPRE.Length;
                endpos = smallxml.IndexOf("</date>", pos, StringComparison.Ordinal);
                dateAdded = smallxml.Substring(pos, endpos - pos);
            }

            // playcount
            string playCount = null;
            const string PC_XPRE = "<key>Play Count</key><integer>";
            pos = smallxml.IndexOf(PC_XPRE, StringComparison.Ordinal);
            if(pos != -1)
            {
                pos += PC_XPRE.Length;
                endpos = smallxml.IndexOf("</integer>", pos, StringComparison.Ordinal);
                playCount = smallxml.Substring(pos, endpos - pos);
            }

            // Smart Playlist optimizations
            bool ispodcast = false;
            bool isaudiobook = false;
            bool isothernonmusic = false;
            // Only the podcast flag is read from the XML. Audiobook and other-nonmusic start false
            // here and can only be set by TrackInfo from the path.
            if(smallxml.Contains("<key>Podcast</key><true/>", StringComparison.Ordinal))          { ispodcast = true; }

            // track grouping
            string grouping = null;
            const string PRE_GROUPING = "<key>Grouping</key><string>";
            pos = smallxml.IndexOf(PRE_GROUPING, StringComparison.Ordinal);
            if(pos != -1)
            {
                pos += PRE_GROUPING.Length;
                endpos = smallxml.IndexOf("</string>", pos, StringComparison.Ordinal);
                grouping = HttpUtility.HtmlDecode(smallxml.Substring(pos, endpos - pos));
            }


            // dateAdded is passed as the import date.
            return new TrackInfo(itunesid, localitunesid, composer, grouping, dateAdded, dateModified, playCount, ispodcast, isaudiobook, isothernonmusic, trackpath);
        }

        /// <summary>
        /// Decodes one playlist range the same way as _GetTrackInfo. It then classifies the
        /// playlist and resolves its entries against itunesid_map, the Track ID map built in the
        /// track pass.
        /// </summary>
        private static unsafe PlaylistInfo _GetPlaylistInfo(byte *mmptr, IntPtr p_data, int datalen, Dictionary<string, TrackNode> itunesid_map)
        {
            const string PRE_PLITID = "<key>Playlist Persistent ID</key><string>";
            const string PRE_PLNAME = "<key>Name</key><string>";
            const string PRE_PLDK   = "<key>Distinguished Kind</key><integer>";
            const string PRE_TRACK = "<key>Track ID</key><integer>";
            const string KEY_MASTER = "<key>Master</key><true/>";

            var buffer = ByteBuffer.Get(datalen);
            Marshal.Copy(p_data, buffer.Data, 0, datalen);
            var smallxml = System.Text.Encoding.UTF8.GetString(buffer.Data, 0, datalen);
            buffer.Release();

            // playlist itunesid
            int pos = smallxml.IndexOf(PRE_PLITID, StringComparison.Ordinal) + PRE_PLITID.Length;
            int endpos = smallxml.IndexOf("</string>", pos, StringComparison.Ordinal);
            string itunesid = smallxml.Substring(pos, endpos - pos);

            // playlist name
            pos = smallxml.IndexOf(PRE_PLNAME, StringComparison.Ordinal) + PRE_PLNAME.Length;
            endpos = smallxml.IndexOf("</string>", pos, StringComparison.Ordinal);
            string name = HttpUtility.HtmlDecode(smallxml.Substring(pos, endpos - pos));

            // user defined?
            bool userDefined = true;
            // A playlist counts as a system list when it is named Library, is flagged Master, or
            // has any Distinguished Kind key.
            if(name == "Library" || smallxml.Contains(KEY_MASTER, StringComparison.Ordinal))
            {
                userDefined = false;
            }
            else if(smallxml.Contains(PRE_PLDK, StringComparison.Ordinal))
            {
                userDefined = false;
            }

            // collect tracks
            pos = 0;
            var tracks = new List<TrackNode>();
            // Entries are resolved only for user-defined playlists, because ScanITunesXml reports
            // no others.
            if(userDefined)
            {
                while(true)
                {
                    // Entries are resolved in order, so the playlist order is kept and a repeated
                    // entry is added twice. pos moves past each prefix so the next search starts
                    // after it.
                    pos = smallxml.IndexOf(PRE_TRACK, pos, StringComparison.Ordinal);
                    if(pos == -1)
                    {
                        break;
                    }

                    pos += PRE_TRACK.Length;
                    endpos = smallxml.IndexOf("</integer>", pos, StringComparison.Ordinal);
                    string trackid = smallxml.Substring(pos, endpos - pos);

                    TrackNode node;
                    // A miss also covers tracks the track pass dropped: non-local tracks,
                    // non-audio files, or tracks whose ToTrackNode threw.
                    if(itunesid_map.TryGetValue(trackid, out node))
                    {
                        tracks.Add(node);
                    }
                    else
                    {
                        // a playlist can contain non-file tracks, such as blank lines or 'live radio' stuff
                        ITunesStorage.Logger.WriteWarning("itunes: unknown track '{0}' in playlist '{1}' ({2})", trackid, name, itunesid);
                    }
                }
            }

            return new PlaylistInfo(itunesid, name, userDefined, tracks);
        }

        /// <summary>
        /// Uri.LocalPath unescapes the text, so %20 becomes a space. A \\localhost\ prefix is then
        /// stripped, and index 12 is the character right after it. Example:
        /// \\localhost\C:\Music\a.mp3 becomes C:\Music\a.mp3, while \\localhost\\srv\x keeps two
        /// leading backslashes as \\srv\x. A malformed URI makes new Uri throw, which TrackInfo
        /// catches.
        /// </summary>
        private static string _PathFromUri(string location)
        {
            var u = new Uri(location);

            // Use LocalPath as base path directly so that Uri deals with the hex->unicode encoding
            // This leaves us with a leading comma for rooted paths. May only work for windows, but
            // since we're working on OSX or Windows, we can use that knowledge to munge for windows.
            var localPath = u.LocalPath;

            if(localPath.StartsWith(@"\\localhost\", StringComparison.Ordinal))
            {
                if(localPath[12] == '\\')
                    localPath = localPath.Substring("\\\\localhost\\".Length-1);
                else
                    localPath = localPath.Substring("\\\\localhost\\".Length);
            }

            return localPath;
        }

        /// <summary>
        /// True only when the file exists and can be opened for reading while other processes may
        /// be writing to it. The handle is closed at once, and any open failure gives false.
        /// </summary>
        public static bool IsReadable(string xmlpath)
        {
            if(!File.Exists(xmlpath))
            {
                return false;
            }

            try
            {
                using(var s = File.Open(xmlpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Takes the text of GuidData without dashes, drops the first 16 hex digits and upper-cases
        /// the rest. This is the same 16-digit split ToTrackNode uses. Example:
        /// 00000000-0000-0000-a1b2-c3d4e5f60718 gives A1B2C3D4E5F60718.
        /// </summary>
        static string _ITunesIdFromFileKey(Sooid filekey)
        {
            return filekey.GuidData.ToString().Replace("-","").Substring(16).ToUpper();
        }

        /// <summary>
        /// Converts the 64-bit lengths used by the scan loops to the native-size nuint that memmem
        /// takes.
        /// </summary>
        unsafe private static IntPtr strnstr(IntPtr haystack, UInt64 haystack_len, IntPtr needle, UInt64 needle_len)
        {
            return memmem(haystack, (nuint)haystack_len, needle, (nuint)needle_len);
        }
    }
}
