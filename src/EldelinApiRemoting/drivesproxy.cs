// auto-generated: do not edit

using System;
using System.Collections.Generic;
using System.IO;

using Base;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_Drive_Proxy : SharedObject<Eldelin_Broker_Api_Drive_Proxy, RemotingThread>, IReferenceTypeProxy, Drive
{
    private static Event<Action<Drive>> Eldelin_Broker_Api_Drive_ChangedEvent = new Event<Action<Drive>>();
    private readonly IRemotingContext _cx;
    private readonly long _oid;

    private String _backing__Eldelin_Broker_Api_Drive_volumeid = null;
    private Guid _backing__Eldelin_Broker_Api_Drive_brokerid = default(System.Guid);
    private Zalsabex.Broker.Api.DriveType _backing__Eldelin_Broker_Api_Drive_type = default(Zalsabex.Broker.Api.DriveType);
    private String _backing__Eldelin_Broker_Api_Drive_title = null;
    private String _backing__Eldelin_Broker_Api_Drive_subtitle = null;
    private Boolean _backing__Eldelin_Broker_Api_Drive_isremovable = default(System.Boolean);
    private String _backing__Eldelin_Broker_Api_Drive_error = null;
    private FileSystemEntry _backing__Eldelin_Broker_Api_Drive_default = null;
    private FileSystemEntry _backing__Eldelin_Broker_Api_Drive_root = null;

    internal Eldelin_Broker_Api_Drive_Proxy(IRemotingContext cx, long oid)
    {
      _cx = cx;
      _oid = oid;
    }

    protected override Eldelin_Broker_Api_Drive_Proxy Copy()
    {
        var copy = (Eldelin_Broker_Api_Drive_Proxy)MemberwiseClone();
        return copy;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_Drive_volumeid = null;
        _backing__Eldelin_Broker_Api_Drive_brokerid = default(System.Guid);
        _backing__Eldelin_Broker_Api_Drive_type = default(Zalsabex.Broker.Api.DriveType);
        _backing__Eldelin_Broker_Api_Drive_title = null;
        _backing__Eldelin_Broker_Api_Drive_subtitle = null;
        _backing__Eldelin_Broker_Api_Drive_isremovable = default(System.Boolean);
        _backing__Eldelin_Broker_Api_Drive_error = null;
        _backing__Eldelin_Broker_Api_Drive_default = null;
        _backing__Eldelin_Broker_Api_Drive_root = null;
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!initial)
        {
            WriteBarrier(false);
            Reset();
        }

        for (int propid; (propid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0; )
        {
            var prop = props[propid];

            switch (prop.LocalId)
            {

            case 1: // Zalsabex.Broker.Api.Drive.VolumeId
              _backing__Eldelin_Broker_Api_Drive_volumeid = RemotingUtils.ReadString(r, ref pos);
              break;

            case 2: // Zalsabex.Broker.Api.Drive.BrokerId
              _backing__Eldelin_Broker_Api_Drive_brokerid = RemotingUtils.ReadGuid(r, ref pos);
              break;

            case 3: // Zalsabex.Broker.Api.Drive.Type
              _backing__Eldelin_Broker_Api_Drive_type = (Zalsabex.Broker.Api.DriveType)RemotingUtils.ReadInteger(r, ref pos);
              break;

            case 4: // Zalsabex.Broker.Api.Drive.Title
              _backing__Eldelin_Broker_Api_Drive_title = RemotingUtils.ReadString(r, ref pos);
              break;

            case 5: // Zalsabex.Broker.Api.Drive.Subtitle
              _backing__Eldelin_Broker_Api_Drive_subtitle = RemotingUtils.ReadString(r, ref pos);
              break;

            case 6: // Zalsabex.Broker.Api.Drive.IsRemovable
              _backing__Eldelin_Broker_Api_Drive_isremovable = RemotingUtils.ReadBoolean(r, ref pos);
              break;

            case 7: // Zalsabex.Broker.Api.Drive.Error
              _backing__Eldelin_Broker_Api_Drive_error = RemotingUtils.ReadString(r, ref pos);
              break;

            case 8: // Zalsabex.Broker.Api.Drive.Default
              _backing__Eldelin_Broker_Api_Drive_default = (FileSystemEntry)_cx.GetObject(r, ref pos);
              break;

            case 9: // Zalsabex.Broker.Api.Drive.Root
              _backing__Eldelin_Broker_Api_Drive_root = (FileSystemEntry)_cx.GetObject(r, ref pos);
              break;

            default:
                prop.Skip(r, ref pos);
                break;

            }
        }

        // Send the notifications

        if (!initial)
        {
            FireEvent(Eldelin_Broker_Api_Drive_ChangedEvent, this.InvokeChanged);
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {

        default:
            throw new MissingEventException("unknown event id: " + eid);

        }
    }

    private void InvokeChanged(Action<Drive> h) => h(this);

    event Action<Drive> Drive.Changed { add { AddHandler(Eldelin_Broker_Api_Drive_ChangedEvent, value); } remove { RemoveHandler(Eldelin_Broker_Api_Drive_ChangedEvent, value); } }

    void Drive.GetEntries(GetEntriesOptions options, FileSystemEntry entry, ResultCallback <IList<FileSystemEntry>> cb_result)
    {
        Post(clientcx =>
        {
            using (var ob = new MemoryStream())
            {
                _cx.PutObject(options, ob, false);
                _cx.PutObject(entry, ob, false);
                _cx.CallMethod(_oid, 1117, ob.ToArray(), result =>
                {
                    if (result.IsSuccess)
                    {
                        int pos = 0;
                        var r = result.Value;
                        RemotingUtils.ReadInteger(r, ref pos);
                        int len = RemotingUtils.ReadInteger(r, ref pos);
                        IList<FileSystemEntry> ret = new List<FileSystemEntry>(len);
                        for (int i = 0; i < len; ++i)
                        {
                            var end = (FileSystemEntry)_cx.GetObject(r, ref pos);
                            ret.Add(end);
                        }
                        if (cb_result != null)
                          clientcx.Post(() => cb_result (new Result <IList<FileSystemEntry>> (ret)));
                    }
                    else
                    {
                        if (cb_result != null)
                          clientcx.Post(() => cb_result (new Result <IList<FileSystemEntry>> (result)));
                    }
                });
            }
        });
    }

    void Drive.NewFolder(String name, FileSystemEntry parent, ResultCallback <FileSystemEntry> cb_result)
    {
        Post(clientcx =>
        {
            using (var ob = new MemoryStream())
            {
                RemotingUtils.WriteString(name, ob);
                _cx.PutObject(parent, ob, false);
                _cx.CallMethod(_oid, 1118, ob.ToArray(), result =>
                {
                    if (result.IsSuccess)
                    {
                        int pos = 0;
                        var r = result.Value;
                        var ret = (FileSystemEntry)_cx.GetObject(r, ref pos);
                        if (cb_result != null)
                          clientcx.Post(() => cb_result (new Result <FileSystemEntry> (ret)));
                    }
                    else
                    {
                        if (cb_result != null)
                          clientcx.Post(() => cb_result (new Result <FileSystemEntry> (result)));
                    }
                });
            }
        });
    }

    String Drive.VolumeId { get { return Read ((self) => self._backing__Eldelin_Broker_Api_Drive_volumeid); } }
    Guid Drive.BrokerId { get { return Read ((self) => self._backing__Eldelin_Broker_Api_Drive_brokerid); } }
    Zalsabex.Broker.Api.DriveType Drive.Type { get { return Read ((self) => self._backing__Eldelin_Broker_Api_Drive_type); } }
    String Drive.Title { get { return Read ((self) => self._backing__Eldelin_Broker_Api_Drive_title); } }
    String Drive.Subtitle { get { return Read ((self) => self._backing__Eldelin_Broker_Api_Drive_subtitle); } }
    Boolean Drive.IsRemovable { get { return Read ((self) => self._backing__Eldelin_Broker_Api_Drive_isremovable); } }
    String Drive.Error { get { return Read ((self) => self._backing__Eldelin_Broker_Api_Drive_error); } }
    FileSystemEntry Drive.Default { get { return Read ((self) => self._backing__Eldelin_Broker_Api_Drive_default); } }
    FileSystemEntry Drive.Root { get { return Read ((self) => self._backing__Eldelin_Broker_Api_Drive_root); } }
}

public class Eldelin_Broker_Api_Drives_Proxy : SharedObject<Eldelin_Broker_Api_Drives_Proxy, RemotingThread>, IReferenceTypeProxy, Drives
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;

    private DataList<Drive> _backing__Eldelin_Broker_Api_Drives_drivelist = null;

    internal Eldelin_Broker_Api_Drives_Proxy(IRemotingContext cx, long oid)
    {
      _cx = cx;
      _oid = oid;
    }

    protected override Eldelin_Broker_Api_Drives_Proxy Copy()
    {
        var copy = (Eldelin_Broker_Api_Drives_Proxy)MemberwiseClone();
        return copy;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_Drives_drivelist = null;
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if (!initial)
        {
            WriteBarrier(false);
            Reset();
        }

        for (int propid; (propid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0; )
        {
            var prop = props[propid];

            switch (prop.LocalId)
            {

            case 1: // Zalsabex.Broker.Api.Drives.DriveList
              _backing__Eldelin_Broker_Api_Drives_drivelist = (DataList<Drive>)_cx.GetObject(r, ref pos);
              break;

            default:
                prop.Skip(r, ref pos);
                break;

            }
        }

        // Send the notifications

        if (!initial)
        {
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {

        default:
            throw new MissingEventException("unknown event id: " + eid);

        }
    }

    DataList<Drive> Drives.DriveList { get { return Read ((self) => self._backing__Eldelin_Broker_Api_Drives_drivelist); } }
}
