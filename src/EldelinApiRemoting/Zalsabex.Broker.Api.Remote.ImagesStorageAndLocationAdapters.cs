/*
 * Six broker API types are carried across the remoting channel, one ITypeAdapter per type, each
 * holding the IRemotingContext it was built with. On the receiving side, Create wraps an object id
 * in a proxy and Populate hands incoming bytes to that proxy. On the sending side, Serialize
 * writes each non-default property as a numeric tag followed by its value and ends with tag 0.
 * Nested API objects go back through the context's PutObject, so one object's output can embed
 * another, such as a Location carrying its ImportInfo and Config. Call dispatches a method id to
 * the real object and returns encoded results through a callback, while Bind and Unbind attach and
 * detach event handlers that forward events through the context.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;
using Eldelin.Broker.Api;

/// <summary>
/// Serializes the two path properties of Images and dispatches its one remote method, AddImage;
/// Bind and Unbind have nothing to attach.
/// </summary>
public class Eldelin_Broker_Api_Images_Adapter : ITypeAdapter {
  /// <summary>
  /// Shared with every proxy this adapter creates, and used to encode nested objects and call
  /// results.
  /// </summary>
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_Images_Adapter(IRemotingContext cx) {
    _cx = cx;
  }

  /// <summary>
  /// Builds a client-side proxy for the remote object id, giving it the same context so its traffic
  /// goes through the same channel.
  /// </summary>
  public object Create(long oid) {
    return new Eldelin_Broker_Api_Images_Proxy(_cx, oid);
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
    // The cast requires obj to be the proxy type this adapter's Create returns; any other object
    // throws InvalidCastException. pos is passed by reference, so the reading position after the
    // proxy's reads is visible to the caller.
    Eldelin_Broker_Api_Images_Proxy proxy = (Eldelin_Broker_Api_Images_Proxy)obj;
    proxy.Populate(props, initial, r, ref pos);
  }

  /// <summary>
  /// Writes tag 1 and the string when BaseLocalPath is set, tag 2 likewise for BaseLocalTempPath,
  /// then tag 0. Example: only BaseLocalPath set gives tag 1, its string, tag 0; a null path is
  /// left out rather than written as an empty string.
  /// </summary>
  public void Serialize(object obj, Stream stream) {
    Zalsabex.Broker.Api.Images images = (Zalsabex.Broker.Api.Images)obj;
  
    if(images.BaseLocalPath != null) {
      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteString(images.BaseLocalPath, stream);
    }

    if(images.BaseLocalTempPath != null) {
      RemotingUtils.WriteFlexInt(2, stream);
      RemotingUtils.WriteString(images.BaseLocalTempPath, stream);
    }

    // Tag 0 terminates the property list, so no property in this format can use tag 0.
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj) {
  }

  public void Unbind(object obj) {
  }

  /// <summary>
  /// Reads the arguments for methodid from r starting at pos, invokes the real object, and reports
  /// the outcome through cb_result rather than a return value.
  /// </summary>
  public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
    // Throws InvalidCastException if obj is not an Images instance.
    Zalsabex.Broker.Api.Images ims = (Zalsabex.Broker.Api.Images)obj;

    switch(methodid) {
      case 50: { // AddImage
        // Reads the image bytes argument and advances pos past it.
        byte[] data = RemotingUtils.ReadByteArray(r, ref pos);
        // The result arrives through the lambda. On success the returned value is encoded by the
        // context into a fresh MemoryStream, and that stream's bytes become the reply.
        ims.AddImage(data, result => {
          if(result.IsSuccess) {
            using(MemoryStream stream = new MemoryStream()) {
              _cx.PutObject(result.Value, stream, false);
              cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
            }
          } else {
            // On failure the failed result is wrapped as a byte-array result, so the caller's
            // callback receives the failure instead of a payload.
            cb_result.Invoke(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      default:
        // Uses the remoting MissingMethodException from the alias at the top, which resolves the
        // clash with System.MissingMethodException since both namespaces are imported.
        throw new MissingMethodException("unknown method id: " + methodid);
    }
  }
}

/// <summary>
/// Writes StorageConfig fields under tags 1 to 6; no method ids are handled, so Call throws for
/// every id.
/// </summary>
public class Eldelin_Broker_Api_StorageConfig_Adapter : ITypeAdapter {
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_StorageConfig_Adapter(IRemotingContext cx) {
    _cx = cx;
  }

  public object Create(long oid) {
    return new Eldelin_Broker_Api_StorageConfig_Proxy(_cx, oid);
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
    Eldelin_Broker_Api_StorageConfig_Proxy proxy = (Eldelin_Broker_Api_StorageConfig_Proxy)obj;
    proxy.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, Stream stream) {
    Zalsabex.Broker.Api.StorageConfig config = (Zalsabex.Broker.Api.StorageConfig)obj;
  
    if(config.Location != null) {
      RemotingUtils.WriteFlexInt(1, stream);
      // Location is a nested API object, so the context encodes it rather than a primitive writer.
      _cx.PutObject(config.Location, stream, false);
    }

    if(config.IgnorePatterns != null) {
      RemotingUtils.WriteFlexInt(2, stream);
      // The count and strings are enclosed in a length prefix. BeginLengthPrefix returns a marker
      // that EndLengthPrefix needs to close it, so the two calls must stay paired around the list.
      // Example: patterns "*.tmp" and "Thumbs.db" give tag 2, the prefix, count 2, the two
      // strings, then the prefix is closed.
      int prefix = RemotingUtils.BeginLengthPrefix(stream);
      RemotingUtils.WriteInteger(config.IgnorePatterns.Count, stream);
      foreach(string pattern in config.IgnorePatterns) {
        RemotingUtils.WriteString(pattern, stream);
      }
      RemotingUtils.EndLengthPrefix(stream, prefix);
    }

    // Booleans are written only when true and RescanDelay only when nonzero, so false or zero
    // values are absent from the stream, not sent explicitly.
    if(config.IgnoreItunes) {
      RemotingUtils.WriteFlexInt(3, stream);
      RemotingUtils.WriteBoolean(config.IgnoreItunes, stream);
    }

    if(config.IgnorePlaylists) {
      RemotingUtils.WriteFlexInt(4, stream);
      RemotingUtils.WriteBoolean(config.IgnorePlaylists, stream);
    }

    if(config.RescanDelay != 0) {
      RemotingUtils.WriteFlexInt(5, stream);
      RemotingUtils.WriteInteger(config.RescanDelay, stream);
    }

    if(config.RespectBgWorkSchedule) {
      RemotingUtils.WriteFlexInt(6, stream);
      RemotingUtils.WriteBoolean(config.RespectBgWorkSchedule, stream);
    }

    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj) {
  }

  public void Unbind(object obj) {
  }

  public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
    Zalsabex.Broker.Api.StorageConfig config = (Zalsabex.Broker.Api.StorageConfig)obj;

    // No case matches before default, so any methodid throws.
    switch(methodid) {
      default:
        throw new MissingMethodException("unknown method id: " + methodid);
    }
  }
}

/// <summary>
/// Writes two integer size fields, each only when nonzero; no method ids are handled. Example:
/// TotalSpaceMb 500 and FreeSpaceMb 0 give tag 1, 500, tag 0.
/// </summary>
public class Eldelin_Broker_Api_ImportLocationInfo_Adapter : ITypeAdapter {
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_ImportLocationInfo_Adapter(IRemotingContext cx) {
    _cx = cx;
  }

  public object Create(long oid) {
    return new Eldelin_Broker_Api_ImportLocationInfo_Proxy(_cx, oid);
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
    Eldelin_Broker_Api_ImportLocationInfo_Proxy proxy = (Eldelin_Broker_Api_ImportLocationInfo_Proxy)obj;
    proxy.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, Stream stream) {
    Zalsabex.Broker.Api.ImportLocationInfo info = (Zalsabex.Broker.Api.ImportLocationInfo)obj;
  
    // A zero size is indistinguishable on the wire from an absent one, since zero is never
    // written.
    if(info.TotalSpaceMb != 0) {
      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteInteger(info.TotalSpaceMb, stream);
    }

    if(info.FreeSpaceMb != 0) {
      RemotingUtils.WriteFlexInt(2, stream);
      RemotingUtils.WriteInteger(info.FreeSpaceMb, stream);
    }

    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj) {
  }

  public void Unbind(object obj) {
  }

  public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
    Zalsabex.Broker.Api.ImportLocationInfo info = (Zalsabex.Broker.Api.ImportLocationInfo)obj;

    switch(methodid) {
      default:
        throw new MissingMethodException("unknown method id: " + methodid);
    }
  }
}

/// <summary>
/// Carries the full state of a storage location under tags 1 to 21; no method ids are handled, so
/// Call throws for every id.
/// </summary>
public class Eldelin_Broker_Api_Location_Adapter : ITypeAdapter {
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_Location_Adapter(IRemotingContext cx) {
    _cx = cx;
  }

  public object Create(long oid) {
    return new Eldelin_Broker_Api_Location_Proxy(_cx, oid);
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
    Eldelin_Broker_Api_Location_Proxy proxy = (Eldelin_Broker_Api_Location_Proxy)obj;
    proxy.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, Stream stream) {
    Zalsabex.Broker.Api.Location location = (Zalsabex.Broker.Api.Location)obj;
  
    // Tag numbers identify each field on the wire, so renumbering or reusing a tag changes which
    // property a written value is associated with.
    if(location.LocationId != default(Guid)) {
      RemotingUtils.WriteFlexInt(1, stream);
      RemotingUtils.WriteGuid(location.LocationId, stream);
    }

    // Enums are sent as their int value and omitted when at the enum default, so changing an
    // existing member's numeric value changes what is sent for it.
    if(location.Category != default(Zalsabex.Broker.Api.LocationCategory)) {
      RemotingUtils.WriteFlexInt(2, stream);
      RemotingUtils.WriteInteger((int)location.Category, stream);
    }

    if(location.Type != default(Zalsabex.Broker.Api.LocationType)) {
      RemotingUtils.WriteFlexInt(3, stream);
      RemotingUtils.WriteInteger((int)location.Type, stream);
    }

    // Tags 4 and 8 to 16 follow the write-only-when-true rule: a false flag is absent, not written
    // as false.
    if(location.IsOnline) {
      RemotingUtils.WriteFlexInt(4, stream);
      RemotingUtils.WriteBoolean(location.IsOnline, stream);
    }

    if(location.Name != null) {
      RemotingUtils.WriteFlexInt(5, stream);
      RemotingUtils.WriteString(location.Name, stream);
    }

    if(location.DisplayName != null) {
      RemotingUtils.WriteFlexInt(6, stream);
      RemotingUtils.WriteString(location.DisplayName, stream);
    }

    if(location.OfflineReason != null) {
      RemotingUtils.WriteFlexInt(7, stream);
      RemotingUtils.WriteString(location.OfflineReason, stream);
    }

    if(location.IsEnabled) {
      RemotingUtils.WriteFlexInt(8, stream);
      RemotingUtils.WriteBoolean(location.IsEnabled, stream);
    }

    if(location.SupportsRemove) {
      RemotingUtils.WriteFlexInt(9, stream);
      RemotingUtils.WriteBoolean(location.SupportsRemove, stream);
    }

    if(location.SupportsEnableDisable) {
      RemotingUtils.WriteFlexInt(10, stream);
      RemotingUtils.WriteBoolean(location.SupportsEnableDisable, stream);
    }

    if(location.SupportsForceScan) {
      RemotingUtils.WriteFlexInt(11, stream);
      RemotingUtils.WriteBoolean(location.SupportsForceScan, stream);
    }

    if(location.SupportsImport) {
      RemotingUtils.WriteFlexInt(12, stream);
      RemotingUtils.WriteBoolean(location.SupportsImport, stream);
    }

    if(location.SupportsRealTimeWatching) {
      RemotingUtils.WriteFlexInt(13, stream);
      RemotingUtils.WriteBoolean(location.SupportsRealTimeWatching, stream);
    }

    if(location.SupportsLocationEdit) {
      RemotingUtils.WriteFlexInt(14, stream);
      RemotingUtils.WriteBoolean(location.SupportsLocationEdit, stream);
    }

    if(location.SupportsOptionsEdit) {
      RemotingUtils.WriteFlexInt(15, stream);
      RemotingUtils.WriteBoolean(location.SupportsOptionsEdit, stream);
    }

    if(location.IsScanning) {
      RemotingUtils.WriteFlexInt(16, stream);
      RemotingUtils.WriteBoolean(location.IsScanning, stream);
    }

    // ScannedFileCount, LastScanTime and MusicFileCount are written only when they hold a value,
    // using the optional writers for the nullable types.
    if(location.ScannedFileCount != null) {
      RemotingUtils.WriteFlexInt(17, stream);
      RemotingUtils.WriteOptionalInteger(location.ScannedFileCount, stream);
    }

    if(location.LastScanTime != null) {
      RemotingUtils.WriteFlexInt(18, stream);
      RemotingUtils.WriteOptionalDateTime(location.LastScanTime, stream);
    }

    if(location.MusicFileCount != null) {
      RemotingUtils.WriteFlexInt(19, stream);
      RemotingUtils.WriteOptionalInteger(location.MusicFileCount, stream);
    }

    // ImportInfo and Config are nested API objects, so the context encodes them, as it does other
    // embedded objects.
    if(location.ImportInfo != null) {
      RemotingUtils.WriteFlexInt(20, stream);
      _cx.PutObject(location.ImportInfo, stream, false);
    }

    if(location.Config != null) {
      RemotingUtils.WriteFlexInt(21, stream);
      _cx.PutObject(location.Config, stream, false);
    }

    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj) {
  }

  public void Unbind(object obj) {
  }

  public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
    Zalsabex.Broker.Api.Location location = (Zalsabex.Broker.Api.Location)obj;

    switch(methodid) {
      default:
        throw new MissingMethodException("unknown method id: " + methodid);
    }
  }
}

/// <summary>
/// Serializes the location collections and related settings, forwards LocationAdded and
/// LocationRemoved events, and dispatches methods 42 to 49.
/// </summary>
public class Eldelin_Broker_Api_Locations_Adapter : ITypeAdapter {
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_Locations_Adapter(IRemotingContext cx) {
    _cx = cx;
  }

  public object Create(long oid) {
    return new Eldelin_Broker_Api_Locations_Proxy(_cx, oid);
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
    Eldelin_Broker_Api_Locations_Proxy proxy = (Eldelin_Broker_Api_Locations_Proxy)obj;
    proxy.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, Stream stream) {
    Zalsabex.Broker.Api.Locations locations = (Zalsabex.Broker.Api.Locations)obj;
  
    if(locations.Locations != null) {
      RemotingUtils.WriteFlexInt(1, stream);
      // Locations and ImportLocations are each encoded by the context as a single object.
      _cx.PutObject(locations.Locations, stream, false);
    }

    if(locations.ImportLocations != null) {
      RemotingUtils.WriteFlexInt(2, stream);
      _cx.PutObject(locations.ImportLocations, stream, false);
    }

    if(locations.IsITunesSupported) {
      RemotingUtils.WriteFlexInt(3, stream);
      RemotingUtils.WriteBoolean(locations.IsITunesSupported, stream);
    }

    if(locations.ITunesDefaultLibraryPath != null) {
      RemotingUtils.WriteFlexInt(4, stream);
      RemotingUtils.WriteString(locations.ITunesDefaultLibraryPath, stream);
    }

    if(locations.ImportLocation != null) {
      RemotingUtils.WriteFlexInt(5, stream);
      _cx.PutObject(locations.ImportLocation, stream, false);
    }

    if(locations.DefaultIgnorePatterns != null) {
      RemotingUtils.WriteFlexInt(6, stream);
      // Same length-prefixed list layout as StorageConfig's IgnorePatterns: prefix, count,
      // strings, then the prefix is closed with its marker.
      int prefix = RemotingUtils.BeginLengthPrefix(stream);
      RemotingUtils.WriteInteger(locations.DefaultIgnorePatterns.Count, stream);
      foreach(string pattern in locations.DefaultIgnorePatterns) {
        RemotingUtils.WriteString(pattern, stream);
      }
      RemotingUtils.EndLengthPrefix(stream, prefix);
    }

    RemotingUtils.WriteFlexInt(0, stream);
  }

  /// <summary>
  /// Subscribes the forwarding handlers when the object is bound to the channel.
  /// </summary>
  public void Bind(object obj) {
    Zalsabex.Broker.Api.Locations locations = (Zalsabex.Broker.Api.Locations)obj;
    locations.LocationAdded += ev_LocationAdded;
    locations.LocationRemoved += ev_LocationRemoved;
  }

  public void Unbind(object obj) {
    // Must remove the same method groups Bind added; otherwise the object keeps invoking this
    // adapter's handlers after it is unbound.
    Zalsabex.Broker.Api.Locations locations = (Zalsabex.Broker.Api.Locations)obj;
    locations.LocationAdded -= ev_LocationAdded;
    locations.LocationRemoved -= ev_LocationRemoved;
  }

  /// <summary>
  /// Encodes the added Location into a byte array and notifies under event id 26 for the Locations
  /// instance that raised it.
  /// </summary>
  public void ev_LocationAdded(Zalsabex.Broker.Api.Locations arg1, Zalsabex.Broker.Api.Location arg2) {
    using (MemoryStream stream = new MemoryStream()) {
      _cx.PutObject(arg2, stream, false);
      _cx.NotifyEvent(arg1, 26, stream.ToArray());
    }
  }

  /// <summary>
  /// Same encoding as ev_LocationAdded, sent under event id 27.
  /// </summary>
  public void ev_LocationRemoved(Zalsabex.Broker.Api.Locations arg1, Zalsabex.Broker.Api.Location arg2) {
    using (MemoryStream stream = new MemoryStream()) {
      _cx.PutObject(arg2, stream, false);
      _cx.NotifyEvent(arg1, 27, stream.ToArray());
    }
  }

  public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
    Zalsabex.Broker.Api.Locations locations = (Zalsabex.Broker.Api.Locations)obj;

    switch(methodid) {
      case 42: { // SetImportLocation
        // The Location argument is decoded through the context, which also advances pos, and is
        // then passed to SetImportLocation synchronously.
        Zalsabex.Broker.Api.Location location = (Zalsabex.Broker.Api.Location)_cx.GetObject(r, ref pos);
        locations.SetImportLocation(location);
        break;
      }
      // GetStorage and AddOrUpdateStorage reply with the encoded result value, following the same
      // success and failure handling as AddImage.
      case 43: { // GetStorage
        Zalsabex.Broker.Api.FileSystemEntry entry = (Zalsabex.Broker.Api.FileSystemEntry)_cx.GetObject(r, ref pos);
        locations.GetStorage(entry, result => {
          if(result.IsSuccess) {
            using(MemoryStream stream = new MemoryStream()) {
              _cx.PutObject(result.Value, stream, false);
              cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
            }
          } else {
            cb_result.Invoke(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      case 44: { // AddOrUpdateStorage
        Zalsabex.Broker.Api.StorageCreate create = (Zalsabex.Broker.Api.StorageCreate)_cx.GetObject(r, ref pos);
        locations.AddOrUpdateStorage(create, result => {
          if(result.IsSuccess) {
            using(MemoryStream stream = new MemoryStream()) {
              _cx.PutObject(result.Value, stream, false);
              cb_result.Invoke(new Base.Result<byte[]>(stream.ToArray()));
            }
          } else {
            cb_result.Invoke(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      // EditStorage and cases 46 to 49 have no value to encode: success replies with
      // RemotingUtils.EmptyBytes, and failure forwards the failed result.
      case 45: { // EditStorage
        Zalsabex.Broker.Api.StorageEdit edit = (Zalsabex.Broker.Api.StorageEdit)_cx.GetObject(r, ref pos);
        locations.EditStorage(edit, result => {
          if(result.IsSuccess) {
            cb_result.Invoke(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
          } else {
            cb_result.Invoke(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      case 46: { // RemoveStorage
        Zalsabex.Broker.Api.Location location = (Zalsabex.Broker.Api.Location)_cx.GetObject(r, ref pos);
        locations.RemoveStorage(location, result => {
          if(result.IsSuccess) {
            cb_result.Invoke(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
          } else {
            cb_result.Invoke(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      case 47: { // DisableStorage
        Zalsabex.Broker.Api.Location location = (Zalsabex.Broker.Api.Location)_cx.GetObject(r, ref pos);
        locations.DisableStorage(location, result => {
          if(result.IsSuccess) {
            cb_result.Invoke(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
          } else {
            cb_result.Invoke(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      case 48: { // EnableStorage
        Zalsabex.Broker.Api.Location location = (Zalsabex.Broker.Api.Location)_cx.GetObject(r, ref pos);
        locations.EnableStorage(location, result => {
          if(result.IsSuccess) {
            cb_result.Invoke(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
          } else {
            cb_result.Invoke(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      case 49: { // ForceScan
        Zalsabex.Broker.Api.Location location = (Zalsabex.Broker.Api.Location)_cx.GetObject(r, ref pos);
        locations.ForceScan(location, result => {
          if(result.IsSuccess) {
            cb_result.Invoke(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
          } else {
            cb_result.Invoke(new Base.Result<byte[]>(result));
          }
        });
        break;
      }
      default:
        throw new MissingMethodException("unknown method id: " + methodid);
    }
  }
}

/// <summary>
/// Serializes message content, timestamps and status. Call maps ids 39 to 41 to NotifySeen,
/// NotifyEngaged and Dismiss.
/// </summary>
public class Eldelin_Broker_Api_Message_Adapter : ITypeAdapter {
  private readonly IRemotingContext _cx;

  public Eldelin_Broker_Api_Message_Adapter(IRemotingContext cx) {
    _cx = cx;
  }

  public object Create(long oid) {
    return new Eldelin_Broker_Api_Message_Proxy(_cx, oid);
  }

  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
    Eldelin_Broker_Api_Message_Proxy proxy = (Eldelin_Broker_Api_Message_Proxy)obj;
    proxy.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, Stream stream) {
    Zalsabex.Broker.Api.Message message = (Zalsabex.Broker.Api.Message)obj;
  
    // Templates, UserData, Tags and Rule are nested objects encoded by the context under tags 1 to
    // 4.
    if(message.Templates != null) {
      RemotingUtils.WriteFlexInt(1, stream);
      _cx.PutObject(message.Templates, stream, false);
    }

    if(message.UserData != null) {
      RemotingUtils.WriteFlexInt(2, stream);
      _cx.PutObject(message.UserData, stream, false);
    }

    if(message.Tags != null) {
      RemotingUtils.WriteFlexInt(3, stream);
      _cx.PutObject(message.Tags, stream, false);
    }

    if(message.Rule != null) {
      RemotingUtils.WriteFlexInt(4, stream);
      _cx.PutObject(message.Rule, stream, false);
    }

    // ExpiresAt and CreatedAt are written only when they hold a value.
    if(message.ExpiresAt != null) {
      RemotingUtils.WriteFlexInt(5, stream);
      RemotingUtils.WriteOptionalDateTime(message.ExpiresAt, stream);
    }

    if(message.CreatedAt != null) {
      RemotingUtils.WriteFlexInt(6, stream);
      RemotingUtils.WriteOptionalDateTime(message.CreatedAt, stream);
    }

    // Status is omitted when it equals the MessageStatus default and otherwise is sent as its int
    // value.
    if(message.Status != default(Zalsabex.Broker.Api.MessageStatus)) {
      RemotingUtils.WriteFlexInt(7, stream);
      RemotingUtils.WriteInteger((int)message.Status, stream);
    }

    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj) {
  }

  public void Unbind(object obj) {
  }

  public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
    Zalsabex.Broker.Api.Message message = (Zalsabex.Broker.Api.Message)obj;

    switch(methodid) {
      // These methods take no arguments, so nothing is read from r and pos is left unchanged.
      case 39: { // NotifySeen
        message.NotifySeen();
        break;
      }
      case 40: { // NotifyEngaged
        message.NotifyEngaged();
        break;
      }
      case 41: { // Dismiss
        message.Dismiss();
        break;
      }
      default:
        throw new MissingMethodException("unknown method id: " + methodid);
    }
  }
}
