using System.IO;
using Zalsabex.Broker.Remoting;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;
using Zalsabex.Broker.Api;
using Eldelin;
using Base;
using Zalsabex;
using Eldelin.Broker.Api;

/// <summary>
/// Adapter for PerformanceLite. Its tags 1 to 14 are the base layout that the Performance adapter
/// repeats at 3 to 16.
/// </summary>
public class Eldelin_Broker_Api_PerformanceLite_Adapter : ITypeAdapter
{
	readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_PerformanceLite_Adapter(IRemotingContext cx)
	{
		this._cx = cx;
	}

	///<summary>
	/// Creates an object that unpacks typeId's properties into a
	/// PerformanceLite when they are available.
	///</summary>
	public object Create(long oid)
	{
		// Proxies start empty and are filled through Populate.
		return new Eldelin_Broker_Api_PerformanceLite_Proxy(_cx, oid);
	}

	///<summary>
	/// Updates/populates this typeId with a mapping of its properties
	///</summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial,
	                     byte[] r, ref int pos)
	{
		Eldelin_Broker_Api_PerformanceLite_Proxy  target;
		// Only proxies from Create pass this cast.
		target = (Eldelin_Broker_Api_PerformanceLite_Proxy) obj;
		target.Populate(props, initial, r, ref pos);
	}

	///<summary>
	/// Serializes an object into a stream
	///</summary>
	public void Serialize(object obj, Stream stream)
	{
		// Fields equal to their default are omitted: null, no value, false, or 0. IsComplete is
		// the exception: it is sent whenever it has a value, even false.
		var t = (PerformanceLite) obj;
		if (t.Work != null)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			this._cx.PutObject (        (object)       t.Work, stream);
		}
		if (t.LengthSeconds.HasValue)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteOptionalInteger((int?)    t.LengthSeconds, stream);
		}
		if (t.IsExportSupported)
		{
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteBoolean((bool)            t.IsExportSupported, stream);
		}
		if (t.TrackCount != 0)
		{
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteInteger ((int)     t.TrackCount, stream);
		}
		if (t.IsHidden)
		{
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteBoolean((bool)            t.IsHidden, stream);
		}
		if (t.IsComplete.HasValue)
		{
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteOptionalBoolean((bool?)    t.IsComplete, stream);
		}
		if (t.IsPick)
		{
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteBoolean((bool)            t.IsPick, stream);
		}
		if (t.Location != null)
		{
			RemotingUtils.WriteFlexInt(8, stream);
			RemotingUtils.WriteString   ((string)      t.Location, stream);
		}
		if (t.StartDate != (NullDate)null)
		{
			RemotingUtils.WriteFlexInt(9, stream);
			// BeginLengthPrefix and EndLengthPrefix must bracket a single WriteTo so the recorded
			// length matches the date's bytes.
			int preLen = RemotingUtils.BeginLengthPrefix(stream);

			CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(t.StartDate, stream);

			RemotingUtils.EndLengthPrefix(stream, preLen);
		}
		if (t.EndDate != (NullDate)null)
		{
			RemotingUtils.WriteFlexInt(10, stream);
			int preLen = RemotingUtils.BeginLengthPrefix(stream);

			CustomValues.Eldelin_Broker_Api_NullDate_CustomValue.WriteTo(t.EndDate, stream);

			RemotingUtils.EndLengthPrefix(stream, preLen);
		}
		if (t.Credits != null)
		{
			RemotingUtils.WriteFlexInt(11, stream);
			this._cx.PutObject (        (object)       t.Credits, stream);
		}
		// Tags 12 to 14 carry the PerformanceBase fields, after the PerformanceLite ones.
		if (((PerformanceBase) t).PerformanceId != 0)
		{
			RemotingUtils.WriteFlexInt(12, stream);
			RemotingUtils.WriteLong    ((long)          t.PerformanceId, stream);
		}
		if (((PerformanceBase) t).Broker != null)
		{
			RemotingUtils.WriteFlexInt(13, stream);
			this._cx.PutObject (        (object)       t.Broker, stream);
		}
		if ((int)(MediaSource) t.Source != 0)
		{
			RemotingUtils.WriteFlexInt(14, stream);
			RemotingUtils.WriteInteger ((int)     t.Source, stream);
		}
		// Tag 0 is always written last and marks the end of the record.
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
		// No remote methods exist for this type, so any method id throws MissingMethodException.
		var target = (PerformanceLite) obj;
		switch (methodid) {
			default:
				throw new MissingMethodException("unknown method id: " + methodid);
		}
	}
}
