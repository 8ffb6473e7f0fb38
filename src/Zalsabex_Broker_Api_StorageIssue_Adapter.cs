/*
 * Converts a StorageIssue to and from the tagged remoting stream: strings for key, label, vendor,
 * model and file system type, two enums carried as integers, a boolean, and a nullable size and
 * read-only flag. Populate loops over tag/value pairs until tag 0, mapping wire ids through props
 * and skipping unknown ones. Serialize omits unset fields and writes tag 0 last.
 */
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_StorageIssue_Adapter : ITypeAdapter {
	readonly IRemotingContext _cx;
	public Zalsabex_Broker_Api_StorageIssue_Adapter(IRemotingContext cx) { _cx = cx; }

	public object Create(long oid) { return new StorageIssue(); }

	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		var value = (StorageIssue)obj;
		int id;
		while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			var pm = props[id];
			switch (pm.LocalId) {
			case 1:
				value.IssueKey = RemotingUtils.ReadString(r, ref pos);
				break;
			case 2:
				// The integer is cast straight to StorageIssueKind; C# enum casts do not check
				// range, so a value outside the declared members is stored as is.
				value.Kind = (StorageIssueKind)RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 3:
				value.Tier = (StorageIssueTier)RemotingUtils.ReadInteger(r, ref pos);
				break;
			case 4:
				value.IsInternalDrive = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 5:
				value.Label = RemotingUtils.ReadString(r, ref pos);
				break;
			case 6:
				value.Vendor = RemotingUtils.ReadString(r, ref pos);
				break;
			case 7:
				value.Model = RemotingUtils.ReadString(r, ref pos);
				break;
			case 8:
				// SizeBytes and MountableReadOnly use the optional readers, matching
				// WriteOptionalLong and WriteOptionalBoolean in Serialize.
				value.SizeBytes = RemotingUtils.ReadOptionalLong(r, ref pos);
				break;
			case 9:
				value.MountableReadOnly = RemotingUtils.ReadOptionalBoolean(r, ref pos);
				break;
			case 10:
				value.FsType = RemotingUtils.ReadString(r, ref pos);
				break;
			default:
				pm.Skip(r, ref pos);
				break;
			}
		}
	}

	public void Serialize(object obj, System.IO.Stream stream) {
		var value = (StorageIssue)obj;
		if (value.IssueKey != null) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteString(value.IssueKey, stream);
		}
		// Kind and Tier equal to their enum default (numeric 0) are not sent, so a reader leaves
		// them at the object's current value.
		if (value.Kind != default) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteInteger((int)value.Kind, stream);
		}
		if (value.Tier != default) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteInteger((int)value.Tier, stream);
		}
		// IsInternalDrive is sent only when true; false travels as an absent tag 4.
		if (value.IsInternalDrive) {
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteBoolean(value.IsInternalDrive, stream);
		}
		if (value.Label != null) {
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteString(value.Label, stream);
		}
		if (value.Vendor != null) {
			RemotingUtils.WriteFlexInt(6, stream);
			RemotingUtils.WriteString(value.Vendor, stream);
		}
		if (value.Model != null) {
			RemotingUtils.WriteFlexInt(7, stream);
			RemotingUtils.WriteString(value.Model, stream);
		}
		// The nullable fields are omitted only when null, so a SizeBytes of 0 is still written
		// with tag 8.
		if (value.SizeBytes != null) {
			RemotingUtils.WriteFlexInt(8, stream);
			RemotingUtils.WriteOptionalLong(value.SizeBytes, stream);
		}
		if (value.MountableReadOnly != null) {
			RemotingUtils.WriteFlexInt(9, stream);
			RemotingUtils.WriteOptionalBoolean(value.MountableReadOnly, stream);
		}
		if (value.FsType != null) {
			RemotingUtils.WriteFlexInt(10, stream);
			RemotingUtils.WriteString(value.FsType, stream);
		}
		RemotingUtils.WriteFlexInt(0, stream);
	}

	public void Bind(object obj) { }
	public void Unbind(object obj) { }
	public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
		cb_result(Status.NotSupported);
	}
}
