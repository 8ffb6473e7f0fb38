/*
 * Maps a StorageCreate to and from the tagged remoting stream. Location goes through the remoting
 * context's GetObject and PutObject instead of a plain value reader. IgnorePatterns is a
 * length-prefixed block of a count followed by strings, and the other fields are booleans and an
 * integer. Reading stops at tag 0 and routes each wire id through props to a local field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_StorageCreate_Adapter : ITypeAdapter {
	readonly IRemotingContext _cx;
	public Zalsabex_Broker_Api_StorageCreate_Adapter(IRemotingContext cx) { _cx = cx; }

	public object Create(long oid) { return new StorageCreate(); }

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		var value = (StorageCreate)obj;
		int id;
		while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			var pm = props[id];
			switch (pm.LocalId) {
			case 1:
				// GetObject's result is cast to FileSystemEntry, so any other type at this
				// position throws InvalidCastException.
				value.Location = (FileSystemEntry)_cx.GetObject(r, ref pos);
				break;
			case 2: {
				RemotingUtils.ReadInteger(r, ref pos);
				var n = RemotingUtils.ReadInteger(r, ref pos);
				// n also sets the list's capacity; a negative count makes the List constructor
				// throw ArgumentOutOfRangeException.
				value.IgnorePatterns = new List<string>(n);
				for (int i = 0; i < n; i++) {
					var _el = RemotingUtils.ReadString(r, ref pos);
					value.IgnorePatterns.Add( _el );
				}
				break;
			}
			case 3:
				value.IgnoreItunes = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 4:
				value.IgnorePlaylists = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 5:
				value.RescanDelay = RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 6:
				value.RespectBgWorkSchedule = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			default:
				pm.Skip(r, ref pos);
				break;
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream) {
		var value = (StorageCreate)obj;
		if (value.Location != null) {
			RemotingUtils.WriteFlexInt(1, stream);
			// Location is written through the context rather than RemotingUtils, matching the
			// _cx.GetObject call that reads it back in Populate.
			_cx.PutObject(value.Location, stream, false);
		}
		if (value.IgnorePatterns != null) {
			RemotingUtils.WriteFlexInt(2, stream);
			var lenpos = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(value.IgnorePatterns.Count, stream);
			foreach (var i in value.IgnorePatterns) {
				RemotingUtils.WriteString(i, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, lenpos);
		}
		// False booleans and a RescanDelay of 0 are not written, so on reading those fields keep
		// the object's own value; a new object from Create keeps its defaults.
		if (value.IgnoreItunes) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteBoolean(value.IgnoreItunes, stream);
		}
		if (value.IgnorePlaylists) {
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteBoolean(value.IgnorePlaylists, stream);
		}
		if (value.RescanDelay != default) {
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteInteger(value.RescanDelay, stream);
		}
		if (value.RespectBgWorkSchedule) {
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteBoolean(value.RespectBgWorkSchedule, stream);
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
		cb_result(Status.NotSupported);
	}
}
