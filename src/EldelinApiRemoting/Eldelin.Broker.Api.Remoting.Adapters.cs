/*
 * Links broker API objects to a remoting layer through four adapters that share one pattern.
 * Create builds a proxy for a remote object id, Populate hands incoming property bytes to that
 * proxy, and Serialize writes a local object's properties as tag/value pairs ending with a zero
 * tag. Call reads a method id and its arguments, runs the method on the local object, and sends
 * the outcome back through a callback as bytes. The only state is the remoting context given to
 * each constructor, which writes nested objects and raises events. Only the settings adapter
 * forwards an event, and only between Bind and Unbind.
 */
using System;
using System.IO;
using Eldelin;
using Eldelin.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Base;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;

/// <summary>
/// Adapter for ZalsabexApiSettings, the only one here that subscribes to an event on the local
/// object.
/// </summary>
public class Eldelin_Broker_Api_ZalsabexApiSettings_Adapter : ITypeAdapter
{
  /// <summary>
  /// Set once in the constructor; nested values go through its PutObject and events through its
  /// NotifyEvent.
  /// </summary>
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_ZalsabexApiSettings_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  /// <summary>
  /// The proxy receives the same context, so calls made through it go out over this connection
  /// under id oid.
  /// </summary>
  public object Create(long oid)
  {
    return new Eldelin_Broker_Api_ZalsabexApiSettings_Proxy(_cx, oid);
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    // The cast throws InvalidCastException if obj was not made by Create above.
    var h = (Eldelin_Broker_Api_ZalsabexApiSettings_Proxy)obj;
    h.Populate(props, initial, r, ref pos);
  }

  /// <summary>
  /// Each present field is written as its tag followed by its value, and the zero tag ends the
  /// record. With SettingsJson "a" the output is 1, "a", 0; with SettingsJson null it is only 0.
  /// </summary>
  public void Serialize(object obj, Stream stream)
  {
    var h = (ZalsabexApiSettings)obj;
    if (null != h.SettingsJson)
    {
      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteString(h.SettingsJson, stream);
    }
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj)
  {
    var h = (ZalsabexApiSettings)obj;
    // Unbind must run on this same adapter instance, because -= removes only a delegate bound to
    // this instance; otherwise the settings object keeps this adapter alive and keeps forwarding.
    h.Invalidated += ev_Invalidated;
  }

  public void Unbind(object obj)
  {
    var h = (ZalsabexApiSettings)obj;
    h.Invalidated -= ev_Invalidated;
  }

  public void ev_Invalidated(ZalsabexApiSettings obj)
  {
    // Sends event id 9 for the object with an empty payload, so the receiver learns only which
    // object was invalidated.
    _cx.NotifyEvent(obj, 9, RemotingUtils.EmptyBytes);
  }

  /// <summary>
  /// Arguments are read from r at pos in a fixed order, and each read moves pos forward, so the
  /// order must match the order the caller wrote them in.
  /// </summary>
  public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
  {
    var h = (ZalsabexApiSettings)obj;
    switch (methodid)
    {
      case 14:
        {
          // Method 14 takes a string and then a boolean; reading them in the other order would
          // misparse the buffer.
          var x = RemotingUtils.ReadString(r, ref pos);
          var y = RemotingUtils.ReadBoolean(r, ref pos);
          // The reply is sent only when SaveSettings calls back. On success the returned value is
          // serialized with PutObject, and on failure the failed result is wrapped without its
          // value.
          h.SaveSettings(x, y, result =>
          {
            if (result.IsSuccess)
            {
              using (var stream = new MemoryStream())
              {
                _cx.PutObject(result.Value, stream);
                cb_result(new Result<byte[]>(stream.ToArray()));
              }
            }
            else
            {
              cb_result(new Result<byte[]>(result));
            }
          });
          break;
        }
      case 15:
        {
          // Method 15 takes two strings, read in the order they are passed to ButtonPress.
          var x = RemotingUtils.ReadString(r, ref pos);
          var y = RemotingUtils.ReadString(r, ref pos);
          h.ButtonPress(x, y, result =>
          {
            if (result.IsSuccess)
            {
              using (var stream = new MemoryStream())
              {
                _cx.PutObject(result.Value, stream);
                cb_result(new Result<byte[]>(stream.ToArray()));
              }
            }
            else
            {
              cb_result(new Result<byte[]>(result));
            }
          });
          break;
        }
      case 16:
        {
          // Method 16 calls cb_result on no path, so no reply is produced for it.
          h.Destroy();
          break;
        }
      default:
        {
          // This is the remoting MissingMethodException from the using alias, not
          // System.MissingMethodException.
          throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
  }
}

/// <summary>
/// Adapter for ZalsabexApiExtension, with twenty property tags and four callable methods.
/// </summary>
public class Eldelin_Broker_Api_ZalsabexApiExtension_Adapter : ITypeAdapter
{
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_ZalsabexApiExtension_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  public object Create(long oid)
  {
    return new Eldelin_Broker_Api_ZalsabexApiExtension_Proxy(_cx, oid);
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    var h = (Eldelin_Broker_Api_ZalsabexApiExtension_Proxy)obj;
    h.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, Stream stream)
  {
    var h = (ZalsabexApiExtension)obj;
    // Service collections are written as nested objects through the context. Strings are written
    // directly, and booleans are written only when true, so a false flag is left out just like a
    // null reference. If only IsEnabled is true, the output is 2, true, 0.
    if (null != h.UnauthorizedServices)
    {
      RemotingUtils.WriteFlexInt(1, stream);
      _cx.PutObject(h.UnauthorizedServices, stream);
    }
    if (h.IsEnabled)
    {
      RemotingUtils.WriteFlexInt(2, stream);
      RemotingUtils.WriteBoolean(h.IsEnabled, stream);
    }
    if (h.IsIncompatible)
    {
      RemotingUtils.WriteFlexInt(3, stream);
      RemotingUtils.WriteBoolean(h.IsIncompatible, stream);
    }
    if (null != h.MissingServices)
    {
      RemotingUtils.WriteFlexInt(4, stream);
      _cx.PutObject(h.MissingServices, stream);
    }
    if (null != h.RequiredServices)
    {
      RemotingUtils.WriteFlexInt(5, stream);
      _cx.PutObject(h.RequiredServices, stream);
    }
    if (null != h.OptionalServices)
    {
      RemotingUtils.WriteFlexInt(6, stream);
      _cx.PutObject(h.OptionalServices, stream);
    }
    if (null != h.ProvidedServices)
    {
      RemotingUtils.WriteFlexInt(7, stream);
      _cx.PutObject(h.ProvidedServices, stream);
    }
    if (null != h.ExtensionId)
    {
      RemotingUtils.WriteFlexInt(8, stream);
      RemotingUtils.WriteString(h.ExtensionId, stream);
    }
    if (null != h.DisplayName)
    {
      RemotingUtils.WriteFlexInt(9, stream);
      RemotingUtils.WriteString(h.DisplayName, stream);
    }
    if (null != h.DisplayVersion)
    {
      RemotingUtils.WriteFlexInt(10, stream);
      RemotingUtils.WriteString(h.DisplayVersion, stream);
    }
    if (null != h.Publisher)
    {
      RemotingUtils.WriteFlexInt(11, stream);
      RemotingUtils.WriteString(h.Publisher, stream);
    }
    if (null != h.Email)
    {
      RemotingUtils.WriteFlexInt(12, stream);
      RemotingUtils.WriteString(h.Email, stream);
    }
    if (null != h.Website)
    {
      RemotingUtils.WriteFlexInt(13, stream);
      RemotingUtils.WriteString(h.Website, stream);
    }
    if (null != h.IPAddress)
    {
      RemotingUtils.WriteFlexInt(14, stream);
      RemotingUtils.WriteString(h.IPAddress, stream);
    }
    if (null != h.Token)
    {
      RemotingUtils.WriteFlexInt(15, stream);
      RemotingUtils.WriteString(h.Token, stream);
    }
    if (h.SupportsSettings)
    {
      RemotingUtils.WriteFlexInt(16, stream);
      RemotingUtils.WriteBoolean(h.SupportsSettings, stream);
    }
    if (null != h.StatusMessage)
    {
      RemotingUtils.WriteFlexInt(17, stream);
      RemotingUtils.WriteString(h.StatusMessage, stream);
    }
    if (h.StatusIsError)
    {
      RemotingUtils.WriteFlexInt(18, stream);
      RemotingUtils.WriteBoolean(h.StatusIsError, stream);
    }
    if (h.NeedsPairing)
    {
      RemotingUtils.WriteFlexInt(19, stream);
      RemotingUtils.WriteBoolean(h.NeedsPairing, stream);
    }
    if (h.NeedsAuthorization)
    {
      RemotingUtils.WriteFlexInt(20, stream);
      RemotingUtils.WriteBoolean(h.NeedsAuthorization, stream);
    }
    RemotingUtils.WriteFlexInt(0, stream);
  }

  /// <summary>
  /// Bind and Unbind do nothing, so no extension events reach the remote side.
  /// </summary>
  public void Bind(object obj)
  {
  }

  public void Unbind(object obj)
  {
  }

  /// <summary>
  /// Ids 10 to 13 take no arguments, so r and pos are not read.
  /// </summary>
  public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
  {
    var h = (ZalsabexApiExtension)obj;
    switch (methodid)
    {
      case 10:
        {
          // GetSettings is the only method here whose success value is serialized back.
          h.GetSettings(result =>
          {
            if (result.IsSuccess)
            {
              using (var stream = new MemoryStream())
              {
                _cx.PutObject(result.Value, stream);
                cb_result(new Result<byte[]>(stream.ToArray()));
              }
            }
            else
            {
              cb_result(new Result<byte[]>(result));
            }
          });
          break;
        }
      case 11:
        {
          h.Pair(result =>
          {
            if (result.IsSuccess)
            {
              // Pair succeeds with no value, so the reply is an empty byte array. Authorize and
              // Deauthorize below reply the same way.
              cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
            }
            else
            {
              cb_result(new Result<byte[]>(result));
            }
          });
          break;
        }
      case 12:
        {
          h.Authorize(result =>
          {
            if (result.IsSuccess)
            {
              cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
            }
            else
            {
              cb_result(new Result<byte[]>(result));
            }
          });
          break;
        }
      case 13:
        {
          h.Deauthorize(result =>
          {
            if (result.IsSuccess)
            {
              cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
            }
            else
            {
              cb_result(new Result<byte[]>(result));
            }
          });
          break;
        }
      default:
        {
          throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
  }
}

/// <summary>
/// Adapter for ZalsabexApiAuthorization, with ten property tags and a single method.
/// </summary>
public class Eldelin_Broker_Api_ZalsabexApiAuthorization_Adapter : ITypeAdapter
{
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_ZalsabexApiAuthorization_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  public object Create(long oid)
  {
    return new Eldelin_Broker_Api_ZalsabexApiAuthorization_Proxy(_cx, oid);
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    var h = (Eldelin_Broker_Api_ZalsabexApiAuthorization_Proxy)obj;
    h.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, Stream stream)
  {
    var h = (ZalsabexApiAuthorization)obj;
    if (null != h.ExtensionId)
    {
      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteString(h.ExtensionId, stream);
    }
    if (null != h.DisplayName)
    {
      RemotingUtils.WriteFlexInt(2, stream);
      RemotingUtils.WriteString(h.DisplayName, stream);
    }
    if (null != h.DisplayVersion)
    {
      RemotingUtils.WriteFlexInt(3, stream);
      RemotingUtils.WriteString(h.DisplayVersion, stream);
    }
    if (null != h.Publisher)
    {
      RemotingUtils.WriteFlexInt(4, stream);
      RemotingUtils.WriteString(h.Publisher, stream);
    }
    if (null != h.Email)
    {
      RemotingUtils.WriteFlexInt(5, stream);
      RemotingUtils.WriteString(h.Email, stream);
    }
    if (null != h.Website)
    {
      RemotingUtils.WriteFlexInt(6, stream);
      RemotingUtils.WriteString(h.Website, stream);
    }
    if (null != h.Services)
    {
      RemotingUtils.WriteFlexInt(7, stream);
      // Services is written as a nested object through the context rather than inline.
      _cx.PutObject(h.Services, stream);
    }
    if (null != h.LastIPAddress)
    {
      RemotingUtils.WriteFlexInt(8, stream);
      RemotingUtils.WriteString(h.LastIPAddress, stream);
    }
    // LastConnected is omitted only when it equals default(DateTime), which is DateTime.MinValue,
    // so that value cannot be told apart from an unset one.
    if (default(DateTime) != h.LastConnected)
    {
      RemotingUtils.WriteFlexInt(9, stream);
      RemotingUtils.WriteDateTime(h.LastConnected, stream);
    }
    if (null != h.Extension)
    {
      RemotingUtils.WriteFlexInt(10, stream);
      // The linked extension is written through PutObject, which lets the extension adapter
      // serialize it.
      _cx.PutObject(h.Extension, stream);
    }
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj)
  {
  }

  public void Unbind(object obj)
  {
  }

  public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
  {
    var h = (ZalsabexApiAuthorization)obj;
    switch (methodid)
    {
      // Method 9 is the only id accepted; success replies with empty bytes.
      case 9:
        {
          h.Deauthorize(result =>
          {
            if (result.IsSuccess)
            {
              cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
            }
            else
            {
              cb_result(new Result<byte[]>(result));
            }
          });
          break;
        }
      default:
        {
          throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
  }
}

/// <summary>
/// Adapter for the root ZalsabexApi object, which carries the extension and authorization
/// collections.
/// </summary>
public class Eldelin_Broker_Api_ZalsabexApi_Adapter : ITypeAdapter
{
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_ZalsabexApi_Adapter(IRemotingContext cx)
  {
    _cx = cx;
  }

  public object Create(long oid)
  {
    return new Eldelin_Broker_Api_ZalsabexApi_Proxy(_cx, oid);
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
  {
    var h = (Eldelin_Broker_Api_ZalsabexApi_Proxy)obj;
    h.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, Stream stream)
  {
    // The two collections use tags 1 and 2 and are each written through PutObject.
    var h = (ZalsabexApi)obj;
    if (null != h.Extensions)
    {
      RemotingUtils.WriteFlexInt(1, stream);
      _cx.PutObject(h.Extensions, stream);
    }
    if (null != h.Authorizations)
    {
      RemotingUtils.WriteFlexInt(2, stream);
      _cx.PutObject(h.Authorizations, stream);
    }
    RemotingUtils.WriteFlexInt(0, stream);
  }

  /// <summary>
  /// No events are forwarded for the root object.
  /// </summary>
  public void Bind(object obj)
  {
  }

  public void Unbind(object obj)
  {
  }

  /// <summary>
  /// No method ids are defined, so every call throws.
  /// </summary>
  public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
  {
    var h = (ZalsabexApi)obj;
    switch (methodid)
    {
      default:
        {
          throw new MissingMethodException("unknown method id: " + methodid);
        }
    }
  }
}
