/*
 * Encodes and decodes GenerateArtistImageParameters for the remoting layer as a sequence of tagged
 * fields ended by a zero tag. Serialize writes only non-null members, in tag order 1 to 8, and
 * Populate walks the tags until zero, resolving each through props to a local id. The performer,
 * the quote and every element of the album, related-artist and content lists are passed to the
 * shared remoting context. Strings and string lists are written inline. ListCapacity keeps list
 * preallocation within the bytes still unread.
 */
using Base;
using Messaging;
using Zalsabex;
using System.IO;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Msg.Metadata;
using Zalsabex.Broker.Api;
public class Eldelin_Broker_Api_GenerateArtistImageParameters_Adapter : ITypeAdapter
{
	/// <summary>
	/// Context whose GetObject and PutObject handle every nested object this adapter reads or
	/// writes.
	/// </summary>
	readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_GenerateArtistImageParameters_Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { return new Zalsabex.Broker.Api.GenerateArtistImageParameters(); }
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Zalsabex.Broker.Api.GenerateArtistImageParameters h = (Zalsabex.Broker.Api.GenerateArtistImageParameters)obj;
		int idx;
		// Each pass consumes one tag and then that field's value through pos, and the next pass
		// continues from there.
		while ((idx = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			PropertyMapping p = props[idx];
			switch (p.LocalId)
			{
				case 1:
				{
					h.Artist = (Zalsabex.Broker.Api.PerformerBase)_cx.GetObject(r, ref pos);
					break;
				}
				case 2:
				{
					h.ArtistName = RemotingUtils.ReadString(r, ref pos);
					break;
				}
				case 3:
				{
					h.Quote = (Zalsabex.Broker.Api.SharingQuote)_cx.GetObject(r, ref pos);
					break;
				}
				case 4:
				{
					// Discards the integer that the write side's BeginLengthPrefix slot occupies,
					// then reads the element count. The albums are then decoded one by one via the
					// context, each call advancing pos.
					RemotingUtils.ReadInteger(r, ref pos);
					int count = RemotingUtils.ReadInteger(r, ref pos);
					h.Albums = new System.Collections.Generic.List<Zalsabex.Broker.Api.AlbumBase>(ListCapacity(count, r, pos));
					// The loop bound is the wire count, not the capacity: count 3 with 2 bytes
					// left still attempts 3 reads.
					for (int i = 0; i < count; i++)
					{
						Zalsabex.Broker.Api.AlbumBase z = (Zalsabex.Broker.Api.AlbumBase)_cx.GetObject(r, ref pos);
						h.Albums.Add(z);
					}
					break;
				}
				case 5:
				{
					RemotingUtils.ReadInteger(r, ref pos);
					int count = RemotingUtils.ReadInteger(r, ref pos);
					h.Similar = new System.Collections.Generic.List<Zalsabex.Broker.Api.SharingRelatedArtist>(ListCapacity(count, r, pos));
					for (int i = 0; i < count; i++)
					{
						Zalsabex.Broker.Api.SharingRelatedArtist z = (Zalsabex.Broker.Api.SharingRelatedArtist)_cx.GetObject(r, ref pos);
						h.Similar.Add(z);
					}
					break;
				}
				case 6:
				{
					RemotingUtils.ReadInteger(r, ref pos);
					int count = RemotingUtils.ReadInteger(r, ref pos);
					h.Genres = new System.Collections.Generic.List<string>(ListCapacity(count, r, pos));
					for (int i = 0; i < count; i++)
					{
						string z = (string)RemotingUtils.ReadString(r, ref pos);
						h.Genres.Add(z);
					}
					break;
				}
				case 7:
				{
					RemotingUtils.ReadInteger(r, ref pos);
					int count = RemotingUtils.ReadInteger(r, ref pos);
					h.Contents = new System.Collections.Generic.List<Zalsabex.Broker.Api.SharingArtistContent>(ListCapacity(count, r, pos));
					for (int i = 0; i < count; i++)
					{
						Zalsabex.Broker.Api.SharingArtistContent z = (Zalsabex.Broker.Api.SharingArtistContent)_cx.GetObject(r, ref pos);
						h.Contents.Add(z);
					}
					break;
				}
				case 8:
				{
					RemotingUtils.ReadInteger(r, ref pos);
					int count = RemotingUtils.ReadInteger(r, ref pos);
					h.LanguagePreferences = new System.Collections.Generic.List<string>(ListCapacity(count, r, pos));
					for (int i = 0; i < count; i++)
					{
						string z = (string)RemotingUtils.ReadString(r, ref pos);
						h.LanguagePreferences.Add(z);
					}
					break;
				}
				default:
				{
					// Unknown local ids are consumed by the mapping's Skip, so later tags still
					// line up.
					p.Skip(r, ref pos);
					break;
				}
			}
		}
	}
	public void Serialize(object obj, Stream stream)
	{
		Zalsabex.Broker.Api.GenerateArtistImageParameters h = (Zalsabex.Broker.Api.GenerateArtistImageParameters)obj;
		// Absent members write nothing, so on decode they stay at whatever the target instance
		// already holds.
		if (h.Artist != null)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject(h.Artist, stream, false);
		}
		if (h.ArtistName != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString(h.ArtistName, stream);
		}
		if (h.Quote != null)
		{
			RemotingUtils.WriteFlexInt(3, stream);
			_cx.PutObject(h.Quote, stream, false);
		}
		if (h.Albums != null)
		{
			RemotingUtils.WriteFlexInt(4, stream);
			// The count and the elements must sit between BeginLengthPrefix and EndLengthPrefix,
			// which takes back the position returned here.
			int at = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.Albums.Count, stream);
			foreach (Zalsabex.Broker.Api.AlbumBase t in h.Albums)
			{
				_cx.PutObject(t, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, at);
		}
		if (h.Similar != null)
		{
			RemotingUtils.WriteFlexInt(5, stream);
			int at = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.Similar.Count, stream);
			foreach (Zalsabex.Broker.Api.SharingRelatedArtist t in h.Similar)
			{
				_cx.PutObject(t, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, at);
		}
		if (h.Genres != null)
		{
			RemotingUtils.WriteFlexInt(6, stream);
			int at = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.Genres.Count, stream);
			foreach (string t in h.Genres)
			{
				RemotingUtils.WriteString(t, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, at);
		}
		if (h.Contents != null)
		{
			RemotingUtils.WriteFlexInt(7, stream);
			int at = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.Contents.Count, stream);
			foreach (Zalsabex.Broker.Api.SharingArtistContent t in h.Contents)
			{
				_cx.PutObject(t, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, at);
		}
		if (h.LanguagePreferences != null)
		{
			RemotingUtils.WriteFlexInt(8, stream);
			int at = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.LanguagePreferences.Count, stream);
			foreach (string t in h.LanguagePreferences)
			{
				RemotingUtils.WriteString(t, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, at);
		}
		// Closing zero tag that stops Populate's loop, so no field may use tag 0.
		RemotingUtils.WriteFlexInt(0, stream);
	}
	public void Bind(object obj) { }
	public void Unbind(object obj) { }
	/// <summary>
	/// Returns count clamped to the bytes remaining after pos, or 0 when count is negative or no
	/// bytes remain. Example: count 5, r.Length 100 and pos 20 leave 80 bytes, so the capacity is
	/// 5.
	/// </summary>
	private static int ListCapacity(int count, byte[] r, int pos)
	{
		int remaining = r.Length - pos;
		if (count < 0 || remaining <= 0)
			return 0;
		return count < remaining ? count : remaining;
	}
	/// <summary>
	/// No callable methods are defined, so every request reports Status.NotSupported through
	/// cb_result.
	/// </summary>
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		cb_result(Status.NotSupported);
	}
}
