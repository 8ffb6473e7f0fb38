/// <summary>
/// Adapts FileSystemEntry for remoting. Create and Populate work on the client-side proxy type,
/// while Serialize and Call work on the real server object, so the casts in each method expect
/// different classes.
/// </summary>
public class Eldelin_Broker_Api_FileSystemEntry_Adapter
    : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Remoting context given to the constructor and kept for the adapter's lifetime. Create hands
    /// it to each new proxy, and Serialize and Call use it to write object references such as Drive
    /// and GetParent's result.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext
        _cx;
    /// <summary>
    /// The adapter keeps only this reference, so each method works from its own arguments plus this
    /// context.
    /// </summary>
    public Eldelin_Broker_Api_FileSystemEntry_Adapter(
        Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }
    /// <summary>
    /// The oid identifies the remote object that the new proxy stands for. The proxy gets its field
    /// values from later Populate calls, not from this method.
    /// </summary>
    public object Create(long oid)
    {
        return new
            Eldelin_Broker_Api_FileSystemEntry_Proxy(_cx,
                                                     oid);
    }
    /// <summary>
    /// Hands decoding to the proxy, which moves pos past whatever it consumes. The shared cursor
    /// must end up exactly after this object's data, or every later read in the same buffer is
    /// misaligned.
    /// </summary>
    public void Populate(
        Zalsabex.Broker.Remoting.PropertyMapping[] props,
        object obj, bool initial, byte[] r, ref int pos)
    {
        // If obj is not a FileSystemEntry proxy, the cast throws InvalidCastException before
        // anything is read, and pos is left where it was.
        Eldelin_Broker_Api_FileSystemEntry_Proxy v =
          (Eldelin_Broker_Api_FileSystemEntry_Proxy)obj;
        // props and initial go to the proxy unchanged. This adapter never looks at them, so how
        // they are used depends entirely on the proxy's Populate.
        v.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Writes each field as a FlexInt tag followed by its value, then a tag of 0 that ends the
    /// object. A field that holds its default (null, 0, false) is left out completely, so the
    /// reader must treat a missing tag as the default value. Tags 1 to 9 form the wire contract and
    /// must not be renumbered or reused.
    /// </summary>
    public void Serialize(object obj,
                          System.IO.Stream stream)
    {
        // Worked example: an entry with Name "a" and IsDirectory true, and every other field at
        // its default, is written as tag 3, the string "a", tag 5, true, and then the closing tag
        // 0.
        Zalsabex.Broker.Api.FileSystemEntry v =
          (Zalsabex.Broker.Api.FileSystemEntry)obj;
        // Drive is written as an object reference through the context, not inline. Passing false
        // as the third argument matches every other PutObject call in these adapters.
        if (v.Drive != null)
            {
                // Tag 1 is written before the reference so the reader knows that the next bytes
                // are the Drive reference and not another field.
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        1, stream);
                _cx.PutObject(v.Drive, stream, false);
            }
        // Only null is left out. An empty DisplayPath is not null, so it is still sent as tag 2
        // followed by an empty string.
        if (v.DisplayPath != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        2, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteString(
                        v.DisplayPath, stream);
            }
        // Name follows the same rule as DisplayPath. Null sends nothing and an empty string is
        // written under tag 3.
        if (v.Name != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        3, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteString(
                        v.Name, stream);
            }
        // A size of exactly 0 sends nothing, so an empty file and an entry with no size look the
        // same on the wire.
        if (v.Size != 0)
            {
                // Size is written as a long under tag 4. A negative size is nonzero, so it is sent
                // like any other value.
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        4, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteLong(
                        v.Size, stream);
            }
        // The booleans are written only when true, so the value after tags 5 to 9 is always true.
        // The reader still has to consume it to keep its position correct.
        if (v.IsDirectory)
            {
                // Tag 5 is written before the flag value, so the flag's byte is only read after
                // the reader has matched tag 5 to IsDirectory.
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        5, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteBoolean(
                        v.IsDirectory, stream);
            }
        // Each flag is tested on its own. An entry with IsRoot and IsHidden both true writes tag 6
        // and tag 7, each followed by true.
        if (v.IsRoot)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        6, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteBoolean(
                        v.IsRoot, stream);
            }
        // IsHidden uses tag 7. A hidden entry with no other set fields writes only tag 7, true and
        // the closing 0.
        if (v.IsHidden)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        7, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteBoolean(
                        v.IsHidden, stream);
            }
        // IsReadOnly uses tag 8 and is written only when true.
        if (v.IsReadOnly)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        8, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteBoolean(
                        v.IsReadOnly, stream);
            }
        // IsRestrictedAccess uses tag 9, the highest tag this type uses.
        if (v.IsRestrictedAccess)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        9, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteBoolean(
                        v.IsRestrictedAccess, stream);
            }
        // Tag 0 ends the object. Any new field needs a nonzero tag that has not been used yet.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }
    /// <summary>
    /// FileSystemEntry has no events to forward, so there is nothing to attach or detach.
    /// </summary>
    public void Bind(object obj)
    {}
    /// <summary>
    /// Unbind does nothing because the matching Bind attached nothing.
    /// </summary>
    public void Unbind(object obj)
    {}
    /// <summary>
    /// Runs remote method calls by numeric id. Arguments are read from r starting at pos, in the
    /// order the method declares them. The reply is sent later through cb_result, not returned.
    /// </summary>
    public void Call(
        object obj, int methodid, byte[] r, ref int pos,
        Base.ResultCallback<byte[]> cb_result)
    {
        // Call works on the real server-side entry. The cast runs before the switch, so an obj of
        // the wrong type throws InvalidCastException even when the id is unknown.
        Zalsabex.Broker.Api.FileSystemEntry v =
          (Zalsabex.Broker.Api.FileSystemEntry)obj;
        // The switch matches on this copy of methodid. Only id 1119 is handled, and every other
        // value goes to the default branch.
        int temp = methodid;
        switch (temp)
            {
            // GetParent takes no arguments, so nothing is read from r. On success the single entry
            // is encoded as an object reference.
            case 1119:
                {
                    // Call returns as soon as GetParent returns. The lambda runs whenever
                    // GetParent invokes it, and only then is cb_result called for this request.
                    v.GetParent(
                        new
                            Base.ResultCallback<Zalsabex.Broker.Api.FileSystemEntry>(
                            result =>
                            {
                                // The success and failure branches each call cb_result exactly
                                // once, so every completion of GetParent produces one reply.
                                if (result.IsSuccess)
                                    {
                                        using
                                            (System.IO.MemoryStream stream =
                                                 new
                                                     System.IO.MemoryStream
                                                     ())
                                            {
                                                // The reply body holds nothing but the reference
                                                // written by PutObject. It has no tag and no
                                                // terminator, unlike Serialize.
                                                _cx.PutObject(
                                                    result.Value,
                                                    stream,
                                                    false);
                                                // The bytes are copied out with ToArray inside the
                                                // using block, so the reply owns its own array after
                                                // the stream is disposed.
                                                cb_result(
                                                    new
                                                        Base.Result
                                                        <byte[]>(
                                                        stream
                                                            .ToArray()
                                                        ));
                                            }
                                    }
                                else
                                    {
                                        // A failure is passed through as the result, so the caller
                                        // sees the original error instead of an empty payload.
                                        cb_result(
                                            new
                                                Base.Result<byte[]>(
                                                result));
                                    }
                            }));
                    break;
                }
            // An id this type does not handle throws right away, before cb_result is ever called.
            default:
                // The message includes the rejected id. For example, an id of 42 gives "unknown
                // method id: 42".
                throw new
                    Zalsabex.Broker.Remoting.MissingMethodException(
                    "unknown method id: " +
                    methodid.ToString());
            }
    }
}

/// <summary>
/// Adapts Drive for remoting in the same way: the proxy is used on the client side and the real
/// Drive on the server side.
/// </summary>
public class Eldelin_Broker_Api_Drive_Adapter
    : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Context shared by Create, Serialize and Call. Call also reads the object-reference arguments
    /// of GetEntries and NewFolder through it with GetObject.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext
        _cx;
    /// <summary>
    /// The constructor only stores the context. The adapter keeps no per-call state, so each call
    /// depends only on its arguments and this context.
    /// </summary>
    public Eldelin_Broker_Api_Drive_Adapter(
        Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }
    /// <summary>
    /// Builds the client-side Drive proxy for the remote object with this oid. Populate fills in
    /// its fields afterwards.
    /// </summary>
    public object Create(long oid)
    {
        return new
            Eldelin_Broker_Api_Drive_Proxy(_cx,
                                           oid);
    }
    /// <summary>
    /// Populate uses the proxy type, not the server-side Drive, and leaves the reading of bytes and
    /// the moving of pos to the proxy's own Populate.
    /// </summary>
    public void Populate(
        Zalsabex.Broker.Remoting.PropertyMapping[] props,
        object obj, bool initial, byte[] r, ref int pos)
    {
        // An obj of the wrong type makes this cast throw before pos is touched.
        Eldelin_Broker_Api_Drive_Proxy v =
          (Eldelin_Broker_Api_Drive_Proxy)obj;
        v.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Uses the same scheme: a tag, then a value, and 0 at the end. Tags 1 to 9 are fixed for
    /// Drive.
    /// </summary>
    public void Serialize(object obj,
                          System.IO.Stream stream)
    {
        // Worked example: a Drive with VolumeId "v" and IsRemovable true, and everything else at
        // its default, is written as tag 1, "v", tag 6, true, and then 0.
        Zalsabex.Broker.Api.Drive v =
          (Zalsabex.Broker.Api.Drive)obj;
        // A null VolumeId is left out. An empty string is still sent under tag 1.
        if (v.VolumeId != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteString(
                        v.VolumeId, stream);
            }
        // An empty Guid is treated as unset and left out.
        if (v.BrokerId != System.Guid.Empty)
            {
                // Tag 2 comes before the Guid, so the reader reads the Guid only after it has
                // matched tag 2.
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        2, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteGuid(
                        v.BrokerId, stream);
            }
        // An enum value of 0 is treated as the default and left out. Any other value is sent as
        // its int, so the enum numbers have to match on both ends.
        if (v.Type != 0)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        3, stream);
                // The enum is cast to int before writing. For example, a Type whose underlying
                // value is 3 is sent as tag 3 followed by the integer 3.
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteInteger(
                        (int)v.Type, stream);
            }
        // Title and Subtitle are plain strings under tags 4 and 5, and each is left out when null.
        if (v.Title != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        4, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteString(
                        v.Title, stream);
            }
        if (v.Subtitle != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        5, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteString(
                        v.Subtitle, stream);
            }
        // IsRemovable is written only when true, so a reader that finds no tag 6 must treat the
        // drive as not removable.
        if (v.IsRemovable)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        6, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteBoolean(
                        v.IsRemovable, stream);
            }
        // Error is a string under tag 7. When Error is null, no tag 7 is written, and the reader
        // sees the same bytes as for a drive that never had that field set.
        if (v.Error != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        7, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteString(
                        v.Error, stream);
            }
        // Default and Root are sent as object references, so the context handles their identity
        // rather than copying them here.
        if (v.Default != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        8, stream);
                // Default uses tag 8. PutObject writes the reference, so this adapter never writes
                // the fields of the entry itself.
                _cx.PutObject(v.Default, stream, false);
            }
        if (v.Root != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        9, stream);
                // Root uses tag 9 and, like Default, is sent as a reference only when it is not
                // null.
                _cx.PutObject(v.Root, stream, false);
            }
        // The closing 0 is written even when every field was left out. A Drive with all defaults
        // therefore serializes to that single tag.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj)
    {}
    public void Unbind(object obj)
    {}
    public void Call(
        object obj, int methodid, byte[] r, ref int pos,
        Base.ResultCallback<byte[]> cb_result)
    {
        // The cast runs before the switch, so a wrong obj type throws InvalidCastException rather
        // than MissingMethodException.
        Zalsabex.Broker.Api.Drive v =
          (Zalsabex.Broker.Api.Drive)obj;
        // Unlike the other adapters, this one switches directly on methodid. The behaviour is the
        // same.
        switch (methodid)
            {
            // GetEntries reads the options object and then the entry. Changing the read order
            // would misassign the arguments.
            case 1117:
                {
                    // The first argument is read with GetObject from the current pos. Whatever pos
                    // GetObject leaves becomes the starting point for the next read.
                    Zalsabex.Broker.Api.GetEntriesOptions a0 =
                      (Zalsabex.Broker.Api.GetEntriesOptions)
                          _cx.GetObject(r, ref pos);
                    // The second read starts right after the options object, so both reads share
                    // the same pos to keep the arguments in sequence.
                    Zalsabex.Broker.Api.FileSystemEntry a1 =
                      (Zalsabex.Broker.Api.FileSystemEntry)
                          _cx.GetObject(r, ref pos);
                    // Both decoded arguments go to GetEntries unchanged, together with a callback
                    // that builds the reply once the entries are ready.
                    v.GetEntries(a0, a1,
                                 new
                                     Base.ResultCallback<
                                     System.Collections.Generic
                                         .IList<
                                         Zalsabex.Broker.Api
                                             .FileSystemEntry>>(
                                     result =>
                                     {
                                         // Only the success branch reads result.Value. The failure
                                         // branch passes the whole result on without touching the
                                         // list.
                                         if (result
                                             .IsSuccess)
                                             {
                                                 using
                                                     (System
                                                          .IO
                                                          .MemoryStream
                                                          stream =
                                                              new
                                                                  System
                                                                      .IO
                                                                      .MemoryStream
                                                                      (
                                                                      )
                                                     )
                                                     {
                                                         // The list is wrapped in a length prefix.
                                                         // BeginLengthPrefix reserves room and returns its
                                                         // position, and EndLengthPrefix fills it in after
                                                         // the elements are written. Both calls must wrap the
                                                         // same block in the same stream.
                                                         int
                                                             size_prefix_pos;
                                                         // The returned position is kept in a local so that
                                                         // EndLengthPrefix can go back to it once everything
                                                         // inside the prefix has been written.
                                                         size_prefix_pos =
                                                             Zalsabex.Broker
                                                                 .Remoting
                                                                 .RemotingUtils
                                                                 .BeginLengthPrefix(stream
                                                                                        );
                                                         // The element count comes before the elements, so an
                                                         // empty list is sent as a count of 0 and no
                                                         // elements.
                                                         Zalsabex.Broker
                                                             .Remoting
                                                             .RemotingUtils
                                                             .WriteInteger(
                                                                 result
                                                                     .Value
                                                                     .Count,
                                                                 stream
                                                                 );
                                                         // Each element goes through PutObject. The reader
                                                         // depends on the count written above to know how
                                                         // many object references follow.
                                                         foreach (var
                                                                      arg in
                                                                      result
                                                                          .
                                                                          Value)
                                                             {
                                                                 // The third argument is false, the same as in every
                                                                 // other PutObject call in these adapters. Each
                                                                 // element is written as a reference, in the order
                                                                 // the list enumerates.
                                                                 _cx
                                                                     .PutObject(
                                                                         arg,
                                                                         stream,
                                                                         false
                                                                         );
                                                             }
                                                         // Worked example: for a list of two entries, the
                                                         // reply holds the prefix, the count 2 and two
                                                         // references, and the prefix is filled in only after
                                                         // the second reference is written.
                                                         Zalsabex.Broker
                                                             .Remoting
                                                             .RemotingUtils
                                                             .EndLengthPrefix(stream,
                                                                              size_prefix_pos
                                                                              );
                                                         // The bytes are copied out after EndLengthPrefix, so
                                                         // the reply already contains the completed prefix.
                                                         cb_result(
                                                             new
                                                                 Base
                                                                     .Result
                                                                 <
                                                                     byte[]
                                                                     >(stream
                                                                           .
                                                                           ToArray
                                                                           (
                                                                           ))
                                                             );
                                                     }
                                             }
                                         else
                                             {
                                                 // The failed result is wrapped as is, so no list
                                                 // bytes are produced for a failed call.
                                                 cb_result(
                                                     new
                                                         Base.
                                                         Result<
                                                             byte[]>(result));
                                             }
                                     }));
                    break;
                }
            // NewFolder reads a string and then an entry, in the same order as its parameters.
            case 1118:
                {
                    // The string argument comes first in r and is read with ReadString, which
                    // moves pos past it before the entry is read.
                    string a0 =
                      Zalsabex.Broker.Remoting.RemotingUtils
                          .ReadString(r, ref pos);
                    // The entry argument is read second, from the position left by ReadString.
                    Zalsabex.Broker.Api.FileSystemEntry a1 =
                      (Zalsabex.Broker.Api.FileSystemEntry)
                          _cx.GetObject(r, ref pos);
                    // Both arguments go to NewFolder in the same order they were read, with a
                    // callback that encodes the resulting entry.
                    v.NewFolder(a0, a1,
                                new
                                    Base.ResultCallback<
                                    Zalsabex.Broker.Api.FileSystemEntry>
                                    (result =>
                                     {
                                         if (result.IsSuccess)
                                             {
                                                 using
                                                     (System.IO.
                                                          MemoryStream
                                                          stream =
                                                              new
                                                                  System
                                                                      .IO
                                                                      .MemoryStream
                                                                      (
                                                                      )
                                                     )
                                                     {
                                                         // The reply contains only the new entry's reference.
                                                         // No count or length prefix is used, because the
                                                         // result is a single object.
                                                         _cx.PutObject(
                                                             result.
                                                                 Value,
                                                             stream,
                                                             false);
                                                         cb_result(
                                                             new
                                                                 Base.Result
                                                                 <
                                                                     byte[]
                                                                     >(stream
                                                                           .
                                                                           ToArray
                                                                           (
                                                                           ))
                                                             );
                                                     }
                                             }
                                         else
                                             {
                                                 // A failed NewFolder is passed on the same way as in
                                                 // the other cases, with no encoded entry.
                                                 cb_result(
                                                     new
                                                         Base.Result
                                                         <
                                                             byte[]>
                                                             (result));
                                             }
                                     }));
                    break;
                }
            default:
                // Any id other than 1117 or 1118 ends here, before any arguments are read from r.
                throw new
                    Zalsabex.Broker.Remoting.MissingMethodException(
                    "unknown method id: " +
                    methodid.ToString());
            }
    }
}

/// <summary>
/// Adapts Drives, which only holds a drive list and has no callable methods.
/// </summary>
public class Eldelin_Broker_Api_Drives_Adapter
    : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Context used by Create to build proxies and by Serialize to write DriveList as a reference.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext
        _cx;
    /// <summary>
    /// The constructor stores the context and nothing else.
    /// </summary>
    public Eldelin_Broker_Api_Drives_Adapter(
        Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }
    /// <summary>
    /// Returns the client-side Drives proxy for this oid. Its DriveList arrives through Populate.
    /// </summary>
    public object Create(long oid)
    {
        return new
            Eldelin_Broker_Api_Drives_Proxy(_cx,
                                            oid);
    }
    public void Populate(
        Zalsabex.Broker.Remoting.PropertyMapping[] props,
        object obj, bool initial, byte[] r, ref int pos)
    {
        // The proxy does all the decoding. This cast fails if obj is the server-side Drives and
        // not the proxy.
        Eldelin_Broker_Api_Drives_Proxy v =
          (Eldelin_Broker_Api_Drives_Proxy)obj;
        v.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj,
                          System.IO.Stream stream)
    {
        // The worked output for a non-null DriveList is tag 1, the list reference, then 0. For a
        // null DriveList it is the single closing 0.
        Zalsabex.Broker.Api.Drives v =
          (Zalsabex.Broker.Api.Drives)obj;
        // The whole list goes out as one object reference. A null list is left out, while an empty
        // list is still sent.
        if (v.DriveList != null)
            {
                // Tag 1 is the only field tag Drives uses.
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        1, stream);
                // The whole list is passed to PutObject as one object, not element by element, so
                // no count or length prefix is written here.
                _cx.PutObject(v.DriveList, stream, false);
            }
        // The terminator is written whether or not DriveList was sent.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj)
    {}
    public void Unbind(object obj)
    {}
    /// <summary>
    /// Drives exposes no methods, so every id goes to the MissingMethodException branch.
    /// </summary>
    public void Call(
        object obj, int methodid, byte[] r, ref int pos,
        Base.ResultCallback<byte[]> cb_result)
    {
        // The cast still runs, so an obj that is not a Drives throws InvalidCastException before
        // the default branch is reached.
        Zalsabex.Broker.Api.Drives v =
          (Zalsabex.Broker.Api.Drives)obj;
        // With no case labels, the switch always falls to default for every value of methodid.
        int temp = methodid;
        switch (temp)
            {
            default:
                // The exception is thrown straight from Call, and cb_result is not invoked.
                throw new
                    Zalsabex.Broker.Remoting.MissingMethodException(
                    "unknown method id: " +
                    methodid.ToString());
            }
    }
}

/// <summary>
/// Adapts CIFSServer, which covers server name, shares, status values and the login, config and
/// refresh calls.
/// </summary>
public class Eldelin_Broker_Api_CIFSServer_Adapter
    : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Context used for proxies, for the ShareList reference in Serialize, and for reading and
    /// writing objects in Call.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext
        _cx;
    /// <summary>
    /// The constructor only keeps the context reference.
    /// </summary>
    public Eldelin_Broker_Api_CIFSServer_Adapter(
        Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }
    /// <summary>
    /// Creates the client-side CIFSServer proxy bound to this oid and context.
    /// </summary>
    public object Create(long oid)
    {
        return new
            Eldelin_Broker_Api_CIFSServer_Proxy(_cx,
                                                oid);
    }
    public void Populate(
        Zalsabex.Broker.Remoting.PropertyMapping[] props,
        object obj, bool initial, byte[] r, ref int pos)
    {
        // Decoding goes entirely to the proxy, which must leave pos just after this object's data.
        Eldelin_Broker_Api_CIFSServer_Proxy v =
          (Eldelin_Broker_Api_CIFSServer_Proxy)obj;
        v.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj,
                          System.IO.Stream stream)
    {
        // Worked example: a server with ServerName "s", a null ShareList and both statuses at 0
        // writes tag 1, "s", then 0.
        Zalsabex.Broker.Api.CIFSServer v =
          (Zalsabex.Broker.Api.CIFSServer)obj;
        // An empty ServerName is not null, so it is still sent under tag 1.
        if (v.ServerName != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteString(
                        v.ServerName, stream);
            }
        // ShareList is written as one reference under tag 2, so the list's contents are not
        // expanded here.
        if (v.ShareList != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        2, stream);
                _cx.PutObject(v.ShareList, stream, false);
            }
        // LoginStatus and ListStatus are sent only when they are nonzero. Zero is whatever value
        // the enum assigns to 0.
        if (v.LoginStatus != 0)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        3, stream);
                // The enum is cast to int before writing. A LoginStatus whose underlying value is
                // 2 is sent as tag 3 followed by the integer 2.
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteInteger(
                        (int)v.LoginStatus, stream);
            }
        if (v.ListStatus != 0)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        4, stream);
                // ListStatus uses tag 4 with the same int encoding as LoginStatus.
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteInteger(
                        (int)v.ListStatus, stream);
            }
        // The closing 0 marks the end of this object's fields for the reader.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj)
    {}
    public void Unbind(object obj)
    {}
    /// <summary>
    /// Call ids 1114 to 1116 belong to this type.
    /// </summary>
    public void Call(
        object obj, int methodid, byte[] r, ref int pos,
        Base.ResultCallback<byte[]> cb_result)
    {
        // The cast comes before the switch, so a wrong obj type fails before any argument is read
        // from r.
        Zalsabex.Broker.Api.CIFSServer v =
          (Zalsabex.Broker.Api.CIFSServer)obj;
        switch (methodid)
            {
            // Login reads three strings in parameter order. The callback carries no value, so
            // success is answered with EmptyBytes rather than encoded data.
            case 1114:
                {
                    // The first of the three strings is read at the current pos. Each ReadString
                    // moves pos forward for the next one.
                    string a0 =
                      Zalsabex.Broker.Remoting.RemotingUtils
                          .ReadString(r, ref pos);
                    // The second string starts where the first one ended.
                    string a1 =
                      Zalsabex.Broker.Remoting.RemotingUtils
                          .ReadString(r, ref pos);
                    // The third string is read last. After this, pos sits just past all of Login's
                    // arguments.
                    string a2 =
                      Zalsabex.Broker.Remoting.RemotingUtils
                          .ReadString(r, ref pos);
                    // Login is given a non-generic ResultCallback because it returns no value.
                    // Only IsSuccess decides which reply is sent.
                    v.Login(a0, a1, a2,
                            new
                                Base.ResultCallback(
                                result =>
                                {
                                    if (result.IsSuccess)
                                        {
                                            // The reply payload is RemotingUtils.EmptyBytes, not a
                                            // freshly encoded buffer, because there is nothing to
                                            // encode.
                                            cb_result(
                                                new
                                                    Base.
                                                    Result<
                                                        byte[]>(
                                                        Zalsabex.Broker
                                                            .Remoting
                                                            .RemotingUtils
                                                            .EmptyBytes
                                                    ));
                                        }
                                    else
                                        {
                                            // A failed Login is passed on whole, so the caller
                                            // receives its error and not EmptyBytes.
                                            cb_result(
                                                new
                                                    Base.Result<
                                                    byte[]
                                                    >(result));
                                        }
                                }));
                    break;
                }
            // GetCIFSConfigForShare decodes the share as an object reference and replies with the
            // config encoded the same way.
            case 1115:
                {
                    // The share argument is decoded by the context and cast to CIFSShare. An
                    // object of another type makes the cast throw before GetCIFSConfigForShare
                    // runs.
                    Zalsabex.Broker.Api.CIFSShare a0 =
                      (Zalsabex.Broker.Api.CIFSShare)
                          _cx.GetObject(r, ref pos);
                    // The config arrives through the callback. Call itself returns once
                    // GetCIFSConfigForShare returns.
                    v.GetCIFSConfigForShare(a0,
                                            new
                                                Base.ResultCallback<
                                                Zalsabex.Broker.Api
                                                    .CIFSConfig>(
                                                result =>
                                                {
                                                    if (result
                                                        .IsSuccess)
                                                        {
                                                            using
                                                                (System
                                                                     .IO
                                                                     .MemoryStream
                                                                     stream =
                                                                         new
                                                                             System
                                                                                 .IO
                                                                                 .MemoryStream
                                                                                 (
                                                                                 ))
                                                                {
                                                                    // The config is written as a single reference with
                                                                    // no tag or terminator, matching the other
                                                                    // single-object replies.
                                                                    _cx
                                                                        .PutObject(
                                                                            result
                                                                                .
                                                                                Value,
                                                                            stream,
                                                                            false);
                                                                    // The reply bytes are copied out with ToArray inside
                                                                    // the using block, before the stream is disposed.
                                                                    cb_result(
                                                                        new
                                                                            Base
                                                                            .Result
                                                                            <
                                                                                byte
                                                                                []
                                                                                >(
                                                                                stream
                                                                                    .
                                                                                    ToArray
                                                                                    (
                                                                                    ))
                                                                        );
                                                                }
                                                        }
                                                    else
                                                        {
                                                            // On failure no config bytes are produced and the
                                                            // original result is wrapped.
                                                            cb_result(
                                                                new
                                                                    Base
                                                                    .Result
                                                                    <
                                                                        byte
                                                                        []>
                                                                        (
                                                                        result));
                                                        }
                                                }));
                    break;
                }
            // Refresh takes no arguments and sends back only success or failure. On success the
            // payload is EmptyBytes.
            case 1116:
                {
                    // Refresh reads nothing from r, so pos is left unchanged for this id.
                    v.Refresh(
                        new
                            Base.ResultCallback(
                            result =>
                            {
                                if (result.IsSuccess)
                                    {
                                        // Success is answered with EmptyBytes, as with Login.
                                        cb_result(
                                            new
                                                Base.Result
                                                <byte[]>(
                                                Zalsabex.Broker
                                                    .Remoting
                                                    .RemotingUtils
                                                    .EmptyBytes));
                                    }
                                else
                                    {
                                        // A failed Refresh is forwarded with its original error.
                                        cb_result(
                                            new
                                                Base.Result<
                                                byte[]>(
                                                result));
                                    }
                            }));
                    break;
                }
            default:
                // Ids outside 1114 to 1116 end here without reading any arguments.
                throw new
                    Zalsabex.Broker.Remoting.MissingMethodException(
                    "unknown method id: " +
                    methodid.ToString());
            }
    }
}

/// <summary>
/// Adapts CIFSWatcher, which has a server collection, a status and a single Scan call.
/// </summary>
public class Eldelin_Broker_Api_CIFSWatcher_Adapter
    : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Context used for proxies and for writing the Servers reference in Serialize.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext
        _cx;
    /// <summary>
    /// The constructor stores the context only.
    /// </summary>
    public Eldelin_Broker_Api_CIFSWatcher_Adapter(
        Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }
    /// <summary>
    /// Creates the client-side CIFSWatcher proxy for this oid.
    /// </summary>
    public object Create(long oid)
    {
        return new
            Eldelin_Broker_Api_CIFSWatcher_Proxy(_cx,
                                                 oid);
    }
    public void Populate(
        Zalsabex.Broker.Remoting.PropertyMapping[] props,
        object obj, bool initial, byte[] r, ref int pos)
    {
        // Populate expects the proxy type returned by Create.
        Eldelin_Broker_Api_CIFSWatcher_Proxy v =
          (Eldelin_Broker_Api_CIFSWatcher_Proxy)obj;
        v.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj,
                          System.IO.Stream stream)
    {
        // Worked example: a watcher with Servers set and Status 0 writes tag 1, the reference,
        // then 0.
        Zalsabex.Broker.Api.CIFSWatcher v =
          (Zalsabex.Broker.Api.CIFSWatcher)obj;
        // Servers is sent as one reference under tag 1 and left out when null.
        if (v.Servers != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        1, stream);
                _cx.PutObject(v.Servers, stream, false);
            }
        // Status is written under tag 2 only when its int value is nonzero, as with the other enum
        // fields.
        if (v.Status != 0)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        2, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteInteger(
                        (int)v.Status, stream);
            }
        // The closing tag is written even when both fields were left out.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj)
    {}
    public void Unbind(object obj)
    {}
    public void Call(
        object obj, int methodid, byte[] r, ref int pos,
        Base.ResultCallback<byte[]> cb_result)
    {
        // The cast runs before the switch, so a non-watcher obj throws InvalidCastException.
        Zalsabex.Broker.Api.CIFSWatcher v =
          (Zalsabex.Broker.Api.CIFSWatcher)obj;
        int temp = methodid;
        switch (temp)
            {
            // Scan is fire-and-forget. cb_result is never called for this id, so the caller gets
            // no reply through this path.
            case 1113:
                {
                    // Scan takes no arguments, so nothing is read from r and pos stays where it
                    // was.
                    v.Scan();
                    break;
                }
            default:
                // Any id other than 1113 throws here.
                throw new
                    Zalsabex.Broker.Remoting.MissingMethodException(
                    "unknown method id: " +
                    methodid.ToString());
            }
    }
}

/// <summary>
/// Adapts FileBrowser, which is the entry point for getting drives and managing share drives.
/// </summary>
public class Eldelin_Broker_Api_FileBrowser_Adapter
    : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Context used for proxies, for writing the CIFSWatcher reference, and for reading and writing
    /// objects in Call.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext
        _cx;
    /// <summary>
    /// The constructor stores the context only.
    /// </summary>
    public Eldelin_Broker_Api_FileBrowser_Adapter(
        Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }
    /// <summary>
    /// Creates the client-side FileBrowser proxy for this oid.
    /// </summary>
    public object Create(long oid)
    {
        return new
            Eldelin_Broker_Api_FileBrowser_Proxy(_cx,
                                                 oid);
    }
    public void Populate(
        Zalsabex.Broker.Remoting.PropertyMapping[] props,
        object obj, bool initial, byte[] r, ref int pos)
    {
        // Populate works on the proxy type, not on the server-side FileBrowser.
        Eldelin_Broker_Api_FileBrowser_Proxy v =
          (Eldelin_Broker_Api_FileBrowser_Proxy)obj;
        v.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj,
                          System.IO.Stream stream)
    {
        // Worked example: a FileBrowser with a CIFSWatcher writes tag 1, the watcher reference,
        // then 0. Without one, it writes just 0.
        Zalsabex.Broker.Api.FileBrowser v =
          (Zalsabex.Broker.Api.FileBrowser)obj;
        // The watcher is sent as a reference, so its own fields go out through its own adapter's
        // Serialize, not here.
        if (v.CIFSWatcher != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        1, stream);
                _cx.PutObject(v.CIFSWatcher, stream, false);
            }
        // The terminator ends the single-field object.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj)
    {}
    public void Unbind(object obj)
    {}
    public void Call(
        object obj, int methodid, byte[] r, ref int pos,
        Base.ResultCallback<byte[]> cb_result)
    {
        // The cast runs before the switch, so a wrong obj type fails before any argument is
        // decoded.
        Zalsabex.Broker.Api.FileBrowser v =
          (Zalsabex.Broker.Api.FileBrowser)obj;
        switch (methodid)
            {
            // GetDrives replies with a Drives object reference instead of a list, so no length
            // prefix is needed here.
            case 1110:
                {
                    // The options object is the only argument and is read with GetObject at the
                    // current pos.
                    Zalsabex.Broker.Api.GetDrivesOptions a0 =
                      (Zalsabex.Broker.Api.GetDrivesOptions)
                          _cx.GetObject(r, ref pos);
                    // GetDrives receives the decoded options and a callback that encodes the
                    // Drives result.
                    v.GetDrives(a0,
                                new
                                    Base.ResultCallback<
                                    Zalsabex.Broker.Api.Drives>
                                    (result =>
                                     {
                                         if (result.IsSuccess)
                                             {
                                                 using
                                                     (System.IO.
                                                          MemoryStream
                                                          stream =
                                                              new
                                                                  System
                                                                      .IO
                                                                      .MemoryStream
                                                                      (
                                                                      )
                                                     )
                                                     {
                                                         // A single reference to the Drives object makes up
                                                         // the whole reply body.
                                                         _cx.PutObject(
                                                             result.
                                                                 Value,
                                                             stream,
                                                             false);
                                                         cb_result(
                                                             new
                                                                 Base.Result
                                                                 <
                                                                     byte[]
                                                                     >(stream
                                                                           .
                                                                           ToArray
                                                                           (
                                                                           ))
                                                             );
                                                     }
                                             }
                                         else
                                             {
                                                 // A failed GetDrives is forwarded whole, with no
                                                 // Drives bytes.
                                                 cb_result(
                                                     new
                                                         Base.Result
                                                         <
                                                             byte[]>
                                                             (result));
                                             }
                                     }));
                    break;
                }
            // AddShareDrive takes a CIFSConfig, which could come from GetCIFSConfigForShare, and
            // replies with the new Drive.
            case 1111:
                {
                    // The config argument is decoded by the context and cast to CIFSConfig. A
                    // different type makes the cast throw before AddShareDrive is called.
                    Zalsabex.Broker.Api.CIFSConfig a0 =
                      (Zalsabex.Broker.Api.CIFSConfig)
                          _cx.GetObject(r, ref pos);
                    // The new Drive comes back through the callback, not as a return value from
                    // Call.
                    v.AddShareDrive(a0,
                                    new
                                        Base.ResultCallback<
                                        Zalsabex.Broker.Api.Drive>
                                        (result =>
                                         {
                                             if (result.
                                                     IsSuccess)
                                                 {
                                                     using
                                                         (System
                                                              .IO
                                                              .MemoryStream
                                                              stream =
                                                                  new
                                                                      System
                                                                          .IO
                                                                          .
                                                                          MemoryStream
                                                                          (
                                                                          )
                                                         )
                                                         {
                                                             // The new Drive is written as a reference, so the
                                                             // client can track it by identity like any other
                                                             // Drive.
                                                             _cx
                                                                 .PutObject(
                                                                     result
                                                                         .
                                                                         Value,
                                                                     stream,
                                                                     false
                                                                     );
                                                             // The reply bytes are copied out before the using
                                                             // block disposes the stream.
                                                             cb_result(
                                                                 new
                                                                     Base
                                                                         .
                                                                         Result
                                                                     <
                                                                         byte
                                                                         [
                                                                         ]
                                                                         >(
                                                                         stream
                                                                             .
                                                                             ToArray
                                                                             (
                                                                             ))
                                                                 );
                                                         }
                                                 }
                                             else
                                                 {
                                                     // On failure the original result is wrapped, and no
                                                     // Drive reference is written.
                                                     cb_result(
                                                         new
                                                             Base
                                                                 .Result
                                                                 <byte[]>
                                                                 (result));
                                                 }
                                         }));
                    break;
                }
            // Like Scan, RemoveShareDrive returns right away and never calls cb_result.
            case 1112:
                {
                    // The Drive to remove is read as an object reference and cast. A non-Drive
                    // object throws before RemoveShareDrive runs.
                    Zalsabex.Broker.Api.Drive a0 =
                      (Zalsabex.Broker.Api.Drive)
                          _cx.GetObject(r, ref pos);
                    // RemoveShareDrive is given only the decoded Drive and no callback.
                    v.RemoveShareDrive(a0);
                    break;
                }
            default:
                // Ids outside 1110 to 1112 throw here without reading r.
                throw new
                    Zalsabex.Broker.Remoting.MissingMethodException(
                    "unknown method id: " +
                    methodid.ToString());
            }
    }
}

/// <summary>
/// Adapts OauthTransactionFinisher. It is the only type here that pushes an event to remote
/// listeners.
/// </summary>
public class
    Eldelin_Broker_Api_OauthTransactionFinisher_Adapter
    : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Context used for proxies, and used by ev_Done to send the Done event to clients.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext
        _cx;
    /// <summary>
    /// The constructor stores the context. Because ev_Done is an instance method, the handler that
    /// Bind attaches carries this adapter and its context with it.
    /// </summary>
    public Eldelin_Broker_Api_OauthTransactionFinisher_Adapter(
        Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }
    /// <summary>
    /// Creates the client-side proxy for this oid. The proxy's fields are filled later by Populate.
    /// </summary>
    public object Create(long oid)
    {
        return new
            Eldelin_Broker_Api_OauthTransactionFinisher_Proxy(
            _cx, oid);
    }
    public void Populate(
        Zalsabex.Broker.Remoting.PropertyMapping[] props,
        object obj, bool initial, byte[] r, ref int pos)
    {
        // Populate expects the proxy type that Create returns.
        Eldelin_Broker_Api_OauthTransactionFinisher_Proxy v =
          (Eldelin_Broker_Api_OauthTransactionFinisher_Proxy)obj;
        v.Populate(props, initial, r, ref pos);
    }
    public void Serialize(object obj,
                          System.IO.Stream stream)
    {
        // Worked example: with LoginUrl "u" and a null CreateUrl, this writes tag 1, "u", then 0.
        Zalsabex.Broker.Api.OauthTransactionFinisher v =
          (Zalsabex.Broker.Api.OauthTransactionFinisher)obj;
        // LoginUrl and CreateUrl use tags 1 and 2. A null URL is left out.
        if (v.LoginUrl != null)
            {
                // Tag 1 always comes before the LoginUrl string, so a reader that finds no tag 1
                // must treat LoginUrl as absent.
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteString(
                        v.LoginUrl, stream);
            }
        // An empty CreateUrl is still written under tag 2, because only null is left out.
        if (v.CreateUrl != null)
            {
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteFlexInt(
                        2, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.
                    WriteString(
                        v.CreateUrl, stream);
            }
        // The closing 0 is written whether or not either URL was sent.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }
    /// <summary>
    /// Attaches the adapter's handler so that Done is forwarded to clients. Each Bind needs a
    /// matching Unbind, or the object keeps a reference to this adapter and keeps sending events.
    /// </summary>
    public void Bind(object obj)
    {
        // Bind works on the real server object, whose Done event this adapter subscribes to.
        Zalsabex.Broker.Api.OauthTransactionFinisher v =
          (Zalsabex.Broker.Api.OauthTransactionFinisher)obj;
        // Calling Bind twice on the same object adds the handler twice, and each Done would then
        // be forwarded twice.
        v.Done +=
          this.ev_Done;
    }
    /// <summary>
    /// Detaches the same handler that Bind attached. Because the delegate is a method group on this
    /// instance, removing it matches the one that was added.
    /// </summary>
    public void Unbind(object obj)
    {
        Zalsabex.Broker.Api.OauthTransactionFinisher v =
          (Zalsabex.Broker.Api.OauthTransactionFinisher)obj;
        // Removing the handler once cancels one earlier Bind. If Bind ran twice, one handler is
        // still attached after this.
        v.Done -=
          this.ev_Done;
    }
    /// <summary>
    /// Sends Done to clients as event 193, with the string argument as its only payload. The sender
    /// object identifies which remote instance gets the notification.
    /// </summary>
    public void ev_Done(Zalsabex.Broker.Api.OauthTransactionFinisher
                            arg1, string arg2)
    {
        // Each event gets its own stream, so payloads from separate Done raises never share a
        // buffer.
        using (System.IO.MemoryStream rstream =
                   new
                       System.IO.MemoryStream())
            {
                // The payload holds only arg2, written with the same string encoding Serialize
                // uses for fields.
                Zalsabex.Broker.Remoting.RemotingUtils
                    .WriteString(arg2, rstream);
                // arg1 is the object that raised Done. It is passed to NotifyEvent along with
                // event id 193 and the copied payload bytes.
                _cx.NotifyEvent(
                    arg1, 193, rstream.ToArray());
            }
    }
    /// <summary>
    /// This type has no methods that can be called remotely. Its only remote surface is its fields
    /// and the Done event.
    /// </summary>
    public void Call(
        object obj, int methodid, byte[] r, ref int pos,
        Base.ResultCallback<byte[]> cb_result)
    {
        // The cast runs before the switch, so a wrong obj type throws InvalidCastException before
        // MissingMethodException.
        Zalsabex.Broker.Api.OauthTransactionFinisher v =
          (Zalsabex.Broker.Api.OauthTransactionFinisher)obj;
        int temp = methodid;
        switch (temp)
            {
            default:
                // Every methodid ends here, because the switch has no case labels.
                throw new
                    Zalsabex.Broker.Remoting.MissingMethodException(
                    "unknown method id: " +
                    methodid.ToString());
            }
    }
}
