/*
 * Reads and writes GenreMappingEdit objects, which carry two lists of GenreMapping elements to add
 * and to remove, in the tagged remoting format used by these adapters. Populate fills the instance
 * from Create by reading tagged fields until a zero tag. Serialize writes each non-null list under
 * its tag, and the context _cx handles every element.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Base;

using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_GenreMappingEdit_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_GenreMappingEdit_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new Zalsabex.Broker.Api.GenreMappingEdit();
	}

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var h = (Zalsabex.Broker.Api.GenreMappingEdit) obj;
	    int tag;
		while ((tag = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			var p = props[tag];

			switch (p.LocalId)
			{
				case 1: /* AddMappings */
					{
						// The integer before the count is read and not used; on the write side
						// each list sits between BeginLengthPrefix and EndLengthPrefix, so both
						// sides must change together.
						RemotingUtils.ReadInteger(r, ref pos);
						var list_size = RemotingUtils.ReadInteger(r, ref pos);
						h.AddMappings = new List<Zalsabex.Broker.Api.GenreMapping>(Math.Max(0, Math.Min(list_size, r.Length - pos)));
						for (var list_idx = 0; list_idx < list_size; list_idx++)
						{
							var ref_cookie = (Zalsabex.Broker.Api.GenreMapping) _cx.GetObject(r, ref pos);
							h.AddMappings.Add(ref_cookie);
						}
						break;
					}

				case 2: /* RemoveMappings */
					{
						RemotingUtils.ReadInteger(r, ref pos);
						var list_size = RemotingUtils.ReadInteger(r, ref pos);
						h.RemoveMappings = new List<Zalsabex.Broker.Api.GenreMapping>(Math.Max(0, Math.Min(list_size, r.Length - pos)));
						for (var list_idx = 0; list_idx < list_size; list_idx++)
						{
							var ref_cookie = (Zalsabex.Broker.Api.GenreMapping) _cx.GetObject(r, ref pos);
							h.RemoveMappings.Add(ref_cookie);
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
		var h = (Zalsabex.Broker.Api.GenreMappingEdit) obj;

		// A null list is left out entirely, while an empty list is written with count 0 and comes
		// back as an empty list, so null and empty stay different after a round trip.
		if (h.AddMappings != null)
		{
			RemotingUtils.WriteFlexInt(1, stream);

			var c = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.AddMappings.Count, stream);
			foreach (var v in h.AddMappings)
			{
				_cx.PutObject(v, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, c);
		}

		if (h.RemoveMappings != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);

			var c = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.RemoveMappings.Count, stream);
			foreach (var v in h.RemoveMappings)
			{
				_cx.PutObject(v, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, c);
		}

		// The 0 tag is what stops the read loop in Populate; without it the reader would keep
		// reading tags from whatever bytes follow.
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
