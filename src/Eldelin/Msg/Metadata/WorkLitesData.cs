/*
 * Carries a list of WorkLite records and an optional LiteMetadata block as one message. A reader
 * fills it through MakeObjectField, which creates and attaches children, or through SetField,
 * which takes finished values. Names outside those two fields are kept in a DynamicMessage created
 * on first use. That holder makes HasUnknownFields true, is cloned by Clone, and is written by
 * Serialize after the known fields. Validate checks only what is present, since nothing here is
 * required.
 */
using System;
using System.Collections.Generic;
using Messaging;
using Eldelin.Msg.Metadata;

namespace Eldelin.Msg.Metadata
{
	public class WorkLitesData : IMessage, ICloneable, global::Messaging.IReportsUnknownFields
	{
		internal class Singleton
		{
			public static global::Eldelin.Msg.Metadata.WorkLitesData Instance = new global::Eldelin.Msg.Metadata.WorkLitesData();

			private Singleton()
			{
			}
		}

		/// <summary>
		/// Every caller gets the same instance held by Singleton.
		/// </summary>
		public static global::Eldelin.Msg.Metadata.WorkLitesData Empty
		{
			get
			{
				return global::Eldelin.Msg.Metadata.WorkLitesData.Singleton.Instance;
			}
		}

		public string MessageTypeName
		{
			get
			{
				return GetType().FullName;
			}
		}

		/// <summary>
		/// Created only when an unrecognized field name arrives. Its presence alone marks the
		/// message as carrying unknown fields.
		/// </summary>
		private DynamicMessage _dynamicmessage;

		private List<global::Eldelin.Msg.Metadata.WorkLite> _Works = new List<global::Eldelin.Msg.Metadata.WorkLite>();

		private global::Eldelin.Msg.Metadata.LiteMetadata _Dependencies;

		/// <summary>
		/// Checks the holder, then each WorkLite, then Dependencies, and returns true at the first
		/// hit. An empty list and a null Dependencies contribute nothing.
		/// </summary>
		public bool HasUnknownFields
		{
			get
			{
				if (_dynamicmessage != null)
				{
					return true;
				}
				using (List<global::Eldelin.Msg.Metadata.WorkLite>.Enumerator enumerator = _Works.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						if (enumerator.Current.HasUnknownFields)
						{
							return true;
						}
					}
				}
				if (_Dependencies != null && _Dependencies.HasUnknownFields)
				{
					return true;
				}
				return false;
			}
		}

		public IList<global::Eldelin.Msg.Metadata.WorkLite> Works
		{
			get
			{
				return _Works;
			}
			// Copies the supplied items into a fresh list, so later changes to the caller's
			// collection have no effect here.
			set
			{
				_Works = new List<global::Eldelin.Msg.Metadata.WorkLite>(value);
			}
		}

		public global::Eldelin.Msg.Metadata.LiteMetadata Dependencies
		{
			get
			{
				return _Dependencies;
			}
			set
			{
				_Dependencies = value;
			}
		}

		public WorkLitesData()
		{
		}

		public override string ToString()
		{
			return StringMessageWriter.MessageToStringForLog(this);
		}

		public void SetField(string name, object value)
		{
			// The first letter selects a candidate and the exact comparison confirms it. A
			// mismatch such as "Wx" falls through to the unknown-field holder.
			switch (name[0])
			{
			case 'W':
				if (name == "Works")
				{
					// Each "Works" value is appended, so repeated calls build the list in arrival
					// order.
					_Works.Add((global::Eldelin.Msg.Metadata.WorkLite)value);
					return;
				}
				break;
			case 'D':
				if (name == "Dependencies")
				{
					global::Eldelin.Msg.Metadata.LiteMetadata dependencies = (global::Eldelin.Msg.Metadata.LiteMetadata)value;
					Dependencies = dependencies;
					return;
				}
				break;
			}
			if (_dynamicmessage == null)
			{
				_dynamicmessage = new DynamicMessage();
			}
			_dynamicmessage.SetField(name, value);
		}

		/// <summary>
		/// Clones every WorkLite, Dependencies when set, and the unknown-field holder, so the
		/// result shares no child objects with this message.
		/// </summary>
		public object Clone()
		{
			global::Eldelin.Msg.Metadata.WorkLitesData workLitesData = new global::Eldelin.Msg.Metadata.WorkLitesData();
			foreach (global::Eldelin.Msg.Metadata.WorkLite item in _Works)
			{
				workLitesData.Works.Add((global::Eldelin.Msg.Metadata.WorkLite)item.Clone());
			}
			if (_Dependencies != null)
			{
				workLitesData.Dependencies = (global::Eldelin.Msg.Metadata.LiteMetadata)Dependencies.Clone();
			}
			if (_dynamicmessage != null)
			{
				workLitesData._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
			}
			return workLitesData;
		}

		public void Serialize(IMessageWriter writer)
		{
			// The Works array is written even when empty, with each entry under the name "Works".
			// Dependencies follows only when set.
			writer.BeginArray("Works");
			using (List<global::Eldelin.Msg.Metadata.WorkLite>.Enumerator enumerator = _Works.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					writer.WriteObject("Works", enumerator.Current);
				}
			}
			writer.EndArray("Works");
			if (_Dependencies != null)
			{
				writer.WriteObject("Dependencies", _Dependencies);
			}
			if (_dynamicmessage != null)
			{
				_dynamicmessage.Serialize(writer);
			}
		}

		/// <summary>
		/// "Works" appends and returns a new empty entry, while "Dependencies" replaces the
		/// existing block with a new one.
		/// </summary>
		public IMessage MakeObjectField(string name)
		{
			if (name == "Works")
			{
				global::Eldelin.Msg.Metadata.WorkLite workLite = new global::Eldelin.Msg.Metadata.WorkLite();
				_Works.Add(workLite);
				return workLite;
			}
			if (name == "Dependencies")
			{
				_Dependencies = new global::Eldelin.Msg.Metadata.LiteMetadata();
				return _Dependencies;
			}
			if (_dynamicmessage == null)
			{
				_dynamicmessage = new DynamicMessage();
			}
			return _dynamicmessage.MakeObjectField(name);
		}

		/// <summary>
		/// Entries are numbered from zero, so with prefix "root" the first is validated as
		/// "root[0]/Works".
		/// </summary>
		public void Validate(string prefix)
		{
			int num = 0;
			foreach (global::Eldelin.Msg.Metadata.WorkLite works in _Works)
			{
				works.Validate(prefix + "[" + num + "]/Works");
				num++;
			}
			if (_Dependencies != null)
			{
				_Dependencies.Validate(prefix + "/Dependencies");
			}
		}

		public void Clear()
		{
			// Empties the list in place, which also affects any reference obtained earlier from
			// the Works getter.
			_Works.Clear();
			_Dependencies = null;
		}
	}
}
