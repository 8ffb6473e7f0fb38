/*
 * Converts PublishSearchEventParameters to and from the broker's keyed wire format. Serialize
 * writes each non-default property as its local id followed by its value, then a 0 key. Populate
 * reads keys until that 0, maps each key through the props table to a local id, and assigns the
 * matching property. Binding does nothing, and every remote method call is answered with
 * NotSupported.
 */
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Base;
using System.IO;
public class Eldelin_Broker_Api_PublishSearchEventParameters_Adapter : ITypeAdapter {
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_PublishSearchEventParameters_Adapter(IRemotingContext cx) {
		_cx = cx;
	}
	public object Create(long oid) {
		return new PublishSearchEventParameters();
	}
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		PublishSearchEventParameters h = (PublishSearchEventParameters)obj;
		int k;
		// A 0 key ends the property list. Properties absent from the stream keep whatever values
		// the object already had.
		while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			// Wire keys only index props, and the switch dispatches on LocalId. The peer's key
			// numbering may therefore differ from the ids 1 to 7 used here.
			PropertyMapping p = props[k];
			switch (p.LocalId) {
			case 1: /* SelectedPosition */
				h.SelectedPosition = RemotingUtils.ReadOptionalInteger(r, ref pos);
				break;
			case 2: /* SelectedType */
				h.SelectedType = RemotingUtils.ReadString(r, ref pos);
				break;
			case 3: /* InteractionTimeInMs */
				h.InteractionTimeInMs = RemotingUtils.ReadLong(r, ref pos);
				break;
			case 4: /* Source */
				h.Source = RemotingUtils.ReadString(r, ref pos);
				break;
			case 5: /* Filter */
				h.Filter = RemotingUtils.ReadString(r, ref pos);
				break;
			case 6: /* OnlyLibrary */
				h.OnlyLibrary = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 7: /* TargetPage */
				h.TargetPage = RemotingUtils.ReadString(r, ref pos);
				break;
			default:
				// Unrecognised local ids are stepped over with the mapping's own Skip, so pos
				// stays aligned for the next key.
				p.Skip(r, ref pos);
				break;
			}
		}
	}
	public void Serialize(object obj, Stream stream) {
		PublishSearchEventParameters h = (PublishSearchEventParameters)obj;
		// A null string, a null position, a zero time and a false OnlyLibrary are left out
		// entirely, and the reader keeps its defaults for them.
		if (h.SelectedPosition != null) {
			RemotingUtils.WriteFlexInt(1, stream); /*SelectedPosition*/
			RemotingUtils.WriteOptionalInteger(h.SelectedPosition, stream);
		}
		if (h.SelectedType != null) {
			RemotingUtils.WriteFlexInt(2, stream); /*SelectedType*/
			RemotingUtils.WriteString(h.SelectedType, stream);
		}
		if (h.InteractionTimeInMs != 0) {
			RemotingUtils.WriteFlexInt(3, stream); /*InteractionTimeInMs*/
			RemotingUtils.WriteLong(h.InteractionTimeInMs, stream);
		}
		if (h.Source != null) {
			RemotingUtils.WriteFlexInt(4, stream); /*Source*/
			RemotingUtils.WriteString(h.Source, stream);
		}
		if (h.Filter != null) {
			RemotingUtils.WriteFlexInt(5, stream); /*Filter*/
			RemotingUtils.WriteString(h.Filter, stream);
		}
		if (h.OnlyLibrary) {
			RemotingUtils.WriteFlexInt(6, stream); /*OnlyLibrary*/
			RemotingUtils.WriteBoolean(h.OnlyLibrary, stream);
		}
		if (h.TargetPage != null) {
			RemotingUtils.WriteFlexInt(7, stream); /*TargetPage*/
			RemotingUtils.WriteString(h.TargetPage, stream);
		}
		// Terminating 0 key that Populate's loop waits for.
		RemotingUtils.WriteFlexInt(0, stream);
	}
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		cb_result(Base.Status.NotSupported);
	}
}
