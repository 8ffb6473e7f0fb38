/*
 * Converts GenerateTrackImageParameters to and from the remoting layer's tagged byte format.
 * Populate loops over flex-int tags until a zero, translates each through props into a local id
 * from 1 to 10 and sets the matching member. Serialize writes the non-null members under those
 * same ids and then the zero. The track, the quote and the credit entries are nested objects
 * handed to the shared context, while titles, date, location, lyrics lines and language
 * preferences are plain strings.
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
public class Eldelin_Broker_Api_GenerateTrackImageParameters_Adapter : ITypeAdapter
{
	readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_GenerateTrackImageParameters_Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { return new Zalsabex.Broker.Api.GenerateTrackImageParameters(); }
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Zalsabex.Broker.Api.GenerateTrackImageParameters h = (Zalsabex.Broker.Api.GenerateTrackImageParameters)obj;
		int idx;
		// The tag read here is a props index, and props maps it to the LocalId used by the switch,
		// so the numbers in Serialize and the cases below must match.
		while ((idx = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			PropertyMapping p = props[idx];
			switch (p.LocalId)
			{
				case 1:
				{
					// GetObject's result is cast to TrackBase, so a different non-null type throws
					// InvalidCastException.
					h.Track = (Zalsabex.Broker.Api.TrackBase)_cx.GetObject(r, ref pos);
					break;
				}
				case 2:
				{
					h.ArtistName = RemotingUtils.ReadString(r, ref pos);
					break;
				}
				case 3:
				{
					h.AlbumTitle = RemotingUtils.ReadString(r, ref pos);
					break;
				}
				case 4:
				{
					h.TrackTitle = RemotingUtils.ReadString(r, ref pos);
					break;
				}
				case 5:
				{
					h.Date = RemotingUtils.ReadString(r, ref pos);
					break;
				}
				case 6:
				{
					h.Location = RemotingUtils.ReadString(r, ref pos);
					break;
				}
				case 7:
				{
					h.Quote = (Zalsabex.Broker.Api.SharingQuote)_cx.GetObject(r, ref pos);
					break;
				}
				case 8:
				{
					RemotingUtils.ReadInteger(r, ref pos);
					int count = RemotingUtils.ReadInteger(r, ref pos);
					h.Credits = new System.Collections.Generic.List<Zalsabex.Broker.Api.SharingCredit>(ListCapacity(count, r, pos));
					for (int i = 0; i < count; i++)
					{
						Zalsabex.Broker.Api.SharingCredit z = (Zalsabex.Broker.Api.SharingCredit)_cx.GetObject(r, ref pos);
						h.Credits.Add(z);
					}
					break;
				}
				case 9:
				{
					RemotingUtils.ReadInteger(r, ref pos);
					int count = RemotingUtils.ReadInteger(r, ref pos);
					// After the prefix integer is discarded and the count is read, the lyrics are
					// read as count strings. ListCapacity only sizes the initial list, so a count
					// of 0 or below leaves it empty but non-null.
					h.Lyrics = new System.Collections.Generic.List<string>(ListCapacity(count, r, pos));
					for (int i = 0; i < count; i++)
					{
						string z = (string)RemotingUtils.ReadString(r, ref pos);
						h.Lyrics.Add(z);
					}
					break;
				}
				case 10:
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
					// Lets the mapping consume any field this adapter has no case for, keeping pos
					// on the next tag.
					p.Skip(r, ref pos);
					break;
				}
			}
		}
	}
	public void Serialize(object obj, Stream stream)
	{
		Zalsabex.Broker.Api.GenerateTrackImageParameters h = (Zalsabex.Broker.Api.GenerateTrackImageParameters)obj;
		// Each member is written only when non-null, and its tag precedes the value so Populate
		// can dispatch before reading it.
		if (h.Track != null)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject(h.Track, stream, false);
		}
		if (h.ArtistName != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString(h.ArtistName, stream);
		}
		if (h.AlbumTitle != null)
		{
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteString(h.AlbumTitle, stream);
		}
		if (h.TrackTitle != null)
		{
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteString(h.TrackTitle, stream);
		}
		if (h.Date != null)
		{
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteString(h.Date, stream);
		}
		if (h.Location != null)
		{
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteString(h.Location, stream);
		}
		if (h.Quote != null)
		{
			RemotingUtils.WriteFlexInt(7, stream);
			_cx.PutObject(h.Quote, stream, false);
		}
		if (h.Credits != null)
		{
			RemotingUtils.WriteFlexInt(8, stream);
			int at = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.Credits.Count, stream);
			foreach (Zalsabex.Broker.Api.SharingCredit t in h.Credits)
			{
				_cx.PutObject(t, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, at);
		}
		if (h.Lyrics != null)
		{
			RemotingUtils.WriteFlexInt(9, stream);
			// The position from BeginLengthPrefix must reach EndLengthPrefix after the count and
			// every string are written.
			int at = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.Lyrics.Count, stream);
			foreach (string t in h.Lyrics)
			{
				RemotingUtils.WriteString(t, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, at);
		}
		if (h.LanguagePreferences != null)
		{
			RemotingUtils.WriteFlexInt(10, stream);
			int at = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.LanguagePreferences.Count, stream);
			foreach (string t in h.LanguagePreferences)
			{
				RemotingUtils.WriteString(t, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, at);
		}
		// Terminator required by Populate's loop, so it must follow all fields.
		RemotingUtils.WriteFlexInt(0, stream);
	}
	public void Bind(object obj) { }
	public void Unbind(object obj) { }
	/// <summary>
	/// Example: count 8, r.Length 30 and pos 26 leave 4 bytes, so the list is created with capacity
	/// 4. A negative count, or pos at or past the end, gives 0.
	/// </summary>
	private static int ListCapacity(int count, byte[] r, int pos)
	{
		int remaining = r.Length - pos;
		if (count < 0 || remaining <= 0)
			return 0;
		return count < remaining ? count : remaining;
	}
	/// <summary>
	/// Every method id yields Status.NotSupported, because the type has no remote operations.
	/// </summary>
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		cb_result(Status.NotSupported);
	}
}
