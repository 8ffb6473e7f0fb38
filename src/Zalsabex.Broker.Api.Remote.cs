/*
 * Serves as the remoting adapter for PerformerQueryInfo objects. It creates proxies for remote
 * object ids and hands incoming field bytes to those proxies. It writes local instances as a
 * sequence of numbered fields, and it runs incoming method calls by numeric id against the local
 * object. Each call reads its string argument from the request buffer. It then waits for the local
 * method's callback and returns the result list to cb_result as one length-prefixed byte array.
 * Nested values and list items are always written through the shared remoting context.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class Eldelin_Broker_Api_PerformerQueryInfo_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
	/// <summary>
	/// Remoting context shared by proxy creation, nested-object writing in Serialize and the result
	/// encoding in Call.
	/// </summary>
	private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

	public Eldelin_Broker_Api_PerformerQueryInfo_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
	{
		_cx = cx;
	}

	/// <summary>
	/// Always builds a new proxy tied to this adapter's context and the given object id; no
	/// existing proxy is looked up here.
	/// </summary>
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_PerformerQueryInfo_Proxy(_cx, oid);
	}

	/// <summary>
	/// The cast fails with InvalidCastException unless obj is a proxy made by Create. The proxy's
	/// Populate advances pos through the ref parameter, so the caller continues reading right after
	/// the consumed fields.
	/// </summary>
	public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_PerformerQueryInfo_Proxy eldelin_Broker_Api_PerformerQueryInfo_Proxy = (Eldelin_Broker_Api_PerformerQueryInfo_Proxy)obj;
		eldelin_Broker_Api_PerformerQueryInfo_Proxy.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// Writes each field as a flex-int tag from 1 to 14 followed by its value, and skips fields
	/// holding a default. For example, FilteredTotalCount 5 with only Types set and every other
	/// field null gives: tag 1, integer 5, tag 2, the Types object, tag 0. A reader must therefore
	/// treat any missing tag as that field's default.
	/// </summary>
	public void Serialize(object obj, Stream stream)
	{
		Eldelin.Broker.Api.PerformerQueryInfo performerQueryInfo = (Eldelin.Broker.Api.PerformerQueryInfo)obj;
		// A zero count is left out entirely, so on the wire it looks the same as a field that was
		// never set.
		if (performerQueryInfo.FilteredTotalCount != 0L)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(1L, stream);
			Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(performerQueryInfo.FilteredTotalCount, stream);
		}
		if (performerQueryInfo.Types != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(2L, stream);
			_cx.PutObject(performerQueryInfo.Types, stream, initial: false);
		}
		if (performerQueryInfo.YearsActive != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(3L, stream);
			_cx.PutObject(performerQueryInfo.YearsActive, stream, initial: false);
		}
		if (performerQueryInfo.YearsAlive != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(4L, stream);
			_cx.PutObject(performerQueryInfo.YearsAlive, stream, initial: false);
		}
		if (performerQueryInfo.AlbumCount != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(5L, stream);
			_cx.PutObject(performerQueryInfo.AlbumCount, stream, initial: false);
		}
		if (performerQueryInfo.Locations != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(6L, stream);
			_cx.PutObject(performerQueryInfo.Locations, stream, initial: false);
		}
		if (performerQueryInfo.AllGenres != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(7L, stream);
			_cx.PutObject(performerQueryInfo.AllGenres, stream, initial: false);
		}
		if (performerQueryInfo.ToplevelGenres != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(8L, stream);
			_cx.PutObject(performerQueryInfo.ToplevelGenres, stream, initial: false);
		}
		if (performerQueryInfo.Periods != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(9L, stream);
			_cx.PutObject(performerQueryInfo.Periods, stream, initial: false);
		}
		if (performerQueryInfo.ComposerTags != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(10L, stream);
			_cx.PutObject(performerQueryInfo.ComposerTags, stream, initial: false);
		}
		if (performerQueryInfo.PerformerTags != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(11L, stream);
			_cx.PutObject(performerQueryInfo.PerformerTags, stream, initial: false);
		}
		if (performerQueryInfo.BirthPlaces != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(12L, stream);
			_cx.PutObject(performerQueryInfo.BirthPlaces, stream, initial: false);
		}
		if (performerQueryInfo.DeathPlaces != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(13L, stream);
			_cx.PutObject(performerQueryInfo.DeathPlaces, stream, initial: false);
		}
		if (performerQueryInfo.Countries != null)
		{
			Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(14L, stream);
			_cx.PutObject(performerQueryInfo.Countries, stream, initial: false);
		}
		// The zero tag ends the field list; field tags start at 1 so the terminator cannot be
		// mistaken for a field.
		Eldelin.Broker.Remoting.RemotingUtils.WriteFlexInt(0L, stream);
	}

	/// <summary>
	/// Both Bind and Unbind are empty, so this adapter keeps no per-object registration.
	/// </summary>
	public void Bind(object obj)
	{
	}

	public void Unbind(object obj)
	{
	}

	/// <summary>
	/// Request arguments are read from r starting at pos, and pos is moved past them. The reply
	/// reaches cb_result only when the local method invokes its callback, which may happen after
	/// Call returns.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
	{
		Eldelin.Broker.Api.PerformerQueryInfo performerQueryInfo = (Eldelin.Broker.Api.PerformerQueryInfo)obj;
		switch (methodid)
		{
		// Reads one string and passes it to GetComposerTags.
		case 972:
		{
			string tagname2 = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
			performerQueryInfo.GetComposerTags(tagname2, delegate(Base.Result<IList<Eldelin.Broker.Api.HistogramItem<Eldelin.Broker.Api.TagLite>>> result)
			{
				if (result.IsSuccess)
				{
					using (MemoryStream memoryStream = new MemoryStream())
					{
						// BeginLengthPrefix returns a position that EndLengthPrefix later uses to
						// fill in the byte length of everything written between the two calls. For
						// two items the payload is the prefix, integer 2, then the two objects.
						int pos2 = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memoryStream);
						Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, memoryStream);
						foreach (Eldelin.Broker.Api.HistogramItem<Eldelin.Broker.Api.TagLite> item in result.Value)
						{
							_cx.PutObject(item, memoryStream, initial: false);
						}
						Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(memoryStream, pos2);
						// ToArray copies the bytes before the using block disposes the stream, so
						// the array stays valid.
						cb_result(new Base.Result<byte[]>(memoryStream.ToArray()));
					}
				}
				else
				{
					// On failure no bytes are built; the failed result is wrapped as a
					// Result<byte[]> for the caller.
					cb_result(new Base.Result<byte[]>(result));
				}
			});
			break;
		}
		// Same encoding as 972, but for GetPerformerTags.
		case 973:
		{
			string tagname = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
			performerQueryInfo.GetPerformerTags(tagname, delegate(Base.Result<IList<Eldelin.Broker.Api.HistogramItem<Eldelin.Broker.Api.TagLite>>> result)
			{
				if (result.IsSuccess)
				{
					using (MemoryStream memoryStream2 = new MemoryStream())
					{
						int pos3 = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memoryStream2);
						Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, memoryStream2);
						foreach (Eldelin.Broker.Api.HistogramItem<Eldelin.Broker.Api.TagLite> item2 in result.Value)
						{
							_cx.PutObject(item2, memoryStream2, initial: false);
						}
						Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(memoryStream2, pos3);
						cb_result(new Base.Result<byte[]>(memoryStream2.ToArray()));
					}
				}
				else
				{
					cb_result(new Base.Result<byte[]>(result));
				}
			});
			break;
		}
		// Reads one string and calls GetBirthPlaces. Its items are string histogram entries, each
		// written with PutObject.
		case 974:
		{
			string tagname6 = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
			performerQueryInfo.GetBirthPlaces(tagname6, delegate(Base.Result<IList<Eldelin.Broker.Api.HistogramItem<string>>> result)
			{
				if (result.IsSuccess)
				{
					using (MemoryStream memoryStream3 = new MemoryStream())
					{
						int pos4 = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memoryStream3);
						Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, memoryStream3);
						foreach (Eldelin.Broker.Api.HistogramItem<string> item3 in result.Value)
						{
							_cx.PutObject(item3, memoryStream3, initial: false);
						}
						Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(memoryStream3, pos4);
						cb_result(new Base.Result<byte[]>(memoryStream3.ToArray()));
					}
				}
				else
				{
					cb_result(new Base.Result<byte[]>(result));
				}
			});
			break;
		}
		// Same shape as 974, calling GetDeathPlaces.
		case 975:
		{
			string tagname5 = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
			performerQueryInfo.GetDeathPlaces(tagname5, delegate(Base.Result<IList<Eldelin.Broker.Api.HistogramItem<string>>> result)
			{
				if (result.IsSuccess)
				{
					using (MemoryStream memoryStream4 = new MemoryStream())
					{
						int pos5 = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memoryStream4);
						Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, memoryStream4);
						foreach (Eldelin.Broker.Api.HistogramItem<string> item4 in result.Value)
						{
							_cx.PutObject(item4, memoryStream4, initial: false);
						}
						Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(memoryStream4, pos5);
						cb_result(new Base.Result<byte[]>(memoryStream4.ToArray()));
					}
				}
				else
				{
					cb_result(new Base.Result<byte[]>(result));
				}
			});
			break;
		}
		// Same shape as 974, calling GetCountries.
		case 976:
		{
			string tagname4 = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
			performerQueryInfo.GetCountries(tagname4, delegate(Base.Result<IList<Eldelin.Broker.Api.HistogramItem<string>>> result)
			{
				if (result.IsSuccess)
				{
					using (MemoryStream memoryStream5 = new MemoryStream())
					{
						int pos6 = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memoryStream5);
						Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, memoryStream5);
						foreach (Eldelin.Broker.Api.HistogramItem<string> item5 in result.Value)
						{
							_cx.PutObject(item5, memoryStream5, initial: false);
						}
						Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(memoryStream5, pos6);
						cb_result(new Base.Result<byte[]>(memoryStream5.ToArray()));
					}
				}
				else
				{
					cb_result(new Base.Result<byte[]>(result));
				}
			});
			break;
		}
		// Reads one string and calls GetGenres. Its GenreLite histogram items use the same
		// length-prefixed list encoding.
		case 977:
		{
			string tagname3 = Eldelin.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
			performerQueryInfo.GetGenres(tagname3, delegate(Base.Result<IList<Eldelin.Broker.Api.HistogramItem<Eldelin.Broker.Api.GenreLite>>> result)
			{
				if (result.IsSuccess)
				{
					using (MemoryStream memoryStream6 = new MemoryStream())
					{
						int pos7 = Eldelin.Broker.Remoting.RemotingUtils.BeginLengthPrefix(memoryStream6);
						Eldelin.Broker.Remoting.RemotingUtils.WriteInteger(result.Value.Count, memoryStream6);
						foreach (Eldelin.Broker.Api.HistogramItem<Eldelin.Broker.Api.GenreLite> item6 in result.Value)
						{
							_cx.PutObject(item6, memoryStream6, initial: false);
						}
						Eldelin.Broker.Remoting.RemotingUtils.EndLengthPrefix(memoryStream6, pos7);
						cb_result(new Base.Result<byte[]>(memoryStream6.ToArray()));
					}
				}
				else
				{
					cb_result(new Base.Result<byte[]>(result));
				}
			});
			break;
		}
		// Disposes the local object; this branch never invokes cb_result, so no reply bytes are
		// produced.
		case 978:
			((IDisposable)performerQueryInfo).Dispose();
			break;
		default:
			// Any id outside 972 to 978 throws, and cb_result is not invoked.
			throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
		}
	}
}
