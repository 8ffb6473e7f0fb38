/*
 * Five ITypeAdapter classes each convert one broker API type to and from the remoting wire format,
 * and all five follow the same pattern. Each adapter keeps the IRemotingContext it was built with.
 * It passes that context to the proxies it creates and uses it to write nested objects and to
 * decode object arguments. Serialize goes through the object's properties in a fixed order, writes
 * a numeric tag before each value that differs from its type's default, and ends with a 0. Call
 * maps a numeric method id and its encoded arguments onto a call on the local object, then reports
 * the outcome as bytes through a callback.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;

/// <summary>
/// Marshalling adapter for type Zalsabex.Broker.Api.JalvonoAudioDevice.
/// </summary>
public class Eldelin_Broker_Api_JalvonoAudioDevice_Adapter : ITypeAdapter
{
    /// <summary>
    /// Set once in the constructor and never replaced. Every proxy this adapter creates shares it,
    /// and Serialize and Call use it for nested objects.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_JalvonoAudioDevice_Adapter( IRemotingContext cx )
    {
        _cx = cx;
    }

    #region ITypeAdapter implementation

    /// <summary>
    /// Returns a proxy for the remote object with identifier oid instead of a local instance. The
    /// proxy receives this adapter's context along with the identifier.
    /// </summary>
    public object Create( long oid )
    {
        return new Eldelin_Broker_Api_JalvonoAudioDevice_Proxy( _cx, oid );
    }

    public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
    {
        // The hard cast throws InvalidCastException if obj is not this adapter's proxy type, for
        // example a plain local JalvonoAudioDevice. pos is passed by ref, so whatever the proxy
        // reads advances the caller's position.
        Eldelin_Broker_Api_JalvonoAudioDevice_Proxy proxy = (Eldelin_Broker_Api_JalvonoAudioDevice_Proxy) obj;
        proxy.Populate( props, initial, r, ref pos );
    }

    public void Serialize( object obj, Stream stream )
    {
        // Properties go out in a fixed order with tags 1 to 11. A property is written only when it
        // differs from its type's default, so a null string is left out entirely and any non-null
        // string is written.
        Zalsabex.Broker.Api.JalvonoAudioDevice value = (Zalsabex.Broker.Api.JalvonoAudioDevice) obj;
        if (value.Description != default(System.String))
        {
            // Each field is a tag from WriteFlexInt followed by its value, so a skipped field
            // leaves no placeholder in the stream.
            RemotingUtils.WriteFlexInt( 1, stream );
            RemotingUtils.WriteString( value.Description, stream );
        }
        if (value.Endpoint != default(Zalsabex.Broker.Api.Endpoint))
        {
            RemotingUtils.WriteFlexInt( 2, stream );
            // Object-valued fields are not encoded inline here. They are handed to the shared
            // context's PutObject.
            _cx.PutObject( value.Endpoint, stream );
        }
        // The default of bool is false, so only true is put on the wire. A false IsEnabled
        // produces no tag 3 at all.
        if (value.IsEnabled != default(System.Boolean))
        {
            RemotingUtils.WriteFlexInt( 3, stream );
            RemotingUtils.WriteBoolean( value.IsEnabled, stream );
        }
        if (value.CommonConfig != default(Zalsabex.Broker.Api.AudioDeviceCommonConfig))
        {
            RemotingUtils.WriteFlexInt( 4, stream );
            _cx.PutObject( value.CommonConfig, stream );
        }
        // Fields 5 to 11 are read through the AudioDevice view of the object. The cast makes the
        // base-type members the ones encoded even if JalvonoAudioDevice declares members with the
        // same names.
        if ( ((Zalsabex.Broker.Api.AudioDevice)value).Product != default(Zalsabex.Broker.Api.Product))
        {
            RemotingUtils.WriteFlexInt( 5, stream );
            _cx.PutObject( ((Zalsabex.Broker.Api.AudioDevice)value).Product, stream );
        }
        if ( ((Zalsabex.Broker.Api.AudioDevice)value).ProductState != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 6, stream );
            RemotingUtils.WriteString( ((Zalsabex.Broker.Api.AudioDevice)value).ProductState, stream );
        }
        if ( ((Zalsabex.Broker.Api.AudioDevice)value).BridgedProduct != default(Zalsabex.Broker.Api.Product))
        {
            RemotingUtils.WriteFlexInt( 7, stream );
            _cx.PutObject( ((Zalsabex.Broker.Api.AudioDevice)value).BridgedProduct, stream );
        }
        if ( ((Zalsabex.Broker.Api.AudioDevice)value).BridgedProductState != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 8, stream );
            RemotingUtils.WriteString( ((Zalsabex.Broker.Api.AudioDevice)value).BridgedProductState, stream );
        }
        if ( ((Zalsabex.Broker.Api.AudioDevice)value).Name != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 9, stream );
            RemotingUtils.WriteString( ((Zalsabex.Broker.Api.AudioDevice)value).Name, stream );
        }
        if ( ((Zalsabex.Broker.Api.AudioDevice)value).BridgedDeviceName != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 10, stream );
            RemotingUtils.WriteString( ((Zalsabex.Broker.Api.AudioDevice)value).BridgedDeviceName, stream );
        }
        if ( ((Zalsabex.Broker.Api.AudioDevice)value).EndpointType != default(Zalsabex.Broker.Api.EndpointType))
        {
            RemotingUtils.WriteFlexInt( 11, stream );
            // EndpointType is sent as its Int32 value, and the enum member whose value is 0 equals
            // the default and is skipped. For example, a member with value 2 produces tag 11
            // followed by the integer 2.
            RemotingUtils.WriteInteger( (System.Int32)((Zalsabex.Broker.Api.AudioDevice)value).EndpointType, stream );
        }
        // Tag 0 follows the last field. Field tags start at 1, so 0 cannot be taken for a field.
        // An object whose properties are all at their defaults is written as this 0 alone.
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    /// <summary>
    /// Binding needs no per-object setup, so this hook is empty.
    /// </summary>
    public void Bind( object obj )
    {
    }

    /// <summary>
    /// Unbinding likewise releases nothing.
    /// </summary>
    public void Unbind( object obj )
    {
    }

    /// <summary>
    /// Dispatches on methodid and decodes any arguments from r starting at pos. The target methods
    /// complete through callbacks, so the reply goes through cb_result rather than a return value,
    /// and it is sent whenever the target invokes its callback.
    /// </summary>
    public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result )
    {
        Zalsabex.Broker.Api.JalvonoAudioDevice value = (Zalsabex.Broker.Api.JalvonoAudioDevice) obj;
        switch( methodid )
        {
        case 436:
            {
                // On success the returned Endpoint is encoded with PutObject into a fresh
                // MemoryStream, and those bytes become the reply. On failure the Result is wrapped
                // as Result<byte[]> and no stream is created.
                value.Enable( delegate( Result<Endpoint> result )
                {
                    if (result.IsSuccess)
                    {
                        using ( MemoryStream stream = new MemoryStream() )
                        {
                            _cx.PutObject( result.Value, stream );
                            // ToArray copies the buffer before the using block disposes the
                            // stream.
                            cb_result(new Result<byte[]>( stream.ToArray() ));
                        }
                    }
                    else
                        cb_result(new Result<byte[]>( result ));
                } );
            }
            break;

        case 437:
            {
                // Disable yields no value, so success replies with RemotingUtils.EmptyBytes
                // instead of an encoded object.
                value.Disable( delegate( Result result )
                {
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>( result ));
                } );
            }
            break;

        // Ids 438 and 439 both call BeginSetup through the AudioDevice view. 438 uses the overload
        // without arguments, while 439 first decodes a BeginSetupParameters object from r. Both
        // reply with the encoded AudioDeviceSetup.
        case 438:
            {
                ((Zalsabex.Broker.Api.AudioDevice)value).BeginSetup( delegate( Result<AudioDeviceSetup> result )
                {
                    if (result.IsSuccess)
                    {
                        using ( MemoryStream stream = new MemoryStream() )
                        {
                            _cx.PutObject( result.Value, stream );
                            cb_result(new Result<byte[]>( stream.ToArray() ));
                        }
                    }
                    else
                        cb_result(new Result<byte[]>( result ));
                } );
            }
            break;

        case 439:
            {
                // GetObject reads the argument from r and advances pos past it. The cast throws
                // InvalidCastException if the decoded object is non-null and of a different type.
                var arg0 = (Zalsabex.Broker.Api.BeginSetupParameters)_cx.GetObject( r, ref pos );
                ((Zalsabex.Broker.Api.AudioDevice)value).BeginSetup( arg0, delegate( Result<AudioDeviceSetup> result )
                {
                    if (result.IsSuccess)
                    {
                        using ( MemoryStream stream = new MemoryStream() )
                        {
                            _cx.PutObject( result.Value, stream );
                            cb_result(new Result<byte[]>( stream.ToArray() ));
                        }
                    }
                    else
                        cb_result(new Result<byte[]>( result ));
                } );
            }
            break;

        default:
            // Any id not listed above, including ids handled by other adapters such as 432, raises
            // the remoting layer's MissingMethodException rather than
            // System.MissingMethodException, with the id in the message.
            throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid.ToString() );
        }
    }

    #endregion
}

/// <summary>
/// Marshalling adapter for type Zalsabex.Broker.Api.OHDPreset.
/// </summary>
public class Eldelin_Broker_Api_OHDPreset_Adapter : ITypeAdapter
{
    /// <summary>
    /// Used to create proxies and to write the three object-valued fields, tags 7 to 9.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_OHDPreset_Adapter( IRemotingContext cx )
    {
        _cx = cx;
    }

    #region ITypeAdapter implementation

    public object Create( long oid )
    {
        // The new proxy gets this adapter's context and the given oid, as in the other adapters.
        return new Eldelin_Broker_Api_OHDPreset_Proxy( _cx, oid );
    }

    public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
    {
        Eldelin_Broker_Api_OHDPreset_Proxy proxy = (Eldelin_Broker_Api_OHDPreset_Proxy) obj;
        // Same cast rule as the other adapters: obj must be this adapter's proxy type.
        proxy.Populate( props, initial, r, ref pos );
    }

    public void Serialize( object obj, Stream stream )
    {
        // Nine properties with tags 1 to 9. The first six are strings written inline with
        // WriteString. Product, Convolution and ParametricEqualizer are handed to _cx.PutObject.
        // Any property equal to its default is skipped.
        Zalsabex.Broker.Api.OHDPreset value = (Zalsabex.Broker.Api.OHDPreset) obj;
        if (value.PresetType != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 1, stream );
            RemotingUtils.WriteString( value.PresetType, stream );
        }
        if (value.PresetId != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 2, stream );
            RemotingUtils.WriteString( value.PresetId, stream );
        }
        if (value.Author != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 3, stream );
            RemotingUtils.WriteString( value.Author, stream );
        }
        if (value.Link != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 4, stream );
            RemotingUtils.WriteString( value.Link, stream );
        }
        if (value.Details != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 5, stream );
            RemotingUtils.WriteString( value.Details, stream );
        }
        if (value.ProductId != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 6, stream );
            RemotingUtils.WriteString( value.ProductId, stream );
        }
        if (value.Product != default(Zalsabex.Broker.Api.OHDProduct))
        {
            RemotingUtils.WriteFlexInt( 7, stream );
            _cx.PutObject( value.Product, stream );
        }
        if (value.Convolution != default(Zalsabex.Broker.Api.ConvolutionItem))
        {
            RemotingUtils.WriteFlexInt( 8, stream );
            _cx.PutObject( value.Convolution, stream );
        }
        if (value.ParametricEqualizer != default(Zalsabex.Broker.Api.ParametricEqualizerPreset))
        {
            RemotingUtils.WriteFlexInt( 9, stream );
            _cx.PutObject( value.ParametricEqualizer, stream );
        }
        // The closing 0 ends the preset's field list.
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    public void Bind( object obj )
    {
    }

    public void Unbind( object obj )
    {
    }

    public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result )
    {
        // OHDPreset exposes no remote methods, so every id falls to the default branch and throws.
        // The cast still runs first, so an obj of the wrong type throws InvalidCastException
        // before the id is checked.
        Zalsabex.Broker.Api.OHDPreset value = (Zalsabex.Broker.Api.OHDPreset) obj;
        switch( methodid )
        {
        default:
            throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid.ToString() );
        }
    }

    #endregion
}

/// <summary>
/// Marshalling adapter for type Zalsabex.Broker.Api.OHDProduct.
/// </summary>
public class Eldelin_Broker_Api_OHDProduct_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_OHDProduct_Adapter( IRemotingContext cx )
    {
        _cx = cx;
    }

    #region ITypeAdapter implementation

    public object Create( long oid )
    {
        // Returns a proxy bound to this adapter's context rather than a local OHDProduct.
        return new Eldelin_Broker_Api_OHDProduct_Proxy( _cx, oid );
    }

    public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
    {
        Eldelin_Broker_Api_OHDProduct_Proxy proxy = (Eldelin_Broker_Api_OHDProduct_Proxy) obj;
        proxy.Populate( props, initial, r, ref pos );
    }

    public void Serialize( object obj, Stream stream )
    {
        // Ten properties: six strings (tags 1 to 6), two images (7 and 8), the vendor (9) and the
        // preset collection (10).
        Zalsabex.Broker.Api.OHDProduct value = (Zalsabex.Broker.Api.OHDProduct) obj;
        if (value.ProductId != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 1, stream );
            RemotingUtils.WriteString( value.ProductId, stream );
        }
        if (value.Name != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 2, stream );
            RemotingUtils.WriteString( value.Name, stream );
        }
        if (value.Blurb != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 3, stream );
            RemotingUtils.WriteString( value.Blurb, stream );
        }
        if (value.Type != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 4, stream );
            RemotingUtils.WriteString( value.Type, stream );
        }
        if (value.SubType != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 5, stream );
            RemotingUtils.WriteString( value.SubType, stream );
        }
        if (value.VendorId != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 6, stream );
            RemotingUtils.WriteString( value.VendorId, stream );
        }
        if (value.LineArtSvg != default(Zalsabex.Broker.Api.Image))
        {
            RemotingUtils.WriteFlexInt( 7, stream );
            _cx.PutObject( value.LineArtSvg, stream );
        }
        if (value.LineArtPng != default(Zalsabex.Broker.Api.Image))
        {
            RemotingUtils.WriteFlexInt( 8, stream );
            _cx.PutObject( value.LineArtPng, stream );
        }
        if (value.Vendor != default(Zalsabex.Broker.Api.OHDVendor))
        {
            RemotingUtils.WriteFlexInt( 9, stream );
            _cx.PutObject( value.Vendor, stream );
        }
        // The collection is compared by reference against null, so an empty but non-null
        // collection is still written under tag 10. It is passed whole to PutObject rather than
        // element by element.
        if (value.Presets != default(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.OHDPreset>))
        {
            RemotingUtils.WriteFlexInt( 10, stream );
            _cx.PutObject( value.Presets, stream );
        }
        // The closing 0 ends the product's field list.
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    public void Bind( object obj )
    {
    }

    public void Unbind( object obj )
    {
    }

    public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result )
    {
        // OHDProduct has no remote methods, so after the cast every id throws.
        Zalsabex.Broker.Api.OHDProduct value = (Zalsabex.Broker.Api.OHDProduct) obj;
        switch( methodid )
        {
        default:
            throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid.ToString() );
        }
    }

    #endregion
}

/// <summary>
/// Marshalling adapter for type Zalsabex.Broker.Api.OHDVendor.
/// </summary>
public class Eldelin_Broker_Api_OHDVendor_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_OHDVendor_Adapter( IRemotingContext cx )
    {
        _cx = cx;
    }

    #region ITypeAdapter implementation

    public object Create( long oid )
    {
        // Returns a proxy bound to this adapter's context rather than a local OHDVendor.
        return new Eldelin_Broker_Api_OHDVendor_Proxy( _cx, oid );
    }

    public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
    {
        Eldelin_Broker_Api_OHDVendor_Proxy proxy = (Eldelin_Broker_Api_OHDVendor_Proxy) obj;
        proxy.Populate( props, initial, r, ref pos );
    }

    public void Serialize( object obj, Stream stream )
    {
        // Seven properties: four strings (tags 1 to 4), the logo image (5), and two collections,
        // Products (6) and AllPresets (7).
        Zalsabex.Broker.Api.OHDVendor value = (Zalsabex.Broker.Api.OHDVendor) obj;
        if (value.VendorId != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 1, stream );
            RemotingUtils.WriteString( value.VendorId, stream );
        }
        if (value.Name != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 2, stream );
            RemotingUtils.WriteString( value.Name, stream );
        }
        if (value.OfficialName != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 3, stream );
            RemotingUtils.WriteString( value.OfficialName, stream );
        }
        if (value.Blurb != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 4, stream );
            RemotingUtils.WriteString( value.Blurb, stream );
        }
        if (value.Logo != default(Zalsabex.Broker.Api.Image))
        {
            RemotingUtils.WriteFlexInt( 5, stream );
            _cx.PutObject( value.Logo, stream );
        }
        // Each collection is written whole through PutObject whenever it is not null, even when it
        // is empty.
        if (value.Products != default(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.OHDProduct>))
        {
            RemotingUtils.WriteFlexInt( 6, stream );
            _cx.PutObject( value.Products, stream );
        }
        if (value.AllPresets != default(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.OHDPreset>))
        {
            RemotingUtils.WriteFlexInt( 7, stream );
            _cx.PutObject( value.AllPresets, stream );
        }
        // The closing 0 ends the vendor's field list.
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    public void Bind( object obj )
    {
    }

    public void Unbind( object obj )
    {
    }

    public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result )
    {
        // OHDVendor has no remote methods, so after the cast every id throws.
        Zalsabex.Broker.Api.OHDVendor value = (Zalsabex.Broker.Api.OHDVendor) obj;
        switch( methodid )
        {
        default:
            throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid.ToString() );
        }
    }

    #endregion
}

/// <summary>
/// Marshalling adapter for type Zalsabex.Broker.Api.HeadphoneEqItem.
/// </summary>
public class Eldelin_Broker_Api_HeadphoneEqItem_Adapter : ITypeAdapter
{
    /// <summary>
    /// Used for proxies, for the four object-valued fields, and to decode the preset argument of
    /// method 432.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_HeadphoneEqItem_Adapter( IRemotingContext cx )
    {
        _cx = cx;
    }

    #region ITypeAdapter implementation

    public object Create( long oid )
    {
        // Returns a proxy bound to this adapter's context rather than a local HeadphoneEqItem.
        return new Eldelin_Broker_Api_HeadphoneEqItem_Proxy( _cx, oid );
    }

    public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
    {
        Eldelin_Broker_Api_HeadphoneEqItem_Proxy proxy = (Eldelin_Broker_Api_HeadphoneEqItem_Proxy) obj;
        proxy.Populate( props, initial, r, ref pos );
    }

    public void Serialize( object obj, Stream stream )
    {
        // Tags 1 to 4 are collections or presets written through PutObject, and tags 5 to 7 are
        // strings. SelectedPreset and UpdatedPreset share the OHDPreset type but use separate
        // tags, so either can be present without the other.
        Zalsabex.Broker.Api.HeadphoneEqItem value = (Zalsabex.Broker.Api.HeadphoneEqItem) obj;
        if (value.Vendors != default(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.OHDVendor>))
        {
            RemotingUtils.WriteFlexInt( 1, stream );
            _cx.PutObject( value.Vendors, stream );
        }
        if (value.Products != default(System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.OHDProduct>))
        {
            RemotingUtils.WriteFlexInt( 2, stream );
            _cx.PutObject( value.Products, stream );
        }
        if (value.SelectedPreset != default(Zalsabex.Broker.Api.OHDPreset))
        {
            RemotingUtils.WriteFlexInt( 3, stream );
            _cx.PutObject( value.SelectedPreset, stream );
        }
        if (value.UpdatedPreset != default(Zalsabex.Broker.Api.OHDPreset))
        {
            RemotingUtils.WriteFlexInt( 4, stream );
            _cx.PutObject( value.UpdatedPreset, stream );
        }
        if (value.BaseUrl != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 5, stream );
            RemotingUtils.WriteString( value.BaseUrl, stream );
        }
        if (value.CustomUrl != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 6, stream );
            RemotingUtils.WriteString( value.CustomUrl, stream );
        }
        if (value.LoadStatus != default(System.String))
        {
            RemotingUtils.WriteFlexInt( 7, stream );
            RemotingUtils.WriteString( value.LoadStatus, stream );
        }
        // The closing 0 ends the item's field list.
        RemotingUtils.WriteFlexInt( 0, stream );
    }

    public void Bind( object obj )
    {
    }

    public void Unbind( object obj )
    {
    }

    public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result )
    {
        // Four methods with ids 432 to 435, none of which returns a value. Success replies with
        // EmptyBytes and failure wraps the Result.
        Zalsabex.Broker.Api.HeadphoneEqItem value = (Zalsabex.Broker.Api.HeadphoneEqItem) obj;
        switch( methodid )
        {
        case 432:
            {
                // The preset argument is decoded as an object through the context. The string
                // arguments of 433 and 435 are read directly with RemotingUtils.ReadString
                // instead.
                var arg0 = (Zalsabex.Broker.Api.OHDPreset)_cx.GetObject( r, ref pos );
                value.SetPreset( arg0, delegate( Result result )
                {
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>( result ));
                } );
            }
            break;

        case 433:
            {
                // ReadString reads the string argument from r and advances pos past it.
                var arg0 = (System.String)RemotingUtils.ReadString( r, ref pos );
                value.ExportToParametricEQ( arg0, delegate( Result result )
                {
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>( result ));
                } );
            }
            break;

        case 434:
            {
                // Load takes no arguments, so r and pos are left unread.
                value.Load( delegate( Result result )
                {
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>( result ));
                } );
            }
            break;

        case 435:
            {
                // The URL string is decoded from r the same way as in 433 before SetCustomUrl is
                // called.
                var arg0 = (System.String)RemotingUtils.ReadString( r, ref pos );
                value.SetCustomUrl( arg0, delegate( Result result )
                {
                    if (result.IsSuccess)
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    else
                        cb_result(new Result<byte[]>( result ));
                } );
            }
            break;

        default:
            // Ids 436 to 439 belong to the audio device adapter and are not handled here, so they
            // land in this branch too.
            throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid.ToString() );
        }
    }

    #endregion
}
