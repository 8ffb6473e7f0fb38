/*
 * Classifies and inspects media files for a storage layer. It maps file names to media types by
 * extension, checks image content signatures, reads track lists out of M3U, PLS and XSPF
 * playlists, builds tag sets from the audio extraction services, stamps typed file keys, and
 * decides which scanned paths to skip. Everything is static, and the only mutable state is the
 * lazily cached application-data and home directories used by the ignore checks. The ignore checks
 * expect patterns that have already been passed through NormalizeIgnorePatterns. Matching is an
 * ordinal substring search over a lowercased, forward-slash path, starting just after the base
 * directory.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Linq;

using Base;
using Base.IO;
using Zalsabex.Media;
using Zalsabex.Audio;
using Zalsabex.Logging;
using Meltelio;
using ZalsabexBits = Zalsabex.BitsManagement.Bits;

namespace Zalsabex.Storage {

	public static class StorageUtils {

		/// <summary>
		/// Shared logger for this class; IgnoreLog below derives from it, so ignore-decision
		/// messages appear under the same logger with an extra prefix.
		/// </summary>
		public static Logger Logger = new Logger("storage", null, ZalsabexBits.Gate("zalsabex.broker.storage.trace"), null, new string[] { "storagetrace", "storagedebug" });

		/// <summary>
		/// Cached lowercased application-data directory with a trailing '/', filled by _get_appdir;
		/// it stays null until a lookup succeeds.
		/// </summary>
		private static string _appdir = null;
		/// <summary>
		/// Stays true until _get_appdir succeeds once, so a failed or too-early lookup is retried
		/// on the next call instead of caching null.
		/// </summary>
		private static bool _appdir_needsinit = true;
		/// <summary>
		/// Cached lowercased user profile directory, filled lazily by _get_homedir.
		/// </summary>
		private static string _homedir = null;
		private static bool _homedir_needsinit = true;
		/// <summary>
		/// Used by the ignore-path logic so its debug output carries the "shouldignore" prefix.
		/// </summary>
		private static Logger IgnoreLog = Logger.WithPrefix("shouldignore");

		/// <summary>
		/// Type bytes that the Make*Key helpers stamp onto keys and the Is*Key helpers compare
		/// against; each category has its own byte, so a key belongs to at most one category.
		/// </summary>
		private const byte NormalFileKeyType = 67;
		private const byte EmbeddedImageFileKeyType = 68;
		private const byte TempFileKeyType = 69;
		private const byte PlaylistFileKeyType = 87;
		private const byte TagFileKeyType = 178;

		/// <summary>
		/// Case-insensitive lookup from an extension, including its leading dot, to a media type,
		/// used by GetFileTypeForExtension. Several extensions share a type: .m4a and .alac both
		/// map to Audio_MP4, and all four playlist extensions map to Playlist_FileKeyList.
		/// </summary>
		internal static readonly Dictionary<string, MediaFileType> MediaFileExtensions = new Dictionary<string, MediaFileType>(StringComparer.OrdinalIgnoreCase) {
			{ ".mp3", MediaFileType.Audio_MP3 },
			{ ".dsf", MediaFileType.Audio_Dsf },
			{ ".dff", MediaFileType.Audio_Dff },
			{ ".m4a", MediaFileType.Audio_MP4 },
			{ ".alac", MediaFileType.Audio_MP4 },
			{ ".flac", MediaFileType.Audio_Flac },
			{ ".wav", MediaFileType.Audio_Wav },
			{ ".w64", MediaFileType.Audio_Wav },
			{ ".ogg", MediaFileType.Audio_Ogg },
			{ ".aiff", MediaFileType.Audio_Aiff },
			{ ".aif", MediaFileType.Audio_Aiff },
			{ ".wma", MediaFileType.Audio_Wma },
			{ ".jpg", MediaFileType.Image_Jpeg },
			{ ".jpeg", MediaFileType.Image_Jpeg },
			{ ".png", MediaFileType.Image_Png },
			{ ".tif", MediaFileType.Image_Tiff },
			{ ".tiff", MediaFileType.Image_Tiff },
			{ ".bmp", MediaFileType.Image_Bmp },
			{ ".gif", MediaFileType.Image_Gif },
			{ ".xspf", MediaFileType.Playlist_FileKeyList },
			{ ".m3u", MediaFileType.Playlist_FileKeyList },
			{ ".m3u8", MediaFileType.Playlist_FileKeyList },
			{ ".pls", MediaFileType.Playlist_FileKeyList },
			{ ".pdf", MediaFileType.Document_Pdf }
		};

		/// <summary>
		/// Rejects anything without an image extension, then sniffs leading bytes: a JPEG starts
		/// with FF D8, and a PNG starts with its fixed 8-byte signature. The stream is rewound to 0
		/// before each read, so its position is left just past the bytes read, and it is not
		/// disposed here. Any read or seek exception yields false.
		/// </summary>
		public static bool IsValidImage(string path, System.IO.Stream stream) {
			if (!IsImageFile(path)) {
				return false;
			}
			try {
				if (stream.Length >= 6) {
					/* is valid jpeg extension, check for jpeg signature bytes */
					byte[] sig = new byte[4];
					stream.Seek(0, SeekOrigin.Begin);
					stream.ReadExactly(sig, 0, 4);
					if ((sig[0] == 0xff) && (sig[1] == 0xd8)) {
						return true;
					}
				}
				if (stream.Length >= 8) {
					/* check for png signature bytes */
					byte[] sig = new byte[8];
					stream.Seek(0, SeekOrigin.Begin);
					stream.ReadExactly(sig, 0, 8);
					if ((sig[0] == 0x89) && (sig[1] == 0x50) && (sig[2] == 0x4E) && (sig[3] == 0x47) && (sig[4] == 0x0D) && (sig[5] == 0x0A) && (sig[6] == 0x1A) && (sig[7] == 0x0A)) {
						return true;
					}
				}
				return false;
			} catch {
				/* not valid if it's not the right length or we didn't find the signature where we expected it */
				return false;
			}
		}

		/// <summary>
		/// Same extension gate and signature checks as the stream overload, but it opens the file
		/// itself and disposes it. No seek is needed before the first read because a fresh
		/// FileStream starts at 0. The stream is rewound only before the PNG read.
		/// </summary>
		public static bool IsValidImage(string path) {
			if (!IsImageFile(path)) {
				return false;
			}
			try {
				using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
					if (stream.Length >= 6) {
						/* check for valid jpeg extension, check for jpeg signature bytes */
						byte[] sig = new byte[4];
						stream.ReadExactly(sig, 0, 4);
						if ((sig[0] == 0xff) && (sig[1] == 0xd8)) {
							return true;
						}
					}
					if (stream.Length >= 8) {
						/* check for png signature bytes */
						byte[] sig = new byte[8];
						stream.Seek(0, SeekOrigin.Begin);
						stream.ReadExactly(sig, 0, 8);
						if ((sig[0] == 0x89) && (sig[1] == 0x50) && (sig[2] == 0x4E) && (sig[3] == 0x47) && (sig[4] == 0x0D) && (sig[5] == 0x0A) && (sig[6] == 0x1A) && (sig[7] == 0x0A)) {
							return true;
						}
					}
				}
				return false;
			} catch {
				/* not valid if it's not the right length or we didn't find the signature where we expected it */
				return false;
			}
		}

		/// <summary>
		/// Compares the file name without its extension, ignoring case. "Cover.jpg" and
		/// "folder.png" match exactly, while any name containing "front" matches, such as
		/// "albumFront.tif".
		/// </summary>
		public static bool IsFrontCoverImage(string path) {
			string filename = LongPath.GetFileNameWithoutExtension(path);
			return
				String.Equals(filename, "cover", StringComparison.OrdinalIgnoreCase) ||
				String.Equals(filename, "folder", StringComparison.OrdinalIgnoreCase) ||
				filename.Contains("front", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Detects the format from the image bytes rather than the name, using Meltelio's detector
		/// over the first data.Length bytes. The dimension and type outputs are discarded. Formats
		/// outside the five supported image types throw ArgumentException.
		/// </summary>
		public static MediaFileType GetImageFileType(ByteBuffer data) {
			int x, y, t;
			var detected = Meltelio.Utils.DetectFormat(data.Data, data.Length, out x, out y, out t);
			switch (detected) {
			case Meltelio.ImageFormat.Jpeg: return MediaFileType.Image_Jpeg;
			case Meltelio.ImageFormat.Png:  return MediaFileType.Image_Png;
			case Meltelio.ImageFormat.Tiff: return MediaFileType.Image_Tiff;
			case Meltelio.ImageFormat.Bmp:  return MediaFileType.Image_Bmp;
			case Meltelio.ImageFormat.Gif:  return MediaFileType.Image_Gif;
			default: throw new ArgumentException("unknown image file format");
			}
		}

		/* Purely by-extension, will return Unknown for any file type not part of our media */
		public static MediaFileType GetFileType(string filepath) {
			// Delegates to the extension table, so a null or unlisted extension gives Unknown_File
			// rather than throwing.
			return GetFileTypeForExtension(LongPath.GetExtension(filepath));
		}

		/// <summary>
		/// Maps the media layer's ImageFormat enum onto the matching MediaFileType. Any other value
		/// throws.
		/// </summary>
		public static MediaFileType GetFileType(Zalsabex.Media.ImageFormat fmt) {
			switch (fmt) {
				case Zalsabex.Media.ImageFormat.Png:
					return MediaFileType.Image_Png;
				case Zalsabex.Media.ImageFormat.Jpeg:
					return MediaFileType.Image_Jpeg;
				case Zalsabex.Media.ImageFormat.Tiff:
					return MediaFileType.Image_Tiff;
				case Zalsabex.Media.ImageFormat.Bmp:
					return MediaFileType.Image_Bmp;
				case Zalsabex.Media.ImageFormat.Gif:
					return MediaFileType.Image_Gif;
				default:
					throw new Exception("unknown image format");
			}
		}

		/// <summary>
		/// Inverse of the image entries in MediaFileExtensions, picking one canonical extension per
		/// type (".jpg" rather than ".jpeg", ".tif" rather than ".tiff"). Non-image types throw
		/// ArgumentException.
		/// </summary>
		public static string GetExtensionForImageFileType(MediaFileType filetype) {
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
		/// Writes the detected container format and stream parameters into tags, using Replace so
		/// any existing values are overwritten. An unknown format throws before any tag is written.
		/// </summary>
		public static void CopyFormatToTags(AudioFileInfo fileparams, Tags tags) {
			switch(fileparams.Format) {
			case FileFormat.Mp3: tags.Replace("format", "mp3"); break;
			case FileFormat.Dsf: tags.Replace("format", "dsf"); break;
			case FileFormat.Dff: tags.Replace("format", "dff"); break;
			case FileFormat.Aac: tags.Replace("format", "aac"); break;
			case FileFormat.Alac: tags.Replace("format", "alac"); break;
			case FileFormat.Wav: tags.Replace("format", "wav"); break;
			case FileFormat.Flac: tags.Replace("format", "flac"); break;
			case FileFormat.Ogg: tags.Replace("format", "ogg"); break;
			case FileFormat.Aiff: tags.Replace("format", "aiff"); break;
			case FileFormat.Wma: tags.Replace("format", "wma"); break; 
			default: throw new Exception("Unknown file format: " + fileparams.Format);
			}

			tags.Replace("samplerate", fileparams.SampleRate.ToString());
			tags.Replace("bitspersample", fileparams.BitsPerSample.ToString());
			tags.Replace("channels", fileparams.Channels.ToString());
			// FrameCount is compared with null, so it is optional; when absent, no framecount tag
			// is written, and any earlier value in tags is left untouched.
			if (fileparams.FrameCount != null)
				tags.Replace("framecount", fileparams.FrameCount.ToString());
			// Fixed marker written with every format block, recording which format-detection
			// scheme produced these tags.
			tags.Replace("formatdetectversion", "1");
			// An Unknown layout writes nothing, so a previous channellayout tag survives.
			if (fileparams.ChannelLayout != StreamChannelLayout.Unknown)
				tags.Replace("channellayout", StreamChannelLayoutUtils.ToString(fileparams.ChannelLayout));
		}

		/// <summary>
		/// Runs format extraction first and tag extraction second. If either fails, it logs,
		/// returns false and leaves tags null. On success, the extracted Tags object itself is
		/// handed out through the MultiDictionary out parameter, after the source path and format
		/// details have been added.
		/// </summary>
		public static bool BuildTags(string path, out MultiDictionary<string, string> tags) {
			tags = null;

			Tags t;
			Zalsabex.Media.AudioFileInfo fileparams;
			var response = Zalsabex.Media.ServiceManager.AudioExtractionService.GetFileFormat(path, out fileparams);
			if (response != Zalsabex.Media.Status.Success) {
				Logger.WriteDebug("Failed to extract audio format from '" + path + "': " + response.ToString());
				return false;
			}

			response = Zalsabex.Media.ServiceManager.TagExtractionService.GetTags(path, out t);
			if (response != Zalsabex.Media.Status.Success) {
				Logger.WriteDebug("Failed to extract tags from '" + path + "': " + response.ToString());
				return false;
			}


			/* These tags only go in the backend */
			t.Replace("originalpath", path);

			/* Move a few audio format details in from our other records */
			CopyFormatToTags(fileparams, t);

			tags = t;
			return true;
		}

		/// <summary>
		/// Thin wrapper so callers in the storage layer get image signatures through this class.
		/// </summary>
		public static byte[] GetSignatureForImage(ByteBuffer data) {
			return FileSignature.Get(data);
		}


		private static bool IsExtension(string ext, string want) {
			return String.Equals(ext, want, StringComparison.OrdinalIgnoreCase);
		}


		/// <summary>
		/// Result of GetPlaylistInfo: the playlist's file name without extension, and the resolved
		/// track paths copied into a list in file order.
		/// </summary>
		public class PlaylistInfo {
			public string Name { get; private set; }
			public IList<string> Tracks { get; private set; }

			public PlaylistInfo(string name, IEnumerable<string> trackpaths) {
				this.Name = name;
				this.Tracks = trackpaths.ToList();
			}
		}

		/* try reading with utf8, but if we dump many invalid sequence (heuristic for now), give up and try
		   iso8859_1.  we recognize utf8 bom in the utf8 codepath, but not in the other codepath and convert
		   manually.
		*/
		public static PlaylistInfo GetPlaylistInfo(string path, Stream stream = null, bool skip_absolute_paths = false) {
			// The playlist name comes from the file name, and the extension selects the parser
			// below.
			string name = LongPath.GetFileNameWithoutExtension(path);
			string ext  = LongPath.GetExtension(path);
			string dir;
			// For SMB URIs the base directory is built as a URI, resolving the parent of the URI
			// path against the original URI. A malformed URI returns null before anything is
			// opened.
			if (path.StartsWith("smb://", StringComparison.OrdinalIgnoreCase)) {
				try {
					/* This allows combining the SMB URI with a relative path like ../foo
					   to give us smb://host/parent/foo
					*/
					var temp = new Uri(path);
					dir = new Uri(temp, LongPath.GetDirectoryName(temp.AbsolutePath)).ToString();
				}
				catch {
					return null;
				}
			}
			else {
				dir = LongPath.GetDirectoryName(path);
			}

			// Holds the largest track list seen from an encoding pass that produced replacement
			// characters; it is the fallback result if no pass is clean.
			var best = new List<string>();

			
			// UTF-8 is tried first. ISO-8859-1 maps every byte to a character, so the second pass
			// yields no U+FFFD from decoding.
			var encodings = new Encoding[] {Encoding.UTF8, Encoding.GetEncoding("ISO-8859-1")};

			// Only a stream opened here is disposed in finally; a caller-supplied stream is left
			// open.
			var disposestream = stream == null;
		
			try {

				foreach(var encoding in encodings) {
					// On the first pass without a caller stream the file is opened here. On later
					// passes stream is no longer null, so it is rewound instead of reopened.
					if (stream == null) {
						stream = LongPathFile.OpenRead(path);
					}
					else {
						stream.Seek(0, System.IO.SeekOrigin.Begin);
					}

					int badchars = 0;
					var found = new List<string>();

					Stopwatch sw = new Stopwatch();
					sw.Start();

					// BOM detection is on, and leaveOpen is true so disposing the reader does not
					// close the stream needed by the next encoding pass or by the caller.
					using (var reader = new System.IO.StreamReader(stream, encoding, true, 128, true)) {
						// M3U/M3U8: each non-empty line that does not start with '#' is a track
						// reference. Directives such as #EXTINF are skipped along with comments.
						if (IsExtension(ext, ".m3u") || IsExtension(ext, ".m3u8")) {
							string line;
							while((line = reader.ReadLine()) != null) {
								if(line.Length == 0) continue;
								if(line[0] == '#') continue; //comment

								if (System.OperatingSystem.IsMacOS()) {
									// Apple and iTunes regularly use NFD representation instead of NFC in m3u files,
									// which most things don't handle properly. Always convert.
									line = line.Normalize(NormalizationForm.FormD);
								}

								// The line is trimmed before resolving. Entries that resolve to
								// null, such as http streams or skipped absolute paths, are
								// dropped and not counted.
								var converted = _MakePlaylistTrackPathAbsolute(dir, line.Trim(), skip_absolute_paths);
								if(converted == null)
									continue;
								
								found.Add(converted);

								// U+FFFD is what the decoder substitutes for invalid bytes, so
								// each kept line containing it counts as evidence that this
								// encoding is wrong.
								if(line.Contains('\uFFFD'))
									badchars++;
							}
						}
						else if (IsExtension(ext, ".pls")) {
							string line;
							while((line = reader.ReadLine()) != null) {
								// PLS: only lines starting with "File" (case-sensitive) are read.
								// The path is everything after the first '=', so "File1=song.mp3"
								// gives "song.mp3". An '=' at position 0 or as the last character
								// is ignored.
								if(line.StartsWith("File", StringComparison.Ordinal)) {
									int idx = line.IndexOf('=');
									if(idx > 0 && idx + 1 != line.Length) {
										var p = line.Substring(idx + 1).Trim();

										if (System.OperatingSystem.IsMacOS()) {
											p = p.Normalize(NormalizationForm.FormD);
										}

										var converted = _MakePlaylistTrackPathAbsolute(dir, p, skip_absolute_paths);
										if(converted == null)
											continue;
										
										found.Add(converted);

										if(line.Contains('\uFFFD'))
											badchars++;
									}
								}
							}
						}
						else if (IsExtension(ext, ".xspf")) {
							string line;
							while((line = reader.ReadLine()) != null) {
								/* do it line by line instead of reading the whole file.  the '<location>' node is supposed to be a URI,
								 * and strictly speaking, this means it can't be broken up across lines.
								 */
								int idx = line.IndexOf("<location>", StringComparison.OrdinalIgnoreCase);
								// The offset 10 is the length of "<location>". For
								// "<location>a.mp3</location>", idx is 0, endidx is 15, and the
								// substring is "a.mp3". Both tags must be on the same line.
								int endidx = idx >= 0 ? line.IndexOf("</location>", idx + 10, StringComparison.OrdinalIgnoreCase) : -1;
								if(idx >= 0 && endidx > idx) {
									var p = line.Substring(idx + 10, endidx - idx - 10);

									if (System.OperatingSystem.IsMacOS()) {
										p = p.Normalize(NormalizationForm.FormD);
									}

									var converted = _MakePlaylistTrackPathAbsolute(dir, p, skip_absolute_paths);
									if(converted == null)
										continue;

									found.Add(converted);

									if(line.Contains('\uFFFD'))
										badchars++;
								}
							}
						}
						else {
							// Unsupported extension: returns null, and the finally block still
							// disposes a stream opened here.
							return null;
						}
					}
					// A pass with no bad lines wins immediately. Otherwise the pass's list
					// replaces best only if it has strictly more entries, so on a tie the earlier
					// encoding's list is kept.
					if(badchars == 0)
						return new PlaylistInfo(name, found);
					if(found.Count > best.Count)
						best = found;
				}

				// Reached only when every encoding produced bad lines; returns the largest list
				// found, which may be empty.
				return new PlaylistInfo(name, best);

			} catch(Exception ex) {
				// Any read or parse exception is logged with the full exception and turns into a
				// null result.
				Logger.WriteWarning("While reading playlist {0}: {1}", path, ex.ToString());
				return null;
			} finally {
				if(disposestream && stream != null)
					stream.Dispose();
			}
		}

		/* Make entries relative to the playlist file absolute.  With this, we can export a playlist and once
		 * it has been moved to the exported location, it will resolve to the original filepath.  On the other
		 * hand, relative paths will become poorer analysis fodder if they move, if we were to do so.
		 */
		private static string _MakePlaylistTrackPathAbsolute(string dir, string trackpath, bool skip_absolute_paths) {
			// Any entry beginning with "http" (case-insensitive) is dropped by returning null.
			if (trackpath.StartsWith("http", StringComparison.OrdinalIgnoreCase))
				return null;

			// SMB URIs are returned unchanged, not converted to local paths.
			if (trackpath.StartsWith("smb://", StringComparison.OrdinalIgnoreCase))
				return trackpath;

			string path;
			if (trackpath.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) {
				try {
					path = new Uri(trackpath).LocalPath;
				} catch {
					path = null;
				}
			}
			else {
				// Separators are normalized before the rooted test, so "music\a.mp3" in a playlist
				// read on a non-Windows host becomes "music/a.mp3".
				trackpath = ToNativeDirectorySeparators(trackpath);
				if (Path.IsPathRooted(trackpath)) {
					// With skip_absolute_paths set, only relative entries and URIs survive.
					if (skip_absolute_paths)
						return null;
						
					try {
						path = new Uri(trackpath).LocalPath;
					}
					catch {
						path = null;
					}
				}
				else {
					try {
						// Relative entries are joined to the playlist's directory and
						// canonicalized through Uri. For example, dir "/m/lists" and entry
						// "../a.mp3" give "/m/a.mp3".
						path = new Uri(Path.Combine(dir, trackpath)).LocalPath;
					}
					catch {
						path = null;
					}
				}
			}
			return path;
		}


		/// <summary>
		/// Each Is*Key helper compares only the key's type byte; the rest of the key is not
		/// inspected.
		/// </summary>
		public static bool IsNormalFileKey(Sooid key) {
			return key.Type == NormalFileKeyType;
		}

		/// <summary>
		/// Each Make*Key(Sooid) overload re-stamps an existing key with the category's type byte
		/// through WithType and casts the result back to Sooid. The string, byte[] and Guid
		/// overloads build a fresh key of that type from the given data.
		/// </summary>
		public static Sooid MakeNormalFileKey(Sooid key) {
			return (Sooid)key.WithType(NormalFileKeyType);	
		}

		public static Sooid MakeNormalFileKey(string data) {
			return new Sooid(NormalFileKeyType, data);
		}

		public static Sooid MakeNormalFileKey(byte[] data) {
			return new Sooid(NormalFileKeyType, data);
		}

		public static Sooid MakeNormalFileKey(Guid data) {
			return new Sooid(NormalFileKeyType, data);
		}


		public static bool IsEmbeddedImageKey(Sooid key) {
			return key.Type == EmbeddedImageFileKeyType;
		}

		public static Sooid MakeEmbeddedImageFileKey(Sooid key) {
			return (Sooid)key.WithType(EmbeddedImageFileKeyType);	
		}

		public static Sooid MakeEmbeddedImageFileKey(string data) {
			return new Sooid(EmbeddedImageFileKeyType, data);
		}

		public static Sooid MakeEmbeddedImageFileKey(byte[] data) {
			return new Sooid(EmbeddedImageFileKeyType, data);
		}

		public static Sooid MakeEmbeddedImageFileKey(Guid data) {
			return new Sooid(EmbeddedImageFileKeyType, data);
		}

		public static bool IsTempFileKey(Sooid key) {
			return key.Type == TempFileKeyType;
		}

		public static Sooid MakeTempFileKey(Sooid key) {
			return (Sooid)key.WithType(TempFileKeyType);	
		}

		public static Sooid MakeTempFileKey(string data) {
			return new Sooid(TempFileKeyType, data);
		}

		public static Sooid MakeTempFileKey(byte[] data) {
			return new Sooid(TempFileKeyType, data);
		}

		public static Sooid MakeTempFileKey(Guid data) {
			return new Sooid(TempFileKeyType, data);
		}

		public static bool IsPlaylistFileKey(Sooid key) {
			return key.Type == PlaylistFileKeyType;
		}

		public static Sooid MakePlaylistFileKey(Sooid key) {
			return (Sooid)key.WithType(PlaylistFileKeyType);
		}

		public static Sooid MakePlaylistFileKey(string data) {
			return new Sooid(PlaylistFileKeyType, data);
		}

		public static Sooid MakePlaylistFileKey(byte[] data) {
			return new Sooid(PlaylistFileKeyType, data);
		}

		public static Sooid MakePlaylistFileKey(Guid data) {
			return new Sooid(PlaylistFileKeyType, data);
		}

		public static bool IsTagFileKey(Sooid key) {
			return key.Type == TagFileKeyType;
		}

		public static Sooid MakeTagFileKey(Sooid key) {
			return (Sooid)key.WithType(TagFileKeyType);
		}

		public static Sooid MakeTagFileKey(string data) {
			return new Sooid(TagFileKeyType, data);
		}

		public static Sooid MakeTagFileKey(byte[] data) {
			return new Sooid(TagFileKeyType, data);
		}

		public static Sooid MakeTagFileKey(Guid data) {
			return new Sooid(TagFileKeyType, data);
		}


		/// <summary>
		/// Returns fullpath relative to backend_rootdir with forward slashes. When the root has no
		/// trailing separator, one extra character is skipped for the separator in fullpath: root
		/// "/music" and "/music/a/b.mp3" give "a/b.mp3", while root "C:\music\" and
		/// "C:\music\a\b.flac" give "a/b.flac". fullpath must be strictly longer than the root, or
		/// ArgumentException is thrown.
		/// </summary>
		public static string GetClumpingPath(string backend_rootdir, string fullpath) {
			if (backend_rootdir == null || fullpath == null || fullpath.Length <= backend_rootdir.Length)
				throw new ArgumentException();

			var trimpos = backend_rootdir.Length;
			if (backend_rootdir[trimpos - 1] != '\\' && backend_rootdir[trimpos - 1] != '/')
				trimpos++;

			return fullpath.Substring(trimpos).Replace('\\', '/');
		}

		public static int MaximumEmbeddedImageFileSize {
			// 16 MiB, which is 16,777,216 bytes.
			get { return 1024 * 1024 * 16; }
		}

		public static bool IsItunesXmlFile(string path) {
			// Lowercases the name, then accepts it if it starts with "itunes" and ends with
			// ".xml", or if it is exactly "library.xml". && binds tighter than ||, so the two
			// forms are alternatives.
			var name = LongPath.GetFileName(path.ToLowerInvariant());
			return name.StartsWith("itunes", StringComparison.Ordinal) && name.EndsWith(".xml", StringComparison.Ordinal) || name == "library.xml";
		}

		private static string _get_appdir() {
			// No lookup is attempted until the application name is set, so early callers get null
			// and a later call initializes the cache. The trailing '/' lets a Contains check match
			// only paths inside the directory.
			if (_appdir_needsinit && Zalsabex.AppEnvironment.AppName != null) {
				try {
					_appdir = Zalsabex.AppEnvironment.GetLocalApplicationDataDirectory().ToLowerInvariant() + "/";
					_appdir_needsinit = false;
				}
				catch(Exception ex) {
					IgnoreLog.WriteDebug("Exception getting application data directory: {0}", ex.ToString());
					IgnoreLog.WriteDebug($"_appdir: {_appdir}, Zalsabex.AppEnvironment.GetLocalApplicationDataDirectory().ToLowerInvariant(): {AppEnvironment.GetLocalApplicationDataDirectory().ToLowerInvariant()}, Zalsabex.AppEnvironment.AppNameModifier: {AppEnvironment.AppNameModifier}");
				}
			}
			return _appdir;
		}

		private static string _get_homedir() {
			// Caches the lowercased user profile on first success; on failure it logs and returns
			// the previous value, which is null if no lookup has succeeded.
			if (_homedir_needsinit) {
				try {
					_homedir = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile).ToLowerInvariant();
					_homedir_needsinit = false;
				}
				catch(Exception ex) {
					IgnoreLog.WriteDebug("Exception getting home directory: {0}", ex.ToString());
				}
			}
			return _homedir;
		}

		/* appropriate for checking whether a dir should be ignored or not, and whether a file should be ignored if it
		 * happens to be an explicit scanner target.  checks specifically for patterns, which must be passed in,
		 * and some hardcoded things like macos and windows recycle bins / trash dirs and system directories
		 * like appdata.
		 */
		public static bool ShouldIgnorePath(string basedir, IEnumerable<string> ignorepatterns, string path) {
			// A path shorter than its base directory cannot be inside it and is ignored outright.
			// basedirlen is also the start offset for every substring search below, so text in the
			// base directory itself never triggers a match.
			var basedirlen = basedir.Length;

			if (basedirlen > path.Length) {
				Base.Log.WriteDebug("[storage/utils] shouldignorepath, got path with length < basedir length.  Path: {0}, basedir: {1}", path, basedir);
				return true;
			}

			var lcpath = path.ToLowerInvariant();
			basedir = basedir.ToLowerInvariant();

			// Backslashes become '/' so one set of ordinal patterns and markers works for Windows
			// and POSIX paths.
			lcpath = lcpath.Replace('\\', '/');

			/* here we check patterns */
			var match = FindIgnorePatternMatch(lcpath, ignorepatterns, basedirlen);
			if (match != null) {
				IgnoreLog.WriteDebug("ignoring path " + lcpath + " because of match with pattern " + match);
				return true;
			}

			/* Windows Recycle Bin is literally named $recycle.bin */
			int idx = Math.Max(lcpath.IndexOf("/$recycle.bin/", basedirlen, StringComparison.Ordinal), lcpath.IndexOf("/recycler/", basedirlen, StringComparison.Ordinal));
			if (idx >= 0 && LongPathDirectory.Exists(string.Concat(path.AsSpan(0, idx + 1), "System Volume Information".AsSpan()))) {
				IgnoreLog.WriteDebug("ignoring path " + lcpath + " because it looks like it is inside a windows recycle bin");
				return true;
			}

			// Hidden volume folders are treated as system data only when all three marker
			// directories exist alongside the match.
			idx = Math.Max(Math.Max(lcpath.IndexOf(".trashes/", basedirlen, StringComparison.Ordinal), lcpath.IndexOf(".fseventsd/", basedirlen, StringComparison.Ordinal)), lcpath.IndexOf(".spotlight-v100/", basedirlen, StringComparison.Ordinal));
			if (idx >= 0 && LongPathDirectory.Exists(string.Concat(path.AsSpan(0, idx + 1), ".Trashes".AsSpan())) && LongPathDirectory.Exists(string.Concat(path.AsSpan(0, idx + 1), ".fseventsd".AsSpan())) && LongPathDirectory.Exists(string.Concat(path.AsSpan(0, idx + 1), ".Spotlight-V100".AsSpan()))) {
				IgnoreLog.WriteDebug("ignoring path " + lcpath + " because it looks like it is inside a macos recycle bin");
				return true;
			}
			
			string appdata_dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToLowerInvariant();
			// Trims the trailing "roaming" so the comparison uses the parent application-data
			// directory, not only the roaming one.
			if (appdata_dir.EndsWith("roaming", StringComparison.Ordinal))
				appdata_dir = appdata_dir.Substring(0, appdata_dir.Length - 7);
			if(lcpath.Contains(appdata_dir)) {
				IgnoreLog.WriteDebug("ignoring path " + lcpath + " because it looks like it is inside a windows appdata directory");
				return true;
			}
			
			var appdir = _get_appdir();
			// Skips paths inside the application's own data directory; when that directory is not
			// yet known, the check is bypassed.
			if(!string.IsNullOrWhiteSpace(appdir) && lcpath.Contains(appdir)) {
				IgnoreLog.WriteDebug("ignoring path " + lcpath + " because it looks like it is a Zalsabex database directory.  Zalsabex database dir: " + appdir);
				return true;
			}


			// These patterns look for NAS recycle or snapshot folders directly under a "//host" or
			// "//host/share" prefix, which is how a UNC path appears after backslashes are
			// replaced.
			if (Regex.IsMatch(lcpath, @"//([^/]+)/@recycle") || Regex.IsMatch(lcpath, @"//([^/]+)/([^/]+)/@recycle")) {
				IgnoreLog.WriteDebug("ignoring path " + lcpath + " because it looks like it is inside a qnap recycle bin");
				return true;
			}
			if (Regex.IsMatch(lcpath, @"//([^/]+)/@recently-snapshot")) {
				IgnoreLog.WriteDebug("ignoring path " + lcpath + " because it looks like it is inside a qnap recently-snapshot bin");
				return true;
			}
			if (Regex.IsMatch(lcpath, @"//([^/]+)/#recycle") || Regex.IsMatch(lcpath, @"//([^/]+)/([^/]+)/#recycle")) {
				IgnoreLog.WriteDebug("ignoring path " + lcpath + " because it looks like it is inside a synology recycle bin");
				return true;
			}

			return false;
		}

		// Checks if the path should be totally ignored due to containing marker files or matching ignorepatterns
		public static bool ShouldIgnoreMediaDirectory(string basedir, IEnumerable<string> ignorepatterns, IEnumerable<string> ignorecontains, string path) {
			// A marker file directly inside the directory suppresses it before any pattern work is
			// done.
			if (ContainsIgnoreMarkerFile(path, ignorecontains, LongPathFile.Exists)) {
				return true;
			}
			return ShouldIgnorePath(basedir, ignorepatterns, path);
		}

		/// <summary>
		/// A null extension, such as from a path with no extension, or one missing from the table
		/// gives Unknown_File.
		/// </summary>
		internal static MediaFileType GetFileTypeForExtension(string ext) {
			if (ext == null)
				return MediaFileType.Unknown_File;
			MediaFileType type;
			if (!MediaFileExtensions.TryGetValue(ext, out type))
				return MediaFileType.Unknown_File;
			return type;
		}

		/// <summary>
		/// Audio_MP4 covers both the .m4a and .alac extensions in the table.
		/// </summary>
		public static bool IsAudioType(MediaFileType type) {
			switch (type) {
			case MediaFileType.Audio_Flac:
			case MediaFileType.Audio_MP3:
				return true;
			case MediaFileType.Audio_Dsf:
				return true;
			case MediaFileType.Audio_Dff:
				return true;
			case MediaFileType.Audio_Wav:
				return true;
			case MediaFileType.Audio_MP4:
				return true;
			case MediaFileType.Audio_Ogg:
				return true;
			case MediaFileType.Audio_Aiff:
				return true;
			case MediaFileType.Audio_Wma:
				return true;
			default:
				return false;
			}
		}

		public static bool IsImageType(MediaFileType type) {
			switch (type) {
			case MediaFileType.Image_Jpeg:
			case MediaFileType.Image_Png:
			case MediaFileType.Image_Bmp:
			case MediaFileType.Image_Tiff:
			case MediaFileType.Image_Gif:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// excludeimages drops both images and PDFs, leaving audio and playlists.
		/// </summary>
		public static bool IsMediaFile(string path, bool excludeimages = false) {
			return IsAudioFile(path) || IsPlaylistFile(path) || (!excludeimages && IsImageFile(path)) || (!excludeimages && IsPdfFile(path));
		}

		/// <summary>
		/// Checks the path's suffix in place without extracting the extension; each length is
		/// guarded so short paths skip comparisons. For "a.flac", length 6 gives index 1, and
		/// ".flac" matches.
		/// </summary>
		public static bool IsAudioFile(string path) {
			int index;
			if ((index = path.Length - 5) >= 0) {
				if (String.Compare(path, index, ".flac", 0, 5, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
				if (String.Compare(path, index, ".aiff", 0, 5, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
				if (String.Compare(path, index, ".alac", 0, 5, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
			}
			if ((index = path.Length - 4) >= 0) {
				if (String.Compare(path, index, ".w64", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
				if (String.Compare(path, index, ".wav", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
				if (String.Compare(path, index, ".mp3", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
				if (String.Compare(path, index, ".dsf", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
				if (String.Compare(path, index, ".dff", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
				if (String.Compare(path, index, ".m4a", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
				if (String.Compare(path, index, ".ogg", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
				if (String.Compare(path, index, ".aif", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Same suffix technique as IsAudioFile for image extensions; this is the extension gate
		/// used by IsValidImage.
		/// </summary>
		public static bool IsImageFile(string path) {
			int index;
			if ((index = path.Length - 5) >= 0) {
				if (String.Compare(path, index, ".jpeg", 0, 5, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
				if (String.Compare(path, index, ".tiff", 0, 5, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
			}
			if ((index = path.Length - 4) >= 0) {
				if (String.Compare(path, index, ".jpg", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
				if (String.Compare(path, index, ".png", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
				if (String.Compare(path, index, ".tif", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
				if (String.Compare(path, index, ".bmp", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
				if (String.Compare(path, index, ".gif", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
			}
			return false;
		}

		public static bool IsPdfFile(string path) {
			int index;
			if((index = path.Length - 4) >= 0) {
				if(String.Compare(path, index, ".pdf", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Suffix check for the four playlist extensions that GetPlaylistInfo can parse.
		/// </summary>
		public static bool IsPlaylistFile(string path) {
			int index;
			if ((index = path.Length - 5) >= 0) {
				if (String.Compare(path, index, ".xspf", 0, 5, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
				if (String.Compare(path, index, ".m3u8", 0, 5, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
			}
			if ((index = path.Length - 4) >= 0) {
				if (String.Compare(path, index, ".m3u", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
				if (String.Compare(path, index, ".pls", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
			}
			return false;
		}

		public static string ToNativeDirectorySeparators(string path) {
			return ToNativeDirectorySeparators(path, OperatingSystem.IsWindows());
		}

		/// <summary>
		/// Takes the platform as a parameter so both conversions can be exercised on any host. On
		/// Windows '/' becomes '\', and elsewhere '\' becomes '/'.
		/// </summary>
		internal static string ToNativeDirectorySeparators(string path, bool isWindows) {
			if (path == null) {
				return null;
			}
			if (!isWindows) {
				return path.Replace('\\', '/');
			}
			return path.Replace('/', '\\');
		}

		// Returns false if no probing can be done (for example, there are no letters in name), in which case
		// result it contains the default we want to use
		internal static bool TryProbeCaseSensitivity(string dir, string name, Func<string, bool> exists, out bool result) {
			// If dir/name exists, also finding the case-flipped name means lookups ignore case, so
			// result is false; not finding it gives true. For "Music", "dir/music" is probed.
			// Names with no cased letters, such as "123", cannot be probed, so false is returned
			// with result false.
			result = false; // Default guess, if probing can't be done
			if (string.IsNullOrEmpty(dir) || string.IsNullOrEmpty(name)) {
				return false;
			}

			// Give preference to checking for upper case characters, case sensitivity is more likely to matter there
			if (name.Any(o => char.IsUpper(o))) {
				result = !exists(Path.Combine(dir, name.ToLowerInvariant()));
				return true;
			} else if (name.Any(o => char.IsLower(o))) {
				result = !exists(Path.Combine(dir, name.ToUpperInvariant()));
				return true;
			}
			return false;
		}

		public static string[] NormalizeIgnorePatterns(IEnumerable<string> patterns) {
			// Produces the lowercased, forward-slash form that FindIgnorePatternMatch compares
			// ordinally against normalized paths. Raw patterns with capitals or backslashes would
			// never match.
			return patterns.Select(x => x.Replace('\\', '/').ToLowerInvariant()).ToArray();
		}

		internal static bool ContainsIgnoreMarkerFile(string dirpath, IEnumerable<string> ignorecontains, Func<string, bool> fileexists) {
			foreach (var marker in ignorecontains) {
				// Stops at the first marker that exists; an empty marker list means the directory
				// is never suppressed this way.
				if (fileexists(dirpath + Path.DirectorySeparatorChar + marker))
					return true;
			}
			return false;
		}

		public static bool ShouldIgnoreMediaFile(string basedir, IEnumerable<string> normignorepatterns, string filepath) {
			var basedirlen = basedir.Length;

			// A file path shorter than the base directory is ignored outright, as in
			// ShouldIgnorePath.
			if (basedirlen > filepath.Length) {
				return true;
			}

			var lcpath = filepath.ToLowerInvariant();
			lcpath = lcpath.Replace('\\', '/');

			/* here we check patterns */
			if (FindIgnorePatternMatch(lcpath, normignorepatterns, basedirlen) != null) {
				return true;
			}

			/* kill non-media files */

			return !IsMediaFile(lcpath);
		}

		/// <summary>
		/// Returns the first pattern, in enumeration order, found anywhere at or after startidx.
		/// For basedir "/music" (startidx 6) and pattern "/tmp/", "/music/tmp/x.mp3" matches at 6.
		/// The early return keeps IndexOf from throwing when startidx exceeds the path length.
		/// </summary>
		internal static string FindIgnorePatternMatch(string normpath, IEnumerable<string> patterns, int startidx) {
			if (startidx > normpath.Length) {
				return null;
			}
			foreach (var pattern in patterns) {
				if (normpath.IndexOf(pattern, startidx, StringComparison.Ordinal) >= 0) {
					return pattern;
				}
			}
			return null;
		}

	}

}
