/*
 * Converts four generic edit and info types to and from a tagged binary stream and back into
 * objects for the remoting layer, one adapter class per type. Serialize writes each set member as
 * a field number followed by its value, and ends with a zero field number. Populate reads field
 * numbers until it reaches that zero. It translates each number through the caller's
 * PropertyMapping array to a local id and assigns the matching member. List members are wrapped in
 * a length prefix and carry an element count. Each adapter keeps only the remoting context it is
 * given. None of them supports remote method calls.
 */
using Base;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
namespace Eldelin.Broker.Remoting
{
	/// <summary>
	/// Adapter for EditOptionalRefInfo of Description, whose reference members are written through
	/// the remoting context and whose flags are written as booleans.
	/// </summary>
	public class Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_Description___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
	{
		/// <summary>
		/// Context used to read and write nested objects (GetObject/PutObject); the same instance
		/// serves every call on this adapter.
		/// </summary>
		private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

		public Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_Description___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
		{
			_cx = cx;
		}

		/// <summary>
		/// Builds an empty instance for Populate to fill; oid does not affect the result.
		/// </summary>
		public object Create(long oid)
		{
			return new Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Description>();
		}

		/// <summary>
		/// Reads (field number, value) pairs starting at pos and advances pos past the closing
		/// zero. It only assigns members whose field is present, so members missing from the data
		/// keep their current values rather than being reset. The fields may arrive in any order.
		/// </summary>
		public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
		{
			var h = ((Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Description>)obj);
			int fid;
			// A zero field number ends the object, so zero can never be used as a real field id.
			while ((fid = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
			{
				// The wire field number must be a valid index into props, and props maps it to the
				// local id used in the switch.
				Zalsabex.Broker.Remoting.PropertyMapping prop = props[fid];
				// Cases 1 to 11 must stay in step with the literal tags written by Serialize;
				// renumbering one side without the other makes values land in the wrong member.
				switch (prop.LocalId)
				{
					case 1:
						h.LocalValue = ((Zalsabex.Broker.Api.Description)_cx.GetObject(r, ref pos));
						break;
					case 2:
						h.MetadataValue = ((Zalsabex.Broker.Api.Description)_cx.GetObject(r, ref pos));
						break;
					case 3:
						h.BaseValue = ((Zalsabex.Broker.Api.Description)_cx.GetObject(r, ref pos));
						break;
					case 4:
						h.ClearBaseValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 5:
						h.BasePreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 6:
						// A nullable boolean uses its own reader, so a transmitted false stays
						// distinct from absent (null).
						h.PreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
						break;
					case 7:
						h.EditValue = ((Zalsabex.Broker.Api.Description)_cx.GetObject(r, ref pos));
						break;
					case 8:
						h.Value = ((Zalsabex.Broker.Api.Description)_cx.GetObject(r, ref pos));
						break;
					case 9:
						h.HasLocalLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 10:
						h.HasMetadataLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 11:
						h.HasEditLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
						break;
					// Unknown local ids are stepped over by the mapping itself, so data from a
					// sender with extra fields still parses and pos stays aligned.
					default:
						prop.Skip(r, ref pos);
						break;
				}
			}
		}

		/// <summary>
		/// Writes members in ascending tag order and leaves out null references and false booleans.
		/// A receiver that gets no tag 4 therefore keeps its own ClearBaseValue instead of setting
		/// it to false.
		/// </summary>
		public void Serialize(object obj, Stream stream)
		{
			var h = ((Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Description>)obj);
			// A null reference is encoded by omission; no explicit null marker is written.
			if (h.LocalValue != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
				_cx.PutObject(h.LocalValue, stream, false);
			}
			if (h.MetadataValue != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
				_cx.PutObject(h.MetadataValue, stream, false);
			}
			if (h.BaseValue != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
				_cx.PutObject(h.BaseValue, stream, false);
			}
			// Only true is sent; the written value after the tag is therefore always true for
			// these plain flags.
			if (h.ClearBaseValue)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.ClearBaseValue, stream);
			}
			if (h.BasePreferLocalValue)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.BasePreferLocalValue, stream);
			}
			// Unlike the plain flags, the nullable preference is sent whenever it has a value,
			// including false.
			if (h.PreferLocalValue.HasValue)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.PreferLocalValue, stream);
			}
			if (h.EditValue != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
				_cx.PutObject(h.EditValue, stream, false);
			}
			if (h.Value != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
				_cx.PutObject(h.Value, stream, false);
			}
			if (h.HasLocalLayer)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.HasLocalLayer, stream);
			}
			if (h.HasMetadataLayer)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.HasMetadataLayer, stream);
			}
			if (h.HasEditLayer)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.HasEditLayer, stream);
			}
			// Terminating zero that stops the while loop in Populate; without it the reader would
			// run into whatever follows in the buffer.
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
		}

		/// <summary>
		/// No binding work is needed for this value-only type.
		/// </summary>
		public void Bind(object obj)
		{
		}

		public void Unbind(object obj)
		{
		}

		/// <summary>
		/// The type exposes no callable methods, so every methodid is answered immediately with
		/// Status.NotSupported through the callback.
		/// </summary>
		public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback < byte[] > cb_result)
		{
			cb_result(Base.Status.NotSupported);
		}
	}

}

namespace Eldelin.Broker.Remoting
{
	/// <summary>
	/// Adapter for EditListInfo of CatalogNumber. It has six list members, each written as a
	/// length-prefixed block with a count and elements encoded through the remoting context, plus
	/// boolean and nullable-boolean flags.
	/// </summary>
	public class Eldelin_Broker_Api_EditListInfo__Eldelin_Broker_Api_CatalogNumber___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
	{
		private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

		public Eldelin_Broker_Api_EditListInfo__Eldelin_Broker_Api_CatalogNumber___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
		{
			_cx = cx;
		}

		/// <summary>
		/// Reads a list element count and rejects it before any List is allocated. For example,
		/// with r.Length 100 and pos 90, a count of 50 throws InvalidDataException, while a count
		/// of 10 is accepted. This bounds the pre-sized List capacity by the bytes left in the
		/// buffer.
		/// </summary>
		private static int ReadCount(byte[] r, ref int pos)
		{
			int count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
			// The negative check also covers a corrupted or overflowing integer that decodes below
			// zero.
			if (count < 0 || count > r.Length - pos)
				throw new InvalidDataException("List element count exceeds the remaining data.");
			return count;
		}

		public object Create(long oid)
		{
			return new Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.CatalogNumber>();
		}

		/// <summary>
		/// Same field loop as the optional-ref adapter, except that each list case replaces its
		/// member with a freshly built List instead of appending to an existing one.
		/// </summary>
		public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
		{
			var h = ((Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.CatalogNumber>)obj);
			int fid;
			while ((fid = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
			{
				Zalsabex.Broker.Remoting.PropertyMapping prop = props[fid];
				switch (prop.LocalId)
				{
					case 1:
						// Reads the integer in front of the count and discards it so pos sits on
						// the element count. Serialize opens a length prefix just before writing
						// the count, so each list block here begins with two integers.
						Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
						{
							// cap is both the initial List capacity and the number of elements
							// read. A count of zero yields an empty, non-null list, which differs
							// from the field being absent.
							var cap = ReadCount(r, ref pos);
							h.LocalValues = new System.Collections.Generic.List<Zalsabex.Broker.Api.CatalogNumber>(cap);
							for (int i = 0; i < cap; ++i)
							{
								// Each element is decoded by the context and cast to
								// CatalogNumber; a decoded object of another type makes the cast
								// throw.
								Zalsabex.Broker.Api.CatalogNumber e = ((Zalsabex.Broker.Api.CatalogNumber)_cx.GetObject(r, ref pos));
								h.LocalValues.Add(e);
							}
						}
						break;
					case 2:
						Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
						{
							var cap = ReadCount(r, ref pos);
							h.MetadataValues = new System.Collections.Generic.List<Zalsabex.Broker.Api.CatalogNumber>(cap);
							for (int i = 0; i < cap; ++i)
							{
								Zalsabex.Broker.Api.CatalogNumber e = ((Zalsabex.Broker.Api.CatalogNumber)_cx.GetObject(r, ref pos));
								h.MetadataValues.Add(e);
							}
						}
						break;
					case 3:
						// Same layout as case 1: a discarded prefix integer, a checked count, then
						// that many context-decoded elements.
						Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
						{
							var cap = ReadCount(r, ref pos);
							h.BaseValues = new System.Collections.Generic.List<Zalsabex.Broker.Api.CatalogNumber>(cap);
							for (int i = 0; i < cap; ++i)
							{
								Zalsabex.Broker.Api.CatalogNumber e = ((Zalsabex.Broker.Api.CatalogNumber)_cx.GetObject(r, ref pos));
								h.BaseValues.Add(e);
							}
						}
						break;
					case 4:
						// Plain booleans are read as-is; the sender only emits them when true.
						h.ClearBaseValues = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 5:
						h.BasePreferLocalValues = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 6:
						h.PreferLocalValues = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
						break;
					case 7:
						// AddValues uses the same block layout as the other lists.
						Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
						{
							var cap = ReadCount(r, ref pos);
							h.AddValues = new System.Collections.Generic.List<Zalsabex.Broker.Api.CatalogNumber>(cap);
							for (int i = 0; i < cap; ++i)
							{
								Zalsabex.Broker.Api.CatalogNumber e = ((Zalsabex.Broker.Api.CatalogNumber)_cx.GetObject(r, ref pos));
								h.AddValues.Add(e);
							}
						}
						break;
					case 8:
						// RemoveValues uses the same block layout.
						Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
						{
							var cap = ReadCount(r, ref pos);
							h.RemoveValues = new System.Collections.Generic.List<Zalsabex.Broker.Api.CatalogNumber>(cap);
							for (int i = 0; i < cap; ++i)
							{
								Zalsabex.Broker.Api.CatalogNumber e = ((Zalsabex.Broker.Api.CatalogNumber)_cx.GetObject(r, ref pos));
								h.RemoveValues.Add(e);
							}
						}
						break;
					case 9:
						// Values uses the same block layout.
						Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
						{
							var cap = ReadCount(r, ref pos);
							h.Values = new System.Collections.Generic.List<Zalsabex.Broker.Api.CatalogNumber>(cap);
							for (int i = 0; i < cap; ++i)
							{
								Zalsabex.Broker.Api.CatalogNumber e = ((Zalsabex.Broker.Api.CatalogNumber)_cx.GetObject(r, ref pos));
								h.Values.Add(e);
							}
						}
						break;
					case 10:
						h.HasLocalLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 11:
						h.HasMetadataLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 12:
						h.HasEditLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
						break;
					default:
						// Skipping keeps pos aligned for fields this adapter does not know.
						prop.Skip(r, ref pos);
						break;
				}
			}
		}

		/// <summary>
		/// Writes tags 1 to 12 in ascending order. Null lists are omitted, while an empty list is
		/// still written with a count of 0, so the receiver can tell empty from absent.
		/// </summary>
		public void Serialize(object obj, Stream stream)
		{
			var h = ((Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.CatalogNumber>)obj);
			if (h.LocalValues != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
				// mp marks where the length prefix begins; it must be passed to the matching
				// EndLengthPrefix after the block's contents are written.
				var mp = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
				{
					var cap = h.LocalValues.Count;
					// The count goes first so that Populate can validate it with ReadCount before
					// reading elements.
					Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(cap, stream);
					foreach (var item in h.LocalValues)
					{
						_cx.PutObject(item, stream, false);
					}
				}
				// Closes the prefix opened above; each Begin must be paired with this End in the
				// same branch.
				Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, mp);
			}
			if (h.MetadataValues != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
				var mp = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
				{
					var cap = h.MetadataValues.Count;
					Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(cap, stream);
					foreach (var item in h.MetadataValues)
					{
						_cx.PutObject(item, stream, false);
					}
				}
				Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, mp);
			}
			if (h.BaseValues != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
				var mp = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
				{
					var cap = h.BaseValues.Count;
					Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(cap, stream);
					foreach (var item in h.BaseValues)
					{
						_cx.PutObject(item, stream, false);
					}
				}
				Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, mp);
			}
			// The layer and clear flags from here on follow the same rule: the tag is written only
			// when the flag is true.
			if (h.ClearBaseValues)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.ClearBaseValues, stream);
			}
			if (h.BasePreferLocalValues)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.BasePreferLocalValues, stream);
			}
			// The nullable preference is written whenever it has a value, false included.
			if (h.PreferLocalValues.HasValue)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.PreferLocalValues, stream);
			}
			if (h.AddValues != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
				var mp = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
				{
					var cap = h.AddValues.Count;
					Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(cap, stream);
					foreach (var item in h.AddValues)
					{
						_cx.PutObject(item, stream, false);
					}
				}
				Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, mp);
			}
			if (h.RemoveValues != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
				var mp = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
				{
					var cap = h.RemoveValues.Count;
					Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(cap, stream);
					foreach (var item in h.RemoveValues)
					{
						_cx.PutObject(item, stream, false);
					}
				}
				Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, mp);
			}
			if (h.Values != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
				var mp = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
				{
					var cap = h.Values.Count;
					Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(cap, stream);
					foreach (var item in h.Values)
					{
						_cx.PutObject(item, stream, false);
					}
				}
				Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, mp);
			}
			if (h.HasLocalLayer)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.HasLocalLayer, stream);
			}
			if (h.HasMetadataLayer)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.HasMetadataLayer, stream);
			}
			if (h.HasEditLayer)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.HasEditLayer, stream);
			}
			// Zero terminator that ends this object for Populate.
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
		}

		public void Bind(object obj)
		{
		}

		public void Unbind(object obj)
		{
		}

		/// <summary>
		/// No remote methods; the callback receives NotSupported.
		/// </summary>
		public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback < byte[] > cb_result)
		{
			cb_result(Base.Status.NotSupported);
		}
	}

}

namespace Eldelin.Broker.Remoting
{
	/// <summary>
	/// Adapter for EditOptionalRefInfo of Instrumentation. It uses the same eleven fields and tags
	/// as the Description adapter, differing only in the element type cast on read.
	/// </summary>
	public class Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_Instrumentation___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
	{
		private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

		public Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_Instrumentation___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
		{
			_cx = cx;
		}

		/// <summary>
		/// Returns an empty instance; oid plays no part.
		/// </summary>
		public object Create(long oid)
		{
			return new Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Instrumentation>();
		}

		/// <summary>
		/// Any fields absent from the data leave the corresponding members untouched.
		/// </summary>
		public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
		{
			var h = ((Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Instrumentation>)obj);
			int fid;
			while ((fid = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
			{
				Zalsabex.Broker.Remoting.PropertyMapping prop = props[fid];
				switch (prop.LocalId)
				{
					case 1:
						h.LocalValue = ((Zalsabex.Broker.Api.Instrumentation)_cx.GetObject(r, ref pos));
						break;
					case 2:
						h.MetadataValue = ((Zalsabex.Broker.Api.Instrumentation)_cx.GetObject(r, ref pos));
						break;
					case 3:
						h.BaseValue = ((Zalsabex.Broker.Api.Instrumentation)_cx.GetObject(r, ref pos));
						break;
					case 4:
						h.ClearBaseValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 5:
						h.BasePreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 6:
						h.PreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
						break;
					case 7:
						h.EditValue = ((Zalsabex.Broker.Api.Instrumentation)_cx.GetObject(r, ref pos));
						break;
					case 8:
						h.Value = ((Zalsabex.Broker.Api.Instrumentation)_cx.GetObject(r, ref pos));
						break;
					case 9:
						h.HasLocalLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 10:
						h.HasMetadataLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 11:
						h.HasEditLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
						break;
					// Unmapped ids are skipped through the PropertyMapping so that parsing
					// continues.
					default:
						prop.Skip(r, ref pos);
						break;
				}
			}
		}

		/// <summary>
		/// Null references and false flags are left out. The nullable preference goes out whenever
		/// it has a value.
		/// </summary>
		public void Serialize(object obj, Stream stream)
		{
			var h = ((Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Instrumentation>)obj);
			if (h.LocalValue != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
				_cx.PutObject(h.LocalValue, stream, false);
			}
			if (h.MetadataValue != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
				_cx.PutObject(h.MetadataValue, stream, false);
			}
			if (h.BaseValue != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
				_cx.PutObject(h.BaseValue, stream, false);
			}
			if (h.ClearBaseValue)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.ClearBaseValue, stream);
			}
			if (h.BasePreferLocalValue)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.BasePreferLocalValue, stream);
			}
			if (h.PreferLocalValue.HasValue)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.PreferLocalValue, stream);
			}
			if (h.EditValue != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
				_cx.PutObject(h.EditValue, stream, false);
			}
			if (h.Value != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
				_cx.PutObject(h.Value, stream, false);
			}
			if (h.HasLocalLayer)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.HasLocalLayer, stream);
			}
			if (h.HasMetadataLayer)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.HasMetadataLayer, stream);
			}
			if (h.HasEditLayer)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.HasEditLayer, stream);
			}
			// Terminator matching the Populate loop condition.
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
		}

		public void Bind(object obj)
		{
		}

		public void Unbind(object obj)
		{
		}

		/// <summary>
		/// Calls are rejected with NotSupported.
		/// </summary>
		public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback < byte[] > cb_result)
		{
			cb_result(Base.Status.NotSupported);
		}
	}

}

namespace Eldelin.Broker.Remoting
{
	/// <summary>
	/// Adapter for EditList of long. It carries two flags, two nullable flags and two lists of raw
	/// longs. Its elements go directly through WriteLong and ReadLong rather than through the
	/// remoting context.
	/// </summary>
	public class Eldelin_Broker_Api_EditList__long___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
	{
		private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

		public Eldelin_Broker_Api_EditList__long___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
		{
			_cx = cx;
		}

		/// <summary>
		/// Same bound as the other list adapter: the count must not be negative and must not exceed
		/// the bytes remaining after pos.
		/// </summary>
		private static int ReadCount(byte[] r, ref int pos)
		{
			int count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
			if (count < 0 || count > r.Length - pos)
				throw new InvalidDataException("List element count exceeds the remaining data.");
			return count;
		}

		public object Create(long oid)
		{
			return new Zalsabex.Broker.Api.EditList<long>();
		}

		/// <summary>
		/// Six local ids are handled. As in the other adapters, missing fields keep the values
		/// already on the object.
		/// </summary>
		public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
		{
			var h = ((Zalsabex.Broker.Api.EditList<long>)obj);
			int fid;
			while ((fid = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
			{
				Zalsabex.Broker.Remoting.PropertyMapping prop = props[fid];
				switch (prop.LocalId)
				{
					case 1:
						// Here ClearBaseValue is nullable, unlike the plain boolean of the same
						// name in the info types, so it uses the optional reader.
						h.ClearBaseValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
						break;
					case 2:
						h.ClearEdits = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 3:
						h.PreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
						break;
					case 4:
						h.ClearPreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
						break;
					case 5:
						// Discards the integer that precedes the count, matching the length prefix
						// Serialize opens before writing it.
						Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
						{
							var cap = ReadCount(r, ref pos);
							h.AddValues = new System.Collections.Generic.List<long>(cap);
							for (int i = 0; i < cap; ++i)
							{
								// Elements are read as raw longs without going through the
								// context, and each read advances pos.
								long e = Zalsabex.Broker.Remoting.RemotingUtils.ReadLong(r, ref pos);
								h.AddValues.Add(e);
							}
						}
						break;
					case 6:
						// RemoveValues follows the same layout as AddValues.
						Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
						{
							var cap = ReadCount(r, ref pos);
							h.RemoveValues = new System.Collections.Generic.List<long>(cap);
							for (int i = 0; i < cap; ++i)
							{
								long e = Zalsabex.Broker.Remoting.RemotingUtils.ReadLong(r, ref pos);
								h.RemoveValues.Add(e);
							}
						}
						break;
					default:
						prop.Skip(r, ref pos);
						break;
				}
			}
		}

		/// <summary>
		/// Tags 1 to 6 are written in order. The nullable flags are written when they have a value,
		/// the plain flags only when true, and the lists whenever they are non-null.
		/// </summary>
		public void Serialize(object obj, Stream stream)
		{
			var h = ((Zalsabex.Broker.Api.EditList<long>)obj);
			// A value of false is still sent here, so the receiver can tell an explicit false from
			// unset.
			if (h.ClearBaseValue.HasValue)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.ClearBaseValue, stream);
			}
			if (h.ClearEdits)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.ClearEdits, stream);
			}
			if (h.PreferLocalValue.HasValue)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(h.PreferLocalValue, stream);
			}
			if (h.ClearPreferLocalValue)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(h.ClearPreferLocalValue, stream);
			}
			if (h.AddValues != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
				// The prefix opened here must be closed by EndLengthPrefix after every element is
				// written.
				var mp = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
				{
					var cap = h.AddValues.Count;
					Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(cap, stream);
					foreach (var item in h.AddValues)
					{
						// Each element is written as a raw long, matching ReadLong in Populate.
						Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(item, stream);
					}
				}
				Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, mp);
			}
			if (h.RemoveValues != null)
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
				var mp = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
				{
					var cap = h.RemoveValues.Count;
					Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(cap, stream);
					foreach (var item in h.RemoveValues)
					{
						Zalsabex.Broker.Remoting.RemotingUtils.WriteLong(item, stream);
					}
				}
				Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, mp);
			}
			// Closing zero for the Populate loop.
			Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
		}

		public void Bind(object obj)
		{
		}

		public void Unbind(object obj)
		{
		}

		/// <summary>
		/// EditList exposes no methods, so the callback receives NotSupported.
		/// </summary>
		public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback < byte[] > cb_result)
		{
			cb_result(Base.Status.NotSupported);
		}
	}

}
