/*
 * Converts SearchResultEventItem between objects and the broker's keyed wire format, including two
 * string lists, SecondaryLabels and MetaInfo. Serialize writes each non-default property as local
 * id and value, then a 0 key. Populate reads keys up to that 0, maps each through props to a local
 * id, and fills the property. Each list is framed by a length prefix, then an element count, then
 * its strings, and the reader consumes these three parts in that order. Binding does nothing, and
 * remote calls return NotSupported.
 */
using System;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Base;
using System.Collections.Generic;
using System.IO;
public class Eldelin_Broker_Api_SearchResultEventItem_Adapter : ITypeAdapter {
	private readonly IRemotingContext _cx;
	public Eldelin_Broker_Api_SearchResultEventItem_Adapter(IRemotingContext cx) {
		_cx = cx;
	}
	public object Create(long oid) {
		return new SearchResultEventItem();
	}
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
		SearchResultEventItem h = (SearchResultEventItem)obj;
		int k;
		// The loop ends at key 0. Properties not sent keep the object's existing values.
		while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
			PropertyMapping p = props[k];
			switch (p.LocalId) {
			case 1: /* Id */
				h.Id = RemotingUtils.ReadString(r, ref pos);
				break;
			case 2: /* MainLabel */
				h.MainLabel = RemotingUtils.ReadString(r, ref pos);
				break;
			case 3: /* SecondaryLabels */
				// Reads and discards the length prefix written by BeginLengthPrefix, leaving pos
				// at the element count.
				RemotingUtils.ReadInteger(r, ref pos);
				Int32 len_1 = RemotingUtils.ReadInteger(r, ref pos);
				// Capacity is clamped between 0 and the bytes remaining, so a huge or negative
				// count cannot force a large allocation. For example, a count of 1000 with 40
				// bytes left preallocates 40. A negative count gives an empty list because the
				// loop does not run.
				h.SecondaryLabels= new List<String>(Math.Max(0, Math.Min(len_1, r.Length - pos)));
				for (int i_2 = 0; i_2<len_1; ++i_2) {
					String elem_3 = RemotingUtils.ReadString(r, ref pos);
					h.SecondaryLabels.Add(elem_3);
				}
				break;
			case 4: /* IsLibraryItem */
				h.IsLibraryItem = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 5: /* IsFavorite */
				h.IsFavorite = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 6: /* HasImage */
				h.HasImage = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 7: /* IsIdentified */
				h.IsIdentified = RemotingUtils.ReadBoolean(r, ref pos);
				break;
			case 8: /* MetaInfo */
				// Same layout as SecondaryLabels: the prefix is discarded, then the count is read,
				// then that many strings.
				RemotingUtils.ReadInteger(r, ref pos);
				Int32 len_4 = RemotingUtils.ReadInteger(r, ref pos);
				h.MetaInfo= new List<String>(Math.Max(0, Math.Min(len_4, r.Length - pos)));
				for (int i_5 = 0; i_5<len_4; ++i_5) {
					String elem_6 = RemotingUtils.ReadString(r, ref pos);
					h.MetaInfo.Add(elem_6);
				}
				break;
			case 9: /* Type */
				h.Type = RemotingUtils.ReadString(r, ref pos);
				break;
			default:
				// Unknown ids are skipped through the mapping so pos stays aligned.
				p.Skip(r, ref pos);
				break;
			}
		}
	}
	public void Serialize(object obj, Stream stream) {
		SearchResultEventItem h = (SearchResultEventItem)obj;
		if (h.Id != null) {
			RemotingUtils.WriteFlexInt(1, stream); /*Id*/
			RemotingUtils.WriteString(h.Id, stream);
		}
		if (h.MainLabel != null) {
			RemotingUtils.WriteFlexInt(2, stream); /*MainLabel*/
			RemotingUtils.WriteString(h.MainLabel, stream);
		}
		// A null list is omitted. An empty list is still written with count 0 and reads back as an
		// empty list, not null.
		if (h.SecondaryLabels != null) {
			RemotingUtils.WriteFlexInt(3, stream); /*SecondaryLabels*/
			// The returned token is passed to EndLengthPrefix after the count and all strings are
			// written, so the prefix frames exactly that span.
			int lp_7 = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.SecondaryLabels.Count, stream);
			foreach (String elem_8 in h.SecondaryLabels) {
				RemotingUtils.WriteString(elem_8, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, lp_7);
		}
		// Flags are written only when true, so false is conveyed by absence.
		if (h.IsLibraryItem) {
			RemotingUtils.WriteFlexInt(4, stream); /*IsLibraryItem*/
			RemotingUtils.WriteBoolean(h.IsLibraryItem, stream);
		}
		if (h.IsFavorite) {
			RemotingUtils.WriteFlexInt(5, stream); /*IsFavorite*/
			RemotingUtils.WriteBoolean(h.IsFavorite, stream);
		}
		if (h.HasImage) {
			RemotingUtils.WriteFlexInt(6, stream); /*HasImage*/
			RemotingUtils.WriteBoolean(h.HasImage, stream);
		}
		if (h.IsIdentified) {
			RemotingUtils.WriteFlexInt(7, stream); /*IsIdentified*/
			RemotingUtils.WriteBoolean(h.IsIdentified, stream);
		}
		if (h.MetaInfo != null) {
			RemotingUtils.WriteFlexInt(8, stream); /*MetaInfo*/
			int lp_9 = RemotingUtils.BeginLengthPrefix(stream);
			RemotingUtils.WriteInteger(h.MetaInfo.Count, stream);
			foreach (String elem_10 in h.MetaInfo) {
				RemotingUtils.WriteString(elem_10, stream);
			}
			RemotingUtils.EndLengthPrefix(stream, lp_9);
		}
		if (h.Type != null) {
			RemotingUtils.WriteFlexInt(9, stream); /*Type*/
			RemotingUtils.WriteString(h.Type, stream);
		}
		// Terminator key that ends Populate's loop.
		RemotingUtils.WriteFlexInt(0, stream);
	}
	public void Bind(object obj) {}
	public void Unbind(object obj) {}
	public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
		cb_result(Base.Status.NotSupported);
	}
}
