using System;
using System.Linq;
using Eldelin.Concurrency;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_FolderBrowserToplevel_Proxy : SharedObject<Eldelin_Broker_Api_FolderBrowserToplevel_Proxy, Zalsabex.Broker.RemotingThread>,
    Zalsabex.Broker.Remoting.IReferenceTypeProxy, FolderBrowserToplevel
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;

    internal Eldelin_Broker_Api_FolderBrowserToplevel_Proxy(
        Zalsabex.Broker.Remoting.IRemotingContext cx,
        long oid)
    {
        _cx = cx;
        _oid = oid;
    }
    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the clone shares the context, the object id and the
    /// same list references.
    /// </summary>
    protected override Eldelin_Broker_Api_FolderBrowserToplevel_Proxy Copy()
    {
        var r = (Eldelin_Broker_Api_FolderBrowserToplevel_Proxy)MemberwiseClone();
        return r;
    }
    Zalsabex.Broker.Remoting.IRemotingContext
        Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
    {
        get { return _cx; }
    }
    long
        Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
    {
        get { return _oid; }
    }

    DataList<Folder> _backing__Eldelin_Broker_Api_FolderBrowserToplevel_rootfolders;
    DataList<Folder> _backing__Eldelin_Broker_Api_FolderBrowserToplevel_favoritefolders;

    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_FolderBrowserToplevel_rootfolders = null;
        _backing__Eldelin_Broker_Api_FolderBrowserToplevel_favoritefolders = null;
    }
    internal void Populate(
        Zalsabex.Broker.Remoting.PropertyMapping[] props,
        bool initial,
        byte[] r, ref int pos)
    {
        // On a later update both caches are cleared after WriteBarrier, so a property left out of
        // this update reads as null rather than keeping its old list.
        if ( ! initial)
        {
            WriteBarrier(false);
            Reset();
        }

        int pid;
        // Property ids arrive as flex-encoded ints ending with 0, each one indexing props, and its
        // LocalId picks the field; e.g. ids [rootfolders' id, 0] on a non-initial update set
        // RootFolders and leave FavoriteFolders null.
        while ((pid = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var p = props[pid];

            switch (p.LocalId)
            {
                case 1: // Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.Folder>
                    _backing__Eldelin_Broker_Api_FolderBrowserToplevel_rootfolders = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Folder>)_cx.GetObject(r, ref pos);
                    break;
                case 2: // Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.Folder>
                    _backing__Eldelin_Broker_Api_FolderBrowserToplevel_favoritefolders = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Folder>)_cx.GetObject(r, ref pos);
                    break;
                // Unknown properties are skipped so pos stays aligned with the next id.
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }

        // Changed fires only for updates, never for the initial fill.
        if ( ! initial)
            FireEvent(Eldelin_Broker_Api_FolderBrowserToplevel_ChangedEvent, h => h(this));
    }
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // No events are declared, so any id throws.
        switch (eid)
        {
            default: throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
        }
    }

    /// <summary>
    /// One static key for all instances, passed to AddHandler, RemoveHandler and FireEvent.
    /// </summary>
    static readonly Event<Action<FolderBrowserToplevel>> Eldelin_Broker_Api_FolderBrowserToplevel_ChangedEvent = new Event<Action<FolderBrowserToplevel>>();

    event Action<FolderBrowserToplevel> FolderBrowserToplevel.Changed
    {
        add { AddHandler(Eldelin_Broker_Api_FolderBrowserToplevel_ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_FolderBrowserToplevel_ChangedEvent, value); }
    }

    void FolderBrowserToplevel.Discard()
    {
        Post(clientcx =>
        {
            // Nothing is written to the stream, so ToArray sends an empty argument array.
            using (var m = new System.IO.MemoryStream())
            {
                _cx.CallMethod(_oid, 771, m.ToArray());
            }
        });
    }

    DataList<Folder> FolderBrowserToplevel.RootFolders
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_FolderBrowserToplevel_rootfolders); }
    }

    DataList<Folder> FolderBrowserToplevel.FavoriteFolders
    {
        get { return Read(self => self._backing__Eldelin_Broker_Api_FolderBrowserToplevel_favoritefolders); }
    }
}
