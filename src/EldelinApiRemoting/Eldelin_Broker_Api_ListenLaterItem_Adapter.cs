/*
 * Converts ListenLaterItem objects to and from the same tagged stream format. Serialize writes ids
 * 1 to 9 for properties that differ from their default and then a 0 key, and Populate reads keys
 * through the PropertyMapping array until it meets 0. Nested Album, Track, Performer and Image
 * objects are not encoded here: they are handed to the remoting context, which writes them with
 * PutObject and reads them back with GetObject.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_ListenLaterItem_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_ListenLaterItem_Adapter(IRemotingContext cx) { _cx = cx; }

	public object Create(long oid) { return new ListenLaterItem();}

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		ListenLaterItem h = (ListenLaterItem)obj;
		int __k;
		while ((__k = r.ReadFlexInt(ref pos)) != 0)
		{
			PropertyMapping __p = props[__k];
			switch (__p.LocalId)
			{
				case 1 : h.ProfileId = r.ReadSooid(ref pos); break;
				case 2 : h.MediaId = r.ReadLong(ref pos); break;
				case 3 : h.State = (ListenLaterState)r.ReadInteger(ref pos); break;
				case 4 : h.Timestamp = r.ReadDateTime(ref pos); break;
				// The context reads the nested object, and the cast requires it to be of the
				// declared type; an object of another type makes the cast throw
				// InvalidCastException.
				case 5 : h.Album = (AlbumLite)_cx.GetObject(r, ref pos); break;
				case 6 : h.Track = (TrackLite)_cx.GetObject(r, ref pos); break;
				case 7 : h.Performer = (PerformerLite)_cx.GetObject(r, ref pos); break;
				case 8 : h.DataType = r.ReadString(ref pos); break;
				case 9 : h.Image = (Image)_cx.GetObject(r, ref pos); break;
				default : __p.Skip(r, ref pos); break;
			}
		}
	}

	public void Serialize(object obj, Stream stream)
	{
		ListenLaterItem h = (ListenLaterItem)obj;
		if (h.ProfileId != default(Sooid))
		{
			1.WriteFlexInt(stream);
			h.ProfileId.WriteSooid(stream);
		}
		if (h.MediaId != 0)
		{
			2.WriteFlexInt(stream);
			h.MediaId.WriteLong(stream);
		}
		// The enum is compared and written as its int value, so a State whose underlying value is
		// 0 is omitted and reads back as the default.
		if ((int)h.State != 0)
		{
			3.WriteFlexInt(stream);
			((int)h.State).WriteInteger(stream);
		}
		// Comparing to default(DateTime) leaves out an unset timestamp; on reading, the fresh
		// object then keeps its default value.
		if (h.Timestamp != default(DateTime))
		{
			4.WriteFlexInt(stream);
			h.Timestamp.WriteDateTime(stream);
		}
		if (h.Album != null)
		{
			5.WriteFlexInt(stream);
			_cx.PutObject(h.Album, stream, false);
		}
		if (h.Track != null)
		{
			6.WriteFlexInt(stream);
			_cx.PutObject(h.Track, stream, false);
		}
		if (h.Performer != null)
		{
			7.WriteFlexInt(stream);
			_cx.PutObject(h.Performer, stream, false);
		}
		if (h.DataType != null)
		{
			8.WriteFlexInt(stream);
			h.DataType.WriteString(stream);
		}
		if (h.Image != null)
		{
			9.WriteFlexInt(stream);
			_cx.PutObject(h.Image, stream, false);
		}
		0.WriteFlexInt(stream);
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
		return;
	}
}
