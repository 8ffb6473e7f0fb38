/// <summary>
/// Converts a CreateTagParameters object to and from a keyed binary stream for the broker remoting
/// layer. Serialize writes each set field as a flex-int key followed by its value and ends with a
/// zero key. Populate reads keys until that zero and fills the matching fields of an instance from
/// Create. Nested Image, Profile and Criteria objects go through the shared remoting context, and
/// remote method calls are refused.
/// </summary>
public class Eldelin_Broker_Api_CreateTagParameters_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
	readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_CreateTagParameters_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
	{
		_cx= cx;
	}
	public object Create(long oid)
	{
		return new Zalsabex.Broker.Api.CreateTagParameters();
	}
	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial,byte[] r, ref int pos)
	{
		Zalsabex.Broker.Api.CreateTagParameters h = (Zalsabex.Broker.Api.CreateTagParameters)obj;
		int k;
		// Reading stops at key 0, the terminator Serialize writes. Each nonzero key is an index
		// into props that finds that key's mapping.
		while((k= Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r,ref pos))!=0)
		{
			Zalsabex.Broker.Remoting.PropertyMapping p= props[k];
			// The field is chosen by the mapping's LocalId, not by the wire key itself.
			switch (p.LocalId)
			{
			case 1:
				h.Name = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
				break;
			case 2:
				h.Description = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
				break;
			case 3:
				h.Image = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
				break;
			case 4:
				h.Profile = (Zalsabex.Broker.Api.Profile)_cx.GetObject(r, ref pos);
				break;
			case 5:
				h.AllowDuplicateName = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 6:
				h.Criteria = (Zalsabex.Broker.Api.SmartTagCriteria)_cx.GetObject(r, ref pos);
				break;
			case 7:
				h.TagId = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalSooid(r, ref pos);
				break;
			default:
				// For an id with no matching field, the mapping skips the value so that pos lands
				// on the next key.
				p.Skip(r, ref pos);
				break;
			}
		}
	}
	
	public void Serialize(object obj, System.IO.Stream stream)
	{
		Zalsabex.Broker.Api.CreateTagParameters h= (Zalsabex.Broker.Api.CreateTagParameters)obj;
		// Null or unset fields are not written at all, so a reader keeps the values that Create
		// gave a fresh object.
		if(h.Name!=null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1,stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Name, stream);
		}
		if(h.Description!=null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2,stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteString(h.Description, stream);
		}
		if(h.Image!=null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3,stream);
			_cx.PutObject(h.Image, stream, false);
		}
		if(h.Profile!=null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4,stream);
			_cx.PutObject(h.Profile, stream, false);
		}
		// A false flag is left out, which matches the default a reader keeps.
		if(h.AllowDuplicateName)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5,stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.AllowDuplicateName, stream);
		}
		if(h.Criteria!=null)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6,stream);
			_cx.PutObject(h.Criteria, stream, false);
		}
		if(h.TagId.HasValue)
		{
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7,stream);
			Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalSooid(h.TagId, stream);
		}
		// The zero key ends the record. Without it, Populate would read on past this object.
		Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0,stream);
	}
	
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	
	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		// Every method id gets NotSupported.
		cb_result(Base.Status.NotSupported);
	}
}
