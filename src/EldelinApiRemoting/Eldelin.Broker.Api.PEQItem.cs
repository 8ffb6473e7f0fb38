/// <summary>
/// Carries PEQ items across the broker's remoting layer and decodes the calls made on them.
/// Outgoing items are written as a tagged field stream ending in tag 0. Incoming property updates
/// are delegated to a proxy created per object id. Incoming calls are read from a byte buffer, run
/// on the local item, and answered through cb_result. Filter lists and the added filter are read
/// and written through the shared remoting context.
/// </summary>
public class Eldelin_Broker_Api_PEQItem_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PEQItem_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
	{
        _cx = cx;
    }

    public object Create(long oid)
	{
        return new Eldelin_Broker_Api_PEQItem_Proxy(_cx, oid);
    }

    public void Populate(
        Zalsabex.Broker.Remoting.PropertyMapping[] props,
        object obj,
        bool initial,
        byte[] r,
        ref int pos)
	{
        Eldelin_Broker_Api_PEQItem_Proxy o = (Eldelin_Broker_Api_PEQItem_Proxy)obj;
        o.Populate(props, initial, r, ref pos);
    }

    public void Serialize(
        object obj,
        System.IO.Stream stream)
	{
        Zalsabex.Broker.Api.PEQItem o = (Zalsabex.Broker.Api.PEQItem)obj;

        // Filters and AddFilterTypes are nested objects written by the context and omitted when
        // null, while ShowAllChannels is written only when true.
        if (o.Filters != null)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(o.Filters, stream);
        }

        if (o.ShowAllChannels)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.ShowAllChannels, stream);
        }

        if (o.AddFilterTypes != null)
		{
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(o.AddFilterTypes, stream);
        }

        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
	{
    }

    public void Unbind(object obj)
	{
    }

    public void Call(
        object obj,
        int methodid,
        byte[] r,
        ref int pos,
        Base.ResultCallback<byte[]> cb_result)
	{
        Zalsabex.Broker.Api.PEQItem o = (Zalsabex.Broker.Api.PEQItem)obj;
        switch (methodid)
		{
        case 389: // ReorderFilters
			// This leading integer is read only to move pos past it; its value is not used.
			Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
			// The count sets how many filter objects follow. Capacity is capped at the bytes left
			// in r, so a count of 1000 with 40 bytes remaining reserves room for 40. A negative
			// count makes the List constructor throw ArgumentOutOfRangeException.
			int _count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
			var filters = new System.Collections.Generic.List<Zalsabex.Broker.Api.PEQFilter>(System.Math.Min(_count, r.Length - pos));
			for (int i = 0; i < _count; i++)
			{
				// Each filter is decoded by the context at pos and cast to PEQFilter, so an object
				// of another type throws InvalidCastException.
				var _filter = (Zalsabex.Broker.Api.PEQFilter)_cx.GetObject(r, ref pos);
				filters.Add(_filter);
			}
            o.ReorderFilters(filters, (Base.Result result) => {
                if (result.IsSuccess)
				{
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                }
				else
				{
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            break;
        case 390: // RemoveFilters
			// This list is decoded the same way as for ReorderFilters, then handed to
			// RemoveFilters instead.
			Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
			int _count1 = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
			var filters1 = new System.Collections.Generic.List<Zalsabex.Broker.Api.PEQFilter>(System.Math.Min(_count1, r.Length - pos));
			for (int i = 0; i < _count1; i++)
			{
				var _filter1 = (Zalsabex.Broker.Api.PEQFilter)_cx.GetObject(r, ref pos);
				filters1.Add(_filter1);
			}
            o.RemoveFilters(filters1, (Base.Result result) => {
                if (result.IsSuccess)
				{
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                }
				else
				{
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            break;
        case 391: // SetShowAllChannels
            var showAll = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
            o.SetShowAllChannels(showAll, (Base.Result result) => {
                if (result.IsSuccess)
				{
                    cb_result(new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
                }
				else
				{
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            break;
        case 392: // AddFilter
            // The filter reference arrives as a string read from r and is passed to AddFilter as
            // read.
            var _filterRef = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
            o.AddFilter(_filterRef, (Base.Result<Zalsabex.Broker.Api.PEQFilter> result) => {
                // Unlike the other cases, success here carries a value. The returned PEQFilter is
                // written by the context into a memory stream, and those bytes become the reply.
                if (result.IsSuccess)
				{
                    byte[] rets;
                    using (var _stream = new System.IO.MemoryStream())
					{
                        _cx.PutObject(result.Value, _stream);
                        rets = _stream.ToArray();
                    }
                    cb_result(new Base.Result<byte[]>(rets));
                }
				else
				{
                    cb_result(new Base.Result<byte[]>(result));
                }
            });
            break;
        default:
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
