/*
 * Connects HQPlayerAudioDevice objects to the remoting layer. Create makes a proxy for a remote
 * object id, and Populate passes incoming property bytes to that proxy. Serialize writes a local
 * device's set properties as tagged fields. Call decodes a method id and its arguments from a byte
 * buffer, runs the method on the device and reports the outcome as bytes through a callback.
 * Proxies and nested objects all go through the one context given to the constructor.
 */
using Base;
using Eldelin.Broker.Api;
using Eldelin.Broker.Remoting;
using System;
using System.IO;
public class Eldelin_Broker_Api_HQPlayerAudioDevice_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Context handed to every proxy this adapter creates, and used by Serialize and Call to write
    /// and read nested API objects.
    /// </summary>
    private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
    
    public Eldelin_Broker_Api_HQPlayerAudioDevice_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Returns a new proxy tied to this adapter's context for the given object id; nothing is
    /// cached here, so two calls with the same oid give two distinct proxies.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_HQPlayerAudioDevice_Proxy(_cx, oid);
    }

    public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, 
        bool initial, byte[] r, ref int pos)
    {
        // obj must be a proxy made by Create, since any other type makes this cast throw
        // InvalidCastException; the proxy reads the bytes itself and moves pos past what it
        // consumed.
        Eldelin_Broker_Api_HQPlayerAudioDevice_Proxy h = (Eldelin_Broker_Api_HQPlayerAudioDevice_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    
    public void Serialize(object obj, Stream stream)
    {
        // Each property that is set is written as a flex-int tag followed by its value, while null
        // references and the default EndpointType are left out entirely; a device with only Name
        // set writes tag 8, the string, and then the closing tag 0.
        Eldelin.Broker.Api.HQPlayerAudioDevice h = (Eldelin.Broker.Api.HQPlayerAudioDevice)obj;

        if (h.Hostname != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(h.Hostname, stream);
        }
        if (h.Endpoint != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            // Nested API objects are written through the context rather than inline, with the flag
            // set to false for every nested object in this method.
            _cx.PutObject(h.Endpoint, stream, false);
        }
        if (h.CommonConfig != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.CommonConfig, stream, false);
        }
        if (h.Product != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(h.Product, stream, false);
        }
        if (h.ProductState != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(h.ProductState, stream);
        }
        if (h.BridgedProduct != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(h.BridgedProduct, stream, false);
        }
        if (h.BridgedProductState != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteString(h.BridgedProductState, stream);
        }
        if (h.Name != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteString(h.Name, stream);
        }
        if (h.BridgedDeviceName != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteString(h.BridgedDeviceName, stream);
        }
        if (h.EndpointType != default(EndpointType))
        {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteInteger((int)h.EndpointType, stream);
        }
        
        // Tag 0 marks the end of the field list, so no property can use 0 as its tag.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {}
    public void Unbind(object obj) {}

    public void Call(object obj, int methodid, byte[] r, ref int pos, 
        ResultCallback<byte[]> cb_result)
    {
        // Reads any arguments for methodid from r starting at pos, then turns the method's
        // asynchronous result into bytes for cb_result; a success with no value is sent as empty
        // bytes, and a failure is wrapped in the byte result instead of being thrown.
        Eldelin.Broker.Api.HQPlayerAudioDevice h = (Eldelin.Broker.Api.HQPlayerAudioDevice)obj;
        
        switch(methodid)
        {        
        case 210:        
            h.Remove( 
              delegate(Result result)
              {
                  if (result.IsSuccess)
                  {
                      cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                  }
                  else
                  {
                      cb_result(new Result<byte[]>(result));
                  }
              } );
            break;
                     
        case 211:        
            h.BeginSetup( 
              delegate(Result<Eldelin.Broker.Api.AudioDeviceSetup> result)
              {
                  if (result.IsSuccess)
                  {
                      using (MemoryStream s = new MemoryStream())
                      {
                          // The value is written through the context into a new stream, and
                          // ToArray copies the bytes out before the using block disposes the
                          // stream.
                          _cx.PutObject(result.Value, s, false);
                          cb_result(new Result<byte[]>(s.ToArray()));
                      }
                  }
                  else
                  {
                      cb_result(new Result<byte[]>(result));
                  }
              } );
            break;
                     
        case 212:        
            {     
            // Id 212 is the BeginSetup overload that takes parameters, while 211 takes none; the
            // argument is read from r as an object, and an object of any other type makes the cast
            // throw.
            Eldelin.Broker.Api.BeginSetupParameters fa0 = (Eldelin.Broker.Api.BeginSetupParameters)_cx.GetObject(
                r, ref pos);
                           
            h.BeginSetup(fa0,  
              delegate(Result<Eldelin.Broker.Api.AudioDeviceSetup> result)
              {
                  if (result.IsSuccess)
                  {
                      using (MemoryStream s = new MemoryStream())
                      {
                          _cx.PutObject(result.Value, s, false);
                          cb_result(new Result<byte[]>(s.ToArray()));
                      }
                  }
                  else
                  {
                      cb_result(new Result<byte[]>(result));
                  }
              } );
            }              
            break;
                     
        default:        
            // Any id other than 210, 211 or 212 is rejected here before any argument is read.
            throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
