/*
 * Bridges an AirPlayAudioDevice to the remoting layer in both directions. Create and Populate
 * build client-side proxies from an object id and fill them from received bytes. Serialize writes
 * the device's current state as tag/value pairs ended by a zero tag. Call decodes a method id and
 * its arguments from a byte buffer, invokes the matching device method and encodes any result back
 * through a callback. Serialize, Call and every proxy share one IRemotingContext, which carries
 * nested objects both ways.
 */
using System;
using System.IO;

using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker.Api;

/// <summary>
/// Remoting adapter for AirPlayAudioDevice. Its tag numbers are independent of the GALVELIN adapter's,
/// so the same property can carry a different tag here.
/// </summary>
public class Eldelin_Broker_Api_AirPlayAudioDevice_Adapter: ITypeAdapter
{
	/// <summary>
	/// Context used to write and read nested objects such as the endpoint, config, product and
	/// setup parameters; it is also handed to every proxy this adapter creates.
	/// </summary>
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_AirPlayAudioDevice_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_AirPlayAudioDevice_Proxy(_cx, oid);
	}

	/// <summary>
	/// Reading starts at pos in r, and through the ref, pos is left after whatever the proxy
	/// consumed. obj must be a proxy built by Create, or the cast throws InvalidCastException.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var proxy = (Eldelin_Broker_Api_AirPlayAudioDevice_Proxy)obj;

		proxy.Populate(props, initial, r, ref pos);
	}

	public void Serialize(object obj, Stream stream)
	{
		// Each field is written only when it differs from its default: null strings and objects,
		// false booleans and a zero EndpointType are skipped, so a reader must treat a missing tag
		// as that default. For example, a device with only Name set and every flag false yields
		// tag 17, the name, then tag 0.
		var api = (AirPlayAudioDevice)obj;

		if (api.AirPlayDeviceId != null) {
			RemotingUtils.WriteFlexInt( 1, stream );
			RemotingUtils.WriteString( api.AirPlayDeviceId, stream );
		}
		if (api.IPAddress != null) {
			RemotingUtils.WriteFlexInt( 2, stream );
			RemotingUtils.WriteString( api.IPAddress, stream );
		}
		if (api.Model != null) {
			RemotingUtils.WriteFlexInt( 3, stream );
			RemotingUtils.WriteString( api.Model, stream );
		}
		if (api.Version != null) {
			RemotingUtils.WriteFlexInt( 4, stream );
			RemotingUtils.WriteString( api.Version, stream );
		}
		if (api.AirPlayVersion != null) {
			RemotingUtils.WriteFlexInt( 5, stream );
			RemotingUtils.WriteString( api.AirPlayVersion, stream );
		}
		if (api.RequiresPassword) {
			RemotingUtils.WriteFlexInt( 6, stream );
			RemotingUtils.WriteBoolean( api.RequiresPassword, stream );
		}
		if (api.RequiresVerification) {
			RemotingUtils.WriteFlexInt( 7, stream );
			RemotingUtils.WriteBoolean( api.RequiresVerification, stream );
		}
		if (api.IsEnabled) {
			RemotingUtils.WriteFlexInt( 8, stream );
			RemotingUtils.WriteBoolean( api.IsEnabled, stream );
		}
		if (api.Endpoint != null) {
			RemotingUtils.WriteFlexInt( 9, stream );
			_cx.PutObject( api.Endpoint, stream, false );
		}
		if (api.CommonConfig != null) {
			RemotingUtils.WriteFlexInt( 10, stream );
			_cx.PutObject( api.CommonConfig, stream, false );
		}
		if (api.SupportsDisableVolume) {
			RemotingUtils.WriteFlexInt( 11, stream );
			RemotingUtils.WriteBoolean( api.SupportsDisableVolume, stream );
		}
		if (api.DisableVolume) {
			RemotingUtils.WriteFlexInt( 12, stream );
			RemotingUtils.WriteBoolean( api.DisableVolume, stream );
		}
		// Properties inherited from AudioDevice come after the device's own fields and take tags
		// 13-19 here.
		if (((AudioDevice)api).Product != null) {
			RemotingUtils.WriteFlexInt( 13, stream );
			_cx.PutObject( ((AudioDevice)api).Product, stream, false );
		}
		if (((AudioDevice)api).ProductState != null) {
			RemotingUtils.WriteFlexInt( 14, stream );
			RemotingUtils.WriteString( ((AudioDevice)api).ProductState, stream );
		}
		if (((AudioDevice)api).BridgedProduct != null) {
			RemotingUtils.WriteFlexInt( 15, stream );
			_cx.PutObject( ((AudioDevice)api).BridgedProduct, stream, false );
		}
		if (((AudioDevice)api).BridgedProductState != null) {
			RemotingUtils.WriteFlexInt( 16, stream );
			RemotingUtils.WriteString( ((AudioDevice)api).BridgedProductState, stream );
		}
		if (((AudioDevice)api).Name != null) {
			RemotingUtils.WriteFlexInt( 17, stream );
			RemotingUtils.WriteString( ((AudioDevice)api).Name, stream );
		}
		if (((AudioDevice)api).BridgedDeviceName != null) {
			RemotingUtils.WriteFlexInt( 18, stream );
			RemotingUtils.WriteString( ((AudioDevice)api).BridgedDeviceName, stream );
		}
		// EndpointType travels as its underlying int value.
		if (((AudioDevice)api).EndpointType != 0) {
			RemotingUtils.WriteFlexInt( 19, stream );
			RemotingUtils.WriteInteger( (int)((AudioDevice)api).EndpointType, stream );
		}
		// Tag 0 ends the field list, which is why no field uses tag 0.
		RemotingUtils.WriteFlexInt( 0, stream );
	}

	public void Bind(object obj)
	{
	}

	public void Unbind(object obj)
	{
	}

	/// <summary>
	/// The method ids 286-291 must match the client proxy. SetDisableVolume does not answer
	/// through cb_result.
	/// </summary>
	public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
	{
		// Arguments are read from r in each method's order, advancing pos. A reply, when one
		// exists, reaches the caller only through cb_result from inside the device's callback.
		var k = (AirPlayAudioDevice)obj;

		switch (methodid) {
		case 286: {
			var _password = RemotingUtils.ReadString( r, ref pos );

			// On success the returned object is encoded through the context into a fresh buffer.
			// On failure the failed result is passed to Result<byte[]>, so the error goes back
			// instead of a payload.
			k.Enable( _password, result => {
				if (result.IsSuccess) {
					using (var v = new MemoryStream()) {
						_cx.PutObject( result.Value, v, false );

						cb_result( new Result<byte[]>( v.ToArray() ) );
					}
				}
				else {
					cb_result( new Result<byte[]>( result ) );
				}
			} );
			break;
		}
		case 287: {
			k.Disable( result => {
				if (result.IsSuccess) {
					// Disable returns no value, so success is answered with an empty byte array.
					cb_result( new Result<byte[]>( RemotingUtils.EmptyBytes ) );
				}
				else {
					cb_result( new Result<byte[]>( result ) );
				}
			} );
			break;
		}
		case 288: {
			var _disableVolume = RemotingUtils.ReadBoolean( r, ref pos );

			k.SetDisableVolume( _disableVolume );

			break;
		}
		case 289: {
			// This takes no arguments; the reply is the boolean written directly.
			k.StartPin( result => {
				if (result.IsSuccess) {
					using (var v = new MemoryStream()) {
						RemotingUtils.WriteBoolean( result.Value, v );

						cb_result( new Result<byte[]>( v.ToArray() ) );
					}
				}
				else {
					cb_result( new Result<byte[]>( result ) );
				}
			} );
			break;
		}
		case 290: {
			k.BeginSetup( result => {
				if (result.IsSuccess) {
					using (var v = new MemoryStream()) {
						_cx.PutObject( result.Value, v, false );

						cb_result( new Result<byte[]>( v.ToArray() ) );
					}
				}
				else {
					cb_result( new Result<byte[]>( result ) );
				}
			} );
			break;
		}
		case 291: {
			// This BeginSetup overload is told apart from the parameterless one (290) only by its
			// method id. Its BeginSetupParameters argument is read from r as a nested object, and
			// the cast throws if the context returns another type.
			var _cb = (BeginSetupParameters)_cx.GetObject( r, ref pos );

			k.BeginSetup( _cb, result => {
				if (result.IsSuccess) {
					using (var v = new MemoryStream()) {
						_cx.PutObject( result.Value, v, false );

						cb_result( new Result<byte[]>( v.ToArray() ) );
					}
				}
				else {
					cb_result( new Result<byte[]>( result ) );
				}
			} );
			break;
		}
		default:
			// Any id outside 286-291 raises MissingMethodException instead of replying through
			// cb_result.
			throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid.ToString() );
		}
	}
}
