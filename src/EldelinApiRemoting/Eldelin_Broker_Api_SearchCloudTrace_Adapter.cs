/*
 * Maps SearchCloudTrace between objects and the broker's keyed wire format. It carries eight
 * scalar timing and cache fields and six nested SearchCloudTypeTrace values. Serialize emits only
 * non-default properties as local id plus value and closes with a 0 key. Populate consumes keys
 * until that 0, resolves each through props to a local id, and assigns the field. Nested traces
 * are handed to the remoting context, which writes them with PutObject and reads them back with
 * GetObject. Binding is a no-op, and every remote call returns NotSupported.
 */
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Base;
using System.IO;
public class Eldelin_Broker_Api_SearchCloudTrace_Adapter : ITypeAdapter {
	/// <summary>
	/// Remoting context used to write and read the nested trace objects.
	/// </summary>
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_SearchCloudTrace_Adapter(IRemotingContext cx) {
		_cx = cx;
	}
	public object Create(long oid) {
		return new SearchCloudTrace();
	}
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		SearchCloudTrace h = (SearchCloudTrace)obj;
		int k;
		// Reading stops at the 0 key. Fields not sent keep the values of the object from Create,
		// such as 0 or false.
		while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			PropertyMapping p = props[k];
			// Dispatch is on the mapped LocalId rather than the raw key k, so k serves only as an
			// index into props.
			switch (p.LocalId) {
			case 1: /* RequestedSize */
				h.RequestedSize = RemotingUtils.ReadLong(r, ref pos);
				break;
			case 2: /* TotalRequestTimeInMs */
				h.TotalRequestTimeInMs = RemotingUtils.ReadLong(r, ref pos);
				break;
			case 3: /* ElasticInternalTimeMs */
				h.ElasticInternalTimeMs = RemotingUtils.ReadLong(r, ref pos);
				break;
			case 4: /* ElasticResultParsingMs */
				h.ElasticResultParsingMs = RemotingUtils.ReadLong(r, ref pos);
				break;
			case 5: /* MetadataFetchingMs */
				h.MetadataFetchingMs = RemotingUtils.ReadLong(r, ref pos);
				break;
			case 6: /* ResultBuildingMs */
				h.ResultBuildingMs = RemotingUtils.ReadLong(r, ref pos);
				break;
			case 7: /* IsCacheHit */
				h.IsCacheHit = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 8: /* CacheResponseTimeMs */
				h.CacheResponseTimeMs = RemotingUtils.ReadLong(r, ref pos);
				break;
			case 9: /* TrackTrace */
				// The object returned by the context is cast to SearchCloudTypeTrace. An object of
				// any other type would throw InvalidCastException here.
				h.TrackTrace = (SearchCloudTypeTrace)_cx.GetObject(r, ref pos);
				break;
			case 10: /* AlbumTrace */
				h.AlbumTrace = (SearchCloudTypeTrace)_cx.GetObject(r, ref pos);
				break;
			case 11: /* PerformerTrace */
				h.PerformerTrace = (SearchCloudTypeTrace)_cx.GetObject(r, ref pos);
				break;
			case 12: /* ComposerTrace */
				h.ComposerTrace = (SearchCloudTypeTrace)_cx.GetObject(r, ref pos);
				break;
			case 13: /* WorkTrace */
				h.WorkTrace = (SearchCloudTypeTrace)_cx.GetObject(r, ref pos);
				break;
			case 14: /* GenreTrace */
				h.GenreTrace = (SearchCloudTypeTrace)_cx.GetObject(r, ref pos);
				break;
			default:
				// Unrecognised ids are skipped through the mapping so the read position stays in
				// step.
				p.Skip(r, ref pos);
				break;
			}
		}
	}
	public void Serialize(object obj, Stream stream) {
		SearchCloudTrace h = (SearchCloudTrace)obj;
		// Zero counts as absent. A timing of 0 ms is not written and reads back as the default 0,
		// so the round trip still gives the same value.
		if (h.RequestedSize != 0) {
			RemotingUtils.WriteFlexInt(1, stream); /*RequestedSize*/
			RemotingUtils.WriteLong(h.RequestedSize, stream);
		}
		if (h.TotalRequestTimeInMs != 0) {
			RemotingUtils.WriteFlexInt(2, stream); /*TotalRequestTimeInMs*/
			RemotingUtils.WriteLong(h.TotalRequestTimeInMs, stream);
		}
		if (h.ElasticInternalTimeMs != 0) {
			RemotingUtils.WriteFlexInt(3, stream); /*ElasticInternalTimeMs*/
			RemotingUtils.WriteLong(h.ElasticInternalTimeMs, stream);
		}
		if (h.ElasticResultParsingMs != 0) {
			RemotingUtils.WriteFlexInt(4, stream); /*ElasticResultParsingMs*/
			RemotingUtils.WriteLong(h.ElasticResultParsingMs, stream);
		}
		if (h.MetadataFetchingMs != 0) {
			RemotingUtils.WriteFlexInt(5, stream); /*MetadataFetchingMs*/
			RemotingUtils.WriteLong(h.MetadataFetchingMs, stream);
		}
		if (h.ResultBuildingMs != 0) {
			RemotingUtils.WriteFlexInt(6, stream); /*ResultBuildingMs*/
			RemotingUtils.WriteLong(h.ResultBuildingMs, stream);
		}
		// Only a true IsCacheHit is sent; false is conveyed by omission.
		if (h.IsCacheHit) {
			RemotingUtils.WriteFlexInt(7, stream); /*IsCacheHit*/
			RemotingUtils.WriteBoolean(h.IsCacheHit, stream);
		}
		if (h.CacheResponseTimeMs != 0) {
			RemotingUtils.WriteFlexInt(8, stream); /*CacheResponseTimeMs*/
			RemotingUtils.WriteLong(h.CacheResponseTimeMs, stream);
		}
		// A null nested trace writes nothing, so on the reading side that property is left as it
		// was.
		if (h.TrackTrace != null) {
			RemotingUtils.WriteFlexInt(9, stream); /*TrackTrace*/
			_cx.PutObject(h.TrackTrace, stream,false);
		}
		if (h.AlbumTrace != null) {
			RemotingUtils.WriteFlexInt(10, stream); /*AlbumTrace*/
			_cx.PutObject(h.AlbumTrace, stream,false);
		}
		if (h.PerformerTrace != null) {
			RemotingUtils.WriteFlexInt(11, stream); /*PerformerTrace*/
			_cx.PutObject(h.PerformerTrace, stream,false);
		}
		if (h.ComposerTrace != null) {
			RemotingUtils.WriteFlexInt(12, stream); /*ComposerTrace*/
			_cx.PutObject(h.ComposerTrace, stream,false);
		}
		if (h.WorkTrace != null) {
			RemotingUtils.WriteFlexInt(13, stream); /*WorkTrace*/
			_cx.PutObject(h.WorkTrace, stream,false);
		}
		if (h.GenreTrace != null) {
			RemotingUtils.WriteFlexInt(14, stream); /*GenreTrace*/
			_cx.PutObject(h.GenreTrace, stream,false);
		}
		// Terminator key that ends Populate's loop.
		RemotingUtils.WriteFlexInt(0, stream);
	}
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	/// <summary>
	/// Any method id is rejected through the callback with NotSupported, and nothing is read from
	/// args.
	/// </summary>
	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		cb_result(Base.Status.NotSupported);
	}
}
