/*
 * Three adapters let the remoting layer work with BackupStatus, Backups and Swim objects across a
 * connection. Each adapter creates a proxy for a remote object id and passes incoming property
 * bytes to that proxy. It writes a local object's set properties as numbered fields ending in a
 * zero tag. It also turns a numeric method id plus argument bytes into a call on the local object.
 * Calls that take a callback answer through the result callback, with either the encoded return
 * value or the failure passed on. Only the BackupStatus adapter attaches an event handler in Bind,
 * forwarding its Done event to the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Collections;
using Zalsabex.Broker.Remoting;
using Base;
using Zalsabex.Broker.Api;
using System;

[assembly: BoundInterface (typeof (Zalsabex_Broker_Api_BackupStatus_Adapter), typeof (BackupStatus))]
[assembly: BoundInterface (typeof (Zalsabex_Broker_Api_Backups_Adapter), typeof (Backups))]
[assembly: BoundInterface (typeof (Zalsabex_Broker_Api_Swim_Adapter), typeof (Swim))]
/// <summary>
/// Adapter for BackupStatus: serializes its progress and backup-time properties, forwards its Done
/// event, and dispatches its two argument-free methods.
/// </summary>
public class Zalsabex_Broker_Api_BackupStatus_Adapter : ITypeAdapter {
	/// <summary>
	/// Context shared by every proxy this adapter creates and used for event dispatch and
	/// notification.
	/// </summary>
	IRemotingContext _cx;
	public Zalsabex_Broker_Api_BackupStatus_Adapter (IRemotingContext cx) { _cx = cx; }

	/// <summary>
	/// Builds a proxy bound to the shared context and the given object id; no existing object is
	/// looked up here.
	/// </summary>
	public object Create (Int64 oid) {
		return new Zalsabex_Broker_Api_BackupStatus_Proxy (_cx, oid);
	}
	/// <summary>
	/// Decoding is delegated to the proxy, which advances pos past the bytes it consumes.
	/// </summary>
	public void Populate (PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		Zalsabex_Broker_Api_BackupStatus_Proxy h = (Zalsabex_Broker_Api_BackupStatus_Proxy)obj;
		((Zalsabex_Broker_Api_BackupStatus_Proxy)h).Populate (props, initial, r, ref pos);
	}
	/// <summary>
	/// Writes each property as a tag followed by its value; null references and false booleans are
	/// skipped entirely, so only set properties reach the stream and the tag numbers 1 to 10 define
	/// which property each value belongs to.
	/// </summary>
	public void Serialize (object obj, Stream stream) {
		BackupStatus h = (BackupStatus)obj;
		if (h.ProgressState != null) {
			RemotingUtils.WriteFlexInt (1, stream);
			RemotingUtils.WriteString (h.ProgressState, stream);
		}
		if (h.ProgressPercent != null) {
			RemotingUtils.WriteFlexInt (2, stream);
			RemotingUtils.WriteOptionalInteger (h.ProgressPercent, stream);
		}
		if (h.LastSuccessfulBackupTime != null) {
			RemotingUtils.WriteFlexInt (3, stream);
			RemotingUtils.WriteOptionalDateTime (h.LastSuccessfulBackupTime, stream);
		}
		if (h.LastSuccessfulAutoBackupTime != null) {
			RemotingUtils.WriteFlexInt (4, stream);
			RemotingUtils.WriteOptionalDateTime (h.LastSuccessfulAutoBackupTime, stream);
		}
		if (h.LastFailedBackupTime != null) {
			RemotingUtils.WriteFlexInt (5, stream);
			RemotingUtils.WriteOptionalDateTime (h.LastFailedBackupTime, stream);
		}
		if (h.LastSuccessfulBackupTimeUtc != null) {
			RemotingUtils.WriteFlexInt (6, stream);
			RemotingUtils.WriteOptionalDateTime (h.LastSuccessfulBackupTimeUtc, stream);
		}
		if (h.LastSuccessfulAutoBackupTimeUtc != null) {
			RemotingUtils.WriteFlexInt (7, stream);
			RemotingUtils.WriteOptionalDateTime (h.LastSuccessfulAutoBackupTimeUtc, stream);
		}
		if (h.LastFailedBackupTimeUtc != null) {
			RemotingUtils.WriteFlexInt (8, stream);
			RemotingUtils.WriteOptionalDateTime (h.LastFailedBackupTimeUtc, stream);
		}
		if (h.LastFailedBackupError != null) {
			RemotingUtils.WriteFlexInt (9, stream);
			RemotingUtils.WriteString (h.LastFailedBackupError, stream);
		}
		// A false value is written as nothing at all, so only a true RetentionStalled produces tag
		// 10.
		if (h.RetentionStalled != false) {
			RemotingUtils.WriteFlexInt (10, stream);
			RemotingUtils.WriteBoolean (h.RetentionStalled, stream);
		}

		// Tag 0 ends the field list; property tags start at 1, so the terminator cannot be
		// mistaken for a property.
		RemotingUtils.WriteFlexInt (0, stream);
	}
	/// <summary>
	/// Bind and Unbind must be called in pairs on the same object so the handler added here is the
	/// one removed below.
	/// </summary>
	public void Bind (object obj) {
		BackupStatus h = (BackupStatus)obj;
		h.Done += ev_Done;
	}
	public void Unbind (object obj) {
		BackupStatus h = (BackupStatus)obj;
		h.Done -= ev_Done;
	}
	/// <summary>
	/// Only the string argument is encoded; the BackupStatus itself is passed to NotifyEvent as the
	/// event's source, with 48 as the event number. The encoding is wrapped in an action handed to
	/// DispatchEvent, which decides when it runs.
	/// </summary>
	public void ev_Done (BackupStatus arg1, String arg2) {
		_cx.DispatchEvent (() => {
			using (MemoryStream ms = new MemoryStream ()) {
				RemotingUtils.WriteString (arg2, ms);
				_cx.NotifyEvent (arg1, 48, ms.ToArray ());
			}
		});
	}
	/// <summary>
	/// Both method ids take no arguments, so pos is not advanced and cb_result is never invoked; an
	/// unrecognised id throws instead of answering.
	/// </summary>
	public void Call (object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
		BackupStatus h = (BackupStatus)obj;
		switch (methodid) {
		case 202:
			h.Cancel ();
			break;
		case 203:
			h.BreakDelay ();
			break;
		default:
			throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid);
		}
	}
}
/// <summary>
/// Adapter for Backups: serializes the three status objects and a capability flag, and maps method
/// ids 192 to 201 onto the Backups operations.
/// </summary>
public class Zalsabex_Broker_Api_Backups_Adapter : ITypeAdapter {
	IRemotingContext _cx;
	public Zalsabex_Broker_Api_Backups_Adapter (IRemotingContext cx) { _cx = cx; }

	public object Create (Int64 oid) {
		return new Eldelin_Broker_Api_Backups_Proxy (_cx, oid);
	}
	public void Populate (PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		Eldelin_Broker_Api_Backups_Proxy h = (Eldelin_Broker_Api_Backups_Proxy)obj;
		((Eldelin_Broker_Api_Backups_Proxy)h).Populate (props, initial, r, ref pos);
	}
	/// <summary>
	/// Object-valued properties are written through the context's PutObject rather than inline,
	/// each preceded by its tag; tag 4 appears only when the flag is true.
	/// </summary>
	public void Serialize (object obj, Stream stream) {
		Backups h = (Backups)obj;
		if (h.AutomaticBackups != null) {
			RemotingUtils.WriteFlexInt (1, stream);
			_cx.PutObject (h.AutomaticBackups, stream, false);
		}
		if (h.ImmediateBackup != null) {
			RemotingUtils.WriteFlexInt (2, stream);
			_cx.PutObject (h.ImmediateBackup, stream, false);
		}
		if (h.RestoreProgress != null) {
			RemotingUtils.WriteFlexInt (3, stream);
			_cx.PutObject (h.RestoreProgress, stream, false);
		}
		if (h.IsRestoreBackup2Supported != false) {
			RemotingUtils.WriteFlexInt (4, stream);
			RemotingUtils.WriteBoolean (h.IsRestoreBackup2Supported, stream);
		}

		RemotingUtils.WriteFlexInt (0, stream);
	}
	/// <summary>
	/// Backups has no events to forward, so binding attaches nothing.
	/// </summary>
	public void Bind (object obj) {
	}
	public void Unbind (object obj) {
	}

	/// <summary>
	/// Arguments are read from r in the order the caller wrote them, each read advancing pos. Ids
	/// with a callback reply through cb_result when the operation completes; ids 195, 196, 199 and
	/// 200 return without ever calling cb_result.
	/// </summary>
	public void Call (object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
		Backups h = (Backups)obj;
		switch (methodid) {
		case 192:
			AutomaticBackupDestinationConfig backupDestination = (AutomaticBackupDestinationConfig)_cx.GetObject (r, ref pos);

			h.AddAutomaticBackupDestination (backupDestination, delegate(Result<AutomaticBackupDestination> result) { 

				// On success the returned destination is encoded as an object; on failure the
				// failed result is wrapped as a Result<byte[]> so the error travels back
				// unchanged.
				if (result.IsSuccess) { using (MemoryStream ms = new MemoryStream ()) {

						_cx.PutObject (result.Value, ms, false);

						cb_result (new Result<byte[]> (ms.ToArray ()));
					}
				} else {
					cb_result (new Result<byte[]> (result));
				}
			
			});
			break;
		case 193:
			AutomaticBackupDestination destinationToCancel = (AutomaticBackupDestination)_cx.GetObject (r, ref pos);

			h.RemoveAutomaticBackupDestination (destinationToCancel, delegate(Result result) { 

				if (result.IsSuccess) {
					// Success with nothing to return is signalled with the empty byte payload.
					cb_result (new Result<byte[]> (RemotingUtils.EmptyBytes));
				} else {
					cb_result (new Result<byte[]> (result));
				}
			
			});
			break;
		case 194:
			// Two objects are read back to back; swapping their order would misread both.
			AutomaticBackupDestination destination = (AutomaticBackupDestination)_cx.GetObject (r, ref pos);
			AutomaticBackupDestinationEditConfig config = (AutomaticBackupDestinationEditConfig)_cx.GetObject (r, ref pos);

			h.EditAutomaticBackupDestination (destination, config, delegate(Result result) { 

				if (result.IsSuccess) {
					cb_result (new Result<byte[]> (RemotingUtils.EmptyBytes));
				} else {
					cb_result (new Result<byte[]> (result));
				}
			
			});
			break;
		case 195:
			AutomaticBackupDestination automaticBackupDestination = (AutomaticBackupDestination)_cx.GetObject (r, ref pos);
			h.StartAutomaticBackupNow (automaticBackupDestination);
			break;
		case 196:
			FileSystemEntry folder = (FileSystemEntry)_cx.GetObject (r, ref pos);
			h.StartImmediateBackupNow (folder);
			break;
		case 197:
			FileSystemEntry backupEntry = (FileSystemEntry)_cx.GetObject (r, ref pos);

			h.GetRestoreItems (backupEntry, delegate(Result<IList<RestoreItem>> result) { 

				if (result.IsSuccess) { using (MemoryStream ms = new MemoryStream ()) {

						// The list goes inside a length-prefixed block: BeginLengthPrefix reserves
						// space and returns its offset, and EndLengthPrefix fills it in once the
						// contents are written. Inside, the item count comes first, then each item
						// as an object, so two items yield a count of 2 followed by two encoded
						// objects. The casts require the returned list to implement both
						// ICollection and IEnumerable of RestoreItem.
						int offset = RemotingUtils.BeginLengthPrefix (ms);
						RemotingUtils.WriteInteger (((ICollection<RestoreItem>)result.Value).Count, ms);
						foreach (RestoreItem v in (IEnumerable<RestoreItem>)result.Value) {
							_cx.PutObject (v, ms, false);

						}
						RemotingUtils.EndLengthPrefix (ms, offset);

						cb_result (new Result<byte[]> (ms.ToArray ()));
					}
				} else {
					cb_result (new Result<byte[]> (result));
				}
			
			});
			break;
		case 198:
			FileSystemEntry backupFile = (FileSystemEntry)_cx.GetObject (r, ref pos);
			// The two strings follow the file entry in the argument bytes and are read in that
			// fixed order.
			String serverInstanceId = RemotingUtils.ReadString (r, ref pos);
			String destinationInUUID = RemotingUtils.ReadString (r, ref pos);

			h.RestoreBackup (backupFile, serverInstanceId, destinationInUUID, delegate(Result<BackupStatus> result) { 

				if (result.IsSuccess) { using (MemoryStream ms = new MemoryStream ()) {

						_cx.PutObject (result.Value, ms, false);

						cb_result (new Result<byte[]> (ms.ToArray ()));
					}
				} else {
					cb_result (new Result<byte[]> (result));
				}
			
			});
			break;
		case 199:
			FileSystemEntry backupSaveFile = (FileSystemEntry)_cx.GetObject (r, ref pos);
			String instanceGuid = RemotingUtils.ReadString (r, ref pos);
			String destinationId = RemotingUtils.ReadString (r, ref pos);

			// This variant takes the same three arguments as id 198 but reports no result to the
			// caller.
			h.RestoreBackup2 (backupSaveFile, instanceGuid, destinationId);
			break;
		case 200:
			h.ClearRestoreProgress ();
			break;
		case 201:
			FileSystemEntry file = (FileSystemEntry)_cx.GetObject (r, ref pos);
			String serverInstanceId1 = RemotingUtils.ReadString (r, ref pos);
			String bkupFileDeviceId = RemotingUtils.ReadString (r, ref pos);

			// The reply carries a BackupStatus, encoded the same way as the restore result for id
			// 198.
			h.RemoveBackup (file, serverInstanceId1, bkupFileDeviceId, delegate(Result<BackupStatus> result) { 

				if (result.IsSuccess) { using (MemoryStream ms = new MemoryStream ()) {

						_cx.PutObject (result.Value, ms, false);

						cb_result (new Result<byte[]> (ms.ToArray ()));
					}
				} else {
					cb_result (new Result<byte[]> (result));
				}
			
			});
			break;
		default:
			throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid);
		}
	}
}
/// <summary>
/// Adapter for Swim: serializes thirteen status and capability properties and maps method ids 180
/// to 191 onto queue, feedback and filter operations.
/// </summary>
public class Zalsabex_Broker_Api_Swim_Adapter : ITypeAdapter {
	IRemotingContext _cx;
	public Zalsabex_Broker_Api_Swim_Adapter (IRemotingContext cx) { _cx = cx; }

	public object Create (Int64 oid) {
		return new Eldelin_Broker_Api_Swim_Proxy (_cx, oid);
	}
	public void Populate (PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		Eldelin_Broker_Api_Swim_Proxy h = (Eldelin_Broker_Api_Swim_Proxy)obj;
		((Eldelin_Broker_Api_Swim_Proxy)h).Populate (props, initial, r, ref pos);
	}
	/// <summary>
	/// Same tag layout as the other adapters: strings and objects are skipped when null, booleans
	/// when false, and tags 1 to 13 identify the properties.
	/// </summary>
	public void Serialize (object obj, Stream stream) {
		Swim h = (Swim)obj;
		if (h.SwimType != null) {
			RemotingUtils.WriteFlexInt (1, stream);
			RemotingUtils.WriteString (h.SwimType, stream);
		}
		if (h.SwimStatus != null) {
			RemotingUtils.WriteFlexInt (2, stream);
			RemotingUtils.WriteString (h.SwimStatus, stream);
		}
		if (h.IsEnabled != false) {
			RemotingUtils.WriteFlexInt (3, stream);
			RemotingUtils.WriteBoolean (h.IsEnabled, stream);
		}
		if (h.IsRecomputing != false) {
			RemotingUtils.WriteFlexInt (4, stream);
			RemotingUtils.WriteBoolean (h.IsRecomputing, stream);
		}
		if (h.Zone != null) {
			RemotingUtils.WriteFlexInt (5, stream);
			_cx.PutObject (h.Zone, stream, false);
		}
		if (h.Description != null) {
			RemotingUtils.WriteFlexInt (6, stream);
			_cx.PutObject (h.Description, stream, false);
		}
		if (h.SupportsFeedback != false) {
			RemotingUtils.WriteFlexInt (7, stream);
			RemotingUtils.WriteBoolean (h.SupportsFeedback, stream);
		}
		if (h.SupportsGetLog != false) {
			RemotingUtils.WriteFlexInt (8, stream);
			RemotingUtils.WriteBoolean (h.SupportsGetLog, stream);
		}
		if (h.SupportsExplicitFilter != false) {
			RemotingUtils.WriteFlexInt (9, stream);
			RemotingUtils.WriteBoolean (h.SupportsExplicitFilter, stream);
		}
		if (h.ExplicitFilter != false) {
			RemotingUtils.WriteFlexInt (10, stream);
			RemotingUtils.WriteBoolean (h.ExplicitFilter, stream);
		}
		if (h.SupportsLibraryOnly != false) {
			RemotingUtils.WriteFlexInt (11, stream);
			RemotingUtils.WriteBoolean (h.SupportsLibraryOnly, stream);
		}
		if (h.LibraryOnly != false) {
			RemotingUtils.WriteFlexInt (12, stream);
			RemotingUtils.WriteBoolean (h.LibraryOnly, stream);
		}
		if (h.DebugId != null) {
			RemotingUtils.WriteFlexInt (13, stream);
			RemotingUtils.WriteString (h.DebugId, stream);
		}

		RemotingUtils.WriteFlexInt (0, stream);
	}
	public void Bind (object obj) {
	}
	public void Unbind (object obj) {
	}

	/// <summary>
	/// Several ids here are fire-and-forget (180, 181, 184, 185, 186, 187) and never call
	/// cb_result; the rest reply through it once the Swim call completes.
	/// </summary>
	public void Call (object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
		Swim h = (Swim)obj;
		switch (methodid) {
		case 180:
			h.Clear ();
			break;
		case 181:
			TransportItem songToContinue = (TransportItem)_cx.GetObject (r, ref pos);

			h.ThumbsUp (songToContinue);
			break;
		case 182:
			// Two integers precede the list elements; the second one is the count the loop below
			// uses.
			Int32 __listSize184 = RemotingUtils.ReadInteger (r, ref pos);
			IList<TransportItem> items = default(IList<Zalsabex.Broker.Api.TransportItem>);
			{
				int __size184 = RemotingUtils.ReadInteger (r, ref pos);
				// The initial capacity is capped by the bytes left in r and floored at zero, so a
				// count of 1000 with 40 bytes remaining reserves only 40 slots; a negative count
				// reserves nothing and skips the loop.
				items = new List<TransportItem> (Math.Max (0, Math.Min (__size184, r.Length - pos)));
				for (int i = 0; i < __size184; i++) {
					TransportItem _val;
					_val = (TransportItem)_cx.GetObject (r, ref pos);
					// Elements that decode to null are dropped, so the list can end up shorter
					// than the count read.
					if (_val != null) items.Add (_val);
				}
			}

			// The reply to AddToQueue carries no payload on success, only the empty bytes.
			h.AddToQueue (items, delegate(Result result) { 

				if (result.IsSuccess) {
					cb_result (new Result<byte[]> (RemotingUtils.EmptyBytes));
				} else {
					cb_result (new Result<byte[]> (result));
				}
			
			});
			break;
		case 183:
			Int32 __listSize185 = RemotingUtils.ReadInteger (r, ref pos);
			IList<TransportItem> showInQueue = default(IList<Zalsabex.Broker.Api.TransportItem>);
			{
				int __size185 = RemotingUtils.ReadInteger (r, ref pos);
				// Decoded with the same two-integer header, capped capacity and null filtering as
				// the list for id 182.
				showInQueue = new List<TransportItem> (Math.Max (0, Math.Min (__size185, r.Length - pos)));
				for (int i = 0; i < __size185; i++) {
					TransportItem _val;
					_val = (TransportItem)_cx.GetObject (r, ref pos);
					if (_val != null) showInQueue.Add (_val);
				}
			}

			h.PickAnother (showInQueue, delegate(Result result) { 

				if (result.IsSuccess) {
					cb_result (new Result<byte[]> (RemotingUtils.EmptyBytes));
				} else {
					cb_result (new Result<byte[]> (result));
				}
			
			});
			break;
		case 184:
			TransportItem songToSetThumbsUp = (TransportItem)_cx.GetObject (r, ref pos);
			Boolean newValue = RemotingUtils.ReadBoolean (r, ref pos);

			h.SetThumbsUp (songToSetThumbsUp, newValue);
			break;
		case 185:
			TransportItem songToThumbsDown = (TransportItem)_cx.GetObject (r, ref pos);

			h.ThumbsDown (songToThumbsDown);
			break;
		case 186:
			TransportItem songToApplyFeedback = (TransportItem)_cx.GetObject (r, ref pos);
			String feedback = RemotingUtils.ReadString (r, ref pos);

			h.Feedback (songToApplyFeedback, feedback);
			break;
		case 187:
			Int32 __listSize183 = RemotingUtils.ReadInteger (r, ref pos);
			IEnumerable<TransportItem> items1 = default(IEnumerable<Zalsabex.Broker.Api.TransportItem>);
			{
				int __size183 = RemotingUtils.ReadInteger (r, ref pos);
				// The elements are collected in a concrete list first and then exposed as the
				// IEnumerable that RemoveItems takes.
				var __tmplist = new List<TransportItem> (Math.Max (0, Math.Min (__size183, r.Length - pos)));
				for (int i = 0; i < __size183; i++) {
					TransportItem _val;
					_val = (TransportItem)_cx.GetObject (r, ref pos);
					if (_val != null) __tmplist.Add (_val);
				}
				items1 = __tmplist;
			}

			h.RemoveItems (items1);
			break;
		case 188:
			// The log text is returned as a single encoded string.
			h.GetLog (delegate(Result<String> result) { 

				if (result.IsSuccess) { using (MemoryStream ms = new MemoryStream ()) {

						RemotingUtils.WriteString (result.Value, ms);

						cb_result (new Result<byte[]> (ms.ToArray ()));
					}
				} else {
					cb_result (new Result<byte[]> (result));
				}
			
			});
			break;
		case 189:
			// One boolean is the only argument; the reply is empty on success.
			Boolean explicitFilterOn = RemotingUtils.ReadBoolean (r, ref pos);

			h.SetExplicitFilter (explicitFilterOn, delegate(Result result) { 

				if (result.IsSuccess) {
					cb_result (new Result<byte[]> (RemotingUtils.EmptyBytes));
				} else {
					cb_result (new Result<byte[]> (result));
				}
			
			});
			break;
		case 190:
			Boolean libraryOnlyMix = RemotingUtils.ReadBoolean (r, ref pos);

			h.SetLibraryOnly (libraryOnlyMix, delegate(Result result) { 

				if (result.IsSuccess) {
					cb_result (new Result<byte[]> (RemotingUtils.EmptyBytes));
				} else {
					cb_result (new Result<byte[]> (result));
				}
			
			});
			break;
		case 191:
			// The query object is encoded through PutObject, like any other object reply.
			h.UpcomingItemsQuery (delegate(Result<Query<TransportItem>> result) { 

				if (result.IsSuccess) { using (MemoryStream ms = new MemoryStream ()) {

						_cx.PutObject (result.Value, ms, false);

						cb_result (new Result<byte[]> (ms.ToArray ()));
					}
				} else {
					cb_result (new Result<byte[]> (result));
				}
			
			});
			break;
		default:
			throw new Zalsabex.Broker.Remoting.MissingMethodException ("unknown method id: " + methodid);
		}
	}
}
