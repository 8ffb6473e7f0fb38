public class Eldelin_Broker_Api_Description_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_Description_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new global::Zalsabex.Broker.Api.Description();
	}

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Zalsabex.Broker.Api.Description d = (Zalsabex.Broker.Api.Description)obj;
		int property_id;
		while ((property_id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Zalsabex.Broker.Remoting.PropertyMapping m = props[property_id];
			switch (m.LocalId)
			{
				case 1:
				{
					d.Text = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					break;
				}

				case 2:
				{
					d.Author = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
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
		Zalsabex.Broker.Api.Description d = (Zalsabex.Broker.Api.Description)obj;
		if (d.Text != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(d.Text, stream);
		}
		
		if (d.Author != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(d.Author, stream);
		}
		
		Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
// End of Eldelin_Broker_Api_Description_Adapter


public class Eldelin_Broker_Api_PerformerAlbumQueryCriteria_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_PerformerAlbumQueryCriteria_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new global::Zalsabex.Broker.Api.PerformerAlbumQueryCriteria();
	}

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Zalsabex.Broker.Api.PerformerAlbumQueryCriteria d = (Zalsabex.Broker.Api.PerformerAlbumQueryCriteria)obj;
		int property_id;
		while ((property_id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Zalsabex.Broker.Remoting.PropertyMapping m = props[property_id];
			switch (m.LocalId)
			{
				case 1:
				{
					d.Ordering = (Zalsabex.Broker.Api.AlbumQueryOrdering)_cx.GetObject(r, ref pos);
					break;
				}

				case 2:
				{
					d.IncludeHidden = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
					break;
				}

				case 3:
				{
					d.ExcludeIsInLibrary = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
					break;
				}

				case 4:
				{
					Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					var count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					d.LanguagePreferences = new System.Collections.Generic.List<string>(System.Math.Max(0, System.Math.Min(count, r.Length - pos)));
					for (int i = 0; i < count; i++)
					{
					    var tmp = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					    d.LanguagePreferences.Add(tmp);
					}
					break;
				}

				case 5:
				{
					d.UiLanguage = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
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
		Zalsabex.Broker.Api.PerformerAlbumQueryCriteria d = (Zalsabex.Broker.Api.PerformerAlbumQueryCriteria)obj;
		if (d.Ordering != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject((object) d.Ordering, stream, false);
		}
		
		if (d.IncludeHidden)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(d.IncludeHidden, stream);
		}
		
		if (d.ExcludeIsInLibrary)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(d.ExcludeIsInLibrary, stream);
		}
		
		if (d.LanguagePreferences != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
			int before = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(d.LanguagePreferences.Count, stream);
			foreach (var item in d.LanguagePreferences)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteString(item, stream);
			}
			Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, before);
		}
		
		if (d.UiLanguage != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(d.UiLanguage, stream);
		}
		
		Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
// End of Eldelin_Broker_Api_PerformerAlbumQueryCriteria_Adapter


public class Eldelin_Broker_Api_PerformerWorkQueryCriteria_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_PerformerWorkQueryCriteria_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new global::Zalsabex.Broker.Api.PerformerWorkQueryCriteria();
	}

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Zalsabex.Broker.Api.PerformerWorkQueryCriteria d = (Zalsabex.Broker.Api.PerformerWorkQueryCriteria)obj;
		int property_id;
		while ((property_id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Zalsabex.Broker.Remoting.PropertyMapping m = props[property_id];
			switch (m.LocalId)
			{
				case 1:
				{
					d.Ordering = (Zalsabex.Broker.Api.WorkQueryOrdering)_cx.GetObject(r, ref pos);
					break;
				}

				case 2:
				{
					d.TextFilter = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					break;
				}

				case 3:
				{
					Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					var count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					d.LanguagePreferences = new System.Collections.Generic.List<string>(System.Math.Max(0, System.Math.Min(count, r.Length - pos)));
					for (int i = 0; i < count; i++)
					{
					    var tmp = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					    d.LanguagePreferences.Add(tmp);
					}
					break;
				}

				case 4:
				{
					d.UiLanguage = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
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
		Zalsabex.Broker.Api.PerformerWorkQueryCriteria d = (Zalsabex.Broker.Api.PerformerWorkQueryCriteria)obj;
		if (d.Ordering != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject((object) d.Ordering, stream, false);
		}
		
		if (d.TextFilter != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(d.TextFilter, stream);
		}
		
		if (d.LanguagePreferences != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
			int before = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(d.LanguagePreferences.Count, stream);
			foreach (var item in d.LanguagePreferences)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteString(item, stream);
			}
			Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, before);
		}
		
		if (d.UiLanguage != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(d.UiLanguage, stream);
		}
		
		Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
// End of Eldelin_Broker_Api_PerformerWorkQueryCriteria_Adapter


public class Eldelin_Broker_Api_WorkPerformanceQueryCriteria_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_WorkPerformanceQueryCriteria_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new global::Zalsabex.Broker.Api.WorkPerformanceQueryCriteria();
	}

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Zalsabex.Broker.Api.WorkPerformanceQueryCriteria d = (Zalsabex.Broker.Api.WorkPerformanceQueryCriteria)obj;
		int property_id;
		while ((property_id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Zalsabex.Broker.Remoting.PropertyMapping m = props[property_id];
			switch (m.LocalId)
			{
				case 1:
				{
					d.UiLanguage = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					break;
				}

				case 2:
				{
					d.Ordering = (Zalsabex.Broker.Api.PerformanceQueryOrdering)_cx.GetObject(r, ref pos);
					break;
				}

				case 3:
				{
					d.IncludeHidden = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
					break;
				}

				case 4:
				{
					d.TextFilter = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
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
		Zalsabex.Broker.Api.WorkPerformanceQueryCriteria d = (Zalsabex.Broker.Api.WorkPerformanceQueryCriteria)obj;
		if (d.UiLanguage != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(d.UiLanguage, stream);
		}
		
		if (d.Ordering != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
			_cx.PutObject((object) d.Ordering, stream, false);
		}
		
		if (d.IncludeHidden)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(d.IncludeHidden, stream);
		}
		
		if (d.TextFilter != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(d.TextFilter, stream);
		}
		
		Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
// End of Eldelin_Broker_Api_WorkPerformanceQueryCriteria_Adapter


public class Eldelin_Broker_Api_WorkCounts_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_WorkCounts_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new global::Zalsabex.Broker.Api.WorkCounts();
	}

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Zalsabex.Broker.Api.WorkCounts d = (Zalsabex.Broker.Api.WorkCounts)obj;
		int property_id;
		while ((property_id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Zalsabex.Broker.Remoting.PropertyMapping m = props[property_id];
			switch (m.LocalId)
			{
				case 1:
				{
					d.Work = (Zalsabex.Broker.Api.WorkLite)_cx.GetObject(r, ref pos);
					break;
				}

				case 2:
				{
					d.LibraryCount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					break;
				}

				case 3:
				{
					d.TotalCount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					break;
				}

				case 4:
				{
					d.LibraryCompleteCount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					break;
				}

				case 5:
				{
					d.TotalCompleteCount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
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
		Zalsabex.Broker.Api.WorkCounts d = (Zalsabex.Broker.Api.WorkCounts)obj;
		if (d.Work != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject((object) d.Work, stream, false);
		}
		
		if (d.LibraryCount != 0)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(d.LibraryCount, stream);
		}
		
		if (d.TotalCount != 0)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(d.TotalCount, stream);
		}
		
		if (d.LibraryCompleteCount != 0)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(d.LibraryCompleteCount, stream);
		}
		
		if (d.TotalCompleteCount != 0)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(d.TotalCompleteCount, stream);
		}
		
		Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
// End of Eldelin_Broker_Api_WorkCounts_Adapter


public class Eldelin_Broker_Api_ContentLocation_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_ContentLocation_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new global::Zalsabex.Broker.Api.ContentLocation();
	}

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Zalsabex.Broker.Api.ContentLocation d = (Zalsabex.Broker.Api.ContentLocation)obj;
		int property_id;
		while ((property_id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Zalsabex.Broker.Remoting.PropertyMapping m = props[property_id];
			switch (m.LocalId)
			{
				case 1:
				{
					d.LocationId = Zalsabex.Broker.Remoting.RemotingUtils.ReadGuid(r, ref pos);
					break;
				}

				case 2:
				{
					d.RelativePath = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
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
		Zalsabex.Broker.Api.ContentLocation d = (Zalsabex.Broker.Api.ContentLocation)obj;
		if (d.LocationId != default(System.Guid))
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteGuid(d.LocationId, stream);
		}
		
		if (d.RelativePath != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(d.RelativePath, stream);
		}
		
		Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
// End of Eldelin_Broker_Api_ContentLocation_Adapter


public class Eldelin_Broker_Api_AlternateAlbumVersions_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_AlternateAlbumVersions_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new global::Zalsabex.Broker.Api.AlternateAlbumVersions();
	}

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Zalsabex.Broker.Api.AlternateAlbumVersions d = (Zalsabex.Broker.Api.AlternateAlbumVersions)obj;
		int property_id;
		while ((property_id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Zalsabex.Broker.Remoting.PropertyMapping m = props[property_id];
			switch (m.LocalId)
			{
				case 1:
				{
					d.LibraryGroupVersions = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlternateAlbumVersion>)_cx.GetObject(r, ref pos);
					break;
				}

				case 2:
				{
					d.LibraryOtherVersions = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlternateAlbumVersion>)_cx.GetObject(r, ref pos);
					break;
				}

				case 3:
				{
					d.StreamingVersions = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlternateAlbumVersion>)_cx.GetObject(r, ref pos);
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
		Zalsabex.Broker.Api.AlternateAlbumVersions d = (Zalsabex.Broker.Api.AlternateAlbumVersions)obj;
		if (d.LibraryGroupVersions != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject((object) d.LibraryGroupVersions, stream, false);
		}
		
		if (d.LibraryOtherVersions != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
			_cx.PutObject((object) d.LibraryOtherVersions, stream, false);
		}
		
		if (d.StreamingVersions != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
			_cx.PutObject((object) d.StreamingVersions, stream, false);
		}
		
		Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
// End of Eldelin_Broker_Api_AlternateAlbumVersions_Adapter


public class Eldelin_Broker_Api_AlternateAlbumVersion_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_AlternateAlbumVersion_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new global::Zalsabex.Broker.Api.AlternateAlbumVersion();
	}

	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Zalsabex.Broker.Api.AlternateAlbumVersion d = (Zalsabex.Broker.Api.AlternateAlbumVersion)obj;
		int property_id;
		while ((property_id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			Zalsabex.Broker.Remoting.PropertyMapping m = props[property_id];
			switch (m.LocalId)
			{
				case 1:
				{
					d.Album = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(r, ref pos);
					break;
				}

				case 2:
				{
					d.Version = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					break;
				}

				case 3:
				{
					d.TrackCount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					break;
				}

				case 4:
				{
					Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					var count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					d.Formats = new System.Collections.Generic.List<string>(System.Math.Max(0, System.Math.Min(count, r.Length - pos)));
					for (int i = 0; i < count; i++)
					{
					    var tmp = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
					    d.Formats.Add(tmp);
					}
					break;
				}

				case 5:
				{
					Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					var count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					d.ContentSources = new System.Collections.Generic.List<Zalsabex.Broker.Api.MediaSource>(System.Math.Max(0, System.Math.Min(count, r.Length - pos)));
					for (int i = 0; i < count; i++)
					{
					    Zalsabex.Broker.Api.MediaSource tmp = (global::Zalsabex.Broker.Api.MediaSource)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					    d.ContentSources.Add(tmp);
					}
					break;
				}

				case 6:
				{
					Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					var count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
					d.ContentLocations = new System.Collections.Generic.List<Zalsabex.Broker.Api.ContentLocation>(System.Math.Max(0, System.Math.Min(count, r.Length - pos)));
					for (int i = 0; i < count; i++)
					{
					    Zalsabex.Broker.Api.ContentLocation tmp = (Zalsabex.Broker.Api.ContentLocation)_cx.GetObject(r, ref pos);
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
		Zalsabex.Broker.Api.AlternateAlbumVersion d = (Zalsabex.Broker.Api.AlternateAlbumVersion)obj;
		if (d.Album != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject((object) d.Album, stream, false);
		}
		
		if (d.Version != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(d.Version, stream);
		}
		
		if (d.TrackCount != 0)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(d.TrackCount, stream);
		}
		
		if (d.Formats != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
			int before = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(d.Formats.Count, stream);
			foreach (var item in d.Formats)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteString(item, stream);
			}
			Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, before);
		}
		
		if (d.ContentSources != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
			int before = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(d.ContentSources.Count, stream);
			foreach (var item in d.ContentSources)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)item, stream);
			}
			Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, before);
		}
		
		if (d.ContentLocations != null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
			int before = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(d.ContentLocations.Count, stream);
			foreach (var item in d.ContentLocations)
			{
				_cx.PutObject((object) item, stream, false);
			}
			Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, before);
		}
		
		Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }

	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
// End of Eldelin_Broker_Api_AlternateAlbumVersion_Adapter
