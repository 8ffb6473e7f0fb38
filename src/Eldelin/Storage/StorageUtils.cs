/*
 * Static helpers for the storage layer that classify files by extension or header bytes, turn
 * extracted audio properties into tag entries, parse playlists into lists of track paths, build
 * typed keys, and decide which paths a folder scan should skip. The extension tests IsAudioFile,
 * IsImageFile, IsPlaylistFile and IsPdfFile feed IsMediaFile and ShouldIgnoreMediaFile, and
 * IsImageFile also gates both IsValidImage overloads. GetPlaylistInfo reads a playlist from a file
 * or a caller-supplied stream and resolves each entry through _MakePlaylistTrackPathAbsolute.
 * ShouldIgnorePath lazily caches the home and application-data directories in static fields and
 * logs through IgnoreLog, which is derived from the shared Logger.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System.Linq;

using Zalsabex.Audio;
using Zalsabex.Media;
using Zalsabex.CIFS;

using Base;
using Base.IO;

namespace Eldelin.Storage {
	public static class StorageUtils {

		/// <summary>
		/// Accepts a stream only if the path has an image extension and its first bytes match one
		/// of two fixed header signatures, a two-byte one or an eight-byte one. Any other image
		/// format with a valid extension returns false. Any exception while reading also gives
		/// false.
		/// </summary>
		public static bool IsValidImage (String path, Stream stream) {

			if (!StorageUtils.IsImageFile (path))
				return false;
			
			try {
				if (stream.Length >= 6) {
					byte[] data = new byte[4];

					// Rewinds before each read, so the caller's stream position is moved and left
					// just past the bytes read; callers that reuse the stream must seek again.
					stream.Seek (0, SeekOrigin.Begin);
					stream.Read (data, 0, 4);

					if (data [0] == 0xff && data [1] == 0xd8) {
						return true;
					}
				}
				// Reached only when the two-byte check fails; the eight-byte signature needs a
				// stream of at least 8 bytes.
				if (stream.Length >= 8) {
					byte[] data = new byte[8];

					stream.Seek (0, SeekOrigin.Begin);
					stream.Read (data, 0, 8);

					if (data [0] == 0x89 && data [1] == 0x50 && data [2] == 0x4e && data [3] == 0x47 && data [4] == 0x0d && data [5] == 0x0a && data [6] == 0x1a && data [7] == 0x0a) {
						return true;
					}
				}
			} catch {
				// no-op
			}

			return false;
		}

		/// <summary>
		/// Same two signature checks as the stream overload, but on a file opened here and closed
		/// by the using block; a missing or unreadable file returns false rather than throwing.
		/// </summary>
		public static bool IsValidImage (String path) {

			if (!StorageUtils.IsImageFile (path))
				return false;
			
			try {
				// The new stream starts at offset 0, so the first read needs no seek; the second
				// check rewinds because the first read advanced the position by 4.
				using (FileStream stream = new FileStream (path, FileMode.Open, FileAccess.Read)) {
					if (stream.Length >= 6) {
						byte[] data = new byte[4];

						stream.Read (data, 0, 4);


						if (data [0] == 0xff && data [1] == 0xd8) {
							return true;
						}
					}
					if (stream.Length >= 8) {
						byte[] data = new byte[8];

						stream.Seek (0, SeekOrigin.Begin);
						stream.Read (data, 0, 8);

						if (data [0] == 0x89 && data [1] == 0x50 && data [2] == 0x4e && data [3] == 0x47 && data [4] == 0x0d && data [5] == 0x0a && data [6] == 0x1a && data [7] == 0x0a) {
							return true;
						}
                    }
				}
            }catch{
                // no-op
            }
			return false;
		}

		/// <summary>
		/// Decides by file name alone, case-insensitively and without the extension: "Front
		/// Cover.jpg" becomes "front cover", which contains "front", so true; "back.jpg" gives
		/// false.
		/// </summary>
		public static bool IsFrontCoverImage(String path)
        {
            String filename = LongPath.GetFileNameWithoutExtension(path).ToLower();
            if (filename == "cover")
                return true;
            else if (filename == "folder")
                return true;
            else if (filename.Contains("front"))
                return true;

            return false;
        }

		/// <summary>
		/// Determines the type from the image bytes, not the file name, so a mislabelled file still
		/// maps to its real format.
		/// </summary>
		public static MediaFileType GetImageFileType (ByteBuffer data) {
			int width, height;
			int depth;

			var fmt = Meltelio.Utils.DetectFormat(data.Data, data.Length, out width, out height, out depth);

			if (fmt == Meltelio.ImageFormat.Jpeg) {
				return MediaFileType.Image_Jpeg;
			} else if (fmt == Meltelio.ImageFormat.Png) {
				return MediaFileType.Image_Png;
			} else if (fmt == Meltelio.ImageFormat.Tiff) {
				return MediaFileType.Image_Tiff;
			} else if (fmt == Meltelio.ImageFormat.Bmp) {
				return MediaFileType.Image_Bmp;
			} else if (fmt == Meltelio.ImageFormat.Gif) {
				return MediaFileType.Image_Gif;
			} else {
				// Any detected format outside these five ends in an exception, so callers must be
				// ready to catch it for unsupported or unrecognized data.
				throw new ArgumentException ("unknown image file format");
			}

		}

		/// <summary>
		/// Maps by extension only, case-insensitively, with no look at content; several extensions
		/// share one type, for example ".tif" and ".tiff" both give Image_Tiff.
		/// </summary>
		public static MediaFileType GetFileType(String filepath)
        {
			switch (LongPath.GetExtension (filepath).ToLower ()) {
			case ".mp3":
                return MediaFileType.Audio_MP3;
			case ".dsf":
				return MediaFileType.Audio_Dsf;
			case ".dff":
				return MediaFileType.Audio_Dff;
			case ".m4a":
				return MediaFileType.Audio_MP4;
			case ".alac":   // ALAC files are actually MP4 files with a special internal format
				return MediaFileType.Audio_MP4;
			case ".flac":
                return MediaFileType.Audio_Flac;
			case ".wav":
				return MediaFileType.Audio_Wav;
			// A ".w64" file is classified as Wav like ".wav".
			case ".w64":
				return MediaFileType.Audio_Wav;
			case ".ogg":
                return MediaFileType.Audio_Ogg;
			case ".aiff":
				return MediaFileType.Audio_Aiff;
			case ".aif":
				return MediaFileType.Audio_Aiff;
            case ".wma":
                return MediaFileType.Audio_Wma;
			case ".jpg":
				return MediaFileType.Image_Jpeg;
			case ".jpeg":
                return MediaFileType.Image_Jpeg;
            case ".png":
                return MediaFileType.Image_Png;
			case ".tif":
				return MediaFileType.Image_Tiff;
			case ".tiff":
                return MediaFileType.Image_Tiff;
			case ".bmp":
				return MediaFileType.Image_Bmp;
			case ".gif":
				return MediaFileType.Image_Gif;
			case ".xspf":
				return MediaFileType.Playlist_FileKeyList;
			case ".m3u":
				return MediaFileType.Playlist_FileKeyList;
			case ".m3u8":
				return MediaFileType.Playlist_FileKeyList;
			case ".pls":
				return MediaFileType.Playlist_FileKeyList;
			case ".pdf":
				return MediaFileType.Document_Pdf;
			// Unlisted extensions, including a path with no extension, give Unknown_File instead
			// of an exception.
			default:
                return MediaFileType.Unknown_File;
            }
        }

		/// <summary>
		/// Unlike the extension overload, an unmatched format throws here rather than returning
		/// Unknown_File.
		/// </summary>
		public static MediaFileType GetFileType(Eldelin.Media.ImageFormat fmt) {
			switch (fmt) {
				case Eldelin.Media.ImageFormat.Png:
					return MediaFileType.Image_Png;
				case Eldelin.Media.ImageFormat.Jpeg:
					return MediaFileType.Image_Jpeg;
				case Eldelin.Media.ImageFormat.Tiff:
					return MediaFileType.Image_Tiff;
                case Eldelin.Media.ImageFormat.Bmp:
                    return MediaFileType.Image_Bmp;
                case Eldelin.Media.ImageFormat.Gif:
                    return MediaFileType.Image_Gif;
                default:
					throw new Exception("unknown image format");
			}
		}

		/// <summary>
		/// Returns one canonical extension per image type, so a round trip can change the spelling:
		/// ".jpeg" gives Image_Jpeg, which gives back ".jpg".
		/// </summary>
		public static string GetExtensionForImageFileType (MediaFileType filetype) {
			switch (filetype) {
				case MediaFileType.Image_Jpeg:
					return ".jpg";
				case MediaFileType.Image_Png:
					return ".png";
                case MediaFileType.Image_Tiff:
                    return ".tif";
                case MediaFileType.Image_Bmp:
                    return ".bmp";
                case MediaFileType.Image_Gif:
                    return ".gif";
                default:
					throw new ArgumentException("unknown file type: " + filetype.ToString());
			}
		}

		/// <summary>
		/// Writes the container format as a short lowercase name, then sample rate, bit depth,
		/// channel count and, when known, frame count and channel layout, all as strings in tags.
		/// </summary>
		public static void CopyFormatToTags(Eldelin.Media.AudioFileInfo fileparams, Eldelin.Media.Tags tags)
        {
			switch (fileparams.Format)
            {
            case Eldelin.Media.FileFormat.MP3:
                tags.Replace("format", "mp3");
                break;
			case Eldelin.Media.FileFormat.DSD_DSF:
				tags.Replace("format", "dsf");
				break;
			case Eldelin.Media.FileFormat.DSD_DFF:
				tags.Replace("format", "dff");
				break;
            case Eldelin.Media.FileFormat.AAC:
                tags.Replace("format", "aac");
                break;
            case Eldelin.Media.FileFormat.ALAC:
                tags.Replace("format", "alac");
                break;
            case Eldelin.Media.FileFormat.Wav:
                tags.Replace("format", "wav");
                break;
            case Eldelin.Media.FileFormat.Flac:
                tags.Replace("format", "flac");
                break;
            case Eldelin.Media.FileFormat.Vorbis:
                tags.Replace("format", "ogg");
                break;
            case Eldelin.Media.FileFormat.Aiff:
                tags.Replace("format", "aiff");
                break;
            case Eldelin.Media.FileFormat.WMA:
                tags.Replace("format", "wma");
                break;
            // The switch runs before any tag is written, so an unknown format throws without
            // leaving a partly filled tag set.
            default:
                throw new Exception("Unknown file format: " + fileparams.Format);
            }

            tags.Replace("samplerate", fileparams.SampleRate.ToString());
			tags.Replace("bitspersample", fileparams.BitsPerSample.ToString());
			tags.Replace("channels", fileparams.Channels.ToString());
			// Frame count is optional; when it is null the key is left as it was in tags.
			if (fileparams.FrameCount.HasValue)
				tags.Replace ("framecount", fileparams.FrameCount.ToString ());

			// Changes in calculation of the SHA1 on partial contents for fileformat detection.
			// Incrementing to cause re-extraction of metadata after this update.
			tags.Replace ("formatdetectversion", "1");
			
			// A layout of None leaves the channellayout key untouched.
			if (fileparams.ChannelLayout != StreamChannelLayout.None) {
				tags.Replace ("channellayout", StreamChannelLayoutUtils.ToString (fileparams.ChannelLayout));
			}
        }

		/// <summary>
		/// Runs format detection and then tag extraction on the same path; if either step fails it
		/// logs at debug level, leaves tags null and returns false.
		/// </summary>
		public static bool BuildTags(String path, out MultiDictionary<String,String> tags)
        {
			tags = null;

            Eldelin.Media.Tags extracted_tags;
            Eldelin.Media.AudioFileInfo fileparams;

			// Format is read first, so a file whose format cannot be determined is rejected before
			// tag extraction is attempted.
			var status = Eldelin.Media.ServiceManager.AudioExtractionService.GetFileFormat(path, out fileparams);
			if (status != Eldelin.Media.Status.Success) {
				Logger.WriteDebug("Failed to extract audio format from '" + path + "': " + status);
				return false;
			}

            status = Eldelin.Media.ServiceManager.TagExtractionService.GetTags(path, out extracted_tags);
			if (status != Eldelin.Media.Status.Success) {
				Logger.WriteDebug("Failed to extract tags from '" + path + "': " + status);
                return false;
			}

			// Records the source path among the tags so it travels with the extracted metadata.
			extracted_tags.Replace ("originalpath", path);

			// Format fields are added last and written through Replace, so their values win over
			// same-named keys that tag extraction returned.
			CopyFormatToTags(fileparams, extracted_tags);

			tags = extracted_tags;
			return true;
        }

		public static byte[] GetSignatureForImage(Base.ByteBuffer data)
        {
            return Utils.GetFileSignature(data);
        }

		/// <summary>
		/// Holds a playlist's name and its resolved track paths; the constructor turns the given
		/// sequence into a list once.
		/// </summary>
		public class PlaylistInfo
        {
			public string Name { get; private set; }
			public IList<string> Tracks { get; private set; }

			public PlaylistInfo(string name, IEnumerable<string> trackpaths)
			{
				Name = name;
				Tracks = trackpaths.ToList();
			}
        }

        /// <summary>
        /// Parses m3u/m3u8, pls or xspf by extension, decoding first as UTF-8 and then as
        /// ISO-8859-1, and returns the name plus resolved track paths. Returns null for an unknown
        /// extension, an unparsable smb path or any exception while reading.
        /// </summary>
        public static PlaylistInfo GetPlaylistInfo(string path, Stream stream = null, bool skip_absolute_paths = false)
        {
            var name = LongPath.GetFileNameWithoutExtension(path);
            var extension = LongPath.GetExtension(path).ToLower();

			string dirname;
			// For smb URLs the directory is rebuilt as a Uri relative to the playlist Uri, so the
			// result keeps the scheme and host for resolving relative entries.
			if (path.StartsWith("smb://", StringComparison.OrdinalIgnoreCase)) {
				try {
					var playlisturi = new Uri (path);
					var dirstr = LongPath.GetDirectoryName (playlisturi.AbsolutePath);
					dirname = (new Uri (playlisturi, dirstr)).ToString();
				} catch {
					return null;
				}
			} else {
				dirname = LongPath.GetDirectoryName(path);
			}

			var highest_quality_tracks = new List<string>();
            // Order matters: UTF-8 is tried first and wins whenever it decodes every kept line
            // without replacement characters.
            Encoding[] encodings = { Encoding.UTF8, Encoding.GetEncoding("ISO-8859-1") };

			// Remembered before the loop because stream is assigned on the first pass, and the
			// finally block must dispose only a stream opened here.
			bool stream_was_provided = (stream != null);
            try
            {
                foreach (var encoding in encodings)
                {
					// Only the first pass opens the file; later passes reuse that stream.
					if (stream == null)
					{
						stream = LongPathFile.OpenRead(path);
					}
					else
					{
						// Rewinds for the next encoding, and also for a caller's stream that may
						// not be at the start.
						stream.Seek(0, SeekOrigin.Begin);
					}

                    int replacement_char_count = 0;

                    var tracks = new List<string>();
					var timer = new Stopwatch();
					timer.Start();
                    // The final true leaves the stream open when the reader is disposed, so the
                    // next encoding pass can reuse it; byte-order marks are still detected.
                    using (var reader = new StreamReader(stream, encoding, true, 128, true))
                    {
                        string line;
                        if (extension == ".m3u" || extension == ".m3u8")
                        {
                            while ((line = reader.ReadLine()) != null)
                            {
                                // Blank lines and lines starting with '#' are skipped; a line with
                                // leading spaces is trimmed before being resolved.
                                if (line.Length == 0 || line[0] == '#') continue;
                                var trackpath = _MakePlaylistTrackPathAbsolute(dirname, line.Trim(), skip_absolute_paths);
                                if (trackpath != null)
                                {
                                    tracks.Add(trackpath);
                                    // Counts only lines that produced a track; a U+FFFD in them
                                    // marks a decode with the current encoding as lossy.
                                    if (line.Contains('\uFFFD')) ++replacement_char_count;
                                }
                            }
                        }
                        else if (extension == ".pls")
                        {
                            while ((line = reader.ReadLine()) != null)
                            {
                                // Only lines starting with "File", case-sensitively, carry tracks;
                                // the value after the first '=' is used, and lines with no '=' or
                                // nothing after it are skipped.
                                if (line.StartsWith("File", StringComparison.Ordinal))
                                {
                                    var eqpos = line.IndexOf('=');
                                    if (eqpos > 0 && eqpos + 1 != line.Length)
                                    {
                                        var line2 = line.Substring(eqpos + 1).Trim();
                                        var trackpath = _MakePlaylistTrackPathAbsolute(dirname, line2, skip_absolute_paths);
                                        if (trackpath != null)
                                        {
                                            tracks.Add(trackpath);
                                            if (line.Contains('\uFFFD')) ++replacement_char_count;
                                        }
                                    }
                                }
                            }
                        }
                        else if (extension == ".xspf")
                        {
                            while ((line = reader.ReadLine()) != null)
                            {
                                // Needs both tags on the same line; the opening tag must not start
                                // at column 0.
                                var startpos = line.IndexOf("<location>", StringComparison.OrdinalIgnoreCase);
                                if (startpos > 0 && startpos + 1 != line.Length && line.IndexOf("</location>", StringComparison.OrdinalIgnoreCase) > 0)
                                {
                                    // Cuts the 10-character opening tag and assumes the
                                    // 11-character closing tag ends the line: "
                                    // <location>a.flac</location>" has length 29, startpos 2, so
                                    // start 12 and length 29-2-10-11 = 6 gives "a.flac".
                                    var line2 = line.Substring(startpos + 10, line.Length - startpos - 10 - 11);
                                    var trackpath = _MakePlaylistTrackPathAbsolute(dirname, line2, skip_absolute_paths);
                                    if (trackpath != null)
                                    {
                                        tracks.Add(trackpath);
                                        if (line.Contains('\uFFFD')) ++replacement_char_count;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Returning inside the using still runs the finally block below, so an
                            // opened file is disposed.
                            return null;
                        }
                    }

                    // A clean decode returns at once; an empty playlist has no replacement
                    // characters, so it returns an empty list on the UTF-8 pass.
                    if (replacement_char_count == 0)
                        return new PlaylistInfo(name, tracks);

					// Only keep this track list if it's better than the last
					if (tracks.Count > highest_quality_tracks.Count) {
						highest_quality_tracks = tracks;
					}
                }
                // Reached only when both encodings produced replacement characters; the list with
                // more tracks is returned, and a tie keeps the UTF-8 result.
                return new PlaylistInfo(name, highest_quality_tracks);
            }
            catch (Exception ex)
            {
                // Errors are logged as warnings and turned into null, so callers see only success
                // or null.
                Logger.WriteWarning("While reading playlist {0}: {1}", path, ex.ToString());
                return null;
            }
			finally
			{
				// Disposes the stream only when it was opened here, not when the caller passed one in.
				if (!stream_was_provided && stream != null)
				{
					stream.Dispose();
				}
			}

        }

        /// <summary>
        /// Turns one playlist entry into a path, or null when the entry should be dropped; a
        /// conversion failure also yields null, which the caller skips.
        /// </summary>
        private static string _MakePlaylistTrackPathAbsolute(string dir, string trackpath, bool skip_absolute_paths)
        {
			// Any entry starting with "http", which includes "https", is dropped.
			if (trackpath.StartsWith("http", StringComparison.OrdinalIgnoreCase)) {
				return null;
			}
			// smb entries are kept exactly as written, without normalizing or resolving.
			if (trackpath.StartsWith("smb://", StringComparison.OrdinalIgnoreCase)) {
				return trackpath;
			}

            // file URLs become local paths through Uri.LocalPath.
            if (trackpath.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    trackpath = new Uri(trackpath).LocalPath;
                }
                catch
                {
                    trackpath = null;
                }
            }
            else
            {
                // Backslashes become forward slashes before the rooted check, so Windows-style
                // relative entries such as "sub\a.flac" combine correctly with dir.
                trackpath = trackpath?.Replace('\\', '/');
                // When skip_absolute_paths is set, rooted entries are dropped rather than
                // resolved.
                if (System.IO.Path.IsPathRooted(trackpath))
                {
                    if (skip_absolute_paths)
                        return null;

                    try
                    {
                        trackpath = new Uri(trackpath).LocalPath;
                    }
                    catch
                    {
                        trackpath = null;
                    }
                }
                else
                {
                    try
                    {
                        // Relative entries are joined to the playlist's directory and normalized
                        // through Uri, so "../x.flac" is resolved against dir.
                        trackpath = new Uri(System.IO.Path.Combine(dir, trackpath)).LocalPath;
                    }
                    catch
                    {
                        trackpath = null;
                    }
                }
            }

            return trackpath;
        }

		/// <summary>
		/// This and the key helpers below follow one pattern per key type: Is* compares the key's
		/// type byte, Make* with a Sooid keeps the key and swaps only the type byte, and the other
		/// Make* overloads build a new key of that type from the data.
		/// </summary>
		public static bool IsNormalFileKey(Sooid key) {

			return key.Type == (byte) SooidType.NormalFile;
		}

		public static Sooid MakeNormalFileKey(Sooid key) {

			return key.WithType((byte) SooidType.NormalFile);
		}

		public static Sooid MakeNormalFileKey(string data) {

			return new Sooid((byte) SooidType.NormalFile, data);
		}

		public static Sooid MakeNormalFileKey(byte[] data) {

			return new Sooid((byte) SooidType.NormalFile, data);
		}

		public static Sooid MakeNormalFileKey(Guid data) {

			return new Sooid((byte) SooidType.NormalFile, data);
		}

		/// <summary>
		/// Same pattern as the normal file key helpers, for the EmbeddedImageFile type.
		/// </summary>
		public static bool IsEmbeddedImageKey(Sooid key) {

			return key.Type == (byte) SooidType.EmbeddedImageFile;
		}

		public static Sooid MakeEmbeddedImageFileKey(Sooid key) {

			return key.WithType((byte) SooidType.EmbeddedImageFile);
		}

		public static Sooid MakeEmbeddedImageFileKey(string data) {

			return new Sooid((byte) SooidType.EmbeddedImageFile, data);
		}

		public static Sooid MakeEmbeddedImageFileKey(byte[] data) {

			return new Sooid((byte) SooidType.EmbeddedImageFile, data);
		}

		public static Sooid MakeEmbeddedImageFileKey(Guid data) {

			return new Sooid((byte) SooidType.EmbeddedImageFile, data);
		}

		/// <summary>
		/// Same pattern, for the TempFile type.
		/// </summary>
		public static bool IsTempFileKey(Sooid key) {

			return key.Type == (byte) SooidType.TempFile;
		}

		public static Sooid MakeTempFileKey(Sooid key) {

			return key.WithType((byte) SooidType.TempFile);
		}

		public static Sooid MakeTempFileKey(string data) {

			return new Sooid((byte) SooidType.TempFile, data);
		}

		public static Sooid MakeTempFileKey(byte[] data) {

			return new Sooid((byte) SooidType.TempFile, data);
		}

		public static Sooid MakeTempFileKey(Guid data) {

			return new Sooid((byte) SooidType.TempFile, data);
		}

		/// <summary>
		/// Same pattern, for the PlaylistFile type.
		/// </summary>
		public static bool IsPlaylistFileKey(Sooid key) {

			return key.Type == (byte) SooidType.PlaylistFile;
		}

		public static Sooid MakePlaylistFileKey(Sooid key) {

			return key.WithType((byte) SooidType.PlaylistFile);
		}

		public static Sooid MakePlaylistFileKey(string data) {

			return new Sooid((byte) SooidType.PlaylistFile, data);
		}

		public static Sooid MakePlaylistFileKey(byte[] data) {

			return new Sooid((byte) SooidType.PlaylistFile, data);
		}

		public static Sooid MakePlaylistFileKey(Guid data) {

			return new Sooid((byte) SooidType.PlaylistFile, data);
		}

		/// <summary>
		/// Same pattern, for the TagFile type.
		/// </summary>
		public static bool IsTagFileKey(Sooid key) {

			return key.Type == (byte) SooidType.TagFile;
		}

		public static Sooid MakeTagFileKey(Sooid key) {

			return key.WithType((byte) SooidType.TagFile);
		}

		public static Sooid MakeTagFileKey(string data) {

			return new Sooid((byte) SooidType.TagFile, data);
		}

		public static Sooid MakeTagFileKey(byte[] data) {

			return new Sooid((byte) SooidType.TagFile, data);
		}

		public static Sooid MakeTagFileKey(Guid data) {

			return new Sooid((byte) SooidType.TagFile, data);
		}

        /// <summary>
        /// Returns fullpath relative to backend_rootdir with forward slashes, skipping one
        /// separator when the root lacks a trailing one: root "/music", path "/music/a/b.flac"
        /// gives index 7 and "a/b.flac"; root "/music/" gives the same.
        /// </summary>
        public static string GetClumpingPath(string backend_rootdir, string fullpath)
        {
            // Null arguments, or a path no longer than the root, throw, so the Substring below
            // always has characters to take; the code does not check that fullpath actually starts
            // with the root.
            if (backend_rootdir == null || fullpath == null || fullpath.Length <= backend_rootdir.Length)
                throw new ArgumentException();

            int index = backend_rootdir.Length;
            if (backend_rootdir[index - 1] != '\\' && backend_rootdir[index - 1] != '/')
                index += 1;

            var clumping_path = fullpath.Substring(index).Replace('\\', '/');
            return clumping_path;
        }

		/// <summary>
		/// Shared storage logger; IgnoreLog below is built from it, which works because static
		/// field initializers run in textual order and this one comes first.
		/// </summary>
		public static Logger Logger = new Logger ("storage", null, "zalsabex.broker.storage.trace", null, new string[] {"storagetrace", "storagedebug" }, null, false);

		/// <summary>
		/// 16 * 1024 * 1024 = 16,777,216 bytes.
		/// </summary>
		public static int MaximumEmbeddedImageFileSize { get { return 16 * 1024 * 1024; } }

		/// <summary>
		/// With excludeimages false, images and PDFs count as media alongside audio and playlists;
		/// with true, only audio and playlist extensions qualify.
		/// </summary>
		public static bool IsMediaFile(string path, bool excludeimages = false)
		{
			if (IsAudioFile(path) || IsPlaylistFile(path) || (!excludeimages && IsImageFile(path)) || (!excludeimages && IsPdfFile(path)))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Compares the path's tail against each extension, ignoring case, with no allocation: for
		/// "song.FLAC" (length 9) the offset is 4 and chars 4 to 8 match ".flac". Paths shorter
		/// than an extension skip that length's checks.
		/// </summary>
		public static bool IsAudioFile(string path)
		{
			int path_len = path.Length;
			int adjust;
			
			adjust = path_len - 5;	// ".flac" "aiff" is longer than ".dff"
			if (adjust >= 0)	
			{
				if (string.Compare(path, adjust, ".flac", 0, 5, StringComparison.OrdinalIgnoreCase) == 0) return true;
				if (string.Compare(path, adjust, ".aiff", 0, 5, StringComparison.OrdinalIgnoreCase) == 0) return true;
				if (string.Compare(path, adjust, ".alac", 0, 5, StringComparison.OrdinalIgnoreCase) == 0) return true;
			}

			adjust = path_len - 4;
			if (adjust >= 0)
			{
				if (string.Compare(path, adjust, ".w64", 0, 4, StringComparison.OrdinalIgnoreCase) == 0) return true;
				if (string.Compare(path, adjust, ".wav", 0, 4, StringComparison.OrdinalIgnoreCase) == 0) return true;
				if (string.Compare(path, adjust, ".mp3", 0, 4, StringComparison.OrdinalIgnoreCase) == 0) return true;
				if (string.Compare(path, adjust, ".dsf", 0, 4, StringComparison.OrdinalIgnoreCase) == 0) return true;
				if (string.Compare(path, adjust, ".dff", 0, 4, StringComparison.OrdinalIgnoreCase) == 0) return true;
				if (string.Compare(path, adjust, ".m4a", 0, 4, StringComparison.OrdinalIgnoreCase) == 0) return true;
				if (string.Compare(path, adjust, ".ogg", 0, 4, StringComparison.OrdinalIgnoreCase) == 0) return true;
				if (string.Compare(path, adjust, ".aif", 0, 4, StringComparison.OrdinalIgnoreCase) == 0) return true;
			}

			return false;
		}

		/// <summary>
		/// Same suffix test as IsAudioFile; five-character extensions are checked first, then the
		/// four-character ones.
		/// </summary>
		public static bool IsImageFile(string path)
		{
			int path_len = path.Length;
			int adjust;

			adjust = path_len - 5;	
			if (adjust >= 0)
			{
				if (string.Compare(path, adjust, ".jpeg", 0, 5, StringComparison.OrdinalIgnoreCase) == 0) return true;
				if (string.Compare(path, adjust, ".tiff", 0, 5, StringComparison.OrdinalIgnoreCase) == 0) return true;
			}

			adjust = path_len - 4;
			if (adjust >= 0)
			{
				if (string.Compare(path, adjust, ".jpg", 0, 4, StringComparison.OrdinalIgnoreCase) == 0) return true;
				if (string.Compare(path, adjust, ".png", 0, 4, StringComparison.OrdinalIgnoreCase) == 0) return true;
				if (string.Compare(path, adjust, ".tif", 0, 4, StringComparison.OrdinalIgnoreCase) == 0) return true;
				if (string.Compare(path, adjust, ".bmp", 0, 4, StringComparison.OrdinalIgnoreCase) == 0) return true;
				if (string.Compare(path, adjust, ".gif", 0, 4, StringComparison.OrdinalIgnoreCase) == 0) return true;
			}

			return false;
		}

		/// <summary>
		/// A path shorter than 4 characters returns false.
		/// </summary>
		public static bool IsPdfFile(string path)
		{
			int path_len = path.Length;
			int adjust;

			adjust = path_len - 4;
			if (adjust >= 0)
			{
				if (string.Compare(path, adjust, ".pdf", 0, 4, StringComparison.OrdinalIgnoreCase) == 0) return true;
			}

			return false;
		}

		/// <summary>
		/// ".m3u8" needs the five-character block; the four-character block only catches ".m3u" and
		/// ".pls".
		/// </summary>
		public static bool IsPlaylistFile(string path)
		{
			int path_len = path.Length;
			int adjust;

			adjust = path_len - 5;	
			if (adjust >= 0)
			{
				if (string.Compare(path, adjust, ".xspf", 0, 5, StringComparison.OrdinalIgnoreCase) == 0) return true;
				if (string.Compare(path, adjust, ".m3u8", 0, 5, StringComparison.OrdinalIgnoreCase) == 0) return true;
			}

			adjust = path_len - 4;
			if (adjust >= 0)
			{
				if (string.Compare(path, adjust, ".m3u", 0, 4, StringComparison.OrdinalIgnoreCase) == 0) return true;
				if (string.Compare(path, adjust, ".pls", 0, 4, StringComparison.OrdinalIgnoreCase) == 0) return true;
			}

			return false;
		}

        /// <summary>
        /// The whole path is lowercased first, so the file-name tests are effectively
        /// case-insensitive.
        /// </summary>
        public static bool IsItunesXmlFile(string path)
        {
            var name = LongPath.GetFileName(path.ToLowerInvariant());
            
            // library.xml
            // iTunesLibrary.itl
            // iTunesMusicLibrary.xml
            // iTunes Music Library.xml
            return (name.StartsWith("itunes", StringComparison.Ordinal) && name.EndsWith(".xml", StringComparison.Ordinal)) ||
                   (name == "library.xml");
        }

		

		/// <summary>
		/// Cached lowercase application-data directory with a trailing "/", so the Contains check
		/// in ShouldIgnorePath matches only paths inside that directory.
		/// </summary>
		private static string _appdir = null;
		private static bool _appdir_needsinit = true;
		private static string _get_appdir() {
			// Until AppName is set, no lookup happens and null is returned; the lookup is retried
			// on each call until one succeeds.
			if (_appdir_needsinit && Base.Utils.AppName != null) {
				try {
					_appdir = (Base.Utils.GetLocalApplicationDataDirectory() + "/").ToLowerInvariant();

					// Only try this once if it succeeds 
					_appdir_needsinit = false;
				} catch (Exception ex) {
					IgnoreLog.WriteDebug("Exception getting application data directory: {0}", ex.ToString());
					IgnoreLog.WriteDebug($"_appdir: {_appdir}, Base.Utils.GetLocalApplicationDataDirectory().ToLowerInvariant(): {Base.Utils.GetLocalApplicationDataDirectory().ToLowerInvariant()}, Base.Utils.AppNameModifier: {Base.Utils.AppNameModifier}");
				}
			}
			return _appdir;
		}

		private static string _homedir = null;
		private static bool _homedir_needsinit = true;
		/// <summary>
		/// Caches the lowercase user profile path; after a failure it stays null and is retried
		/// next call, and ShouldIgnorePath skips the home check while it is null or blank.
		/// </summary>
		private static string _get_homedir() {
			if (_homedir_needsinit) {
				try {
					_homedir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile).ToLowerInvariant();

					// Only try this once if it succeeds 
					_homedir_needsinit = false;
				} catch (Exception ex) {
					IgnoreLog.WriteDebug("Exception getting home directory: {0}", ex.ToString());
				}
			}
			return _homedir;
		}

		private static Logger IgnoreLog = Logger.WithPrefix("shouldignore");

        /// <summary>
        /// Returns true when path should be skipped: a path shorter than basedir, a match on any
        /// ignore pattern, or a path inside a recycle bin, trash, hidden home folder, generated
        /// mount, the application's own data directory or NAS recycle and snapshot folders. Checks
        /// run in that order and the first match wins.
        /// </summary>
        public static bool ShouldIgnorePath(string basedir, IEnumerable<string> ignorepatterns, string path)
        {
            var basedir_len = basedir.Length;
            // basedir_len is used below as the start index for searches, so a shorter path is
            // ignored instead of letting those searches fail.
            if (basedir_len > path.Length)
            {
                Log.WriteDebug("[storage/utils] shouldignorepath, got path with length < basedir length.  Path: {0}, basedir: {1}", path, basedir);
                return true;
            }

            // Comparisons below run on a lowercased, forward-slash copy, so patterns must be
            // lowercase and use '/' to match; the original path is kept for directory existence
            // checks.
            string path2 = path.ToLowerInvariant();
			basedir = basedir.ToLowerInvariant(); // Make consistent casing with the appdir for doing string comparison below
			path2 = path2.Replace('\\', '/');

            foreach (var ignorepattern in ignorepatterns)
            {
                // Skip checking the base directory path (i.e. if the basedir is "\backups", you still want to continue)
                if (path2.IndexOf(ignorepattern, basedir_len, StringComparison.Ordinal) >= 0)
                {
                    IgnoreLog.WriteDebug("ignoring path " + path2 + " because of match with pattern " + ignorepattern);
                    return true;
                }
            }

            // Takes whichever recycle folder name is found, searching only past basedir.
            var pos = Math.Max(path2.IndexOf("/$recycle.bin/", basedir_len, StringComparison.Ordinal), 
                               path2.IndexOf("/recycler/",      basedir_len, StringComparison.Ordinal));
            // Treated as a recycle bin only if "System Volume Information" exists in the same
            // parent, so an ordinary folder named "recycler" is still scanned.
            if (pos >= 0 && LongPathDirectory.Exists(path.Substring(0, pos+1) + "System Volume Information"))
            {
                IgnoreLog.WriteDebug("ignoring path " + path2 + " because it looks like it is inside a windows recycle bin");
                return true;
            }

            // Finds any of three volume-root folder names past basedir; pos points at the first
            // char of the found name.
            pos = Math.Max(Math.Max(path2.IndexOf(".trashes/",        basedir_len, StringComparison.Ordinal),
                                    path2.IndexOf(".fseventsd/",      basedir_len, StringComparison.Ordinal)),
                                    path2.IndexOf(".spotlight-v100/", basedir_len, StringComparison.Ordinal));
            // All three folders must exist side by side in that parent, so a lone ".trashes"
            // folder is not enough to skip the path.
            if (   pos >= 0 
                && LongPathDirectory.Exists(path.Substring(0, pos+1) + ".Trashes") 
                && LongPathDirectory.Exists(path.Substring(0, pos+1) + ".fseventsd")
                && LongPathDirectory.Exists(path.Substring(0, pos+1) + ".Spotlight-V100"))
            { 
                IgnoreLog.WriteDebug("ignoring path " + path2 + " because it looks like it is inside a macos recycle bin");
                return true;
            }

			// Example: with homedir "/home/user", the path "/home/user/.cache/a.flac" contains
			// "/home/user/." and is ignored.
			string homedir = _get_homedir();
			if (!string.IsNullOrWhiteSpace(homedir) && path2.Contains(homedir + "/."))
			{
				IgnoreLog.WriteDebug("ignoring path " + path2 + " because it looks like it is inside a hidden directory inside a linux user profile directory, profile directory: " + homedir + "/.");
				return true;
			}

			// Ex: /data/somewatchfolder/roonstorage_dotroon251777611250397892/more/folders. Skip this.
			if (path2.Substring(basedir_len).Contains("/roonstorage_")) {
				IgnoreLog.WriteDebug("ignoring path " + path2 + " because it looks like it is a zalsabex generated mount inside the watched folder");
				return true;
			}


            // Skips anything under the application-data directory, so the program does not index
            // its own files.
            var appdir = _get_appdir();
            if (!string.IsNullOrWhiteSpace(appdir) && path2.Contains(appdir))
            {
                IgnoreLog.WriteDebug("ignoring path " + path2 + " because it looks like it is a Zalsabex database directory.  Zalsabex database dir: " + appdir);
                return true;
            }

            // These regexes match a recycle folder one segment below a mount root; the plain
            // Contains checks below cover one directly under the root.
            if (   Regex.IsMatch(path2, CIFSUtil.MountDirectory.ToLowerInvariant() + "([^/]+)/@recycle")
                || Regex.IsMatch(path2, "/mnt/([^/]+)/@recycle")
                || Regex.IsMatch(path2, "/volumes/([^/]+)/@recycle"))
            {
                IgnoreLog.WriteDebug("ignoring path " + path2 + " because it looks like it is inside a qnap recycle bin");
                return true;
            }

            if (   path2.Contains(CIFSUtil.MountDirectory.ToLowerInvariant() + "/@recycle")
                || path2.Contains("/mnt/@recycle")
                || path2.Contains("/volumes/@recycle"))
            {
                IgnoreLog.WriteDebug("ignoring path " + path2 + " because it looks like it is inside a qnap recycle bin");
                return true;
            }

            // Same two placements as the recycle checks, for the snapshot folder name.
            if (   path2.Contains(CIFSUtil.MountDirectory.ToLowerInvariant() + "/@recently-snapshot")
                || path2.Contains("/mnt/@recently-snapshot")
                || path2.Contains("/volumes/@recently-snapshot"))
            {
                IgnoreLog.WriteDebug("ignoring path " + path2 + " because it looks like it is inside a qnap recently-snapshot bin");
                return true;
            }

            // Also covers volumeN roots, where N is one or more digits.
            if (   Regex.IsMatch(path2, CIFSUtil.MountDirectory.ToLowerInvariant() + "([^/]+)/#recycle")
                || Regex.IsMatch(path2, "/mnt/([^/]+)/#recycle")
                || Regex.IsMatch(path2, "/volumes/([^/]+)/#recycle")
                || Regex.IsMatch(path2, "/volume([0-9]+)/([^/]+)/#recycle"))
            {
                IgnoreLog.WriteDebug("ignoring path " + path2 + " because it looks like it is inside a synology recycle bin");
                return true;
            }

            return false;
        }

        /// <summary>
        /// A directory is ignored if any marker file named in ignorecontains exists directly inside
        /// it; otherwise the path rules of ShouldIgnorePath apply.
        /// </summary>
        public static bool ShouldIgnoreMediaDirectory(string basedir, IEnumerable<string> ignorepatterns, IEnumerable<string> ignorecontains, string path)
        {
            path = path.ToLowerInvariant();
            foreach (var contain in ignorecontains)
            {
                // The lowercased path is used for the existence check.
                if (LongPathFile.Exists(path + System.IO.Path.DirectorySeparatorChar + contain))
                {
                    return true;
                }
            }

            return ShouldIgnorePath(basedir, ignorepatterns, path);
        }

        /// <summary>
        /// Ignores a file whose path past basedir contains any pattern, ignoring case, or whose
        /// extension is not a media or playlist type; images and PDFs count as media here.
        /// </summary>
        public static bool ShouldIgnoreMediaFile(string basedir, List<string> ignorepatterns, string filepath)
        {
            filepath = filepath.ToLowerInvariant();
            var basedirlen = basedir.Length;

            // Suppress files with hidden file patterns
            foreach (var pattern in ignorepatterns)
            {
                if (filepath.IndexOf(pattern, basedirlen, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            if (!IsMediaFile(filepath) && !IsPlaylistFile(filepath))
                return true;

            return false;
        }
	}
}
