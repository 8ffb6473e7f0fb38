/*
 * Typed accessors over a multi-valued tag dictionary, keyed by lower-case names. Setters write
 * through Replace or Remove. The disc and track number getters try plain integer keys through
 * GetInt first. If none is found, they fall back to a combined "num/count" string split by
 * ParseNumCount. The cover and signature getters turn stored hex text into bytes with HexToBytes.
 * A malformed number in GetInt or ParseNumCount logs a warning naming _origpath, and the accessor
 * returns null instead of throwing.
 */
using System;
using System.Security.Cryptography;
using System.Text;

using Base;
using Zalsabex;

namespace Zalsabex.Media
{
	/// <summary>
	/// Native metadata model -- a dictionary containing arrays of strings.
	/// </summary>
	public class Tags : MultiDictionary<string, string>
	{
		/// <summary>
		/// Separator that ParseNumCount uses to split values such as "3/12".
		/// </summary>
		static readonly char[] _slash = new char[] { '/' };
		/// <summary>
		/// Used only in warning messages; it stays null when either of the other constructors is
		/// used.
		/// </summary>
		private string _origpath;

		// constructor that doesn't take an _origpath
		public Tags()
		{
		}

		public Tags(string origpath)
		{
			_origpath = origpath;
		}

		public Tags(MultiDictionary<string, string> tags) : base(tags)
		{
		}

		#region Native tag accessors
		public string Title
		{
			get { return TryGetValue("title"); }
			set { Replace("title", value); }
		}

		public string AlbumArtist
		{
			get { return TryGetValue("albumartist"); }
			set { Replace("albumartist", value); }
		}

		public string Artist
		{
			get { return TryGetValue("artist"); }
			set { Replace("artist", value); }
		}

		public string Album
		{
			get { return TryGetValue("album"); }
			set { Replace("album", value); }
		}

		public string Genre
		{
			get { return TryGetValue("genre"); }
			set { Replace("genre", value); }
		}

		public string Encoder
		{
			get { return TryGetValue("encoder"); }
			set { Replace("encoder", value); }
		}

		public string Label
		{
			get { return TryGetValue("label"); }
			set { Replace("label", value); }
		}

		public int? Length
		{
			get { return GetInt("length"); }
			set
			{
				// A null value deletes the key instead of storing an empty string.
				if (value == null)
					Remove("length");
				else
					Replace("length", value.ToString()!);
			}
		}

		public int? MediaNumber
		{
			get {
				int? medianumber;

				if ((medianumber = GetInt("medianumber")) != null)
					return medianumber;

				if ((medianumber = GetInt("MEDIANUMBER")) != null)
					return medianumber;

				// Each ??= reads a key only while no earlier one has been found. If DISCNUMBER is
				// present but malformed, TPOS and media are never tried and the result is null.
				string? _combo = null;
				_combo ??= TryGetValue("DISCNUMBER");
				_combo ??= TryGetValue("TPOS");
				_combo ??= TryGetValue("media");

				int? num = null;
				int? count = null;
				ParseNumCount(_combo, ref num, ref count);
				return num;
			}

			set {
				if (value == null)
					Remove("medianumber");
				else
					Replace("medianumber", value.ToString()!);
			}
		}

		public int? MediaCount
		{
			get {
				int? mediacount;

				if ((mediacount = GetInt("mediacount")) != null)
					return mediacount;

				if ((mediacount = GetInt("MEDIACOUNT")) != null)
					return mediacount;

				if ((mediacount = GetInt("DISCTOTAL")) != null)
					return mediacount;

				// DISCNUMBER is left out here, so a disc count comes only from DISCTOTAL or from
				// the count half of TPOS or media.
				string? _combo = null;
				_combo ??= TryGetValue("TPOS");
				_combo ??= TryGetValue("media");

				int? num = null;
				int? count = null;
				ParseNumCount(_combo, ref num, ref count);
				return count;
			}

			set {
				if (value == null)
					Remove("mediacount");
				else
					Replace("mediacount", value.ToString()!);
			}
		}

		public int? TrackNumber
		{
			get {
				int? tracknumber;

				if ((tracknumber = GetInt("tracknumber")) != null)
					return tracknumber;

				// A plain integer under TRACKNUMBER is handled here too: "7" parses as num 7 with
				// no count.
				string? _combo = null;
				_combo ??= TryGetValue("TRACKNUMBER");
				_combo ??= TryGetValue("TRCK");
				_combo ??= TryGetValue("track");

				int? num = null;
				int? count = null;
				ParseNumCount(_combo, ref num, ref count);
				return num;
			}

			set {
				if (value == null)
					Remove("tracknumber");
				else
					Replace("tracknumber", value.ToString()!);
			}
		}

		public int? TrackCount
		{
			get
			{
				int? trackcount;

				if ((trackcount = GetInt("trackcount")) != null)
					return trackcount;

				if ((trackcount = GetInt("TRACKCOUNT")) != null)
					return trackcount;

				if ((trackcount = GetInt("TRACKTOTAL")) != null)
					return trackcount;

				// TRACKNUMBER is skipped, so a count comes only from the explicit total keys or
				// from TRCK or track, for example "5/14" gives 14.
				string? _combo = null;
				_combo ??= TryGetValue("TRCK");
				_combo ??= TryGetValue("track");

				int? num = null;
				int? count = null;
				ParseNumCount(_combo, ref num, ref count);
				return count;
			}

			set {
				if (value == null)
					Remove("trackcount");
				else
					Replace("trackcount", value.ToString()!);
			}
		}

		public string ZalsabexId
		{
			get { return TryGetValue("roonid"); }
			set { Replace("roonid", value); }
		}

		public string UserTags
		{
			get { return TryGetValue("usertags"); }
			set { Replace("usertags", value); }
		}

		public ImageFormat? CoverFormat
		{
			get {
				if (ContainsKey("cover"))
				{
					// Only these two exact bracketed strings are recognised; any other cover value
					// gives null.
					switch (First("cover")) {
						case "[image/png]":
							return ImageFormat.Png;
						case "[image/jpeg]":
							return ImageFormat.Jpeg;
						default:
							return null;
					}
				}

				return null;
			}
		}

		public long? CoverSize
		{
			get {
				// Convert.ToInt64 is not wrapped in a try, so a non-numeric value throws here
				// rather than logging a warning.
				if (ContainsKey("cover_size"))
					return Convert.ToInt64(First("cover_size"));

				return null;
			}
		}

		public byte[]? CoverSignature
		{
			get {
				if (ContainsKey("cover_signature"))
					return HexToBytes(First("cover_signature"));

				return null;
			}
		}

		public byte[]? FileSignature
		{
			get {
				if (ContainsKey("file_signature"))
					return HexToBytes(First("file_signature"));

				return null;
			}
		}

		public byte[]? AudioSignature
		{
			get {
				if (ContainsKey("audio_signature"))
					return HexToBytes(First("audio_signature"));

				return null;
			}
		}

		public long? SignatureRegionLength
		{
			get {
				if (ContainsKey("signature_region_bytes"))
					return Convert.ToInt64(First("signature_region_bytes"));

				return null;
			}
		}

		public byte[]? PcmMd5
		{
			get {
				if (ContainsKey("pcm_md5"))
					return HexToBytes(First("pcm_md5"));

				return null;
			}
		}

		public int? SignatureAlgorithmVersion
		{
			get {
				if (ContainsKey("signature_algorithm_version"))
					return Convert.ToInt32(First("signature_algorithm_version"));

				return null;
			}
		}
		#endregion

		// Convenience method that returns null if the specified key isn't present.
		private string? TryGetValue(string key)
		{
			string? s = null;
			TryGetValue(key, out s);
			return s;
		}

		// Given a string that contains either a number or a number followed by a slash followed by a count,
		// return the respective num and count values.  If the string doesn't parse, a warning will be logged.
		private void ParseNumCount(string? s, ref int? num, ref int? count)
		{
			if (s != null)
			{
				try
				{
					// num is assigned before count is parsed. For "3/x", num stays 3 even though
					// the warning fires and count stays null. "a/12" leaves both null. "3/12/1"
					// has three pieces, so num is 3 and count stays null.
					string[] pieces = s.Split(_slash);
					num = int.Parse(pieces[0]);

					if (pieces.Length == 2)
						count = int.Parse(pieces[1]);
				}
				catch
				{
					Log.WriteWarning("[tagtool] bad track/media number/count: " + s + " in file " + _origpath);
				}
			}
		}

		private int? GetInt(string key)
		{
			if (!ContainsKey(key))
				return null;

			// The raw value is kept for the warning message, because the parse below reads
			// First(key) again.
			string val = First(key);

			try
			{
				// Invariant culture makes "12" parse to 12 no matter what locale the process runs
				// in.
				return int.Parse(First(key), System.Globalization.CultureInfo.InvariantCulture);
			}
			catch
			{
				Log.WriteWarning("[tagtool] malformed '{0}' tag value \"{1}\" in file: {2}", key, val, _origpath);
				return null;
			}
		}

		private byte[] HexToBytes(string hex)
		{
			// Every two hex characters form one byte: "0aff" gives { 0x0A, 0xFF }. With an odd
			// length the last Substring runs past the end and throws.
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < hex.Length; i += 2)
				bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);

			return bytes;
		}
	}
}
