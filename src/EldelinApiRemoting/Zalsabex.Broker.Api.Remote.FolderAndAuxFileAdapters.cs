/*
 * Five adapters connect Broker API object types to the remoting layer. Each adapter creates a
 * proxy for a remote object id, passes incoming property bytes to that proxy's Populate, and
 * writes a local object to a stream as a tagged property list. Serialize writes each property that
 * is set as a flex-int tag followed by its value, skips null, unset or zero values, and ends the
 * list with tag 0. Tags count up from 1 in a fixed order for each type, own properties before
 * inherited ones, so the same inherited property has a different tag in each adapter. Bind and
 * Unbind do nothing, and Call throws for every method id.
 */
using Base;
using Zalsabex.Broker.Api;
using System;
using System.IO;
using Eldelin.Broker.Api;

/// <summary>
/// Folder is written with its own properties Parent, IsFavorite, IsBanned and Image as tags 1 to 4.
/// The FolderBase properties Broker and Source follow as tags 5 and 6, then the FolderItem
/// properties as tags 7 to 12.
/// </summary>
public class Eldelin_Broker_Api_Folder_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// This context is the one each proxy is created with, and it writes nested object references
    /// through PutObject during Serialize.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_Folder_Adapter (Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Each call builds a new proxy from the stored context and the given object id. Nothing here
    /// looks up or reuses an existing proxy for the same id.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_Folder_Proxy(_cx, oid);
    }

    /// <summary>
    /// The cast throws InvalidCastException if obj is not this adapter's proxy type. The read
    /// position is passed by ref, so after the proxy consumes its bytes the caller continues from
    /// where the proxy stopped.
    /// </summary>
    public void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_Folder_Proxy x = (Eldelin_Broker_Api_Folder_Proxy) obj;
        x.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.Folder x = (Zalsabex.Broker.Api.Folder) obj;
        // Object-valued properties such as Parent are not written inline. They go through the
        // context's PutObject, always with the flag false.
        if ((x.Parent != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(1)), stream);
            _cx.PutObject(x.Parent, stream, false);
        }
        if ((x.IsFavorite != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(2)), stream);
            // IsFavorite is written by the shared ProfileData<bool> custom value writer, placed
            // between BeginLengthPrefix and EndLengthPrefix. The marker returned by Begin must be
            // passed back to End, so each block keeps its own marker variable.
            int __m__len__ = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo(x.IsFavorite, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, __m__len__);
        }
        // This is the same length-prefixed custom value pattern as tag 2, with its own marker
        // __m__len__1 so the two blocks stay independent.
        if ((x.IsBanned != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(3)), stream);
            int __m__len__1 = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            ((Zalsabex.Broker.Remoting.ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo(x.IsBanned, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, __m__len__1);
        }
        if ((x.Image != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(4)), stream);
            _cx.PutObject(x.Image, stream, false);
        }
        // The casts to FolderBase and FolderItem pick the members as those types declare them.
        // These inherited properties come after Folder's own four tags.
        if ((((Zalsabex.Broker.Api.FolderBase)(x)).Broker != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(5)), stream);
            _cx.PutObject(((Zalsabex.Broker.Api.FolderBase)(x)).Broker, stream, false);
        }
        // Source is compared as an int against 0u, so both sides widen to long. Only a zero value
        // is skipped, and negative values are still written. Example: a Source whose underlying
        // value is 3 writes tag 6 and then the integer 3.
        if ((((int)(((Zalsabex.Broker.Api.FolderBase)(x)).Source)) != 0u))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(6)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(((int)(((Zalsabex.Broker.Api.FolderBase)(x)).Source)), stream);
        }
        if ((((Zalsabex.Broker.Api.FolderItem)(x)).PathName != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(7)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(((Zalsabex.Broker.Api.FolderItem)(x)).PathName, stream);
        }
        // Nullable values are written only when HasValue is true. The nullable itself is then
        // handed to WriteOptionalLong rather than its unwrapped value.
        if ((((Zalsabex.Broker.Api.FolderItem)(x)).FileSize.HasValue))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(8)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong(((Zalsabex.Broker.Api.FolderItem)(x)).FileSize, stream);
        }
        if ((((Zalsabex.Broker.Api.FolderItem)(x)).TrackCount.HasValue))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(9)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(((Zalsabex.Broker.Api.FolderItem)(x)).TrackCount, stream);
        }
        if ((((Zalsabex.Broker.Api.FolderItem)(x)).ModificationTime.HasValue))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(10)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalDateTime(((Zalsabex.Broker.Api.FolderItem)(x)).ModificationTime, stream);
        }
        if ((((Zalsabex.Broker.Api.FolderItem)(x)).AddedTime.HasValue))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(11)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalDateTime(((Zalsabex.Broker.Api.FolderItem)(x)).AddedTime, stream);
        }
        if ((((Zalsabex.Broker.Api.FolderItem)(x)).ContentLocation != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(12)), stream);
            _cx.PutObject(((Zalsabex.Broker.Api.FolderItem)(x)).ContentLocation, stream, false);
        }
        // Tag 0 is never used for a property, so it closes the list. Example: a Folder with only
        // PathName set writes 7, the string, then 0. A Folder with nothing set writes just 0.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(0)), stream);
    }

    /// <summary>
    /// There is nothing to attach for this type, so binding an object has no effect.
    /// </summary>
    public void Bind (object obj)
    {
    }

    public void Unbind (object obj)
    {
    }

    /// <summary>
    /// obj is cast before the switch, so a wrong type throws InvalidCastException ahead of any id
    /// check. Every method id falls to default and throws MissingMethodException naming the id, and
    /// cb_result is never invoked.
    /// </summary>
    public void Call (object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.Folder x = (Zalsabex.Broker.Api.Folder) obj;

        switch (methodid)
        {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}


/// <summary>
/// SkippedFileFolderItem writes Reason as tag 1 and then the six FolderItem properties as tags 2 to
/// 7. PathName is tag 2 here but tag 7 in the Folder adapter, so tags can only be read per type.
/// </summary>
public class Eldelin_Broker_Api_SkippedFileFolderItem_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_SkippedFileFolderItem_Adapter (Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// This returns a fresh SkippedFileFolderItem proxy tied to the stored context and the given
    /// object id.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_SkippedFileFolderItem_Proxy(_cx, oid);
    }

    /// <summary>
    /// Decoding is delegated to the proxy, which receives the property mappings and the initial
    /// flag unchanged.
    /// </summary>
    public void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_SkippedFileFolderItem_Proxy x = (Eldelin_Broker_Api_SkippedFileFolderItem_Proxy) obj;
        x.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.SkippedFileFolderItem x = (Zalsabex.Broker.Api.SkippedFileFolderItem) obj;
        // Reason is skipped when null. An empty string is not null, so it is still written with
        // tag 1.
        if ((x.Reason != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(1)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(x.Reason, stream);
        }
        if ((((Zalsabex.Broker.Api.FolderItem)(x)).PathName != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(2)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(((Zalsabex.Broker.Api.FolderItem)(x)).PathName, stream);
        }
        if ((((Zalsabex.Broker.Api.FolderItem)(x)).FileSize.HasValue))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(3)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong(((Zalsabex.Broker.Api.FolderItem)(x)).FileSize, stream);
        }
        if ((((Zalsabex.Broker.Api.FolderItem)(x)).TrackCount.HasValue))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(4)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(((Zalsabex.Broker.Api.FolderItem)(x)).TrackCount, stream);
        }
        if ((((Zalsabex.Broker.Api.FolderItem)(x)).ModificationTime.HasValue))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(5)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalDateTime(((Zalsabex.Broker.Api.FolderItem)(x)).ModificationTime, stream);
        }
        if ((((Zalsabex.Broker.Api.FolderItem)(x)).AddedTime.HasValue))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(6)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalDateTime(((Zalsabex.Broker.Api.FolderItem)(x)).AddedTime, stream);
        }
        // ContentLocation is an object reference and is written through the context like other
        // nested objects, not as a string.
        if ((((Zalsabex.Broker.Api.FolderItem)(x)).ContentLocation != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(7)), stream);
            _cx.PutObject(((Zalsabex.Broker.Api.FolderItem)(x)).ContentLocation, stream, false);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(0)), stream);
    }

    public void Bind (object obj)
    {
    }

    public void Unbind (object obj)
    {
    }

    /// <summary>
    /// No method ids are handled for this type, so any remote call on it ends in
    /// MissingMethodException.
    /// </summary>
    public void Call (object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.SkippedFileFolderItem x = (Zalsabex.Broker.Api.SkippedFileFolderItem) obj;

        switch (methodid)
        {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}


/// <summary>
/// FolderBase writes only Broker as tag 1 and Source as tag 2. These are the same two properties
/// the Folder adapter writes as tags 5 and 6.
/// </summary>
public class Eldelin_Broker_Api_FolderBase_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_FolderBase_Adapter (Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// This creates a FolderBase proxy, not a Folder proxy, so only what that proxy's own Populate
    /// handles can be filled in.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_FolderBase_Proxy(_cx, oid);
    }

    public void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_FolderBase_Proxy x = (Eldelin_Broker_Api_FolderBase_Proxy) obj;
        x.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.FolderBase x = (Zalsabex.Broker.Api.FolderBase) obj;
        if ((x.Broker != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(1)), stream);
            _cx.PutObject(x.Broker, stream, false);
        }
        // As in Folder, a Source whose int value is zero is omitted, so an object with a null
        // Broker and zero Source serializes to the single terminator tag 0.
        if ((((int)(x.Source)) != 0u))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(2)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(((int)(x.Source)), stream);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(0)), stream);
    }

    public void Bind (object obj)
    {
    }

    public void Unbind (object obj)
    {
    }

    /// <summary>
    /// As with the other adapters, the cast is checked first and then every id throws.
    /// </summary>
    public void Call (object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.FolderBase x = (Zalsabex.Broker.Api.FolderBase) obj;

        switch (methodid)
        {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}


/// <summary>
/// AuxFile writes its own properties Type through Subtitle as tags 1 to 8. The AuxFileBase
/// properties AuxFileId, Broker and Source follow as tags 9 to 11, then the FolderItem properties
/// as tags 12 to 17.
/// </summary>
public class Eldelin_Broker_Api_AuxFile_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_AuxFile_Adapter (Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// This returns a new AuxFile proxy bound to the stored context and the given object id.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_AuxFile_Proxy(_cx, oid);
    }

    public void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_AuxFile_Proxy x = (Eldelin_Broker_Api_AuxFile_Proxy) obj;
        x.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.AuxFile x = (Zalsabex.Broker.Api.AuxFile) obj;
        // Type is a string here and is written with WriteString when it is not null.
        if ((x.Type != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(1)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(x.Type, stream);
        }
        // FileKey is nullable and is written with tag 2 only when it has a value. A FileKey of 0
        // still counts as set and is written.
        if ((x.FileKey.HasValue))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(2)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong(x.FileKey, stream);
        }
        if ((x.CreationTime.HasValue))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(3)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalDateTime(x.CreationTime, stream);
        }
        // ImageProperties and DocumentProperties are nested objects and go through PutObject. The
        // string fields Url, Title and Subtitle are written inline.
        if ((x.ImageProperties != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(4)), stream);
            _cx.PutObject(x.ImageProperties, stream, false);
        }
        if ((x.DocumentProperties != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(5)), stream);
            _cx.PutObject(x.DocumentProperties, stream, false);
        }
        if ((x.Url != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(6)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(x.Url, stream);
        }
        if ((x.Title != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(7)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(x.Title, stream);
        }
        if ((x.Subtitle != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(8)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(x.Subtitle, stream);
        }
        // AuxFileId is a plain long, not nullable, so 0L stands for unset and is never written.
        // Example: AuxFileId 42 writes tag 9 and then WriteLong of 42.
        if ((((Zalsabex.Broker.Api.AuxFileBase)(x)).AuxFileId != 0L))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(9)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(((Zalsabex.Broker.Api.AuxFileBase)(x)).AuxFileId, stream);
        }
        if ((((Zalsabex.Broker.Api.AuxFileBase)(x)).Broker != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(10)), stream);
            _cx.PutObject(((Zalsabex.Broker.Api.AuxFileBase)(x)).Broker, stream, false);
        }
        if ((((int)(((Zalsabex.Broker.Api.AuxFileBase)(x)).Source)) != 0u))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(11)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(((int)(((Zalsabex.Broker.Api.AuxFileBase)(x)).Source)), stream);
        }
        // The FolderItem block repeats the layout used by the other adapters but is shifted to
        // start at tag 12 after the eleven AuxFile and AuxFileBase tags.
        if ((((Zalsabex.Broker.Api.FolderItem)(x)).PathName != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(12)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(((Zalsabex.Broker.Api.FolderItem)(x)).PathName, stream);
        }
        if ((((Zalsabex.Broker.Api.FolderItem)(x)).FileSize.HasValue))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(13)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalLong(((Zalsabex.Broker.Api.FolderItem)(x)).FileSize, stream);
        }
        if ((((Zalsabex.Broker.Api.FolderItem)(x)).TrackCount.HasValue))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(14)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(((Zalsabex.Broker.Api.FolderItem)(x)).TrackCount, stream);
        }
        if ((((Zalsabex.Broker.Api.FolderItem)(x)).ModificationTime.HasValue))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(15)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalDateTime(((Zalsabex.Broker.Api.FolderItem)(x)).ModificationTime, stream);
        }
        if ((((Zalsabex.Broker.Api.FolderItem)(x)).AddedTime.HasValue))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(16)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalDateTime(((Zalsabex.Broker.Api.FolderItem)(x)).AddedTime, stream);
        }
        if ((((Zalsabex.Broker.Api.FolderItem)(x)).ContentLocation != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(17)), stream);
            _cx.PutObject(((Zalsabex.Broker.Api.FolderItem)(x)).ContentLocation, stream, false);
        }
        // The terminator 0 follows the last optional property. It is written even when none of the
        // 17 properties were set.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(0)), stream);
    }

    public void Bind (object obj)
    {
    }

    public void Unbind (object obj)
    {
    }

    /// <summary>
    /// AuxFile exposes no callable methods, so every id throws after the cast succeeds.
    /// </summary>
    public void Call (object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.AuxFile x = (Zalsabex.Broker.Api.AuxFile) obj;

        switch (methodid)
        {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}


/// <summary>
/// AuxFileBase writes AuxFileId, Broker and Source as tags 1 to 3. These are the same properties
/// the AuxFile adapter writes as tags 9 to 11.
/// </summary>
public class Eldelin_Broker_Api_AuxFileBase_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_AuxFileBase_Adapter (Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// This creates an AuxFileBase proxy for the object id, using the same context the adapter
    /// holds for serialization.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_AuxFileBase_Proxy(_cx, oid);
    }

    public void Populate (Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_AuxFileBase_Proxy x = (Eldelin_Broker_Api_AuxFileBase_Proxy) obj;
        x.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.AuxFileBase x = (Zalsabex.Broker.Api.AuxFileBase) obj;
        // A zero id is dropped as in AuxFile. Example: id 0, a null Broker and Source 5 write tag
        // 3, the integer 5, then 0.
        if ((x.AuxFileId != 0L))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(1)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(x.AuxFileId, stream);
        }
        if ((x.Broker != null))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(2)), stream);
            _cx.PutObject(x.Broker, stream, false);
        }
        if ((((int)(x.Source)) != 0u))
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(3)), stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(((int)(x.Source)), stream);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(((int)(0)), stream);
    }

    public void Bind (object obj)
    {
    }

    public void Unbind (object obj)
    {
    }

    /// <summary>
    /// The cast and the unconditional MissingMethodException match the other four adapters, and the
    /// result callback is left untouched.
    /// </summary>
    public void Call (object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.AuxFileBase x = (Zalsabex.Broker.Api.AuxFileBase) obj;

        switch (methodid)
        {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
