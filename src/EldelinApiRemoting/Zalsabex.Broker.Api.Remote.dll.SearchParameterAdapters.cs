/// <summary>
/// Four adapters, each converting one request or result object to and from a tagged binary form
/// through the shared remoting helpers. Serialize writes a flex-int tag and then the value for each
/// property that differs from its default, and ends with tag 0. Populate reads tags until it meets
/// 0, maps each tag through the props table to a local id, and reads the value into the matching
/// property. Any value it cannot match is skipped. Create returns an empty instance for Populate to
/// fill. Bind and Unbind do nothing, and Call refuses every remote method, so these types act
/// purely as data carriers.
/// </summary>
public class Eldelin_Broker_Api_VoiceSearchParameters_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	/// <summary>
	/// Kept for the two list-valued properties, GenreNames and MoodNames, which are read and
	/// written as nested objects through the context rather than through the primitive
	/// RemotingUtils helpers.
	/// </summary>
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

	public Eldelin_Broker_Api_VoiceSearchParameters_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	/// <summary>
	/// The oid is ignored and a blank object is returned. Every property the stream omits therefore
	/// keeps the type's own default after Populate.
	/// </summary>
	public object Create(long oid)
	{
		return new Zalsabex.Broker.Api.VoiceSearchParameters();
	}

	/// <summary>
	/// Reads properties starting at pos and leaves pos just past the terminating 0 tag, so a caller
	/// can keep reading whatever follows in the same buffer.
	/// </summary>
	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Zalsabex.Broker.Api.VoiceSearchParameters @this = (Zalsabex.Broker.Api.VoiceSearchParameters)obj;
		int num;
		// Tag 0 ends the object, which matches the final WriteFlexInt(0) in Serialize. For
		// example, the sequence 3, "x", 0 sets only Assistant and stops.
		while ((num = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			// The wire tag indexes props, and the entry's LocalId picks the case, so the sender's
			// numbering is translated before the switch. A tag of props.Length or larger throws
			// IndexOutOfRangeException.
			Zalsabex.Broker.Remoting.PropertyMapping propertyMapping = props[num];
			switch (propertyMapping.LocalId)
			{
				case 1: @this.ProfileId = Zalsabex.Broker.Remoting.RemotingUtils.ReadSooid(r, ref pos); break;
				case 2: @this.IncludeHiddenItems = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
				case 3: @this.Assistant = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 4: @this.MediaName = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 5: @this.ArtistName = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 6: @this.AlbumName = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				// GetObject decodes a nested object and returns it as object, so it is cast to the
				// list type. The cast throws InvalidCastException if the nested object is of
				// another type.
				case 7: @this.GenreNames = (Zalsabex.Broker.Api.DataList<string>)_cx.GetObject(r, ref pos); break;
				case 8: @this.MoodNames = (Zalsabex.Broker.Api.DataList<string>)_cx.GetObject(r, ref pos); break;
				case 9: @this.MediaType = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 10: @this.SortOrder = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 11: @this.ResultCount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
				case 12: @this.UiLanguage = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				// Skip still has to advance pos past the unknown value, or the next ReadFlexInt
				// would read value bytes as a tag and misalign the rest of the object.
				default: propertyMapping.Skip(r, ref pos); break;
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream)
	{
		Zalsabex.Broker.Api.VoiceSearchParameters @this = (Zalsabex.Broker.Api.VoiceSearchParameters)obj;
		// A property is written only when it differs from its default, so an unset field costs no
		// bytes. With ProfileId set, Assistant = "x" and all else default, the output is 1, sooid,
		// 3, "x", 0.
		if (@this.ProfileId != default(System.Sooid)) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(@this.ProfileId, stream); }
		// False is never written, so a reader cannot tell an explicit false from an absent value.
		// Both leave the property false on a freshly created object.
		if (@this.IncludeHiddenItems != false) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(@this.IncludeHiddenItems, stream); }
		if (@this.Assistant != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(@this.Assistant, stream); }
		if (@this.MediaName != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(@this.MediaName, stream); }
		if (@this.ArtistName != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(@this.ArtistName, stream); }
		if (@this.AlbumName != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(@this.AlbumName, stream); }
		// Null lists are omitted. An empty, non-null list is still written as a nested object.
		if (@this.GenreNames != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream); _cx.PutObject(@this.GenreNames, stream, false); }
		if (@this.MoodNames != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream); _cx.PutObject(@this.MoodNames, stream, false); }
		if (@this.MediaType != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(@this.MediaType, stream); }
		if (@this.SortOrder != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(@this.SortOrder, stream); }
		// ResultCount 0 is omitted, so 0 and unset look the same on the wire. Negative values
		// differ from 0 and are written.
		if (@this.ResultCount != 0) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(@this.ResultCount, stream); }
		if (@this.UiLanguage != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(@this.UiLanguage, stream); }
		// The closing 0 tag is what ends the Populate loop on the other side. Without it the
		// reader would run into the next bytes.
		Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	/// <summary>
	/// No per-instance setup is needed when an object is bound, because the adapter keeps no state
	/// about it.
	/// </summary>
	public void Bind(object obj)
	{
	}

	public void Unbind(object obj)
	{
	}

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		// This type exposes no callable methods. Every call id is answered at once through the
		// callback with NotSupported, and the argument bytes and pos are left untouched.
		cb_result(Base.Status.NotSupported);
	}
}
/// <summary>
/// Uses the same tag-and-terminator scheme for eight properties, all primitives, so nothing here
/// goes through the remoting context.
/// </summary>
public class Eldelin_Broker_Api_SearchParameters_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

	public Eldelin_Broker_Api_SearchParameters_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new Zalsabex.Broker.Api.SearchParameters();
	}

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Zalsabex.Broker.Api.SearchParameters @this = (Zalsabex.Broker.Api.SearchParameters)obj;
		int num;
		// The loop runs until tag 0. A SearchParameters written by Serialize below ends with that
		// tag even when all eight properties are default.
		while ((num = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			// Tags are translated through props exactly as in the voice adapter. Local ids 1 to 8
			// belong to this type alone and do not match the voice adapter's ids.
			Zalsabex.Broker.Remoting.PropertyMapping propertyMapping = props[num];
			switch (propertyMapping.LocalId)
			{
				case 1: @this.ProfileId = Zalsabex.Broker.Remoting.RemotingUtils.ReadSooid(r, ref pos); break;
				case 2: @this.Terms = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 3: @this.MaxCount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
				case 4: @this.IncludeHidden = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
				case 5: @this.CancelKey = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 6: @this.IsInstantSearch = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
				case 7: @this.MaxTopResultCount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
				case 8: @this.RequestTimeoutInMs = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
				default: propertyMapping.Skip(r, ref pos); break;
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream)
	{
		Zalsabex.Broker.Api.SearchParameters @this = (Zalsabex.Broker.Api.SearchParameters)obj;
		if (@this.ProfileId != default(System.Sooid)) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(@this.ProfileId, stream); }
		// A null Terms is omitted. An empty string is non-null, so it is written.
		if (@this.Terms != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(@this.Terms, stream); }
		if (@this.MaxCount != 0) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(@this.MaxCount, stream); }
		if (@this.IncludeHidden != false) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(@this.IncludeHidden, stream); }
		if (@this.CancelKey != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(@this.CancelKey, stream); }
		// IsInstantSearch is written only when true, giving tag 6 followed by the boolean.
		if (@this.IsInstantSearch != false) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(@this.IsInstantSearch, stream); }
		if (@this.MaxTopResultCount != 0) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(@this.MaxTopResultCount, stream); }
		// A timeout of 0 is not written, so the receiver sees the property's default instead of an
		// explicit zero.
		if (@this.RequestTimeoutInMs != 0) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(@this.RequestTimeoutInMs, stream); }
		// This closes the object even when nothing above was written. In that case the whole
		// output is the single tag 0.
		Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj)
	{
	}

	public void Unbind(object obj)
	{
	}

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
/// <summary>
/// Follows the same scheme with six properties. Tags 1 to 5 carry the same property names as
/// SearchParameters, but tag 6 here is RequestTimeoutInMs, whereas in SearchParameters tag 6 is
/// IsInstantSearch.
/// </summary>
public class Eldelin_Broker_Api_AutocompleteParameters_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

	public Eldelin_Broker_Api_AutocompleteParameters_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new Zalsabex.Broker.Api.AutocompleteParameters();
	}

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Zalsabex.Broker.Api.AutocompleteParameters @this = (Zalsabex.Broker.Api.AutocompleteParameters)obj;
		int num;
		while ((num = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			// The lookup goes through this type's own props table, so ids of the same number in
			// other adapters have no bearing here.
			Zalsabex.Broker.Remoting.PropertyMapping propertyMapping = props[num];
			switch (propertyMapping.LocalId)
			{
				case 1: @this.ProfileId = Zalsabex.Broker.Remoting.RemotingUtils.ReadSooid(r, ref pos); break;
				case 2: @this.Terms = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 3: @this.MaxCount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
				case 4: @this.IncludeHidden = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
				case 5: @this.CancelKey = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				// Local id 6 maps to the timeout in this type. A value read under a different
				// type's id 6 would not fit this case.
				case 6: @this.RequestTimeoutInMs = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
				default: propertyMapping.Skip(r, ref pos); break;
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream)
	{
		Zalsabex.Broker.Api.AutocompleteParameters @this = (Zalsabex.Broker.Api.AutocompleteParameters)obj;
		if (@this.ProfileId != default(System.Sooid)) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteSooid(@this.ProfileId, stream); }
		if (@this.Terms != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(@this.Terms, stream); }
		if (@this.MaxCount != 0) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(@this.MaxCount, stream); }
		if (@this.IncludeHidden != false) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(@this.IncludeHidden, stream); }
		if (@this.CancelKey != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(@this.CancelKey, stream); }
		// 0 is omitted as in the other adapters. A receiver that reads no tag 6 keeps the
		// property's default.
		if (@this.RequestTimeoutInMs != 0) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(@this.RequestTimeoutInMs, stream); }
		Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj)
	{
	}

	public void Unbind(object obj)
	{
	}

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
/// <summary>
/// Carries a byte payload and a file extension string. Both are reference types, so presence on the
/// wire depends only on null checks.
/// </summary>
public class Eldelin_Broker_Api_DumpToExcelResult_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

	public Eldelin_Broker_Api_DumpToExcelResult_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new Zalsabex.Broker.Api.DumpToExcelResult();
	}

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Zalsabex.Broker.Api.DumpToExcelResult @this = (Zalsabex.Broker.Api.DumpToExcelResult)obj;
		int num;
		while ((num = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Zalsabex.Broker.Remoting.PropertyMapping propertyMapping = props[num];
			switch (propertyMapping.LocalId)
			{
				// ReadByteArray returns the payload as an array and advances pos past its bytes.
				case 1: @this.Data = Zalsabex.Broker.Remoting.RemotingUtils.ReadByteArray(r, ref pos); break;
				case 2: @this.FileExtension = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				default: propertyMapping.Skip(r, ref pos); break;
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream)
	{
		Zalsabex.Broker.Api.DumpToExcelResult @this = (Zalsabex.Broker.Api.DumpToExcelResult)obj;
		// Only a null Data is omitted. A zero-length array is non-null, so it is written, and a
		// reader can tell an empty payload from a missing one.
		if (@this.Data != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteByteArray(@this.Data, stream); }
		if (@this.FileExtension != null) { Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream); Zalsabex.Broker.Remoting.RemotingUtils.WriteString(@this.FileExtension, stream); }
		// With both properties null, the object serialises to just this terminator.
		Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj)
	{
	}

	public void Unbind(object obj)
	{
	}

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
