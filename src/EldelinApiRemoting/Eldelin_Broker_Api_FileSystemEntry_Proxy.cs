/*
 * Represents a remote file system entry, identified by an object id within a remoting context, and
 * keeps a local cache of its property values. Populate decodes a byte buffer of property-id/value
 * pairs into the backing fields. On a later update it first calls WriteBarrier, then clears every
 * field, refills them and raises the Changed event. Property getters return the cached values
 * through Read. GetParent sends remote method 1119 and hands the result back on the caller's
 * context.
 */
using Base;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_FileSystemEntry_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_FileSystemEntry_Proxy, RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, FileSystemEntry
{
    readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    readonly long _oid;
    /// <summary>
    /// These fields hold the values last decoded by Populate, or their defaults after Reset, until
    /// the next update.
    /// </summary>
    private Drive _backing__Eldelin_Broker_Api_FileSystemEntry_drive;
    private string _backing__Eldelin_Broker_Api_FileSystemEntry_displaypath;
    private string _backing__Eldelin_Broker_Api_FileSystemEntry_name;
    private long _backing__Eldelin_Broker_Api_FileSystemEntry_size;
    private bool _backing__Eldelin_Broker_Api_FileSystemEntry_isdirectory;
    private bool _backing__Eldelin_Broker_Api_FileSystemEntry_isroot;
    private bool _backing__Eldelin_Broker_Api_FileSystemEntry_ishidden;
    private bool _backing__Eldelin_Broker_Api_FileSystemEntry_isreadonly;
    private bool _backing__Eldelin_Broker_Api_FileSystemEntry_isrestrictedaccess;

    internal Eldelin_Broker_Api_FileSystemEntry_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }
    
    protected override Eldelin_Broker_Api_FileSystemEntry_Proxy Copy()
    {
        // MemberwiseClone is shallow, so the clone shares _cx, _oid and the same Drive and string
        // instances as the original.
        var h = (Eldelin_Broker_Api_FileSystemEntry_Proxy)MemberwiseClone();
        return h;
    }

    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }

    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }
    
    /// <summary>
    /// Clearing every field means a property missing from an update reads as null, 0 or false
    /// instead of keeping its previous value.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_FileSystemEntry_drive = null;
        _backing__Eldelin_Broker_Api_FileSystemEntry_displaypath = null;
        _backing__Eldelin_Broker_Api_FileSystemEntry_name = null;
        _backing__Eldelin_Broker_Api_FileSystemEntry_size = 0;
        _backing__Eldelin_Broker_Api_FileSystemEntry_isdirectory = false;
        _backing__Eldelin_Broker_Api_FileSystemEntry_isroot = false;
        _backing__Eldelin_Broker_Api_FileSystemEntry_ishidden = false;
        _backing__Eldelin_Broker_Api_FileSystemEntry_isreadonly = false;
        _backing__Eldelin_Broker_Api_FileSystemEntry_isrestrictedaccess = false;
    }
    
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // The first fill runs on fresh defaults, so only later updates need WriteBarrier(false)
        // and the Reset that follows it.
        if (!initial)
        {
            WriteBarrier(false);
            Reset();
        }
        int id;
        // The buffer is a sequence of ids, each read as a flex int and followed by its value, and
        // an id of 0 ends it. Each read advances pos past the bytes it used. For example, if the
        // id read is 5 and props[5].LocalId is 4, the next bytes are read as a long into the size
        // field.
        while ((id = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The wire id must be a valid index into props; the mapping's LocalId, not the wire
            // id, selects the field.
            var prop = props[id];
            switch (prop.LocalId)
            {
            // Eldelin.Broker.Api.FileSystemEntry.Drive
            case 1:
                // The drive arrives as an object reference that the remoting context resolves to a
                // proxy, and it is cast to Drive.
                _backing__Eldelin_Broker_Api_FileSystemEntry_drive = (Drive)_cx.GetObject(r, ref pos);
                break;
            // Eldelin.Broker.Api.FileSystemEntry.DisplayPath
            case 2:
                _backing__Eldelin_Broker_Api_FileSystemEntry_displaypath = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                break;
            // Eldelin.Broker.Api.FileSystemEntry.Name
            case 3:
                _backing__Eldelin_Broker_Api_FileSystemEntry_name = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                break;
            // Eldelin.Broker.Api.FileSystemEntry.Size
            case 4:
                _backing__Eldelin_Broker_Api_FileSystemEntry_size = (long)Zalsabex.Broker.Remoting.RemotingUtils.ReadLong(r, ref pos);
                break;
            // Eldelin.Broker.Api.FileSystemEntry.IsDirectory
            case 5:
                _backing__Eldelin_Broker_Api_FileSystemEntry_isdirectory = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            // Eldelin.Broker.Api.FileSystemEntry.IsRoot
            case 6:
                _backing__Eldelin_Broker_Api_FileSystemEntry_isroot = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            // Eldelin.Broker.Api.FileSystemEntry.IsHidden
            case 7:
                _backing__Eldelin_Broker_Api_FileSystemEntry_ishidden = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            // Eldelin.Broker.Api.FileSystemEntry.IsReadOnly
            case 8:
                _backing__Eldelin_Broker_Api_FileSystemEntry_isreadonly = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            // Eldelin.Broker.Api.FileSystemEntry.IsRestrictedAccess
            case 9:
                _backing__Eldelin_Broker_Api_FileSystemEntry_isrestrictedaccess = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                break;
            default:
                // A property with no local field is still consumed by Skip so that pos lands on
                // the next id and the rest of the buffer stays aligned.
                prop.Skip(r, ref pos);
                break;
            }
        }
        // Changed is raised only for updates, after all fields are refilled, so handlers see the
        // complete new state.
        if (!initial)
            FireEvent(Eldelin_Broker_Api_FileSystemEntry_ChangedEvent, h => h((FileSystemEntry)this));
    }
    
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // No event ids are handled here, so every notification reaches the default branch and
        // throws MissingEventException.
        switch (eid)
        {
        default:
            throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
        }
    }

    #region Implementation of FileSystemEntry

    event System.Action<FileSystemEntry> FileSystemEntry.Changed
    {
        add { AddHandler(Eldelin_Broker_Api_FileSystemEntry_ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_FileSystemEntry_ChangedEvent, value); }
    }
    
    /// <summary>
    /// The field is static, so all proxy instances register handlers under this one Event object.
    /// </summary>
    private static Eldelin.Concurrency.Event<System.Action<FileSystemEntry>> Eldelin_Broker_Api_FileSystemEntry_ChangedEvent = new Eldelin.Concurrency.Event<System.Action<FileSystemEntry>>();

    void FileSystemEntry.GetParent(ResultCallback<FileSystemEntry> cb_result)
    {
		// The lambda runs through Post with a client context that is used afterwards to deliver
		// the callback.
		Post(clientcx =>
		{
            using (var ms = new System.IO.MemoryStream())
            {
            // The method takes no arguments, so the empty stream produces a zero-length payload
            // for call 1119.
            _cx.CallMethod(_oid, 1119, ms.ToArray(), (result) => {
                if (result.IsSuccess)
                {
                    int pos = 0;
                    var r = result.Value;
                    // The reply is read from offset 0 as one object reference and resolved by the
                    // remoting context.
                    var ret = (FileSystemEntry)_cx.GetObject(r, ref pos);
                    // With a null callback the result is decoded but dropped. Otherwise the
                    // callback runs through clientcx.Post, not on the thread that received the
                    // reply.
                    if (cb_result != null)
                        clientcx.Post(() => cb_result(new Result<FileSystemEntry>(ret)));
                } else {
                    // On failure the original result is wrapped in a Result<FileSystemEntry>,
                    // which passes the failure on to the caller.
                    if (cb_result != null)
                        clientcx.Post(() => cb_result(new Result<FileSystemEntry>(result)));
                }
            });
            }
        });
    }
    
    
    Drive FileSystemEntry.Drive
	{
		get {
            // Every getter reads its field through Read, so it returns the value from the latest
            // Populate and never contacts the remote side.
            return Read(self => self._backing__Eldelin_Broker_Api_FileSystemEntry_drive);
        }
	}
    
    string FileSystemEntry.DisplayPath
	{
		get {
            return Read(self => self._backing__Eldelin_Broker_Api_FileSystemEntry_displaypath);
        }
	}
    
    string FileSystemEntry.Name
	{
		get {
            return Read(self => self._backing__Eldelin_Broker_Api_FileSystemEntry_name);
        }
	}
    
    long FileSystemEntry.Size
	{
		get {
            return Read(self => self._backing__Eldelin_Broker_Api_FileSystemEntry_size);
        }
	}
    
    bool FileSystemEntry.IsDirectory
	{
		get {
            return Read(self => self._backing__Eldelin_Broker_Api_FileSystemEntry_isdirectory);
        }
	}
    
    bool FileSystemEntry.IsRoot
	{
		get {
            return Read(self => self._backing__Eldelin_Broker_Api_FileSystemEntry_isroot);
        }
	}
    
    bool FileSystemEntry.IsHidden
	{
		get {
            return Read(self => self._backing__Eldelin_Broker_Api_FileSystemEntry_ishidden);
        }
	}
    
    bool FileSystemEntry.IsReadOnly
	{
		get {
            return Read(self => self._backing__Eldelin_Broker_Api_FileSystemEntry_isreadonly);
        }
	}
    
    bool FileSystemEntry.IsRestrictedAccess
	{
		get {
            return Read(self => self._backing__Eldelin_Broker_Api_FileSystemEntry_isrestrictedaccess);
        }
	}

    #endregion
}
