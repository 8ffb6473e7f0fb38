/*
 * Converts UnifiedSearchEvent objects to and from a tagged binary remoting stream. Serialize
 * writes each property that differs from its default as a flex-int tag and a value, and ends with
 * tag 0. Lists carry a length prefix and then a count. Nested SearchResultEventItem values go
 * through the shared remoting context. Populate reverses this: it reads tags until 0, maps each
 * one through the supplied PropertyMapping array to a local id, and reads the matching value;
 * Create supplies the empty instance it fills. Bind and Unbind do nothing, and Call answers every
 * request with NotSupported.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_UnifiedSearchEvent_Adapter : ITypeAdapter
{
	/// <summary>
	/// Remoting context, set once in the constructor; Populate reads nested search-result items
	/// through it and Serialize writes them, so both directions use the same object table.
	/// </summary>
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_UnifiedSearchEvent_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}

	/// <summary>
	/// Bounds the initial list capacity by the bytes left after pos, so a corrupt, huge count
	/// cannot force a huge allocation before any element is read. For example, count 1,000,000 with
	/// r.Length 200 and pos 150 gives capacity 50. A pos past the end gives 0 through Math.Max, and
	/// a negative count throws InvalidDataException.
	/// </summary>
	private static int ListCapacity(int count, byte[] r, int pos)
	{
		if (count < 0)
			throw new InvalidDataException("Negative element count in remoting data");
		return Math.Min(count, Math.Max(0, r.Length - pos));
	}

	/// <summary>
	/// The oid is not used; each call returns a fresh instance whose properties keep their defaults
	/// until Populate sets them.
	/// </summary>
	public object Create(long oid)
	{
		return new UnifiedSearchEvent();
	}

	/// <summary>
	/// The wire tag is an index into props, and the switch runs on that mapping's LocalId, not on
	/// the tag itself. Properties whose tags are absent keep whatever value obj already holds. List
	/// properties are replaced with new lists, not appended to.
	/// </summary>
	public void Populate(PropertyMapping [] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var v = (UnifiedSearchEvent)obj;
		int index;
		// Tag 0 is the end marker that Serialize writes last, so it is never used to index props.
		while ((index = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			// A tag outside the bounds of props throws IndexOutOfRangeException here before
			// anything is read for it.
			var pm = props[index];
			switch (pm.LocalId)
			{
				case 1:
					v.Id = RemotingUtils.ReadString(r, ref pos);
					break;
				case 2:
					v.Query = RemotingUtils.ReadString(r, ref pos);
					break;
				case 3:
					v.Filter = RemotingUtils.ReadString(r, ref pos);
					break;
				case 4:
				{
					// The length prefix is read only to move pos past it; the count follows, then
					// exactly that many strings are read one by one.
					var tl = RemotingUtils.ReadInteger(r, ref pos);
					var c = RemotingUtils.ReadInteger(r, ref pos);
					// The capacity is only a hint; the loop below still runs c times and grows the
					// list as needed.
					v.Collections = new List<string>(ListCapacity(c, r, pos));
					for (int i = 0; i < c; i++)
					{
						var e = RemotingUtils.ReadString(r, ref pos);
						v.Collections.Add(e);
					}
					break;
				}
				case 5:
					v.ResponseTimeInMs = RemotingUtils.ReadLong(r, ref pos);
					break;
				case 6:
					// The optional form can yield null, which matches a nullable that Serialize
					// writes only when it is not null.
					v.InteractionTimeInMs = RemotingUtils.ReadOptionalLong(r, ref pos);
					break;
				case 7:
					v.SelectedType = RemotingUtils.ReadString(r, ref pos);
					break;
				case 8:
					v.SelectedPosition = RemotingUtils.ReadOptionalInteger(r, ref pos);
					break;
				case 9:
					v.EventResolution = RemotingUtils.ReadString(r, ref pos);
					break;
				case 10:
					v.TargetPage = RemotingUtils.ReadString(r, ref pos);
					break;
				case 11:
					v.IsClassical = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 12:
					v.OnlyLibrary = RemotingUtils.ReadBoolean(r, ref pos);
					break;
				case 13:
					v.TestGroup = RemotingUtils.ReadString(r, ref pos);
					break;
				case 14:
					// The context decodes the nested object; a result of another type makes this
					// cast throw InvalidCastException.
					v.TopResult = (SearchResultEventItem)_cx.GetObject(r, ref pos);
					break;
				case 15:
					v.LibraryTopResult = (SearchResultEventItem)_cx.GetObject(r, ref pos);
					break;
				case 16:
				{
					var tl = RemotingUtils.ReadInteger(r, ref pos);
					var c = RemotingUtils.ReadInteger(r, ref pos);
					// Same layout as the Collections case (length prefix, count, elements), but
					// each element is a nested object read through the context.
					v.Performers = new List<SearchResultEventItem>(ListCapacity(c, r, pos));
					for (int i = 0; i < c; i++)
					{
						var e = (SearchResultEventItem)_cx.GetObject(r, ref pos);
						v.Performers.Add(e);
					}
					break;
				}
				case 17:
				{
					var tl = RemotingUtils.ReadInteger(r, ref pos);
					var c = RemotingUtils.ReadInteger(r, ref pos);
					v.Composers = new List<SearchResultEventItem>(ListCapacity(c, r, pos));
					for (int i = 0; i < c; i++)
					{
						var e = (SearchResultEventItem)_cx.GetObject(r, ref pos);
						v.Composers.Add(e);
					}
					break;
				}
				case 18:
				{
					var tl = RemotingUtils.ReadInteger(r, ref pos);
					var c = RemotingUtils.ReadInteger(r, ref pos);
					v.Albums = new List<SearchResultEventItem>(ListCapacity(c, r, pos));
					for (int i = 0; i < c; i++)
					{
						var e = (SearchResultEventItem)_cx.GetObject(r, ref pos);
						v.Albums.Add(e);
					}
					break;
				}
				case 19:
				{
					var tl = RemotingUtils.ReadInteger(r, ref pos);
					var c = RemotingUtils.ReadInteger(r, ref pos);
					v.Tracks = new List<SearchResultEventItem>(ListCapacity(c, r, pos));
					for (int i = 0; i < c; i++)
					{
						var e = (SearchResultEventItem)_cx.GetObject(r, ref pos);
						v.Tracks.Add(e);
					}
					break;
				}
				case 20:
				{
					var tl = RemotingUtils.ReadInteger(r, ref pos);
					var c = RemotingUtils.ReadInteger(r, ref pos);
					v.Songs = new List<SearchResultEventItem>(ListCapacity(c, r, pos));
					for (int i = 0; i < c; i++)
					{
						var e = (SearchResultEventItem)_cx.GetObject(r, ref pos);
						v.Songs.Add(e);
					}
					break;
				}
				case 21:
				{
					var tl = RemotingUtils.ReadInteger(r, ref pos);
					var c = RemotingUtils.ReadInteger(r, ref pos);
					v.Venues = new List<SearchResultEventItem>(ListCapacity(c, r, pos));
					for (int i = 0; i < c; i++)
					{
						var e = (SearchResultEventItem)_cx.GetObject(r, ref pos);
						v.Venues.Add(e);
					}
					break;
				}
				case 22:
				{
					var tl = RemotingUtils.ReadInteger(r, ref pos);
					var c = RemotingUtils.ReadInteger(r, ref pos);
					v.Works = new List<SearchResultEventItem>(ListCapacity(c, r, pos));
					for (int i = 0; i < c; i++)
					{
						var e = (SearchResultEventItem)_cx.GetObject(r, ref pos);
						v.Works.Add(e);
					}
					break;
				}
				case 23:
				{
					var tl = RemotingUtils.ReadInteger(r, ref pos);
					var c = RemotingUtils.ReadInteger(r, ref pos);
					v.Playlists = new List<SearchResultEventItem>(ListCapacity(c, r, pos));
					for (int i = 0; i < c; i++)
					{
						var e = (SearchResultEventItem)_cx.GetObject(r, ref pos);
						v.Playlists.Add(e);
					}
					break;
				}
				case 24:
				{
					var tl = RemotingUtils.ReadInteger(r, ref pos);
					var c = RemotingUtils.ReadInteger(r, ref pos);
					v.Labels = new List<SearchResultEventItem>(ListCapacity(c, r, pos));
					for (int i = 0; i < c; i++)
					{
						var e = (SearchResultEventItem)_cx.GetObject(r, ref pos);
						v.Labels.Add(e);
					}
					break;
				}
				case 25:
				{
					var tl = RemotingUtils.ReadInteger(r, ref pos);
					var c = RemotingUtils.ReadInteger(r, ref pos);
					v.Genres = new List<SearchResultEventItem>(ListCapacity(c, r, pos));
					for (int i = 0; i < c; i++)
					{
						var e = (SearchResultEventItem)_cx.GetObject(r, ref pos);
						v.Genres.Add(e);
					}
					break;
				}
				case 26:
				{
					var tl = RemotingUtils.ReadInteger(r, ref pos);
					var c = RemotingUtils.ReadInteger(r, ref pos);
					v.Tags = new List<SearchResultEventItem>(ListCapacity(c, r, pos));
					for (int i = 0; i < c; i++)
					{
						var e = (SearchResultEventItem)_cx.GetObject(r, ref pos);
						v.Tags.Add(e);
					}
					break;
				}
				case 27:
				{
					var tl = RemotingUtils.ReadInteger(r, ref pos);
					var c = RemotingUtils.ReadInteger(r, ref pos);
					v.Channels = new List<SearchResultEventItem>(ListCapacity(c, r, pos));
					for (int i = 0; i < c; i++)
					{
						var e = (SearchResultEventItem)_cx.GetObject(r, ref pos);
						v.Channels.Add(e);
					}
					break;
				}
				default:
					// Local ids with no case here are stepped over by the mapping's own Skip, so
					// the remaining tags still line up.
					pm.Skip(r, ref pos);
					break;
			}
		}
	}

	/// <summary>
	/// Properties are written in local-id order 1 through 27, each only when it differs from its
	/// type's default. An event with only Query "x" and IsClassical true becomes tag 2 and the
	/// string, tag 11 and true, then tag 0. Omitted fields read back as whatever the receiving
	/// object already holds.
	/// </summary>
	public void Serialize(object obj, Stream stream)
	{
		var v = (UnifiedSearchEvent)obj;
		if (v.Id != null)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(v.Id, stream);
		}
		if (v.Query != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteString(v.Query, stream);
		}
		if (v.Filter != null)
		{
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteString(v.Filter, stream);
		}
		if (v.Collections != null)
		{
			RemotingUtils.WriteFlexInt(4, stream);
			// The value from BeginLengthPrefix must go to EndLengthPrefix after the count and all
			// elements, so that the reader's first ReadInteger in this case meets the prefix and
			// its second meets the count.
			int tl = RemotingUtils.BeginLengthPrefix(stream);
			var c = v.Collections.Count;
			RemotingUtils.WriteInteger(c, stream);
			foreach (var e in v.Collections)
			{
				RemotingUtils.WriteString(e, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, tl);
		}
		// A response time of 0 is not written, so a reader into a fresh object sees 0 either way.
		if (v.ResponseTimeInMs != default(global::System.Int64))
		{
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteLong(v.ResponseTimeInMs, stream);
		}
		// Only null is skipped; a value of 0 still differs from null and is written with tag 6.
		if (v.InteractionTimeInMs != default(long?))
		{
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteOptionalLong(v.InteractionTimeInMs, stream);
		}
		if (v.SelectedType != null)
		{
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteString(v.SelectedType, stream);
		}
		// As with tag 6, a position of 0 is written and only null is left out.
		if (v.SelectedPosition != default(global::System.Int32?))
		{
			RemotingUtils.WriteFlexInt(8, stream);
			RemotingUtils.WriteOptionalInteger(v.SelectedPosition, stream);
		}
		if (v.EventResolution != null)
		{
			RemotingUtils.WriteFlexInt(9, stream);
			RemotingUtils.WriteString(v.EventResolution, stream);
		}
		if (v.TargetPage != null)
		{
			RemotingUtils.WriteFlexInt(10, stream);
			RemotingUtils.WriteString(v.TargetPage, stream);
		}
		// False is the default and is not sent; only true produces tag 11.
		if (v.IsClassical != default(global::System.Boolean))
		{
			RemotingUtils.WriteFlexInt(11, stream);
			RemotingUtils.WriteBoolean(v.IsClassical, stream);
		}
		if (v.OnlyLibrary != default(global::System.Boolean))
		{
			RemotingUtils.WriteFlexInt(12, stream);
			RemotingUtils.WriteBoolean(v.OnlyLibrary, stream);
		}
		if (v.TestGroup != null)
		{
			RemotingUtils.WriteFlexInt(13, stream);
			RemotingUtils.WriteString(v.TestGroup, stream);
		}
		if (v.TopResult != null)
		{
			RemotingUtils.WriteFlexInt(14, stream);
			// Written through the context so that Populate's GetObject for tag 14 can read it
			// back.
			_cx.PutObject(v.TopResult, stream, false);
		}
		if (v.LibraryTopResult != null)
		{
			RemotingUtils.WriteFlexInt(15, stream);
			_cx.PutObject(v.LibraryTopResult, stream, false);
		}
		if (v.Performers != null)
		{
			RemotingUtils.WriteFlexInt(16, stream);
			int tl = RemotingUtils.BeginLengthPrefix(stream);
			var c = v.Performers.Count;
			RemotingUtils.WriteInteger(c, stream);
			foreach (var e in v.Performers)
			{
				// Each element, null or not, is handed to the context as it stands, and the count
				// written above includes it.
				_cx.PutObject(e, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, tl);
		}
		if (v.Composers != null)
		{
			RemotingUtils.WriteFlexInt(17, stream);
			int tl = RemotingUtils.BeginLengthPrefix(stream);
			var c = v.Composers.Count;
			RemotingUtils.WriteInteger(c, stream);
			foreach (var e in v.Composers)
			{
				_cx.PutObject(e, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, tl);
		}
		if (v.Albums != null)
		{
			RemotingUtils.WriteFlexInt(18, stream);
			int tl = RemotingUtils.BeginLengthPrefix(stream);
			var c = v.Albums.Count;
			RemotingUtils.WriteInteger(c, stream);
			foreach (var e in v.Albums)
			{
				_cx.PutObject(e, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, tl);
		}
		if (v.Tracks != null)
		{
			RemotingUtils.WriteFlexInt(19, stream);
			int tl = RemotingUtils.BeginLengthPrefix(stream);
			var c = v.Tracks.Count;
			RemotingUtils.WriteInteger(c, stream);
			foreach (var e in v.Tracks)
			{
				_cx.PutObject(e, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, tl);
		}
		if (v.Songs != null)
		{
			RemotingUtils.WriteFlexInt(20, stream);
			int tl = RemotingUtils.BeginLengthPrefix(stream);
			var c = v.Songs.Count;
			RemotingUtils.WriteInteger(c, stream);
			foreach (var e in v.Songs)
			{
				_cx.PutObject(e, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, tl);
		}
		if (v.Venues != null)
		{
			RemotingUtils.WriteFlexInt(21, stream);
			int tl = RemotingUtils.BeginLengthPrefix(stream);
			var c = v.Venues.Count;
			RemotingUtils.WriteInteger(c, stream);
			foreach (var e in v.Venues)
			{
				_cx.PutObject(e, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, tl);
		}
		if (v.Works != null)
		{
			RemotingUtils.WriteFlexInt(22, stream);
			int tl = RemotingUtils.BeginLengthPrefix(stream);
			var c = v.Works.Count;
			RemotingUtils.WriteInteger(c, stream);
			foreach (var e in v.Works)
			{
				_cx.PutObject(e, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, tl);
		}
		if (v.Playlists != null)
		{
			RemotingUtils.WriteFlexInt(23, stream);
			int tl = RemotingUtils.BeginLengthPrefix(stream);
			var c = v.Playlists.Count;
			RemotingUtils.WriteInteger(c, stream);
			foreach (var e in v.Playlists)
			{
				_cx.PutObject(e, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, tl);
		}
		if (v.Labels != null)
		{
			RemotingUtils.WriteFlexInt(24, stream);
			int tl = RemotingUtils.BeginLengthPrefix(stream);
			var c = v.Labels.Count;
			RemotingUtils.WriteInteger(c, stream);
			foreach (var e in v.Labels)
			{
				_cx.PutObject(e, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, tl);
		}
		if (v.Genres != null)
		{
			RemotingUtils.WriteFlexInt(25, stream);
			int tl = RemotingUtils.BeginLengthPrefix(stream);
			var c = v.Genres.Count;
			RemotingUtils.WriteInteger(c, stream);
			foreach (var e in v.Genres)
			{
				_cx.PutObject(e, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, tl);
		}
		if (v.Tags != null)
		{
			RemotingUtils.WriteFlexInt(26, stream);
			int tl = RemotingUtils.BeginLengthPrefix(stream);
			var c = v.Tags.Count;
			RemotingUtils.WriteInteger(c, stream);
			foreach (var e in v.Tags)
			{
				_cx.PutObject(e, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, tl);
		}
		if (v.Channels != null)
		{
			RemotingUtils.WriteFlexInt(27, stream);
			int tl = RemotingUtils.BeginLengthPrefix(stream);
			var c = v.Channels.Count;
			RemotingUtils.WriteInteger(c, stream);
			foreach (var e in v.Channels)
			{
				_cx.PutObject(e, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, tl);
		}
		// Without this marker Populate would keep reading tags past the object's data.
		RemotingUtils.WriteFlexInt(0, stream); // end of object
	}
	
	/// <summary>
	/// No per-object state is attached or released, so binding and unbinding have no effect.
	/// </summary>
	public void Bind(object obj) { }

	public void Unbind(object obj) { }

	/// <summary>
	/// This type exposes no remote methods: the callback gets NotSupported at once, and args and
	/// pos are left untouched.
	/// </summary>
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		cb_result((Result<byte[]>)Status.NotSupported);
	}
}
