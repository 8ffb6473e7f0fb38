/*
 * Reads and writes GenreMappingEditInfo objects in the broker's tagged remoting format: each
 * present property goes out as a tag followed by its value, and a zero tag ends the object. Create
 * makes the empty instance that Populate fills from a buffer, and the shared context _cx reads and
 * writes each nested GenreMappingInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Base;

using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_GenreMappingEditInfo_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_GenreMappingEditInfo_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new Zalsabex.Broker.Api.GenreMappingEditInfo();
	}

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var h = (Zalsabex.Broker.Api.GenreMappingEditInfo) obj;
	    int tag;
		// Reads tags until it meets 0; props turns each wire tag into a mapping whose LocalId
		// picks the field, and any other id is skipped.
		while ((tag = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			var p = props[tag];

			switch (p.LocalId)
			{
				case 1: /* Mappings */
					{
						RemotingUtils.ReadInteger(r, ref pos);
						var list_size = RemotingUtils.ReadInteger(r, ref pos);
						// Capacity is clamped to the bytes left: a count of 5000 with 40 bytes
						// remaining reserves 40, and a negative count reserves 0 while the loop
						// adds nothing.
						h.Mappings = new List<Zalsabex.Broker.Api.GenreMappingInfo>(Math.Max(0, Math.Min(list_size, r.Length - pos)));
						for (var list_idx = 0; list_idx < list_size; list_idx++)
						{
							var ref_cookie = (Zalsabex.Broker.Api.GenreMappingInfo) _cx.GetObject(r, ref pos);
							h.Mappings.Add(ref_cookie);
						}
						break;
					}

				default:
					p.Skip(r, ref pos); 
					break;
			}
		}
	}
	public void Serialize(object obj, Stream stream)
	{
		var h = (Zalsabex.Broker.Api.GenreMappingEditInfo) obj;

		if (h.Mappings != null)
		{
			RemotingUtils.WriteFlexInt(1, stream);

			var c = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.Mappings.Count, stream);
			foreach (var v in h.Mappings)
			{
				_cx.PutObject(v, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, c);
		}

		RemotingUtils.WriteFlexInt(0, stream); // terminator
	}

	public void Bind(object obj)
	{
	}

	public void Unbind(object obj)
	{
	}

	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		cb_result(Status.NotSupported);
	}
}
