/*
 * Reads and writes LibraryEdit objects, a batch of six optional edit lists for performers, albums,
 * tracks, works, performances and genres, in the tagged remoting format. Populate walks tagged
 * fields until a zero tag and rebuilds each list it meets, decoding every element through the
 * shared context _cx. Serialize writes only the non-null lists, each under a fixed tag from 1 to 6
 * and framed by a length prefix. A list absent on the wire leaves the matching property untouched.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Base;

using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_LibraryEdit_Adapter : ITypeAdapter
{
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_LibraryEdit_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new Zalsabex.Broker.Api.LibraryEdit();
	}

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var h = (Zalsabex.Broker.Api.LibraryEdit) obj;
	    int tag;
		// Fields may arrive in any order and any subset; props maps each wire tag to a
		// PropertyMapping, and ids outside 1 to 6 go to Skip so the position moves past data this
		// adapter does not know.
		while ((tag = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
		{
			var p = props[tag];

			switch (p.LocalId)
			{
				case 1: /* Performers */
					{
						// This leading integer is read and discarded before the element count;
						// Serialize frames each list with BeginLengthPrefix and EndLengthPrefix,
						// so the two sides must change together.
						RemotingUtils.ReadInteger(r, ref pos);
						var list_size = RemotingUtils.ReadInteger(r, ref pos);
						// The reserve is clamped to the bytes left: a count of 10000 with 300
						// bytes left reserves 300, and a negative count reserves 0 while the loop
						// adds nothing.
						h.Performers = new List<Zalsabex.Broker.Api.PerformerEdit>(Math.Max(0, Math.Min(list_size, r.Length - pos)));
						for (var list_idx = 0; list_idx < list_size; list_idx++)
						{
							// The context decodes each element and advances pos; the cast throws
							// InvalidCastException if it returns an object of another type.
							var ref_cookie = (Zalsabex.Broker.Api.PerformerEdit) _cx.GetObject(r, ref pos);
							h.Performers.Add(ref_cookie);
						}
						break;
					}

				case 2: /* Albums */
					{
						RemotingUtils.ReadInteger(r, ref pos);
						var list_size = RemotingUtils.ReadInteger(r, ref pos);
						h.Albums = new List<Zalsabex.Broker.Api.AlbumEdit>(Math.Max(0, Math.Min(list_size, r.Length - pos)));
						for (var list_idx = 0; list_idx < list_size; list_idx++)
						{
							var ref_cookie = (Zalsabex.Broker.Api.AlbumEdit) _cx.GetObject(r, ref pos);
							h.Albums.Add(ref_cookie);
						}
						break;
					}

				case 3: /* Tracks */
					{
						RemotingUtils.ReadInteger(r, ref pos);
						var list_size = RemotingUtils.ReadInteger(r, ref pos);
						h.Tracks = new List<Zalsabex.Broker.Api.TrackEdit>(Math.Max(0, Math.Min(list_size, r.Length - pos)));
						for (var list_idx = 0; list_idx < list_size; list_idx++)
						{
							var ref_cookie = (Zalsabex.Broker.Api.TrackEdit) _cx.GetObject(r, ref pos);
							h.Tracks.Add(ref_cookie);
						}
						break;
					}

				case 4: /* Works */
					{
						RemotingUtils.ReadInteger(r, ref pos);
						var list_size = RemotingUtils.ReadInteger(r, ref pos);
						h.Works = new List<Zalsabex.Broker.Api.WorkEdit>(Math.Max(0, Math.Min(list_size, r.Length - pos)));
						for (var list_idx = 0; list_idx < list_size; list_idx++)
						{
							var ref_cookie = (Zalsabex.Broker.Api.WorkEdit) _cx.GetObject(r, ref pos);
							h.Works.Add(ref_cookie);
						}
						break;
					}

				case 5: /* Performances */
					{
						RemotingUtils.ReadInteger(r, ref pos);
						var list_size = RemotingUtils.ReadInteger(r, ref pos);
						h.Performances = new List<Zalsabex.Broker.Api.PerformanceEdit>(Math.Max(0, Math.Min(list_size, r.Length - pos)));
						for (var list_idx = 0; list_idx < list_size; list_idx++)
						{
							var ref_cookie = (Zalsabex.Broker.Api.PerformanceEdit) _cx.GetObject(r, ref pos);
							h.Performances.Add(ref_cookie);
						}
						break;
					}

				case 6: /* Genres */
					{
						RemotingUtils.ReadInteger(r, ref pos);
						var list_size = RemotingUtils.ReadInteger(r, ref pos);
						h.Genres = new List<Zalsabex.Broker.Api.GenreEdit>(Math.Max(0, Math.Min(list_size, r.Length - pos)));
						for (var list_idx = 0; list_idx < list_size; list_idx++)
						{
							var ref_cookie = (Zalsabex.Broker.Api.GenreEdit) _cx.GetObject(r, ref pos);
							h.Genres.Add(ref_cookie);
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
		var h = (Zalsabex.Broker.Api.LibraryEdit) obj;

		// Each list is written in the same steps: its tag, the length-prefix start, the count,
		// each element through the context, then EndLengthPrefix with the value c from the start.
		// A null list writes nothing, whereas an empty list writes its tag and a count of 0, which
		// Populate turns into an empty list rather than null.
		if (h.Performers != null)
		{
			RemotingUtils.WriteFlexInt(1, stream);

			var c = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.Performers.Count, stream);
			foreach (var v in h.Performers)
			{
				_cx.PutObject(v, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, c);
		}

		if (h.Albums != null)
		{
			RemotingUtils.WriteFlexInt(2, stream);

			var c = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.Albums.Count, stream);
			foreach (var v in h.Albums)
			{
				_cx.PutObject(v, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, c);
		}

		if (h.Tracks != null)
		{
			RemotingUtils.WriteFlexInt(3, stream);

			var c = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.Tracks.Count, stream);
			foreach (var v in h.Tracks)
			{
				_cx.PutObject(v, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, c);
		}

		if (h.Works != null)
		{
			RemotingUtils.WriteFlexInt(4, stream);

			var c = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.Works.Count, stream);
			foreach (var v in h.Works)
			{
				_cx.PutObject(v, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, c);
		}

		if (h.Performances != null)
		{
			RemotingUtils.WriteFlexInt(5, stream);

			var c = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.Performances.Count, stream);
			foreach (var v in h.Performances)
			{
				_cx.PutObject(v, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, c);
		}

		// The tags 1 to 6 written here must stay consistent with the LocalId cases in Populate, or
		// lists land in the wrong property on the round trip.
		if (h.Genres != null)
		{
			RemotingUtils.WriteFlexInt(6, stream);

			var c = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.Genres.Count, stream);
			foreach (var v in h.Genres)
			{
				_cx.PutObject(v, stream, false);
			}
			RemotingUtils.EndLengthPrefix(stream, c);
		}

		// The zero tag ends Populate's read loop for this object.
		RemotingUtils.WriteFlexInt(0, stream); // terminator
	}

	public void Bind(object obj)
	{
	}

	public void Unbind(object obj)
	{
	}

	/// <summary>
	/// No remote methods: any call is answered with Status.NotSupported.
	/// </summary>
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
	{
		cb_result(Status.NotSupported);
	}
}
