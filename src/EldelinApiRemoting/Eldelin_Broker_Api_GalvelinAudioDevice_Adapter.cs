/*
 * Exposes a GalvelinAudioDevice over remoting. Create and Populate make and fill client proxies,
 * Serialize writes the device's state as tagged fields ended by tag 0, and Call maps method ids
 * 292-298 to device calls. Arguments come from the received buffer at pos, nested objects pass
 * through the shared IRemotingContext, and results return through the supplied callback. The
 * numbering differs from the AirPlay adapter's: IsEnabled, for example, is tag 6 here but tag 8
 * there, so both ends must use the adapter for the same device type.
 */
using System;
using System.IO;

using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Remoting adapter for GalvelinAudioDevice. It writes the device's state as tagged fields and sends
/// incoming method ids to the device.
/// </summary>
public class Eldelin_Broker_Api_GalvelinAudioDevice_Adapter: ITypeAdapter
{
	/// <summary>
	/// Context used for nested objects in Serialize and Call; every proxy from Create shares it.
	/// </summary>
	private readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_GalvelinAudioDevice_Adapter(IRemotingContext cx)
	{
		_cx = cx;
	}

	public object Create(long oid)
	{
		return new Eldelin_Broker_Api_GalvelinAudioDevice_Proxy(_cx, oid);
	}

	/// <summary>
	/// obj must come from Create, or the cast throws. pos advances past the bytes the proxy reads.
	/// </summary>
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
		var proxy = (Eldelin_Broker_Api_GalvelinAudioDevice_Proxy)obj;

		proxy.Populate(props, initial, r, ref pos);
	}

	public void Serialize(object obj, Stream stream)
	{
		var api = (GalvelinAudioDevice)obj;

		// Tags 1-16 carry the device's own fields, and each one is skipped when null or false, so
		// absence means the default.
		if (api.GalvelinDeviceId != null) {
			RemotingUtils.WriteFlexInt( 1, stream );
			RemotingUtils.WriteString( api.GalvelinDeviceId, stream );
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
		if (api.Serial != null) {
			RemotingUtils.WriteFlexInt( 5, stream );
			RemotingUtils.WriteString( api.Serial, stream );
		}
		if (api.IsEnabled) {
			RemotingUtils.WriteFlexInt( 6, stream );
			RemotingUtils.WriteBoolean( api.IsEnabled, stream );
		}
		if (api.Endpoint != null) {
			RemotingUtils.WriteFlexInt( 7, stream );
			_cx.PutObject( api.Endpoint, stream, false );
		}
		if (api.CommonConfig != null) {
			RemotingUtils.WriteFlexInt( 8, stream );
			_cx.PutObject( api.CommonConfig, stream, false );
		}
		if (api.SupportsDisableVolume) {
			RemotingUtils.WriteFlexInt( 9, stream );
			RemotingUtils.WriteBoolean( api.SupportsDisableVolume, stream );
		}
		if (api.DisableVolume) {
			RemotingUtils.WriteFlexInt( 10, stream );
			RemotingUtils.WriteBoolean( api.DisableVolume, stream );
		}
		// Each capability flag comes before its list of options and its current choice: tag 11 is
		// the flag, tag 12 the supported multipliers, and tag 13 the chosen multiplier.
		if (api.SupportsMaxSampleRateMultiplier) {
			RemotingUtils.WriteFlexInt( 11, stream );
			RemotingUtils.WriteBoolean( api.SupportsMaxSampleRateMultiplier, stream );
		}
		if (api.SupportedMaxSampleRateMultipliers != null) {
			RemotingUtils.WriteFlexInt( 12, stream );
			_cx.PutObject( api.SupportedMaxSampleRateMultipliers, stream, false );
		}
		// A null multiplier produces no tag 13 at all, so the reader sees it as unset.
		if (api.MaxSampleRateMultiplier != null) {
			RemotingUtils.WriteFlexInt( 13, stream );
			RemotingUtils.WriteOptionalInteger( api.MaxSampleRateMultiplier, stream );
		}
		if (api.SupportsMaxBitsPerSample) {
			RemotingUtils.WriteFlexInt( 14, stream );
			RemotingUtils.WriteBoolean( api.SupportsMaxBitsPerSample, stream );
		}
		if (api.SupportedMaxBitsPerSample != null) {
			RemotingUtils.WriteFlexInt( 15, stream );
			_cx.PutObject( api.SupportedMaxBitsPerSample, stream, false );
		}
		if (api.MaxBitsPerSample != null) {
			RemotingUtils.WriteFlexInt( 16, stream );
			RemotingUtils.WriteOptionalInteger( api.MaxBitsPerSample, stream );
		}
		// Inherited AudioDevice properties take tags 17-23 here, four higher than in the AirPlay
		// adapter because of the four extra sample-rate and bit-depth fields.
		if (((AudioDevice)api).Product != null) {
			RemotingUtils.WriteFlexInt( 17, stream );
			_cx.PutObject( ((AudioDevice)api).Product, stream, false );
		}
		if (((AudioDevice)api).ProductState != null) {
			RemotingUtils.WriteFlexInt( 18, stream );
			RemotingUtils.WriteString( ((AudioDevice)api).ProductState, stream );
		}
		if (((AudioDevice)api).BridgedProduct != null) {
			RemotingUtils.WriteFlexInt( 19, stream );
			_cx.PutObject( ((AudioDevice)api).BridgedProduct, stream, false );
		}
		if (((AudioDevice)api).BridgedProductState != null) {
			RemotingUtils.WriteFlexInt( 20, stream );
			RemotingUtils.WriteString( ((AudioDevice)api).BridgedProductState, stream );
		}
		if (((AudioDevice)api).Name != null) {
			RemotingUtils.WriteFlexInt( 21, stream );
			RemotingUtils.WriteString( ((AudioDevice)api).Name, stream );
		}
		if (((AudioDevice)api).BridgedDeviceName != null) {
			RemotingUtils.WriteFlexInt( 22, stream );
			RemotingUtils.WriteString( ((AudioDevice)api).BridgedDeviceName, stream );
		}
		// A zero EndpointType is left out; any other value is written as its int.
		if (((AudioDevice)api).EndpointType != 0) {
			RemotingUtils.WriteFlexInt( 23, stream );
			RemotingUtils.WriteInteger( (int)((AudioDevice)api).EndpointType, stream );
		}
		// The zero tag terminates the list for the reader.
		RemotingUtils.WriteFlexInt( 0, stream );
	}

	public void Bind(object obj)
	{
	}

	public void Unbind(object obj)
	{
	}

	public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
	{
		// A non-GalvelinAudioDevice obj makes this cast throw before any argument is read.
		var k = (GalvelinAudioDevice)obj;

		switch (methodid) {
		case 292: {
			// Unlike AirPlay's Enable, this one reads no password from r. On success the returned
			// object is encoded through the context.
			k.Enable( result => {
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
		case 293: {
			k.Disable( result => {
				if (result.IsSuccess) {
					// Success carries no value, so the reply is an empty byte array.
					cb_result( new Result<byte[]>( RemotingUtils.EmptyBytes ) );
				}
				else {
					cb_result( new Result<byte[]>( result ) );
				}
			} );
			break;
		}
		case 294: {
			// Ids 294-296 each read one argument and never call cb_result, so the caller gets no
			// reply from this adapter for them.
			var _disableVolume = RemotingUtils.ReadBoolean( r, ref pos );

			k.SetDisableVolume( _disableVolume );

			break;
		}
		case 295: {
			// The argument is read as an optional integer, so either null or a number can arrive,
			// and it is passed on as read.
			var _value = RemotingUtils.ReadOptionalInteger( r, ref pos );

			k.SetMaxSampleRateMultiplier( _value );

			break;
		}
		case 296: {
			var _value = RemotingUtils.ReadOptionalInteger( r, ref pos );

			k.SetMaxBitsPerSample( _value );

			break;
		}
		case 297: {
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
		case 298: {
			// The parameterized BeginSetup differs from 297 only in the nested
			// BeginSetupParameters read from r.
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
			// Ids outside 292-298 raise MissingMethodException, and no callback is made.
			throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid.ToString() );
		}
	}
}
