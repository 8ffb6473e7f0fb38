/*
 * Reads and writes WorkMappingEdit objects, which carry a list of WorkBase entries to remove and a
 * list of WorkMapping entries to add, in the tagged remoting format. Populate fills the instance
 * from Create until a zero tag. Serialize writes each non-null list under its tag, and the context
 * _cx decodes and encodes every element.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Base;

using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_WorkMappingEdit_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_WorkMappingEdit_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new Zalsabex.Broker.Api.WorkMappingEdit();
	}

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var h = (Zalsabex.Broker.Api.WorkMappingEdit) obj;
	    int tag;
		while ((tag = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			var p = props[tag];

			switch (p.LocalId)
			{
				// Here RemoveMappings is id 1 and AddMappings id 2, the reverse of the
				// GenreMappingEdit adapter, so tag numbers cannot be copied between the two.
				case 1: /* RemoveMappings */
					{
						// The integer before the count is read and not used; Serialize frames each
						// list with BeginLengthPrefix and EndLengthPrefix.
						RemotingUtils.ReadInteger(r, ref pos);
						var list_size = RemotingUtils.ReadInteger(r, ref pos);
						// A negative count gives capacity 0 and no loop passes, leaving an empty
						// list.
						h.RemoveMappings = new List<Zalsabex.Broker.Api.WorkBase>(Math.Max(0, Math.Min(list_size, r.Length - pos)));
						for (var list_idx = 0; list_idx < list_size; list_idx++)
						{
							var ref_cookie = (Zalsabex.Broker.Api.WorkBase) _cx.GetObject(r, ref pos);
							h.RemoveMappings.Add(ref_cookie);
						}
						break;
					}

				case 2: /* AddMappings */
					{
						RemotingUtils.ReadInteger(r, ref pos);
						var list_size = RemotingUtils.ReadInteger(r, ref pos);
						h.AddMappings = new List<Zalsabex.Broker.Api.WorkMapping>(Math.Max(0, Math.Min(list_size, r.Length - pos)));
						for (var list_idx = 0; list_idx < list_size; list_idx++)
						{
							var ref_cookie = (Zalsabex.Broker.Api.WorkMapping) _cx.GetObject(r, ref pos);
							h.AddMappings.Add(ref_cookie);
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
		var h = (Zalsabex.Broker.Api.WorkMappingEdit) obj;

		// A null list writes nothing and leaves the property untouched on read; an empty one
		// writes count 0 and reads back as an empty list.
		if (h.RemoveMappings != null)
		{
			RemotingUtils.WriteFlexInt(1, stream);

			var c = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.RemoveMappings.Count, stream);
			foreach (var v in h.RemoveMappings)
			{
				_cx.PutObject(v, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, c);
		}

		if (h.AddMappings != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);

			var c = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.AddMappings.Count, stream);
			foreach (var v in h.AddMappings)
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
