public class Eldelin_Broker_Api_VoiceSearchParameters_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
	private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

	public Eldelin_Broker_Api_VoiceSearchParameters_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	/// <summary>
	/// oid is not used. Every call returns a fresh instance, so fields missing from the stream keep
	/// whatever the parameterless constructor set.
	/// </summary>
	public object Create(long oid)
	{
		return new Eldelin.Broker.Api.VoiceSearchParameters();
	}

	/// <summary>
	/// The initial flag is not consulted. The same tag loop runs whether or not this is the
	/// object's first population.
	/// </summary>
	public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Eldelin.Broker.Api.VoiceSearchParameters @this = (Eldelin.Broker.Api.VoiceSearchParameters)obj;
		int num;
		// Reads tag/value pairs until a tag of 0, the terminator Serialize writes. The tag indexes
		// props, which maps the sender's numbering to a LocalId. A tag past the end of props
		// throws IndexOutOfRangeException instead of being skipped.
		while ((num = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Eldelin.Broker.Remoting.PropertyMapping propertyMapping = props[num];
			switch (propertyMapping.LocalId)
			{
				case 1: @this.ProfileId = Eldelin.Broker.Remoting.RemotingUtils.ReadSooid(r, ref pos); break;
				case 2: @this.IncludeHiddenItems = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
				case 3: @this.Assistant = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 4: @this.MediaName = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 5: @this.ArtistName = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 6: @this.AlbumName = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				// The cast throws InvalidCastException if the context yields an object that is not
				// a DataList<string>.
				case 7: @this.GenreNames = (Eldelin.Broker.Api.DataList<string>)_cx.GetObject(r, ref pos); break;
				case 8: @this.MoodNames = (Eldelin.Broker.Api.DataList<string>)_cx.GetObject(r, ref pos); break;
				case 9: @this.MediaType = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 10: @this.SortOrder = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 11: @this.ResultCount = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
				case 12: @this.UiLanguage = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				// Tags whose mapping has no LocalId known here are stepped over by the mapping
				// itself. This lets a sender with extra fields still be read. Without the Skip,
				// pos would land inside the unknown value and every later tag would be misread.
				default: propertyMapping.Skip(r, ref pos); break;
			}
		}
	}

	/// <summary>
	/// Each field is written as its local id followed by its value, and a 0 ends the record. A
	/// field is left out when it holds its type's default (default Sooid, false, 0 or null). So a
	/// record with every field at default is the single terminator byte pair of WriteFlexInt(0).
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream)
	{
		Eldelin.Broker.Api.VoiceSearchParameters @this = (Eldelin.Broker.Api.VoiceSearchParameters)obj;
		if (@this.ProfileId != default(System.Sooid)) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteSooid(@this.ProfileId, stream); }
		// Only true is sent. An absent tag means the receiver keeps its constructor value, which
		// is the same as false only if the constructor leaves it false.
		if (@this.IncludeHiddenItems != false) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteBoolean(@this.IncludeHiddenItems, stream); }
		// The test is for null only, so an empty string is still written. The receiver can
		// therefore tell "" apart from an absent value.
		if (@this.Assistant != null) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteString(@this.Assistant, stream); }
		if (@this.MediaName != null) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteString(@this.MediaName, stream); }
		if (@this.ArtistName != null) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteString(@this.ArtistName, stream); }
		if (@this.AlbumName != null) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteString(@this.AlbumName, stream); }
		// The list goes through the context rather than RemotingUtils, so its encoding is whatever
		// the context uses for that object type. Populate reads it back with GetObject.
		if (@this.GenreNames != null) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream); _cx.PutObject(@this.GenreNames, stream, false); }
		if (@this.MoodNames != null) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream); _cx.PutObject(@this.MoodNames, stream, false); }
		if (@this.MediaType != null) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteString(@this.MediaType, stream); }
		if (@this.SortOrder != null) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteString(@this.SortOrder, stream); }
		// A ResultCount of 0 is never sent. The receiver then keeps its constructor value, so a
		// nonzero constructor default cannot be overridden with 0 over the wire.
		if (@this.ResultCount != 0) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(@this.ResultCount, stream); }
		if (@this.UiLanguage != null) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteString(@this.UiLanguage, stream); }
		Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	/// <summary>
	/// No per-instance state is kept, so there is nothing to attach or release.
	/// </summary>
	public void Bind(object obj)
	{
	}

	public void Unbind(object obj)
	{
	}

	/// <summary>
	/// Every method call is answered with NotSupported, so these objects carry data only.
	/// </summary>
	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
public class Eldelin_Broker_Api_SearchParameters_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
	private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

	public Eldelin_Broker_Api_SearchParameters_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new Eldelin.Broker.Api.SearchParameters();
	}

	/// <summary>
	/// Uses the same tag loop and terminator as the voice adapter. Ids 1–8 here are this type's own
	/// local ids and are unrelated to the voice parameter ids.
	/// </summary>
	public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Eldelin.Broker.Api.SearchParameters @this = (Eldelin.Broker.Api.SearchParameters)obj;
		int num;
		while ((num = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Eldelin.Broker.Remoting.PropertyMapping propertyMapping = props[num];
			switch (propertyMapping.LocalId)
			{
				case 1: @this.ProfileId = Eldelin.Broker.Remoting.RemotingUtils.ReadSooid(r, ref pos); break;
				case 2: @this.Terms = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 3: @this.MaxCount = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
				case 4: @this.IncludeHidden = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
				case 5: @this.CancelKey = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 6: @this.IsInstantSearch = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
				case 7: @this.MaxTopResultCount = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
				case 8: @this.RequestTimeoutInMs = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
				default: propertyMapping.Skip(r, ref pos); break;
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream)
	{
		Eldelin.Broker.Api.SearchParameters @this = (Eldelin.Broker.Api.SearchParameters)obj;
		if (@this.ProfileId != default(System.Sooid)) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteSooid(@this.ProfileId, stream); }
		if (@this.Terms != null) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteString(@this.Terms, stream); }
		// As with the other numeric fields, 0 is treated as unset and not sent. The receiver keeps
		// its constructor value for MaxCount.
		if (@this.MaxCount != 0) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(@this.MaxCount, stream); }
		if (@this.IncludeHidden != false) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteBoolean(@this.IncludeHidden, stream); }
		if (@this.CancelKey != null) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteString(@this.CancelKey, stream); }
		if (@this.IsInstantSearch != false) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteBoolean(@this.IsInstantSearch, stream); }
		if (@this.MaxTopResultCount != 0) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(@this.MaxTopResultCount, stream); }
		// A timeout of 0 is not sent, so the receiver cannot be told "0 ms". It keeps its own
		// constructor value instead.
		if (@this.RequestTimeoutInMs != 0) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(@this.RequestTimeoutInMs, stream); }
		Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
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
public class Eldelin_Broker_Api_AutocompleteParameters_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
	private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

	public Eldelin_Broker_Api_AutocompleteParameters_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new Eldelin.Broker.Api.AutocompleteParameters();
	}

	/// <summary>
	/// The numbering is like SearchParameters up to id 5, but RequestTimeoutInMs is id 6 here, not
	/// 8. The two tables must not be merged.
	/// </summary>
	public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Eldelin.Broker.Api.AutocompleteParameters @this = (Eldelin.Broker.Api.AutocompleteParameters)obj;
		int num;
		while ((num = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Eldelin.Broker.Remoting.PropertyMapping propertyMapping = props[num];
			switch (propertyMapping.LocalId)
			{
				case 1: @this.ProfileId = Eldelin.Broker.Remoting.RemotingUtils.ReadSooid(r, ref pos); break;
				case 2: @this.Terms = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 3: @this.MaxCount = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
				case 4: @this.IncludeHidden = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
				case 5: @this.CancelKey = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				case 6: @this.RequestTimeoutInMs = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
				default: propertyMapping.Skip(r, ref pos); break;
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream)
	{
		Eldelin.Broker.Api.AutocompleteParameters @this = (Eldelin.Broker.Api.AutocompleteParameters)obj;
		if (@this.ProfileId != default(System.Sooid)) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteSooid(@this.ProfileId, stream); }
		if (@this.Terms != null) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteString(@this.Terms, stream); }
		if (@this.MaxCount != 0) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(@this.MaxCount, stream); }
		if (@this.IncludeHidden != false) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteBoolean(@this.IncludeHidden, stream); }
		if (@this.CancelKey != null) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteString(@this.CancelKey, stream); }
		if (@this.RequestTimeoutInMs != 0) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(@this.RequestTimeoutInMs, stream); }
		Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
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
public class Eldelin_Broker_Api_DumpToExcelResult_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
	private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

	public Eldelin_Broker_Api_DumpToExcelResult_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new Eldelin.Broker.Api.DumpToExcelResult();
	}

	public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Eldelin.Broker.Api.DumpToExcelResult @this = (Eldelin.Broker.Api.DumpToExcelResult)obj;
		int num;
		while ((num = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Eldelin.Broker.Remoting.PropertyMapping propertyMapping = props[num];
			switch (propertyMapping.LocalId)
			{
				// Reads the byte array through RemotingUtils rather than the context, unlike the
				// DataList fields.
				case 1: @this.Data = Eldelin.Broker.Remoting.RemotingUtils.ReadByteArray(r, ref pos); break;
				case 2: @this.FileExtension = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos); break;
				default: propertyMapping.Skip(r, ref pos); break;
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream)
	{
		Eldelin.Broker.Api.DumpToExcelResult @this = (Eldelin.Broker.Api.DumpToExcelResult)obj;
		// Only a null Data is left out. An empty array is still written and reads back as a
		// non-null, zero-length array.
		if (@this.Data != null) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteByteArray(@this.Data, stream); }
		if (@this.FileExtension != null) { Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream); Eldelin.Broker.Remoting.RemotingUtils.WriteString(@this.FileExtension, stream); }
		Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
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
