/*
 * Converts PerformerLite values to and from the remoting wire format of an IRemotingContext.
 * Serialize walks fifty properties in fixed tag order. For each one not at its default it writes a
 * flex-int tag and then the value, and it ends the record with tag 0. Plain values go through
 * RemotingUtils writers and nested objects through the shared context's PutObject. NullDate and
 * ProfileData values go through their CustomValues writers inside a length prefix. On the incoming
 * side, Create makes a proxy for an object id and Populate lets that proxy decode its properties,
 * while Call dispatches the one remote method this type handles.
 */
using System.IO;
using Zalsabex.Broker.Remoting;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;
using Zalsabex.Broker.Api;
using Eldelin;
using Base;
using Zalsabex;
using Eldelin.Broker.Api;

public class Eldelin_Broker_Api_PerformerLite_Adapter : ITypeAdapter
{
	/// <summary>
	/// The object holds this context for its whole lifetime. Create passes it to each new proxy,
	/// and Serialize uses it for every object-valued property.
	/// </summary>
	readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_PerformerLite_Adapter(IRemotingContext cx)
	{
		this._cx = cx;
	}

	///<summary>
	/// Creates an object that unpacks typeId's properties into a
	/// PerformerLite when they are available.
	///</summary>
	public object Create(long oid)
	{
		// The proxy starts with only the context and oid. Populate fills in its properties later.
		return new Eldelin_Broker_Api_PerformerLite_Proxy(_cx, oid);
	}

	///<summary>
	/// Updates/populates this typeId with a mapping of its properties
	///</summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial,
	                     byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_PerformerLite_Proxy  target;
		target = (Eldelin_Broker_Api_PerformerLite_Proxy) obj;
		// The proxy advances pos, and the ref hands the new position back to the caller, so the
		// next read in r starts after this object's data. obj must be a proxy made by Create, or
		// the cast throws InvalidCastException.
		target.Populate(props, initial, r, ref pos);
	}

	///<summary>
	/// Serializes an object into a stream
	///</summary>
	public void Serialize(object obj, Stream stream)
	{
		var t = (PerformerLite) obj;
		// Each block is skipped when its property holds its default: a null reference, a nullable
		// with no value, false, 0 or enum value 0. A reader must therefore treat a missing tag as
		// that default, and each tag number must stay tied to its property for streams to decode.
		if (t.ZalsabexPerformerId.HasValue)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteOptionalLong ((long?)   t.ZalsabexPerformerId, stream);
		}
		if (((PerformerLite) t).Name != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString   ((string)      t.Name, stream);
		}
		if (((PerformerLite) t).LocalizedName != null)
		{
			RemotingUtils.WriteFlexInt(3, stream);
			this._cx.PutObject (        (object)       t.LocalizedName, stream);
		}
		if (((PerformerLite) t).Description != null)
		{
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteString   ((string)      t.Description, stream);
		}
		if ((int)(PerformerType) t.Type != 0)
		{
			RemotingUtils.WriteFlexInt(5, stream);
			// Type is written as its int value, and a PerformerType of 0 is not sent.
			RemotingUtils.WriteInteger ((int)     t.Type, stream);
		}
		if (((PerformerLite) t).SortKey != null)
		{
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteString   ((string)      t.SortKey, stream);
		}
		if (((PerformerLite) t).FilterKey != null)
		{
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteString   ((string)      t.FilterKey, stream);
		}
		if (((PerformerLite) t).LastFirstName != null)
		{
			RemotingUtils.WriteFlexInt(8, stream);
			RemotingUtils.WriteString   ((string)      t.LastFirstName, stream);
		}
		if (((PerformerLite) t).LastFirstSortKey != null)
		{
			RemotingUtils.WriteFlexInt(9, stream);
			RemotingUtils.WriteString   ((string)      t.LastFirstSortKey, stream);
		}
		// Booleans are sent only when true, so the value after tag 10 is always true.
		if (t.IsExportSupported)
		{
			RemotingUtils.WriteFlexInt(10, stream);
			RemotingUtils.WriteBoolean((bool)            t.IsExportSupported, stream);
		}
		if (t.IsComposerExportSupported)
		{
			RemotingUtils.WriteFlexInt(11, stream);
			RemotingUtils.WriteBoolean((bool)            t.IsComposerExportSupported, stream);
		}
		if (((PerformerLite) t).PerformerTags != null)
		{
			RemotingUtils.WriteFlexInt(12, stream);
			// PerformerTags, ComposerTags, Avatar and Photo are nested objects written by the
			// context, which decides their encoding.
			this._cx.PutObject (        (object)       t.PerformerTags, stream);
		}
		if (((PerformerLite) t).ComposerTags != null)
		{
			RemotingUtils.WriteFlexInt(13, stream);
			this._cx.PutObject (        (object)       t.ComposerTags, stream);
		}
		if (((PerformerLite) t).Avatar != null)
		{
			RemotingUtils.WriteFlexInt(14, stream);
			this._cx.PutObject (        (object)       t.Avatar, stream);
		}
		if (t.AvatarCount.HasValue)
		{
			RemotingUtils.WriteFlexInt(15, stream);
			// The counts are nullable ints, so a count of 0 is still sent when it has a value.
			// PerformerId below is different: its 0 is dropped.
			RemotingUtils.WriteOptionalInteger((int?)    t.AvatarCount, stream);
		}
		if (((PerformerLite) t).Photo != null)
		{
			RemotingUtils.WriteFlexInt(16, stream);
			this._cx.PutObject (        (object)       t.Photo, stream);
		}
		if (t.PhotoCount.HasValue)
		{
			RemotingUtils.WriteFlexInt(17, stream);
			RemotingUtils.WriteOptionalInteger((int?)    t.PhotoCount, stream);
		}
		if (t.HasLegacyImage)
		{
			RemotingUtils.WriteFlexInt(18, stream);
			RemotingUtils.WriteBoolean((bool)            t.HasLegacyImage, stream);
		}
		if (t.MainPerformerAlbumCount.HasValue)
		{
			RemotingUtils.WriteFlexInt(19, stream);
			RemotingUtils.WriteOptionalInteger((int?)    t.MainPerformerAlbumCount, stream);
		}
		if (t.MainPerformerAlbumCountIncludingHidden.HasValue)
		{
			RemotingUtils.WriteFlexInt(20, stream);
			RemotingUtils.WriteOptionalInteger((int?)    t.MainPerformerAlbumCountIncludingHidden, stream);
		}
		if (t.WorkCount.HasValue)
		{
			RemotingUtils.WriteFlexInt(21, stream);
			RemotingUtils.WriteOptionalInteger((int?)    t.WorkCount, stream);
		}
		// The popularity scores and the "-ness" scores are doubles that are sent whenever they
		// have a value, including 0.0.
		if (t.PerformerPopularity.HasValue)
		{
			RemotingUtils.WriteFlexInt(22, stream);
			RemotingUtils.WriteOptionalDouble((double?)  t.PerformerPopularity, stream);
		}
		if (t.ComposerPopularity.HasValue)
		{
			RemotingUtils.WriteFlexInt(23, stream);
			RemotingUtils.WriteOptionalDouble((double?)  t.ComposerPopularity, stream);
		}
		if (t.Classicalness.HasValue)
		{
			RemotingUtils.WriteFlexInt(24, stream);
			RemotingUtils.WriteOptionalDouble((double?)  t.Classicalness, stream);
		}
		if (t.Composerness.HasValue)
		{
			RemotingUtils.WriteFlexInt(25, stream);
			RemotingUtils.WriteOptionalDouble((double?)  t.Composerness, stream);
		}
		if (t.Conductorness.HasValue)
		{
			RemotingUtils.WriteFlexInt(26, stream);
			RemotingUtils.WriteOptionalDouble((double?)  t.Conductorness, stream);
		}
		if (t.Ensembleness.HasValue)
		{
			RemotingUtils.WriteFlexInt(27, stream);
			RemotingUtils.WriteOptionalDouble((double?)  t.Ensembleness, stream);
		}
		if (t.Producerness.HasValue)
		{
			RemotingUtils.WriteFlexInt(28, stream);
			RemotingUtils.WriteOptionalDouble((double?)  t.Producerness, stream);
		}
		if (t.Performerness.HasValue)
		{
			RemotingUtils.WriteFlexInt(29, stream);
			RemotingUtils.WriteOptionalDouble((double?)  t.Performerness, stream);
		}
		if (t.AlbumArtistness.HasValue)
		{
			RemotingUtils.WriteFlexInt(30, stream);
			RemotingUtils.WriteOptionalDouble((double?)  t.AlbumArtistness, stream);
		}
		if (t.IsClassicalComposer)
		{
			RemotingUtils.WriteFlexInt(31, stream);
			RemotingUtils.WriteBoolean((bool)            t.IsClassicalComposer, stream);
		}
		if (t.IsPerformerInteresting)
		{
			RemotingUtils.WriteFlexInt(32, stream);
			RemotingUtils.WriteBoolean((bool)            t.IsPerformerInteresting, stream);
		}
		if (t.IsProductionInteresting)
		{
			RemotingUtils.WriteFlexInt(33, stream);
			RemotingUtils.WriteBoolean((bool)            t.IsProductionInteresting, stream);
		}
		if (t.IsComposerInteresting)
		{
			RemotingUtils.WriteFlexInt(34, stream);
			RemotingUtils.WriteBoolean((bool)            t.IsComposerInteresting, stream);
		}
		if (t.IsIdentified)
		{
			RemotingUtils.WriteFlexInt(35, stream);
			RemotingUtils.WriteBoolean((bool)            t.IsIdentified, stream);
		}
		if (t.IsVariousArtists)
		{
			RemotingUtils.WriteFlexInt(36, stream);
			RemotingUtils.WriteBoolean((bool)            t.IsVariousArtists, stream);
		}
		if (t.IsUnknownComposer)
		{
			RemotingUtils.WriteFlexInt(37, stream);
			RemotingUtils.WriteBoolean((bool)            t.IsUnknownComposer, stream);
		}
		if (t.IsNameOnly)
		{
			RemotingUtils.WriteFlexInt(38, stream);
			RemotingUtils.WriteBoolean((bool)            t.IsNameOnly, stream);
		}
		if (((PerformerLite) t).BirthPlace != null)
		{
			RemotingUtils.WriteFlexInt(39, stream);
			RemotingUtils.WriteString   ((string)      t.BirthPlace, stream);
		}
		if (((PerformerLite) t).DeathPlace != null)
		{
			RemotingUtils.WriteFlexInt(40, stream);
			RemotingUtils.WriteString   ((string)      t.DeathPlace, stream);
		}
		if (((PerformerLite) t).BirthDate != (NullDate)null)
		{
			RemotingUtils.WriteFlexInt(41, stream);
			// Custom values are wrapped in a length prefix. The int from BeginLengthPrefix must
			// reach the matching EndLengthPrefix after WriteTo, so the two calls pair up around
			// the bytes WriteTo produces.
			int preLen = RemotingUtils.BeginLengthPrefix(stream);

			CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(((PerformerLite) t).BirthDate, stream);

			RemotingUtils.EndLengthPrefix(stream, preLen);
		}
		if (((PerformerLite) t).DeathDate != (NullDate)null)
		{
			RemotingUtils.WriteFlexInt(42, stream);
			int preLen = RemotingUtils.BeginLengthPrefix(stream);

			CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(((PerformerLite) t).DeathDate, stream);

			RemotingUtils.EndLengthPrefix(stream, preLen);
		}
		// Each ProfileData value is compared against null and then written with the writer for its
		// type argument: bool for tags 43 to 45, PlayInfo for 46 and int for 47.
		if (((PerformerLite) t).IsFavorite != (ProfileData<bool>)null)
		{
			RemotingUtils.WriteFlexInt(43, stream);
			int preLen = RemotingUtils.BeginLengthPrefix(stream);

			CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue.WriteTo(((PerformerLite) t).IsFavorite, stream);

			RemotingUtils.EndLengthPrefix(stream, preLen);
		}
		if (((PerformerLite) t).IsBanned != (ProfileData<bool>)null)
		{
			RemotingUtils.WriteFlexInt(44, stream);
			int preLen = RemotingUtils.BeginLengthPrefix(stream);

			CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue.WriteTo(((PerformerLite) t).IsBanned, stream);

			RemotingUtils.EndLengthPrefix(stream, preLen);
		}
		if (((PerformerLite) t).IsListenLater != (ProfileData<bool>)null)
		{
			RemotingUtils.WriteFlexInt(45, stream);
			int preLen = RemotingUtils.BeginLengthPrefix(stream);

			CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue.WriteTo(((PerformerLite) t).IsListenLater, stream);

			RemotingUtils.EndLengthPrefix(stream, preLen);
		}
		if (((PerformerLite) t).PlayInfo != (ProfileData<PlayInfo>)null)
		{
			RemotingUtils.WriteFlexInt(46, stream);
			int preLen = RemotingUtils.BeginLengthPrefix(stream);

			CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue.WriteTo(((PerformerLite) t).PlayInfo, stream);

			RemotingUtils.EndLengthPrefix(stream, preLen);
		}
		if (((PerformerLite) t).FavoriteCount != (ProfileData<int>)null)
		{
			RemotingUtils.WriteFlexInt(47, stream);
			int preLen = RemotingUtils.BeginLengthPrefix(stream);

			CustomValues.Eldelin_Broker_Api_ProfileData_int_CustomValue.WriteTo(((PerformerLite) t).FavoriteCount, stream);

			RemotingUtils.EndLengthPrefix(stream, preLen);
		}
		// A PerformerId of 0, a null Broker and a Source of 0 are all omitted. For example, a
		// performer with only Name set and PerformerId 7 is written as tag 2, the name, tag 48,
		// the long 7, then tag 0.
		if (((PerformerBase) t).PerformerId != 0)
		{
			RemotingUtils.WriteFlexInt(48, stream);
			RemotingUtils.WriteLong    ((long)          t.PerformerId, stream);
		}
		if (((PerformerBase) t).Broker != null)
		{
			RemotingUtils.WriteFlexInt(49, stream);
			this._cx.PutObject (        (object)       t.Broker, stream);
		}
		if ((int)(MediaSource) t.Source != 0)
		{
			RemotingUtils.WriteFlexInt(50, stream);
			RemotingUtils.WriteInteger ((int)     t.Source, stream);
		}
		// Tag 0 closes the record, so no property may use it.
		RemotingUtils.WriteFlexInt(0, stream);
	}

	/// <summary>
	/// Binding and unbinding do nothing for this type.
	/// </summary>
	public void Bind(object obj)
	{
	}

	public void Unbind(object obj)
	{
	}

	///<summary>
	/// This method is responsible for calling a method on a remote object as
	/// described by the parameters.  It uses methodid to find the method in
	/// question and unpacks the parameters from r.
	/// 
	/// cb_result is the callback for notification of result.
	///</summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos,
	                 ResultCallback<byte[]> cb_result)
	{
		var target = (PerformerLite) obj;
		// methodid selects the remote method. Any id other than 779 throws MissingMethodException
		// and reads nothing from r.
		switch (methodid) {
			case 779: {
				// The method's single Guid argument is read from r at pos, which moves pos past
				// it, before GetIsListenLater is called on the target.
				var __P_id = RemotingUtils.ReadGuid(r, ref pos);
				target.GetIsListenLater ((System.Guid) __P_id);
				break;
			}
			default:
				throw new MissingMethodException("unknown method id: " + methodid);
		}
	}
}
