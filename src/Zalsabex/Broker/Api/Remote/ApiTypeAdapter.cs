/*
 * Connects three broker API types (BackupStatus, Backups and Swim) to a remoting layer, with one
 * ITypeAdapter per type and the same shape in each. Create and Populate work on client-side
 * proxies built from an object id and filled from a byte buffer. Serialize, Bind/Unbind and Call
 * work on the real local instances. Serialize writes non-default properties as numbered tag/value
 * pairs ending in tag 0. Call reads arguments from the request buffer in a fixed order, dispatches
 * on a numeric method id and, for asynchronous operations, turns the outcome into bytes for the
 * result callback. Each adapter keeps the IRemotingContext it was built with and uses it for
 * nested objects and events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Eldelin.Broker.Api;

namespace Zalsabex.Broker.Api.Remote
{
    // BackupStatus
    public class Eldelin_Broker_Api_BackupStatus_Adapter : ITypeAdapter
    {
        /// <summary>
        /// Context that writes and reads nested objects (PutObject/GetObject) and receives event
        /// notifications. It is set once in the constructor and shared by every method of this
        /// adapter.
        /// </summary>
        private readonly IRemotingContext _cx;

        public Eldelin_Broker_Api_BackupStatus_Adapter(IRemotingContext cx)
        {
            _cx = cx;
        }

        public object Create(Int64 oid)
        {
            return new Eldelin_Broker_Api_BackupStatus_Proxy(_cx, oid);
        }

        /// <summary>
        /// obj must be a proxy of the matching type, normally one returned by Create, or the cast
        /// throws InvalidCastException. Reading starts at pos, and the proxy moves pos past what it
        /// consumes so the caller can keep reading from there.
        /// </summary>
        public void Populate(PropertyMapping[] props, object obj, bool initial, Byte[] r, ref int pos)
        {
            var proxy = (Eldelin_Broker_Api_BackupStatus_Proxy)obj;
            proxy.Populate(props, initial, r, ref pos);
        }

        /// <summary>
        /// Writes each property as a flex-int tag followed by its value and skips null properties,
        /// so a missing tag stands for null. For example, an instance with only ProgressState and
        /// LastFailedBackupError set produces tag 1, that string, tag 9, that string, then tag 0.
        /// </summary>
        public void Serialize(object obj, Stream stream)
        {
            var inst = (BackupStatus)obj;
            if (inst.ProgressState != null)
            {
                RemotingUtils.WriteFlexInt(1, stream);
                RemotingUtils.WriteString(inst.ProgressState, stream);
            }
            if (inst.ProgressPercent != null)
            {
                RemotingUtils.WriteFlexInt(2, stream);
                RemotingUtils.WriteOptionalInteger(inst.ProgressPercent, stream);
            }
            if (inst.LastSuccessfulBackupTime != null)
            {
                RemotingUtils.WriteFlexInt(3, stream);
                RemotingUtils.WriteOptionalDateTime(inst.LastSuccessfulBackupTime, stream);
            }
            if (inst.LastSuccessfulAutoBackupTime != null)
            {
                RemotingUtils.WriteFlexInt(4, stream);
                RemotingUtils.WriteOptionalDateTime(inst.LastSuccessfulAutoBackupTime, stream);
            }
            if (inst.LastFailedBackupTime != null)
            {
                RemotingUtils.WriteFlexInt(5, stream);
                RemotingUtils.WriteOptionalDateTime(inst.LastFailedBackupTime, stream);
            }
            if (inst.LastSuccessfulBackupTimeUtc != null)
            {
                RemotingUtils.WriteFlexInt(6, stream);
                RemotingUtils.WriteOptionalDateTime(inst.LastSuccessfulBackupTimeUtc, stream);
            }
            if (inst.LastSuccessfulAutoBackupTimeUtc != null)
            {
                RemotingUtils.WriteFlexInt(7, stream);
                RemotingUtils.WriteOptionalDateTime(inst.LastSuccessfulAutoBackupTimeUtc, stream);
            }
            if (inst.LastFailedBackupTimeUtc != null)
            {
                RemotingUtils.WriteFlexInt(8, stream);
                RemotingUtils.WriteOptionalDateTime(inst.LastFailedBackupTimeUtc, stream);
            }
            if (inst.LastFailedBackupError != null)
            {
                RemotingUtils.WriteFlexInt(9, stream);
                RemotingUtils.WriteString(inst.LastFailedBackupError, stream);
            }
            // Tag 0 ends the property list. It is written even when every property was skipped, so
            // an all-null instance becomes just this terminator.
            RemotingUtils.WriteFlexInt(0, stream);
        }

        /// <summary>
        /// Subscribes this adapter's handler to the instance's Done event so that firings reach the
        /// remote side. C# events accept duplicate handlers, so each extra Bind adds another
        /// subscription and one more notification per firing.
        /// </summary>
        public void Bind(object obj)
        {
            var inst = (BackupStatus)obj;
            inst.Done += ev_Done;
        }

        /// <summary>
        /// Removes one subscription added by Bind. It has an effect only if it gets the same
        /// instance that Bind got.
        /// </summary>
        public void Unbind(object obj)
        {
            var inst = (BackupStatus)obj;
            inst.Done -= ev_Done;
        }

        /// <summary>
        /// Writes the event's string argument into a fresh buffer and passes it to the context as
        /// event 48, raised by arg1, the BackupStatus that fired it.
        /// </summary>
        public void ev_Done(BackupStatus arg1, String arg2)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                RemotingUtils.WriteString(arg2, stream);
                _cx.NotifyEvent(arg1, 48, stream.ToArray());
            }
        }

        /// <summary>
        /// Runs a remote call on a local BackupStatus by method id. Neither supported method takes
        /// arguments or returns a value, so r and pos stay as they are and cb_result is never
        /// invoked.
        /// </summary>
        public void Call(object obj, int methodid, Byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
        {
            var inst = (BackupStatus)obj;
            switch (methodid)
            {
                case 192:
                {
                    inst.Cancel();
                    break;
                }
                case 193:
                {
                    inst.BreakDelay();
                    break;
                }
                default:
                {
                    // Ids outside the handled set end the call with an exception, not a silent
                    // no-op.
                    throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
                }
            }
        }

    } // BackupStatus

    // Backups
    public class Eldelin_Broker_Api_Backups_Adapter : ITypeAdapter
    {
        /// <summary>
        /// Same role as the context field of the BackupStatus adapter.
        /// </summary>
        private readonly IRemotingContext _cx;

        public Eldelin_Broker_Api_Backups_Adapter(IRemotingContext cx)
        {
            _cx = cx;
        }

        /// <summary>
        /// Builds the client-side proxy for the remote Backups with id oid.
        /// </summary>
        public object Create(Int64 oid)
        {
            return new Eldelin_Broker_Api_Backups_Proxy(_cx, oid);
        }

        /// <summary>
        /// obj must be a Backups proxy; pos moves past the bytes the proxy reads.
        /// </summary>
        public void Populate(PropertyMapping[] props, object obj, bool initial, Byte[] r, ref int pos)
        {
            var proxy = (Eldelin_Broker_Api_Backups_Proxy)obj;
            proxy.Populate(props, initial, r, ref pos);
        }

        /// <summary>
        /// Properties 1 to 3 are nested objects written through the context. Property 4 is a bool
        /// written only when true, so a reader that finds no tag 4 must take it as false.
        /// </summary>
        public void Serialize(object obj, Stream stream)
        {
            var inst = (Backups)obj;
            if (inst.AutomaticBackups != null)
            {
                RemotingUtils.WriteFlexInt(1, stream);
                // Every nested PutObject in this file passes false as the third argument; what it
                // controls is decided inside the context.
                _cx.PutObject(inst.AutomaticBackups, stream, false);
            }
            if (inst.ImmediateBackup != null)
            {
                RemotingUtils.WriteFlexInt(2, stream);
                _cx.PutObject(inst.ImmediateBackup, stream, false);
            }
            if (inst.RestoreProgress != null)
            {
                RemotingUtils.WriteFlexInt(3, stream);
                _cx.PutObject(inst.RestoreProgress, stream, false);
            }
            if (inst.IsRestoreBackup2Supported != false)
            {
                RemotingUtils.WriteFlexInt(4, stream);
                RemotingUtils.WriteBoolean(inst.IsRestoreBackup2Supported, stream);
            }
            RemotingUtils.WriteFlexInt(0, stream);
        }

        /// <summary>
        /// Backups raises no events here, so there is nothing to subscribe to or release.
        /// </summary>
        public void Bind(object obj)
        {
        }

        public void Unbind(object obj)
        {
        }

        /// <summary>
        /// Arguments are read from r starting at pos, in the order each method declares them, and
        /// every read moves pos forward; reading them in another order would misread the rest of
        /// the payload. Methods that take a callback answer through cb_result when the local
        /// operation completes, which may be after Call returns. The others return without calling
        /// it.
        /// </summary>
        public void Call(object obj, int methodid, Byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
        {
            var inst = (Backups)obj;
            switch (methodid)
            {
                case 182:
                {
                    AutomaticBackupDestinationConfig param1 = (AutomaticBackupDestinationConfig)_cx.GetObject(r, ref pos);
                    // On success the new destination is written as an object. On failure the
                    // failed result is wrapped, so the caller gets the error and not a value.
                    inst.AddAutomaticBackupDestination(param1, (Result<AutomaticBackupDestination> result) =>
                    {
                        if (result.IsSuccess)
                        {
                            using (MemoryStream stream = new MemoryStream())
                            {
                                _cx.PutObject(result.Value, stream, false);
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
                case 183:
                {
                    AutomaticBackupDestination param1 = (AutomaticBackupDestination)_cx.GetObject(r, ref pos);
                    inst.RemoveAutomaticBackupDestination(param1, (Result result) =>
                    {
                        if (result.IsSuccess)
                        {
                            // Operations that only succeed or fail answer with an empty payload on
                            // success.
                            cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                        }
                        else
                        {
                            cb_result(new Result<byte[]>(result));
                        }
                    });
                    break;
                }
                case 184:
                {
                    AutomaticBackupDestination param1 = (AutomaticBackupDestination)_cx.GetObject(r, ref pos);
                    // The edit config follows the destination in the payload, so it must be read
                    // second.
                    AutomaticBackupDestinationEditConfig param2 = (AutomaticBackupDestinationEditConfig)_cx.GetObject(r, ref pos);
                    inst.EditAutomaticBackupDestination(param1, param2, (Result result) =>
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
                case 185:
                {
                    AutomaticBackupDestination param1 = (AutomaticBackupDestination)_cx.GetObject(r, ref pos);
                    // No response is produced; the only outcome is the backup being started.
                    inst.StartAutomaticBackupNow(param1);
                    break;
                }
                case 186:
                {
                    FileSystemEntry param1 = (FileSystemEntry)_cx.GetObject(r, ref pos);
                    // Same pattern as method 185, with a file system entry as the single argument.
                    inst.StartImmediateBackupNow(param1);
                    break;
                }
                case 187:
                {
                    FileSystemEntry param1 = (FileSystemEntry)_cx.GetObject(r, ref pos);
                    // A successful list result is written as a length prefix around an element
                    // count followed by each item as an object.
                    inst.GetRestoreItems(param1, (Result<IList<RestoreItem>> result) =>
                    {
                        if (result.IsSuccess)
                        {
                            using (MemoryStream stream = new MemoryStream())
                            {
                                // The marker from BeginLengthPrefix is handed to EndLengthPrefix
                                // after the last element, which closes the prefix over the bytes
                                // written between them. An empty list still produces the prefix
                                // and a count of 0.
                                var prefix = RemotingUtils.BeginLengthPrefix(stream);
                                RemotingUtils.WriteInteger(result.Value.Count, stream);
                                foreach (var elem in result.Value)
                                {
                                    _cx.PutObject(elem, stream, false);
                                }
                                RemotingUtils.EndLengthPrefix(stream, prefix);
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
                case 188:
                {
                    FileSystemEntry param1 = (FileSystemEntry)_cx.GetObject(r, ref pos);
                    // The two strings follow the FileSystemEntry object in the payload and are
                    // read in that order.
                    String param2 = RemotingUtils.ReadString(r, ref pos);
                    String param3 = RemotingUtils.ReadString(r, ref pos);
                    inst.RestoreBackup(param1, param2, param3, (Result<BackupStatus> result) =>
                    {
                        if (result.IsSuccess)
                        {
                            using (MemoryStream stream = new MemoryStream())
                            {
                                _cx.PutObject(result.Value, stream, false);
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
                case 189:
                {
                    FileSystemEntry param1 = (FileSystemEntry)_cx.GetObject(r, ref pos);
                    String param2 = RemotingUtils.ReadString(r, ref pos);
                    String param3 = RemotingUtils.ReadString(r, ref pos);
                    // Takes the same arguments as method 188 but has no callback, so the caller
                    // gets no BackupStatus back.
                    inst.RestoreBackup2(param1, param2, param3);
                    break;
                }
                case 190:
                {
                    // Takes no arguments and sends no response.
                    inst.ClearRestoreProgress();
                    break;
                }
                case 191:
                {
                    FileSystemEntry param1 = (FileSystemEntry)_cx.GetObject(r, ref pos);
                    String param2 = RemotingUtils.ReadString(r, ref pos);
                    String param3 = RemotingUtils.ReadString(r, ref pos);
                    // Uses the same argument layout as RestoreBackup, and the resulting
                    // BackupStatus is sent back as an object.
                    inst.RemoveBackup(param1, param2, param3, (Result<BackupStatus> result) =>
                    {
                        if (result.IsSuccess)
                        {
                            using (MemoryStream stream = new MemoryStream())
                            {
                                _cx.PutObject(result.Value, stream, false);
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
                default:
                {
                    throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
                }
            }
        }

    } // Backups

    // Swim
    public class Eldelin_Broker_Api_Swim_Adapter : ITypeAdapter
    {
        /// <summary>
        /// Same role as the context field of the other adapters.
        /// </summary>
        private readonly IRemotingContext _cx;

        public Eldelin_Broker_Api_Swim_Adapter(IRemotingContext cx)
        {
            _cx = cx;
        }

        /// <summary>
        /// Builds the client-side proxy for the remote Swim with id oid.
        /// </summary>
        public object Create(Int64 oid)
        {
            return new Eldelin_Broker_Api_Swim_Proxy(_cx, oid);
        }

        /// <summary>
        /// Chooses a starting list capacity for count elements without trusting count alone. A
        /// negative count is rejected with InvalidDataException, and the capacity is capped at the
        /// bytes left after pos. For example, count 1000 with r.Length 50 and pos 10 gives capacity
        /// 40; count 3 with the same buffer gives 3. The cap only limits the preallocation: the
        /// list still grows as elements are added, and the reading loop still runs count times.
        /// </summary>
        private static int ListCapacity(int count, Byte[] r, int pos)
        {
            if (count < 0)
                throw new InvalidDataException("invalid element count: " + count.ToString());
            return Math.Min(count, Math.Max(0, r.Length - pos));
        }

        /// <summary>
        /// obj must be a Swim proxy; pos moves past the bytes the proxy reads.
        /// </summary>
        public void Populate(PropertyMapping[] props, object obj, bool initial, Byte[] r, ref int pos)
        {
            var proxy = (Eldelin_Broker_Api_Swim_Proxy)obj;
            proxy.Populate(props, initial, r, ref pos);
        }

        /// <summary>
        /// Strings and nested objects are skipped when null, and booleans when false. Each property
        /// keeps its own tag number, from 1 for SwimType to 13 for DebugId, and tag 0 closes the
        /// list.
        /// </summary>
        public void Serialize(object obj, Stream stream)
        {
            var inst = (Swim)obj;
            if (inst.SwimType != null)
            {
                RemotingUtils.WriteFlexInt(1, stream);
                RemotingUtils.WriteString(inst.SwimType, stream);
            }
            if (inst.SwimStatus != null)
            {
                RemotingUtils.WriteFlexInt(2, stream);
                RemotingUtils.WriteString(inst.SwimStatus, stream);
            }
            if (inst.IsEnabled != false)
            {
                RemotingUtils.WriteFlexInt(3, stream);
                RemotingUtils.WriteBoolean(inst.IsEnabled, stream);
            }
            if (inst.IsRecomputing != false)
            {
                RemotingUtils.WriteFlexInt(4, stream);
                RemotingUtils.WriteBoolean(inst.IsRecomputing, stream);
            }
            if (inst.Zone != null)
            {
                RemotingUtils.WriteFlexInt(5, stream);
                // Zone and Description are nested objects and go through the context instead of
                // being written inline.
                _cx.PutObject(inst.Zone, stream, false);
            }
            if (inst.Description != null)
            {
                RemotingUtils.WriteFlexInt(6, stream);
                _cx.PutObject(inst.Description, stream, false);
            }
            if (inst.SupportsFeedback != false)
            {
                RemotingUtils.WriteFlexInt(7, stream);
                RemotingUtils.WriteBoolean(inst.SupportsFeedback, stream);
            }
            if (inst.SupportsGetLog != false)
            {
                RemotingUtils.WriteFlexInt(8, stream);
                RemotingUtils.WriteBoolean(inst.SupportsGetLog, stream);
            }
            if (inst.SupportsExplicitFilter != false)
            {
                RemotingUtils.WriteFlexInt(9, stream);
                RemotingUtils.WriteBoolean(inst.SupportsExplicitFilter, stream);
            }
            if (inst.ExplicitFilter != false)
            {
                RemotingUtils.WriteFlexInt(10, stream);
                RemotingUtils.WriteBoolean(inst.ExplicitFilter, stream);
            }
            if (inst.SupportsLibraryOnly != false)
            {
                RemotingUtils.WriteFlexInt(11, stream);
                RemotingUtils.WriteBoolean(inst.SupportsLibraryOnly, stream);
            }
            if (inst.LibraryOnly != false)
            {
                RemotingUtils.WriteFlexInt(12, stream);
                RemotingUtils.WriteBoolean(inst.LibraryOnly, stream);
            }
            if (inst.DebugId != null)
            {
                RemotingUtils.WriteFlexInt(13, stream);
                RemotingUtils.WriteString(inst.DebugId, stream);
            }
            RemotingUtils.WriteFlexInt(0, stream);
        }

        /// <summary>
        /// Swim raises no events here, so Bind and Unbind do nothing.
        /// </summary>
        public void Bind(object obj)
        {
        }

        public void Unbind(object obj)
        {
        }

        /// <summary>
        /// Dispatches like the Backups adapter: arguments are read in declaration order, and
        /// cb_result is used only by methods that take a callback.
        /// </summary>
        public void Call(object obj, int methodid, Byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
        {
            var inst = (Swim)obj;
            switch (methodid)
            {
                case 170:
                {
                    inst.Clear();
                    break;
                }
                case 171:
                {
                    // Takes one item and sends no response.
                    TransportItem param1 = (TransportItem)_cx.GetObject(r, ref pos);
                    inst.ThumbsUp(param1);
                    break;
                }
                case 172:
                {
                    // A list argument arrives as two integers followed by its elements. Only the
                    // second integer, the element count, decides how many objects are read.
                    int m_param1Count = RemotingUtils.ReadInteger(r, ref pos);
                    IList<TransportItem> param1 = null;
                    int param1Count = RemotingUtils.ReadInteger(r, ref pos);
                    // ListCapacity throws on a negative count, so a bad count fails here before
                    // any element is read.
                    param1 = new List<TransportItem>(ListCapacity(param1Count, r, pos));
                    for (int i = 0; i < param1Count; i++)
                    {
                        TransportItem param1Elem = (TransportItem)_cx.GetObject(r, ref pos);
                        param1.Add(param1Elem);
                    }
                    // The queue change reports only success or failure, with an empty payload on
                    // success.
                    inst.AddToQueue(param1, (Result result) =>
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
                case 173:
                {
                    // Uses the same list layout as AddToQueue.
                    int m_param1Count = RemotingUtils.ReadInteger(r, ref pos);
                    IList<TransportItem> param1 = null;
                    int param1Count = RemotingUtils.ReadInteger(r, ref pos);
                    param1 = new List<TransportItem>(ListCapacity(param1Count, r, pos));
                    for (int i = 0; i < param1Count; i++)
                    {
                        TransportItem param1Elem = (TransportItem)_cx.GetObject(r, ref pos);
                        param1.Add(param1Elem);
                    }
                    inst.PickAnother(param1, (Result result) =>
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
                case 174:
                {
                    TransportItem param1 = (TransportItem)_cx.GetObject(r, ref pos);
                    // The boolean follows the item in the payload.
                    bool param2 = RemotingUtils.ReadBoolean(r, ref pos);
                    inst.SetThumbsUp(param1, param2);
                    break;
                }
                case 175:
                {
                    TransportItem param1 = (TransportItem)_cx.GetObject(r, ref pos);
                    inst.ThumbsDown(param1);
                    break;
                }
                case 176:
                {
                    TransportItem item = (TransportItem)_cx.GetObject(r, ref pos);
                    // The tag string follows the item object and is read second.
                    String tags = RemotingUtils.ReadString(r, ref pos);
                    inst.Feedback(item, tags);
                    break;
                }
                case 177:
                {
                    // Uses the same list layout, but the items go into a concrete List that is
                    // passed on as an IEnumerable. There is no callback, so cb_result is not
                    // invoked.
                    int m_param1Count = RemotingUtils.ReadInteger(r, ref pos);
                    List<TransportItem> param1_L;
                    int param1Count = RemotingUtils.ReadInteger(r, ref pos);
                    param1_L = new List<TransportItem>(ListCapacity(param1Count, r, pos));
                    for (int i = 0; i < param1Count; i++)
                    {
                        TransportItem param1Elem = (TransportItem)_cx.GetObject(r, ref pos);
                        param1_L.Add(param1Elem);
                    }
                    {
                        IEnumerable<TransportItem> param1 = param1_L;
                        inst.RemoveItems(param1);
                    }
                    break;
                }
                case 178:
                {
                    // GetLog takes no arguments; on success the log text is written as the
                    // response string.
                    inst.GetLog((Result<string> result) =>
                    {
                        if (result.IsSuccess)
                        {
                            using (MemoryStream stream = new MemoryStream())
                            {
                                RemotingUtils.WriteString(result.Value, stream);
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
                case 179:
                {
                    // Reads one boolean and applies it, reporting back only success or failure.
                    bool explicitFilter = RemotingUtils.ReadBoolean(r, ref pos);
                    inst.SetExplicitFilter(explicitFilter, (Result result) =>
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
                case 180:
                {
                    // Same shape as method 179, for the library-only flag.
                    bool libraryOnly = RemotingUtils.ReadBoolean(r, ref pos);
                    inst.SetLibraryOnly(libraryOnly, (Result result) =>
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
                case 181:
                {
                    // The query result is returned as an object through the context, not written
                    // out as a list of items.
                    inst.UpcomingItemsQuery((Result<Query<TransportItem>> result) =>
                    {
                        if (result.IsSuccess)
                        {
                            using (MemoryStream stream = new MemoryStream())
                            {
                                _cx.PutObject(result.Value, stream, false);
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
                default:
                {
                    // Unknown ids throw, the same as in the other adapters.
                    throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
                }
            }
        }

    } // Swim
} // Zalsabex.Broker.Api.Remote
