/*
 * Moves a Nag between object and remoting stream: Severity and Url as plain strings, and four
 * string-to-string dictionaries, each written as a length-prefixed block holding a count, then
 * key/value string pairs. Populate walks tag/value pairs until tag 0, translating wire ids through
 * props. Serialize emits non-null fields in local id order before the closing 0. Call always
 * reports NotSupported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_Nag_Adapter : ITypeAdapter {
	readonly IRemotingContext _cx;
	public Zalsabex_Broker_Api_Nag_Adapter(IRemotingContext cx) { _cx = cx; }

	public object Create(long oid) { return new Nag(); }

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		var value = (Nag)obj;
		int id;
		while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			// props is indexed by the wire id, so an id past its end throws
			// IndexOutOfRangeException rather than being skipped.
			var pm = props[id];
			switch (pm.LocalId) {
			case 1:
				value.Severity = RemotingUtils.ReadString(r, ref pos);
				break;
			case 2: {
				// The first integer pairs with the length prefix that Serialize reserves with
				// BeginLengthPrefix and is read only to move pos past it; the second is the entry
				// count.
				RemotingUtils.ReadInteger(r, ref pos);
				var n2 = RemotingUtils.ReadInteger(r, ref pos);
				// Each tag 2 replaces AlertText with a new dictionary rather than merging.
				// Dictionary.Add throws ArgumentException on a repeated key, so the stream must
				// hold distinct keys.
				value.AlertText = new Dictionary<string, string>();
				// A count of 0 yields an empty dictionary, which differs from null: a null
				// dictionary is never sent at all.
				for (int i = 0; i < n2; i++) {
					var _k = RemotingUtils.ReadString(r, ref pos);
					var _v = RemotingUtils.ReadString(r, ref pos);
					value.AlertText.Add( _k, _v );
				}
				break;
			}
			case 3: {
				RemotingUtils.ReadInteger(r, ref pos);
				var n2 = RemotingUtils.ReadInteger(r, ref pos);
				value.PopupTitle = new Dictionary<string, string>();
				for (int i = 0; i < n2; i++) {
					var _k = RemotingUtils.ReadString(r, ref pos);
					var _v = RemotingUtils.ReadString(r, ref pos);
					value.PopupTitle.Add( _k, _v );
				}
				break;
			}
			case 4: {
				RemotingUtils.ReadInteger(r, ref pos);
				var n2 = RemotingUtils.ReadInteger(r, ref pos);
				value.PopupBody = new Dictionary<string, string>();
				for (int i = 0; i < n2; i++) {
					var _k = RemotingUtils.ReadString(r, ref pos);
					var _v = RemotingUtils.ReadString(r, ref pos);
					value.PopupBody.Add( _k, _v );
				}
				break;
			}
			case 5: {
				RemotingUtils.ReadInteger(r, ref pos);
				var n2 = RemotingUtils.ReadInteger(r, ref pos);
				value.ButtonText = new Dictionary<string, string>();
				for (int i = 0; i < n2; i++) {
					var _k = RemotingUtils.ReadString(r, ref pos);
					var _v = RemotingUtils.ReadString(r, ref pos);
					value.ButtonText.Add( _k, _v );
				}
				break;
			}
			case 6:
				value.Url = RemotingUtils.ReadString(r, ref pos);
				break;
			default:
				pm.Skip(r, ref pos);
				break;
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream) {
		var value = (Nag)obj;
		if (value.Severity != null) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(value.Severity, stream);
		}
		if (value.AlertText != null) {
			RemotingUtils.WriteFlexInt(2, stream);
			// BeginLengthPrefix returns a marker that EndLengthPrefix takes after the entries are
			// written, so the two calls must bracket the count and all pairs. For example, two
			// entries give a prefix, the count 2, then key, value, key, value.
			var lenpos = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(value.AlertText.Count, stream);
			// Pairs go out in the dictionary's enumeration order, and Populate adds them back in
			// the order read.
			foreach (var i in value.AlertText) {
				RemotingUtils.WriteString(i.Key, stream);
				RemotingUtils.WriteString(i.Value, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, lenpos);
		}
		if (value.PopupTitle != null) {
			RemotingUtils.WriteFlexInt(3, stream);
			var lenpos = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(value.PopupTitle.Count, stream);
			foreach (var i in value.PopupTitle) {
				RemotingUtils.WriteString(i.Key, stream);
				RemotingUtils.WriteString(i.Value, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, lenpos);
		}
		if (value.PopupBody != null) {
			RemotingUtils.WriteFlexInt(4, stream);
			var lenpos = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(value.PopupBody.Count, stream);
			foreach (var i in value.PopupBody) {
				RemotingUtils.WriteString(i.Key, stream);
				RemotingUtils.WriteString(i.Value, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, lenpos);
		}
		if (value.ButtonText != null) {
			RemotingUtils.WriteFlexInt(5, stream);
			var lenpos = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(value.ButtonText.Count, stream);
			foreach (var i in value.ButtonText) {
				RemotingUtils.WriteString(i.Key, stream);
				RemotingUtils.WriteString(i.Value, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, lenpos);
		}
		if (value.Url != null) {
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteString(value.Url, stream);
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
		cb_result(Status.NotSupported);
	}
}
