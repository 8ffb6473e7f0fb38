/*
 * Connects SqueezeboxAudioDevice objects to the remoting layer. Create and Populate build and fill
 * proxies for remote objects. Serialize writes every set property of a local device as a tagged
 * field: simple values are written inline, lists are bracketed by a length prefix, and nested API
 * objects go through the shared context. Call maps a method id to one of the device's setters or
 * asynchronous actions and reads that method's single argument, if it has one, from the request
 * buffer. Asynchronous results come back through a callback as bytes: empty for a plain success, a
 * serialized object for a value, or the wrapped failure.
 */
using Base;
using Eldelin.Broker.Api;
using Eldelin.Broker.Remoting;
using System;
using System.IO;
public class Eldelin_Broker_Api_SqueezeboxAudioDevice_Adapter : Eldelin.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Shared by every proxy from Create, and by Serialize and Call for nested objects such as
    /// Endpoint, CommonConfig and BeginSetupParameters.
    /// </summary>
    private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
    
    public Eldelin_Broker_Api_SqueezeboxAudioDevice_Adapter(Eldelin.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Each call gives a new proxy bound to _cx for this oid; no lookup of an existing proxy
    /// happens here.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_SqueezeboxAudioDevice_Proxy(_cx, oid);
    }

    public void Populate(Eldelin.Broker.Remoting.PropertyMapping[] props, object obj, 
        bool initial, byte[] r, ref int pos)
    {
        // Only proxies made by Create are accepted, because any other object makes the cast throw;
        // the proxy itself consumes the property bytes and moves pos forward.
        Eldelin_Broker_Api_SqueezeboxAudioDevice_Proxy h = (Eldelin_Broker_Api_SqueezeboxAudioDevice_Proxy)obj;
        h.Populate(props, initial, r, ref pos);
    }
    
    public void Serialize(object obj, Stream stream)
    {
        // Tags 1 to 42 are numbered for this type alone, so shared properties such as Name use tag
        // 40 here but tag 8 in the HQPlayer adapter. A field is left out whenever it holds its
        // type's default value: null, 0, false or the default enum member.
        Eldelin.Broker.Api.SqueezeboxAudioDevice h = (Eldelin.Broker.Api.SqueezeboxAudioDevice)obj;

        if (h.Model != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(h.Model, stream);
        }
        if (h.Uuid != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(h.Uuid, stream);
        }
        if (h.MacAddress != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(h.MacAddress, stream);
        }
        // Zero and unset look the same on the wire, so a MaxSampleRate of 0 produces no tag 4 at
        // all.
        if (h.MaxSampleRate != 0)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteInteger(h.MaxSampleRate, stream);
        }
        if (h.IPAddress != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(h.IPAddress, stream);
        }
        // Boolean fields are written only when true, so a false flag is sent by omitting its tag,
        // and tag 6 is followed only by a true value.
        if (h.IsEnabled != false)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteBoolean(h.IsEnabled, stream);
        }
        if (h.Endpoint != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(h.Endpoint, stream, false);
        }
        if (h.SupportsDsdStrategy != false)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteBoolean(h.SupportsDsdStrategy, stream);
        }
        // A null list writes nothing, but an empty list still writes tag 9 and a count of 0, so on
        // the wire an empty list differs from a missing one.
        if (h.SupportedDsdStrategies != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            // The marker returned by BeginLengthPrefix must be passed to the matching
            // EndLengthPrefix after the count and every item are written; each list below uses its
            // own marker variable in the same order.
            int i = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.SupportedDsdStrategies.Count, stream);
            foreach (DsdStrategy item in h.SupportedDsdStrategies)
            {
                // Each enum value is written as its underlying integer, so for example a list of
                // two strategies writes the count 2 followed by two integers.
                RemotingUtils.WriteInteger((int)item, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, i);
        }
        if (h.DsdStrategy != default(DsdStrategy))
        {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteInteger((int)h.DsdStrategy, stream);
        }
        if (h.SupportsMaxSampleRateMultiplier != false)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteBoolean(h.SupportsMaxSampleRateMultiplier, stream);
        }
        // Unlike the other numeric fields, this nullable one is tested against null rather than 0,
        // so a value of 0 is still written under tag 12.
        if (h.MaxSampleRateMultiplier != null)
        {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteOptionalInteger(h.MaxSampleRateMultiplier, stream);
        }
        if (h.SupportsDisableVolume != false)
        {
            RemotingUtils.WriteFlexInt(13, stream);
            RemotingUtils.WriteBoolean(h.SupportsDisableVolume, stream);
        }
        if (h.DisableVolume != false)
        {
            RemotingUtils.WriteFlexInt(14, stream);
            RemotingUtils.WriteBoolean(h.DisableVolume, stream);
        }
        if (h.SupportsResyncDelay != false)
        {
            RemotingUtils.WriteFlexInt(15, stream);
            RemotingUtils.WriteBoolean(h.SupportsResyncDelay, stream);
        }
        // ResyncDelay is a double compared with 0, so 0.0 is left out and any other value,
        // including negatives, is written with WriteDouble.
        if (h.ResyncDelay != 0)
        {
            RemotingUtils.WriteFlexInt(16, stream);
            RemotingUtils.WriteDouble(h.ResyncDelay, stream);
        }
        if (h.SupportsNowPlayingDisplay != false)
        {
            RemotingUtils.WriteFlexInt(17, stream);
            RemotingUtils.WriteBoolean(h.SupportsNowPlayingDisplay, stream);
        }
        if (h.SupportedNowPlayingDisplayValues != null)
        {
            RemotingUtils.WriteFlexInt(18, stream);
            int slen2 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.SupportedNowPlayingDisplayValues.Count, stream);
            // String list items are written one by one after the count, inside the same
            // length-prefix bracket as the list with tag 9.
            foreach (string item2 in h.SupportedNowPlayingDisplayValues)
            {
                RemotingUtils.WriteString(item2, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, slen2);
        }
        if (h.NowPlayingDisplay != null)
        {
            RemotingUtils.WriteFlexInt(19, stream);
            RemotingUtils.WriteString(h.NowPlayingDisplay, stream);
        }
        if (h.SupportsNowPlayingDisplay2 != false)
        {
            RemotingUtils.WriteFlexInt(20, stream);
            RemotingUtils.WriteBoolean(h.SupportsNowPlayingDisplay2, stream);
        }
        if (h.SupportedNowPlayingDisplay2Values != null)
        {
            RemotingUtils.WriteFlexInt(21, stream);
            int slen3 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.SupportedNowPlayingDisplay2Values.Count, stream);
            foreach (string item3 in h.SupportedNowPlayingDisplay2Values)
            {
                RemotingUtils.WriteString(item3, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, slen3);
        }
        if (h.NowPlayingDisplay2 != null)
        {
            RemotingUtils.WriteFlexInt(22, stream);
            RemotingUtils.WriteString(h.NowPlayingDisplay2, stream);
        }
        if (h.SupportsInactiveDisplay != false)
        {
            RemotingUtils.WriteFlexInt(23, stream);
            RemotingUtils.WriteBoolean(h.SupportsInactiveDisplay, stream);
        }
        if (h.SupportedInactiveDisplayValues != null)
        {
            RemotingUtils.WriteFlexInt(24, stream);
            int slen4 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.SupportedInactiveDisplayValues.Count, stream);
            foreach (string item4 in h.SupportedInactiveDisplayValues)
            {
                RemotingUtils.WriteString(item4, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, slen4);
        }
        if (h.InactiveDisplay != null)
        {
            RemotingUtils.WriteFlexInt(25, stream);
            RemotingUtils.WriteString(h.InactiveDisplay, stream);
        }
        if (h.SupportsTimeZone != false)
        {
            RemotingUtils.WriteFlexInt(26, stream);
            RemotingUtils.WriteBoolean(h.SupportsTimeZone, stream);
        }
        if (h.SupportedTimeZoneValues != null)
        {
            RemotingUtils.WriteFlexInt(27, stream);
            int slen5 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.SupportedTimeZoneValues.Count, stream);
            foreach (string item5 in h.SupportedTimeZoneValues)
            {
                RemotingUtils.WriteString(item5, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, slen5);
        }
        if (h.TimeZone != null)
        {
            RemotingUtils.WriteFlexInt(28, stream);
            RemotingUtils.WriteString(h.TimeZone, stream);
        }
        if (h.SupportsUse24HourClock != false)
        {
            RemotingUtils.WriteFlexInt(29, stream);
            RemotingUtils.WriteBoolean(h.SupportsUse24HourClock, stream);
        }
        if (h.Use24HourClock != false)
        {
            RemotingUtils.WriteFlexInt(30, stream);
            RemotingUtils.WriteBoolean(h.Use24HourClock, stream);
        }
        if (h.SupportsUseFlacCompression != false)
        {
            RemotingUtils.WriteFlexInt(31, stream);
            RemotingUtils.WriteBoolean(h.SupportsUseFlacCompression, stream);
        }
        if (h.UseFlacCompression != false)
        {
            RemotingUtils.WriteFlexInt(32, stream);
            RemotingUtils.WriteBoolean(h.UseFlacCompression, stream);
        }
        if (h.SupportsBrightness != false)
        {
            RemotingUtils.WriteFlexInt(33, stream);
            RemotingUtils.WriteBoolean(h.SupportsBrightness, stream);
        }
        if (h.Brightness != 0)
        {
            RemotingUtils.WriteFlexInt(34, stream);
            RemotingUtils.WriteInteger(h.Brightness, stream);
        }
        // Tags 35 to 42 carry the fields this type shares with other audio devices. The nested
        // ones go through _cx in the same way as Endpoint under tag 7.
        if (h.CommonConfig != null)
        {
            RemotingUtils.WriteFlexInt(35, stream);
            _cx.PutObject(h.CommonConfig, stream, false);
        }
        if (h.Product != null)
        {
            RemotingUtils.WriteFlexInt(36, stream);
            _cx.PutObject(h.Product, stream, false);
        }
        if (h.ProductState != null)
        {
            RemotingUtils.WriteFlexInt(37, stream);
            RemotingUtils.WriteString(h.ProductState, stream);
        }
        if (h.BridgedProduct != null)
        {
            RemotingUtils.WriteFlexInt(38, stream);
            _cx.PutObject(h.BridgedProduct, stream, false);
        }
        if (h.BridgedProductState != null)
        {
            RemotingUtils.WriteFlexInt(39, stream);
            RemotingUtils.WriteString(h.BridgedProductState, stream);
        }
        if (h.Name != null)
        {
            RemotingUtils.WriteFlexInt(40, stream);
            RemotingUtils.WriteString(h.Name, stream);
        }
        if (h.BridgedDeviceName != null)
        {
            RemotingUtils.WriteFlexInt(41, stream);
            RemotingUtils.WriteString(h.BridgedDeviceName, stream);
        }
        if (h.EndpointType != default(EndpointType))
        {
            RemotingUtils.WriteFlexInt(42, stream);
            RemotingUtils.WriteInteger((int)h.EndpointType, stream);
        }
        
        // Tag 0 closes the field list; it is written even when every property was skipped, so such
        // a device serializes to the terminator alone.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {}
    public void Unbind(object obj) {}

    public void Call(object obj, int methodid, byte[] r, ref int pos, 
        ResultCallback<byte[]> cb_result)
    {
        // Ids 213 to 223 read one argument from r, moving pos forward, and call a setter directly;
        // these cases leave cb_result untouched. Ids 224 to 227 start asynchronous work and answer
        // only through cb_result.
        Eldelin.Broker.Api.SqueezeboxAudioDevice h = (Eldelin.Broker.Api.SqueezeboxAudioDevice)obj;
        
        switch(methodid)
        {        
        case 213:        
            { 
            // The integer is cast straight to DsdStrategy without a range check, so the setter
            // receives whatever value the buffer holds.
            Eldelin.Broker.Api.DsdStrategy fa0 = (Eldelin.Broker.Api.DsdStrategy)RemotingUtils.ReadInteger(r, ref pos);                
            h.SetDsdStrategy(fa0);
            }              
            break;
                     
        case 214:        
            { 
            // Read as an optional integer, to match how Serialize writes MaxSampleRateMultiplier,
            // so a null can reach SetMaxSampleRateMultiplier.
            System.Nullable<int> fa0 = RemotingUtils.ReadOptionalInteger(r, ref pos);                
            h.SetMaxSampleRateMultiplier(fa0);
            }              
            break;
                     
        case 215:        
            { 
            bool fa0 = RemotingUtils.ReadBoolean(r, ref pos);                
            h.SetDisableVolume(fa0);
            }              
            break;
                     
        case 216:        
            { 
            // Read with ReadDouble to match the double written for ResyncDelay under tag 16.
            double fa0 = RemotingUtils.ReadDouble(r, ref pos);                
            h.SetResyncDelay(fa0);
            }              
            break;
                     
        case 217:        
            { 
            // The four string setters from 217 to 220 each read a single string argument and pass
            // it on unchanged.
            string fa0 = RemotingUtils.ReadString(r, ref pos);                
            h.SetNowPlayingDisplay(fa0);
            }              
            break;
                     
        case 218:        
            { 
            string fa0 = RemotingUtils.ReadString(r, ref pos);                
            h.SetNowPlayingDisplay2(fa0);
            }              
            break;
                     
        case 219:        
            { 
            string fa0 = RemotingUtils.ReadString(r, ref pos);                
            h.SetInactiveDisplay(fa0);
            }              
            break;
                     
        case 220:        
            { 
            string fa0 = RemotingUtils.ReadString(r, ref pos);                
            h.SetTimeZone(fa0);
            }              
            break;
                     
        case 221:        
            { 
            bool fa0 = RemotingUtils.ReadBoolean(r, ref pos);                
            h.SetUse24HourClock(fa0);
            }              
            break;
                     
        case 222:        
            { 
            bool fa0 = RemotingUtils.ReadBoolean(r, ref pos);                
            h.SetUseFlacCompression(fa0);
            }              
            break;
                     
        case 223:        
            { 
            int fa0 = RemotingUtils.ReadInteger(r, ref pos);                
            h.SetBrightness(fa0);
            }              
            break;
                     
        case 224:        
            // Enable yields an Endpoint, so on success the endpoint is serialized through the
            // context. On failure only the wrapped failure result is returned.
            h.Enable( 
              delegate(Result<Eldelin.Broker.Api.Endpoint> result)
              {
                  if (result.IsSuccess)
                  {
                      using (MemoryStream s = new MemoryStream())
                      {
                          // The object is written into a new stream and copied out with ToArray
                          // while the stream is still open, before the using block disposes it.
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
                     
        case 225:        
            // Disable yields no value, so success is reported as the shared empty byte array
            // rather than a serialized object.
            h.Disable( 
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
                     
        case 226:        
            // Id 226 is BeginSetup with no arguments; 227 is the overload that first reads a
            // BeginSetupParameters object from r.
            h.BeginSetup( 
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
            break;
                     
        case 227:        
            {     
            // The argument is read as an object through the context; if r holds an object of
            // another type, the cast throws before BeginSetup runs.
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
            // Any id outside 213 to 227 throws here, and nothing is read from r.
            throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
