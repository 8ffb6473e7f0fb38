/// <summary>
/// Converts a set of broker API message types to and from a tagged binary stream, with one adapter
/// class per type: Nag, LicenseExpiringSoon, BumpMachine, StorageCreate, StorageEdit,
/// ITunesStorageConfig and Rule. A caller first gets an empty instance from Create, then fills it
/// with Populate. Populate reads tag/value pairs until it reaches a zero tag. Each tag indexes the
/// caller's PropertyMapping array, and the mapping's LocalId selects the property to set. Serialize
/// writes the reverse sequence: each non-default property is preceded by its local id, collections
/// are wrapped in a length-prefixed block, and a zero closes the list. Nested objects (storage
/// locations and child rules) go through the shared remoting context, Bind and Unbind do nothing,
/// and Call rejects every method.
/// </summary>
public class Eldelin_Broker_Api_Nag_Adapter : global::Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly global::Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_Nag_Adapter(global::Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }
    /// <summary>
    /// Returns a Nag with every property at its default. The object id is not consulted; Populate
    /// fills the instance afterwards.
    /// </summary>
    public object Create(long oid) {
        return new global::Zalsabex.Broker.Api.Nag();
    }
    /// <summary>
    /// Walks the stream one property at a time and sets only the properties whose tags appear. Any
    /// property that is absent keeps its current value, so calling this on an existing object
    /// updates it rather than resetting it. On return, pos points just past the zero terminator.
    /// </summary>
    public void Populate(global::Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        global::Zalsabex.Broker.Api.Nag c = (global::Zalsabex.Broker.Api.Nag)obj;
        int k;
        // The loop stops on a zero tag, which matches the WriteFlexInt(0) at the end of Serialize.
        // If the terminator is missing, reading runs on into whatever bytes follow.
        while ((k = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // The wire tag is used directly as an array index, so props must hold an entry for
            // every tag the sender can emit. A tag past the end of the array throws
            // IndexOutOfRangeException.
            global::Zalsabex.Broker.Remoting.PropertyMapping p = props[k];
            switch (p.LocalId) {
            case 1:
                c.Severity = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                break;
            case 2:
                // Reads and drops the integer that opens the block, in the slot where Serialize
                // calls BeginLengthPrefix. The entry count comes after it. Leaving out this read
                // would take the prefix as the count and misalign every later value.
                global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                int alertCount = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                // Each occurrence of this tag replaces the dictionary instead of merging into it.
                // Dictionary.Add throws on a repeated key, so entries ("en","A") then ("en","B")
                // raise ArgumentException partway through, with earlier properties already
                // assigned.
                c.AlertText = new global::System.Collections.Generic.Dictionary<string, string>();
                // A count of zero or below skips the loop and leaves an empty dictionary, which is
                // not the same as null.
                for (int i = 0; i < alertCount; i++) {
                    string key = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    string value = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    c.AlertText.Add(key, value);
                }
                break;
            case 3:
                global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                int titleCount = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                // Same block layout as tag 2 (dropped prefix, count, key/value string pairs),
                // decoded into a fresh PopupTitle dictionary.
                c.PopupTitle = new global::System.Collections.Generic.Dictionary<string, string>();
                for (int i = 0; i < titleCount; i++) {
                    string key = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    string value = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    c.PopupTitle.Add(key, value);
                }
                break;
            case 4:
                global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                int bodyCount = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                // PopupBody follows the same layout. A repeated key in the stream throws here,
                // just as it does for AlertText.
                c.PopupBody = new global::System.Collections.Generic.Dictionary<string, string>();
                for (int i = 0; i < bodyCount; i++) {
                    string key = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    string value = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    c.PopupBody.Add(key, value);
                }
                break;
            case 5:
                global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                int buttonCount = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                // ButtonText is rebuilt from scratch, so any entries from an earlier Populate on
                // this object are discarded.
                c.ButtonText = new global::System.Collections.Generic.Dictionary<string, string>();
                for (int i = 0; i < buttonCount; i++) {
                    string key = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    string value = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    c.ButtonText.Add(key, value);
                }
                break;
            case 6:
                c.Url = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                break;
            default:
                // For a mapping this switch does not handle, Skip moves pos past that property's
                // value so the next tag is read from the right offset.
                p.Skip(r, ref pos);
                break;
            }
        }
    }
    /// <summary>
    /// Writes each property under its local id, 1 through 6, in a fixed order. Null properties are
    /// left out entirely, so a reader keeps its own value for them and never sees an explicit null.
    /// </summary>
    public void Serialize(object obj, global::System.IO.Stream stream) {
        global::Zalsabex.Broker.Api.Nag c = (global::Zalsabex.Broker.Api.Nag)obj;
        if (c.Severity != null) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(c.Severity, stream);
        }
        if (c.AlertText != null) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            // The position returned here is passed back to EndLengthPrefix once every entry is
            // written, so the prefix for this block can be completed then.
            int lengthPos = global::Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            // The count is written before the pairs because the reader loops exactly this many
            // times reading key/value strings.
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(c.AlertText.Count, stream);
            // Enumeration order follows the dictionary. The reader builds a new dictionary, so
            // order does not affect the decoded result.
            foreach (global::System.Collections.Generic.KeyValuePair<string, string> e in c.AlertText) {
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(e.Key, stream);
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(e.Value, stream);
            }
            global::Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, lengthPos);
        }
        if (c.PopupTitle != null) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            // Same length-prefixed block as AlertText, under tag 3.
            int lengthPos = global::Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(c.PopupTitle.Count, stream);
            foreach (global::System.Collections.Generic.KeyValuePair<string, string> e in c.PopupTitle) {
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(e.Key, stream);
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(e.Value, stream);
            }
            global::Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, lengthPos);
        }
        if (c.PopupBody != null) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            // Tag 4 block. The begin and end calls must pair up within this if-block.
            int lengthPos = global::Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(c.PopupBody.Count, stream);
            foreach (global::System.Collections.Generic.KeyValuePair<string, string> e in c.PopupBody) {
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(e.Key, stream);
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(e.Value, stream);
            }
            global::Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, lengthPos);
        }
        if (c.ButtonText != null) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            // Tag 5 block, closed by the EndLengthPrefix call after its loop.
            int lengthPos = global::Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(c.ButtonText.Count, stream);
            foreach (global::System.Collections.Generic.KeyValuePair<string, string> e in c.ButtonText) {
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(e.Key, stream);
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(e.Value, stream);
            }
            global::Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, lengthPos);
        }
        if (c.Url != null) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(c.Url, stream);
        }
        // The zero terminator ends this object's property list. Without it, Populate would keep
        // consuming the bytes that follow.
        global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }
    /// <summary>
    /// Nag needs no setup when bound to a remote object, so this body is empty.
    /// </summary>
    public void Bind(object obj) {
    }
    public void Unbind(object obj) {
    }
    /// <summary>
    /// Every method id gets a NotSupported result. args is never read, so pos is not advanced.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, global::Base.ResultCallback<byte[]> cb_result) {
        cb_result.Invoke(global::Base.Status.NotSupported);
    }
}
/// <summary>
/// Adapter for LicenseExpiringSoon, which has two string properties and one DateTime. It uses the
/// same tag loop and zero terminator as the Nag adapter.
/// </summary>
public class Eldelin_Broker_Api_LicenseExpiringSoon_Adapter : global::Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly global::Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_LicenseExpiringSoon_Adapter(global::Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }
    public object Create(long oid) {
        return new global::Zalsabex.Broker.Api.LicenseExpiringSoon();
    }
    public void Populate(global::Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        global::Zalsabex.Broker.Api.LicenseExpiringSoon c = (global::Zalsabex.Broker.Api.LicenseExpiringSoon)obj;
        int k;
        while ((k = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            global::Zalsabex.Broker.Remoting.PropertyMapping p = props[k];
            switch (p.LocalId) {
            case 1:
                c.LicenseId = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                break;
            case 2:
                c.Type = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                break;
            case 3:
                // The expiration is decoded by ReadDateTime, which pairs with WriteDateTime in
                // Serialize.
                c.Expiration = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadDateTime(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }
    public void Serialize(object obj, global::System.IO.Stream stream) {
        global::Zalsabex.Broker.Api.LicenseExpiringSoon c = (global::Zalsabex.Broker.Api.LicenseExpiringSoon)obj;
        if (c.LicenseId != null) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(c.LicenseId, stream);
        }
        if (c.Type != null) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(c.Type, stream);
        }
        // An Expiration equal to default(DateTime), which is DateTime.MinValue, is not written. A
        // reader therefore cannot tell an unset expiration from one at MinValue, and keeps
        // whatever value it already had.
        if (c.Expiration != default(global::System.DateTime)) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteDateTime(c.Expiration, stream);
        }
        // Closes the property list, so a receiving Populate stops after at most three properties.
        global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {
    }
    public void Unbind(object obj) {
    }
    /// <summary>
    /// There are no callable methods, so every request is answered with NotSupported.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, global::Base.ResultCallback<byte[]> cb_result) {
        cb_result.Invoke(global::Base.Status.NotSupported);
    }
}
/// <summary>
/// Adapter for BumpMachine, which has two string properties, MachineName (tag 1) and MachineId (tag
/// 2). Either is omitted when null.
/// </summary>
public class Eldelin_Broker_Api_BumpMachine_Adapter : global::Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly global::Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_BumpMachine_Adapter(global::Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }
    public object Create(long oid) {
        return new global::Zalsabex.Broker.Api.BumpMachine();
    }
    public void Populate(global::Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        global::Zalsabex.Broker.Api.BumpMachine c = (global::Zalsabex.Broker.Api.BumpMachine)obj;
        int k;
        while ((k = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            global::Zalsabex.Broker.Remoting.PropertyMapping p = props[k];
            switch (p.LocalId) {
            case 1:
                // The strings are assigned as decoded, with no further checks.
                c.MachineName = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                break;
            case 2:
                c.MachineId = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }
    public void Serialize(object obj, global::System.IO.Stream stream) {
        global::Zalsabex.Broker.Api.BumpMachine c = (global::Zalsabex.Broker.Api.BumpMachine)obj;
        if (c.MachineName != null) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(c.MachineName, stream);
        }
        if (c.MachineId != null) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(c.MachineId, stream);
        }
        // An object with both properties null is sent as the zero terminator alone.
        global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {
    }
    public void Unbind(object obj) {
    }
    public void Call(object obj, int methodid, byte[] args, ref int pos, global::Base.ResultCallback<byte[]> cb_result) {
        // Same NotSupported reply as the other adapters. Nothing is read from args.
        cb_result.Invoke(global::Base.Status.NotSupported);
    }
}
/// <summary>
/// Adapter for StorageCreate. Its Location is a nested FileSystemEntry that is encoded through the
/// remoting context, not inline.
/// </summary>
public class Eldelin_Broker_Api_StorageCreate_Adapter : global::Zalsabex.Broker.Remoting.ITypeAdapter {
    /// <summary>
    /// The context is used here to read and write the nested Location object.
    /// </summary>
    private readonly global::Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_StorageCreate_Adapter(global::Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }
    public object Create(long oid) {
        return new global::Zalsabex.Broker.Api.StorageCreate();
    }
    public void Populate(global::Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        global::Zalsabex.Broker.Api.StorageCreate c = (global::Zalsabex.Broker.Api.StorageCreate)obj;
        int k;
        while ((k = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            global::Zalsabex.Broker.Remoting.PropertyMapping p = props[k];
            switch (p.LocalId) {
            case 1:
                // The object read from the context is cast to FileSystemEntry. A null result stays
                // null, and an object of any other type throws InvalidCastException.
                c.Location = (global::Zalsabex.Broker.Api.FileSystemEntry)_cx.GetObject(r, ref pos);
                break;
            case 2:
                // Drops the block's leading integer, which sits in the length-prefix slot. The
                // pattern count follows it.
                global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                int count = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                // Initial capacity is the count clamped to the bytes left in the buffer, and never
                // below zero. For example, a count of 1000 with 40 bytes left gives capacity 40,
                // and a count of -3 gives 0 and skips the loop.
                c.IgnorePatterns = new global::System.Collections.Generic.List<string>(global::System.Math.Max(0, global::System.Math.Min(count, r.Length - pos)));
                // The loop still runs count times, so the list may grow past its initial capacity
                // as patterns are added.
                for (int i = 0; i < count; i++) {
                    string pattern = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    c.IgnorePatterns.Add(pattern);
                }
                break;
            case 3:
                // Plain booleans are read directly. Tags 3, 4 and 6 only appear on the wire when
                // the value is true.
                c.IgnoreItunes = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 4:
                c.IgnorePlaylists = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 5:
                // RescanDelay arrives only when it is non-zero. Otherwise the value set by Create,
                // or by an earlier Populate, is kept.
                c.RescanDelay = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 6:
                c.RespectBgWorkSchedule = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }
    public void Serialize(object obj, global::System.IO.Stream stream) {
        global::Zalsabex.Broker.Api.StorageCreate c = (global::Zalsabex.Broker.Api.StorageCreate)obj;
        if (c.Location != null) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            // The Location is handed to the context with false as the third argument, and the
            // context writes it into the stream.
            _cx.PutObject(c.Location, stream, false);
        }
        if (c.IgnorePatterns != null) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            // The patterns are written as a length-prefixed block containing the count and then
            // each string, which is the layout Populate expects for tag 2.
            int lengthPos = global::Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(c.IgnorePatterns.Count, stream);
            foreach (string pattern in c.IgnorePatterns) {
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(pattern, stream);
            }
            global::Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, lengthPos);
        }
        // False booleans and a zero RescanDelay are never written, so StorageCreate has no way to
        // send an explicit false or zero. The reader keeps its own value for them.
        if (c.IgnoreItunes) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(c.IgnoreItunes, stream);
        }
        if (c.IgnorePlaylists) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(c.IgnorePlaylists, stream);
        }
        if (c.RescanDelay != 0) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(c.RescanDelay, stream);
        }
        if (c.RespectBgWorkSchedule) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(c.RespectBgWorkSchedule, stream);
        }
        // The zero terminator follows the last property written.
        global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {
    }
    public void Unbind(object obj) {
    }
    public void Call(object obj, int methodid, byte[] args, ref int pos, global::Base.ResultCallback<byte[]> cb_result) {
        cb_result.Invoke(global::Base.Status.NotSupported);
    }
}
/// <summary>
/// Adapter for StorageEdit. Its option fields are nullable, so an edit can leave a setting
/// unchanged (null, not written) or set it explicitly, including to false or zero.
/// </summary>
public class Eldelin_Broker_Api_StorageEdit_Adapter : global::Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly global::Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_StorageEdit_Adapter(global::Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }
    public object Create(long oid) {
        return new global::Zalsabex.Broker.Api.StorageEdit();
    }
    public void Populate(global::Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        global::Zalsabex.Broker.Api.StorageEdit c = (global::Zalsabex.Broker.Api.StorageEdit)obj;
        int k;
        while ((k = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            global::Zalsabex.Broker.Remoting.PropertyMapping p = props[k];
            switch (p.LocalId) {
            case 1:
                // LocationId is decoded as a Guid under tag 1. It is written only when it differs
                // from the default Guid.
                c.LocationId = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadGuid(r, ref pos);
                break;
            case 2:
                c.Location = (global::Zalsabex.Broker.Api.FileSystemEntry)_cx.GetObject(r, ref pos);
                break;
            case 3:
                // Reads and drops the leading integer of the block. The pattern count comes next.
                global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                int count = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                // Capacity is clamped to the bytes remaining, as in StorageCreate. Reading still
                // runs for the full count.
                c.IgnorePatterns = new global::System.Collections.Generic.List<string>(global::System.Math.Max(0, global::System.Math.Min(count, r.Length - pos)));
                for (int i = 0; i < count; i++) {
                    string pattern = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    c.IgnorePatterns.Add(pattern);
                }
                break;
            case 4:
                // ReadOptionalBoolean pairs with WriteOptionalBoolean and assigns a nullable
                // value.
                c.IgnoreItunes = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 5:
                c.IgnorePlaylists = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 6:
                // RescanDelay is a nullable integer here, so a sent value of 0 is kept as 0 and
                // does not mean "unset".
                c.RescanDelay = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalInteger(r, ref pos);
                break;
            case 7:
                c.RespectBgWorkSchedule = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }
    public void Serialize(object obj, global::System.IO.Stream stream) {
        global::Zalsabex.Broker.Api.StorageEdit c = (global::Zalsabex.Broker.Api.StorageEdit)obj;
        // A default Guid is treated as "no id" and is not sent.
        if (c.LocationId != default(global::System.Guid)) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteGuid(c.LocationId, stream);
        }
        if (c.Location != null) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            // The Location object is written through the context, as in StorageCreate, but under
            // tag 2 here.
            _cx.PutObject(c.Location, stream, false);
        }
        if (c.IgnorePatterns != null) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            int lengthPos = global::Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(c.IgnorePatterns.Count, stream);
            foreach (string pattern in c.IgnorePatterns) {
                global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(pattern, stream);
            }
            global::Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, lengthPos);
        }
        // The check is HasValue, not the boolean itself, so an explicit false is still sent. For
        // example, IgnoreItunes=false writes tag 4, while IgnoreItunes=null writes nothing.
        if (c.IgnoreItunes.HasValue) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(c.IgnoreItunes, stream);
        }
        if (c.IgnorePlaylists.HasValue) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(c.IgnorePlaylists, stream);
        }
        // A RescanDelay of 0 is written when it has a value, unlike the non-nullable field in
        // StorageCreate.
        if (c.RescanDelay.HasValue) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(c.RescanDelay, stream);
        }
        if (c.RespectBgWorkSchedule.HasValue) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(c.RespectBgWorkSchedule, stream);
        }
        // Zero terminator for the up to seven properties written above.
        global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {
    }
    public void Unbind(object obj) {
    }
    public void Call(object obj, int methodid, byte[] args, ref int pos, global::Base.ResultCallback<byte[]> cb_result) {
        cb_result.Invoke(global::Base.Status.NotSupported);
    }
}
/// <summary>
/// Adapter for ITunesStorageConfig, which has a single string property, Path, under tag 1.
/// </summary>
public class Eldelin_Broker_Api_ITunesStorageConfig_Adapter : global::Zalsabex.Broker.Remoting.ITypeAdapter {
    private readonly global::Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_ITunesStorageConfig_Adapter(global::Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }
    public object Create(long oid) {
        return new global::Zalsabex.Broker.Api.ITunesStorageConfig();
    }
    public void Populate(global::Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        global::Zalsabex.Broker.Api.ITunesStorageConfig c = (global::Zalsabex.Broker.Api.ITunesStorageConfig)obj;
        int k;
        while ((k = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            global::Zalsabex.Broker.Remoting.PropertyMapping p = props[k];
            switch (p.LocalId) {
            case 1:
                // Path is replaced each time tag 1 appears in the stream.
                c.Path = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }
    public void Serialize(object obj, global::System.IO.Stream stream) {
        global::Zalsabex.Broker.Api.ITunesStorageConfig c = (global::Zalsabex.Broker.Api.ITunesStorageConfig)obj;
        if (c.Path != null) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(c.Path, stream);
        }
        // A null Path produces just the zero terminator.
        global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {
    }
    public void Unbind(object obj) {
    }
    public void Call(object obj, int methodid, byte[] args, ref int pos, global::Base.ResultCallback<byte[]> cb_result) {
        cb_result.Invoke(global::Base.Status.NotSupported);
    }
}
/// <summary>
/// Adapter for Rule. Besides Op, Field and Value strings, a rule can hold a list of child Rules, so
/// the encoded form is a tree.
/// </summary>
public class Eldelin_Broker_Api_Rule_Adapter : global::Zalsabex.Broker.Remoting.ITypeAdapter {
    /// <summary>
    /// The context supplies and writes each child Rule in the Rules list.
    /// </summary>
    private readonly global::Zalsabex.Broker.Remoting.IRemotingContext _cx;
    public Eldelin_Broker_Api_Rule_Adapter(global::Zalsabex.Broker.Remoting.IRemotingContext cx) {
        _cx = cx;
    }
    public object Create(long oid) {
        return new global::Zalsabex.Broker.Api.Rule();
    }
    public void Populate(global::Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        global::Zalsabex.Broker.Api.Rule c = (global::Zalsabex.Broker.Api.Rule)obj;
        int k;
        while ((k = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            global::Zalsabex.Broker.Remoting.PropertyMapping p = props[k];
            switch (p.LocalId) {
            case 1:
                c.Op = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                break;
            case 2:
                c.Field = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                break;
            case 3:
                c.Value = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                break;
            case 4:
                global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                int count = global::Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                // The child list's initial capacity is clamped to the remaining bytes. Each child
                // is then read in turn for the full count.
                c.Rules = new global::System.Collections.Generic.List<global::Zalsabex.Broker.Api.Rule>(global::System.Math.Max(0, global::System.Math.Min(count, r.Length - pos)));
                for (int i = 0; i < count; i++) {
                    // Each child comes back from the context and is cast to Rule. A null result is
                    // added as null, and any other type throws InvalidCastException.
                    global::Zalsabex.Broker.Api.Rule rule = (global::Zalsabex.Broker.Api.Rule)_cx.GetObject(r, ref pos);
                    c.Rules.Add(rule);
                }
                break;
            default:
                p.Skip(r, ref pos);
                break;
            }
        }
    }
    public void Serialize(object obj, global::System.IO.Stream stream) {
        global::Zalsabex.Broker.Api.Rule c = (global::Zalsabex.Broker.Api.Rule)obj;
        if (c.Op != null) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(c.Op, stream);
        }
        if (c.Field != null) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(c.Field, stream);
        }
        if (c.Value != null) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteString(c.Value, stream);
        }
        if (c.Rules != null) {
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            // The children go in a length-prefixed block with their count first, matching the
            // order Populate reads for tag 4.
            int lengthPos = global::Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            global::Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(c.Rules.Count, stream);
            foreach (global::Zalsabex.Broker.Api.Rule rule in c.Rules) {
                // Each child is written through the context with false, the same way it is later
                // read back with GetObject.
                _cx.PutObject(rule, stream, false);
            }
            global::Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, lengthPos);
        }
        // Zero terminator for this rule. Each child's own property list was written by the context
        // inside the block above.
        global::Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj) {
    }
    public void Unbind(object obj) {
    }
    public void Call(object obj, int methodid, byte[] args, ref int pos, global::Base.ResultCallback<byte[]> cb_result) {
        cb_result.Invoke(global::Base.Status.NotSupported);
    }
}
