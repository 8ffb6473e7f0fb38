/*
 * Moves GenerateAlbumImageParameters between objects and a tagged byte stream for the remoting
 * layer. Serialize emits each set field as a flex-int tag plus its value and closes with a zero
 * tag. Populate reads tags until that zero, maps each through props to a local id and assigns the
 * field. Album, quote and credit objects go through the shared context's PutObject and GetObject
 * rather than being encoded inline.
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
public class Eldelin_Broker_Api_GenerateAlbumImageParameters_Adapter : ITypeAdapter
{
	readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_GenerateAlbumImageParameters_Adapter(IRemotingContext cx) { _cx = cx; }
	public object Create(long oid) { return new Zalsabex.Broker.Api.GenerateAlbumImageParameters(); }
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Zalsabex.Broker.Api.GenerateAlbumImageParameters h = (Zalsabex.Broker.Api.GenerateAlbumImageParameters)obj;
		int idx;
		// Zero is the terminator that Serialize writes last. Any other value indexes props, so the
		// wire tag and the switch's LocalId agree only through that mapping.
		while ((idx = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			PropertyMapping p = props[idx];
			switch (p.LocalId)
			{
				case 1:
				{
					// Fields missing from the stream keep their current value, which for an
					// instance from Create is the type default.
					h.Album = (Zalsabex.Broker.Api.AlbumBase)_cx.GetObject(r, ref pos);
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
					h.Rating = RemotingUtils.ReadOptionalInteger(r, ref pos);
					break;
				}
				case 5:
				{
					h.Date = RemotingUtils.ReadString(r, ref pos);
					break;
				}
				case 6:
				{
					h.Quote = (Zalsabex.Broker.Api.SharingQuote)_cx.GetObject(r, ref pos);
					break;
				}
				case 7:
				{
					// This integer is read and discarded: it pairs with the slot BeginLengthPrefix
					// reserves when writing, and the element count follows it. The loop runs count
					// times regardless of ListCapacity, which only sizes the first allocation, and
					// a negative count gives an empty list.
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
				case 8:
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
				case 9:
				{
					h.AddReview = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				}
				case 10:
				{
					h.ReviewText = RemotingUtils.ReadString(r, ref pos);
					break;
				}
				case 11:
				{
					h.Location = RemotingUtils.ReadString(r, ref pos);
					break;
				}
				case 12:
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
					// Unhandled local ids are skipped by the mapping itself, so pos stays aligned
					// on the next tag.
					p.Skip(r, ref pos);
					break;
				}
			}
		}
	}
	public void Serialize(object obj, Stream stream)
	{
		Zalsabex.Broker.Api.GenerateAlbumImageParameters h = (Zalsabex.Broker.Api.GenerateAlbumImageParameters)obj;
		// Null members are left out entirely. A non-null empty list is still written with count 0
		// and reads back as an empty list rather than null.
		if (h.Album != null)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			_cx.PutObject(h.Album, stream, false);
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
		// Rating is sent only when it has a value and AddReview only when true, so null and false
		// come back as the defaults of a new instance.
		if (h.Rating.HasValue)
		{
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteOptionalInteger(h.Rating, stream);
		}
		if (h.Date != null)
		{
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteString(h.Date, stream);
		}
		if (h.Quote != null)
		{
			RemotingUtils.WriteFlexInt(6, stream);
			_cx.PutObject(h.Quote, stream, false);
		}
		if (h.Credits != null)
		{
			RemotingUtils.WriteFlexInt(7, stream);
			// EndLengthPrefix needs the position returned here, and the count and all elements
			// must be written between the two calls.
			int at = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.Credits.Count, stream);
			foreach (Zalsabex.Broker.Api.SharingCredit t in h.Credits)
			{
				_cx.PutObject(t, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, at);
		}
		if (h.Genres != null)
		{
			RemotingUtils.WriteFlexInt(8, stream);
			int at = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.Genres.Count, stream);
			foreach (string t in h.Genres)
			{
				RemotingUtils.WriteString(t, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, at);
		}
		if (h.AddReview)
		{
			RemotingUtils.WriteFlexInt(9, stream);
			RemotingUtils.WriteBoolean(h.AddReview, stream);
		}
		if (h.ReviewText != null)
		{
			RemotingUtils.WriteFlexInt(10, stream);
			RemotingUtils.WriteString(h.ReviewText, stream);
		}
		if (h.Location != null)
		{
			RemotingUtils.WriteFlexInt(11, stream);
			RemotingUtils.WriteString(h.Location, stream);
		}
		if (h.LanguagePreferences != null)
		{
			RemotingUtils.WriteFlexInt(12, stream);
			int at = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.LanguagePreferences.Count, stream);
			foreach (string t in h.LanguagePreferences)
			{
				RemotingUtils.WriteString(t, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, at);
		}
		// Must stay last, because Populate's loop stops on this zero.
		RemotingUtils.WriteFlexInt(0, stream);
	}
	public void Bind(object obj) { }
	public void Unbind(object obj) { }
	/// <summary>
	/// Gives min(count, bytes left after pos), or 0 for a negative count or an exhausted buffer.
	/// Example: count 1000, r.Length 50 and pos 40 leave 10 bytes, so the list starts with capacity
	/// 10.
	/// </summary>
	private static int ListCapacity(int count, byte[] r, int pos)
	{
		int remaining = r.Length - pos;
		if (count < 0 || remaining <= 0)
			return 0;
		return count < remaining ? count : remaining;
	}
	/// <summary>
	/// This type exposes no remote methods, so every method id is answered with
	/// Status.NotSupported.
	/// </summary>
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		cb_result(Status.NotSupported);
	}
}
