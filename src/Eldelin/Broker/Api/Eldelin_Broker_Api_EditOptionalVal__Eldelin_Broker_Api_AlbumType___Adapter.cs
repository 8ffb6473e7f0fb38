using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Msg.Metadata;
using Zalsabex.Broker;
using Zalsabex;
using System.Linq;
using AlbumType = Zalsabex.Broker.Api.AlbumType;
namespace Eldelin.Broker.Api {	public class Eldelin_Broker_Api_EditOptionalVal__Eldelin_Broker_Api_AlbumType___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
		/// <summary>
		/// Kept for the adapter contract; this adapter reads and writes only primitives and never
		/// uses it.
		/// </summary>
		private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
		public Eldelin_Broker_Api_EditOptionalVal__Eldelin_Broker_Api_AlbumType___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
			_cx = cx;
		}
		/// <summary>
		/// The oid is ignored; a new empty value is returned.
		/// </summary>
		public object Create(long oid) {
			return new EditOptionalVal<AlbumType>();	
		}
		/// <summary>
		/// Unlike the reference editors, both clear flags here are tri-state and plain flags are
		/// mixed in, so the tag numbers differ from those adapters.
		/// </summary>
		public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props,
		    object obj, bool initial,
		    byte[] r, ref int pos) {
			EditOptionalVal<AlbumType> h = (EditOptionalVal<AlbumType>) obj;
			int id;
			while ((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
					var p = props[id];
					try {
					switch (p.LocalId) {
					// Start of property: EditOptionalVal.ClearBaseValue
					case 1: {
						h.ClearBaseValue = true ? RemotingUtils.ReadOptionalBoolean(r, ref pos) : (bool?)null;
					}
					break;
						// End of property: EditOptionalVal.ClearBaseValue
					// Start of property: EditOptionalVal.ClearEdits
					case 2: {
						h.ClearEdits = true ? RemotingUtils.ReadBoolean(r, ref pos) : (bool)false;
					}
					break;
						// End of property: EditOptionalVal.ClearEdits
					// Start of property: EditOptionalVal.PreferLocalValue
					case 3: {
						h.PreferLocalValue = true ? RemotingUtils.ReadOptionalBoolean(r, ref pos) : (bool?)null;
					}
					break;
						// End of property: EditOptionalVal.PreferLocalValue
					// Start of property: EditOptionalVal.ClearPreferLocalValue
					case 4: {
						h.ClearPreferLocalValue = true ? RemotingUtils.ReadBoolean(r, ref pos) : (bool)false;
					}
					break;
						// End of property: EditOptionalVal.ClearPreferLocalValue
					// Start of property: EditOptionalVal.EditValue
					case 5: {
						// The enum travels as its underlying int. An int with no defined AlbumType
						// member still converts without error.
						h.EditValue = true ? (AlbumType?)(int?)RemotingUtils.ReadOptionalInteger(r, ref pos) : (AlbumType?)null;
					}
					break;
						// End of property: EditOptionalVal.EditValue
					default: {
						// Unknown tags are skipped through the mapping.
						p.Skip(r, ref pos);
					} break;
					} // switch (p.LocalId)
					}
					catch (System.Exception e) {
						throw new System.Exception("Deserialization failed for \"EditOptionalVal.\"" + p.ClrName, e);
					}
			} // while
		} // Populate

		/// <summary>
		/// Unset optionals and false flags are omitted, so the reader keeps its defaults.
		/// </summary>
		public void Serialize(object obj, Stream stream) {
			var h = (EditOptionalVal<AlbumType>) obj;
					// Start property: EditOptionalVal.ClearBaseValue
				if (h.ClearBaseValue.HasValue) {
					RemotingUtils.WriteFlexInt(1, stream);
						RemotingUtils.WriteOptionalBoolean(h.ClearBaseValue, stream);
				}
				// End property EditOptionalVal.ClearBaseValue
				// Start property: EditOptionalVal.ClearEdits
				if (h.ClearEdits) {
					RemotingUtils.WriteFlexInt(2, stream);
						RemotingUtils.WriteBoolean(h.ClearEdits, stream);
				}
				// End property EditOptionalVal.ClearEdits
				// Start property: EditOptionalVal.PreferLocalValue
				if (h.PreferLocalValue.HasValue) {
					RemotingUtils.WriteFlexInt(3, stream);
						RemotingUtils.WriteOptionalBoolean(h.PreferLocalValue, stream);
				}
				// End property EditOptionalVal.PreferLocalValue
				// Start property: EditOptionalVal.ClearPreferLocalValue
				if (h.ClearPreferLocalValue) {
					RemotingUtils.WriteFlexInt(4, stream);
						RemotingUtils.WriteBoolean(h.ClearPreferLocalValue, stream);
				}
				// End property EditOptionalVal.ClearPreferLocalValue
				// Start property: EditOptionalVal.EditValue
				if (h.EditValue.HasValue) {
					RemotingUtils.WriteFlexInt(5, stream);
						// Only reached with a value present, so the null branch is never taken;
						// the enum is written as its int.
						RemotingUtils.WriteOptionalInteger(h.EditValue.HasValue ? (int?)h.EditValue.Value : null, stream);
				}
				// End property EditOptionalVal.EditValue
			RemotingUtils.WriteFlexInt(0, stream);

		} //    Serialize

		// ITypeAdapter methods

		public void Bind(object obj) {
		}

		public void Unbind(object obj) {
		}

		/// <summary>
		/// No remote methods; every call is answered NotSupported.
		/// </summary>
		public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result) {
				cb_result((Result<byte[]>)Status.NotSupported);
		}

	}
}
