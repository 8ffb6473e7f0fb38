public class Eldelin_Broker_Api_Description_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
	readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_Description_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new global::Eldelin.Broker.Api.Description();
	}

	public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Eldelin.Broker.Api.Description d = (Eldelin.Broker.Api.Description)obj;
		int property_id;
		while ((property_id = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Eldelin.Broker.Remoting.PropertyMapping m = props[property_id];
			switch (m.LocalId)
			{
				case 1:
				{
					d.Text = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					break;
				}

				case 2:
				{
					d.Author = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					break;
				}

				default:
				{
					m.Skip(r, ref pos);
					break;
				}
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream)
	{
		Eldelin.Broker.Api.Description d = (Eldelin.Broker.Api.Description)obj;
		if (d.Text != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteString(d.Text, stream);
		}
		
		if (d.Author != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteString(d.Author, stream);
		}
		
		Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
// End of Eldelin_Broker_Api_Description_Adapter


public class Eldelin_Broker_Api_PerformerAlbumQueryCriteria_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
	readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_PerformerAlbumQueryCriteria_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new global::Eldelin.Broker.Api.PerformerAlbumQueryCriteria();
	}

	public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Eldelin.Broker.Api.PerformerAlbumQueryCriteria d = (Eldelin.Broker.Api.PerformerAlbumQueryCriteria)obj;
		int property_id;
		while ((property_id = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Eldelin.Broker.Remoting.PropertyMapping m = props[property_id];
			switch (m.LocalId)
			{
				case 1:
				{
					d.Ordering = (Eldelin.Broker.Api.AlbumQueryOrdering)_cx.GetObject(r, ref pos);
					break;
				}

				case 2:
				{
					d.IncludeHidden = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
					break;
				}

				case 3:
				{
					d.ExcludeIsInLibrary = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
					break;
				}

				case 4:
				{
					Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					var count = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					d.LanguagePreferences = new System.Collections.Generic.List<string>(System.Math.Max(0, System.Math.Min(count, r.Length - pos)));
					for (int i = 0; i < count; i++)
					{
					    var tmp = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					    d.LanguagePreferences.Add(tmp);
					}
					break;
				}

				case 5:
				{
					d.UiLanguage = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					break;
				}

				default:
				{
					m.Skip(r, ref pos);
					break;
				}
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream)
	{
		Eldelin.Broker.Api.PerformerAlbumQueryCriteria d = (Eldelin.Broker.Api.PerformerAlbumQueryCriteria)obj;
		if (d.Ordering != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject((object) d.Ordering, stream, false);
		}
		
		if (d.IncludeHidden)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteBoolean(d.IncludeHidden, stream);
		}
		
		if (d.ExcludeIsInLibrary)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteBoolean(d.ExcludeIsInLibrary, stream);
		}
		
		if (d.LanguagePreferences != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
			int before = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(d.LanguagePreferences.Count, stream);
			foreach (var item in d.LanguagePreferences)
			{
				Eldelin.Broker.Remoting.RemotingUtils.WriteString(item, stream);
			}
			Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, before);
		}
		
		if (d.UiLanguage != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteString(d.UiLanguage, stream);
		}
		
		Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
// End of Eldelin_Broker_Api_PerformerAlbumQueryCriteria_Adapter


public class Eldelin_Broker_Api_PerformerWorkQueryCriteria_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
	readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_PerformerWorkQueryCriteria_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new global::Eldelin.Broker.Api.PerformerWorkQueryCriteria();
	}

	public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Eldelin.Broker.Api.PerformerWorkQueryCriteria d = (Eldelin.Broker.Api.PerformerWorkQueryCriteria)obj;
		int property_id;
		while ((property_id = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Eldelin.Broker.Remoting.PropertyMapping m = props[property_id];
			switch (m.LocalId)
			{
				case 1:
				{
					d.Ordering = (Eldelin.Broker.Api.WorkQueryOrdering)_cx.GetObject(r, ref pos);
					break;
				}

				case 2:
				{
					d.TextFilter = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					break;
				}

				case 3:
				{
					Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					var count = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					d.LanguagePreferences = new System.Collections.Generic.List<string>(System.Math.Max(0, System.Math.Min(count, r.Length - pos)));
					for (int i = 0; i < count; i++)
					{
					    var tmp = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					    d.LanguagePreferences.Add(tmp);
					}
					break;
				}

				case 4:
				{
					d.UiLanguage = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					break;
				}

				default:
				{
					m.Skip(r, ref pos);
					break;
				}
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream)
	{
		Eldelin.Broker.Api.PerformerWorkQueryCriteria d = (Eldelin.Broker.Api.PerformerWorkQueryCriteria)obj;
		if (d.Ordering != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject((object) d.Ordering, stream, false);
		}
		
		if (d.TextFilter != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteString(d.TextFilter, stream);
		}
		
		if (d.LanguagePreferences != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
			int before = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(d.LanguagePreferences.Count, stream);
			foreach (var item in d.LanguagePreferences)
			{
				Eldelin.Broker.Remoting.RemotingUtils.WriteString(item, stream);
			}
			Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, before);
		}
		
		if (d.UiLanguage != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteString(d.UiLanguage, stream);
		}
		
		Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
// End of Eldelin_Broker_Api_PerformerWorkQueryCriteria_Adapter


public class Eldelin_Broker_Api_WorkPerformanceQueryCriteria_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
	readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_WorkPerformanceQueryCriteria_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new global::Eldelin.Broker.Api.WorkPerformanceQueryCriteria();
	}

	public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Eldelin.Broker.Api.WorkPerformanceQueryCriteria d = (Eldelin.Broker.Api.WorkPerformanceQueryCriteria)obj;
		int property_id;
		while ((property_id = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Eldelin.Broker.Remoting.PropertyMapping m = props[property_id];
			switch (m.LocalId)
			{
				case 1:
				{
					d.UiLanguage = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					break;
				}

				case 2:
				{
					d.Ordering = (Eldelin.Broker.Api.PerformanceQueryOrdering)_cx.GetObject(r, ref pos);
					break;
				}

				case 3:
				{
					d.IncludeHidden = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
					break;
				}

				case 4:
				{
					d.TextFilter = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					break;
				}

				default:
				{
					m.Skip(r, ref pos);
					break;
				}
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream)
	{
		Eldelin.Broker.Api.WorkPerformanceQueryCriteria d = (Eldelin.Broker.Api.WorkPerformanceQueryCriteria)obj;
		if (d.UiLanguage != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteString(d.UiLanguage, stream);
		}
		
		if (d.Ordering != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
			_cx.PutObject((object) d.Ordering, stream, false);
		}
		
		if (d.IncludeHidden)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteBoolean(d.IncludeHidden, stream);
		}
		
		if (d.TextFilter != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteString(d.TextFilter, stream);
		}
		
		Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
// End of Eldelin_Broker_Api_WorkPerformanceQueryCriteria_Adapter


public class Eldelin_Broker_Api_WorkCounts_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
	readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_WorkCounts_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new global::Eldelin.Broker.Api.WorkCounts();
	}

	public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Eldelin.Broker.Api.WorkCounts d = (Eldelin.Broker.Api.WorkCounts)obj;
		int property_id;
		while ((property_id = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Eldelin.Broker.Remoting.PropertyMapping m = props[property_id];
			switch (m.LocalId)
			{
				case 1:
				{
					d.Work = (Eldelin.Broker.Api.WorkLite)_cx.GetObject(r, ref pos);
					break;
				}

				case 2:
				{
					d.LibraryCount = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					break;
				}

				case 3:
				{
					d.TotalCount = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					break;
				}

				case 4:
				{
					d.LibraryCompleteCount = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					break;
				}

				case 5:
				{
					d.TotalCompleteCount = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					break;
				}

				default:
				{
					m.Skip(r, ref pos);
					break;
				}
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream)
	{
		Eldelin.Broker.Api.WorkCounts d = (Eldelin.Broker.Api.WorkCounts)obj;
		if (d.Work != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject((object) d.Work, stream, false);
		}
		
		if (d.LibraryCount != 0)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(d.LibraryCount, stream);
		}
		
		if (d.TotalCount != 0)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(d.TotalCount, stream);
		}
		
		if (d.LibraryCompleteCount != 0)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(d.LibraryCompleteCount, stream);
		}
		
		if (d.TotalCompleteCount != 0)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(d.TotalCompleteCount, stream);
		}
		
		Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
// End of Eldelin_Broker_Api_WorkCounts_Adapter


public class Eldelin_Broker_Api_ContentLocation_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
	readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_ContentLocation_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new global::Eldelin.Broker.Api.ContentLocation();
	}

	public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Eldelin.Broker.Api.ContentLocation d = (Eldelin.Broker.Api.ContentLocation)obj;
		int property_id;
		while ((property_id = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Eldelin.Broker.Remoting.PropertyMapping m = props[property_id];
			switch (m.LocalId)
			{
				case 1:
				{
					d.LocationId = Eldelin.Broker.Remoting.RemotingUtils.ReadGuid(r, ref pos);
					break;
				}

				case 2:
				{
					d.RelativePath = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					break;
				}

				default:
				{
					m.Skip(r, ref pos);
					break;
				}
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream)
	{
		Eldelin.Broker.Api.ContentLocation d = (Eldelin.Broker.Api.ContentLocation)obj;
		if (d.LocationId != default(System.Guid))
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteGuid(d.LocationId, stream);
		}
		
		if (d.RelativePath != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteString(d.RelativePath, stream);
		}
		
		Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
// End of Eldelin_Broker_Api_ContentLocation_Adapter


public class Eldelin_Broker_Api_AlternateAlbumVersions_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
	readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_AlternateAlbumVersions_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new global::Eldelin.Broker.Api.AlternateAlbumVersions();
	}

	public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Eldelin.Broker.Api.AlternateAlbumVersions d = (Eldelin.Broker.Api.AlternateAlbumVersions)obj;
		int property_id;
		while ((property_id = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Eldelin.Broker.Remoting.PropertyMapping m = props[property_id];
			switch (m.LocalId)
			{
				case 1:
				{
					d.LibraryGroupVersions = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.AlternateAlbumVersion>)_cx.GetObject(r, ref pos);
					break;
				}

				case 2:
				{
					d.LibraryOtherVersions = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.AlternateAlbumVersion>)_cx.GetObject(r, ref pos);
					break;
				}

				case 3:
				{
					d.StreamingVersions = (Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.AlternateAlbumVersion>)_cx.GetObject(r, ref pos);
					break;
				}

				default:
				{
					m.Skip(r, ref pos);
					break;
				}
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream)
	{
		Eldelin.Broker.Api.AlternateAlbumVersions d = (Eldelin.Broker.Api.AlternateAlbumVersions)obj;
		if (d.LibraryGroupVersions != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject((object) d.LibraryGroupVersions, stream, false);
		}
		
		if (d.LibraryOtherVersions != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
			_cx.PutObject((object) d.LibraryOtherVersions, stream, false);
		}
		
		if (d.StreamingVersions != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
			_cx.PutObject((object) d.StreamingVersions, stream, false);
		}
		
		Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
// End of Eldelin_Broker_Api_AlternateAlbumVersions_Adapter


public class Eldelin_Broker_Api_AlternateAlbumVersion_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
	readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_AlternateAlbumVersion_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new global::Eldelin.Broker.Api.AlternateAlbumVersion();
	}

	public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Eldelin.Broker.Api.AlternateAlbumVersion d = (Eldelin.Broker.Api.AlternateAlbumVersion)obj;
		int property_id;
		while ((property_id = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Eldelin.Broker.Remoting.PropertyMapping m = props[property_id];
			switch (m.LocalId)
			{
				case 1:
				{
					d.Album = (Eldelin.Broker.Api.AlbumLite)_cx.GetObject(r, ref pos);
					break;
				}

				case 2:
				{
					d.Version = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					break;
				}

				case 3:
				{
					d.TrackCount = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					break;
				}

				case 4:
				{
					Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					var count = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					d.Formats = new System.Collections.Generic.List<string>(System.Math.Max(0, System.Math.Min(count, r.Length - pos)));
					for (int i = 0; i < count; i++)
					{
					    var tmp = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					    d.Formats.Add(tmp);
					}
					break;
				}

				case 5:
				{
					Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					var count = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					d.ContentSources = new System.Collections.Generic.List<Eldelin.Broker.Api.MediaSource>(System.Math.Max(0, System.Math.Min(count, r.Length - pos)));
					for (int i = 0; i < count; i++)
					{
					    Eldelin.Broker.Api.MediaSource tmp = (global::Eldelin.Broker.Api.MediaSource)Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					    d.ContentSources.Add(tmp);
					}
					break;
				}

				case 6:
				{
					Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					var count = Eldelin.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					d.ContentLocations = new System.Collections.Generic.List<Eldelin.Broker.Api.ContentLocation>(System.Math.Max(0, System.Math.Min(count, r.Length - pos)));
					for (int i = 0; i < count; i++)
					{
					    Eldelin.Broker.Api.ContentLocation tmp = (Eldelin.Broker.Api.ContentLocation)_cx.GetObject(r, ref pos);
					    d.ContentLocations.Add(tmp);
					}
					break;
				}

				default:
				{
					m.Skip(r, ref pos);
					break;
				}
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream)
	{
		Eldelin.Broker.Api.AlternateAlbumVersion d = (Eldelin.Broker.Api.AlternateAlbumVersion)obj;
		if (d.Album != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject((object) d.Album, stream, false);
		}
		
		if (d.Version != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteString(d.Version, stream);
		}
		
		if (d.TrackCount != 0)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(d.TrackCount, stream);
		}
		
		if (d.Formats != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
			int before = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(d.Formats.Count, stream);
			foreach (var item in d.Formats)
			{
				Eldelin.Broker.Remoting.RemotingUtils.WriteString(item, stream);
			}
			Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, before);
		}
		
		if (d.ContentSources != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
			int before = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(d.ContentSources.Count, stream);
			foreach (var item in d.ContentSources)
			{
				Eldelin.Broker.Remoting.RemotingUtils.WriteInteger((int)item, stream);
			}
			Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, before);
		}
		
		if (d.ContentLocations != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
			int before = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(d.ContentLocations.Count, stream);
			foreach (var item in d.ContentLocations)
			{
				_cx.PutObject((object) item, stream, false);
			}
			Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, before);
		}
		
		Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
// End of Eldelin_Broker_Api_AlternateAlbumVersion_Adapter
