/*** 
 *** This is a generated file.  Changes will be lost.
 ***/
using Base;
using System.IO;
using Zalsabex.Broker.Remoting;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;
using Eldelin.Broker.Api;

/// <summary>
/// Maps Zalsabex.Broker.Api.Mobile to and from the remoting wire format; Create and Populate build
/// client-side proxies, while Serialize and Call act on the real object.
/// </summary>
public class Eldelin_Broker_Api_Mobile_Adapter : ITypeAdapter
{
	/// <summary>
	/// Converts a Mobile object to and from the remoting wire format within one remoting context.
	/// Create builds a proxy for a remote object id, and Populate passes incoming property bytes to
	/// that proxy. On the side that holds the real object, Serialize writes its state as tagged
	/// fields, and Call runs numbered method requests on it and answers through a callback. The
	/// context given to the constructor is used only to build proxies.
	/// </summary>
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_Mobile_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_Mobile_Proxy(_cx, oid);
	}

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		// The cast throws if obj is not a proxy made by Create.
		var o = (Eldelin_Broker_Api_Mobile_Proxy)obj;
		o.Populate(props, initial, r, ref pos);
	}

	/// <summary>
	/// Each property is written as a flex-int tag from 1 to 13 followed by its value, but only when
	/// the value differs from its default (false, 0 or null). A reader must therefore treat a
	/// missing tag as the default. Tag 0 ends the list. For example, an object whose only
	/// non-default property is IsSupported = true writes tag 1, true, then tag 0.
	/// </summary>
	public void Serialize(object obj, Stream stream)
	{
		var o = (Zalsabex.Broker.Api.Mobile)obj;
		if (o.IsSupported != false)
		{
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteBoolean(o.IsSupported, stream);
		}
		if (o.RemoteAccessStatus != 0)
		{
			RemotingUtils.WriteFlexInt(2, stream);
			// The value is converted to a plain int on the wire.
			RemotingUtils.WriteInteger((int)o.RemoteAccessStatus, stream);
		}
		if (o.PortSelectMode != 0)
		{
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteInteger((int)o.PortSelectMode, stream);
		}
		if (o.LocalIPAddress != null)
		{
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteString(o.LocalIPAddress, stream);
		}
		if (o.PhysicalAddress != null)
		{
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteString(o.PhysicalAddress, stream);
		}
		if (o.ExternalIPAddress != null)
		{
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteString(o.ExternalIPAddress, stream);
		}
		if (o.ExternalIPv6Address != null)
		{
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteString(o.ExternalIPv6Address, stream);
		}
		if (o.RouterExternalIPAddress != null)
		{
			RemotingUtils.WriteFlexInt(8, stream);
			RemotingUtils.WriteString(o.RouterExternalIPAddress, stream);
		}
		if (o.ReasonForNotReady != null)
		{
			RemotingUtils.WriteFlexInt(9, stream);
			RemotingUtils.WriteString(o.ReasonForNotReady, stream);
		}
		if (o.RouterSupportsUPnP != false)
		{
			RemotingUtils.WriteFlexInt(10, stream);
			RemotingUtils.WriteBoolean(o.RouterSupportsUPnP, stream);
		}
		if (o.RouterSupportsNatPmp != false)
		{
			RemotingUtils.WriteFlexInt(11, stream);
			RemotingUtils.WriteBoolean(o.RouterSupportsNatPmp, stream);
		}
		if (o.RouterSupportsPCP != false)
		{
			RemotingUtils.WriteFlexInt(12, stream);
			RemotingUtils.WriteBoolean(o.RouterSupportsPCP, stream);
		}
		// A null CurrentPort is left out, and a set port is written with the optional-integer
		// encoding under tag 13.
		if (o.CurrentPort != null)
		{
			RemotingUtils.WriteFlexInt(13, stream);
			RemotingUtils.WriteOptionalInteger(o.CurrentPort, stream);
		}
		RemotingUtils.WriteFlexInt(0, stream); // end of properties
	}

	/// <summary>
	/// Bind and Unbind do nothing for this type.
	/// </summary>
	public void Bind(object obj)
	{
	}

	public void Unbind(object obj)
	{
	}

	/// <summary>
	/// Arguments are read from r starting at pos, which moves forward as they are read. Neither
	/// method returns data, so success is reported as empty bytes and a failed result is passed
	/// through as it is.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
	{
		var o = (Zalsabex.Broker.Api.Mobile)obj;
		switch (methodid)
		{
		case 768: // Zalsabex.Broker.Api.Mobile.SetCurrentPort
		{
			// The port is read as an optional integer, so a request may carry no port.
			var p_port = RemotingUtils.ReadOptionalInteger(r, ref pos);
			o.SetCurrentPort(p_port, 
				result =>
					{
						if (result.IsSuccess)
							cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
						else
							cb_result(new Result<byte[]>(result));
					});
			break;
		}
		case 769: // Zalsabex.Broker.Api.Mobile.VerifyPortForward
		{
			o.VerifyPortForward(
				result =>
					{
						if (result.IsSuccess)
							cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
						else
							cb_result(new Result<byte[]>(result));
					});
			break;
		}
		default:
			// An unknown id throws at once and never reaches cb_result.
			throw new MissingMethodException("unknown method id: " + methodid);
		}
	}
}
