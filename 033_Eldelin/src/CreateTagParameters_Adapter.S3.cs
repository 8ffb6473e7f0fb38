public class Eldelin_Broker_Api_CreateTagParameters_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
	readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_CreateTagParameters_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
	{
		_cx= cx;
	}
	public object Create(long oid)
	{
		return new Eldelin.Broker.Api.CreateTagParameters();
	}
	public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial,byte[] r, ref int pos)
	{
		Eldelin.Broker.Api.CreateTagParameters h = (Eldelin.Broker.Api.CreateTagParameters)obj;
		int k;
		// Each field is a flex-int key followed by its value; key 0 ends the record, so an empty
		// record is a single 0.
		while((k= Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt(r,ref pos))!=0)
		{
			// The key indexes the props table, and dispatch uses its LocalId, so wire keys need
			// not match the local ids below.
			Eldelin.Broker.Remoting.PropertyMapping p= props[k];
			switch (p.LocalId)
			{
			case 1:
				h.Name = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
				break;
			case 2:
				h.Description = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
				break;
			case 3:
				h.Image = (Eldelin.Broker.Api.Image)_cx.GetObject(r, ref pos);
				break;
			case 4:
				h.Profile = (Eldelin.Broker.Api.Profile)_cx.GetObject(r, ref pos);
				break;
			case 5:
				h.AllowDuplicateName = Eldelin.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 6:
				h.Criteria = (Eldelin.Broker.Api.SmartTagCriteria)_cx.GetObject(r, ref pos);
				break;
			case 7:
				h.TagId = Eldelin.Broker.Remoting.RemotingUtils.ReadOptionalSooid(r, ref pos);
				break;
			// Keys with an unknown LocalId are skipped by their mapping, so records with extra
			// fields still parse.
			default:
				p.Skip(r, ref pos);
				break;
			}
		}
	}
	
	/// <summary>
	/// Null references, a false flag and an empty TagId are not written, so the reader leaves those
	/// properties at their defaults.
	/// </summary>
	public void Serialize(object obj, System.IO.Stream stream)
	{
		Eldelin.Broker.Api.CreateTagParameters h= (Eldelin.Broker.Api.CreateTagParameters)obj;
		if(h.Name!=null)
		{
			// Written keys here are the same numbers as the LocalId cases in Populate.
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1,stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteString(h.Name, stream);
		}
		if(h.Description!=null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2,stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteString(h.Description, stream);
		}
		if(h.Image!=null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(3,stream);
			_cx.PutObject(h.Image, stream, false);
		}
		if(h.Profile!=null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(4,stream);
			_cx.PutObject(h.Profile, stream, false);
		}
		if(h.AllowDuplicateName)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(5,stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteBoolean(h.AllowDuplicateName, stream);
		}
		if(h.Criteria!=null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(6,stream);
			_cx.PutObject(h.Criteria, stream, false);
		}
		if(h.TagId.HasValue)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(7,stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteOptionalSooid(h.TagId, stream);
		}
		// Terminator the read loop stops on; without it Populate would read past the record.
		Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0,stream);
	}
	
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	
	/// <summary>
	/// No remote methods exist on this type; every call is answered NotSupported.
	/// </summary>
	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		cb_result(Base.Status.NotSupported);
	}
}
