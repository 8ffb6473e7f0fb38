/*
 * Translates a peer's wire ids for types, properties, methods and events into the ids of locally
 * registered descriptors. Local TypeDescriptors are registered first with
 * TypeMappingHelper.RegisterType. The peer's type, method and event definitions then arrive as
 * byte payloads and are matched by name, trying the name as sent and then its NormalizeWireName
 * form. Each matched type gets a PropertyMapping array keyed by local type id, and
 * PropertyMapping.Skip steps the read position past one value of a given wire type. The file also
 * holds marker attributes, remoting exceptions, a client context bound to a thread type, and test
 * helpers that make callers wait while unresponsiveness is simulated.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Base;
using Eldelin;
using Zalsabex.Concurrency;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Zalsabex.Broker.Remoting
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public class ByValAttribute : Attribute
	{
		public ByValAttribute() { }
	}

	[AttributeUsage(AttributeTargets.Interface, Inherited = false, AllowMultiple = false)]
	public class ByRefAttribute : Attribute
	{
		public ByRefAttribute() { }
	}

	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public class InlineAttribute : Attribute
	{
		public InlineAttribute() { }
	}

	/// <summary>
	/// Immutable record of a local type. RegisterType indexes it by Type and by Name, and
	/// DefineType finds it by the name the peer sends.
	/// </summary>
	public sealed class TypeDescriptor
	{
		private readonly int _id;
		private readonly string _name;
		private readonly Type _type;
		private readonly MemberDescriptor[] _methods;
		private readonly MemberDescriptor[] _events;
		private readonly PropertyDescriptor[] _properties;
		private readonly RemotingStrategy _strategy;
		private readonly TypePersistence _persistence;
		private readonly ITypeAdapter _adapter;

		public TypeDescriptor(int typeid
		                      , RemotingStrategy strategy
		                      , TypePersistence persistence
		                      , string typename
		                      , Type type
		                      , MemberDescriptor[] methods
		                      , MemberDescriptor[] events
		                      , PropertyDescriptor[] properties
		                      , ITypeAdapter adapter
		                     )
		{
			_id = typeid;
			_strategy = strategy;
			_persistence = persistence;
			_name = typename;
			_type = type;
			_methods = methods;
			_events = events;
			_properties = properties;
			_adapter = adapter;
		}

		public int Id { get { return _id; } }
		public string Name { get { return _name; } }
		public Type Type { get { return _type; } }
		public MemberDescriptor[] Methods { get { return _methods; } }
		public MemberDescriptor[] Events { get { return _events; } }
		public PropertyDescriptor[] Properties { get { return _properties; } }
		public RemotingStrategy RemotingStrategy { get { return _strategy; } }
		public TypePersistence Persistence { get { return _persistence; } }
		public ITypeAdapter TypeAdapter { get { return _adapter; } }
	}

	public class MemberDescriptor
	{
		public MemberDescriptor(int id, string name)
		{
			Id = id;
			Name = name;
		}

		public int    Id   { get; private set; }
		public string Name { get; private set; }

		public static readonly MemberDescriptor[] EmptyArray = Array.Empty<MemberDescriptor>();
	}

	public class PropertyDescriptor
	{
		public PropertyDescriptor(int id, string name, PropertyType type)
		{
			Id = id;
			Name = name;
			Type = type;
		}

		public int          Id   { get; private set; }
		public string       Name { get; private set; }
		public PropertyType Type { get; private set; }

		public static readonly PropertyDescriptor[] EmptyArray = Array.Empty<PropertyDescriptor>();
	}


	/// <summary>
	/// One entry per wire property of a remote type; LocalId -1 marks a property the local type
	/// lacks, while Type still says how to read or skip its value.
	/// </summary>
	public struct PropertyMapping
	{
		public readonly int          LocalId;
		public readonly PropertyType Type;
		// The property's name as the peer sent it: adapters name it when a value fails to read.
		public readonly string       ClrName;

		public PropertyMapping(int localid, PropertyType type, string clrname = null)
		{
			LocalId = localid;
			Type    = type;
			ClrName = clrname;
		}

		/// <summary>
		/// Advances pos past one value of this mapping's wire type, calling the matching reader and
		/// discarding its result; nullable types use the Optional readers and Message is read as a
		/// byte array. Any PropertyType without a case here throws InvalidOperationException.
		/// </summary>
		public void Skip(byte[] r, ref int pos)
		{
			switch (Type)
			{
				case PropertyType.Int:
				case PropertyType.Enum:
					RemotingUtils.ReadInteger(r, ref pos); break;

				case PropertyType.NullableInt:
				case PropertyType.NullableEnum:
					RemotingUtils.ReadOptionalInteger(r, ref pos); break;

				case PropertyType.Long: RemotingUtils.ReadLong(r, ref pos); break;
				case PropertyType.NullableLong: RemotingUtils.ReadOptionalLong(r, ref pos); break;

				case PropertyType.Bool: RemotingUtils.ReadBoolean(r, ref pos); break;
				case PropertyType.NullableBool: RemotingUtils.ReadOptionalBoolean(r, ref pos); break;

				case PropertyType.Guid: RemotingUtils.ReadGuid(r, ref pos); break;
				case PropertyType.NullableGuid: RemotingUtils.ReadOptionalGuid(r, ref pos); break;

				case PropertyType.Sooid: RemotingUtils.ReadSooid(r, ref pos); break;
				case PropertyType.NullableSooid: RemotingUtils.ReadOptionalSooid(r, ref pos); break;

				case PropertyType.Double: RemotingUtils.ReadDouble(r, ref pos); break;
				case PropertyType.NullableDouble: RemotingUtils.ReadOptionalDouble(r, ref pos); break;

				case PropertyType.Float: RemotingUtils.ReadFloat(r, ref pos); break;
				case PropertyType.NullableFloat: RemotingUtils.ReadOptionalFloat(r, ref pos); break;

				case PropertyType.Char: RemotingUtils.ReadChar(r, ref pos); break;
				case PropertyType.NullableChar: RemotingUtils.ReadOptionalChar(r, ref pos); break;

				case PropertyType.DateTime: RemotingUtils.ReadDateTime(r, ref pos); break;
				case PropertyType.NullableDateTime: RemotingUtils.ReadOptionalDateTime(r, ref pos); break;

				case PropertyType.String: RemotingUtils.ReadString(r, ref pos); break;
				case PropertyType.ByteArray: RemotingUtils.ReadByteArray(r, ref pos); break;
				case PropertyType.Message: RemotingUtils.ReadByteArray(r, ref pos); break;
				case PropertyType.Object:
				{
					// Only flags 1 carries a body: an integer, then a byte count and that many
					// bytes. For example flags 1, then an int, then 12 moves pos past the flags,
					// both ints and 12 more bytes; any other flags value consumes nothing further.
					var flags = RemotingUtils.ReadLong(r, ref pos);
					if (flags == 1)
					{
						RemotingUtils.ReadInteger(r, ref pos);
						var nbytes = RemotingUtils.ReadInteger(r, ref pos);
						pos += nbytes;
					}
					break;
				}
				case PropertyType.LengthPrefixed:
				{
					// The length integer is read first, then that many bytes are stepped over
					// without being read.
					var len = RemotingUtils.ReadInteger(r, ref pos);
					pos += len;
					break;
				}
				default: throw new InvalidOperationException("unknown enum value: " + Type.ToString());
			}
		}
	}

	public class RemotingException : Exception
	{
		public RemotingException(string s) : base(s) {}
	}

	public class MissingEventException : RemotingException
	{
		public MissingEventException(string s) : base(s) {}
	}

	public class MissingMethodException : RemotingException
	{
		public MissingMethodException(string s) : base(s) {}
	}

	public class MalformedStreamException : RemotingException
	{
		public MalformedStreamException(string s) : base(s) {}
	}

	/// <summary>
	/// Keeps two sets of tables: _registered_* built from local descriptors, and _remote_* keyed by
	/// the peer's ids. Methods and events are indexed by name across all registered types, so a
	/// name registered twice keeps the id from the last registration.
	/// </summary>
	internal class TypeMappingHelper
	{
		/// <summary>
		/// Payload layout: flex-int remote type id, type name, flex-int property count, then a name
		/// and an integer PropertyType for each property.
		/// </summary>
		public void DefineType(byte[] r)
		{
			int pos = 0;
			int typeid = RemotingUtils.ReadFlexInt(r, ref pos);
			string typename = RemotingUtils.ReadString(r, ref pos);
			int numprops = RemotingUtils.ReadFlexInt(r, ref pos);
			// Property i of the wire order lands in slot i + 1; slot 0 is never filled here and
			// keeps the struct's default.
			var props = new PropertyMapping[numprops + 1];

			TypeDescriptor tdesc;
			if (_registered_type_names.TryGetValue(typename, out tdesc) ||
				_registered_type_names.TryGetValue(NormalizeWireName(typename), out tdesc))
			{
				_remote_types[typeid] = tdesc;
			}
			else
			{
				// An unmatched type's name is kept for GetUnknownTypeName, and the method returns
				// before reading its property list, so no mapping is stored for it.
				_unknown_typenames[typeid] = typename;
				Debug.WriteWarning("[remoting] missing local type {0}", typename);
				return;
			}

			// Each wire property is matched against the descriptor's property names, as sent or
			// normalized.
			for (int i = 0; i < numprops; ++i)
			{
				string propname = RemotingUtils.ReadString(r, ref pos);
				PropertyType proptype = (PropertyType)RemotingUtils.ReadInteger(r, ref pos);
				bool foundprop = false;
				string normalizedprop = NormalizeWireName(propname);
				foreach (var pdesc in tdesc.Properties)
				{
					if (propname == pdesc.Name || normalizedprop == pdesc.Name)
					{
						props[i + 1] = new PropertyMapping(pdesc.Id, proptype, pdesc.Name);
						foundprop = true;
						break;
					}
				}

				if (!foundprop)
				{
					Debug.WriteWarning("[remoting] missing property {0} on type {1}"
					                   , propname
					                   , typename
					                  );
					props[i + 1] = new PropertyMapping(-1, proptype, propname);
				}
			}

			// Keyed by local type id, so a second definition of the same local type under another
			// remote id replaces this mapping.
			_property_mappings[tdesc.Id] = props;
		}

		private readonly Dictionary<Type, TypeDescriptor> _registered_types = new Dictionary<Type, TypeDescriptor>();
		private readonly Dictionary<string, TypeDescriptor> _registered_type_names = new Dictionary<string, TypeDescriptor>();
		private readonly Dictionary<string, int> _registered_method_names = new Dictionary<string, int>();
		private readonly Dictionary<string, int> _registered_event_names = new Dictionary<string, int>();
		private readonly Dictionary<int, string> _registered_events = new Dictionary<int, string>();
		private readonly Dictionary<int, string> _registered_methods = new Dictionary<int, string>();
		private readonly Dictionary<int, PropertyMapping[]> _property_mappings = new Dictionary<int, PropertyMapping[]>();

		private readonly Dictionary<int, TypeDescriptor> _remote_types = new Dictionary<int, TypeDescriptor>();
		private readonly Dictionary<int, int> _remote_methods = new Dictionary<int, int>();
		private readonly Dictionary<int, int> _remote_events = new Dictionary<int, int>();
		private readonly Dictionary<int, string> _unknown_typenames = new Dictionary<int, string>();
		private readonly Dictionary<int, string> _remote_method_names = new Dictionary<int, string>();
		private readonly Dictionary<int, string> _remote_event_names = new Dictionary<int, string>();

		// Matches "Zalsabex." followed by one of a few well-known type names,
		// when it is not part of a longer dotted name.
		private static readonly Regex _pinned_zalsabex_wirenames =
			new Regex(@"(?<![\w.])Zalsabex\.(NullDate|YearRange)(?!\w)");

		/// <summary>
		/// Rewrites every "Zalsabex.Broker." to "Eldelin.Broker.", then maps a standalone
		/// "Zalsabex.NullDate" or "Zalsabex.YearRange" to the Eldelin prefix. For example
		/// "List&lt;Zalsabex.YearRange&gt;" becomes "List&lt;Eldelin.YearRange&gt;" because "&lt;"
		/// is neither a word character nor a dot, while "A.Zalsabex.NullDate" and
		/// "Zalsabex.NullDates" stay unchanged. Null returns null.
		/// </summary>
		internal static string NormalizeWireName(string name)
		{
			if (name == null)
				return null;
			return _pinned_zalsabex_wirenames.Replace(name.Replace("Zalsabex.Broker.", "Eldelin.Broker."),
				match => "Eldelin." + match.Groups[1].Value);
		}

		/// <summary>
		/// The remote name is stored before matching, so GetRemoteMethodName can report it even
		/// when no local method matches; unmatched ids get no entry, and GetLocalMethodId then
		/// throws for them.
		/// </summary>
		public void DefineMethod(byte[] r)
		{
			int pos = 0;
			int mid = RemotingUtils.ReadFlexInt(r, ref pos);
			string mname = RemotingUtils.ReadString(r, ref pos);
			_remote_method_names[mid] = mname;
			int lmid;
			if (_registered_method_names.TryGetValue(mname, out lmid) ||
				_registered_method_names.TryGetValue(NormalizeWireName(mname), out lmid))
			{
				_remote_methods[mid] = lmid;
			}
			else
			{
				Debug.WriteWarning("[remoting] local method not found: '" + mname + "'");
			}
		}

		public void DefineEvent(byte[] r)
		{
			int pos = 0;
			int eid = RemotingUtils.ReadFlexInt(r, ref pos);
			string ename = RemotingUtils.ReadString(r, ref pos);
			_remote_event_names[eid] = ename;
			int leid;
			if (_registered_event_names.TryGetValue(ename, out leid) ||
				_registered_event_names.TryGetValue(NormalizeWireName(ename), out leid))
			{
				_remote_events[eid] = leid;
			}
			else
			{
				Debug.WriteWarning("[remoting] local event not found: '" + ename + "'");
			}
		}

		public bool TryGetType(Type t, out TypeDescriptor desc)
		{
			return _registered_types.TryGetValue(t, out desc);
		}

		/// <summary>
		/// Turns a missing remote id into MissingMethodException naming that id, instead of
		/// KeyNotFoundException.
		/// </summary>
		public int GetLocalMethodId(int remotemethodid)
		{
			try
			{
				return _remote_methods[remotemethodid];
			}
			catch (KeyNotFoundException)
			{
				throw new MissingMethodException("unknown method id " + remotemethodid.ToString());
			}
		}

		/// <summary>
		/// Same as GetLocalMethodId, raising MissingEventException for ids DefineEvent did not map.
		/// </summary>
		public int GetLocalEventId(int remoteeventid)
		{
			try
			{
				return _remote_events[remoteeventid];
			}
			catch (KeyNotFoundException)
			{
				throw new MissingEventException("unknown event id " + remoteeventid.ToString());
			}
		}

		/// <summary>
		/// Indexes the local table directly, so an unregistered id throws KeyNotFoundException;
		/// GetMethodName behaves the same.
		/// </summary>
		public string GetEventName(int eid)
		{
			return _registered_events[eid];
		}

		public string GetMethodName(int mid)
		{
			return _registered_methods[mid];
		}

		/// <summary>
		/// Returns a placeholder rather than throwing, so it can be used in messages about ids the
		/// peer never defined.
		/// </summary>
		public string GetRemoteMethodName(int remotemethodid)
		{
			string name;
			if (_remote_method_names.TryGetValue(remotemethodid, out name))
				return name;
			return "<unknown method>";
		}

		public string GetRemoteEventName(int remoteeventid)
		{
			string name;
			if (_remote_event_names.TryGetValue(remoteeventid, out name))
				return name;
			return "<unknown event>";
		}

		/// <summary>
		/// Throws KeyNotFoundException unless DefineType recorded this id as unmatched.
		/// </summary>
		public string GetUnknownTypeName(int remotetypeid)
		{
			return _unknown_typenames[remotetypeid];
		}

		/// <summary>
		/// Returns null both for ids never defined and for ids whose name matched no local type.
		/// </summary>
		public TypeDescriptor GetTypeByRemoteTypeId(int typeid)
		{
			TypeDescriptor tdesc;
			if (_remote_types.TryGetValue(typeid, out tdesc))
			{
				return tdesc;
			}
			return null;
		}

		/// <summary>
		/// Must run before the peer's definitions arrive: the Define methods consult these tables
		/// only when called, and earlier remote ids are not revisited. Registering the same Type or
		/// Name again overwrites the entry.
		/// </summary>
		public void RegisterType(TypeDescriptor tdesc)
		{
			_registered_types[tdesc.Type] = tdesc;
			_registered_type_names[tdesc.Name] = tdesc;
			foreach (var mdesc in tdesc.Methods)
			{
				_registered_method_names[mdesc.Name] = mdesc.Id;
				_registered_methods[mdesc.Id] = mdesc.Name;
			}
			foreach (var edesc in tdesc.Events)
			{
				_registered_events[edesc.Id] = edesc.Name;
				_registered_event_names[edesc.Name] = edesc.Id;
			}
		}

		/// <summary>
		/// Throws KeyNotFoundException unless DefineType has mapped this type.
		/// </summary>
		public PropertyMapping[] GetPropertyMapping(TypeDescriptor tdesc)
		{
			return _property_mappings[tdesc.Id];
		}
	}

	/// <summary>
	/// The type argument selects where postbacks run, since Post forwards to
	/// SharedState&lt;THREAD&gt;.Post.
	/// </summary>
	public sealed class RemotingClientContext<THREAD> : RemotingClientContext
	{
		public RemotingClientContext() { }

		public RemotingClientContext(string name) : base(name) { }

		public override void Post(Action<Zalsabex.Concurrency.ClientContext> postback)
		{
			SharedState<THREAD>.Post(postback);
		}
	}

	/// <summary>
	/// The object is held through a WeakReference, so this descriptor does not keep it alive.
	/// </summary>
	internal struct ObjectProxyDescriptor
	{
		public readonly TypeDescriptor TypeDescriptor;
		public readonly WeakReference ObjectReference;

		public ObjectProxyDescriptor(TypeDescriptor typedescriptor, object o)
		{
			this.TypeDescriptor = typedescriptor;
			this.ObjectReference = new System.WeakReference(o);
		}
	}

	/// <summary>
	/// Both the finalizer and Dispose end in Stop.
	/// </summary>
	public abstract class RemotingClientContext : SynchronizationContextThread, IDisposable
	{
		public RemotingClientContext() { }

		public RemotingClientContext(string name) : base(name) { }

		public abstract void Post(Action<Zalsabex.Concurrency.ClientContext> postback);

		~RemotingClientContext()
		{
			Dispose();
		}

		public void Dispose()
		{
			Stop();
		}
	}

	/// <summary>
	/// One static task shared by all callers; setting it makes the wait methods block until that
	/// delay ends.
	/// </summary>
	public static class RemotingTestHelper
	{
		static Task UnresponsiveTask { get; set; }

		/* simulate an app being unresponsive for a duration of time (e.g. the thread being blocked) */
		public static void SimulateUnresponsiveness(TimeSpan ts)
		{
			UnresponsiveTask = Task.Delay(ts);
		}

		/* if it's unresponsive, wait until it's not */
		public static void SimulateUnresponsivenessIfNeeded()
		{
			// The property is re-read after each wait, so a delay set while waiting is waited on
			// too. For example, a 5-second delay replaced after 2 seconds by a 3-second one
			// returns after about 5 seconds, once the second task ends; a task that has already
			// completed returns at once.
			while (true)
			{
				var uresponse = UnresponsiveTask;
				if (uresponse == null)
					break;
				uresponse.Wait();
				if (uresponse == UnresponsiveTask)
					break;
				/* the task was changed since we last checked. check it again */
			}
		}

		/* if it's unresponsive, wait until it's not */
		public static async Task SimulateUnresponsivenessIfNeededAsync()
		{
			// Same loop as the blocking version, awaiting instead of blocking the thread.
			var uresponse = UnresponsiveTask;
			while (uresponse != null) {
				await uresponse;
				if (uresponse == UnresponsiveTask)
					break;
				uresponse = UnresponsiveTask;
			}
		}
	}
}
