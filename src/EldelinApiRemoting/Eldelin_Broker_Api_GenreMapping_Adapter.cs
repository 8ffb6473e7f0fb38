/*
 * Reads and writes GenreMapping objects, a pair of genre strings, in the tagged remoting format; a
 * null string is left out and a zero tag ends the object.
 */
using System.IO;

using Base;

using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_GenreMapping_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_GenreMapping_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new Zalsabex.Broker.Api.GenreMapping();
	}

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var h = (Zalsabex.Broker.Api.GenreMapping) obj;
	    int tag;
		while ((tag = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			var p = props[tag];

			switch (p.LocalId)
			{
				case 1: /* LocalGenre */
					// A string that Serialize left out because it was null has no tag, so Populate
					// leaves that property untouched.
					h.LocalGenre = RemotingUtils.ReadString(r, ref pos);
					break;

				case 2: /* Genre */
					h.Genre = RemotingUtils.ReadString(r, ref pos);
					break;

				default:
					p.Skip(r, ref pos);
					break;
			}
		}
	}
	public void Serialize(object obj, Stream stream)
	{
		var h = (Zalsabex.Broker.Api.GenreMapping) obj;

		if (h.LocalGenre != null)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(h.LocalGenre, stream);
		}

		if (h.Genre != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString(h.Genre, stream);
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
	/// This type exposes no remote methods: every call is answered with Status.NotSupported.
	/// </summary>
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		cb_result(Status.NotSupported);
	}
}
