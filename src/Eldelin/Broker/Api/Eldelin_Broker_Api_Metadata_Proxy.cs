/*
 * Serves as the client side of a remote metadata service, with one method per remote operation.
 * Each call posts a delegate that serializes its arguments into a MemoryStream and sends the bytes
 * through the remoting context under a fixed method number. The delegate then decodes the reply
 * and posts a Result to the caller's callback on the ClientContext it was given. One boolean
 * property arrives through Populate, which clears before filling on updates, and
 * SupportsGetStreamingWorkLites reads it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Base;

namespace Eldelin.Broker.Api
{
	public class Eldelin_Broker_Api_Metadata_Proxy : SharedObject<Eldelin_Broker_Api_Metadata_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Metadata
	{
		private readonly IRemotingContext _cx;
		private readonly long _oid;

		internal Eldelin_Broker_Api_Metadata_Proxy(IRemotingContext cx, long oid)
		{
			_cx = cx;
			_oid = oid;
		}

		protected override Eldelin_Broker_Api_Metadata_Proxy Copy()
		{
			Eldelin_Broker_Api_Metadata_Proxy cl_this = (Eldelin_Broker_Api_Metadata_Proxy) MemberwiseClone();
			return cl_this;
		}

		IRemotingContext IReferenceTypeProxy.Context
		{
			get { return _cx; }
		}

		long IReferenceTypeProxy.ObjectId
		{
			get { return _oid; }
		}

		private bool _backing__Eldelin_Broker_Api_Metadata_supportsgetstreamingworklites;

		internal void Reset()
		{
			 _backing__Eldelin_Broker_Api_Metadata_supportsgetstreamingworklites = false;
		}

		internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
		{
			// On an update the flag is reset to false first, so an update that omits property 1
			// turns it off.
			if(!initial) { WriteBarrier(false); Reset(); }
			int gf_id;
			// Ids are read until a zero terminator, and each id must be a valid index into props.
			while((gf_id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
				PropertyMapping gf_pm = props[gf_id];
				switch(gf_pm.LocalId) {
				case 1:
				{ 
					Eldelin_Broker_Api_Metadata_Proxy gf_self = this;
					bool gf_val;
					gf_val = RemotingUtils.ReadBoolean(r, ref pos);
					gf_self._backing__Eldelin_Broker_Api_Metadata_supportsgetstreamingworklites = gf_val;
				} 
				break;
				default:
					gf_pm.Skip(r, ref pos);
					break;
				}
			}
			if(!initial) {
			}
		}

		/// <summary>
		/// There are no event cases, so any event id throws MissingEventException.
		/// </summary>
		void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
		{
			switch(eid) {
			default:
				throw new MissingEventException("unknown event id: " + eid);
			}
		}

		/// <summary>
		/// tocs and files are each enumerated twice, first by Count() and then by foreach, so each
		/// must yield the same items both times for the written count to match the elements.
		/// </summary>
		void Zalsabex.Broker.Api.Metadata.AutomaticSearch(IEnumerable<IList<int>> tocs, IEnumerable<IDictionary<string,string>> files, ResultCallback<MetadataSearchResult> cb_result)
		{
			Post(delegate(ClientContext clientcx) {
				using (System.IO.MemoryStream gf_mem = new System.IO.MemoryStream()) {
					// Each list is framed by BeginLengthPrefix and EndLengthPrefix using the
					// marker the begin call returned, with inner frames closed before outer ones.
					// For tocs [[1,2],[3]] the stream holds: outer prefix, 2, inner prefix, 2, 1,
					// 2, inner end, inner prefix, 1, 3, inner end, outer end.
					int gf_l1 = RemotingUtils.BeginLengthPrefix(gf_mem);
					RemotingUtils.WriteInteger(tocs.Count(), gf_mem);
					foreach (IList<int> gf_v1 in tocs) {
						int gf_l2 = RemotingUtils.BeginLengthPrefix(gf_mem);
						RemotingUtils.WriteInteger(gf_v1.Count, gf_mem);
						foreach (int gf_v2 in gf_v1) {
							RemotingUtils.WriteInteger(gf_v2, gf_mem);
						}
						RemotingUtils.EndLengthPrefix(gf_mem, gf_l2);
					}
					RemotingUtils.EndLengthPrefix(gf_mem, gf_l1);
					int gf_l3 = RemotingUtils.BeginLengthPrefix(gf_mem);
					RemotingUtils.WriteInteger(files.Count(), gf_mem);
					// A dictionary is written as its count, then a key string and a value string
					// for each pair, in the dictionary's own enumeration order.
					foreach (IDictionary<string,string> gf_v3 in files) {
						int gf_l4 = RemotingUtils.BeginLengthPrefix(gf_mem);
						RemotingUtils.WriteInteger(gf_v3.Count, gf_mem);
						foreach (KeyValuePair<string,string> gf_v4 in gf_v3) {
							RemotingUtils.WriteString(gf_v4.Key, gf_mem);
							RemotingUtils.WriteString(gf_v4.Value, gf_mem);
						}
						RemotingUtils.EndLengthPrefix(gf_mem, gf_l4);
					}
					RemotingUtils.EndLengthPrefix(gf_mem, gf_l3);
					// The number 848 selects the remote operation. A successful reply holds one
					// object, decoded by GetObject from position 0.
					_cx.CallMethod(_oid, 848, gf_mem.ToArray(), delegate(Result<byte[]> result) {
						if (result.IsSuccess) {
							int gf_pos = 0;
	byte[] gf_buf = result.Value;
	MetadataSearchResult ret = (MetadataSearchResult) _cx.GetObject(gf_buf, ref gf_pos);
							// If cb_result is null, the outcome is dropped whether the call
							// succeeded or failed. Otherwise the callback runs on clientcx, not on
							// the thread that delivered the reply.
							if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<MetadataSearchResult>(ret)); });
						} else {
							// On failure, the result is cast to Result and wrapped, which passes
							// the failure on with no value.
							if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<MetadataSearchResult>((Result) result)); });
						}
					});
				}
			});
		}

		void Zalsabex.Broker.Api.Metadata.UserSearch(string album, string artist, ResultCallback<MetadataSearchResult> cb_result)
		{
			Post(delegate(ClientContext clientcx) {
				using (System.IO.MemoryStream gf_mem = new System.IO.MemoryStream()) {
					// Album is written before artist, and the receiving side depends on that
					// order.
					RemotingUtils.WriteString(album, gf_mem);
					RemotingUtils.WriteString(artist, gf_mem);
					_cx.CallMethod(_oid, 849, gf_mem.ToArray(), delegate(Result<byte[]> result) {
						if (result.IsSuccess) {
							int gf_pos = 0;
	byte[] gf_buf = result.Value;
	MetadataSearchResult ret = (MetadataSearchResult) _cx.GetObject(gf_buf, ref gf_pos);
							if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<MetadataSearchResult>(ret)); });
						} else {
							if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<MetadataSearchResult>((Result) result)); });
						}
					});
				}
			});
		}

		void Zalsabex.Broker.Api.Metadata.GetMatchingEditions(long albumid, IEnumerable<IDictionary<string,string>> files, ResultCallback<IList<MatchingEdition>> cb_result)
		{
			Post(delegate(ClientContext clientcx) {
				using (System.IO.MemoryStream gf_mem = new System.IO.MemoryStream()) {
					// The album id goes first as a long, then the files list framed the same way
					// as in AutomaticSearch.
					RemotingUtils.WriteLong(albumid, gf_mem);
					int gf_l1 = RemotingUtils.BeginLengthPrefix(gf_mem);
					RemotingUtils.WriteInteger(files.Count(), gf_mem);
					foreach (IDictionary<string,string> gf_v1 in files) {
						int gf_l2 = RemotingUtils.BeginLengthPrefix(gf_mem);
						RemotingUtils.WriteInteger(gf_v1.Count, gf_mem);
						foreach (KeyValuePair<string,string> gf_v2 in gf_v1) {
							RemotingUtils.WriteString(gf_v2.Key, gf_mem);
							RemotingUtils.WriteString(gf_v2.Value, gf_mem);
						}
						RemotingUtils.EndLengthPrefix(gf_mem, gf_l2);
					}
					RemotingUtils.EndLengthPrefix(gf_mem, gf_l1);
					_cx.CallMethod(_oid, 850, gf_mem.ToArray(), delegate(Result<byte[]> result) {
						if (result.IsSuccess) {
							int gf_pos = 0;
	byte[] gf_buf = result.Value;
	// The reply's first integer is read and discarded. The second is the element count, which
	// sizes the list and bounds the loop, so a count of 0 yields an empty list.
	RemotingUtils.ReadInteger(gf_buf, ref gf_pos);
	int gf_n_1 = (int) RemotingUtils.ReadInteger(gf_buf, ref gf_pos);
	IList<MatchingEdition> ret = new List<MatchingEdition>(gf_n_1);
	for (int gf_i_1 = 0; gf_i_1 < gf_n_1; gf_i_1++) { 
	MatchingEdition gf_t_1 = (MatchingEdition) _cx.GetObject(gf_buf, ref gf_pos);
	ret.Add(gf_t_1);
	}
							if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<IList<MatchingEdition>>(ret)); });
						} else {
							if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<IList<MatchingEdition>>((Result) result)); });
						}
					});
				}
			});
		}

		void Zalsabex.Broker.Api.Metadata.GetStreamingWorkLites(IEnumerable<long> workids, ResultCallback<IList<WorkLite>> cb_result)
		{
			Post(delegate(ClientContext clientcx) {
				using (System.IO.MemoryStream gf_mem = new System.IO.MemoryStream()) {
					int gf_l1 = RemotingUtils.BeginLengthPrefix(gf_mem);
					// workids is counted and then enumerated, and each id is written as a long
					// inside one length-prefixed frame.
					RemotingUtils.WriteInteger(workids.Count(), gf_mem);
					foreach (long gf_v1 in workids) {
						RemotingUtils.WriteLong(gf_v1, gf_mem);
					}
					RemotingUtils.EndLengthPrefix(gf_mem, gf_l1);
					_cx.CallMethod(_oid, 851, gf_mem.ToArray(), delegate(Result<byte[]> result) {
						if (result.IsSuccess) {
							int gf_pos = 0;
	byte[] gf_buf = result.Value;
	// As in GetMatchingEditions, the first integer is discarded and the second gives the number of
	// WorkLite objects to decode.
	RemotingUtils.ReadInteger(gf_buf, ref gf_pos);
	int gf_n_1 = (int) RemotingUtils.ReadInteger(gf_buf, ref gf_pos);
	IList<WorkLite> ret = new List<WorkLite>(gf_n_1);
	for (int gf_i_1 = 0; gf_i_1 < gf_n_1; gf_i_1++) { 
	WorkLite gf_t_1 = (WorkLite) _cx.GetObject(gf_buf, ref gf_pos);
	ret.Add(gf_t_1);
	}
							if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<IList<WorkLite>>(ret)); });
						} else {
							if (cb_result != null) clientcx.Post(delegate() { cb_result(new Result<IList<WorkLite>>((Result) result)); });
						}
					});
				}
			});
		}

		bool Zalsabex.Broker.Api.Metadata.SupportsGetStreamingWorkLites
		{
			get
			{
				// Returns whatever the latest Populate stored, which is false until a stream
				// supplies property 1.
				return Read((self) => self._backing__Eldelin_Broker_Api_Metadata_supportsgetstreamingworklites);
			}
		}
	}
}
