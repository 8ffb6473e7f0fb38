/*
 * Converts AlbumBrowserFilter objects to and from the remoting layer's tagged field format.
 * Populate reads pairs of field id and value until it meets a zero id, maps each id through the
 * supplied property mappings to a local id, and sets the matching property. Serialize writes only
 * fields that differ from their defaults, each preceded by its id, wraps every list in a length
 * prefix followed by a count, and ends with a zero id. GenreLite and PerformerLite list items are
 * read and written through the shared remoting context, not inline. The adapter exposes no
 * callable methods, and binding does nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Type adapter registered with the remoting layer for AlbumBrowserFilter; it holds no per-object
/// state, so one instance can serve any number of filters.
/// </summary>
public class Eldelin_Broker_Api_AlbumBrowserFilter_Adapter : ITypeAdapter
{
	/// <summary>
	/// Context used to read and write the nested GenreLite and PerformerLite items in list fields;
	/// it is assigned once in the constructor and never replaced.
	/// </summary>
	private readonly IRemotingContext _cx;
	/// <summary>
	/// The context is stored as given; nothing here checks it for null, so a null context only
	/// fails later, when a genre or performer list is read or written.
	/// </summary>
	public Eldelin_Broker_Api_AlbumBrowserFilter_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}

	/// <summary>
	/// The object id is ignored because the filter carries no identity; the new filter starts with
	/// default values, which Populate then overwrites field by field.
	/// </summary>
	public object Create(long oid)
	{
		return new AlbumBrowserFilter();
	}

	/// <summary>
	/// Fields missing from the stream leave the object's current values untouched, so a reused
	/// filter keeps old values for absent fields, while each list that is present is replaced by a
	/// new list. The initial flag is not consulted, and pos is advanced past every byte consumed,
	/// including the closing zero id.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		// A non-AlbumBrowserFilter object makes this cast throw InvalidCastException before any
		// byte is read.
		AlbumBrowserFilter h = (AlbumBrowserFilter)obj;

		int fid;
		// Id zero is reserved as the end marker, so props[0] can never be selected and real field
		// ids start at 1.
		while ((fid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			// Checking the range before indexing turns a corrupt id into InvalidDataException
			// instead of IndexOutOfRangeException; for example, with 40 mappings, ids 40 and -1
			// are both rejected.
			if (fid < 0 || fid >= props.Length)
				throw new InvalidDataException("Invalid field id.");
			var m = props[fid];
			// The switch uses the mapping's LocalId rather than the wire id, so wire numbering may
			// differ from the cases below as long as props translates it.
			switch (m.LocalId) {
			case 1:
				h.TextFilter = RemotingUtils.ReadString(r, ref pos);
				break;
			case 2:
				// Serialize writes a boolean field only when it is true, so a value read here is
				// normally true; false arrives through the field's absence.
				h.RequireInLibrary = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 3:
				h.ExcludeInLibrary = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 4:
				h.RequireIsFavorite = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 5:
				h.ExcludeIsFavorite = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 6:
				h.RequireIsPlayed = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 7:
				h.ExcludeIsPlayed = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 8:
				h.RequireIsLive = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 9:
				h.ExcludeIsLive = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 10:
				// Consumes the length prefix that Serialize places before each list; its value is
				// discarded because the count and items are parsed directly after it.
				RemotingUtils.ReadInteger(r, ref pos);
				// The count is validated before it is used as list capacity, so a corrupt count
				// cannot force a huge allocation.
				var requireQualitiesCount = ReadCount(r, ref pos);
				// A count of zero yields an empty list, not null, which keeps the
				// null-versus-empty difference that Serialize preserves.
				h.RequireQualities = new List<string>(requireQualitiesCount);
				for (int i = 0; i < requireQualitiesCount; ++i) {
					var item = RemotingUtils.ReadString(r, ref pos);
					h.RequireQualities.Add(item);
				}
				break;
			case 11:
				RemotingUtils.ReadInteger(r, ref pos);
				var excludeQualitiesCount = ReadCount(r, ref pos);
				h.ExcludeQualities = new List<string>(excludeQualitiesCount);
				for (int i = 0; i < excludeQualitiesCount; ++i) {
					var item = RemotingUtils.ReadString(r, ref pos);
					h.ExcludeQualities.Add(item);
				}
				break;
			case 12:
				RemotingUtils.ReadInteger(r, ref pos);
				var requireGroupsCount = ReadCount(r, ref pos);
				h.RequireGroups = new List<string>(requireGroupsCount);
				for (int i = 0; i < requireGroupsCount; ++i) {
					var item = RemotingUtils.ReadString(r, ref pos);
					h.RequireGroups.Add(item);
				}
				break;
			case 13:
				RemotingUtils.ReadInteger(r, ref pos);
				var excludeGroupsCount = ReadCount(r, ref pos);
				h.ExcludeGroups = new List<string>(excludeGroupsCount);
				for (int i = 0; i < excludeGroupsCount; ++i) {
					var item = RemotingUtils.ReadString(r, ref pos);
					h.ExcludeGroups.Add(item);
				}
				break;
			case 14:
				RemotingUtils.ReadInteger(r, ref pos);
				var requireSourcesCount = ReadCount(r, ref pos);
				h.RequireSources = new List<MediaSource>(requireSourcesCount);
				for (int i = 0; i < requireSourcesCount; ++i) {
					// Sources travel as the enum's integer value, matching the (int) cast in
					// Serialize; the cast does not check that the number names a defined
					// MediaSource member.
					var item = (MediaSource)RemotingUtils.ReadInteger(r, ref pos);
					h.RequireSources.Add(item);
				}
				break;
			case 15:
				RemotingUtils.ReadInteger(r, ref pos);
				var excludeSourcesCount = ReadCount(r, ref pos);
				h.ExcludeSources = new List<MediaSource>(excludeSourcesCount);
				for (int i = 0; i < excludeSourcesCount; ++i) {
					var item = (MediaSource)RemotingUtils.ReadInteger(r, ref pos);
					h.ExcludeSources.Add(item);
				}
				break;
			case 16:
				// Mode fields are plain integers cast to CriteriaMode; Serialize omits them when
				// they are zero, so an absent field leaves the mode at its default.
				h.GenresMode = (CriteriaMode)RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 17:
				RemotingUtils.ReadInteger(r, ref pos);
				var requireGenresCount = ReadCount(r, ref pos);
				h.RequireGenres = new List<Zalsabex.Broker.Api.GenreLite>(requireGenresCount);
				for (int i = 0; i < requireGenresCount; ++i) {
					// Each item is decoded by the context, which advances pos past it; an object
					// of any other type makes this cast throw InvalidCastException.
					var item = (Zalsabex.Broker.Api.GenreLite)_cx.GetObject(r, ref pos);
					h.RequireGenres.Add(item);
				}
				break;
			case 18:
				RemotingUtils.ReadInteger(r, ref pos);
				var excludeGenresCount = ReadCount(r, ref pos);
				h.ExcludeGenres = new List<Zalsabex.Broker.Api.GenreLite>(excludeGenresCount);
				for (int i = 0; i < excludeGenresCount; ++i) {
					var item = (Zalsabex.Broker.Api.GenreLite)_cx.GetObject(r, ref pos);
					h.ExcludeGenres.Add(item);
				}
				break;
			case 19:
				h.RolesMode = (CriteriaMode)RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 20:
				RemotingUtils.ReadInteger(r, ref pos);
				var requireRolesCount = ReadCount(r, ref pos);
				h.RequireRoles = new List<string>(requireRolesCount);
				for (int i = 0; i < requireRolesCount; ++i) {
					var item = RemotingUtils.ReadString(r, ref pos);
					h.RequireRoles.Add(item);
				}
				break;
			case 21:
				RemotingUtils.ReadInteger(r, ref pos);
				var excludeRolesCount = ReadCount(r, ref pos);
				h.ExcludeRoles = new List<string>(excludeRolesCount);
				for (int i = 0; i < excludeRolesCount; ++i) {
					var item = RemotingUtils.ReadString(r, ref pos);
					h.ExcludeRoles.Add(item);
				}
				break;
			case 22:
				h.ComposersMode = (CriteriaMode)RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 23:
				RemotingUtils.ReadInteger(r, ref pos);
				var requireComposersCount = ReadCount(r, ref pos);
				h.RequireComposers = new List<Zalsabex.Broker.Api.PerformerLite>(requireComposersCount);
				for (int i = 0; i < requireComposersCount; ++i) {
					// Composer, conductor, producer, ensemble and performer lists share this
					// shape: prefix, count, then one context-decoded PerformerLite per element.
					var item = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
					h.RequireComposers.Add(item);
				}
				break;
			case 24:
				RemotingUtils.ReadInteger(r, ref pos);
				var excludeComposersCount = ReadCount(r, ref pos);
				h.ExcludeComposers = new List<Zalsabex.Broker.Api.PerformerLite>(excludeComposersCount);
				for (int i = 0; i < excludeComposersCount; ++i) {
					var item = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
					h.ExcludeComposers.Add(item);
				}
				break;
			case 25:
				h.ConductorsMode = (CriteriaMode)RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 26:
				RemotingUtils.ReadInteger(r, ref pos);
				var requireConductorsCount = ReadCount(r, ref pos);
				h.RequireConductors = new List<Zalsabex.Broker.Api.PerformerLite>(requireConductorsCount);
				for (int i = 0; i < requireConductorsCount; ++i) {
					var item = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
					h.RequireConductors.Add(item);
				}
				break;
			case 27:
				RemotingUtils.ReadInteger(r, ref pos);
				var excludeConductorsCount = ReadCount(r, ref pos);
				h.ExcludeConductors = new List<Zalsabex.Broker.Api.PerformerLite>(excludeConductorsCount);
				for (int i = 0; i < excludeConductorsCount; ++i) {
					var item = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
					h.ExcludeConductors.Add(item);
				}
				break;
			case 28:
				h.ProducersMode = (CriteriaMode)RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 29:
				RemotingUtils.ReadInteger(r, ref pos);
				var requireProducersCount = ReadCount(r, ref pos);
				h.RequireProducers = new List<Zalsabex.Broker.Api.PerformerLite>(requireProducersCount);
				for (int i = 0; i < requireProducersCount; ++i) {
					var item = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
					h.RequireProducers.Add(item);
				}
				break;
			case 30:
				RemotingUtils.ReadInteger(r, ref pos);
				var excludeProducersCount = ReadCount(r, ref pos);
				h.ExcludeProducers = new List<Zalsabex.Broker.Api.PerformerLite>(excludeProducersCount);
				for (int i = 0; i < excludeProducersCount; ++i) {
					var item = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
					h.ExcludeProducers.Add(item);
				}
				break;
			case 31:
				h.EnsemblesMode = (CriteriaMode)RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 32:
				RemotingUtils.ReadInteger(r, ref pos);
				var requireEnsemblesCount = ReadCount(r, ref pos);
				h.RequireEnsembles = new List<Zalsabex.Broker.Api.PerformerLite>(requireEnsemblesCount);
				for (int i = 0; i < requireEnsemblesCount; ++i) {
					var item = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
					h.RequireEnsembles.Add(item);
				}
				break;
			case 33:
				RemotingUtils.ReadInteger(r, ref pos);
				var excludeEnsemblesCount = ReadCount(r, ref pos);
				h.ExcludeEnsembles = new List<Zalsabex.Broker.Api.PerformerLite>(excludeEnsemblesCount);
				for (int i = 0; i < excludeEnsemblesCount; ++i) {
					var item = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
					h.ExcludeEnsembles.Add(item);
				}
				break;
			case 34:
				h.PerformersMode = (CriteriaMode)RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 35:
				RemotingUtils.ReadInteger(r, ref pos);
				var requirePerformersCount = ReadCount(r, ref pos);
				h.RequirePerformers = new List<Zalsabex.Broker.Api.PerformerLite>(requirePerformersCount);
				for (int i = 0; i < requirePerformersCount; ++i) {
					var item = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
					h.RequirePerformers.Add(item);
				}
				break;
			case 36:
				RemotingUtils.ReadInteger(r, ref pos);
				var excludePerformersCount = ReadCount(r, ref pos);
				h.ExcludePerformers = new List<Zalsabex.Broker.Api.PerformerLite>(excludePerformersCount);
				for (int i = 0; i < excludePerformersCount; ++i) {
					var item = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
					h.ExcludePerformers.Add(item);
				}
				break;
			case 37:
				h.LabelsMode = (CriteriaMode)RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 38:
				RemotingUtils.ReadInteger(r, ref pos);
				var requireLabelsCount = ReadCount(r, ref pos);
				h.RequireLabels = new List<string>(requireLabelsCount);
				for (int i = 0; i < requireLabelsCount; ++i) {
					// Label lists, like the quality, group and role lists, hold strings read
					// inline rather than through the context.
					var item = RemotingUtils.ReadString(r, ref pos);
					h.RequireLabels.Add(item);
				}
				break;
			case 39:
				RemotingUtils.ReadInteger(r, ref pos);
				var excludeLabelsCount = ReadCount(r, ref pos);
				h.ExcludeLabels = new List<string>(excludeLabelsCount);
				for (int i = 0; i < excludeLabelsCount; ++i) {
					var item = RemotingUtils.ReadString(r, ref pos);
					h.ExcludeLabels.Add(item);
				}
				break;
			// A mapping whose LocalId has no case here is passed over with its own Skip, which
			// keeps pos aligned so the next read lands on a field id.
			default:
				m.Skip(r, ref pos);
				break;
			}
		}
	}

	/// <summary>
	/// Rejects negative counts and counts larger than the bytes still unread after the count
	/// itself. For example, with r.Length 100 and pos 95 after the read, a count of 5 passes and 6
	/// throws. It is only an upper bound, so a passing count can still run out of data while the
	/// items are read.
	/// </summary>
	private static int ReadCount(byte[] r, ref int pos)
	{
		var count = RemotingUtils.ReadInteger(r, ref pos);
		if (count < 0 || count > r.Length - pos)
			throw new InvalidDataException("Invalid element count.");
		return count;
	}

	/// <summary>
	/// Writes fields in ascending id order, skipping null strings and lists, false booleans and
	/// zero modes. A non-null empty list is still written with count 0, so Populate rebuilds it as
	/// an empty list rather than leaving it null.
	/// </summary>
	public void Serialize(object obj, Stream stream)
	{
		// The same cast as in Populate: any other object type throws InvalidCastException before
		// anything is written.
		AlbumBrowserFilter h = (AlbumBrowserFilter)obj;

		// Only null is skipped; any non-null string, whatever its length, is written with id 1.
		if (h.TextFilter != null) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(h.TextFilter, stream);
		}
		// Since the field is written only when true, the value on the wire is always true here;
		// Populate reads it back as a plain boolean.
		if (h.RequireInLibrary) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteBoolean(h.RequireInLibrary, stream);
		}
		if (h.ExcludeInLibrary) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteBoolean(h.ExcludeInLibrary, stream);
		}
		if (h.RequireIsFavorite) {
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteBoolean(h.RequireIsFavorite, stream);
		}
		if (h.ExcludeIsFavorite) {
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteBoolean(h.ExcludeIsFavorite, stream);
		}
		if (h.RequireIsPlayed) {
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteBoolean(h.RequireIsPlayed, stream);
		}
		if (h.ExcludeIsPlayed) {
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteBoolean(h.ExcludeIsPlayed, stream);
		}
		if (h.RequireIsLive) {
			RemotingUtils.WriteFlexInt(8, stream);
			RemotingUtils.WriteBoolean(h.RequireIsLive, stream);
		}
		if (h.ExcludeIsLive) {
			RemotingUtils.WriteFlexInt(9, stream);
			RemotingUtils.WriteBoolean(h.ExcludeIsLive, stream);
		}
		if (h.RequireQualities != null) {
			RemotingUtils.WriteFlexInt(10, stream);
			// BeginLengthPrefix must be paired with EndLengthPrefix on the same stream after the
			// count and items, so the prefix covers exactly this list; Populate reads that prefix
			// as one integer and discards it.
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			// The count comes before the items so the reader can size the list and know when to
			// stop; it must equal the number of items the loop writes.
			RemotingUtils.WriteInteger(h.RequireQualities.Count, stream);
			foreach (var item in h.RequireQualities) {
				RemotingUtils.WriteString(item, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		if (h.ExcludeQualities != null) {
			RemotingUtils.WriteFlexInt(11, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.ExcludeQualities.Count, stream);
			foreach (var item in h.ExcludeQualities) {
				RemotingUtils.WriteString(item, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		if (h.RequireGroups != null) {
			RemotingUtils.WriteFlexInt(12, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.RequireGroups.Count, stream);
			foreach (var item in h.RequireGroups) {
				RemotingUtils.WriteString(item, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		if (h.ExcludeGroups != null) {
			RemotingUtils.WriteFlexInt(13, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.ExcludeGroups.Count, stream);
			foreach (var item in h.ExcludeGroups) {
				RemotingUtils.WriteString(item, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		if (h.RequireSources != null) {
			RemotingUtils.WriteFlexInt(14, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.RequireSources.Count, stream);
			foreach (var item in h.RequireSources) {
				// Each source is written as its integer value, and Populate casts it back to
				// MediaSource.
				RemotingUtils.WriteInteger((int)item, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		if (h.ExcludeSources != null) {
			RemotingUtils.WriteFlexInt(15, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.ExcludeSources.Count, stream);
			foreach (var item in h.ExcludeSources) {
				RemotingUtils.WriteInteger((int)item, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		// Zero is the enum's default value, so leaving it out matches what a freshly created
		// filter already holds.
		if (h.GenresMode != 0) {
			RemotingUtils.WriteFlexInt(16, stream);
			RemotingUtils.WriteInteger((int)h.GenresMode, stream);
		}
		if (h.RequireGenres != null) {
			RemotingUtils.WriteFlexInt(17, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.RequireGenres.Count, stream);
			foreach (var item in h.RequireGenres) {
				// Nested genres are handed to the context, and Populate reads them back with
				// GetObject in the same position.
				_cx.PutObject((object)item, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		if (h.ExcludeGenres != null) {
			RemotingUtils.WriteFlexInt(18, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.ExcludeGenres.Count, stream);
			foreach (var item in h.ExcludeGenres) {
				_cx.PutObject((object)item, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		if (h.RolesMode != 0) {
			RemotingUtils.WriteFlexInt(19, stream);
			RemotingUtils.WriteInteger((int)h.RolesMode, stream);
		}
		if (h.RequireRoles != null) {
			RemotingUtils.WriteFlexInt(20, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.RequireRoles.Count, stream);
			foreach (var item in h.RequireRoles) {
				RemotingUtils.WriteString(item, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		if (h.ExcludeRoles != null) {
			RemotingUtils.WriteFlexInt(21, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.ExcludeRoles.Count, stream);
			foreach (var item in h.ExcludeRoles) {
				RemotingUtils.WriteString(item, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		if (h.ComposersMode != 0) {
			RemotingUtils.WriteFlexInt(22, stream);
			RemotingUtils.WriteInteger((int)h.ComposersMode, stream);
		}
		if (h.RequireComposers != null) {
			RemotingUtils.WriteFlexInt(23, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.RequireComposers.Count, stream);
			foreach (var item in h.RequireComposers) {
				// Performer-like lists all go through the context with the same flag, and Populate
				// reads each element back with GetObject.
				_cx.PutObject((object)item, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		if (h.ExcludeComposers != null) {
			RemotingUtils.WriteFlexInt(24, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.ExcludeComposers.Count, stream);
			foreach (var item in h.ExcludeComposers) {
				_cx.PutObject((object)item, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		if (h.ConductorsMode != 0) {
			RemotingUtils.WriteFlexInt(25, stream);
			RemotingUtils.WriteInteger((int)h.ConductorsMode, stream);
		}
		if (h.RequireConductors != null) {
			RemotingUtils.WriteFlexInt(26, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.RequireConductors.Count, stream);
			foreach (var item in h.RequireConductors) {
				_cx.PutObject((object)item, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		if (h.ExcludeConductors != null) {
			RemotingUtils.WriteFlexInt(27, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.ExcludeConductors.Count, stream);
			foreach (var item in h.ExcludeConductors) {
				_cx.PutObject((object)item, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		if (h.ProducersMode != 0) {
			RemotingUtils.WriteFlexInt(28, stream);
			RemotingUtils.WriteInteger((int)h.ProducersMode, stream);
		}
		if (h.RequireProducers != null) {
			RemotingUtils.WriteFlexInt(29, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.RequireProducers.Count, stream);
			foreach (var item in h.RequireProducers) {
				_cx.PutObject((object)item, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		if (h.ExcludeProducers != null) {
			RemotingUtils.WriteFlexInt(30, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.ExcludeProducers.Count, stream);
			foreach (var item in h.ExcludeProducers) {
				_cx.PutObject((object)item, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		if (h.EnsemblesMode != 0) {
			RemotingUtils.WriteFlexInt(31, stream);
			RemotingUtils.WriteInteger((int)h.EnsemblesMode, stream);
		}
		if (h.RequireEnsembles != null) {
			RemotingUtils.WriteFlexInt(32, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.RequireEnsembles.Count, stream);
			foreach (var item in h.RequireEnsembles) {
				_cx.PutObject((object)item, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		if (h.ExcludeEnsembles != null) {
			RemotingUtils.WriteFlexInt(33, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.ExcludeEnsembles.Count, stream);
			foreach (var item in h.ExcludeEnsembles) {
				_cx.PutObject((object)item, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		if (h.PerformersMode != 0) {
			RemotingUtils.WriteFlexInt(34, stream);
			RemotingUtils.WriteInteger((int)h.PerformersMode, stream);
		}
		if (h.RequirePerformers != null) {
			RemotingUtils.WriteFlexInt(35, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.RequirePerformers.Count, stream);
			foreach (var item in h.RequirePerformers) {
				_cx.PutObject((object)item, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		if (h.ExcludePerformers != null) {
			RemotingUtils.WriteFlexInt(36, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.ExcludePerformers.Count, stream);
			foreach (var item in h.ExcludePerformers) {
				_cx.PutObject((object)item, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		// The labels mode follows the same zero-omission rule as the other modes, ahead of its two
		// label lists.
		if (h.LabelsMode != 0) {
			RemotingUtils.WriteFlexInt(37, stream);
			RemotingUtils.WriteInteger((int)h.LabelsMode, stream);
		}
		if (h.RequireLabels != null) {
			RemotingUtils.WriteFlexInt(38, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.RequireLabels.Count, stream);
			foreach (var item in h.RequireLabels) {
				RemotingUtils.WriteString(item, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}
		if (h.ExcludeLabels != null) {
			RemotingUtils.WriteFlexInt(39, stream);
			var prefix = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.ExcludeLabels.Count, stream);
			foreach (var item in h.ExcludeLabels) {
				RemotingUtils.WriteString(item, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, prefix);
		}

		// Closing zero id that ends Populate's loop; without it the reader would treat whatever
		// bytes follow as further field ids.
		RemotingUtils.WriteFlexInt(0, stream);
	}

	/// <summary>
	/// Binding does no work for this type, and neither does Unbind.
	/// </summary>
	public void Bind(object obj)
	{
	}

	public void Unbind(object obj)
	{
	}

	/// <summary>
	/// The filter exposes no remote methods: every method id gets NotSupported through the
	/// callback, and args and pos are left as they are.
	/// </summary>
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		cb_result(Status.NotSupported);
	}
}
