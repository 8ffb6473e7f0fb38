/*
 * Holds the value types the music broker passes between MusicDb records, metadata messages and API
 * objects, plus two bit-packing schemes. FileKeyData and SyncData turn into compact binary
 * records, and the field order must match between reader and writer. TinyFileFormat packs the
 * format, a sample rate code, the bit depth and the channel count into one int with Pack. Unpack
 * decodes it, and every accessor and ToDisplayString go through Unpack. TrackQuality.Parse folds a
 * track's format, rate, depth, channels, bitrate and source into one ulong. As long as each field
 * fits its width, comparing two results orders them by format group first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;

namespace Eldelin.Broker.Music
{
	/// <summary>
	/// Describes one stored file, either a track or an auxiliary file, under a storage backend and
	/// file key. It is built from MusicDb rows or decoded from a binary record; when decoded,
	/// StorageBackendId and FileKey come from the caller, not from the bytes.
	/// </summary>
	public class FileKeyData
	{
		/// <summary>
		/// True when the TinySooid type of ObjectId is a track id. IsAuxFile is the matching test
		/// for aux file ids, so an id of any other type makes both false.
		/// </summary>
		public bool IsTrack
		{
			get
			{
				return TinySooid.GetType(this.ObjectId)==TinySooid.Type.TrackId;
			}
		}
		public bool IsAuxFile
		{
			get
			{
				return TinySooid.GetType(this.ObjectId)==TinySooid.Type.AuxfileId;
			}
		}

		/// <summary>
		/// Null-aware comparison of every field: two nulls are equal, one null is not, and
		/// otherwise all six stored fields must match. Instance Equals is not overridden, so other
		/// comparisons of FileKeyData stay by reference.
		/// </summary>
		internal static bool Equals(FileKeyData a, FileKeyData b)
		{
			if((a!=null) != (b!=null))
			{
				return false;
			}
			if(a==null)
			{
				return true;
			}

			return a.StorageBackendId == b.StorageBackendId && a.FileKey == b.FileKey && a.ObjectId == b.ObjectId
				&& a.IsDeleted == b.IsDeleted && a.ModificationTime == b.ModificationTime && a.CreationTime == b.CreationTime;
		}

		public FileKeyData(MusicDb.LocalAuxFile auxfile)
		{
			StorageBackendId = auxfile.StorageBackendId;
			FileKey = auxfile.FileKey;
			ObjectId = TinySooid.Get(auxfile.AuxFileId);
			// Comparing with true gives false for any value other than true, so a missing flag
			// counts as not deleted.
			IsDeleted = auxfile.IsDeleted==true;
			ModificationTime = auxfile.ModificationTime;
			CreationTime = auxfile.CreationTime;
		}
		public FileKeyData(MusicDb.LocalTrack track)
		{
			StorageBackendId = track.StorageBackendId;
			FileKey = track.FileKey;
			ObjectId = TinySooid.Get(track.TrackId);
			IsDeleted = track.IsDeleted==true;
			ModificationTime = track.ModificationTime;
			// A track's creation time can be absent. GetValueOrDefault then stores 0, the same
			// value the binary reader leaves when a record has no creation time.
			CreationTime = track.CreationTime.GetValueOrDefault();
		}
		/// <summary>
		/// Binary layout read here: a version byte, ObjectId as a long, IsDeleted as a boolean,
		/// ModificationTime as a long, then an optional CreationTime long. Each read advances pos.
		/// </summary>
		public FileKeyData(ByteBuffer b, Guid storagebackendid, System.Sooid filekey)
		{
			int pos = 0;
			byte version = BinaryHelper.ReadByte(b.Data, ref pos);
			// Field initializers run before the constructor body, so Version is already 0 here.
			// Any other leading byte throws InvalidVersionException before a field is set.
			if(version != this.Version)
			{
				throw new InvalidVersionException();
			}

			this.StorageBackendId = storagebackendid;
			this.FileKey = filekey;
			ObjectId = BinaryHelper.ReadLong(b.Data, ref pos);
			IsDeleted = BinaryHelper.ReadBoolean(b.Data, ref pos);
			ModificationTime = BinaryHelper.ReadLong(b.Data, ref pos);
			// Records that end right after ModificationTime are accepted and leave CreationTime at
			// 0. ToByteBuffer always writes CreationTime, so records it produces take this branch.
			if(pos != b.Length)
			{
				CreationTime = BinaryHelper.ReadLong(b.Data, ref pos);
			}
		}
		public FileKeyData()
		{
		}
		public Guid StorageBackendId { get; set; }
		public System.Sooid FileKey { get; set; }
		public long ObjectId { get; set; }
		public bool IsDeleted { get; set; }
		public long ModificationTime { get; set; }
		public long CreationTime { get; set; }
		private byte Version = 0;
		public override string ToString()
		{
			return string.Format("FileKeyData[StorageBackendId={0} FileKey={1} ObjectId={2} IsDeleted={3} ModificationTime={4} CreationTime={5}]",
			                     StorageBackendId, FileKey, ObjectId, IsDeleted, ModificationTime, CreationTime);
		}
		/// <summary>
		/// Writes the fields in the order the binary constructor reads them and always includes
		/// CreationTime. StorageBackendId and FileKey are left out and must be supplied again when
		/// decoding.
		/// </summary>
		public ByteBuffer ToByteBuffer()
		{
			using(ByteBufferStream bs = new ByteBufferStream())
			{
				BinaryHelper.WriteByte(this.Version,bs);
				BinaryHelper.WriteLong(ObjectId, bs);
				BinaryHelper.WriteBoolean(IsDeleted, bs);
				BinaryHelper.WriteLong(ModificationTime, bs);
				BinaryHelper.WriteLong(CreationTime, bs);
				return bs.Buffer.Retain();
			}
		}
	}

	/// <summary>
	/// Value-type link from one performer id to another, tagged with how the link was made.
	/// Equality and hashing use all three fields, so it works as a set or dictionary key.
	/// </summary>
	public struct PerformerMapping: System.IEquatable<PerformerMapping>
	{
		public long SourcePerformerId;
		public long TargetPerformerId;
		public PerformerMappingType Type;

		public PerformerMapping(long source_id, long target_id, PerformerMappingType type)
		{
			SourcePerformerId = source_id;
			TargetPerformerId = target_id;
			Type = type;
		}

		public bool IsExplicit
		{
			get
			{
				return Type==PerformerMappingType.Explicit;
			}
		}
		public bool Equals(PerformerMapping other)
		{
			return other.SourcePerformerId==SourcePerformerId &&
				other.TargetPerformerId==TargetPerformerId &&
				other.Type==Type;
		}

		/// <summary>
		/// XOR ignores order, so a mapping and its reverse with the same type get the same hash
		/// code; Equals still tells them apart.
		/// </summary>
		public override int GetHashCode()
		{
			return SourcePerformerId.GetHashCode()^TargetPerformerId.GetHashCode()^Type.GetHashCode();
		}
		public override bool Equals(object other)
		{
			if(!(other is PerformerMapping))
			{
				return false;
			}

			return this.Equals((PerformerMapping)other);
		}
	}
	/// <summary>
	/// Work counterpart of PerformerMapping, with a plain flag in place of a mapping type. Equality
	/// covers both ids and the flag.
	/// </summary>
	public struct WorkMapping: System.IEquatable<WorkMapping>
	{
		public long SourceWorkId;
		public long TargetWorkId;
		public bool IsExplicit;

		public WorkMapping(long source_id, long target_id, bool is_explicit)
		{
			SourceWorkId = source_id;
			TargetWorkId = target_id;
			IsExplicit = is_explicit;
		}

		public bool Equals(WorkMapping other)
		{
			return other.SourceWorkId==SourceWorkId &&
				other.TargetWorkId==TargetWorkId &&
				other.IsExplicit==IsExplicit;
		}

		public override int GetHashCode()
		{
			return SourceWorkId.GetHashCode()^TargetWorkId.GetHashCode()^IsExplicit.GetHashCode();
		}
		public override bool Equals(object other)
		{
			if(!(other is WorkMapping))
			{
				return false;
			}

			return this.Equals((WorkMapping)other);
		}
	}
	/// <summary>
	/// Key that pairs a composer with a merge key string. Two keys are equal only when both parts
	/// match with ==, and the hash combines both parts.
	/// </summary>
	public struct WorkMergeKey: System.IEquatable<WorkMergeKey>
	{
		public LibraryPerformer Composer;
		public string MergeKey;

		public override string ToString()
		{
			return string.Format("WorkMergeKey[{0}, {1}]", Composer, MergeKey);
		}

		public WorkMergeKey(LibraryPerformer composer, string mergekey)
		{
			Composer = composer;
			MergeKey = mergekey;
		}
		public bool Equals(WorkMergeKey other)
		{
			return other.Composer==Composer && other.MergeKey==MergeKey;
		}

		public override int GetHashCode()
		{
			return Composer.GetHashCode()^MergeKey.GetHashCode();
		}
		public override bool Equals(object other)
		{
			if(!(other is WorkMergeKey))
			{
				return false;
			}

			return this.Equals((WorkMergeKey)other);
		}
	}
	/// <summary>
	/// Inputs for TrackQuality.Parse. Nullable audio properties count as 0 there, IsService decides
	/// local versus service source, and IsLibrary matters only for service tracks.
	/// </summary>
	public sealed class TrackQualityParameter
	{
		public Eldelin.Broker.Api.TrackLite Track { get; set; }
		public string FileFormat { get; set; }
		public int? SampleRate { get; set; }
		public int? BitsPerSample { get; set; }
		public int? Channels { get; set; }
		public int Bitrate { get; set; }
		public bool IsMQA { get; set; }
		public bool IsLibrary { get; set; }
		public bool IsService { get; set; }
	}
	public static class TrackQuality
	{
		/// <summary>
		/// Packs quality fields into one ulong: format group at bit 44, sample rate multiple at bit
		/// 36, bit depth at bit 28, channels at bit 20, the low 16 bits of the bitrate at bit 4,
		/// and the source group in the low 4 bits. With every field within its width, a larger
		/// result means a better format group first, then a higher rate, depth, channels, bitrate
		/// and source.
		/// </summary>
		public static ulong Parse(TrackQualityParameter parameter, bool ignoreContentSource = false, bool verbose = false)
		{
			var track = parameter.Track;
			var fileFormat = parameter.FileFormat;
			var sampleRate = parameter.SampleRate ?? 0;
			var bitsPerSample = parameter.BitsPerSample ?? 0;
			var channels = parameter.Channels ?? 0;
			// Non-positive bitrates count as 0.
			var bitrate = parameter.Bitrate <= 0 ? 0 : parameter.Bitrate;
			var is_library = parameter.IsLibrary;
			var is_service = parameter.IsService;
			var is_local = !is_service;
			var is_mqa = parameter.IsMQA;
			var is_dsd = bitsPerSample == 1;
			var is_lossless = false;
			var is_lossy = false;

			// Format names not listed here leave both flags false, which gives format group 0
			// below unless the track is MQA.
			switch (fileFormat)
			{
				case "Dsf":
					is_lossless = true;
					break;
				case "Dff":
					is_lossless = true;
					break;
				case "Flac":
					is_lossless = true;
					break;
				case "Wav":
					is_lossless = true;
					break;
				case "Aif":
				case "Aiff":
					is_lossless = true;
					break;
				case "Alac":
					is_lossless = true;
					break;
				case "Aac":
					is_lossy = true;
					break;
				case "Ogg":
					is_lossy = true;
					break;
				case "Mp3":
					is_lossy = true;
					break;
			}

			// Lossless tracks rank by rate and depth instead, so their bitrate field is zeroed.
			if (is_lossless)
			{
				bitrate = 0;
			}

			// A bit depth of 1 is treated as DSD and rescaled into PCM-like terms. A DSF file at
			// 2822400 Hz with 1 bit becomes 176400 Hz with 16 bits, so it counts as 2x-plus
			// lossless and encodes a rate multiple of 4.
			if (is_dsd)
			{
				bitsPerSample *= 16;
				sampleRate /= 16;
			}

			// 88200 Hz is the lowest rate counted as 2x-plus; lossless audio at 44100 or 48000
			// falls into the 1x group.
			var is_2xplus_lossless = is_lossless && sampleRate >= 88200;
			var is_1x_lossless = is_lossless && !is_2xplus_lossless;

			// The order of these checks matters. 2x-plus lossless outranks MQA, so an MQA track
			// gets group 3 only at lower rates or when lossy. Group 0 means an unrecognised format
			// that is not MQA.
			int format_group = 0;
			if (is_2xplus_lossless)
			{
				format_group = 4;
			}
			else if (is_mqa)
			{
				format_group = 3;
			}
			else if (is_1x_lossless)
			{
				format_group = 2;
			}
			else if (is_lossy)
			{
				format_group = 1;
			}

			// Calculate content source group.
			int source_group = 0;
			// is_local is the negation of is_service, so the two later branches cover every
			// service track. source_group therefore ends as 1, 2 or 3 here and becomes 0 only
			// through ignoreContentSource.
			if (is_local)
			{
				source_group = 3;
			}
			else if (is_service && is_library)
			{
				source_group = 2;
			}
			else if (is_service && !is_library)
			{
				source_group = 1;
			}
			
			// Zeroing the source makes tracks from different sources compare on audio properties
			// alone.
			if (ignoreContentSource)
			{
				source_group = 0;
			}
			
			// Calculate bits.
			ulong source = (ulong)source_group; // This  must left at least 4 bits.
			// Only the low 16 bits of the bitrate are kept, so it fits its field in bits 4 to 19.
			ulong bitrate2 = (ulong)(bitrate & 0xffff);
			// Mono and unknown channel counts are raised to 2, so they rank the same as stereo.
			ulong channels2 = (ulong)Math.Min(255, Math.Max(2, channels)); // 2 as min, 255 as max.
			ulong bitdepth = (ulong)bitsPerSample;
			// Stores the rate as a multiple of its base family. For example, 44100 gives 1, 176400
			// gives 4, 96000 gives 96000/48000 = 2 and 48000 gives 1. A rate of 0 gives 0, and
			// rates in neither family truncate, so 32000 gives 0.
			ulong samplerate2 = (ulong)(sampleRate % 44100 == 0 ? sampleRate / 44100 : sampleRate / 48000);
			ulong format = (ulong)format_group;

			// Worked example: local FLAC at 96000 Hz, 24 bits and 2 channels gives format 4, rate
			// 2, depth 0x18, channels 2, bitrate 0 and source 3, which packs to 0x402180200003.
			ulong quality32_low = (format << 44)
				| (samplerate2 << 36)
				| (bitdepth << 28)
				| (channels2 << 20)
				| (bitrate2 << 4) | source;

			// Verbose output prints the inputs, the derived flags and the packed fields in hex;
			// the letters a to f follow the field order from high to low bits.
			if (verbose)
			{
				Debug.WriteTrace($"{track?.DebugType} Quality ([trackid={track?.TrackId}] [title={track?.Title}]): {quality32_low} (hexa: {quality32_low:x})");
				Debug.WriteTrace($"format subgroup  is_service={is_service} is_local={is_local} is_library={is_library} is_mqa={is_mqa} is_dsd={is_dsd} is_lossless={is_lossless} is_lossy={is_lossy} is_2xplus_lossless={is_2xplus_lossless} is_1x_lossless={is_1x_lossless} fileformat={fileFormat} samplerate={sampleRate} bitspersample={bitsPerSample} channels={channels} bitrate={bitrate}");
				Debug.WriteTrace($"a={format:x} bb={samplerate2:x2} cc={bitdepth:x2} dd={channels2:x2} eeee={bitrate2:x4} f={source:x}");
			}

			return quality32_low;
		}

		#region "Format"

		/// <summary>
		/// A null format logs a warning and returns lowercase "unknown", unlike the "Unknown" that
		/// TinyFileFormat returns; otherwise the result is the enum member's name.
		/// </summary>
		public static string MusicDBFormatToString(MusicDb.FileFormat? format)
		{
			if (!format.HasValue)
			{
				Base.Log.WriteWarning("MusicDBFormatToString: format is null");
				return "unknown";
			}
			return format.ToString();
		}

		#endregion

	}
	/// <summary>
	/// Compares credits by performer, role and type, the same fields CreditData.Equals uses, for
	/// LINQ and collection lookups. Instance is one shared, stateless comparer.
	/// </summary>
	internal class CreditDataEqualityComparer: IEqualityComparer<CreditData>
	{
		static public readonly CreditDataEqualityComparer Instance= new CreditDataEqualityComparer();
		public bool Equals(CreditData x, CreditData y)
		{
			return x.PerformerId==y.PerformerId && x.Role == y.Role && x.Type==y.Type;
		}

		public int GetHashCode(CreditData obj)
		{
			return obj.PerformerId.GetHashCode()^obj.Role.GetHashCode()^obj.Type.GetHashCode();
		}
	}
	/// <summary>
	/// A catalog number held as plain fields, converted from the Metadata and MusicDb forms and to
	/// the Metadata and API forms.
	/// </summary>
	public struct CatalogNumberData
	{
		public string SystemName;
		public string Number;
		public bool IsPartial;

		public override string ToString()
		{
			return ToCatalogNumber().ToString();
		}

		public CatalogNumberData(Eldelin.Metadata.CatalogNumber num)
		{
			SystemName = num.SystemName;
			Number = num.Number;
			IsPartial = num.IsPartial;
		}
		public CatalogNumberData(MusicDb.CatalogNumber num)
		{
			SystemName = num.SystemName;
			Number = num.Number;
			// A missing partial flag counts as false.
			IsPartial = num.IsPartial.GetValueOrDefault();
		}
		public CatalogNumberData(string systemname, string number, bool is_partial)
		{
			SystemName = systemname;
			Number = number;
			IsPartial = is_partial;
		}
		public Eldelin.Metadata.CatalogNumber ToCatalogNumber()
		{
			return new Eldelin.Metadata.CatalogNumber(SystemName, Number, IsPartial, -1, -1);
		}
		public Eldelin.Broker.Api.CatalogNumber ToApi()
		{
			return new Eldelin.Broker.Api.CatalogNumber()
			{
				SystemName = this.SystemName,
				Number = this.Number,
				IsPartial = this.IsPartial
			};
		}
	}
	/// <summary>
	/// Streaming rights for a track. A date stays null when the source message lacks it, and
	/// present dates are converted to UTC.
	/// </summary>
	public class TrackRightsData
	{
		public bool AllowStreaming;
		public DateTime? StreamingStartDate;
		public DateTime? StreamingEndDate;

		public TrackRightsData()
		{
		}
		public TrackRightsData(Msg.Metadata.TidalTrackCopyright copyright)
		{
			this.AllowStreaming = copyright.AllowStreaming;
			if(copyright.StreamingStartDate != null)
			{
				this.StreamingStartDate = copyright.StreamingStartDate.ToUtcDateTime();
			}
			if(copyright.StreamingEndDate != null)
			{
				this.StreamingEndDate = copyright.StreamingEndDate.ToUtcDateTime();
			}
		}

		public override string ToString()
		{
			return string.Format("TidalCopyright[AllowStreaming={0}, StreamingStartDate={1}, StreamingEndDate={2}]", AllowStreaming, StreamingStartDate, StreamingEndDate);
		}
	}
	public struct CreditData
	{
		public long PerformerId;
		public string Role;
		public Api.CreditType Type;

		/// <summary>
		/// Uses the explicit type when one is given, and otherwise derives one from the role text
		/// through CreditRoleHelper. The result is mapped member by member to the API enum. A value
		/// without a case throws InvalidOperationException, so any new Msg.Metadata.CreditType
		/// member needs a case here.
		/// </summary>
		static private Eldelin.Broker.Api.CreditType DefaultCreditType(string role, Msg.Metadata.CreditType? type = null)
		{
			Msg.Metadata.CreditType t = type ?? CreditRoleHelper.ToMETAMSG(CreditRoleHelper.GetType(role));
			switch(t)
			{
			case Msg.Metadata.CreditType.Conductor:
				return Api.CreditType.Conductor;
			case Msg.Metadata.CreditType.Orchestra:
				return Api.CreditType.Orchestra;
			case Msg.Metadata.CreditType.Ensemble:
				return Api.CreditType.Ensemble;
			case Msg.Metadata.CreditType.Performer:
				return Api.CreditType.Performer;
			case Msg.Metadata.CreditType.Producer:
				return Api.CreditType.Producer;
			case Msg.Metadata.CreditType.Lyrics:
				return Api.CreditType.Lyrics;
			case Msg.Metadata.CreditType.Arrangement:
				return Api.CreditType.Arrangement;
			case Msg.Metadata.CreditType.Unknown:
				return Api.CreditType.Unknown;
			case Msg.Metadata.CreditType.Composer:
				return Api.CreditType.Composer;
			case Msg.Metadata.CreditType.MainPerformer:
				return Api.CreditType.MainPerformer;
			case Msg.Metadata.CreditType.Production:
				return Api.CreditType.Production;
			case Msg.Metadata.CreditType.Publisher:
				return Api.CreditType.Publisher;
			case Msg.Metadata.CreditType.Lyricist:
				return Api.CreditType.Lyricist;
			case Msg.Metadata.CreditType.Contributor:
				return Api.CreditType.Contributor;
			case Msg.Metadata.CreditType.Supervisor:
				return Api.CreditType.Supervisor;
			case Msg.Metadata.CreditType.Speaker:
				return Api.CreditType.Speaker;
			case Msg.Metadata.CreditType.Writer:
				return Api.CreditType.Writer;
			case Msg.Metadata.CreditType.Engineer:
				return Api.CreditType.Engineer;
			case Msg.Metadata.CreditType.Other:
				return Api.CreditType.Other;
			}
			throw new System.InvalidOperationException();
		}

		/// <summary>
		/// The performer id is converted with TinySooid.Get, the same conversion FileKeyData
		/// applies to track and aux file ids.
		/// </summary>
		public CreditData(Msg.Metadata.Credit credit)
		{
			this.Role = credit.Role;
			this.PerformerId = TinySooid.Get(credit.PerformerId);
			this.Type = DefaultCreditType(this.Role, credit.Type);
		}
		public override bool Equals(object o)
		{
			if(!(o is CreditData))
			{
				return false;
			}
			CreditData other = (CreditData)o;
			return other.PerformerId == this.PerformerId && other.Role == this.Role && other.Type==this.Type;
		}
		/// <summary>
		/// Uses the same three fields as Equals and CreditDataEqualityComparer, so equal credits
		/// hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return PerformerId.GetHashCode() ^ Role.GetHashCode() ^ Type.GetHashCode();
		}
	}
	/// <summary>
	/// Reads and writes the int layout that Pack builds: the file type code in the top byte, then
	/// the sample rate code, then the bits per sample, and the channel count in the low byte.
	/// </summary>
	public static class TinyFileFormat
	{
		/// <summary>
		/// Builds labels such as "FLAC 44.1kHz" or "ALAC 96kHz 24bit". The label holds the
		/// upper-case format name and the rate label, then the bit depth only for formats outside
		/// the isLossless set that are not 1-bit, then a channel label. Stereo adds nothing, and
		/// Trim drops the trailing space this leaves.
		/// </summary>
		public static string ToDisplayString(int format, Zalsabex.Audio.StreamChannelLayout layout = Zalsabex.Audio.StreamChannelLayout.Unknown)
		{
			MusicDb.FileFormat? fileFormat;
			int? sampleRate; 
			int? bitsPerSample;
			int? channels;

			Unpack(format, out fileFormat, out sampleRate, out bitsPerSample, out channels);
			if (fileFormat == null)
			{
				// Unknown value.
				return "Unknown";
			}

			// Wav and Parquet are not in this list, so they come back as the bare enum name from
			// the else branch.
			if (fileFormat == MusicDb.FileFormat.Aac
				|| fileFormat == MusicDb.FileFormat.Aif
				|| fileFormat == MusicDb.FileFormat.Alac
				|| fileFormat == MusicDb.FileFormat.Dff
				|| fileFormat == MusicDb.FileFormat.Dsf
				|| fileFormat == MusicDb.FileFormat.Flac
				|| fileFormat == MusicDb.FileFormat.Mp3
				|| fileFormat == MusicDb.FileFormat.Ogg
				|| fileFormat == MusicDb.FileFormat.Qobuz
				|| fileFormat == MusicDb.FileFormat.Tidal)
			{
				var sampleRateText = SampleRateToString(sampleRate);
				var isLossless = fileFormat == MusicDb.FileFormat.Flac
					|| fileFormat == MusicDb.FileFormat.Aif
					|| fileFormat == MusicDb.FileFormat.Ogg
					|| fileFormat == MusicDb.FileFormat.Dff;
				string channelText;
				// Mono shows as MONO. Other counts above or below two use the layout's display
				// text when a layout is given, and otherwise a count such as 6ch.
				if (channels == 1)
				{
					channelText = "MONO";
				}
				else if (channels == 2)
				{
					channelText = "";
				}
				else if (layout != Zalsabex.Audio.StreamChannelLayout.Unknown)
				{
					channelText = Zalsabex.Audio.StreamChannelLayoutUtils.ToDisplayString(layout);
				}
				else
				{
					channelText = $"{channels}ch";
				}

				// 1-bit audio omits the bit depth; its rate label, such as DSD64, already carries
				// the DSD rate.
				if (bitsPerSample==1)
				{
					return $"{fileFormat.Value.ToString().ToUpperInvariant()} {sampleRateText} {channelText}".Trim();
				}
				else if (isLossless)
				{
					return $"{fileFormat.Value.ToString().ToUpperInvariant()} {sampleRateText} {channelText}".Trim();
				}
				else
				{
					return $"{fileFormat.Value.ToString().ToUpperInvariant()} {sampleRateText} {bitsPerSample}bit {channelText}".Trim();	
				}

			}
			else
			{
				return fileFormat.ToString();
			}
		}

		/// <summary>
		/// Returns only the enum name, or "Unknown" when the type byte is 0 or an unmapped code.
		/// </summary>
		public static string ToFileFormatString(int format)
		{
			MusicDb.FileFormat? fileFormat;
			int? sampleRate;
			int? bitsPerSample;
			int? channels;

			Unpack(format, out fileFormat, out sampleRate, out bitsPerSample, out channels);
			if (fileFormat == null)
			{
				// Unknown value.
				return "Unknown";
			}

			return fileFormat.Value.ToString();
		}
		
		public static int? ToSampleRate(int format)
		{
			MusicDb.FileFormat? fileFormat;
			int? sampleRate;
			int? bitsPerSample;
			int? channels;

			Unpack(format, out fileFormat, out sampleRate, out bitsPerSample, out channels);
			return sampleRate;
		}

		public static int? ToBitDepth(int format)
		{
			MusicDb.FileFormat? fileFormat;
			int? sampleRate;
			int? bitsPerSample;
			int? channels;

			Unpack(format, out fileFormat, out sampleRate, out bitsPerSample, out channels);
			return bitsPerSample;
		}
		
		public static int? ToChannel(int format)
		{
			MusicDb.FileFormat? fileFormat;
			int? sampleRate;
			int? bitsPerSample;
			int? channels;

			Unpack(format, out fileFormat, out sampleRate, out bitsPerSample, out channels);
			return channels;
		}
		
		/// <summary>
		/// Known rates get fixed labels, and DSD rates are named by multiple, so 5644800 gives
		/// DSD128. Any other rate is shown with one decimal in the current culture, so 50000 gives
		/// 50.0kHz, and null gives an empty string.
		/// </summary>
		public static string SampleRateToString(int? samplerate)
		{
			if(samplerate.HasValue)
			{
				switch((int)samplerate)
				{
					case 8000:
						return "8kHz";
					case 11025:
						return "11kHz";
					case 12000:
						return "12kHz";
					case 16000:
						return "16kHz";
					case 22050:
						return "22kHz";
					case 24000:
						return "24kHz";
					case 32000:
						return "32kHz";
					case 44100:
						return "44.1kHz";
					case 48000:
						return "48kHz";
					case 88200:
						return "88.2kHz";
					case 96000:
						return "96kHz";
					case 176400:
						return "176.4kHz";
					case 192000:
						return "192kHz";
					case 352800:
						return "352.8kHz";
					case 384000:
						return "384kHz";
					case 705600:
						return "705.6kHz";
					case 768000:
						return "768kHz";
					case 2822400:
						return "DSD64";
					case 5644800:
						return "DSD128";
					case 11289600:
						return "DSD256";
					case 22579200:
						return "DSD512";
					case 3072000:
						return "DSD64x48";
					case 6144000:
						return "DSD128x48";
					case 12288000:
						return "DSD256x48";
					case 24576000:
						return "DSD512x48";
					default:
						return string.Format("{0:0.0}kHz",samplerate.Value / 1000.0);
				}
			}
			return "";
		}

		#region "Format"
		/// <summary>
		/// Each accessor in this region, like the To* methods above, unpacks the whole int and
		/// returns one field. A zero byte or an unmapped code yields null.
		/// </summary>
		public static MusicDb.FileFormat? GetFileFormat(int format)
		{
			MusicDb.FileFormat? fileFormat;
			int? sampleRate;
			int? bitsPerSample;
			int? channels;

			Unpack(format, out fileFormat, out sampleRate, out bitsPerSample, out channels);
		  return fileFormat;
		}

		public static int? GetSampleRate(int format)
		{
			MusicDb.FileFormat? fileFormat;
			int? sampleRate;
			int? bitsPerSample;
			int? channels;

			Unpack(format, out fileFormat, out sampleRate, out bitsPerSample, out channels);
			return sampleRate;
		}

		public static int? GetBitsPerSample(int format)
		{
			MusicDb.FileFormat? fileFormat;
			int? sampleRate;
			int? bitsPerSample;
			int? channels;

			Unpack(format, out fileFormat, out sampleRate, out bitsPerSample, out channels);
			return bitsPerSample;
		}

		public static int? GetChannels(int format)
		{
			MusicDb.FileFormat? fileFormat;
			int? sampleRate;
			int? bitsPerSample;
			int? channels;

			Unpack(format, out fileFormat, out sampleRate, out bitsPerSample, out channels);
			return channels;
		}
		#endregion

		#region TinyFileFormat
		/// <summary>
		/// Each byte is isolated by shift and mask. A zero channel or bit-depth byte means unknown
		/// and becomes null. Sample rate codes are not in rate order (9 is 88200, 10 is 48000), so
		/// compare decoded rates, never codes. Type codes 9 to 13 and above 17 are unmapped and
		/// give null.
		/// </summary>
		public static void Unpack(int ifileformat, out MusicDb.FileFormat? format, out int? samplerate, out int? bitspersample, out int? channels)
		{
			uint file_format = (uint)ifileformat;
			byte channels_ = (byte)(file_format & 0xFF);
			byte bits_per_sample_ = (byte)((file_format >> 8) & 0xFF);
			byte sample_rate_ = (byte)((file_format >> 16) & 0xFF);
			byte file_type = (byte)((file_format >> 24) & 0xFF);
			if (channels_ == 0)
			{
				channels = null;
			}
			else
			{
				channels = channels_;
			}
			if (bits_per_sample_ == 0)
			{
				bitspersample = null;
			}
			else
			{
				bitspersample = bits_per_sample_;
			}

			switch (sample_rate_)
			{
				case 1:
					samplerate = 8000;
					break;
				case 2:
					samplerate = 11025;
					break;
				case 3:
					samplerate = 12000;
					break;
				case 4:
					samplerate = 16000;
					break;
				case 5:
					samplerate = 22050;
					break;
				case 6:
					samplerate = 24000;
					break;
				case 7:
					samplerate = 32000;
					break;
				case 8:
					samplerate = 44100;
					break;
				case 9:
					samplerate = 88200;
					break;
				case 10:
					samplerate = 48000;
					break;
				case 11:
					samplerate = 96000;
					break;
				case 12:
					samplerate = 176400;
					break;
				case 13:
					samplerate = 192000;
					break;
				case 14:
					samplerate = 352800;
					break;
				case 15:
					samplerate = 384000;
					break;
				case 16:
					samplerate = 2822400;
					break;
				case 17:
					samplerate = 5644800;
					break;
				case 18:
					samplerate = 11289600;
					break;
				case 19:
					samplerate = 22579200;
					break;
				case 20:
					samplerate = 705600;
					break;
				case 21:
					samplerate = 768000;
					break;
				default:
					samplerate = null;
					break;
			}
			switch (file_type)
			{
				case 1:
					format = MusicDb.FileFormat.Aac;
					break;
				case 2:
					format = MusicDb.FileFormat.Aif;
					break;
				case 3:
					format = MusicDb.FileFormat.Alac;
					break;
				case 4:
					format = MusicDb.FileFormat.Dff;
					break;
				case 5:
					format = MusicDb.FileFormat.Dsf;
					break;
				case 6:
					format = MusicDb.FileFormat.Flac;
					break;
				case 7:
					format = MusicDb.FileFormat.Mp3;
					break;
				case 8:
					format = MusicDb.FileFormat.Ogg;
					break;
				case 14:
					format = MusicDb.FileFormat.Parquet;
					break;
				case 15:
					format = MusicDb.FileFormat.Qobuz;
					break;
				case 16:
					format = MusicDb.FileFormat.Tidal;
					break;
				case 17:
					format = MusicDb.FileFormat.Wav;
					break;
				default:
					format = null;
					break;
			}
		}

		/// <summary>
		/// Inverse of Unpack. A null or unlisted format or sample rate, and a null bit depth or
		/// channel count or one of 256 or more, is stored as 0 and decodes back as null. Example:
		/// Pack(Flac, 44100, 16, 2) = 6&lt;&lt;24 | 8&lt;&lt;16 | 16&lt;&lt;8 | 2 = 0x06081002,
		/// which Unpack turns back into the same four values.
		/// </summary>
		public static int Pack(MusicDb.FileFormat? format, int? samplerate, int? bitspersample, int? channels)
		{
			byte format_byte = 0;
			if (format != null)
			{
				switch (format)
				{
					case MusicDb.FileFormat.Aac:
						format_byte = 1;
						break;
					case MusicDb.FileFormat.Aif:
						format_byte = 2;
						break;
					case MusicDb.FileFormat.Alac:
						format_byte = 3;
						break;
					case MusicDb.FileFormat.Dff:
						format_byte = 4;
						break;
					case MusicDb.FileFormat.Dsf:
						format_byte = 5;
						break;
					case MusicDb.FileFormat.Flac:
						format_byte = 6;
						break;
					case MusicDb.FileFormat.Mp3:
						format_byte = 7;
						break;
					case MusicDb.FileFormat.Ogg:
						format_byte = 8;
						break;
					case MusicDb.FileFormat.Parquet:
						format_byte = 14;
						break;
					case MusicDb.FileFormat.Qobuz:
						format_byte = 15;
						break;
					case MusicDb.FileFormat.Tidal:
						format_byte = 16;
						break;
					case MusicDb.FileFormat.Wav:
						format_byte = 17;
						break;
				}
			}
			byte sample_rate = 0;
			if (samplerate != null)
			{
				switch (samplerate)
				{
					case 8000:
						sample_rate = 1;
						break;
					case 11025:
						sample_rate = 2;
						break;
					case 12000:
						sample_rate = 3;
						break;
					case 16000:
						sample_rate = 4;
						break;
					case 22050:
						sample_rate = 5;
						break;
					case 24000:
						sample_rate = 6;
						break;
					case 32000:
						sample_rate = 7;
						break;
					case 44100:
						sample_rate = 8;
						break;
					case 88200:
						sample_rate = 9;
						break;
					case 48000:
						sample_rate = 10;
						break;
					case 96000:
						sample_rate = 11;
						break;
					case 176400:
						sample_rate = 12;
						break;
					case 192000:
						sample_rate = 13;
						break;
					case 352800:
						sample_rate = 14;
						break;
					case 384000:
						sample_rate = 15;
						break;
					case 2822400:
						sample_rate = 16;
						break;
					case 5644800:
						sample_rate = 17;
						break;
					case 11289600:
						sample_rate = 18;
						break;
					case 22579200:
						sample_rate = 19;
						break;
					case 705600:
						sample_rate = 20;
						break;
					case 768000:
						sample_rate = 21;
						break;
				}
			}
			byte bits_per_sample = 0;
			if (bitspersample != null && bitspersample < 256)
			{
				bits_per_sample = (byte)((int)bitspersample);
			}
			byte channel_byte = 0;
			if (channels != null && channels < 256)
			{
				channel_byte = (byte)((int)channels);
			}
			return format_byte << 24 | sample_rate << 16 | bits_per_sample << 8 | channel_byte;

		}
		#endregion
	}

	/// <summary>
	/// A track's sync entry for one broker, stored in binary as a Guid followed by TrackId and
	/// Timestamp as longs.
	/// </summary>
	public class SyncData
	{
		public Guid BrokerId { get; set; }
		public long TrackId { get; set; }
		public long Timestamp { get; set; }
		/// <summary>
		/// Reads from a position the caller owns and leaves pos just after the record, so several
		/// records can be read back to back from one array. The read order must match WriteTo.
		/// </summary>
		public SyncData(byte[] r, ref int pos)
		{
			this.BrokerId = BinaryHelper.ReadGuid(r, ref pos);
			this.TrackId = BinaryHelper.ReadLong(r, ref pos);
			this.Timestamp = BinaryHelper.ReadLong(r, ref pos);
		}

		public SyncData(MusicDb.TrackSyncData si)
		{
			this.BrokerId = si.BrokerId;
			this.TrackId = si.TrackId;
			this.Timestamp = si.Timestamp;
		}
		public void WriteTo(System.IO.Stream s)
		{
			BinaryHelper.WriteGuid(this.BrokerId, s);
			BinaryHelper.WriteLong(this.TrackId, s);
			BinaryHelper.WriteLong(this.Timestamp, s);
		}
		/// <summary>
		/// Shared zero-length array for callers that need an empty result without allocating.
		/// </summary>
		public static readonly SyncData[] EmptySyncData = new SyncData[0];
	}
}
