using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Msg.Metadata;
using Zalsabex.Broker;
using Zalsabex;
using System.Linq;
namespace Eldelin.Broker.Api {	public class Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_PerformanceGrouping___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
		/// <summary>
		/// Remoting context that resolves the PerformanceGrouping references on read and write.
		/// </summary>
		private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
		public Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_PerformanceGrouping___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
			_cx = cx;
		}
		/// <summary>
		/// Ignores the oid and returns a new empty record for Populate to fill.
		/// </summary>
		public object Create(long oid) {
			return new EditOptionalRefInfo<PerformanceGrouping>();	
		}
		/// <summary>
		/// Reads tagged properties until a zero tag. Each tag is translated through props to a
		/// LocalId, so wire numbering and local numbering may differ. A tag outside props throws
		/// before the try and is not wrapped.
		/// </summary>
		public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props,
		    object obj, bool initial,
		    byte[] r, ref int pos) {
			EditOptionalRefInfo<PerformanceGrouping> h = (EditOptionalRefInfo<PerformanceGrouping>) obj;
			int id;
			while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
					var p = props[id];
					try {
					switch (p.LocalId) {
					// Start of property: EditOptionalRefInfo.LocalValue
					case 1: {
						// The context decodes the reference, and the cast throws if the wire holds
						// another type.
						h.LocalValue = (PerformanceGrouping) _cx.GetObject(r, ref pos);
					}
					break;
						// End of property: EditOptionalRefInfo.LocalValue
					// Start of property: EditOptionalRefInfo.MetadataValue
					case 2: {
						h.MetadataValue = (PerformanceGrouping) _cx.GetObject(r, ref pos);
					}
					break;
						// End of property: EditOptionalRefInfo.MetadataValue
					// Start of property: EditOptionalRefInfo.BaseValue
					case 3: {
						h.BaseValue = (PerformanceGrouping) _cx.GetObject(r, ref pos);
					}
					break;
						// End of property: EditOptionalRefInfo.BaseValue
					// Start of property: EditOptionalRefInfo.ClearBaseValue
					case 4: {
						h.ClearBaseValue = true ? RemotingUtils.ReadBoolean(r, ref pos) : (bool)false;
					}
					break;
						// End of property: EditOptionalRefInfo.ClearBaseValue
					// Start of property: EditOptionalRefInfo.BasePreferLocalValue
					case 5: {
						h.BasePreferLocalValue = true ? RemotingUtils.ReadBoolean(r, ref pos) : (bool)false;
					}
					break;
						// End of property: EditOptionalRefInfo.BasePreferLocalValue
					// Start of property: EditOptionalRefInfo.PreferLocalValue
					case 6: {
						// Only set values are ever sent, so null arises just from the default when
						// the tag is absent.
						h.PreferLocalValue = true ? RemotingUtils.ReadOptionalBoolean(r, ref pos) : (bool?)null;
					}
					break;
						// End of property: EditOptionalRefInfo.PreferLocalValue
					// Start of property: EditOptionalRefInfo.EditValue
					case 7: {
						h.EditValue = (PerformanceGrouping) _cx.GetObject(r, ref pos);
					}
					break;
						// End of property: EditOptionalRefInfo.EditValue
					// Start of property: EditOptionalRefInfo.Value
					case 8: {
						h.Value = (PerformanceGrouping) _cx.GetObject(r, ref pos);
					}
					break;
						// End of property: EditOptionalRefInfo.Value
					// Start of property: EditOptionalRefInfo.HasLocalLayer
					case 9: {
						h.HasLocalLayer = true ? RemotingUtils.ReadBoolean(r, ref pos) : (bool)false;
					}
					break;
						// End of property: EditOptionalRefInfo.HasLocalLayer
					// Start of property: EditOptionalRefInfo.HasMetadataLayer
					case 10: {
						h.HasMetadataLayer = true ? RemotingUtils.ReadBoolean(r, ref pos) : (bool)false;
					}
					break;
						// End of property: EditOptionalRefInfo.HasMetadataLayer
					// Start of property: EditOptionalRefInfo.HasEditLayer
					case 11: {
						h.HasEditLayer = true ? RemotingUtils.ReadBoolean(r, ref pos) : (bool)false;
					}
					break;
						// End of property: EditOptionalRefInfo.HasEditLayer
					default: {
						// Unknown tags are skipped through the mapping, not treated as errors.
						p.Skip(r, ref pos);
					} break;
					} // switch (p.LocalId)
					}
					catch (System.Exception e) {
						// Adds the property name to the failure and keeps the cause as the inner
						// exception.
						throw new System.Exception("Deserialization failed for \"EditOptionalRefInfo.\"" + p.ClrName, e);
					}
			} // while
		} // Populate

		/// <summary>
		/// Emits only non-default members: non-null references, true flags and a set
		/// PreferLocalValue. Omitted members keep their defaults on the reader. The tags must match
		/// Populate's cases.
		/// </summary>
		public void Serialize(object obj, Stream stream) {
			var h = (EditOptionalRefInfo<PerformanceGrouping>) obj;
					// Start property: EditOptionalRefInfo.LocalValue
				if (h.LocalValue != null) {
					RemotingUtils.WriteFlexInt(1, stream);
					// No length prefix is written around the object, so the context's own encoding
					// must be self-delimiting.
					_cx.PutObject(h.LocalValue, stream, false);
				}
				// End property EditOptionalRefInfo.LocalValue
				// Start property: EditOptionalRefInfo.MetadataValue
				if (h.MetadataValue != null) {
					RemotingUtils.WriteFlexInt(2, stream);
					_cx.PutObject(h.MetadataValue, stream, false);
				}
				// End property EditOptionalRefInfo.MetadataValue
				// Start property: EditOptionalRefInfo.BaseValue
				if (h.BaseValue != null) {
					RemotingUtils.WriteFlexInt(3, stream);
					_cx.PutObject(h.BaseValue, stream, false);
				}
				// End property EditOptionalRefInfo.BaseValue
				// Start property: EditOptionalRefInfo.ClearBaseValue
				if (h.ClearBaseValue) {
					RemotingUtils.WriteFlexInt(4, stream);
						// The payload is always true here, because false is never sent.
						RemotingUtils.WriteBoolean(h.ClearBaseValue, stream);
				}
				// End property EditOptionalRefInfo.ClearBaseValue
				// Start property: EditOptionalRefInfo.BasePreferLocalValue
				if (h.BasePreferLocalValue) {
					RemotingUtils.WriteFlexInt(5, stream);
						RemotingUtils.WriteBoolean(h.BasePreferLocalValue, stream);
				}
				// End property EditOptionalRefInfo.BasePreferLocalValue
				// Start property: EditOptionalRefInfo.PreferLocalValue
				if (h.PreferLocalValue.HasValue) {
					RemotingUtils.WriteFlexInt(6, stream);
						RemotingUtils.WriteOptionalBoolean(h.PreferLocalValue, stream);
				}
				// End property EditOptionalRefInfo.PreferLocalValue
				// Start property: EditOptionalRefInfo.EditValue
				if (h.EditValue != null) {
					RemotingUtils.WriteFlexInt(7, stream);
					_cx.PutObject(h.EditValue, stream, false);
				}
				// End property EditOptionalRefInfo.EditValue
				// Start property: EditOptionalRefInfo.Value
				if (h.Value != null) {
					RemotingUtils.WriteFlexInt(8, stream);
					_cx.PutObject(h.Value, stream, false);
				}
				// End property EditOptionalRefInfo.Value
				// Start property: EditOptionalRefInfo.HasLocalLayer
				if (h.HasLocalLayer) {
					RemotingUtils.WriteFlexInt(9, stream);
						RemotingUtils.WriteBoolean(h.HasLocalLayer, stream);
				}
				// End property EditOptionalRefInfo.HasLocalLayer
				// Start property: EditOptionalRefInfo.HasMetadataLayer
				if (h.HasMetadataLayer) {
					RemotingUtils.WriteFlexInt(10, stream);
						RemotingUtils.WriteBoolean(h.HasMetadataLayer, stream);
				}
				// End property EditOptionalRefInfo.HasMetadataLayer
				// Start property: EditOptionalRefInfo.HasEditLayer
				if (h.HasEditLayer) {
					RemotingUtils.WriteFlexInt(11, stream);
						RemotingUtils.WriteBoolean(h.HasEditLayer, stream);
				}
				// End property EditOptionalRefInfo.HasEditLayer
			RemotingUtils.WriteFlexInt(0, stream);

		} //    Serialize

		// ITypeAdapter methods

		public void Bind(object obj) {
		}

		public void Unbind(object obj) {
		}

		/// <summary>
		/// This record has no callable methods; every request gets NotSupported.
		/// </summary>
		public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
				cb_result((Result<byte[]>)Status.NotSupported);
		}

	}
}
