using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Msg.Metadata;
using Zalsabex.Broker;
using Zalsabex;
using System.Linq;
using AlbumLite = Zalsabex.Broker.Api.AlbumLite;
namespace Eldelin.Broker.Api {	public class Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_AlbumLite___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
		/// <summary>
		/// Remoting context used to read and write the AlbumLite references.
		/// </summary>
		private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
		public Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_AlbumLite___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
			_cx = cx;
		}
		/// <summary>
		/// The oid is ignored; a new, empty record is returned and then filled by Populate.
		/// </summary>
		public object Create(long oid) {
			return new EditOptionalRefInfo<AlbumLite>();	
		}
		/// <summary>
		/// Reads tagged properties until a zero tag, mapping each tag through props to a LocalId. A
		/// tag outside props throws before the try, so that error carries no property name.
		/// </summary>
		public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props,
		    object obj, bool initial,
		    byte[] r, ref int pos) {
			EditOptionalRefInfo<AlbumLite> h = (EditOptionalRefInfo<AlbumLite>) obj;
			int id;
			while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
					var p = props[id];
					try {
					switch (p.LocalId) {
					// Start of property: EditOptionalRefInfo.LocalValue
					case 1: {
						// Each reference is decoded by the context and cast; a wrong type fails
						// the cast and is wrapped below.
						h.LocalValue = (AlbumLite) _cx.GetObject(r, ref pos);
					}
					break;
						// End of property: EditOptionalRefInfo.LocalValue
					// Start of property: EditOptionalRefInfo.MetadataValue
					case 2: {
						h.MetadataValue = (AlbumLite) _cx.GetObject(r, ref pos);
					}
					break;
						// End of property: EditOptionalRefInfo.MetadataValue
					// Start of property: EditOptionalRefInfo.BaseValue
					case 3: {
						h.BaseValue = (AlbumLite) _cx.GetObject(r, ref pos);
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
						// Null is never sent, so a read always yields a set value; absence leaves
						// the field as it was.
						h.PreferLocalValue = true ? RemotingUtils.ReadOptionalBoolean(r, ref pos) : (bool?)null;
					}
					break;
						// End of property: EditOptionalRefInfo.PreferLocalValue
					// Start of property: EditOptionalRefInfo.EditValue
					case 7: {
						h.EditValue = (AlbumLite) _cx.GetObject(r, ref pos);
					}
					break;
						// End of property: EditOptionalRefInfo.EditValue
					// Start of property: EditOptionalRefInfo.Value
					case 8: {
						h.Value = (AlbumLite) _cx.GetObject(r, ref pos);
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
						// Properties this side does not know are skipped by the mapping, keeping
						// older readers compatible.
						p.Skip(r, ref pos);
					} break;
					} // switch (p.LocalId)
					}
					catch (System.Exception e) {
						// Keeps the original failure as the inner exception and adds the property
						// name.
						throw new System.Exception("Deserialization failed for \"EditOptionalRefInfo.\"" + p.ClrName, e);
					}
			} // while
		} // Populate

		/// <summary>
		/// Null references, false flags and an unset PreferLocalValue are left out, so the reader
		/// keeps its defaults. Tag numbers here must match the case numbers in Populate.
		/// </summary>
		public void Serialize(object obj, Stream stream) {
			var h = (EditOptionalRefInfo<AlbumLite>) obj;
					// Start property: EditOptionalRefInfo.LocalValue
				if (h.LocalValue != null) {
					RemotingUtils.WriteFlexInt(1, stream);
					// Written without a length prefix, unlike the list adapter, so skipping relies
					// on the mapping knowing the shape.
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
						// The payload is always true, since false is never written.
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
		/// Exposes no remote methods; every call reports NotSupported.
		/// </summary>
		public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
				cb_result((Result<byte[]>)Status.NotSupported);
		}

	}
}
