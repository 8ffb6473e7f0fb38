/*
 * Converts Performance values to and from the remoting wire format of an IRemotingContext.
 * Serialize writes each property that differs from its default as a flex-int tag followed by its
 * value, and closes the record with tag 0. Create and Populate pass incoming data to a Performance
 * proxy keyed by object id. Object-valued properties are written through the shared context, so
 * nested objects follow that context's own encoding. The type exposes no remote methods, so Call
 * rejects every id.
 */
using System.IO;
using Zalsabex.Broker.Remoting;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;
using Zalsabex.Broker.Api;
using Eldelin;
using Base;
using Zalsabex;
using Eldelin.Broker.Api;

public class Eldelin_Broker_Api_Performance_Adapter : ITypeAdapter
{
	/// <summary>
	/// Create passes this shared context to each new proxy, and Serialize writes every nested
	/// object through its PutObject.
	/// </summary>
	readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_Performance_Adapter(IRemotingContext cx)
	{
		this._cx = cx;
	}

	///<summary>
	/// Creates an object that unpacks typeId's properties into a
	/// Performance when they are available.
	///</summary>
	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_Performance_Proxy(_cx, oid);
	}

	///<summary>
	/// Updates/populates this typeId with a mapping of its properties
	///</summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial,
	                     byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_Performance_Proxy  target;
		target = (Eldelin_Broker_Api_Performance_Proxy) obj;
		// Decoding is left to the proxy. Because pos is passed by ref, the caller sees how far the
		// proxy read. obj must be a proxy from Create, or the cast throws InvalidCastException.
		target.Populate(props, initial, r, ref pos);
	}

	///<summary>
	/// Serializes an object into a stream
	///</summary>
	public void Serialize(object obj, Stream stream)
	{
		var t = (Performance) obj;
		// Tags 1 to 16 are fixed per property and a reader matches on them, so renumbering them
		// breaks decoding. A property at its default (null, no value, false or 0) is left out. For
		// example, a Performance with only Tracks set and PerformanceId 42 is written as tag 1,
		// the Tracks object, tag 14, the long 42, then tag 0.
		if (t.Tracks != null)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			this._cx.PutObject (        (object)       t.Tracks, stream);
		}
		if (t.Popularity.HasValue)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteOptionalDouble((double?)  t.Popularity, stream);
		}
		if (((PerformanceLite) t).Work != null)
		{
			RemotingUtils.WriteFlexInt(3, stream);
			this._cx.PutObject (        (object)       t.Work, stream);
		}
		if (((PerformanceLite) t).LengthSeconds.HasValue)
		{
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteOptionalInteger((int?)    t.LengthSeconds, stream);
		}
		if (((PerformanceLite) t).IsExportSupported)
		{
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteBoolean((bool)            t.IsExportSupported, stream);
		}
		if (((PerformanceLite) t).TrackCount != 0)
		{
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteInteger ((int)     t.TrackCount, stream);
		}
		if (((PerformanceLite) t).IsHidden)
		{
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteBoolean((bool)            t.IsHidden, stream);
		}
		if (((PerformanceLite) t).IsComplete.HasValue)
		{
			RemotingUtils.WriteFlexInt(8, stream);
			RemotingUtils.WriteOptionalBoolean((bool?)    t.IsComplete, stream);
		}
		if (((PerformanceLite) t).IsPick)
		{
			RemotingUtils.WriteFlexInt(9, stream);
			RemotingUtils.WriteBoolean((bool)            t.IsPick, stream);
		}
		if (((PerformanceLite) t).Location != null)
		{
			RemotingUtils.WriteFlexInt(10, stream);
			RemotingUtils.WriteString   ((string)      t.Location, stream);
		}
		if (((PerformanceLite) t).StartDate != (NullDate)null)
		{
			RemotingUtils.WriteFlexInt(11, stream);
			// The NullDate bytes are bracketed by a length prefix. The int returned by
			// BeginLengthPrefix must be handed to the matching EndLengthPrefix after WriteTo.
			int preLen = RemotingUtils.BeginLengthPrefix(stream);

			CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(((PerformanceLite) t).StartDate, stream);

			RemotingUtils.EndLengthPrefix(stream, preLen);
		}
		if (((PerformanceLite) t).EndDate != (NullDate)null)
		{
			RemotingUtils.WriteFlexInt(12, stream);
			int preLen = RemotingUtils.BeginLengthPrefix(stream);

			CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(((PerformanceLite) t).EndDate, stream);

			RemotingUtils.EndLengthPrefix(stream, preLen);
		}
		if (((PerformanceLite) t).Credits != null)
		{
			RemotingUtils.WriteFlexInt(13, stream);
			this._cx.PutObject (        (object)       t.Credits, stream);
		}
		if (((PerformanceBase) t).PerformanceId != 0)
		{
			RemotingUtils.WriteFlexInt(14, stream);
			RemotingUtils.WriteLong    ((long)          t.PerformanceId, stream);
		}
		if (((PerformanceBase) t).Broker != null)
		{
			RemotingUtils.WriteFlexInt(15, stream);
			this._cx.PutObject (        (object)       t.Broker, stream);
		}
		// Source is written as its int value and skipped when that value is 0.
		if ((int)(MediaSource) t.Source != 0)
		{
			RemotingUtils.WriteFlexInt(16, stream);
			RemotingUtils.WriteInteger ((int)     t.Source, stream);
		}
		// Tag 0 ends the property list, so no property may use it.
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj)
	{
	}

	public void Unbind(object obj)
	{
	}

	///<summary>
	/// This method is responsible for calling a method on a remote object as
	/// described by the parameters.  It uses methodid to find the method in
	/// question and unpacks the parameters from r.
	/// 
	/// cb_result is the callback for notification of result.
	///</summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos,
	                 ResultCallback<byte[]> cb_result)
	{
		var target = (Performance) obj;
		// No case is defined, so every methodid ends in MissingMethodException.
		switch (methodid) {
			default:
				throw new MissingMethodException("unknown method id: " + methodid);
		}
	}
}
