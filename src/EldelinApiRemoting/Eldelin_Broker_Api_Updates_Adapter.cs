/*
 * Remotes the updates object. Serialize writes eight fields as numbered tags, sending
 * CurrentVersion and AvailableVersion as nested objects through the context. Call maps method ids
 * 32 to 36 onto the object's update operations. Only id 32 returns data, the change log string;
 * ids 33 to 36 call their method directly and return.
 */
using System.Linq;
using Zalsabex.Broker.Remoting;
public class Eldelin_Broker_Api_Updates_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	public Eldelin_Broker_Api_Updates_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
		_cx = cx;
	}
	public object Create(long oid) {
		return new Eldelin_Broker_Api_Updates_Proxy(_cx, oid);
		
	}
	public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		var hobj = (Eldelin_Broker_Api_Updates_Proxy)obj;
		hobj.Populate(props, initial, r, ref pos);
		
	}
	public void Serialize(object obj, System.IO.Stream stream) {
		var hobj = (Zalsabex.Broker.Api.Updates)obj;
		if (hobj.IsSupported) {
			RemotingUtils.WriteFlexInt(1, stream);
			RemotingUtils.WriteBoolean(hobj.IsSupported, stream);
		}
		
		if (hobj.WasJustUpdated) {
			RemotingUtils.WriteFlexInt(2, stream);
			RemotingUtils.WriteBoolean(hobj.WasJustUpdated, stream);
		}
		
		// Status is an enum sent as its int value under tag 3, and left out when it is zero.
		if (hobj.Status != 0) {
			RemotingUtils.WriteFlexInt(3, stream);
			RemotingUtils.WriteInteger((int)hobj.Status, stream);
		}
		
		// Progress is optional: a null Progress is skipped, and a present one is written with
		// WriteOptionalInteger after tag 4.
		if (hobj.Progress != null) {
			RemotingUtils.WriteFlexInt(4, stream);
			RemotingUtils.WriteOptionalInteger(hobj.Progress, stream);
		}
		
		if (hobj.HasChangeLog) {
			RemotingUtils.WriteFlexInt(5, stream);
			RemotingUtils.WriteBoolean(hobj.HasChangeLog, stream);
		}
		
		if (hobj.CurrentVersion != null) {
			RemotingUtils.WriteFlexInt(6, stream);
			_cx.PutObject(hobj.CurrentVersion, stream);
		}
		
		if (hobj.AvailableVersion != null) {
			RemotingUtils.WriteFlexInt(7, stream);
			_cx.PutObject(hobj.AvailableVersion, stream);
		}
		
		if (hobj.IsDisabled) {
			RemotingUtils.WriteFlexInt(8, stream);
			RemotingUtils.WriteBoolean(hobj.IsDisabled, stream);
		}
		
		RemotingUtils.WriteFlexInt(0, stream);
		
	}
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		var hobj = (Zalsabex.Broker.Api.Updates)obj;
		switch (methodid) {
			case 32:
				{
					hobj.GetChangeLog(result => {
	if (result.IsSuccess) {
			// The change log string is written into a fresh memory stream, and that stream's bytes
			// become the success reply. Failures pass the original result through.
			using (var stream = new System.IO.MemoryStream()) {
				RemotingUtils.WriteString(result.Value, stream);
				cb_result(new Base.Result<byte[]>(stream.ToArray()));
			}
		}
		else {
			cb_result(new Base.Result<byte[]>(result));
			}
		});
		}
		
		break;
		case 33:
		{
			// These cases run synchronously, pass nothing to cb_result and read nothing further
			// from r.
			hobj.CheckForUpdates();
		}
		
		break;
		case 34:
		{
			hobj.DownloadAndInstall();
		}
		
		break;
		case 35:
		{
			hobj.DownloadAndInstallAndRelaunch();
		}
		
		break;
		case 36:
		{
			hobj.Relaunch();
		}
		
		break;
		default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
	}}
}
