/*
 * Converts EditListInfo<AlbumRelationship> objects to and from a tagged binary record, using
 * RemotingUtils for primitive values and the remoting context for each AlbumRelationship element.
 * Create makes an empty instance, and Populate then reads tag/value pairs into it until a zero
 * tag. Incoming tags are looked up in a PropertyMapping table that gives each one a local id, and
 * unknown properties are skipped. Serialize writes the same local ids 1 to 12 in order, leaving
 * out null lists, false flags and an unset nullable flag, then writes a zero tag to end the
 * record. Remote method calls are refused with NotSupported.
 */
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Msg.Metadata;
using Zalsabex.Broker;
using Zalsabex;
using System.Collections.Generic;
using System.Linq;
using AlbumRelationship = Zalsabex.Broker.Api.AlbumRelationship;
namespace Eldelin.Broker.Api {	public class Eldelin_Broker_Api_EditListInfo__Eldelin_Broker_Api_AlbumRelationship___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
		/// <summary>
		/// The context reads list elements in Populate through GetObject and writes them in
		/// Serialize through PutObject.
		/// </summary>
		private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
		public Eldelin_Broker_Api_EditListInfo__Eldelin_Broker_Api_AlbumRelationship___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
			_cx = cx;
		}
		/// <summary>
		/// The new instance is empty, and Populate fills it afterwards. Any property whose tag
		/// never appears in the stream keeps the value the constructor gave it.
		/// </summary>
		public object Create(long oid) {
			return new EditListInfo<AlbumRelationship>();	
		}
		/// <summary>
		/// Caps the initial list capacity at the bytes left in the buffer, so a large count does
		/// not allocate a large list up front. For example, count 1000 with r.Length 50 and pos 40
		/// gives capacity 10, but the loop still reads all 1000 elements. A count of 0 gives
		/// capacity 0, and a negative count throws; the catch in Populate wraps that exception.
		/// </summary>
		private static int ListCapacity(int count, byte[] r, int pos) {
			if (count < 0)
				throw new InvalidDataException("Invalid element count " + count);
			return System.Math.Min(count, System.Math.Max(0, r.Length - pos));
		}
		public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props,
		    object obj, bool initial,
		    byte[] r, ref int pos) {
			EditListInfo<AlbumRelationship> h = (EditListInfo<AlbumRelationship>) obj;
			int id;
			// A zero tag ends the record, matching the final WriteFlexInt(0) in Serialize. Every
			// other tag indexes props, so props must have an entry for each id the sender can
			// write. p.LocalId then chooses the case.
			while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
					var p = props[id];
					try {
					switch (p.LocalId) {
					// Start of property: EditListInfo.LocalValues
					case 1: {
						// The first integer is read and discarded. It sits where Serialize calls
						// BeginLengthPrefix, and the element count a1 comes after it. The a1
						// elements are then read one after another through the context.
						var b1 = true ? RemotingUtils.ReadInteger(r, ref pos) : (int)0;
						var a1 = RemotingUtils.ReadInteger(r, ref pos);
						// Each time this tag appears, a new list is assigned, so a repeated tag
						// replaces the earlier contents instead of adding to them. A count of 0
						// gives an empty list, which differs from null. A null list means
						// Serialize left the tag out.
						h.LocalValues = new List<AlbumRelationship>(ListCapacity(a1, r, pos));
						for (var h1 = 0; h1 < a1; h1++) {
							var c1 = (AlbumRelationship) _cx.GetObject(r, ref pos);
							h.LocalValues.Add(c1);
						}
					}
					break;
						// End of property: EditListInfo.LocalValues
					// Start of property: EditListInfo.MetadataValues
					case 2: {
						var b2 = true ? RemotingUtils.ReadInteger(r, ref pos) : (int)0;
						var a2 = RemotingUtils.ReadInteger(r, ref pos);
						h.MetadataValues = new List<AlbumRelationship>(ListCapacity(a2, r, pos));
						for (var h2 = 0; h2 < a2; h2++) {
							var c2 = (AlbumRelationship) _cx.GetObject(r, ref pos);
							h.MetadataValues.Add(c2);
						}
					}
					break;
						// End of property: EditListInfo.MetadataValues
					// Start of property: EditListInfo.BaseValues
					case 3: {
						var b3 = true ? RemotingUtils.ReadInteger(r, ref pos) : (int)0;
						var a3 = RemotingUtils.ReadInteger(r, ref pos);
						h.BaseValues = new List<AlbumRelationship>(ListCapacity(a3, r, pos));
						for (var h3 = 0; h3 < a3; h3++) {
							var c3 = (AlbumRelationship) _cx.GetObject(r, ref pos);
							h.BaseValues.Add(c3);
						}
					}
					break;
						// End of property: EditListInfo.BaseValues
					// Start of property: EditListInfo.ClearBaseValues
					case 4: {
						h.ClearBaseValues = true ? RemotingUtils.ReadBoolean(r, ref pos) : (bool)false;
					}
					break;
						// End of property: EditListInfo.ClearBaseValues
					// Start of property: EditListInfo.BasePreferLocalValues
					case 5: {
						h.BasePreferLocalValues = true ? RemotingUtils.ReadBoolean(r, ref pos) : (bool)false;
					}
					break;
						// End of property: EditListInfo.BasePreferLocalValues
					// Start of property: EditListInfo.PreferLocalValues
					case 6: {
						// Serialize sends this tag only when the property has a value. If the tag
						// is absent, the property keeps its constructed value.
						h.PreferLocalValues = true ? RemotingUtils.ReadOptionalBoolean(r, ref pos) : (bool?)null;
					}
					break;
						// End of property: EditListInfo.PreferLocalValues
					// Start of property: EditListInfo.AddValues
					case 7: {
						var b4 = true ? RemotingUtils.ReadInteger(r, ref pos) : (int)0;
						var a4 = RemotingUtils.ReadInteger(r, ref pos);
						h.AddValues = new List<AlbumRelationship>(ListCapacity(a4, r, pos));
						for (var h4 = 0; h4 < a4; h4++) {
							var c4 = (AlbumRelationship) _cx.GetObject(r, ref pos);
							h.AddValues.Add(c4);
						}
					}
					break;
						// End of property: EditListInfo.AddValues
					// Start of property: EditListInfo.RemoveValues
					case 8: {
						var b5 = true ? RemotingUtils.ReadInteger(r, ref pos) : (int)0;
						var a5 = RemotingUtils.ReadInteger(r, ref pos);
						h.RemoveValues = new List<AlbumRelationship>(ListCapacity(a5, r, pos));
						for (var h5 = 0; h5 < a5; h5++) {
							var c5 = (AlbumRelationship) _cx.GetObject(r, ref pos);
							h.RemoveValues.Add(c5);
						}
					}
					break;
						// End of property: EditListInfo.RemoveValues
					// Start of property: EditListInfo.Values
					case 9: {
						var b6 = true ? RemotingUtils.ReadInteger(r, ref pos) : (int)0;
						var a6 = RemotingUtils.ReadInteger(r, ref pos);
						h.Values = new List<AlbumRelationship>(ListCapacity(a6, r, pos));
						for (var h6 = 0; h6 < a6; h6++) {
							var c6 = (AlbumRelationship) _cx.GetObject(r, ref pos);
							h.Values.Add(c6);
						}
					}
					break;
						// End of property: EditListInfo.Values
					// Start of property: EditListInfo.HasLocalLayer
					case 10: {
						h.HasLocalLayer = true ? RemotingUtils.ReadBoolean(r, ref pos) : (bool)false;
					}
					break;
						// End of property: EditListInfo.HasLocalLayer
					// Start of property: EditListInfo.HasMetadataLayer
					case 11: {
						h.HasMetadataLayer = true ? RemotingUtils.ReadBoolean(r, ref pos) : (bool)false;
					}
					break;
						// End of property: EditListInfo.HasMetadataLayer
					// Start of property: EditListInfo.HasEditLayer
					case 12: {
						h.HasEditLayer = true ? RemotingUtils.ReadBoolean(r, ref pos) : (bool)false;
					}
					break;
						// End of property: EditListInfo.HasEditLayer
					default: {
						// Skip moves pos past the value of a property this adapter does not
						// decode, so the properties after it still read from the right offset.
						p.Skip(r, ref pos);
					} break;
					} // switch (p.LocalId)
					}
					catch (System.Exception e) {
						// The new exception adds the property's ClrName and keeps the original as
						// the inner exception. This covers bad counts, failed casts and reader
						// errors.
						throw new System.Exception("Deserialization failed for \"EditListInfo.\"" + p.ClrName, e);
					}
			} // while
		} // Populate

		/// <summary>
		/// Unlike Populate, this method writes local ids directly, without going through a mapping
		/// table. Tags appear in ascending order, and each property is written at most once.
		/// </summary>
		public void Serialize(object obj, Stream stream) {
			var h = (EditListInfo<AlbumRelationship>) obj;
					// Start property: EditListInfo.LocalValues
				if (h.LocalValues != null) {
					RemotingUtils.WriteFlexInt(1, stream);
					// The marker returned here is passed to EndLengthPrefix once the elements are
					// written. The pair must enclose both the count and the elements, in that
					// order.
					var plenp1 = RemotingUtils.BeginLengthPrefix(stream);
						// Populate reads this count as a1 and reads exactly that many elements, so
						// the count and the loop below must cover the same list.
						RemotingUtils.WriteInteger(h.LocalValues.Count, stream);
						foreach (var v1 in h.LocalValues) {
							_cx.PutObject(v1, stream, false);
						}
					RemotingUtils.EndLengthPrefix(stream, plenp1);
				}
				// End property EditListInfo.LocalValues
				// Start property: EditListInfo.MetadataValues
				if (h.MetadataValues != null) {
					RemotingUtils.WriteFlexInt(2, stream);
					var plenp2 = RemotingUtils.BeginLengthPrefix(stream);
						RemotingUtils.WriteInteger(h.MetadataValues.Count, stream);
						foreach (var v2 in h.MetadataValues) {
							_cx.PutObject(v2, stream, false);
						}
					RemotingUtils.EndLengthPrefix(stream, plenp2);
				}
				// End property EditListInfo.MetadataValues
				// Start property: EditListInfo.BaseValues
				if (h.BaseValues != null) {
					RemotingUtils.WriteFlexInt(3, stream);
					var plenp3 = RemotingUtils.BeginLengthPrefix(stream);
						RemotingUtils.WriteInteger(h.BaseValues.Count, stream);
						foreach (var v3 in h.BaseValues) {
							_cx.PutObject(v3, stream, false);
						}
					RemotingUtils.EndLengthPrefix(stream, plenp3);
				}
				// End property EditListInfo.BaseValues
				// Start property: EditListInfo.ClearBaseValues
				if (h.ClearBaseValues) {
					// A boolean is written only when it is true. When it is false the tag is left
					// out, and the reader keeps the instance's value, which is false for a freshly
					// created one.
					RemotingUtils.WriteFlexInt(4, stream);
						RemotingUtils.WriteBoolean(h.ClearBaseValues, stream);
				}
				// End property EditListInfo.ClearBaseValues
				// Start property: EditListInfo.BasePreferLocalValues
				if (h.BasePreferLocalValues) {
					RemotingUtils.WriteFlexInt(5, stream);
						RemotingUtils.WriteBoolean(h.BasePreferLocalValues, stream);
				}
				// End property EditListInfo.BasePreferLocalValues
				// Start property: EditListInfo.PreferLocalValues
				if (h.PreferLocalValues.HasValue) {
					// The nullable flag is written only when HasValue is true, so an unset value
					// never goes on the wire.
					RemotingUtils.WriteFlexInt(6, stream);
						RemotingUtils.WriteOptionalBoolean(h.PreferLocalValues, stream);
				}
				// End property EditListInfo.PreferLocalValues
				// Start property: EditListInfo.AddValues
				if (h.AddValues != null) {
					RemotingUtils.WriteFlexInt(7, stream);
					var plenp4 = RemotingUtils.BeginLengthPrefix(stream);
						RemotingUtils.WriteInteger(h.AddValues.Count, stream);
						foreach (var v4 in h.AddValues) {
							_cx.PutObject(v4, stream, false);
						}
					RemotingUtils.EndLengthPrefix(stream, plenp4);
				}
				// End property EditListInfo.AddValues
				// Start property: EditListInfo.RemoveValues
				if (h.RemoveValues != null) {
					RemotingUtils.WriteFlexInt(8, stream);
					var plenp5 = RemotingUtils.BeginLengthPrefix(stream);
						RemotingUtils.WriteInteger(h.RemoveValues.Count, stream);
						foreach (var v5 in h.RemoveValues) {
							_cx.PutObject(v5, stream, false);
						}
					RemotingUtils.EndLengthPrefix(stream, plenp5);
				}
				// End property EditListInfo.RemoveValues
				// Start property: EditListInfo.Values
				if (h.Values != null) {
					RemotingUtils.WriteFlexInt(9, stream);
					var plenp6 = RemotingUtils.BeginLengthPrefix(stream);
						RemotingUtils.WriteInteger(h.Values.Count, stream);
						foreach (var v6 in h.Values) {
							_cx.PutObject(v6, stream, false);
						}
					RemotingUtils.EndLengthPrefix(stream, plenp6);
				}
				// End property EditListInfo.Values
				// Start property: EditListInfo.HasLocalLayer
				if (h.HasLocalLayer) {
					RemotingUtils.WriteFlexInt(10, stream);
						RemotingUtils.WriteBoolean(h.HasLocalLayer, stream);
				}
				// End property EditListInfo.HasLocalLayer
				// Start property: EditListInfo.HasMetadataLayer
				if (h.HasMetadataLayer) {
					RemotingUtils.WriteFlexInt(11, stream);
						RemotingUtils.WriteBoolean(h.HasMetadataLayer, stream);
				}
				// End property EditListInfo.HasMetadataLayer
				// Start property: EditListInfo.HasEditLayer
				if (h.HasEditLayer) {
					RemotingUtils.WriteFlexInt(12, stream);
						RemotingUtils.WriteBoolean(h.HasEditLayer, stream);
				}
				// End property EditListInfo.HasEditLayer
			RemotingUtils.WriteFlexInt(0, stream);

		} //    Serialize

		// ITypeAdapter methods

		public void Bind(object obj) {
		}

		/// <summary>
		/// Like Bind, this method does nothing for this type.
		/// </summary>
		public void Unbind(object obj) {
		}

		/// <summary>
		/// The type exposes no remote methods. Every methodid gets a NotSupported result through
		/// the callback, not an exception.
		/// </summary>
		public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
				cb_result((Result<byte[]>)Status.NotSupported);
		}

	}
}
