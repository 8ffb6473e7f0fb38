/*
 * Serializes a StorageEdit, which names a location by LocationId and carries the StorageCreate
 * settings with nullable flags and rescan delay. Populate reads tag/value pairs until tag 0,
 * translating wire ids through props. Serialize writes each set field under its local id in order,
 * then 0. Tag numbers are shifted from StorageCreate because LocationId takes 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_StorageEdit_Adapter : ITypeAdapter {
	readonly IRemotingContext _cx;
	public Zalsabex_Broker_Api_StorageEdit_Adapter(IRemotingContext cx) { _cx = cx; }

	public object Create(long oid) { return new StorageEdit(); }

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		var value = (StorageEdit)obj;
		int id;
		while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			var pm = props[id];
			switch (pm.LocalId) {
			case 1:
				// A LocationId equal to default(Guid) is never written, so reading leaves
				// LocationId as the object already had it.
				value.LocationId = RemotingUtils.ReadGuid(r, ref pos);
				break;
			case 2:
				value.Location = (FileSystemEntry)_cx.GetObject(r, ref pos);
				break;
			case 3: {
				RemotingUtils.ReadInteger(r, ref pos);
				// The first integer stands for the length prefix Serialize writes and is only
				// stepped over; the second is the string count.
				var n = RemotingUtils.ReadInteger(r, ref pos);
				value.IgnorePatterns = new List<string>(n);
				for (int i = 0; i < n; i++) {
					var _el = RemotingUtils.ReadString(r, ref pos);
					value.IgnorePatterns.Add( _el );
				}
				break;
			}
			case 4:
				// Optional readers and writers pair up: a field written with WriteOptionalBoolean
				// under tag 4 must be read with ReadOptionalBoolean, so changing one side means
				// changing the other.
				value.IgnoreItunes = RemotingUtils.ReadOptionalBoolean(r, ref pos);
				break;
			case 5:
				value.IgnorePlaylists = RemotingUtils.ReadOptionalBoolean(r, ref pos);
				break;
			case 6:
				value.RescanDelay = RemotingUtils.ReadOptionalInteger(r, ref pos);
				break;
			case 7:
				value.RespectBgWorkSchedule = RemotingUtils.ReadOptionalBoolean(r, ref pos);
				break;
			default:
				pm.Skip(r, ref pos);
				break;
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream) {
		var value = (StorageEdit)obj;
		if (value.LocationId != default) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteGuid(value.LocationId, stream);
		}
		if (value.Location != null) {
			RemotingUtils.WriteFlexInt(2, stream);
			_cx.PutObject(value.Location, stream, false);
		}
		if (value.IgnorePatterns != null) {
			RemotingUtils.WriteFlexInt(3, stream);
			var lenpos = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(value.IgnorePatterns.Count, stream);
			foreach (var i in value.IgnorePatterns) {
				RemotingUtils.WriteString(i, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, lenpos);
		}
		// Only null is left out here, so a false flag or a RescanDelay of 0 is still sent, unlike
		// in StorageCreate. For example, IgnoreItunes = false writes tag 4 and its value.
		if (value.IgnoreItunes != null) {
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteOptionalBoolean(value.IgnoreItunes, stream);
		}
		if (value.IgnorePlaylists != null) {
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteOptionalBoolean(value.IgnorePlaylists, stream);
		}
		if (value.RescanDelay != null) {
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteOptionalInteger(value.RescanDelay, stream);
		}
		if (value.RespectBgWorkSchedule != null) {
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteOptionalBoolean(value.RespectBgWorkSchedule, stream);
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
		cb_result(Status.NotSupported);
	}
}
