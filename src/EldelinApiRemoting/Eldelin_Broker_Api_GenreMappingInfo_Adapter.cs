/*
 * Reads and writes GenreMappingInfo objects in the tagged remoting format, pairing two GenreLite
 * references with an IsEdited flag; the references are fetched and written through the context
 * _cx.
 */
using System.IO;

using Base;

using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_GenreMappingInfo_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_GenreMappingInfo_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new Zalsabex.Broker.Api.GenreMappingInfo();
	}

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var h = (Zalsabex.Broker.Api.GenreMappingInfo) obj;
	    int tag;
		while ((tag = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			var p = props[tag];

			switch (p.LocalId)
			{
				case 1: /* LocalGenre */
					// Unlike the GenreMapping adapter, both genres here are whole objects decoded
					// by the context rather than strings.
					h.LocalGenre = (Zalsabex.Broker.Api.GenreLite) _cx.GetObject(r, ref pos);
					break;

				case 2: /* Genre */
					h.Genre = (Zalsabex.Broker.Api.GenreLite) _cx.GetObject(r, ref pos);
					break;

				case 3: /* IsEdited */
					h.IsEdited = RemotingUtils.ReadBoolean(r, ref pos);
					break;

				default:
					p.Skip(r, ref pos);
					break;
			}
		}
	}
	public void Serialize(object obj, Stream stream)
	{
		var h = (Zalsabex.Broker.Api.GenreMappingInfo) obj;

		if (h.LocalGenre != null)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject(h.LocalGenre, stream, false);
		}

		if (h.Genre != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			_cx.PutObject(h.Genre, stream, false);
		}

		// The flag is written only when true, so a false value sends no tag and Populate leaves
		// IsEdited untouched.
		if (h.IsEdited)
		{
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteBoolean(h.IsEdited, stream);
		}

		RemotingUtils.WriteFlexInt(0, stream); // terminator
	}

	public void Bind(object obj)
	{
	}

	public void Unbind(object obj)
	{
	}

	/// <summary>
	/// Every method call is refused with Status.NotSupported without reading args.
	/// </summary>
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		cb_result(Status.NotSupported);
	}
}
